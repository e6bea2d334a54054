/*
 * Each frame, sets the parent's height to its starting size plus this object's height above a
 * minimum, keeping the parent's width.
 */
using UnityEngine;
using UnityEngine.UI;
using Mars.Core;
using DG.Tweening;

public class MultiText : MonoBehaviour
{

    //字体较少时最小高度（初始高度）
    public float minHeight = 96f;

    //父结点的尺寸
    private RectTransform parent;
    private Vector2 parentSize;

	private RectTransform me;

	void Start () 
    {
        Init();
    }

    private void Init()
    { 
        parent =  transform.parent.transform as RectTransform;
        parentSize = parent.sizeDelta;

		me = transform as RectTransform;

        minHeight = 96f;
    }
	// Update is called once per frame
	void Update () 
    {
        float currH = me.sizeDelta.y;

        if (currH < minHeight)
        {
            currH = minHeight;
        }

        // E.g. a height of 150 adds 150 - 96 + 30 = 84; anything at or below 96 adds the fixed 30.
        parent.sizeDelta = parentSize + new Vector2(0 , currH - minHeight  + 30);
	}

}

/*
 * Manages a row of tab buttons that are children of this object, named "0" up to one less than the
 * child count. A click on an unlocked tab marks that tab alone as selected and reports its index
 * to the registered callback. Start wires every child and selects tab 0.
 */
using Mars.Core;
using UnityEngine;
using UnityEngine.UI;

// 挂在Parent, 管理tabbutton
public class UITabBehavious : MonoBehaviour
{
    public delegate void OnClickEvent(int index);
    private OnClickEvent m_onClickBtn;


    // Use this for initialization
    void Start()
    {
        int count = this.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            // btn is declared inside the loop, so each listener captures its own button.
            Button btn = this.transform.Find((i).ToString()).gameObject.GetComponent<Button>();
            btn.onClick.AddListener(() =>
            {
                this.OnClickBtn(btn.gameObject);
            });
        }

        this.SetIndex(0);
    }

    public void SetIndex(int index)
    {
        if(index>= this.transform.childCount)
        {
            return;
        }
        GameObject go = this.transform.Find(index.ToString()).gameObject;
        this.OnClickBtn(go);
    }

    public void SetLock(int bagOpen)
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            GameObject go = this.transform.Find(i.ToString()).gameObject;
            // Tabs at index bagOpen and above are locked; for example, bagOpen 2 with four tabs
            // locks tabs 2 and 3.
            UITabButton.Get(go).SetLock(i >= bagOpen);
        }
    }

    public void RegisterClickEvent(OnClickEvent click)
    {
        // Only one callback is kept; a later registration replaces the earlier one.
        this.m_onClickBtn = click;
    }

    private void OnClickBtn(GameObject go)
    {
        int tab_index= int.Parse(go.name);
        if (UITabButton.Get(go).IsLock())
        {
            return;
        }
        for (int i = 0; i < this.transform.childCount; i++)
        {
            GameObject obj = this.transform.Find(i.ToString()).gameObject;
            UITabButton.Get(obj).SetSelected(obj == go);
        }
        if (this.m_onClickBtn != null)
        {
            this.m_onClickBtn(tab_index);
        }
    }
}

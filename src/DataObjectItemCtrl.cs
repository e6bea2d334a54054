/*
 * Shows a DataObject as an atlas sprite looked up by its Index, together with its integer "amount"
 * value.
 */
using UnityEngine;
using UnityEngine.UI;
using Mars.Core;

public class DataObjectItemCtrl : MonoBehaviour
{
	public Text amountText;
	public Image spriteImage;

	private string classId;
	
	// Use this for initialization
	void Start () 
	{
	}


	public virtual void RefreshData(DataObject data)
	{
		string classId = data.Index;
		int amount = data.Get<int>("amount");
		Sprite targetSprite = SpriteAtlasMgr.Instance.GetSprite(classId);
		// If no sprite is found, the image keeps whatever sprite it showed before.
		if (targetSprite != null && spriteImage != null)
		{
			spriteImage.sprite = targetSprite;
		}
		if (amountText != null)
		{
			amountText.text = amount.ToString();
		}
	}
}

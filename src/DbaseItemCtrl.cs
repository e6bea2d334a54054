/*
 * Shows a Dbase entry. Only the "item" type changes the view, by showing the atlas sprite for its
 * classID and its num, while "exp" and "money" leave the view untouched.
 */
using UnityEngine;
using UnityEngine.UI;
using Mars.Core;

public class DbaseItemCtrl : MonoBehaviour
{
	public Text amountText;
	public Image spriteImage;
	public Image selectedSprite;
	public Button selectBtn;

	private string classId;

	public virtual void RefreshData(Dbase data)
	{
		string type = data.QueryString("type");
		if (type == "exp")
		{

		}else if (type == "money")
		{

		}else if (type == "item")
		{
			string classId = data.QueryString("classID");
			int num = data.QueryInt("num");
			this.classId = classId;
			// A num of zero or below, or a missing classID, hides both the icon and the count.
			if (num > 0 && classId != null)
			{
				Sprite targetSprite = SpriteAtlasMgr.Instance.GetSprite(classId);
				if (targetSprite != null && spriteImage != null)
				{
					spriteImage.sprite = targetSprite;
				}
				if (spriteImage != null)
				{
					spriteImage.gameObject.SetActive(true);
				}
				if (amountText != null)
				{
					amountText.gameObject.SetActive(true);
					amountText.text = num.ToString();
				}
			}
			else
			{
				spriteImage.gameObject.SetActive(false);
				amountText.gameObject.SetActive(false);
			}
		}
	}
}

/*
 * Renders one chat record, and through the static Parse gives each ChatData a height taken from
 * the number at the end of its text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatViewItemCtrl : MonoBehaviour
{
	public Text text;
 	public Image backImg;
	//=========
	public virtual void RefreshData(ChatViewCtrl.ChatData data)
	{
		backImg.rectTransform.sizeDelta = new Vector2 (data.width, data.height);
		// Colour follows height: for height 40, green is 80/255 and blue 120/255.
		backImg.color = new Color (1,data.height/255f * 2 , data.height / 255f * 3);
		//
		text.text = string.Format ("channel {0} , {1} ,  height {2}" ,data.channel,data.content,data.height);
	}

	public static void Parse(ChatViewCtrl.ChatData data)
	{
		//数据的格式 为 "TestChatString0" 的格式 数字0 为聊天内容格式
		//如果 数字0 是20的倍数，那么 聊天的高度为 20 40 60 80 100 一次循环
		data.height = 20;
		string substr = data.content.Substring("TestChatString".Length);
		// The text must be the prefix followed by an integer. For example, "TestChatString7" gives
		// 7 % 5 = 2, so height 60, while a negative number leaves a negative remainder and keeps
		// the default 20.
		int heightStep = int.Parse (substr) % 5;
		if (heightStep == 0) {
			data.height = 20;
		} else if (heightStep == 1) {
			data.height = 40;
		} else if (heightStep == 2) {
			data.height = 60;
		} else if (heightStep == 3) {
			data.height = 80;
		} else if (heightStep == 4) {
			data.height = 100;
		}
	}

}

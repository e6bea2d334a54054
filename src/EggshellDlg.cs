/*
 * Shows the title and content of one egg, looked up by the string id passed as OpenArgs.
 */
using Mars;
using Mars.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 蛋壳界面
/// </summary>
public class EggshellDlg : DlgBehaviour
{
    private Text TitleText;
    private Text ContentText;

    protected override MaskType GetMaskType()
    {
        return MaskType.All;
    }

    public override void Init()
    {
        string id = (string)OpenArgs;
        TitleText = GetOutlet<Text>("TitleText");
        ContentText = GetOutlet<Text>("ContentText");

        Dbase eggDb = ItemsMgr.Instance.GetEggInfo(id);
        // An unknown id closes the dialog at once and leaves both texts as the prefab set them.
        if (eggDb == null)
        {
            Close();
            return;
        }
        string title = eggDb.QueryString("title");
        string content = eggDb.QueryString("content");
        TitleText.text = title;
        ContentText.text = content;
    }
}

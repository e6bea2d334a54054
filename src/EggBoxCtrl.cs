/*
 * Shows one egg entry. RefreshData reads classId and title and marks the entry unlocked when the
 * player's profile Eggs contains that classId. Locked entries show "?????" and ignore clicks;
 * unlocked ones open EggshellDlg with the classId.
 */
using UnityEngine;
using UnityEngine.UI;
using Mars.Core;

public class EggBoxCtrl : MonoBehaviour
{
    public Text TitleText;  //道具文本
    public Button EggButton;//道具按钮


    string classId;
    bool isUnLock;

    void Start()
    {
        if (EggButton == null)
        {
            EggButton = GetComponent<Button>();
        }
        //监听点击事件
        EggButton.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        if (!isUnLock)
            return;

        DlgMgr.Instance.OpenDlg("EggshellDlg", classId);
    }
    

    /// <summary>
    /// 刷新道具数据
    /// </summary>
    /// <param name="eggDb"></param>
    public void RefreshData(Dbase eggDb) {

        classId = eggDb.QueryString("classId");

        string title = eggDb.QueryString("title");

        //判断解锁
        object egg;
        // Only the presence of the key matters; the stored value is discarded.
        isUnLock = Player.Curr.Profile.Eggs.TryGetValue(classId,out egg);

        if (TitleText != null && isUnLock)
        {
            TitleText.text = title;
        }
        else if (TitleText != null) {
            TitleText.text = "?????";
        }

    }

   

   

}

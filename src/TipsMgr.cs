/*
 * Opens the AlertDlg dialog through DlgMgr, with the first argument choosing alert or confirm. A
 * confirm also passes its two callbacks, which may be null.
 */
using System;
using Mars.Core;


public class TipsMgr {

    public static TipsMgr Instance = new TipsMgr();

     private Dbase EventDb;

    public void ShowSmallTip(string text)
    {
        var args = new object[]{TipsType.ALERT, text};
        DlgMgr.Instance.OpenDlg("AlertDlg", args);
    }

    public void ShowConfirm(string text, Action sFunc = null, Action cFunc = null){
        var args = new object[]{TipsType.CONFIRM, text, sFunc, cFunc};
        DlgMgr.Instance.OpenDlg("AlertDlg", args);
    }
}

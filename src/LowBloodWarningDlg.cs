/*
 * A low-health overlay that stores itself in the static Instance during Init, so that other code
 * can show or hide its mask through RefreshLife. On screens taller than the reference ratio, the
 * mask is stretched to cover the extra height.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 低血量警告图片界面
/// </summary>
public class LowBloodWarningDlg : DlgBehaviour
{

    public static LowBloodWarningDlg Instance;

    private Transform LowBlood;
    private Image LowBloodMask;

    public override void Init()
    {
        Instance = this;
        LowBlood = GetOutlet<Transform>("LowBlood");
        LowBloodMask = GetOutlet<Image>("LowBloodMask");
        SelfAdaption();
    }

    void SelfAdaption()
    {
        float whScale = 1f * Screen.height / Screen.width;
        float designWHScale = Utils.RefSceenHeight / Utils.RefSceenWidth;
        if (whScale <= designWHScale)
            return;
        // For a 1080 by 2340 screen, whScale is about 2.1667, so maskHeight = ceil(2773.3) + 1 =
        // 2775 and the mask height becomes 2775 - 1280 + 1120 = 2615.
        int maskHeight = (int)(System.Math.Ceiling(1280 * whScale) + 1);
        RectTransform rtf = LowBloodMask.transform as RectTransform;
        rtf.sizeDelta = new Vector2(720, maskHeight - 1280 + 1120);
    }

    //刷新低血量警告的显示
    public void RefreshLife(bool actived)
    {
        // The XOR is true only when the current state differs from the requested one, so SetActive
        // runs only on a change.
        if (LowBloodMask.gameObject.activeSelf ^ actived)
        {
            LowBloodMask.gameObject.SetActive(actived);
        }
    }
}

/*
 * Shows a tooltip for the skill or buff whose classId arrives as OpenArgs, and closes when the id
 * is empty or neither SkillMgr nor BuffsMgr knows it. The skill table is tried first, so an id
 * found there is never shown as a buff. Buffs get their duration added when round is positive and
 * a plain full stop otherwise, while skills always get their coolTime.
 */
using UnityEngine;
using UnityEngine.UI;
using Mars.Core;

public class SkillTipsDlg : DlgBehaviour {

    private Text NameText;
    private Image IconImage;
    private Image PropImage;
    private Text ContentPanel;
    private string classId;

    protected override DlgBehaviour.MaskType GetMaskType() {
        return DlgBehaviour.MaskType.All;
    }

    public override void Init() {
        // OpenArgs must be a string or null; any other object makes the cast throw.
        classId = (string)OpenArgs;
        NameText = GetOutlet<Text>("NameText");
        IconImage = GetOutlet<Image>("IconImage");
        PropImage = GetOutlet<Image>("PropImage");
        ContentPanel = GetOutlet<Text>("ContentPanel");
        RefreshDlg();
    }

    private void RefreshDlg() {
        if (string.IsNullOrEmpty(classId)) {
            Close();
            return;
        }
        Dbase info = SkillMgr.Instance.GetSkillInfo(classId);
        bool isbuff = false;
        if (info == null) {
            info = BuffsMgr.Instance.GetBuffInfo(classId);
            isbuff = true;
            if (info == null) {
                Close();
                return;
            }
        }
        if (PropImage != null && !string.IsNullOrEmpty(classId)) {
            PropImage.sprite = SpriteAtlasMgr.Instance.GetSprite(classId);
        }
        if (IconImage != null) {
            // The frame uses the common quality image for every skill and buff.
            IconImage.sprite = SpriteAtlasMgr.Instance.GetSprite(EquipmentMgr.GetQualityImage(Utils.COMMONQUALITY));
        }
        if (NameText != null) {
            NameText.text = info.QueryString("name");
        }
        var str = info.QueryString("desc");
        var round = 0;
        if (isbuff) {
            round = info.QueryInt("round");
            if (round > 0) {
                str = str + "（持续" + round + "回合）。";
            }
            else {
                str += "。";
            }
        }
        else {
            round = info.QueryInt("coolTime");
            str = str + "（冷却" + round + "回合）。";
        }
        ContentPanel.text = str;
    }
}

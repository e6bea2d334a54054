/*
 * Shows the details of one equipment record and, when opened from the backpack, offers to put it
 * on or take it off. OpenArgs must be an object array holding a bool for "opened from the
 * backpack", a bool for "worn", and the item's Dbase. Init gathers the outlets and RefreshDlg
 * fills them in. The attribute list comes from GetContentString and GetAttributeString. The
 * comparison with the baseline item of the same type comes from GetCompareString and
 * GetEquipCompare. The use button passes the choice to the BackPackDlg held by DlgMgr and then
 * closes this dialog.
 */
using System.Collections.Generic;
using DG.Tweening;
using Mars;
using Mars.Core;
using UnityEngine;
using UnityEngine.UI;

public class EquipTipsDlg : DlgBehaviour
{
    private Text UseText;
    private Text NameText;
    private Text LevelText;
    private Text DescText;
    private Text CombatText;            // 战力
    private Text EquipTypeText;         // 可装备位置
    private Text StrengthLevelText;     // 强化次数
    private GalsavikRichText ContentPanel;
    private GalsavikRichText CompareContent0;     // 对比面板1
    private GalsavikRichText CompareContent1;     // 对比面板2
    private Image IconImage;
    private Image EquipImage;

    private Button LockBotton;
    private Button UseButton;
    private Button CloseButton;

    private Transform ButtonPanel;

    private Dbase equipInfo;

    private bool isBagDlg;                // 显示的打开装备信息界面的来源是否是背包界面
    private bool isEquip;                       // 当前显示的装备类型是否已经被装备
    private bool isLock;
    protected override MaskType GetMaskType()
    {
        return MaskType.All;
    }

    public override void Init()
    {
        object[] args = (object[])OpenArgs;

        // Any other argument layout makes these casts throw.
        isBagDlg = (bool)args[0];
        isEquip = (bool)args[1];
        equipInfo = (Dbase)args[2];
        

        UseText = GetOutlet<Text>("UseText");
        DescText = GetOutlet<Text>("DescText");
        NameText = GetOutlet<Text>("NameText");
        LevelText = GetOutlet<Text>("LevelText");
        CombatText = GetOutlet<Text>("CombatText");
        EquipTypeText = GetOutlet<Text>("EquipTypeText");
        StrengthLevelText = GetOutlet<Text>("StrengthLevelText");
        IconImage = GetOutlet<Image>("IconImage");
        EquipImage = GetOutlet<Image>("EquipImage");

        UseButton = GetOutlet<Button>("UseButton");
        LockBotton = GetOutlet<Button>("LockBotton");
        CloseButton = GetOutlet<Button>("CloseButton");

        ButtonPanel = GetOutlet<Transform>("ButtonPanel");
        ContentPanel = GetOutlet<GalsavikRichText>("ContentPanel");
        CompareContent0 = GetOutlet<GalsavikRichText>("CompareContent0");
        CompareContent1 = GetOutlet<GalsavikRichText>("CompareContent1");
        RefreshDlg();
    }

    private void RefreshDlg()
    {
        // A missing or empty record closes the dialog before any outlet is written.
        if (equipInfo == null || equipInfo.Count <= 0)
        {
            Close();
            return;
        }

        isLock = equipInfo.QueryBoolean("lock");
        string name = equipInfo.QueryString("name");
        string classId = equipInfo.QueryString("classId");
        int type = equipInfo.QueryInt("type");
        int level = equipInfo.QueryInt("level");
        int quality = equipInfo.QueryInt("quality");
        int mastery = equipInfo.QueryInt("mastery");     // 职业限制  0-不限 1-勇士 2-猎人
        int strengthLevel = equipInfo.QueryInt("strengthLevel");

        LevelText.text = string.Format("需要等级：{0}级", level);

        if (mastery > 0)
            EquipTypeText.text = string.Format("{0}（{1}）", Utils.GetDescription((EquipType)type), Utils.GetDescription((MasteryType)mastery));
        else
            EquipTypeText.text = Utils.GetDescription((EquipType)type);

        // 只有强化等级大于零的装备进行显示强化次数
        NameText.text = name;
        // At level 0 or below, StrengthLevelText keeps whatever text the prefab gave it.
        if (strengthLevel > 0)
        {
            StrengthLevelText.text = strengthLevel.ToString();
        }

        // 计算战力
        if (CombatText != null)
        {
            CombatText.text = EquipmentMgr.Instance.GetEquipCombat(equipInfo).ToString();
        }

        if (EquipImage != null && !string.IsNullOrEmpty(classId))
        {
            EquipImage.sprite = SpriteAtlasMgr.Instance.GetSprite(classId);
        }
        if (IconImage != null)
        {
            IconImage.sprite = SpriteAtlasMgr.Instance.GetSprite(EquipmentMgr.GetQualityImage(quality));
        }
        if (ContentPanel != null)
        {
            ContentPanel.text = GetContentString(quality);
        }
        // 装备描述
        if (DescText != null)
        {
            DescText.text = equipInfo.QueryString("desc");
        }
        // 装备属性对比  红色-降低  绿色-提升
        string leftText, rightText;
        GetCompareString(out leftText, out rightText);
        // When there is nothing to compare, both strings are empty, so the left column shows
        // Utils.NONESTRING and the right column is blank.
        CompareContent0.text = string.IsNullOrEmpty(leftText) ? Utils.NONESTRING : leftText;
        CompareContent1.text = string.IsNullOrEmpty(rightText) ? string.Empty : rightText;

        string imageName = isLock ? Utils.LOCKIMAGE : Utils.UNLOCKIMAGE;
        LockBotton.GetComponent<Image>().sprite = SpriteAtlasMgr.Instance.GetSprite(imageName);
        SetButtonAddlistener();
    }

    /// <summary>
    /// Each call adds another listener to UseButton rather than replacing one, and RefreshDlg is
    /// reached only from Init.
    /// </summary>
    private void SetButtonAddlistener()
    {
        if (isBagDlg)
        {
            if (isEquip)
            {
                UseText.text = Utils.TACKOFF;
                UseButton.onClick.AddListener(OnTakeOff);
            }
            else
            {
                UseText.text = Utils.TAKEUP;
                UseButton.onClick.AddListener(OnTakeUp);
            }
        }
        else
        {
            ButtonPanel.gameObject.SetActive(false);
        }
    }

    // 穿装备
    private void OnTakeUp()
    {
        BackPackDlg dlg = (BackPackDlg)DlgMgr.Instance.GetDialog("BackPackDlg");
        // Putting an item on identifies it to BackPackDlg by its position field, while taking one
        // off passes its type.
        dlg.UseWquipment(equipInfo.QueryString("position"));
        Close();
    }

    // 脱装备
    private void OnTakeOff()
    {
        BackPackDlg dlg = (BackPackDlg)DlgMgr.Instance.GetDialog("BackPackDlg");
        dlg.TackOffEquipment(equipInfo.QueryInt("type"));
        Close();
    }

    // 获取底部文字信息
    private string GetContentString(int quality)
    {
        // Each list is comma separated, with key/number pairs such as "a/12,b/5". An empty field
        // splits into one empty entry, which GetAttributeString skips.
        string[] baseAttrs = equipInfo.QueryString("baseAttributes").Split(',');     // 基础属性
        string[] extreAttrs = equipInfo.QueryString("extreAttributes").Split(',');   // 附加属性

        string contentText = string.Empty;
        // Only the base attributes show the strengthening bonus; the extra attributes use the
        // default level 0.
        contentText += GetAttributeString(baseAttrs, Utils.BROWNSTRING, equipInfo.QueryInt("strengthLevel"));
        contentText += GetAttributeString(extreAttrs, Utils.BLUESTRING2);
        return contentText;
    }

    // 获取属性内容
    private string GetAttributeString(string[] attrs, string colorStr, int strengthLevel = 0)
    {
        //  key--describer value--number
        string attributes = string.Empty;
        int amount = attrs.Length;

        if (amount <= 0)
        {
            return attributes;
        }

        for (int i = 0; i < amount; i++)
        {
            if (!string.IsNullOrEmpty(attrs[i]))
            {
                string[] attr = attrs[i].Split('/');
                // Each entry must be in key/number form with the key present in
                // EquipmentMgr.NameDict; otherwise the lookup or int.Parse throws.
                string attrName = EquipmentMgr.NameDict[attr[0]];
                int attrNum = int.Parse(attr[1]);
                string attrAdd = string.Empty;
                // 强化后的属性
                if (strengthLevel > 0)
                {
                    // The bonus is strengthLevel × STRENGTHLEVELADD × base value, truncated toward
                    // zero. For example, a factor of 0.1 at level 3 on a base of 12 gives 3.6,
                    // which is shown as +3.
                    int add = (int)(strengthLevel * Utils.STRENGTHLEVELADD * attrNum);
                    attrAdd = string.Format(Utils.GREENSTRING, string.Format("\t(强化+{0})", add));
                }
                // {1,-4} left-aligns the number in a four-character field so that the bonus text
                // lines up.
                attributes += string.Format(colorStr,
                    string.Format("{0}+{1,-4}{2}",
                    attrName,
                    attrNum,
                    attrAdd));

                // A newline follows every non-empty entry except the last one. A trailing empty
                // entry, as from "a/1,", therefore leaves the string ending in a newline.
                if (i < amount - 1)
                    attributes += "\n";
            }
        }
        return attributes;
    }

    // 获取装备属性面板上坐标信息
    private void GetCompareString(out string left, out string right)
    {
        left = string.Empty;
        right = string.Empty;
        // A worn item is not compared, so both columns stay empty.
        if (isEquip)
            return;

        Dictionary<string, int> difference = GetEquipCompare();
        int index = 0;
        foreach (KeyValuePair<string, int> kv in difference)
        {
            string valueStr;

            // Gains are shown in green with a plus sign and losses in red with their minus sign. A
            // value of 0 also takes the red branch.
            if (kv.Value > 0)
                valueStr = string.Format(Utils.GREENSTRING, string.Format(kv.Value > 0 ? "+{0}" : "{0}", kv.Value));
            else
                valueStr = string.Format(Utils.REDSTRING, string.Format(kv.Value > 0 ? "+{0}" : "{0}", kv.Value));

            // Differences alternate between the columns: the first, third and fifth go left, the
            // second and fourth go right, and each line ends in a newline.
            if (index % 2 == 0)
                left += string.Format("{0}{1}\n", string.Format(Utils.BROWNSTRING, EquipmentMgr.NameDict[kv.Key]), valueStr);
            else
                right += string.Format("{0}{1}\n", string.Format(Utils.BROWNSTRING, EquipmentMgr.NameDict[kv.Key]), valueStr);

            index++;
        }
    }

    // 获取可用面板里存储的数据字典比较
    private Dictionary<string, int> GetEquipCompare()
    {
        Dictionary<string, int> attributeDic = new Dictionary<string, int>();
        // The baseline is the record EquipmentMgr returns for this item's type, and its attributes
        // are compared against this item's.
        Dbase useEquip = EquipmentMgr.Instance.GetEquipInfo(false, equipInfo.QueryInt("type"));
        Dictionary<string, int> usableAttribute = EquipmentMgr.Instance.GetAttributeNumber(useEquip);
        Dictionary<string, int> askAttribute = EquipmentMgr.Instance.GetAttributeNumber(equipInfo);
        // Baseline names come first, followed by any names found only on this item, and this order
        // sets the order of the columns.
        List<string> allAttributeName = new List<string>();
        foreach (KeyValuePair<string, int> kv in usableAttribute)
        {
            if (allAttributeName.Contains(kv.Key))
                continue;
            allAttributeName.Add(kv.Key);
        }
        foreach (KeyValuePair<string, int> kv in askAttribute)
        {
            if (allAttributeName.Contains(kv.Key))
                continue;
            allAttributeName.Add(kv.Key);
        }

        // For example, with baseline {a:10, b:4} and this item {a:12, c:3}, a gives +2, b gives -4
        // and c gives +3. An attribute with the same value on both sides is left out.
        foreach (string attributeName in allAttributeName)
        {
            if (!usableAttribute.ContainsKey(attributeName))
            {
                attributeDic.Add(attributeName, askAttribute[attributeName]);
                continue;
            }
            if (!askAttribute.ContainsKey(attributeName))
            {
                attributeDic.Add(attributeName, -usableAttribute[attributeName]);
                continue;
            }

            if (askAttribute[attributeName] == usableAttribute[attributeName])
                continue;
            attributeDic.Add(attributeName, askAttribute[attributeName] - usableAttribute[attributeName]);

        }
        return attributeDic;
    }
}

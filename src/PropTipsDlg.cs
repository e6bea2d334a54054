/*
 * Shows an item's name, type, description and sprite from its ItemsMgr record, looked up by class
 * id. When opened from the bag it wires the Use and Sell buttons; otherwise it hides them. Use
 * handles sweeper items and four consumable ids, and closes the dialog in both cases. Sell turns
 * the whole stack at the stored position into coins for the current player.
 */
using Mars.Core;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
/// <summary>
/// 道具详情Dlg
/// </summary>
public class PropTipsDlg : DlgBehaviour
{
    private Text NameText;
    private Image IconImage;
    private Image PropImage;
    private Text TypeValueText;
    private Text ContentPanel;
    private Button UseButton;
    private Button SellButton;
    private string classId;
    private string position;
    private bool isBag;

    protected override MaskType GetMaskType()
    {
        return MaskType.All;
    }

    public override void Init()
    {
        // OpenArgs must be an object array holding, in order, bool isBag, string classId and
        // string position; a wrong type throws on the cast.
        object[] objs = (object[])OpenArgs;
        isBag = (bool)objs[0];
        classId = (string)objs[1];
        position = (string)objs[2];

        NameText = GetOutlet<Text>("NameText");
        IconImage = GetOutlet<Image>("IconImage");
        PropImage = GetOutlet<Image>("PropImage");
        UseButton = GetOutlet<Button>("UseButton");
        SellButton = GetOutlet<Button>("SellButton");
        ContentPanel = GetOutlet<Text>("ContentPanel");
        TypeValueText = GetOutlet<Text>("TypeValueText");

        RefreshDlg();
    }

    private void RefreshDlg()
    {
        if (string.IsNullOrEmpty(classId))
        {
            Close();
        }

        Dbase db = ItemsMgr.Instance.GetItemsByClassId(classId);

        // The null checks let a layout without some outlet still open.
        if (PropImage != null && !string.IsNullOrEmpty(classId))
        {
            //道具绘制
            PropImage.sprite = SpriteAtlasMgr.Instance.GetSprite(classId);
        }

        // The frame always uses the common-quality sprite, whatever the item.
        if (IconImage != null)
        {
            //品质绘制
            IconImage.sprite = SpriteAtlasMgr.Instance.GetSprite(EquipmentMgr.GetQualityImage(Utils.COMMONQUALITY));
        }

        if (NameText != null)
        {
            NameText.text = db.QueryString("name");
        }

        if (TypeValueText != null)
        {
            TypeValueText.text = db.QueryString("typeName");
        }

        if (ContentPanel != null)
        {
            ContentPanel.text = db.QueryString("desc");
        }

        // Listeners are added only when opened from the bag; otherwise both buttons are hidden.
        if (isBag)
        {
            if (UseButton != null)
            {
                UseButton.onClick.AddListener(OnUseProp);
            }

            if (SellButton != null)
            {
                SellButton.onClick.AddListener(OnSellProp);
            }
        }
        else
        {
            if (UseButton != null)
            {
                UseButton.gameObject.SetActive(false);
            }

            if (SellButton != null)
            {
                SellButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 使用道具
    /// </summary>
    private void OnUseProp()
    {
        var backPackDlg = DlgMgr.Instance.GetDialog("BackPackDlg") as BackPackDlg;

        // Sweeper items close this dialog and any open backpack before their range is shown.
        if (SweeperMgr.Instance.ItemKeys.Contains(classId))
        {
            Close();

            if (backPackDlg != null)
            {
                backPackDlg.Close();
            }

            SweeperMgr.Instance.ShowItemRange(classId);
        }
        else if(classId == Utils.BLOOD_CLASS_ID || classId == Utils.MANA_CLASS_ID || classId == Utils.SAVE_CLASS_ID || classId == Utils.DODGE_CLASS_ID)
        {
            Close();

            // With a dead player the dialog only closes and nothing is consumed; otherwise one
            // unit is taken from the slot and the script named by the class id runs.
            if (PlayerMgr.Instance.fightData.IsAlive())
            {
                EventSystem.Instance.PublishEvent("RefreshItem", new Dbase());
                PlayerMgr.Instance.UseItem(position, 1);
                ScriptMgr.Invoke(classId);
            }
        }
    }

    /// <summary>
    /// 出售道具
    /// </summary>
    private void OnSellProp()
    {
        Close();

        // The key is refused after the dialog has closed, with only a small tip shown.
        if (classId.Equals(Utils.KEY_CLASS_ID))
        {
            TipsMgr.Instance.ShowSmallTip("钥匙不可出售");
            return;
        }

        // Sells the whole stack: a price of 5 and a count of 3 give 15 gold, and all 3 are removed
        // from the slot.
        int count = PlayerMgr.Instance.GetItemCount(classId);
        int gold = ItemsMgr.Instance.GetItemSellPrice(classId) * count;
        PlayerMgr.Instance.UseItem(position, count);
        Dbase bonus = Utils.GetBonusCoin(gold);
        BonusMgr.Instance.DoBonus(Player.Curr, bonus, string.Empty);
    }
}

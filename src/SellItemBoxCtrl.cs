/*
 * Drives one slot of a shop's sell list. RefreshData stores the entry's id, name, type, price and
 * extra data and updates the panels, icon, price label and quality frame. A click finds the
 * matching entry, in the in-chapter list during a chapter or in the profile's shop entries
 * otherwise, and checks stock and coins. After confirmation it swaps in a copy with one fewer in
 * stock, grants the item, spends the coins and refreshes the shop dialog. A long press opens the
 * equipment or item tips dialog.
 */
using Mars.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SellItemBoxCtrl : MonoBehaviour
{
    private string classId;
    private string name;
    private EventTriggerListener listener;
    private LongPressEventTrigger longListener;
    private Dbase extreDb;
    private PropType propType;
    private int price;
    public Text priceText;
    public Image qualityImage;
    public Image spriteImage;
    public GameObject UnSellPanel;
    public GameObject SelledPanel;

    void Start()
    {
        if (null == listener)
        {
            listener = spriteImage.gameObject.GetComponent<EventTriggerListener>();
        }

        if (null == longListener)
        {
            longListener = spriteImage.gameObject.GetComponent<LongPressEventTrigger>();
        }

        // spriteImage must carry both listener components; if either is missing, these calls
        // throw.
        listener.onPointerClick.AddListener(OnClick);
        longListener.onLongPress.AddListener(OnLongPress);
    }

    private void OnClick(PointerEventData data)
    {
        bool inChapter = SweeperMgr.Instance.IsPlaying;
        ShopDlg dlg = (ShopDlg)DlgMgr.Instance.GetDialog("ShopDlg");
        int index = -1;
        List<Dbase> sellItems = new List<Dbase>();
        //副本中
        if (inChapter)
            sellItems = SweeperMgr.Instance.SellItems;
        else
        {
            // Outside a chapter, a fresh list is built from the profile's shop values in
            // dictionary enumeration order; its positions become the keys written back on
            // purchase.
            foreach(var kv in Player.Curr.Profile.ShopSell)
            {
                sellItems.Add((Dbase)kv.Value);
            }
        }
        foreach (var item in sellItems)
        {
            // An entry matches on classId and on the price from GetPrice, so entries with the same
            // id but different prices stay distinct.
            if (item.QueryString("classId").Equals(classId)
                && GetPrice() == item.QueryInt("price"))
            {
                if (inChapter)
                    index = SweeperMgr.Instance.SellItems.IndexOf(item);
                else
                    index = sellItems.IndexOf(item);
                break;
            }
        }
        if (index < 0)
            return;
        Dbase oldDb = sellItems[index];
        // Sold-out entries stop here, as do prices above the current coins (in-chapter coins or
        // profile money); the latter also shows a tip.
        if (oldDb.QueryInt("amount") <= 0)
            return;
        int money = inChapter ? Player.Curr.ChapterData.Coin : Player.Curr.Profile.Money;
        if (money < oldDb.QueryInt("price"))
        {
            TipsMgr.Instance.ShowSmallTip("身上金币不足！");
            return;
        }
        // Runs only on confirmation. The stored record is replaced by a copy with amount reduced
        // by one rather than edited in place. The item is then granted with its extra data, the
        // price is taken from the matching wallet, and the dialog's list, bag and money are
        // redrawn.
        Action action = () =>
        {
            Dbase newDb = new Dbase(oldDb);
            newDb.Set("amount", oldDb.QueryInt("amount") - 1);
            if (inChapter)
            {
                SweeperMgr.Instance.SellItems[index] = newDb;
                PlayerMgr.Instance.DoBonus(oldDb.QueryString("classId"), 1, true, extreDb);
                PlayerMgr.Instance.UseCoin(oldDb.QueryInt("price"));
            }
            else
            {
                // The key is the entry's position in the list built above, as a string.
                Player.Curr.Profile.ShopSell[index.ToString()] = newDb;
                PlayerMgr.Instance.DoBonusOut(oldDb.QueryString("classId"), 1, true, extreDb);
                PlayerMgr.Instance.UseCoinOut(oldDb.QueryInt("price"));
            }
            dlg.RefreshSellListView();
            dlg.RefreshBagItem(1f);
            dlg.RefreshMoney();
        };
        // Confirmation text carrying the price and the item name.
        string content = string.Format("是否花费{0}金币购买{1}？", oldDb.QueryInt("price"), name);
        TipsMgr.Instance.ShowConfirm(content, action, null);
    }

    public void OnLongPress()
    {
        // Equipment shows its extra data, plain items are looked up by classId, and other types
        // open nothing.
        if (propType == PropType.Equip)
        {
            DlgMgr.Instance.OpenDlg("EquipTipsDlg", new object[] { false, false, extreDb });
        }
        else if (propType == PropType.Item)
        {
            DlgMgr.Instance.OpenDlg("PropTipsDlg", new object[] { false, classId, string.Empty });
        }
    }

    public virtual void RefreshData(Dbase data)
    {
        classId = data.QueryString("classId");
        extreDb = data.QueryDbase("extre");
        propType = (PropType)data.QueryInt("type");
        name = data.QueryString("name");
        price = data.QueryInt("price");
        // Quality defaults to 0 when the entry has no extra data.
        int quality = 0;
        if (extreDb != null)
        {
            quality = extreDb.QueryInt("quality");
        }
        int amount = data.QueryInt("amount");
        // Entries in stock show the unsold panel; zero or negative amounts show the sold panel.
        if (amount > 0)
        {
            UnSellPanel.SetActive(true);
            SelledPanel.SetActive(false);
        }
        else
        {
            SelledPanel.SetActive(true);
            UnSellPanel.SetActive(false);
        }
        Sprite sprite = SpriteAtlasMgr.Instance.GetSprite(classId);
        if (sprite != null && spriteImage != null)
        {
            spriteImage.sprite = sprite;
        }
        if(priceText != null)
        {
            // Abbreviated with integer division, so 12,345 shows as 12K and 25,000,000 as 25M;
            // values up to 9,999 show in full.
            if (price > 9999999)
                priceText.text = price / 1000000 + "M";
            else if (price > 9999)
                priceText.text = price / 1000 + "K";
            else
                priceText.text = price.ToString();
        }
        if (qualityImage != null)
        {
            qualityImage.sprite = SpriteAtlasMgr.Instance.GetSprite(EquipmentMgr.GetQualityImage(quality));
        }
    }

    /// <summary>
    /// Equipment is priced by quality times the base buy price; other items read back the displayed
    /// text, or the stored price where the text is abbreviated with K or M.
    /// </summary>
    private int GetPrice()
    {
        if (extreDb != null)
        {
            int quality = extreDb.QueryInt("quality");
            return Utils.SHOPEQUIPMENGTSELL[quality] * ItemsMgr.Instance.GetItemBuyPrice(classId);
        }
        else if (Utils.StringIsNumber(priceText.text))
        {
            return int.Parse(priceText.text);
        }
        return price;
    }
}

/*
 * Runs a shop dialog with three parts: a list of goods for sale, a list of the player's bag, and
 * five waiting slots for items about to be sold. waitingSell maps a slot index from 0 to 4 to a
 * bag position, and every bag redraw hides the positions held there. Selling uses up the items
 * through PlayerMgr.UseItem and pays coins through a money bonus from BonusMgr. Whether SweeperMgr
 * reports play decides where items, goods and coins come from: the chapter data during play, the
 * profile and prop store otherwise. Init subscribes to RefreshItem, and Cleanup unsubscribes the
 * same handler.
 */
using UnityEngine;
using UnityEngine.UI;
using Mars.Core;
using System.Collections.Generic;

public class ShopDlg : DlgBehaviour {

    private ListViewEx SellPanel;
    public ListViewEx ItemsPanel;
    public Transform WaitingPanel;
    public Transform WaitingListView;
    public ScrollRect scrollRect;

    private Button SellButton;
    private Button OneSaleButton;
    private Text PriceValueText;
    private Text CoinText;

    private List<Dbase> shopList;
    private List<Dbase> itemList;
    private List<Dbase> selllList;
    /// <summary>
    /// Coin value of the waiting slots as last computed by RefreshSellPrice; OnSellClick pays out
    /// this cached value.
    /// </summary>
    private int totleCoin;
    /// <summary>
    /// Maps slot index to bag position; it holds at most five entries because AddItemToWaitingSell
    /// refuses a sixth.
    /// </summary>
    private Dictionary<int, string> waitingSell;
    /// <summary>
    /// Kept in a field so Cleanup can unsubscribe the same delegate Init subscribed.
    /// </summary>
    private EventHandler itemHandle;

    protected override DlgBehaviour.MaskType GetMaskType() {
        return DlgBehaviour.MaskType.All;
    }

    protected override bool HasOpenedEffectOfDlg() {
        return true;
    }

    public override void Init() {
        SellPanel = GetOutlet<ListViewEx>("SellPanel");
        ItemsPanel = GetOutlet<ListViewEx>("ItemsPanel");
        WaitingPanel = GetOutlet<Transform>("WaitingPanel");
        SellButton = GetOutlet<Button>("SellButton");
        PriceValueText = GetOutlet<Text>("PriceValueText");
        WaitingListView = GetOutlet<Transform>("WaitingListView");
        OneSaleButton = GetOutlet<Button>("OneSaleButton");
        CoinText = GetOutlet<Text>("CoinText");

        totleCoin = 0;
        PriceValueText.text = "0";

        SellButton.onClick.AddListener(OnSellClick);

        // Must exist before RefreshBagItem below, which checks each bag position against it.
        waitingSell = new Dictionary<int, string>();

        // Also needed before RefreshBagItem, which writes the scroll position.
        scrollRect = ItemsPanel.GetComponent<ScrollRect>();

        // The callbacks are attached before the lists first get Data in GenerateSellItems and
        // RefreshBagItem.
        InitShopListView();
        GenerateSellItems();
        InitBagListView();
        RefreshBagItem();
        RefreshMoney();
        OneSaleButton.onClick.AddListener(OnOnceSell);
        itemHandle = (x) => {
            // Redraws the bag at the current scroll position instead of jumping back to the top.
            RefreshBagItem(scrollRect.verticalNormalizedPosition);
            return true;
        };
        EventSystem.Instance.SubscribeEventChannel("RefreshItem", itemHandle);
    }

    public override void Cleanup() {
        EventSystem.Instance.UnsubscribeEventChannel("RefreshItem", itemHandle);
    }

    /// <summary>
    /// 一键回收
    /// </summary>
    private void OnOnceSell() {
        int whiteCount = 0;
        int blueCount = 0;
        List<string> keyList = new List<string>();
        Dictionary<string, object> items = null;
        if (SweeperMgr.Instance.IsPlaying) {
            items = Player.Curr.ChapterData.Items;
        }
        else {
            items = Player.Curr.Prop.GetReadOnlyDbase();
        }
        foreach (KeyValuePair<string, object> data in items) {
            var propDb = (Dbase)data.Value;
            // Collects only records with type 1 and a quality of 0 or 1; quality 0 adds to the
            // first count in the message and quality 1 to the second.
            if (propDb.QueryInt("type") == 1) {
                var extreDb = propDb.QueryDbase("extre");
                var quality = extreDb.QueryInt("quality");
                if (quality <= 1) {
                    // If any collected item sits in a waiting slot, all five slots are emptied,
                    // not just that one. This happens before the confirmation below, so it stays
                    // in effect whichever answer the player gives.
                    if (CheckItemInWaiting(data.Key)) {
                        ClearWaitingPanel();
                    }
                    if (quality == 0) {
                        whiteCount++;
                    }
                    else if (quality == 1) {
                        blueCount++;
                    }
                    keyList.Add(data.Key);
                }
            }
        }
        // When nothing is collected, only a tip is shown and no confirmation is asked.
        if (keyList.Count <= 0) {
            TipsMgr.Instance.ShowSmallTip("包裹中没有白色与蓝色品质的装备！");
            return;
        }
        // Runs only after the player confirms; positions are looked up again at that point, and
        // the price is unit price times the quality multiplier times amount, as in the sale queue,
        // e.g. 3 quality 1 items at 20 give 120 coins.
        System.Action action = () => {
            var sellCoin = 0;
            foreach (var key in keyList) {
                var prop = PlayerMgr.Instance.FindPropByPosition(key);
                var amount = prop.QueryInt("amount");
                var classId = prop.QueryString("classId");
                var sellPrice = ItemsMgr.Instance.GetItemSellPrice(classId) * Utils.SHOPEQUIPMENGTSELL[prop.QueryDbase("extre").QueryInt("quality")];
                PlayerMgr.Instance.UseItem(key, amount);
                sellCoin += sellPrice * amount;
            }
            var bonusDb = new Dbase(new object[] { "type", "money", "num", sellCoin });
            // Paid as a money bonus, so the coins pass through the BeforeBonus and AfterBonus
            // events and land in the coin store that RefreshMoney reads next.
            BonusMgr.Instance.DoBonus(Player.Curr, bonusDb, string.Empty);
            RefreshMoney();
            // The two counts were taken when the button was pressed, not when the sale ran.
            var msg = string.Format("卖出{0}件白装，{1}件蓝装，获得金币{2}个。", whiteCount, blueCount, sellCoin);
            Debug.Log(msg);
            TipsMgr.Instance.ShowSmallTip(msg);
        };
        TipsMgr.Instance.ShowConfirm("是否确定一键回收白装与蓝装？", action);
    }

    public void RefreshMoney() {
        int coin = 0;
        if (SweeperMgr.Instance.IsPlaying) {
            coin = Player.Curr.ChapterData.Coin;
        }
        else {
            coin = Player.Curr.Profile.Money;
            // Outside play, the main dialog is refreshed as well.
            MainDlg.Instance.RefreshDlg();
        }
        CoinText.text = Utils.FormateNumber(coin);
    }

    private void GenerateSellItems() {
        List<Dbase> sellItems = null;
        if (SweeperMgr.Instance.IsPlaying) {
            // During play the list object comes straight from SweeperMgr; RefreshSellItem copies
            // it before sorting, so that list's own order is left as it is.
            sellItems = SweeperMgr.Instance.SellItems;
        }
        else {
            sellItems = new List<Dbase>();
            // Outside play, the goods are the values of the profile's ShopSell store.
            foreach (KeyValuePair<string, object> data in Player.Curr.Profile.ShopSell) {
                sellItems.Add((Dbase)data.Value);
            }
        }
        RefreshSellItem(sellItems);
    }

    private void RefreshSellItem(List<Dbase> goods) {
        shopList = new List<Dbase>();
        foreach (var good in goods) {
            shopList.Add(good);
        }
        shopList.Sort(Compare);
        SellPanel.Data = shopList;
    }

    public void RefreshBagItem(float vPos = 1f) {
        itemList = new List<Dbase>();
        Dictionary<string, object> items = null;
        if (SweeperMgr.Instance.IsPlaying) {
            items = Player.Curr.ChapterData.Items;
        }
        else {
            items = Player.Curr.Prop.GetReadOnlyDbase();
        }
        foreach (KeyValuePair<string, object> data in items) {
            var propDb = (Dbase)data.Value;
            // Empty stacks and positions already in a waiting slot are left out of the bag view.
            if (propDb.QueryInt("amount") > 0 && !CheckItemInWaiting(data.Key)) {
                var itemDb = new Dbase() {
                {"position", data.Key},
                {"classId", propDb.QueryString("classId")},
                {"amount", propDb.QueryInt("amount")},
                {"lock", propDb.QueryBoolean("lock")},
                {"fresh", propDb.QueryBoolean("fresh")}
            };
                var extreDb = propDb.QueryDbase("extre");
                if (extreDb != null) {
                    // strengthLevel is present only for props that carry an "extre" record.
                    itemDb.Add("strengthLevel", extreDb.QueryInt("strengthLevel"));
                }
                itemList.Add(itemDb);
            }
        }
        itemList.Sort(CompareByPos);
        ItemsPanel.Data = itemList;
        // In Unity's normalized scroll position, 1 is the top and is the default; callers that
        // want to stay in place pass the current value.
        scrollRect.verticalNormalizedPosition = vPos;
    }

    /// <summary>
    /// 检查物品是否处于待出售状态
    /// </summary>
    private bool CheckItemInWaiting(string position) {
        // Linear scan of at most five slots, matching on position.
        foreach (var w in waitingSell) {
            if (w.Value.Equals(position)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Orders goods by type descending, then sortedValue ascending, then classId descending
    /// compared as integers. E.g. with equal type and sortedValue, classId 1002 comes before 1001.
    /// A non-numeric classId makes int.Parse throw.
    /// </summary>
    private int Compare(Dbase x, Dbase y) {
        var xType = x.QueryInt("type");
        var yType = y.QueryInt("type");
        if (xType == yType) {
            var xSorted = x.QueryInt("sortedValue");
            var ySorted = y.QueryInt("sortedValue");
            if (xSorted == ySorted) {
                var xId = int.Parse(x.QueryString("classId"));
                var yId = int.Parse(y.QueryString("classId"));
                return yId.CompareTo(xId);
            }
            else {
                return xSorted.CompareTo(ySorted);
            }
        }
        else {
            return yType.CompareTo(xType);
        }
    }

    /// <summary>
    /// Positions are compared as integers, so "9" sorts before "10", unlike string order; a
    /// non-numeric position makes int.Parse throw.
    /// </summary>
    private int CompareByPos(Dbase x, Dbase y) {
        var xPos = int.Parse(x.QueryString("position"));
        var yPos = int.Parse(y.QueryString("position"));
        return xPos.CompareTo(yPos);
    }

    /// <summary>
    /// Uses the same source choice as GenerateSellItems, so goods can be redrawn from outside the
    /// dialog.
    /// </summary>
    public void RefreshSellListView() {
        if (SweeperMgr.Instance.IsPlaying) {
            RefreshSellItem(SweeperMgr.Instance.SellItems);
        }
        else {
            var sellItems = new List<Dbase>();
            foreach (KeyValuePair<string, object> data in Player.Curr.Profile.ShopSell) {
                sellItems.Add((Dbase)data.Value);
            }
            RefreshSellItem(sellItems);
        }
    }

    private void InitShopListView() {
        // Both lists share the dispose and name callbacks but each has its own create and refresh
        // callbacks.
        SellPanel.onCreateItem += OnCreateSellItem;
        SellPanel.onDisposeItem += OnDisposeItem;
        SellPanel.onGetItemName += OnGetName;
        SellPanel.onRefreshItem += OnRefreshSellData;
    }

    private void InitBagListView() {
        ItemsPanel.onCreateItem += OnCreateItem;
        ItemsPanel.onDisposeItem += OnDisposeItem;
        ItemsPanel.onGetItemName += OnGetName;
        ItemsPanel.onRefreshItem += OnRefreshData;
    }

    private void OnSellClick() {
        // Every waiting stack is used up in full, before the coin check below.
        foreach (var w in waitingSell) {
            var propDb = PlayerMgr.Instance.FindPropByPosition(w.Value);
            var amount = propDb.QueryInt("amount");
            PlayerMgr.Instance.UseItem(w.Value, amount);
        }
        // Coins are paid, and the slots emptied, only when the cached total is positive.
        if (totleCoin > 0) {
            var bonusDb = new Dbase(new object[] {
                    "type", "money",
                    "num", totleCoin
                });
            LogMgr.Instance.Debug("获得 {0} 金币", totleCoin);
            BonusMgr.Instance.DoBonus(Player.Curr, bonusDb, string.Empty);
            ClearWaitingPanel();
        }
        RefreshMoney();
    }

    /// <summary>
    /// 添加物品到代出售框内
    /// </summary>
    public void AddItemToWaitingSell(string position, int index) {
        // With five slots taken the call is ignored, even when index names a slot that is already
        // in use.
        if (waitingSell.Count >= 5) {
            return;
        }
        var sellProp = PlayerMgr.Instance.FindPropByPosition(position);
        string tmpStr = string.Empty;
        // An occupied slot is replaced: its old position is dropped and comes back into the bag on
        // the redraw below.
        if (waitingSell.TryGetValue(index, out tmpStr)) {
            waitingSell.Remove(index);
        }
        waitingSell.Add(index, position);
        // The child of WaitingListView at the same index is that slot's box, so index must be from
        // 0 to 4.
        var go = WaitingListView.GetChild(index).gameObject;
        ReplaceWaitingBox(go, sellProp);
        RefreshBagItem(scrollRect.verticalNormalizedPosition);
        RefreshSellPrice();
    }

    /// <summary>
    /// 取消准备出售物品
    /// </summary>
    public void AddItemToBag(string position) {
        var index = 0;
        // Finds the slot holding the position; the redraw below then shows the item in the bag
        // again and lowers the price.
        foreach (var w in waitingSell) {
            if (w.Value.Equals(position)) {
                index = w.Key;
            }
        }
        waitingSell.Remove(index);
        RefreshBagItem(scrollRect.verticalNormalizedPosition);
        RefreshSellPrice();
    }

    private void ReplaceWaitingBox(GameObject go, Dbase sellProp) {
        // Gives the box its position and prop record, and the box draws itself from them.
        var waitingCtrl = go.GetComponent<WaitingSellBoxCtrl>();
        Dbase extreDb = sellProp.QueryDbase("extre");
        if (extreDb != null) {
            waitingCtrl.extreDb = extreDb;
        }
        waitingCtrl.position = sellProp.QueryString("position");
        waitingCtrl.RefreshData(sellProp);
    }

    private void ClearWaitingPanel() {
        // A new empty map replaces the old one; then every box is blanked and its image made fully
        // transparent through a zero alpha.
        waitingSell = new Dictionary<int, string>();
        for (int i = 0; i < 5; i++) {
            var go = WaitingListView.GetChild(i).gameObject;
            var waitingBox = go.GetComponent<WaitingSellBoxCtrl>();
            waitingBox.amountText.text = string.Empty;
            waitingBox.spriteImage.sprite = null;
            waitingBox.spriteImage.color = new Color(1f, 1f, 1f, 0f);
        }
        // Brings totleCoin and the price label back to 0.
        RefreshSellPrice();
    }

    private void RefreshSellPrice() {
        var totle = 0;
        for (int i = 0; i < 5; i++) {
            var position = string.Empty;
            // Only occupied slots count; quality comes from "extre" and is 0 when there is none.
            if (waitingSell.TryGetValue(i, out position)) {
                var sellProp = PlayerMgr.Instance.FindPropByPosition(position);
                var classId = sellProp.QueryString("classId");
                var extreDb = sellProp.QueryDbase("extre");
                var quality = 0;
                var sellPrice = 0;
                if (extreDb != null) {
                    quality = extreDb.QueryInt("quality");
                }
                // Quality 0 sells at the base price, and higher qualities multiply it by
                // Utils.SHOPEQUIPMENGTSELL[quality]. E.g. a stack of 4 at quality 0 with base
                // price 15 adds 60.
                if (quality > 0) {
                    sellPrice = ItemsMgr.Instance.GetItemSellPrice(classId) * Utils.SHOPEQUIPMENGTSELL[quality];
                }
                else {
                    sellPrice = ItemsMgr.Instance.GetItemSellPrice(classId);
                }
                totle += sellProp.QueryInt("amount") * sellPrice;
            }
        }
        totleCoin = totle;
        PriceValueText.text = Utils.FormateNumber(totle);
    }

    /// <summary>
    /// 查找出售版是否有空格
    /// </summary>
    public int FindWaitingIsEmpty() {
        // Returns the lowest free slot index, or -1 when all five are taken.
        int index = -1;
        for (int i = 0; i < 5; i++) {
            if (!waitingSell.ContainsKey(i)) {
                index = i;
                break;
            }
        }
        return index;
    }


    private GameObject OnCreateSellItem() {
        var original = LoadPrefab("SellItemBox");
        return GameObject.Instantiate(original);
    }

    private GameObject OnCreateWaitingItem() {
        var original = LoadPrefab("WaitingSellBox");
        return GameObject.Instantiate(original);
    }

    private GameObject OnCreateItem() {
        var original = LoadPrefab("ItemBox");
        return GameObject.Instantiate(original);
    }

    private void OnDisposeItem(GameObject go) {
        // List entries are destroyed when released, not pooled.
        GameObject.Destroy(go);
    }

    private string OnGetName(System.Object obj) {
        // The views name each entry by its classId.
        var data = (Dbase)obj;
        return data.QueryString("classId");
    }

    private void OnRefreshSellData(GameObject go, System.Object data) {
        var shopData = (Dbase)data;
        // Null data is skipped, and so is a box without the expected component.
        if (null == shopData) return;
        var itemBox = go.GetComponent<SellItemBoxCtrl>();
        if (null != itemBox) {
            itemBox.RefreshData(shopData);
        }
    }

    private void OnRefreshWaitingData(GameObject go, System.Object data) {
        var sellData = (Dbase)data;
        if (null == sellData) return;
        var waitingBox = go.GetComponent<WaitingSellBoxCtrl>();
        if (null != waitingBox) {
            waitingBox.RefreshData(sellData);
        }
    }

    private void OnRefreshData(GameObject go, System.Object data) {
        var propData = (Dbase)data;
        if (null == propData) return;
        var itemBox = go.GetComponent<ItemBoxCtrl>();
        if (null != itemBox) {
            itemBox.RefreshData(propData);
        }
    }
}

/*
 * Tests of buying and selling in the shops: buying from the main shop with and without enough
 * money, large prices, selling queued stacks in the level shop, one-click recycling of low-quality
 * equipment, and dragging a queued item while its copy flies back. UseCoinOut and UseCoin with
 * negative amounts add coins, outside and inside a run respectively. Confirm is the alert's
 * confirm button, clicked after each question the shop asks.
 */
using System.Collections.Generic;
using Mars.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class ShopTests
{
    const string Confirm = "click UITopCanvas/AlertDlg/BgImage/ConfirmButton";

    [Fact] public void BuyingWithEnoughMoneyTakesThePriceAndAddsTheItem() { Isolated.Run(GetType(), nameof(BuyingWithEnoughMoneyBody)); }
    static void BuyingWithEnoughMoneyBody()
    {
        var play = new Play();
        // A negative amount adds 100 coins, so a purchase at 40 leaves 60.
        PlayerMgr.Instance.UseCoinOut(-100);
        play.Do("click UICanvas/MainDlg/Bottom/ShopButton");
        Assert.Contains("是否花费40金币购买魔法药水？", play.Do("click UICanvas/ShopDlg/SellPanel/Content/10009"));
        play.Do(Confirm);
        Assert.Equal(60, Player.Curr.Profile.Money);
        Assert.Equal(1, PlayerMgr.Instance.GetItemCount("10009"));
        // A price above 9999 shows as "12K" and still buys.
        foreach (KeyValuePair<string, object> kv in Player.Curr.Profile.ShopSell)
            if (((Dbase)kv.Value).QueryString("classId") == "10009") ((Dbase)kv.Value).Set("price", 12345);
        // 20000 more coins: 60 + 20000 - 12345 = 7715 after the purchase.
        PlayerMgr.Instance.UseCoinOut(-20000);
        play.Do("click UICanvas/ShopDlg/CloseButton");
        Assert.Contains("10009/UnSellPanel/PriceText: 12K", play.Do("click UICanvas/MainDlg/Bottom/ShopButton"));
        Assert.Contains("是否花费12345金币购买魔法药水？", play.Do("click UICanvas/ShopDlg/SellPanel/Content/10009"));
        play.Do(Confirm);
        Assert.Equal(7715, Player.Curr.Profile.Money);
        Assert.Equal(2, PlayerMgr.Instance.GetItemCount("10009"));
        play.NoErrors();
    }

    [Fact] public void BuyingWithoutMoneyRefusesAndChangesNothing() { Isolated.Run(GetType(), nameof(BuyingWithoutMoneyBody)); }
    static void BuyingWithoutMoneyBody()
    {
        var play = new Play();
        play.Do("click UICanvas/MainDlg/Bottom/ShopButton");
        // Holding shows the item's tips without buying, and the tips are closed before the click.
        Assert.Contains("NameText: 魔法药水", play.Do("hold UICanvas/ShopDlg/SellPanel/Content/10009"));
        play.Do("click UICanvas/PropTipsDlg/CloseButton");
        // With 0 money the purchase is refused, and both money and item count stay at 0.
        Assert.Contains("身上金币不足！", play.Do("click UICanvas/ShopDlg/SellPanel/Content/10009"));
        Assert.Equal(0, Player.Curr.Profile.Money);
        Assert.Equal(0, PlayerMgr.Instance.GetItemCount("10009"));
        play.NoErrors();
    }

    [Fact] public void QueuedStacksSellForTheirTotalOnTheLevelShop() { Isolated.Run(GetType(), nameof(QueuedStacksSellBody)); }
    static void QueuedStacksSellBody()
    {
        var play = new Play();
        play.StartRun();
        // Level 5 with seed 15 puts the shop at tile 8 1.
        SweeperMgr.Instance.StartLevel(1, 5, 15);
        // 100 coins inside the run, so buying 10009 at 40 leaves 60.
        PlayerMgr.Instance.UseCoin(-100);
        PlayerMgr.Instance.DoBonus("10008", 3);
        PlayerMgr.Instance.DoBonus("10006");
        Assert.Contains("ShopDlg", play.Do("tile 8 1"));
        play.Do("click UICanvas/ShopDlg/SellPanel/Content/10009");
        play.Do(Confirm);
        Assert.Equal(60, Player.Curr.ChapterData.Coin);
        // Key 10006 is refused for sale, and the alert is confirmed to close it.
        Assert.Contains("钥匙不可出售", play.Do("click UICanvas/ShopDlg/ItemsPanel/Content/10006"));
        play.Do(Confirm);
        // The three 10008 and the bought 10009 are queued, and 38 is their total. Selling gives 60
        // + 38 = 98, removes both items and keeps the key.
        play.Do("click UICanvas/ShopDlg/ItemsPanel/Content/10008");
        Assert.Contains("PriceValueText: 38", play.Do("click UICanvas/ShopDlg/ItemsPanel/Content/10009"));
        play.Do("click UICanvas/ShopDlg/SellButton");
        Assert.Equal(98, Player.Curr.ChapterData.Coin);
        Assert.Equal(0, PlayerMgr.Instance.GetItemCount("10008") + PlayerMgr.Instance.GetItemCount("10009"));
        Assert.Equal(1, PlayerMgr.Instance.GetItemCount("10006"));
        play.NoErrors();
    }

    [Fact] public void OneClickRecycleSellsWhiteAndBlueAndKeepsTheRest() { Isolated.Run(GetType(), nameof(OneClickRecycleBody)); }
    static void OneClickRecycleBody()
    {
        var play = new Play();
        int coins = 0;
        foreach (KeyValuePair<string, object> kv in Player.Curr.Profile.ShopSell)
        {
            var good = (Dbase)kv.Value;
            // Only goods of type 1 are gained, each with its shop attributes. The expected coins
            // add sell price times the SHOPEQUIPMENGTSELL factor for each good of quality 1 or
            // below.
            if (good.QueryInt("type") != 1) continue;
            PlayerMgr.Instance.DoBonusOut(good.QueryString("classId"), 1, true, good.QueryDbase("extre"));
            if (good.QueryDbase("extre").QueryInt("quality") <= 1) coins += ItemsMgr.Instance.GetItemSellPrice(good.QueryString("classId")) * Utils.SHOPEQUIPMENGTSELL[good.QueryDbase("extre").QueryInt("quality")];
        }
        play.Do("click UICanvas/MainDlg/Bottom/ShopButton");
        Assert.Contains("是否确定一键回收白装与蓝装？", play.Do("click UICanvas/ShopDlg/OneSaleButton"));
        string screen = play.Do(Confirm);
        // Money started at 0, so the sum must appear in the message, in the HUD and as the
        // profile's Money.
        Assert.Contains("卖出1件白装，1件蓝装，获得金币" + coins + "个。", screen);
        Assert.Contains("  CoinText: " + coins, screen);
        Assert.Equal(coins, Player.Curr.Profile.Money);
        var kept = new List<int>();
        foreach (KeyValuePair<string, object> kv in Player.Curr.Prop.GetReadOnlyDbase())
            kept.Add(((Dbase)kv.Value).QueryDbase("extre").QueryInt("quality"));
        kept.Sort();
        // Only the pieces of quality 2 and 3 are left in the bag.
        Assert.Equal(new[] { 2, 3 }, kept);
        play.NoErrors();
    }

    [Fact] public void DraggingAQueuedItemAgainWhileItsCopyFliesBackStillReturnsIt() { Isolated.Run(GetType(), nameof(DraggingAgainBody)); }
    static void DraggingAgainBody()
    {
        var play = new Play();
        PlayerMgr.Instance.DoBonusOut("10008", 3);
        play.Do("click UICanvas/MainDlg/Bottom/ShopButton");
        // Queuing the stack gives a price that is not 0.
        Assert.DoesNotContain("PriceValueText: 0", play.Do("click UICanvas/ShopDlg/ItemsPanel/Content/10008"));
        var dlg = play.Dlg<ShopDlg>();
        // The first queued box, driven through its drag events directly.
        var box = dlg.WaitingListView.GetChild(0).GetComponent<EventTriggerListener>();
        // Dropped away the copy flies back for a second; a new drag meanwhile, dropped on the bag, unqueues.
        var away = new PointerEventData(null) { position = new Vector2(360, 1000) };
        var bag = new PointerEventData(null) { position = new Vector2(360, 500) };
        box.OnBeginDrag(away);
        box.OnEndDrag(away);
        // One frame between the drop and the next drag starts the copy flying back, so the second
        // drag overlaps its flight.
        EngineLoop.RunFrame();
        box.OnBeginDrag(away);
        box.OnDrag(bag);
        EngineLoop.RunFrame();
        box.OnEndDrag(bag);
        // After a second the price is back to 0, so the item is no longer queued, and no
        // SpriteImage copy is left in the dialog.
        Assert.Contains("PriceValueText: 0", play.Do("wait 1"));
        foreach (Transform child in dlg.transform) Assert.NotEqual("SpriteImage(Clone)", child.name);
        play.NoErrors();
    }
}

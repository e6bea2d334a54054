/*
 * Drives the backpack through scripted UI commands. Each Fact hands its static body, by name, to
 * Isolated.Run. Each body builds a Play, fills the bag or run through PlayerMgr, clicks dialogs
 * with play.Do, and checks both the returned screen text and the player data behind it. Items
 * given with the Out calls show in the bag without a run; StartRun comes first where a test needs
 * run state such as fightData, the map or chapter items. Every body ends with play.NoErrors.
 */
using System.Linq;
using Mars.Core;
using UnityEngine;
using Xunit;

public class BackPackTests
{
    /// <summary>
    /// Click prefix for a bag cell; appending the item's classId names the cell.
    /// </summary>
    const string Bag = "click UICanvas/BackPackDlg/EquipmentsPanel/Content/";

    /// <summary>
    /// Builds an equipment record from the given classId, slot type, level and base attribute
    /// string, with strengthLevel 2 and quality 1; classId doubles as its name.
    /// </summary>
    static Dbase Gear(string classId, int type, int level, string baseAttributes)
    {
        return new Dbase("classId", classId, "name", classId, "type", type, "level", level, "strengthLevel", 2,
            "quality", 1, "baseAttributes", baseAttributes, "extreAttributes", "");
    }

    [Fact] public void WearingMovesToTheSlotAndTakingOffReturns() { Isolated.Run(GetType(), nameof(WearingMovesToTheSlotAndTakingOffReturnsBody)); }
    static void WearingMovesToTheSlotAndTakingOffReturnsBody()
    {
        var play = new Play();
        PlayerMgr.Instance.BonusEquipOut(Gear("24001", 4, 1, "phyDefend/10"));
        Assert.Contains("HeroPanel/DefendValueText: 10\n", play.Do("click UICanvas/MainDlg/Bottom/BagButton"));
        // Defence is 10 before wearing. The tip lists the base +10 and a strengthening bonus of +8
        // from strengthLevel 2, so once worn 10 + 10 + 8 gives the 28 checked next.
        Assert.Contains("防御+10  <color=10420AFF>\t(强化+8)", play.Do(Bag + "24001"));
        string screen = play.Do("click UICanvas/EquipTipsDlg/ButtonPanel/UseButton");
        Assert.Contains("HeroPanel/DefendValueText: 28\n", screen);
        Assert.DoesNotContain("Content/24001", screen);
        // The worn piece sits under key "4", the same number as its type.
        Assert.Equal("24001", Player.Curr.Equipments.Query<Equipment>("4").GetReadOnlyDbase().QueryString("classId"));
        Assert.Contains("UseText: 卸下", play.Do("click UICanvas/BackPackDlg/EquipPanel/LeftEquip/Shoes"));
        screen = play.Do("click UICanvas/EquipTipsDlg/ButtonPanel/UseButton");
        Assert.Contains("HeroPanel/DefendValueText: 10\n", screen);
        Assert.Contains("Content/24001", screen);
        // Taking the piece off empties Equipments and puts the cell back in the bag.
        Assert.Equal(0, Player.Curr.Equipments.Count);
        play.NoErrors();
    }

    [Fact] public void GearAboveTheHerosLevelIsRefused() { Isolated.Run(GetType(), nameof(GearAboveTheHerosLevelIsRefusedBody)); }
    static void GearAboveTheHerosLevelIsRefusedBody()
    {
        var play = new Play();
        // Level 10 gear for a new hero: the use button must answer with the level message and
        // leave every slot empty.
        PlayerMgr.Instance.BonusEquipOut(Gear("22010", 2, 10, "phyDefend/30"));
        play.Do("click UICanvas/MainDlg/Bottom/BagButton");
        play.Do(Bag + "22010");
        Assert.Contains("ContentText: 等级不足！", play.Do("click UICanvas/EquipTipsDlg/ButtonPanel/UseButton"));
        Assert.Equal(0, Player.Curr.Equipments.Count);
        play.NoErrors();
    }

    [Fact] public void LifePotionInARunHealsAndIsUsedUp() { Isolated.Run(GetType(), nameof(LifePotionInARunHealsAndIsUsedUpBody)); }
    static void LifePotionInARunHealsAndIsUsedUpBody()
    {
        var play = new Play();
        play.StartRun();
        PlayerMgr.Instance.DoBonus("10008", 1);
        var fd = PlayerMgr.Instance.fightData;
        // Life drops by 500 first so the potion's 300 heal has room below the maximum.
        fd.life -= 500;
        int life = fd.life;
        play.Do("click UIButtomCanvas/MenuDlg/Top/HeadButton");
        play.Do(Bag + "10008");
        play.Do("click UICanvas/PropTipsDlg/UseButton");
        Assert.Equal(life + 300, fd.life);
        Assert.Equal(0, PlayerMgr.Instance.GetItemCount("10008"));
        // Closing the bag through its mask and opening the run inventory shows the potion count
        // there as 0 too.
        play.Do("click UICanvas/BackPackDlg/UIMask");
        Assert.Contains("LifeAmountText: 0", play.Do("click UIButtomCanvas/MenuDlg/Inventory/InventoryButton"));
        play.NoErrors();
    }

    [Fact] public void BombOnATargetClearsTheWallsAround() { Isolated.Run(GetType(), nameof(BombOnATargetClearsTheWallsAroundBody)); }
    static void BombOnATargetClearsTheWallsAroundBody()
    {
        var play = new Play();
        play.StartRun();
        PlayerMgr.Instance.DoBonus("10002", 1);
        var map = SweeperMgr.Instance.MapBehaviour;
        // Picks an inner wall with y above 1, so y - 1 is still at least 1 and the hero can stand
        // just below it.
        var wall = map.Stones.Cast<StoneBehaviour>().First(s => s is WallBehaviour && !s.IsFrame() && s.Pos.y > 1);
        SweeperMgr.Instance.ManPosition = MPos.B(wall.Pos.x, wall.Pos.y - 1);
        play.Do("click UIButtomCanvas/MenuDlg/Top/HeadButton");
        play.Do(Bag + "10002");
        // Using the bomb closes the bag and makes the wall's tile a range target; tapping that
        // tile destroys the wall and uses the bomb up.
        string screen = play.Do("click UICanvas/PropTipsDlg/UseButton");
        Assert.DoesNotContain("BackPackDlg", screen);
        Assert.NotNull(GameHost.RangeTarget(wall.Pos.x, wall.Pos.y));
        play.Do("tile " + wall.Pos.x + " " + wall.Pos.y);
        Assert.Equal(StoneState.DESTORY, wall.State);
        Assert.Equal(0, PlayerMgr.Instance.GetItemCount("10002"));
        play.NoErrors();
    }

    [Fact] public void SellingAStackPaysItsPriceButNotTheKey() { Isolated.Run(GetType(), nameof(SellingAStackPaysItsPriceButNotTheKeyBody)); }
    static void SellingAStackPaysItsPriceButNotTheKeyBody()
    {
        var play = new Play();
        // Three potions and one key go straight to the profile bag. Selling the potion stack
        // removes its cell and pays 30; the key is refused and money stays 30.
        PlayerMgr.Instance.DoBonusOut("10008", 3);
        PlayerMgr.Instance.DoBonusOut("10006", 1);
        play.Do("click UICanvas/MainDlg/Bottom/BagButton");
        play.Do(Bag + "10008");
        Assert.DoesNotContain("Content/10008", play.Do("click UICanvas/PropTipsDlg/SellButton"));
        Assert.Equal(30, Player.Curr.Profile.Money);
        play.Do(Bag + "10006");
        string screen = play.Do("click UICanvas/PropTipsDlg/SellButton");
        Assert.Contains("ContentText: 钥匙不可出售", screen);
        Assert.Contains("Content/10006", screen);
        Assert.Equal(30, Player.Curr.Profile.Money);
        play.NoErrors();
    }

    [Fact] public void ALockedItemShowsItsLock() { Isolated.Run(GetType(), nameof(ALockedItemShowsItsLockBody)); }
    static void ALockedItemShowsItsLockBody()
    {
        var play = new Play();
        PlayerMgr.Instance.BonusEquipOut(Gear("24001", 4, 1, "phyDefend/10"));
        // Locks the bag's only item by its key, after which its cell must carry a LockImage child.
        PlayerMgr.Instance.LockItem(false, Player.Curr.Prop.Single().Key);
        play.Do("click UICanvas/MainDlg/Bottom/BagButton");
        Assert.NotNull(GameHost.Find("UICanvas/BackPackDlg/EquipmentsPanel/Content/24001/LockImage"));
        play.NoErrors();
    }

    [Fact] public void GainingMoreThanAStackFillsSlotsUpToTheLimit() { Isolated.Run(GetType(), nameof(GainingMoreThanAStackBody)); }
    static void GainingMoreThanAStackBody()
    {
        var play = new Play();
        // 150 of one item splits into stacks of 99 and 51 in the profile bag, and 10009 gained
        // during a run splits the same way among the chapter items.
        PlayerMgr.Instance.DoBonusOut("10008", 150);
        Assert.Equal(new[] { 51, 99 }, Player.Curr.Prop.Select(p => ((Prop)p.Value).Amount).OrderBy(a => a));
        play.StartRun();
        PlayerMgr.Instance.DoBonus("10009", 150);
        Assert.Equal(new[] { 51, 99 }, Player.Curr.ChapterData.Items.Values.Cast<Dbase>()
            .Where(d => d.QueryString("classId") == "10009").Select(d => d.QueryInt("amount")).OrderBy(a => a));
        play.NoErrors();
    }
}

/*
 * Tests forge strengthening and the egg collection. OpenForge gives 1000 coins and pieces named by
 * a quality letter plus classId, then opens the forge. SeedRoll installs a RandomEx whose first
 * roll falls where a test needs it. Levels sums strengthLevel across the bag to show whether
 * strengthening took. Egg tests start level (1, 1, 1) and check the board, the pickup dialog and
 * the collection against Profile.Eggs.
 */
using System;
using System.Linq;
using Mars.Core;
using Xunit;

public class ForgeAndEggTests
{
    const string Forge = "click UICanvas/BlacksmithShopDlg/";

    static Play OpenForge(params string[] equips)
    {
        var play = new Play();
        // Spending -1000 leaves the coins at 1000, the figure LowerQualityBody checks.
        PlayerMgr.Instance.UseCoinOut(-1000);
        foreach (var e in equips)
            PlayerMgr.Instance.BonusEquipOut(EquipmentMgr.Instance.GenerateAttribute(e.Substring(1), e[0] == 'b' ? EquipQuality.BLUE : EquipQuality.WHITE));
        play.Do("click UICanvas/MainDlg/Bottom/BlacksmithButton");
        return play;
    }

    static int Levels() { return Player.Curr.Prop.Sum(p => ((Prop)p.Value).Extre.QueryInt("strengthLevel")); }

    static void SeedRoll(Func<int, bool> wanted)
    {
        int s = 1;
        while (!wanted(new RandomEx(s).Next(0, 100))) s++;
        RandomEx.Instance = new RandomEx(s);
    }

    [Fact] public void StrengtheningSpendsCoinsAndMaterialAndTheRollDecides() { Isolated.Run(GetType(), nameof(StrengtheningBody)); }
    static void StrengtheningBody()
    {
        var play = OpenForge("b21001", "b21001", "b21001");
        play.Do(Forge + "ItemsPanel/Content/21001");
        // With three blue 21001s picked, 90% shows before the first try.
        Assert.Contains("SuccessText: 90%", play.Do(Forge + "ItemsPanel/Content/21001"));
        SeedRoll(r => r < 90);
        play.Do(Forge + "CenterPanel/StrenghButton");
        Assert.NotNull(GameHost.Find("UICanvas/BlacksmithShopDlg/CenterPanel/SuccessMagic"));
        // On success, coins go 1000 - 20 = 980, one material is used (3 items become 2), and the
        // strengthLevel total becomes 1.
        Assert.Equal(980, Player.Curr.Profile.Money);
        Assert.Equal(2, Player.Curr.Prop.Count);
        Assert.Equal(1, Levels());
        Assert.Contains("SuccessText: 75%", play.Do(Forge + "ItemsPanel/Content/21001"));
        SeedRoll(r => r > 75);
        // At 75%, a roll above 75 fails. It still costs 40 more coins (980 to 940) and uses up the
        // material (2 items become 1), while levels stay at 1.
        Assert.Contains("强化失败！", play.Do(Forge + "CenterPanel/StrenghButton"));
        Assert.Equal(940, Player.Curr.Profile.Money);
        Assert.Equal(1, Player.Curr.Prop.Count);
        Assert.Equal(1, Levels());
        play.NoErrors();
    }

    [Fact] public void MaterialOfLowerQualityIsRefusedAndNothingSpent() { Isolated.Run(GetType(), nameof(LowerQualityBody)); }
    static void LowerQualityBody()
    {
        var play = OpenForge("b21001", "w22001");
        play.Do(Forge + "ItemsPanel/Content/21001");
        play.Do(Forge + "ItemsPanel/Content/22001");
        // A white material for a blue piece is refused before anything is spent: coins stay 1000,
        // both items remain and no levels are added.
        Assert.Contains("请放入同品阶及以上的材料装备！", play.Do(Forge + "CenterPanel/StrenghButton"));
        Assert.Equal(1000, Player.Curr.Profile.Money);
        Assert.Equal(2, Player.Curr.Prop.Count);
        Assert.Equal(0, Levels());
        play.NoErrors();
    }

    [Fact] public void TheSecondCellOfOneKindIsThePieceAndTheFirstItsMaterial() { Isolated.Run(GetType(), nameof(SecondCellBody)); }
    static void SecondCellBody()
    {
        var play = OpenForge("w22001", "b22001");
        // Two cells share classId 22001, so the second is named with #2.
        Assert.Contains("ItemsPanel/Content/22001#2\n", play.Do("show"));
        play.Do(Forge + "ItemsPanel/Content/22001#2");
        play.Do(Forge + "ItemsPanel/Content/22001");
        SeedRoll(r => r < 90);
        play.Do(Forge + "CenterPanel/StrenghButton");
        // The one item left is white at strength 1, so the blue one was used as material.
        var left = ((Prop)Player.Curr.Prop.Single().Value).Extre;
        Assert.Equal((int)EquipQuality.WHITE, left.QueryInt("quality"));
        Assert.Equal(1, left.QueryInt("strengthLevel"));
        play.NoErrors();
    }

    static bool EggOnBoard()
    {
        return SweeperMgr.Instance.MapBehaviour.Stones.Cast<StoneBehaviour>().Any(s => s is ItemBehaviour && ((ItemBehaviour)s).SubType == ItemType.EGG);
    }

    [Fact] public void PickingUpAnEggRecordsItAndShowsItsStory() { Isolated.Run(GetType(), nameof(PickingUpAnEggBody)); }
    static void PickingUpAnEggBody()
    {
        var play = new Play();
        play.StartRun();
        SweeperMgr.Instance.StartLevel(1, 1, 1);
        // Level (1, 1, 1) has an egg at tile 4 2. Picking it up shows its story and records 10028
        // in Profile.Eggs.
        string screen = play.Do("tile 4 2");
        Assert.Contains("TitleText: 洞口的旧蛋", screen);
        Assert.Contains("ContentText: 洞口的石缝里躺着一枚旧蛋。", screen);
        Assert.True(Player.Curr.Profile.Eggs.ContainsKey("10028"));
        play.NoErrors();
    }

    [Fact] public void AFoundEggIsNotPlacedAgain() { Isolated.Run(GetType(), nameof(AFoundEggBody)); }
    static void AFoundEggBody()
    {
        var play = new Play();
        play.StartRun();
        SweeperMgr.Instance.StartLevel(1, 1, 1);
        Assert.True(EggOnBoard());
        // Once 10028 is recorded, restarting the same level places no egg.
        Player.Curr.Profile.Eggs.Add("10028", true);
        SweeperMgr.Instance.StartLevel(1, 1, 1);
        Assert.False(EggOnBoard());
        play.NoErrors();
    }

    [Fact] public void TheCollectionShowsFoundEggsAndHidesTheOthers() { Isolated.Run(GetType(), nameof(CollectionBody)); }
    static void CollectionBody()
    {
        var play = new Play();
        Player.Curr.Profile.Eggs.Add("10029", true);
        string screen = play.Do("click UICanvas/MainDlg/Bottom/TaskButton");
        // Only 10029 is found, so its title shows while 10028 and 10030 show the hidden
        // placeholder; tapping an unfound egg opens no story dialog.
        Assert.Contains("EggsPanel/10028/TitleText: ?????", screen);
        Assert.Contains("EggsPanel/10029/TitleText: 发光的蛋", screen);
        Assert.Contains("EggsPanel/10030/TitleText: ?????", screen);
        Assert.DoesNotContain("EggshellDlg", play.Do("click UICanvas/EggListDlg/EggsPanel/10028"));
        Assert.Contains("ContentText: 这枚蛋在黑暗中微微发光。", play.Do("click UICanvas/EggListDlg/EggsPanel/10029"));
        play.NoErrors();
    }
}

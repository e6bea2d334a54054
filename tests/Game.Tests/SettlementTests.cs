/*
 * Tests of what a run leaves behind when it ends: quitting from the HUD, a settled win, and a run
 * left on level 2 that a later start continues or restarts. Gain adds one piece of equipment with
 * generated attributes of the given quality. The left-run case chains three isolated bodies on one
 * save folder. The folder's path travels through AppContext data, because each body runs in a
 * fresh load context where the test class's static fields start over.
 */
using System;
using System.IO;
using Mars.Core;
using Xunit;

public class SettlementTests
{
    static void Gain(string classId, EquipQuality quality)
    {
        PlayerMgr.Instance.DoBonus(classId, 1, true, EquipmentMgr.Instance.GenerateAttribute(classId, quality));
    }

    [Fact] public void QuitFromTheHudKeepsByTheLossRules() { Isolated.Run(GetType(), nameof(QuitBody)); }
    static void QuitBody()
    {
        var play = new Play();
        play.StartRun();
        // Coins, exp, one 10029 and two 10008 are gained inside the run; after quitting, the coins
        // and exp carry over, 10029 is kept and 10008 is gone, as asserted below.
        Player.Curr.ChapterData.Coin = 120;
        Player.Curr.ChapterData.Exp = 30;
        PlayerMgr.Instance.DoBonus("10029");
        PlayerMgr.Instance.DoBonus("10008", 2);
        Assert.Contains("是否返回主界面？", play.Do("click UIButtomCanvas/MenuDlg/Top/SettingButton"));
        // Confirming the quit shows the liquidation dialog, and its back button returns to a
        // screen with no board.
        Assert.Contains("LiquidationDlg", play.Do("click UITopCanvas/AlertDlg/BgImage/ConfirmButton"));
        string screen = play.Do("click UICanvas/LiquidationDlg/CenterPanel/BackButton");
        Assert.Contains("Top/CoinText: 120", screen);
        Assert.DoesNotContain("board", screen);
        Assert.Equal(30, PlayerMgr.Instance.GetCurPartner().Exp);
        Assert.NotNull(PlayerMgr.Instance.FindPropByClassId("10029"));
        Assert.Null(PlayerMgr.Instance.FindPropByClassId("10008"));
        // PlayingChapter is back at 0 once the run is settled.
        Assert.Equal(0, Player.Curr.Profile.PlayingChapter);
        play.NoErrors();
    }

    [Fact] public void ASettledWinKeepsTheBag() { Isolated.Run(GetType(), nameof(WinBody)); }
    static void WinBody()
    {
        var play = new Play();
        play.StartRun();
        PlayerMgr.Instance.DoBonus("10011");
        Gain("22001", EquipQuality.ORANGE);
        Gain("23001", EquipQuality.ORANGE);
        Player.Curr.ChapterData.Coin = 75;
        play.Do("click UIButtomCanvas/MenuDlg/Top/HeadButton");
        play.Do("click UICanvas/BackPackDlg/EquipmentsPanel/Content/10011");
        // Using item 10011 from the bag ends the run and opens the liquidation dialog; closing it
        // keeps the coins and both pieces of equipment.
        Assert.Contains("LiquidationDlg", play.Do("click UICanvas/PropTipsDlg/UseButton"));
        string screen = play.Do("click UICanvas/LiquidationDlg/CenterPanel/CloseButton");
        Assert.Contains("Top/CoinText: 75", screen);
        Assert.NotNull(PlayerMgr.Instance.FindPropByClassId("22001"));
        Assert.NotNull(PlayerMgr.Instance.FindPropByClassId("23001"));
        play.NoErrors();
    }

    // A run left on level 2: the next start offers it; continuing rebuilds the same board, restarting clears it.
    [Fact] public void ARunLeftOnLevel2IsOfferedAgain()
    {
        // The path is set once here and read by each body through Data.
        AppContext.SetData("SettlementData", Path.Combine(Path.GetTempPath(), "sweeper-test-" + Guid.NewGuid().ToString("N")));
        Isolated.Run(GetType(), nameof(LeaveBody));
        Isolated.Run(GetType(), nameof(ContinueBody));
        Isolated.Run(GetType(), nameof(RestartBody));
    }

    static string Data { get { return (string)AppContext.GetData("SettlementData"); } }

    static string Board()
    {
        var stones = SweeperMgr.Instance.MapBehaviour.Stones;
        string board = "";
        foreach (var s in stones)
            board += s.GetType().Name + (s as MonsterBehaviour)?.ClassId + (s as ItemBehaviour)?.SubType + ",";
        return board;
    }

    static void LeaveBody()
    {
        var play = new Play(Data);
        play.StartRun();
        BonusMgr.Instance.DoBonus(Player.Curr, new Dbase("type", "exp", "num", 300));
        // The damage and SetFightData are stored with the run, so the continued game shows 514 of
        // 1028 life.
        PlayerMgr.Instance.fightData.DoDamage(514);
        Player.Curr.ChapterData.SetFightData();
        SweeperMgr.Instance.EndLevel();
        // Level 2 without a seed; its board goes into board.txt so the next start can compare the
        // rebuilt board with it.
        SweeperMgr.Instance.StartLevel(1, 2);
        play.Do("wait 0.1");
        File.WriteAllText(Path.Combine(Data, "board.txt"), Board());
        play.NoErrors();
    }

    static void ContinueBody()
    {
        var play = new Play(Data);
        // The start itself asks whether to continue the saved level, and confirming enters level
        // 2.
        Assert.Contains("是否继续上次的关卡", ScreenPrinter.Print());
        string screen = play.Do("click UITopCanvas/AlertDlg/BgImage/ConfirmButton");
        Assert.Contains("章节(幽暗洞窟/2)", screen);
        // Hero level 3 (from the exp), above the partner's saved level: its max life comes back.
        Assert.Contains("Top/LifeValueText: 514/1028", screen);
        Assert.Equal(File.ReadAllText(Path.Combine(Data, "board.txt")), Board());
        play.NoErrors();
    }

    static void RestartBody()
    {
        var play = new Play(Data);
        play.Do("click UITopCanvas/AlertDlg/BgImage/CancleButton");
        // Cancelling clears the saved level: the stored profile's zj_plv is 0 and no board is
        // shown.
        Assert.Equal(0, Persistence.Get<Dbase>("profile", "me").QueryInt("zj_plv"));
        Assert.DoesNotContain("board", play.Do("show"));
        play.NoErrors();
    }
}

/*
 * Tests of the game's start: loading to the main screen, a locked button's tip, opening a later
 * chapter, a second start reading what the first one saved, and a save folder that cannot be
 * written. The save-and-reload case runs two isolated bodies on one folder named after the process
 * id. That folder is deleted first, so leftovers from an earlier run cannot affect the result.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StartTests
{
    static readonly string SecondStartData = Path.Combine(Path.GetTempPath(), "sweeper-test-second-start-" + System.Environment.ProcessId);

    [Fact] public void LoadsToTheMainScreen() { Isolated.Run(GetType(), nameof(LoadsToTheMainScreenBody)); }
    static void LoadsToTheMainScreenBody()
    {
        var play = new Play();
        play.NoErrors();
        // Loading ends with the progress text at 100% and the Loading object gone.
        Assert.Equal("100%", play.Host.ProgText.text);
        Assert.Null(GameHost.Find("Loading"));
        string screen = ScreenPrinter.Print();
        Assert.Contains("Top/LevelText: lv.1", screen);
        Assert.Contains("Top/CoinText: 0", screen);
        Assert.Contains("Top/DiamondText: 0", screen);
    }

    [Fact] public void LockedButtonShowsItsTipThatCloses() { Isolated.Run(GetType(), nameof(LockedButtonShowsItsTipThatClosesBody)); }
    static void LockedButtonShowsItsTipThatClosesBody()
    {
        var play = new Play();
        Assert.Contains("BgImage/ContentText: 功能未开启", play.Do("click UICanvas/MainDlg/Bottom/RankButton"));
        // Confirming closes the alert.
        Assert.DoesNotContain("AlertDlg", play.Do("click UITopCanvas/AlertDlg/BgImage/ConfirmButton"));
        play.NoErrors();
    }

    [Fact] public void LaterChapterStartsOnceThePreviousIsFinished() { Isolated.Run(GetType(), nameof(LaterChapterStartsOnceThePreviousIsFinishedBody)); }
    static void LaterChapterStartsOnceThePreviousIsFinishedBody()
    {
        var play = new Play();
        // The shipped tables hold one chapter; a second one like it is listed for this case.
        var chapters = (Dictionary<int, ChapterCfg>)typeof(ChapterMgr).GetField("id2Chapters", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ChapterMgr.Instance);
        var first = chapters[1];
        chapters.Add(2, new ChapterCfg { ID = 2, TotalLevel = first.TotalLevel, Name = "第二章", BossId = first.BossId, Desc = first.Desc, Monsters = first.Monsters });
        DlgMgr.Instance.OpenDlg("ChapterLevelDlg", 2);
        // While chapter 1 is unfinished, Level1 of chapter 2 stays on the level dialog and no
        // level starts.
        Assert.Contains("ChapterLevelDlg", play.Do("click UICanvas/ChapterLevelDlg/LevelListPanel/Level1"));
        Assert.False(SweeperMgr.Instance.IsPlaying);
        // Marking chapter 1 finished at its total level lets the same click start chapter 2, whose
        // BeginLevel is 21.
        Player.Curr.Profile.SetChapterFinishLevel(1, first.TotalLevel);
        Assert.Contains("board 章节(第二章/1)", play.Do("click UICanvas/ChapterLevelDlg/LevelListPanel/Level1"));
        Assert.Equal(21, Player.Curr.ChapterData.BeginLevel);
        play.NoErrors();
    }

    [Fact] public void SecondStartFindsWhatTheFirstSaved()
    {
        if (Directory.Exists(SecondStartData))
            Directory.Delete(SecondStartData, true);
        Isolated.Run(GetType(), nameof(FirstStartBody));
        Isolated.Run(GetType(), nameof(SecondStartBody));
    }
    static void FirstStartBody()
    {
        var play = new Play(SecondStartData);
        // 75 coins, two 10008 and one 10009 are gained outside a run, and then 10009 is used up,
        // with host time passed after each step.
        PlayerMgr.Instance.UseCoinOut(-75);
        PlayerMgr.Instance.DoBonusOut("10008", 2);
        PlayerMgr.Instance.DoBonusOut("10009", 1);
        PlayerMgr.Instance.GetCurPartner().Exp = 123;
        play.Do("wait 0.1");
        PlayerMgr.Instance.UseItem(PlayerMgr.Instance.FindPropByClassId("10009").QueryString("position"));
        play.Do("wait 0.1");
    }
    static void SecondStartBody()
    {
        new Play(SecondStartData);
        Assert.Equal(75, Player.Curr.Profile.Money);
        // The amount must read back as an int, not as another numeric type.
        Assert.IsType<int>(PlayerMgr.Instance.FindPropByClassId("10008")["amount"]);
        Assert.Equal(2, PlayerMgr.Instance.GetItemCount("10008"));
        Assert.Null(PlayerMgr.Instance.FindPropByClassId("10009"));
        Assert.Equal(123, PlayerMgr.Instance.GetCurPartner().Exp);
        Assert.Contains("Top/CoinText: 75", ScreenPrinter.Print());
    }

    [Fact] public void UnwritableSaveFolderStopsTheLoading() { Isolated.Run(GetType(), nameof(UnwritableSaveFolderStopsTheLoadingBody)); }
    static void UnwritableSaveFolderStopsTheLoadingBody()
    {
        // A temp file, not a folder, so a save path under it cannot be created.
        string file = Path.GetTempFileName();
        var play = new Play(Path.Combine(file, "save"));
        // Loading stops on the storage error text, and the main dialog never opens.
        Assert.Equal("存档测试失败（请确认存储权限并检查存储空间）！", play.Host.ProgText.text);
        Assert.Null(DlgMgr.Instance.GetDialog("MainDlg"));
    }
}

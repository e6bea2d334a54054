/*
 * Tests of a run on the board: starting from the main screen, building boards from seeds, tapping,
 * marking and walking, rebuilding a stone in place, keys on deep floors, coins, and the exit that
 * leads to level 2. Most bodies begin with Seeded, which enters a run as a player would, then ends
 * that level and rebuilds level 1 from a fixed seed, so the tile positions used below are known.
 * Board renders every stone's type and state as one string, so two boards can be compared by
 * equality. Each body runs isolated, so SweeperMgr and Player start fresh.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests
{
    /// <summary>A run started from the main screen, then level 1 rebuilt from a fixed seed.</summary>
    static Play Seeded(int seed)
    {
        var play = new Play();
        play.StartRun();
        // The level that StartRun opened is ended first, so StartLevel builds the seeded board in
        // its place.
        SweeperMgr.Instance.EndLevel();
        SweeperMgr.Instance.StartLevel(1, 1, seed);
        // A 0.1 second wait through the host lets the new level settle before it is read or
        // tapped.
        play.Do("wait 0.1");
        return play;
    }

    /// <summary>
    /// Stones are listed in the map's own order, so equal strings mean the same type and state at
    /// every position.
    /// </summary>
    static string Board() { return string.Join(",", SweeperMgr.Instance.MapBehaviour.Stones.Cast<StoneBehaviour>().Select(s => s.GetType().Name + s.State)); }

    [Fact] public void StartsARunFromTheMainScreen() { Isolated.Run(GetType(), nameof(StartsARunFromTheMainScreenBody)); }
    static void StartsARunFromTheMainScreenBody()
    {
        var play = new Play();
        string screen = play.StartRun();
        var map = SweeperMgr.Instance.MapBehaviour;
        // The printed board line names the chapter and level, the 10x13 size and the hero's start
        // tile.
        Assert.Contains("board 章节(幽暗洞窟/1) 10x13, hero at 5,1", screen);
        Assert.Contains("Top/ChapterLevelText: 1\n", screen);
        // The counts are read from the map and compared against the totals of 6 common and 1 rare.
        Assert.Contains("Top/CommonAmountText: " + map.MonsterAmount[Grade.COMMON] + "/6", screen);
        Assert.Contains("Top/RareAmountText: " + map.MonsterAmount[Grade.RARE] + "/1", screen);
        Assert.Equal(1, Player.Curr.Profile.PlayingChapterLevel);
        Assert.Equal(1, Player.Curr.ChapterData.BeginLevel);
        // The life button sits in the inventory and is hidden until the inventory button is
        // clicked; the opened inventory must then be at full scale.
        Assert.DoesNotContain("LifeButton", screen);
        Assert.Contains("InventoryContents/LifeButton", play.Do("click UIButtomCanvas/MenuDlg/Inventory/InventoryButton"));
        Assert.Equal(Vector3.one, GameHost.Find("UIButtomCanvas/MenuDlg/Inventory/InventoryContents").transform.localScale);
        // The run's starting sword (attack +24) is worn and counts from the level's start.
        Assert.Contains("HeroPanel/AttackValueText: 54\n", play.Do("click UIButtomCanvas/MenuDlg/Top/HeadButton"));
        play.NoErrors();
    }

    [Fact] public void SameSeedGivesTheSameBoard() { Isolated.Run(GetType(), nameof(SameSeedGivesTheSameBoardBody)); }
    static void SameSeedGivesTheSameBoardBody()
    {
        // Building seed 2 twice must give the same Board string.
        var play = Seeded(2);
        string first = Board();
        SweeperMgr.Instance.EndLevel();
        SweeperMgr.Instance.StartLevel(1, 1, 2);
        Assert.Equal(first, Board());
        // Seed 2 lays egg 10028 beside the start: next to the hero, not on the hero's own tile.
        var map = SweeperMgr.Instance.MapBehaviour;
        // The birth tile itself holds a plain common stone, and the item from the seed lies on one
        // of its neighbours.
        Assert.IsType<CommonBehaviour>(map.GetStone(SweeperMgr.Instance.BirthPos));
        Assert.Contains(SweeperMgr.Instance.BirthPos.Neighbors(), p => map.GetStone(p) is ItemBehaviour);
        play.NoErrors();
    }

    [Fact] public void TapsFlipWalkAndMark() { Isolated.Run(GetType(), nameof(TapsFlipWalkAndMarkBody)); }
    static void TapsFlipWalkAndMarkBody()
    {
        var play = Seeded(1);
        var map = SweeperMgr.Instance.MapBehaviour;
        // After tapping 3 1, the hero stands at 4,1 and tile 3 1 is not in the UNCOVER state.
        Assert.Contains("hero at 4,1", play.Do("tile 3 1"));
        Assert.NotEqual(StoneState.UNCOVER, map.GetStone(MPos.B(3, 1)).State);
        Assert.Contains("hero at 6,2", play.Do("tile 6 2"));
        var tile = map.GetStone(MPos.B(8, 1));
        // Holding 8 1 sets its mark; each following tap or hold is checked against both the mark
        // and the state.
        play.Do("holdtile 8 1");
        Assert.True(tile.isSign);
        play.Do("tile 8 1");
        Assert.Equal(StoneState.UNCOVER, tile.State);
        play.Do("holdtile 8 1");
        play.Do("tile 8 1");
        Assert.False(tile.isSign);
        Assert.NotEqual(StoneState.UNCOVER, tile.State);
        // From (4,1) to (6,1) only x rises, and CalcDirection gives RIGHT.
        Assert.Equal(GDirection.RIGHT, Utils.CalcDirection(new Vector2(4, 1), new Vector2(6, 1)));
        play.NoErrors();
    }

    [Fact] public void ARecycledStoneTakesEachTapAndPressOnce() { Isolated.Run(GetType(), nameof(ARecycledStoneTakesEachTapAndPressOnceBody)); }
    static void ARecycledStoneTakesEachTapAndPressOnceBody()
    {
        var play = Seeded(1);
        var map = SweeperMgr.Instance.MapBehaviour;
        // A marked hidden tile, cleaned up and set up again, loses its mark and can be marked anew.
        var tile = map.GetStone(MPos.B(8, 1));
        // The mark is set before Cleanup, so the rebuilt stone must drop its SignTips child and
        // accept a new mark.
        play.Do("holdtile 8 1");
        tile.Cleanup();
        tile.Init(CommonData.Build(MPos.B(8, 1)), map);
        play.Do("wait 0.1");
        Assert.Null(tile.transform.Find("SignTips"));
        play.Do("holdtile 8 1");
        Assert.True(tile.isSign);
        // The shown exit, set up again, warns once for one tap without the key.
        foreach (int y in new[] { 1, 4, 5, 6, 7, 8 })
            play.Do("tile 3 " + y);
        var exit = map.GetStone(SweeperMgr.Instance.ExitPos);
        var data = ExitData.Build(SweeperMgr.Instance.ExitPos);
        // The fresh data is set to COVERED, the state a shown but locked exit has, before the
        // stone is rebuilt with it.
        data.State = StoneState.COVERED;
        exit.Cleanup();
        exit.Init(data, map);
        string screen = play.Do("tile 3 8");
        // Exactly one copy of the warning text means the tap was handled once, not by both the old
        // stone and the rebuilt one.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "需要钥匙才能打开！"));
        play.NoErrors();
    }

    [Fact] public void AFloorPast20WithoutABossGetsItsKey() { Isolated.Run(GetType(), nameof(AFloorPast20WithoutABossGetsItsKeyBody)); }
    static void AFloorPast20WithoutABossGetsItsKeyBody()
    {
        var play = Seeded(1);
        SweeperMgr.Instance.EndLevel();
        // Level 21, past 20, is built with seed 3, and exactly one monster must carry the key.
        SweeperMgr.Instance.StartLevel(1, 21, 3);
        play.Do("wait 0.1");
        Assert.Single(SweeperMgr.Instance.MapBehaviour.Stones.OfType<MonsterBehaviour>(), m => m.HasKey);
        play.NoErrors();
    }

    [Fact] public void SteppingOnCoinsAddsThem() { Isolated.Run(GetType(), nameof(SteppingOnCoinsAddsThemBody)); }
    static void SteppingOnCoinsAddsThemBody()
    {
        var play = Seeded(1);
        // On seed 1's board, tapping 3 1 and then 2 2 steps onto coins, and the HUD must print the
        // new total.
        play.Do("tile 3 1");
        string screen = play.Do("tile 2 2");
        Assert.True(Player.Curr.ChapterData.Coin > 0);
        Assert.Contains("Top/CoinText: " + Player.Curr.ChapterData.Coin + "\n", screen);
        play.NoErrors();
    }

    [Fact] public void TheExitNeedsTheKeyAndLeadsToLevel2() { Isolated.Run(GetType(), nameof(TheExitNeedsTheKeyAndLeadsToLevel2Body)); }
    static void TheExitNeedsTheKeyAndLeadsToLevel2Body()
    {
        var play = Seeded(1);
        // Reveals the path down column 3 to the exit at 3 8.
        foreach (int y in new[] { 1, 4, 5, 6, 7, 8 })
            play.Do("tile 3 " + y);
        var exit = SweeperMgr.Instance.MapBehaviour.GetStone(SweeperMgr.Instance.ExitPos);
        Assert.Equal(StoneState.COVERED, exit.State);
        Vector2 at;
        // Clicks the tile's screen point and runs the host for 0.2 seconds; the printed screen
        // must hold the warning, and the exit stays covered.
        play.Host.Click(play.Host.TileTarget(3, 8, out at), at);
        play.Host.Run(0.2f);
        Assert.Contains("需要钥匙才能打开！", ScreenPrinter.Print());
        Assert.Equal(StoneState.COVERED, exit.State);

        // Once the key is granted, the next tap moves the exit to DESTORY, and the tap after that
        // opens the chapter bonus dialog.
        BonusMgr.Instance.DoBonus(Player.Curr, Utils.GetMonsterKey());
        play.Do("tile 3 8");
        Assert.Equal(StoneState.DESTORY, exit.State);
        Assert.Contains("[UICanvas/ChapterBonusDlg(Clone)]", play.Do("tile 3 8"));
        var reward = SweeperMgr.Instance.ChapterBonus[0];
        var attrs = PlayerMgr.Instance.fightData.bonusAttr;
        // The expected values are computed before choosing: each reward's current attribute plus
        // its num. Choosing section A must raise each attribute by exactly that amount.
        var expected = reward.Select(r => attrs[r.QueryString("attribute")] + r.QueryInt("num")).ToArray();
        play.Do("click UICanvas/ChapterBonusDlg/SectionAButton");
        string screen = play.Do("click UICanvas/ChapterBonusDlg/NextButton");
        Assert.Contains("board 章节(幽暗洞窟/2)", screen);
        Assert.Contains("Top/ChapterLevelText: 2\n", screen);
        Assert.Equal(expected, reward.Select(r => PlayerMgr.Instance.fightData.bonusAttr[r.QueryString("attribute")]).ToArray());
        play.NoErrors();
    }
}

/*
 * Plays fights on a started run. The Fight helper reseeds RandomEx, picks a monster by the
 * caller's ordering, moves the hero next to it and taps it until the fight starts. WaitEnd then
 * advances time until the "fight" busy state clears. Bodies change life, mana, buffs or bonuses
 * directly through PlayerMgr, BonusMgr and FightData. They read results from those objects and
 * from the text play.Do returns. Fight needs StartRun to have built the map and hero first.
 */
using System.Linq;
using Mars.Core;
using UnityEngine;
using Xunit;

public class FightTests
{
    /// <summary>
    /// Tap target for the first skill's icon in the run menu.
    /// </summary>
    const string Skill1 = "click UIButtomCanvas/MenuDlg/SkillPanel/Skill1/SpriteImage";

    // A shown monster the hero is placed beside (through the game's own ChangePlayerPosition), then tapped;
    // a life given makes it strong enough to last.
    static MonsterBehaviour Fight(Play play, System.Func<MonsterBehaviour, int> order, int life = 0)
    {
        // A fixed seed makes RandomEx draws repeat from run to run.
        RandomEx.Instance = new RandomEx(7);
        var map = SweeperMgr.Instance.MapBehaviour;
        // OrderBy is stable, so the order function only ranks candidates; the first monster with a
        // valid CommonBehaviour neighbour wins, and First throws if none has one.
        var m = map.Stones.Cast<StoneBehaviour>().OfType<MonsterBehaviour>().OrderBy(order)
            .First(s => s.Pos.Neighbors().Any(p => map.IsValidPosition(p) && map.GetStone(p) is CommonBehaviour));
        SweeperMgr.Instance.ManBehaviour.ChangePlayerPosition(m.Pos.Neighbors().First(p => map.IsValidPosition(p) && map.GetStone(p) is CommonBehaviour), GDirection.UP);
        SweeperMgr.Instance.CoverStone(m);
        // Setting max_life along with life keeps the monster at full life, which FleeBody's final
        // check relies on.
        if (life > 0) m.FightData.life = m.FightData.max_life = life;
        string tap = "tile " + m.Pos.x + " " + m.Pos.y;
        // A masked monster gets one extra tap before the tap whose screen must show floating text.
        if (m.HasMask) play.Do(tap);
        Assert.Contains("floating:", play.Do(tap));
        return m;
    }

    static void WaitEnd(Play play)
    {
        // At most 60 waits of 2 each; the assert after turns a fight that never ends into a
        // failure.
        for (int i = 0; i < 60 && BusyMgr.Instance.CheckBusyState("fight"); i++) play.Do("wait 2");
        Assert.False(BusyMgr.Instance.CheckBusyState("fight"));
    }

    [Fact] public void AWinClearsTheMonsterAndPaysExperience() { Isolated.Run(GetType(), nameof(WinBody)); }
    static void WinBody()
    {
        var play = new Play();
        play.StartRun();
        // Ordering by max_life takes the monster with the least, one the starting hero can beat.
        var m = Fight(play, s => s.FightData.max_life);
        WaitEnd(play);
        Assert.Equal(StoneState.DESTORY, m.State);
        Assert.True(Player.Curr.ChapterData.Exp > 0);
        var me = PlayerMgr.Instance.fightData;
        // Damage of 100 makes the full heal visible. The exp bonus runs on a task bounded by
        // Wait(5000), so a level-up that never returns fails the test instead of hanging it.
        me.DoDamage(100);
        // Experience past the top level stops there, with a full heal.
        Assert.True(System.Threading.Tasks.Task.Run(() => BonusMgr.Instance.DoBonus(Player.Curr, new Dbase("type", "exp", "num", 100000))).Wait(5000));
        Assert.Equal(PlayerMgr.MAX_LEVEL, Player.Curr.ChapterData.Level);
        Assert.Equal(me.max_life, me.life);
        play.NoErrors();
    }

    [Fact] public void ALossOpensTheSettlement() { Isolated.Run(GetType(), nameof(LossBody)); }
    static void LossBody()
    {
        var play = new Play();
        play.StartRun();
        var me = PlayerMgr.Instance.fightData;
        // Leaves one life point, enough to raise the low-life warning, so the first hit in the
        // fight ends the hero.
        me.DoDamage(me.life - 1);
        Assert.True(GameHost.Find("UILowestCanvas/LowBloodWarningDlg/LowBlood/LowBloodMask") != null);
        // The hardest hitter, given 100000 life so it outlasts the hero.
        var m = Fight(play, s => -s.FightData.attack, 100000);
        WaitEnd(play);
        // Life stops at 0, not below, and the settlement dialog opens.
        Assert.Equal(0, me.life);
        Assert.NotNull(play.Dlg<LiquidationDlg>());
        // Its mask takes the taps on what lies under it.
        Assert.Equal("covered by UICanvas/LiquidationDlg(Clone)/UIMask(Clone)\n", play.Do("click UIButtomCanvas/MenuDlg/Top/HeadButton"));
        Assert.Equal("covered by UICanvas/LiquidationDlg(Clone)/UIMask(Clone)\n", play.Do("tile " + m.Pos.x + " " + m.Pos.y));
        play.NoErrors();
    }

    [Fact] public void FleeLeavesTheMonsterAtFullLife() { Isolated.Run(GetType(), nameof(FleeBody)); }
    static void FleeBody()
    {
        var play = new Play();
        play.StartRun();
        // s => 0 keeps map order; 100000 life keeps the monster alive through the waits.
        var m = Fight(play, s => 0, 100000);
        // Waits up to five steps for a first hit, so the flee has lost life to restore.
        for (int i = 0; i < 5 && m.FightData.life == m.FightData.max_life; i++) play.Do("wait 1");
        Assert.True(m.FightData.life < 100000);
        play.Do("click UIButtomCanvas/MenuDlg/FleeButton");
        WaitEnd(play);
        // After fleeing, the monster is covered again at full life and the flee button is gone
        // from the menu.
        Assert.Equal(StoneState.COVERED, m.State);
        Assert.Equal(m.FightData.max_life, m.FightData.life);
        Assert.Null(GameHost.Find("UIButtomCanvas/MenuDlg/FleeButton"));
        play.NoErrors();
    }

    // A chapter max-life bonus stays in life through an equipment refresh and a restore from the snapshot.
    [Fact] public void AMaxLifeBonusCountsInLife() { Isolated.Run(GetType(), nameof(MaxLifeBody)); }
    static void MaxLifeBody()
    {
        var play = new Play();
        play.StartRun();
        var me = PlayerMgr.Instance.fightData;
        // A chapter bonus of 200 max life. After a full cure and a refresh, life must equal base
        // max plus equipment extra plus 200.
        BonusMgr.Instance.DoBonus(Player.Curr, new Dbase("type", "attribute", "attribute", "maxLife", "num", 200));
        me.DoCureAll();
        me.RefreshAllExtreAttr(false);
        // Example: base 1000 and extra 100 give full 1300. Half damage leaves 650, and the
        // FightData rebuilt from the life percent must come back to 650.
        int full = me.max_life + me.ext_maxLife + 200;
        Assert.Equal(full, me.life);
        me.DoDamage(full / 2);
        // Stores the chapter's fight data before a new FightData is built from partner info and
        // the current life and mana percentages.
        Player.Curr.ChapterData.SetFightData();
        var back = new FightData(PlayerMgr.Instance.GetPartnerInfo(), new MPos(0, 0), me.GetLifePercent(), me.GetManaPercent());
        back.RefreshAllExtreAttr(false);
        Assert.Equal(full / 2, back.life);
        play.NoErrors();
    }

    // Bonuses are announced after they apply; merging keeps each item and each attribute apart.
    [Fact] public void BonusesAnnounceAndMergeByKind() { Isolated.Run(GetType(), nameof(BonusBody)); }
    static void BonusBody()
    {
        var play = new Play();
        play.StartRun();
        int after = 0;
        // The handler records the coin total when AfterBonus fires; reading 30 after a 30 money
        // bonus shows the coins were already added.
        EventSystem.Instance.SubscribeEventChannel("AfterBonus", args => { after = Player.Curr.ChapterData.Coin; return true; });
        BonusMgr.Instance.DoBonus(Player.Curr, new Dbase("type", "money", "num", 30));
        Assert.Equal(30, after);
        var merged = BonusMgr.Instance.MergeBonuses(new System.Collections.Generic.List<Dbase[]> {
            new[] { new Dbase("type", "item", "classId", "10008", "num", 2), new Dbase("type", "attribute", "attribute", "attack", "num", 3) },
            new[] { new Dbase("type", "item", "classId", "10011", "num", 1), new Dbase("type", "item", "classId", "10008", "num", 1),
                new Dbase("type", "attribute", "attribute", "crit", "num", 4) } });
        // 10008 totals 2 + 1 = 3. Items come out ahead of attributes, each in order of first
        // appearance, and Assert.Equal compares the sequence in order.
        Assert.Equal(new[] { "item 10008 3", "item 10011 1", "attribute attack 3", "attribute crit 4" },
            merged.Select(d => d.QueryString("type") + " " + d.QueryString(d.ContainsKey("attribute") ? "attribute" : "classId") + " " + d.QueryInt("num")));
        play.NoErrors();
    }

    // Six damage numbers drifting the same way at once: the sixth, with no arc slot left, still shows.
    [Fact] public void SixDamageNumbersAtOnceAllShow() { Isolated.Run(GetType(), nameof(NumbersBody)); }
    static void NumbersBody()
    {
        var play = new Play();
        play.StartRun();
        // Six damage numbers, 101 to 106, at the hero's position, each with 2 as the third
        // argument; the last must be on screen after 0.1.
        for (int i = 1; i <= 6; i++)
            DropLifeBehaviour.Create("" + (100 + i), SweeperMgr.Instance.playerGo.transform.position, 2f, DropTextType.DAMAGE, false);
        Assert.Contains("106", play.Do("wait 0.1"));
        play.NoErrors();
    }

    [Fact] public void ASkillTakesItsCostThenCools() { Isolated.Run(GetType(), nameof(SkillBody)); }
    static void SkillBody()
    {
        var play = new Play();
        play.StartRun();
        var me = PlayerMgr.Instance.fightData;
        Fight(play, s => 0, 100000);
        int mana = me.mana;
        // The first tap spends 20 mana; a second tap during the cooldown shows the cooling text
        // and spends nothing.
        play.Do(Skill1);
        Assert.Equal(mana - 20, me.mana);
        Assert.Contains("冷却中！", play.Do(Skill1));
        Assert.Equal(mana - 20, me.mana);
        // At level 1 the third skill's lock panel lies over it and takes the tap.
        Assert.StartsWith("covered by UIButtomCanvas/MenuDlg(Clone)/SkillPanel/Skill3/LockPanel", play.Do("click UIButtomCanvas/MenuDlg/SkillPanel/Skill3/SpriteImage"));
        // The covered tap costs no mana, and tapping the lock panel itself shows the level the
        // skill opens at.
        Assert.Equal(mana - 20, me.mana);
        Assert.Contains("控雷术技能将在3级开启！", play.Do("click UIButtomCanvas/MenuDlg/SkillPanel/Skill3/LockPanel"));
        play.NoErrors();
    }

    [Fact] public void APoisonedWeaponPoisonsTheHero() { Isolated.Run(GetType(), nameof(PoisonBody)); }
    static void PoisonBody()
    {
        var play = new Play();
        play.StartRun();
        // Monsters already carrying the JINDUWUQI buff sort first; if the chosen one lacks it, the
        // buff is added.
        var m = Fight(play, s => s.FightData.buffs.ContainsKey(Utils.JINDUWUQI) ? 0 : 1, 100000);
        if (!m.FightData.buffs.ContainsKey(Utils.JINDUWUQI)) m.FightData.AddBuff(Utils.JINDUWUQI);
        // Up to five waits for buff 30015 to reach the hero.
        for (int i = 0; i < 5 && !PlayerMgr.Instance.fightData.buffs.ContainsKey("30015"); i++) play.Do("wait 1");
        Assert.True(PlayerMgr.Instance.fightData.buffs.ContainsKey("30015"));
        play.NoErrors();
    }

    [Fact] public void BombsBesideTheBossHookItsDeathOnce() { Isolated.Run(GetType(), nameof(BombsBesideTheBossBody)); }
    static void BombsBesideTheBossBody()
    {
        var play = new Play();
        play.StartRun();
        // Ends the current level and starts level (1, 6, 1) on seed 7; its board must hold a boss,
        // or First throws.
        SweeperMgr.Instance.EndLevel();
        RandomEx.Instance = new RandomEx(7);
        SweeperMgr.Instance.StartLevel(1, 6, 1);
        play.Do("wait 0.1");
        var map = SweeperMgr.Instance.MapBehaviour;
        var boss = map.Stones.Cast<StoneBehaviour>().OfType<MonsterBehaviour>().First(s => s.Grade == Grade.BOSS);
        // The hero stands on the first valid non-frame tile beside the boss.
        SweeperMgr.Instance.ManPosition = boss.Pos.Neighbors().First(p => map.IsValidPosition(p) && !map.GetStone(p).IsFrame());
        PlayerMgr.Instance.DoBonus("10002", 2);
        // Each round opens the bag, uses a bomb and aims it at the boss tile; this runs twice,
        // spending both bombs.
        for (int i = 0; i < 2; i++)
        {
            play.Do("click UIButtomCanvas/MenuDlg/Top/HeadButton");
            play.Do("click UICanvas/BackPackDlg/EquipmentsPanel/Content/10002");
            play.Do("click UICanvas/PropTipsDlg/UseButton");
            play.Do("tile " + boss.Pos.x + " " + boss.Pos.y);
        }
        Assert.Equal(0, PlayerMgr.Instance.GetItemCount("10002"));
        // Its death is then reported once, not once per bomb.
        var hooks = (System.Delegate)typeof(MonsterBehaviour).GetField("OnDeathEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(boss);
        Assert.Single(hooks.GetInvocationList());
        play.NoErrors();
    }
}

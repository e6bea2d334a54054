/*
 * Collects game effect scripts as public static methods named Script plus a number, and dispatches
 * to them by reflection. Callers pass a number string, a method name or a ScriptAlias value, and
 * the matching static method on this class is looked up and invoked with the given arguments. The
 * scripts act on the sweeper map, the player's fight data and the current fight through the shared
 * manager singletons, so they read and change whatever state those hold at call time. It also
 * derives per-level monster counts and levels and picks a random tile bonus from a weight table.
 */
using Mars.Core;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class ScriptMgr
{
    /// <summary>
    /// Cached Type shared by every Invoke overload; each lookup passes a null target, so only
    /// static methods found by name can actually be run.
    /// </summary>
    private static Type myType = typeof(ScriptMgr);
    /// <summary>
    /// Index i of this table lines up with TileStates value i, because RandomStoneBonus casts the
    /// selected index straight to TileStates. EMPTY through MAGNIFIER have weights and EGG and
    /// INVALID have none. The weights sum to 1283, with EMPTY carrying 1000 of them.
    /// </summary>
    public static int[] stoneWeights = new int[]{1000, 100, 100, 20, 10, 1, 50, 2};
    /// <summary>
    /// Same eight positions as stoneWeights, one per TileStates value from EMPTY to MAGNIFIER;
    /// EMPTY holds -1 where the others hold positive counts.
    /// </summary>
    public static int[] stoneLimits = new int[] {-1,5,5,1,1,1,3,1};

    /// <summary>
    /// The numeric values matter because they are the indexes into stoneWeights and stoneLimits, so
    /// reordering or inserting members changes which weight each tile state gets.
    /// </summary>
    public enum TileStates
    {
        EMPTY = 0,
        EXP = 1,
        COIN = 2,
        LIFE = 3,
        MANA = 4,
        BOMB = 5,
        TREASURE = 6,
        MAGNIFIER = 7,
        EGG = 8,
        INVALID = 9
    };

    /// <summary>
    /// Builds the method name from the number, so Invoke("10008") runs Script10008. The args must
    /// match the target's parameter list; for example, Script70003 needs one string. An unknown
    /// number leaves info null, so the Invoke call below throws a NullReferenceException.
    /// </summary>
    public static object Invoke(string scriptNo, params object[] args)
    {
        string methodName = "Script" + scriptNo;
        MethodInfo info = myType.GetMethod(methodName);
        return info.Invoke(null, args);
    }

    public static object InvokeAlias(string alias, params object[] args)
    {
        // Uses the name exactly as given, so any public static method here can be reached, not
        // just a Script method; for example, "CalcLevelOfMonsterForLevel" with its two arguments.
        MethodInfo info = myType.GetMethod(alias);
        return info.Invoke(null, args);
    }

    public static object InvokeAlias(ScriptAlias alias, params object[] args)
    {
        // The alias's integer value supplies the number, so each ScriptAlias member must equal the
        // numeric suffix of an existing Script method.
        string methodName = "Script" + (int)alias;
        MethodInfo info = myType.GetMethod(methodName);
        return info.Invoke(null, args);
    }

    /// <summary>
    /// 触发器, 暴击
    /// </summary>
    public static void Script10001()
    {
        List<MPos> posList = SweeperMgr.Instance.GetDoubleNeighours();
        foreach (MPos pos in posList)
        {
            StoneBehaviour stone = SweeperMgr.Instance.MapBehaviour.GetStone(pos);
            // Only uncovered monsters are changed; covered monsters and non-monster stones at
            // these positions are left alone.
            if (stone != null && stone is MonsterBehaviour && stone.State == StoneState.UNCOVER)
            {
                stone.ChangeState(false, false, true);
            }
        }
    }

    /// <summary>
    /// 触发器, 战神--挑衅范围内怪物
    /// </summary>
    public static void Script10002()
    {
        MPos[] posList =  SweeperMgr.Instance.GetCurNeighours();
        foreach (MPos pos in posList)
        {
            StoneBehaviour stone = SweeperMgr.Instance.MapBehaviour.GetStone(pos);
            if (stone != null)
            {
                // Covered item stones are skipped, so hidden items stay hidden; uncovered items
                // fall through to the state change below.
                if (stone.IsItemStone() && stone.State == StoneState.COVERED)
                {
                    continue;
                }
                else
                {
                    if (stone.IsMonsterStone())
                    {
                        MonsterBehaviour monster = (MonsterBehaviour)stone;
                        // The death handler is hooked before the boss check, so bosses also report
                        // their death even though their state is not changed here. Removing before
                        // adding keeps one hook however often the trigger runs beside the monster.
                        monster.OnDeathEvent -= SkillTriggerMgr.Instance.OnDeathEvent;
                        monster.OnDeathEvent += SkillTriggerMgr.Instance.OnDeathEvent;
                        if (monster.Grade == Grade.BOSS) continue;
                        // A key-carrying monster produces its key bonus before its state is
                        // changed.
                        if (monster.HasKey) { monster.GenerateKeyBonus(); }
                    }
                    // Reached by every non-boss monster and by every other stone that is not a
                    // covered item.
                    stone.ChangeState(true, false, false);
                }
            }
        }
    }

    /// <summary>
    /// 触发器, 战神--暴君--跳过周围的怪物
    /// </summary>
    public static void Script10003()
    {
        MPos[] posList = SweeperMgr.Instance.GetCurNeighours();
        foreach (MPos pos in posList)
        {
            StoneBehaviour stone = SweeperMgr.Instance.MapBehaviour.GetStone(pos);
            // Frame stones are never changed. Any other stone is changed if it is a plain stone
            // tile, whatever its state, or if it is already uncovered.
            if (stone != null && !stone.IsFrame())
            {
                if (stone.IsStoneStone() || stone.State == StoneState.UNCOVER)
                {
                    stone.ChangeState(false, true, false);
                }
            }
        }
    }

    /// <summary>
    /// 反震被击翻时需要的触发器
    /// </summary>
    public static void Script10004()
    {
    }

    /// <summary>
    /// 怪物发动野蛮生长技能, 对方状态为死亡
    /// </summary>
    public static void Script10005()
    {
    }

    /// <summary>
    /// 生命药水
    /// </summary>
    public static void Script10008()
    {
        PlayerMgr.Instance.fightData.DoCure(300);
        GameObject go = CombatMagic.PlayOnce("Bloodrecovery", SweeperMgr.Instance.ManBehaviour.transform.position, true);
        ItweenUtils.SetParent(go, SweeperMgr.Instance.playerGo);
        // Once parented to the player, the effect sits one unit along the player's negative local
        // z axis and moves with the player.
        go.transform.localPosition = -Vector3.forward; 
        // The refresh events are published after the cure, so any listener reading the fight data
        // gets the updated values.
        EventSystem.Instance.PublishEvent("RefreshItem", new Dbase());
        EventSystem.Instance.PublishEvent(EventDefine.RefreshAttrbite, new Dbase());
    }

    /// <summary>
    /// 魔力药水
    /// </summary>
    public static void Script10009()
    {
        // Grants a fixed 50 mana; apart from the amount and the effect name, this mirrors
        // Script10008.
        PlayerMgr.Instance.fightData.AddMana(50);
        GameObject go = CombatMagic.PlayOnce("Backblue", SweeperMgr.Instance.ManBehaviour.transform.position, true);
        ItweenUtils.SetParent(go, SweeperMgr.Instance.playerGo); 
        go.transform.localPosition = -Vector3.forward;
        EventSystem.Instance.PublishEvent("RefreshItem", new Dbase());
        EventSystem.Instance.PublishEvent(EventDefine.RefreshAttrbite, new Dbase());
    }

    public static void Script10011()
    {
        // Any backpack or shop dialog returned here is closed before the liquidation dialog opens;
        // a null result is simply skipped.
        BackPackDlg backPackDlg = (BackPackDlg)DlgMgr.Instance.GetDialog("BackPackDlg");
        ShopDlg shopDlg = (ShopDlg)DlgMgr.Instance.GetDialog("ShopDlg");
        if(backPackDlg != null)
        {
            backPackDlg.Close();
        }
        if(shopDlg != null)
        {
            shopDlg.Close();
        }
        DlgMgr.Instance.OpenDlg("LiquidationDlg", true);
    }

    public static void Script10012()
    {
        PlayerMgr.Instance.fightData.AddBuff(Utils.SHANGBI);
    }

    /// <summary>
    /// 反震触发处理 怪物被击翻后受到战斗结束的伤害减半
    /// </summary>
    public static void Script30001()
    {
        // Halves the pending monster damage and truncates, so 15 becomes 7.
        int lastDamage = (int)(FightMgr.Instance.monsterDamage * 0.5);
        FightMgr.Instance.monsterDamage = lastDamage;
    }

    /// <summary>
    /// 哥林布战吼触发, 怪物攻击力根据周边怪物数量调整
    /// </summary>
    public static void Script30002()
    {
        MPos pos = FightMgr.Instance.fightPos;
        // A fight position with either coordinate 0 is ignored, as is a position with no monster.
        if(pos.x == 0 || pos.y == 0) { return; }
        MonsterBehaviour monster = SweeperMgr.Instance.GetMonsterBehaviour(pos);
        if(monster == null) { return; }
        MPos[] neighbors = new MPos(pos.x, pos.y).Neighbors();
        // Each destroyed monster among the neighbours adds 0.2 to this multiplier, which starts at
        // 0.
        double per = 0;
        foreach (MPos item in neighbors)
        {
            StoneBehaviour stone = SweeperMgr.Instance.MapBehaviour.GetStone(item);
            if(stone.IsMonsterStone() && stone.State == StoneState.DESTORY)
            {
                per += 0.2;
            }
        }
        // The attack is multiplied by the sum rather than increased by it. With attack 50 and two
        // destroyed neighbours it becomes (int)(50 * 0.4) = 20, and with none it becomes 0.
        monster.FightData.attack = (int)(monster.FightData.attack * per);
    }

    /// <summary>
    /// 悲痛触发, 复活巡路守卫
    /// </summary>
    public static void Script30003()
    {

    }

    /// <summary>
    /// 连击技能触发, 触发选择效果
    /// </summary>
    public static void Script25004(MPos pos)
    {
        MonsterBehaviour monster = SweeperMgr.Instance.GetMonsterBehaviour(pos);
        if (monster == null) { return; }
        int curAtt = monster.FightData.attack;
        int maxLife = monster.FightData.max_life;
        // Only acts when twice the attack is at most max life. Attack 40 with max life 100
        // qualifies (80 <= 100); attack 60 does not.
        if (curAtt * 2 <= maxLife)
        {
            MPos[] neighbors = new MPos(pos.x, pos.y).Neighbors();
            List<MPos> aliveMonsters = new List<MPos>();
            foreach (MPos item in neighbors)
            {
                StoneBehaviour stone = SweeperMgr.Instance.MapBehaviour.GetStone(item);
                if (stone.IsMonsterStone())
                {
                    if(stone.State != StoneState.DESTORY)
                    {
                        aliveMonsters.Add(item);
                    }
                }
            }
            // At least one neighbouring monster that is not destroyed is needed; then the
            // monster's life is reset to its max life.
            if(aliveMonsters.Count > 0)
            {
                monster.FightData.life = maxLife;
            }
            else { return; }
        }
        else { return; }
    }

    /// <summary>
    /// 狂暴技能触发, 降低怪物攻击力
    /// </summary>
    public static void Script25005(MPos pos)
    {
        int round = FightMgr.Instance.round;
        double per = 0.5;
        // The reduction shrinks by 0.1 per round and is clamped at 0. Round 0 keeps half the
        // damage, round 2 keeps 70 percent, and round 5 and later keep all of it.
        per -= round * 0.1;
        per = per >= 0 ? per : 0;
        // The product is truncated to int, so 33 damage in round 0 becomes 16.
        FightMgr.Instance.monsterDamage = (int)(FightMgr.Instance.monsterDamage * (1 - per));
    }

    /// <summary>
    /// 中毒技能触发
    /// </summary>
    public static void Script25006(MPos pos)
    {

    }

    /// <summary>
    /// 荆棘之环技能触发
    /// </summary>
    public static void Script25007(MPos pos)
    {
        int round = FightMgr.Instance.round;
        if (round % 3 == 0)
        {

        }
    }

    /// <summary>
    /// 触发器，控雷术对技能范围内的怪物造成伤害
    /// </summary>
    public static void Script70003(string key)
    {
        // Reached through ScriptMgr.Invoke with the skill key as both the script number and this
        // argument; the range comes from that skill's config entry.
        int range = SkillMgr.Instance.GetSkillRange(key);
        List<MPos> posList = SweeperMgr.Instance.GetRangeMpos(range);
        foreach (MPos pos in posList)
        {
            StoneBehaviour stone = SweeperMgr.Instance.MapBehaviour.GetStone(pos);
            if(stone.State == StoneState.UNCOVER)
            {
                // Uncovered stones in range are covered again before any damage is dealt.
                SweeperMgr.Instance.CoverStone(stone, true);
            }
            if(stone is MonsterBehaviour)
            {
                MonsterBehaviour monster = (MonsterBehaviour)stone;
                // Only monsters still alive take the skill's damage, through
                // SkillTriggerMgr.ReleaseSkill at their position.
                if (monster.FightData.life > 0)
                {
                    SkillTriggerMgr.Instance.ReleaseSkill(key, pos);
                }
            }
        }
    }

    //当前章节等级怪物数量
    public static int CalcNumOfMonsterForLevel(ChapterLevelInfo levelInfo, Grade grade)
    {
        AssertX.CheckCondition(grade >= Grade.COMMON && grade <= Grade.BOSS);
        int level = levelInfo.Level;
        // The layer is the level divided by Utils.LAYTERCOUNT, rounded up. A level exactly on a
        // multiple stays in that layer, and the next level moves to the following one; level 0
        // gives layer 0.
        int layer = level / Utils.LAYTERCOUNT + (level % Utils.LAYTERCOUNT > 0 ? 1 : 0);
        int[] monsterCounts = Utils.LAYERMONSTER[layer];
        switch (grade)
        {
            case Grade.COMMON:
            case Grade.RARE:
            case Grade.ELITE:
                // The grade's numeric value indexes the layer's count row, so the enum values of
                // COMMON, RARE and ELITE must match the row's columns.
                return monsterCounts[(int)grade];
            default:
                // BOSS passes the assertion but gets 0 here.
                return 0;
        }
    }

    //当前章节等级怪物等级
    public static int CalcLevelOfMonsterForLevel(ChapterLevelInfo levelInfo, Grade grade)
    {
        AssertX.CheckCondition(grade >= Grade.COMMON && grade <= Grade.BOSS);

        int level = levelInfo.Level;

        switch (grade)
        {
            case Grade.COMMON:
               // Uses integer division. Level 6 gives 4 for common, 8 for rare, 11 for elite and 7
               // for boss; level 7 also gives 4 for common.
               return level / 2 + 1;
            case Grade.RARE:
                return level + 2;
            case Grade.ELITE:
                return level + 5;
            case Grade.BOSS:
            default:
                return level + 1;
        }
    }

    public static ScriptMgr.TileStates RandomStoneBonus(RandomEx rand)
    {
        // Whatever index Select returns becomes the tile state with that value, so index 0 is
        // EMPTY and index 7 is MAGNIFIER.
        return (ScriptMgr.TileStates)rand.Select(stoneWeights, -1);
    }
}

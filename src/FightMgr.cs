/*
 * Runs a turn-based fight between the player and one map monster, playing each blow as a DOTween
 * sequence whose callbacks drive the next step. StartCombat takes the "fight" busy state and calls
 * StartNewRound, which runs per-round buffs and picks who opens. GotoPlayerRound and
 * GoToMonsterRound work out the hit in advance, apply it at the moment of impact and then hand
 * control to TryToBalanceCombat, which gives the other side its turn or starts the next round.
 * CheckDead, TryToEndCombat and EndCombat close the fight and release the busy state. The round
 * counter, the two last-hit rounds, fightPos, WaitingFlee and IsHideMonster are shared across all
 * these steps, and a second StartCombat returns without effect while the busy state is held.
 */
using DG.Tweening;
using DragonBones;
using Mars.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FightMgr
{
    public static FightMgr Instance = new FightMgr();  //单例实体
    public int monsterDamage;
    public int round;//回合数
    /// <summary>
    /// StartCombat sets this to -1. When it equals round, the monster has had this round's turn,
    /// and TryToBalanceCombat uses that to pick the next actor. The same holds for
    /// lastPlayerHitRound.
    /// </summary>
    public int lastMonsterHitRound;//怪物最后出手回合数
    public int lastPlayerHitRound;//玩家最后出手回合数
    /// <summary>
    /// Read by GetMonsterDirection and GetPlayerDirection to decide facing; EndCombat resets it to
    /// (0,0).
    /// </summary>
    public MPos fightPos;//战斗位置
    public MonsterBehaviour fightMonster;//战斗怪物的具体元素
    /// <summary>
    /// Holds only the sequence most recently made by NewSequence; each new sequence replaces the
    /// reference.
    /// </summary>
    private DG.Tweening.Sequence sequence;
    /// <summary>
    /// StartCombat clears this. When it is set, TryToBalanceCombat ends the fight at its next check
    /// instead of giving out another turn. TryToEndCombat then turns the result into FLEE if the
    /// player is still alive.
    /// </summary>
    public bool WaitingFlee;
    /// <summary>
    /// When true, the monster strikes first each round and the flee button is not shown. EndCombat
    /// also skips the normal monster bonus through the monster's own copy of this flag.
    /// </summary>
    public bool IsHideMonster = false;

    /// <summary>
    /// Creates a DOTween sequence, keeps it in sequence and returns it for the caller to fill with
    /// tweens and callbacks.
    /// </summary>
    public DG.Tweening.Sequence NewSequence()
    {
        sequence = DOTween.Sequence();
        return sequence;
    }

    /** 
	 * 进入回合，让玩家出手，包含动作处理和生命扣减等。 
	 */
    private void GotoPlayerRound(MPos pos)
    {
        // This is marked before the stun check, so a player who cannot act still counts as having
        // had this round's turn. Without that, TryToBalanceCombat would keep calling back here.
        lastPlayerHitRound = round;
        SkillRealeseCtrl.UpdateCoolingSkill();
        MonsterBehaviour monster = (MonsterBehaviour)SweeperMgr.Instance.MapBehaviour.GetStone(pos);

        PlayerMgr.Instance.fightData.RefreshBuffs();

        // An UNACTION buff skips the attack entirely and passes straight to the balance step.
        if (CheckUnAction(PlayerMgr.Instance.fightData))
        {
            TryToBalanceCombat(pos);
            return;
        }

        var bone = GetPlayerBone();
        BoneActionType heroAniType = BoneActionType.HitA;
        string heroRealAniType = "attackA";
        // Odd rounds use the second attack clip: round 1 plays attackB/HitB, round 2 plays
        // attackA/HitA, and round 3 plays attackB again.
        if (IsMajorAction(round))
        {
            heroAniType = BoneActionType.HitB;
            heroRealAniType = "attackB";
        }
        // animaTime is the clip length in seconds and backTime its frame count; half the frames
        // times one frame's time is the moment of impact. For a 20-frame clip at 24 fps, perTime
        // is about 0.042 s. The hero steps 0.1 units at 0, steps back and deals the hit at about
        // 0.42 s, and returns to Stand at animaTime.
        float animaTime = bone.animation.animations[heroRealAniType].duration;

        float backTime = bone.animation.animations[heroRealAniType].frameCount;
        float frameFate = bone.armature.armatureData.frameRate;
        float perTime = 1.0f / frameFate;
        var gDir = GetMonsterDirection(monster);
        // The lunge points toward the monster. When the monster faces RIGHT the hero is on its
        // right, so the hero moves by -0.1.
        float xOffset = gDir == GDirection.RIGHT ? -0.1f : 0.1f;
        var monsterTrans = monster.ShowMonster.transform;
        var heroTrans = SweeperMgr.Instance.playerGo.transform;
        GDirection meDir = SweeperMgr.Instance.ManPosition.x > pos.x ? GDirection.LEFT : GDirection.RIGHT;
        // The hit and all buff effects are settled now, before the animation starts; the impact
        // callback only applies the stored result.
        Dbase hitResult = PrecalculationHitMonster(monster, animaTime);
        hitResult = PrecalculationBuffMonster(monster, hitResult);
        var playerSequence = NewSequence();
        playerSequence.Insert(0.0f, heroTrans.DOMove(heroTrans.position + new Vector3(xOffset, 0, 0), perTime));
        playerSequence.Insert((backTime / 2) * perTime, heroTrans.DOMove(heroTrans.position, perTime));
        playerSequence.PrependCallback(delegate //该方法会插入一个调用，作为序列中的第一个设置
        {
            SweeperMgr.Instance.ManBehaviour.ChangePlayerAction(heroAniType, meDir);
        });
        playerSequence.InsertCallback((perTime * (backTime / 2)), delegate
        {
            DoHitMonster(monster, animaTime, hitResult);
        });
        // The final callback returns the hero to Stand and continues the fight. It is this turn's
        // only path to the next step, so the sequence must run to completion.
        playerSequence.InsertCallback(animaTime, delegate
        {
            SweeperMgr.Instance.ManBehaviour.ChangePlayerAction(BoneActionType.Stand, GDirection.INVALID);
            TryToBalanceCombat(pos);
        }
        );
    }
    /** 
	 * 进入回合，让BOSS怪物出手角色，包含动作处理和生命扣减等。 
	 */
    private void GoToMonsterRound(MPos pos)
    {
        // As on the player side, this is marked before the stun check so a stunned monster still
        // uses up its turn.
        lastMonsterHitRound = round;

        MonsterBehaviour monster = (MonsterBehaviour)SweeperMgr.Instance.MapBehaviour.GetStone(pos);
        monster.FightData.RefreshBuffs();

        if (CheckUnAction(monster.FightData))
        {
            TryToBalanceCombat(pos);
            return;
        }

        BoneActionType actionType = BoneActionType.Hit;
        // A SKILL-type buff only switches the animation to SkillA; the damage path below is the
        // same as for a plain hit.
        string result = CheckActiveSkill(monster.FightData);
        if (!string.IsNullOrEmpty(result))
        {
            actionType = BoneActionType.SkillA;
        }

        var bone = monster.GetMonsterBone();
        // Timing is always read from the clip named "attack", whichever actionType is played.
        float assumeAnimaTime = bone.animation.animations["attack"].duration;
        float backTime = bone.animation.animations["attack"].frameCount;//攻击返回的帧数
        float frameFate = bone.armature.armatureData.frameRate;
        //如果怪物的动作帧数小于5帧，说明这个动作不正常，需要做特别处理
        GDirection g_hero_direction = SweeperMgr.Instance.ManPosition.x > pos.x ? GDirection.LEFT : GDirection.RIGHT;
        // Clips with fewer than 5 frames fall back to fixed timing: 0.5 s in total and 12 frames
        // at 24 fps. The impact then lands at 6/24 = 0.25 s.
        if (backTime < 5)
        {
            assumeAnimaTime = 0.5f;
            backTime = 12;
            frameFate = 24;
        }

        float perTime = 1.0f / frameFate;
        // When the hero stands to the monster's left (RIGHT here), the monster moves by -0.1,
        // toward the hero.
        float xOffset = g_hero_direction == GDirection.RIGHT ? -0.1f : 0.1f;

        var heroTrans = SweeperMgr.Instance.playerGo.transform;//角色物体
        var monsterTrans = monster.transform; //怪物物体
        GDirection meDir = GetMonsterDirection(monster);
        // The monster's attack animation starts at once, not through a prepended sequence callback
        // as on the player side.
        monster.ChangeMonsterAnimator(actionType, meDir);
        Dbase hitResult = PrecalculationHitPlayer(monster, assumeAnimaTime);
        hitResult = PrecalculationBuffPlayer(monster, hitResult);

        var monsterSeq = NewSequence();
        monsterSeq.Insert(0.0f, monsterTrans.DOMove(monsterTrans.position + new Vector3(xOffset, 0, 0), perTime));
        monsterSeq.Insert((backTime / 2) * perTime, monsterTrans.DOMove(monsterTrans.position, perTime));
        monsterSeq.InsertCallback((perTime * backTime / 2), delegate
        {
            DoHitPlayer(monster, assumeAnimaTime, hitResult);
        });
        // This callback is the monster turn's only path onward, the same as the last callback of
        // the player turn.
        monsterSeq.InsertCallback(assumeAnimaTime, delegate
        {
            monster.ChangeMonsterAnimator(BoneActionType.Stand, meDir);
            TryToBalanceCombat(pos);
        }
        );
    }

    private bool CheckDead(MonsterBehaviour monster)
    {
        // Monster death is checked before player death, so when both are at zero the monster's
        // death animation plays. TryToEndCombat decides the result in either case. A true return
        // tells callers the fight is over and they must stop.
        if (!CheckFightObjectAlive(monster.FightData))
        {
            GDirection g_direction = GetMonsterDirection(monster);
            monster.ChangeMonsterAnimator(BoneActionType.Death, g_direction);
            TryToEndCombat(monster);
            return true;
        }
        else if (!CheckFightObjectAlive(PlayerMgr.Instance.fightData))
        {
            SweeperMgr.Instance.ManBehaviour.ChangePlayerAction(BoneActionType.Death, GDirection.INVALID);
            TryToEndCombat(monster);
            return true;
        }
        return false;
    }

    private bool CheckMonster(FightData monster)
    {
        // A null record, or life at or below zero, counts as unfit to fight.
        if (monster == null || monster.life <= 0)
        {
            return false;
        }
        return true;
    }

    /** 
	 * 开始战斗 
	 */
    public void StartCombat(MonsterBehaviour monster, bool isHide)
    {
        // A monster already at zero life is switched through ChangeState(false) without any fight.
        if (!CheckMonster(monster.FightData))
        {
            monster.ChangeState(false);
            return;
        }

        // The busy state is released only in EndCombat, so a call made during a fight returns
        // here.
        if (BusyMgr.Instance.CheckBusyState("fight"))
        {
            return;
        }
        BusyMgr.Instance.SetBusyState("fight");
        round = 0;
        // Both last-hit rounds start at -1 so neither side counts as having acted in round 1,
        // which StartNewRound enters by raising round to 1.
        lastMonsterHitRound = -1;
        lastPlayerHitRound = -1;
        IsHideMonster = isHide;
        monster.IsHideMonster = isHide;
        if (!IsHideMonster)
        {
            MenuDlg.Instance.ShowFleeButton(monster);
        }
        // fightPos must be set before the direction helpers below, because they compare the hero's
        // x with it.
        fightPos = monster.Pos;
        monster.ChangeMonsterAnimator(BoneActionType.Stand, GetMonsterDirection(monster));
        SweeperMgr.Instance.ManBehaviour.ChangePlayerAction(BoneActionType.Stand, GetPlayerDirection());
        monster.ShowBloodGameObject();
        WaitingFlee = false;
        StartNewRound(monster);
    }
    /** 
	 * 结束战斗 
	 */
    private void EndCombat(FightResultType result, MonsterBehaviour monster)
    {
        SweeperMgr.Instance.ManBehaviour.ChangePlayerAction(BoneActionType.Stand, GDirection.INVALID);
        // Clearing fightPos, the hide flag and the busy state here lets the next StartCombat begin
        // fresh.
        this.fightPos = new MPos(0, 0);
        IsHideMonster = false;
        BusyMgr.Instance.ClearBusyState("fight");
        MenuDlg.Instance.HideFleeButton();

        switch (result)
        {
            case FightResultType.WIN:  // 玩家赢得战斗胜利
                // Winning heals the player by 1 point before rewards are given.
                PlayerMgr.Instance.fightData.DoCure(1);
                // Removed first, as a bomb's trigger may have hooked it already.
                monster.OnDeathEvent -= SkillTriggerMgr.Instance.OnDeathEvent;
                monster.OnDeathEvent += SkillTriggerMgr.Instance.OnDeathEvent;
                monster.ChangeState(false);
                // Hidden monsters give no normal bonus, but key, extra bonus and egg rewards are
                // still checked separately.
                if (!monster.IsHideMonster)//战斗胜利以后产生装备
                {
                    monster.GenerateMonsterBonus();
                }
                if (monster.HasKey)//是否有enParticularBonus
                {
                    monster.GenerateKeyBonus();
                }

                if (monster.HasExtBonus)//如果战斗胜利以后，ext_bonus是有效的
                {
                    monster.GenerateExtreBonus();
                }

                if (monster.HasMonsterEgg)
                {
                    Player.Curr.Profile.Eggs.Add(monster.EggKey, true);
                    DlgMgr.Instance.OpenDlg("EggshellDlg", monster.EggKey);
                }
                break;
            case FightResultType.LOST:	// 玩家死亡
                DropLifeBehaviour.Create("死亡", SweeperMgr.Instance.playerGo.transform.position,
                        2f, DropTextType.COMMON, true);
                // A loss shows floating text over the player and hands over to
                // SweeperMgr.ProcessLose.
                SweeperMgr.Instance.ProcessLose();
                break;
            case FightResultType.FLEE://玩家逃跑
                // Fleeing gives no reward. It resets the monster through ReSetData, redraws its
                // health bar and leaves it standing facing LEFT.
                monster.ReSetData();
                DropLifeBehaviour.Create("逃跑", SweeperMgr.Instance.playerGo.transform.position,
                        2f, DropTextType.COMMON, true);
                monster.RefreshBlood();
                monster.ChangeMonsterAnimator(BoneActionType.Stand, GDirection.LEFT);
                break;
            default:
                break;
        }
    }
    /** 
   * 开始新的回合 
   */
    private void StartNewRound(MonsterBehaviour monster)
    {
        round++;
        // Going past Utils.MAX_COMBAT_ROUND ends the fight as a flee, with no reward. With a limit
        // of N, the call that raises round to N+1 ends it.
        if (round > Utils.MAX_COMBAT_ROUND)
        {
            EndCombat(FightResultType.FLEE, monster);
            return;
        }

        MenuDlg.Instance.RefreshSkillPanel();
        MenuDlg.Instance.RefreshBuffPanel();

        // When Utils.OPENSECKILL is set, every fight is won at the start of round 1 without any
        // blows.
        if (Utils.OPENSECKILL)
        {
            EndCombat(FightResultType.WIN, monster);
            return;
        }

        // Per-round buffs run before anyone attacks and may kill either side, which is why
        // CheckDead follows right away.
        FightBuffMgr.Instance.ExcuteMeBuffs();
        FightBuffMgr.Instance.ExcuteMonsterBuffs(monster.Pos);
        if (CheckDead(monster))
        {
            return;
        }
        // A hidden monster opens each round; otherwise the player opens, and TryToBalanceCombat
        // gives the other side its turn.
        if (IsHideMonster)
        {
            GoToMonsterRound(monster.Pos);
        }
        else
        {
            GotoPlayerRound(monster.Pos);
        }
    }

    /** 
	 * 尝试战斗平衡 
	 */
    private void TryToBalanceCombat(MPos pos)
    {
        // The monster is fetched again from the map by position, because each turn's callback
        // passes only pos.
        MonsterBehaviour monster = (MonsterBehaviour)SweeperMgr.Instance.MapBehaviour.GetStone(pos);
        if (CheckDead(monster))
        {
            return;
        }

        // A pending flee is honoured only here, between turns, so an animation already playing
        // always finishes first.
        if (WaitingFlee)
        {
            TryToEndCombat(monster);
            return;
        }
        // Trace of a normal round: the player acts and sets lastPlayerHitRound = round, then this
        // call sends the monster. After the monster sets lastMonsterHitRound = round, the next
        // call falls through to StartNewRound. For a hidden monster the order is reversed.
        if (lastPlayerHitRound != round)
        {
            GotoPlayerRound(pos);
            return;
        }
        if (lastMonsterHitRound != round)
        {
            GoToMonsterRound(pos);
            return;
        }
        Instance.StartNewRound(monster);
    }

    /** 
	 * 尝试结束战斗 
	 */
    private void TryToEndCombat(MonsterBehaviour monster)
    {
        FightResultType result = CheckFightOver(monster);
        // A flee requested while the player still lives overrides whatever CheckFightOver
        // returned.
        if (WaitingFlee && CheckFightObjectAlive(PlayerMgr.Instance.fightData))
        {
            result = FightResultType.FLEE;
        }
        EndCombat(result, monster);
    }

    private Dbase PrecalculationHitMonster(MonsterBehaviour monster, float duration)
    {
        Dbase ret = new Dbase();
        bool isMiss = false;
        int phaceDamage = 0;
        int damage = CalcDamage(PlayerMgr.Instance.fightData, monster.FightData, out isMiss, out phaceDamage);
        // CalcDamage raises every landed hit to at least 1, so 0 here means a miss. The result
        // then carries MISS and zero damage, and no phaceDamage.
        if (damage == 0)
        {
            ret["MISS"] = isMiss;
            ret["damage"] = 0;
            return ret;
        }
        if (damage > 0)
        {
            // Life steal is a percentage of the hit: VAMPIRE 20 on 61 damage gives 1220 / 100 = 12
            // cure. A result under 1 leaves cure_value unset.
            int vampire = PlayerMgr.Instance.fightData.GetCurrentAttribute(FightData.VAMPIRE);//计算角色可以恢复的生命
            int value = (vampire * damage) / 100;
            if (value > 0)
            {
                ret["cure_value"] = value;
            }
        }

        // phaceDamage is stored separately, and DoHitMonster deals it as a second hit on top of
        // damage.
        ret["damage"] = damage;
        ret["phaceDamage"] = phaceDamage;
        return ret;
    }

    private Dbase PrecalculationBuffMonster(MonsterBehaviour monster, Dbase hitResult)
    {
        bool skill_GDSJ = false;
        // Monster defensive skills run only when the player's hit landed; on a miss, the MISS text
        // is shown from here.
        if ((int)hitResult["damage"] != 0)
        {
            // Skills apply in list order. A block or shield that zeroes damage early also leaves
            // any later doubling at zero.
            List<string> skillArr = SkillTriggerMgr.Instance.CheckFightSkill(monster);
            foreach (string item in skillArr)
            {
                // Utils.GEDANG zeroes the hit outright, and the zero checks in the later branches
                // then skip them.
                if ((int)hitResult["damage"] != 0 && (Utils.GEDANG).Equals(item))
                {
                    DropLifeBehaviour.Create("格挡", monster.transform.position, 2f, DropTextType.COMMON);
                    hitResult["damage"] = 0;
                }

                // Utils.ZIRANHUDUN zeroes the hit only while CoverStoneCount() is at least 50.
                if ((int)hitResult["damage"] != 0 && (Utils.ZIRANHUDUN).Equals(item) &&
                    SweeperMgr.Instance.MapBehaviour.CoverStoneCount() >= 50)
                {
                    hitResult["damage"] = 0;
                    DropLifeBehaviour.Create("自然护盾", monster.transform.position, 2f, DropTextType.COMMON);
                }

                if ((Utils.JIANYINGSHUPI).Equals(item))
                {
                    // Utils.JIANYINGSHUPI cuts damage by the monster's mitigation minus 10,
                    // floored at 0. Mitigation 30 turns 100 damage into 100 * 80 / 100 = 80.
                    int mitigation = monster.FightData.mitigation - 10;
                    mitigation = mitigation >= 0 ? mitigation : 0;
                    hitResult["damage"] = (int)hitResult["damage"] * (100 - mitigation) / 100;
                    DropLifeBehaviour.Create("坚硬树皮", monster.transform.position, 2f, DropTextType.COMMON);
                }

                if ((Utils.FANZHEN).Equals(item))
                {
                    // Utils.FANZHEN arms the reflect only when the roll is 30 or less. The reflect
                    // itself waits until every skill has changed damage.
                    int roll = RandomEx.Instance.Next(100);
                    if (roll <= 30)
                    {
                        skill_GDSJ = true;
                    }
                }
                //lp.眩晕，下一次受到的伤害翻倍
                if ((Utils.XUANYUN).Equals(item))
                {
                    hitResult["damage"] = (int)hitResult["damage"] * 2;
                }
            }

            // The reflected damage is half the final hit, truncated. It is taken from the player
            // now, during precalculation, before the player's swing reaches impact.
            if ((int)hitResult["damage"] != 0 && skill_GDSJ)
            {
                DropLifeBehaviour.Create("反震", monster.transform.position, 2f, DropTextType.COMMON);
                int damage = (int)((int)hitResult["damage"] * 0.5);
                PlayerMgr.Instance.fightData.DoDamage(damage);
                EventSystem.Instance.PublishEvent(EventDefine.RefreshAttrbite, new Dbase());
                GameObject heroObj = SweeperMgr.Instance.playerGo;
                DropLifeBehaviour.Create(damage.ToString(), heroObj.transform.position,
                        2f, DropTextType.COMMON, true);
            }
        }
        else
        {
            DropLifeBehaviour.Create("MISS", monster.transform.position, 2f, DropTextType.COMMON);
        }

        // Only damage is rewritten here. The phaceDamage from CalcDamage passes through unchanged,
        // so DoHitMonster still deals it when a skill has set damage to 0.
        return hitResult;
    }

    //角色挥舞武器
    private Dbase DoHitMonster(MonsterBehaviour monster, float duration, Dbase ret)
    {
        // This runs at the moment of impact and only applies what the precalculation stored.
        if (ret.QueryBoolean("MISS"))
        {
            DropLifeBehaviour.Create("MISS", monster.transform.position, 2f, DropTextType.COMMON);
            return ret;
        }

        int damage = ret.QueryInt("damage");
        int phaceDamage = ret.QueryInt("phaceDamage");
        // Main damage and phase damage are applied as two separate hits, each with its own
        // floating number; the second is flagged as phase.
        DoCostLife(monster, damage, duration);

        //lp.这里是相性的伤害值降低以后然后所要恢复的生命
        if (phaceDamage > 0)
        {
            DoCostLife(monster, phaceDamage, duration, true);
        }

        int cure_value = ret.QueryInt("cure_value");
        // A stored life-steal value heals the player, shows the amount over the hero and refreshes
        // the attribute display.
        if (ret.QueryInt("cure_value") != 0)
        {
            PlayerMgr.Instance.fightData.DoCure(cure_value);
            DropLifeBehaviour.Create(string.Format("+{0}", cure_value), SweeperMgr.Instance.playerGo.transform.position,
                    1f, DropTextType.COMMON);
            EventSystem.Instance.PublishEvent(EventDefine.RefreshAttrbite, new Dbase());
        }

        return ret;
    }
    /// <summary>
    /// Mirrors PrecalculationHitMonster with the monster as attacker; its life steal later heals
    /// the monster in DoHitPlayer.
    /// </summary>
    private Dbase PrecalculationHitPlayer(MonsterBehaviour monster, float duration)
    {
        Dbase ret = new Dbase();
        bool isMiss = false;
        int phaceDamage = 0;
        int damage = CalcDamage(monster.FightData, PlayerMgr.Instance.fightData,
                out isMiss, out phaceDamage);
        if (damage == 0)
        {
            ret["MISS"] = isMiss;
            ret["damage"] = 0;
            return ret;
        }
        if (damage > 0)
        {
            int vampire = monster.FightData.GetCurrentAttribute(FightData.VAMPIRE);
            int value = (vampire * damage) / 100;
            if (value > 0)
            {
                ret["cure_value"] = value;
            }
        }

        ret["damage"] = damage;
        ret["phaceDamage"] = phaceDamage;
        return ret;
    }

    private Dbase PrecalculationBuffPlayer(MonsterBehaviour monster, Dbase hitResult)
    {
        // Monster offensive skills run even on a miss. Multipliers then act on 0 and change
        // nothing, but the poison, the TUNSHI swallow and the miss stun still fire.
        List<string> skillArr = SkillTriggerMgr.Instance.CheckFightSkill(monster);
        foreach (var item in skillArr)
        {
            // Utils.KUANGBAO doubles the hit below 30% life: 25 of 100 life gives 0.25, so 40
            // damage becomes 80.
            if ((Utils.KUANGBAO).Equals(item) && CalcPercent(monster.FightData.life, monster.FightData.max_life) < 0.3)
            {
                hitResult["damage"] = (int)hitResult["damage"] * 2;
                GameObject heroObj = SweeperMgr.Instance.playerGo;
                DropLifeBehaviour.Create("狂暴", heroObj.transform.position,
                        2f, DropTextType.COMMON, true);
            }

            // Utils.ZHANYI adds 20%, truncated, so 45 damage becomes 54. Its test uses
            // GetLifePercent compared with 50, not a 0..1 fraction.
            if ((Utils.ZHANYI).Equals(item) && monster.FightData.GetLifePercent() < 50)
            {
                hitResult["damage"] = (int)((int)hitResult["damage"] * 1.2);
                DropLifeBehaviour.Create("战意", monster.transform.position,
                        2f, DropTextType.COMMON, true);
            }

            if ((Utils.JINDUWUQI).Equals(item))
            {
                // Utils.JINDUWUQI adds the ZHONGDU buff to the player on every attack by a monster
                // with this skill.
                var dt = BuffsMgr.Instance.GetKeyByName(SkillName.ZHONGDU);
                PlayerMgr.Instance.fightData.AddBuff(dt);
                DropLifeBehaviour.Create("浸毒武器", monster.transform.position, 2f, DropTextType.COMMON);
            }


            // Utils.TUNSHI, below half life, swallows one random neighbouring monster that is not
            // DESTORY, fully heals this monster and then removes the TUNSHI buff. With no such
            // neighbour nothing happens, and the check runs again on later turns.
            if ((Utils.TUNSHI).Equals(item) && CalcPercent(monster.FightData.life,
                    monster.FightData.max_life) < 0.5)
            {
                List<MPos> resultList = GetNeighourMonster(monster.Pos);
                if (resultList.Count > 0)
                {
                    RandomEx rdObj = new RandomEx(System.DateTime.Now.Ticks);
                    int rdx = rdObj.Next(resultList.Count);
                    MPos mPos = resultList[rdx];

                    MonsterBehaviour recoveryMonster = (MonsterBehaviour)SweeperMgr.Instance.MapBehaviour.GetStone(mPos);
                    recoveryMonster.ChangeState(true);

                    if (recoveryMonster.HasKey)
                    {
                        recoveryMonster.GenerateKeyBonus();
                    }

                    monster.FightData.life = monster.FightData.max_life;
                    monster.RefreshBlood();
                    DropLifeBehaviour.Create("吞噬", monster.transform.position, 2f, DropTextType.COMMON);
                    CombatMagic.PlayOnce("Bloodrecovery", monster.transform.position, true);
                    monster.FightData.RemoveBuff(Utils.TUNSHI);
                }
            }

            if ((Utils.TAISHANYADING).Equals(item))
            {
                if (!hitResult.QueryBoolean("MISS"))
                {
                    // Utils.TAISHANYADING triples a landed hit on rounds 6, 11, 16 and so on;
                    // round / 5 > 0 rules out round 1. A miss instead gives the monster the
                    // XUANYUN buff.
                    if (round / 5 > 0 && round % 5 == 1)
                    {
                        hitResult["damage"] = (int)hitResult["damage"] * 3;
                    }
                }
                else
                {
                    monster.FightData.AddBuff(Utils.XUANYUN);
                }
            }
        }
        return hitResult;
    }

    //怪物挥舞武器
    private Dbase DoHitPlayer(MonsterBehaviour monster, float duration, Dbase ret)
    {
        Transform heroTrans = SweeperMgr.Instance.playerGo.transform;
        if (ret.QueryBoolean("MISS"))
        {
            DropLifeBehaviour.Create("MISS", heroTrans.position, 2f, DropTextType.COMMON);
            return ret;
        }

        int damage = ret.QueryInt("damage");
        int phaceDamage = ret.QueryInt("phaceDamage");
        // Passing null to DoCostLife makes the player the target.
        DoCostLife(null, damage, duration);
        //lp.这里是相性的伤害值降低以后然后所要恢复的生命
        if (phaceDamage > 0)
        {
            DoCostLife(null, phaceDamage, duration, true);
        }

        int cure_value = ret.QueryInt("cure_value");
        // Monster life steal heals the monster and redraws its health bar.
        if (cure_value > 0)
        {
            monster.FightData.DoCure(cure_value);
            DropLifeBehaviour.Create(string.Format("+{0}", cure_value), monster.transform.position,
                    1f, DropTextType.COMMON, true);
            monster.RefreshBlood();
        }

        return ret;
    }

    //消减生命值
    private void DoCostLife(MonsterBehaviour monster, int damage, float duration, bool isPhase = false)
    {
        // A null monster means the player is the target. Zero damage still shows a floating 0 but
        // changes no life. The player branch also publishes RefreshAttrbite so attribute views
        // update.
        if (monster != null)
        {
            if (damage > 0)
            {
                monster.DoDamage(damage);
            }
            DropLifeBehaviour.Create(damage.ToString(), monster.transform.position, 1f, DropTextType.DAMAGE, false, isPhase);
        }
        else
        {
            if (damage > 0)
            {
                PlayerMgr.Instance.fightData.DoDamage(damage);
                EventSystem.Instance.PublishEvent(EventDefine.RefreshAttrbite, new Dbase());
            }
            DropLifeBehaviour.Create(damage.ToString(), SweeperMgr.Instance.ManBehaviour.transform.position,
                    1f, DropTextType.DAMAGE, true, isPhase);
        }

    }

    /** 
	 *治疗主角 
	 */
    public void DoCureMe(int cure)
    {
        PlayerMgr.Instance.fightData.DoCure(cure);
        // Publishing RefreshAttrbite after the cure keeps attribute displays in step with the new
        // life.
        EventSystem.Instance.PublishEvent(EventDefine.RefreshAttrbite, new Dbase());
    }

    /** 
     * 判断是否结束战斗 
     */
    public FightResultType CheckFightOver(MonsterBehaviour monster)
    {
        FightResultType result;
        int lp = PlayerMgr.Instance.fightData.life;
        // Only a live monster with a dead player gives LOST. Every other case, including both at
        // zero or both alive, gives WIN. TryToEndCombat may replace the result with FLEE.
        if (monster.FightData.life <= 0 && lp > 0)
        {
            result = FightResultType.WIN;
        }
        else if (monster.FightData.life > 0 && lp <= 0)
        {
            result = FightResultType.LOST;
        }
        else
        {
            result = FightResultType.WIN;
        }
        return result;
    }

    /** 
	 * 检测战斗对象是否存活
	 */
    public bool CheckFightObjectAlive(FightData data)
    {
        // Zero life counts as dead.
        if (data.life > 0)
        {
            return true;
        }
        return false;
    }

    /** 
     * 计算百分比 
     */
    private float CalcPercent(int dividend, int divisor)
    {
        // A divisor of zero gives Infinity or NaN, not an exception.
        return (float)dividend / (float)divisor;
    }

    /** 
  * 获取怪物的方向 
  */
    private GDirection GetMonsterDirection(MonsterBehaviour monster)
    {
        // This uses fightPos, not the monster's own position. With the hero at x 5 and the fight
        // at x 3, the monster faces RIGHT, and GetPlayerDirection makes the hero face LEFT.
        return SweeperMgr.Instance.ManPosition.x > fightPos.x ? GDirection.RIGHT : GDirection.LEFT;
    }

    /** 
    * 获取玩家的方向 
    */
    private GDirection GetPlayerDirection()
    {
        return SweeperMgr.Instance.ManPosition.x > fightPos.x ? GDirection.LEFT : GDirection.RIGHT;
    }

    /** 
     * 是否激发主要动作 
     */
    private bool IsMajorAction(int round)
    {
        // Round 0 and even rounds return false, which selects the first attack clip.
        if (round > 0 && round % 2 != 0)
        {
            return true;
        }
        return false;
    }

    /** 
     * lp.获取玩家图像身上的对象 
     */
    private UnityArmatureComponent GetPlayerBone()
    {
        // The armature is looked up on the player's PlayerRoot each call; GotoPlayerRound reads
        // its clip durations and frame rate.
        PlayerRoot playerRoot = SweeperMgr.Instance.playerGo.GetComponent<PlayerRoot>();
        UnityArmatureComponent bone = playerRoot.PlayerBoneAnimaOb.GetComponent<UnityArmatureComponent>();
        return bone;
    }

    /** 
     * 获取怪物周围的活着的怪物的位置
     */
    private List<MPos> GetNeighourMonster(MPos pos, bool active = true, int range = 1)
    {
        MPos[] mPosArr = pos.Neighbors();
        List<MPos> dtMpos = new List<MPos>();
        // Stones at pos.Neighbors() that are not a MonsterBehaviour are ignored. When active is
        // true, only positions not in DESTORY state are collected; otherwise only DESTORY ones
        // are.
        foreach (MPos item in mPosArr)
        {
            StoneBehaviour stoneBevavior = SweeperMgr.Instance.MapBehaviour.GetStone(item);
            if (stoneBevavior is MonsterBehaviour)
            {
                MonsterBehaviour mons = (MonsterBehaviour)stoneBevavior;
                if (active)//找到活着的怪
                {
                    if (mons.State != StoneState.DESTORY)
                    {
                        dtMpos.Add(item);
                    }
                }
                else//找到死亡的怪
                {
                    if (mons.State == StoneState.DESTORY)
                    {
                        dtMpos.Add(item);
                    }
                }
            }
        }
        return dtMpos;
    }

    /** 
	 * 计算出伤害值
	 */
    public int CalcDamage(FightData attacker, FightData defender, out bool isMiss, out int phaceDamage, bool isSkill = false)
    {
        //lp.角色本身产生的攻击力-怪物本生产生的防御力
        int damage = 0;
        phaceDamage = 0;

        // Hit chance is the attacker's hit rate against the defender's dodge, each summed from
        // base, ext and bonus parts. With 80 against 20 the real rate is 60, and the hit lands
        // when the roll is at most that. isSkill forces a hit.
        int hitrate = attacker.hitrate + attacker.ext_hitrate + attacker.bonusAttr[FightData.HITRATE]; //计算命中
        int dodge = defender.GetCurrentAttribute(FightData.DODGE) + defender.ext_dodge + defender.bonusAttr[FightData.DODGE]; //计算闪避
        int realHitRate = GetRealHitRate(hitrate, dodge);
        int hitResult = RandomEx.Instance.Next(0, 100);
        if (hitResult <= realHitRate || isSkill)
        {
            isMiss = false;
            //lp.计算伤害值
            int realInjury = attacker.realInjury + attacker.ext_realInjury;
            int crit = attacker.crit + attacker.ext_crit + attacker.bonusAttr[FightData.CRIT]; //计算暴击
            int tenacity = defender.tenacity + defender.ext_tenacity + defender.bonusAttr[FightData.TENACITY]; //计算韧性

            // GetPenetrated turns penetration into the share of defence that still counts.
            // Penetration 25 leaves 75, so 40 defence subtracts 40 * 75 / 100 = 30.
            float penetrated = GetPenetrated(attacker.penetrated + attacker.ext_penetrated + attacker.bonusAttr[FightData.PENETRATED]);//物理防御穿透

            //角色获取穿透属性以后，需要在获取怪物基础防御值以前计算穿透属性
            float attactNum = (attacker.GetCurrentAttribute(FightData.ATTACK) + attacker.ext_attack + attacker.bonusAttr[FightData.ATTACK]);//角色当前攻击力
            float defenceNum = (defender.GetCurrentAttribute(FightData.PHYDEFEND) + defender.ext_phyDefend + defender.bonusAttr[FightData.PHYDEFEND]);//怪物盔甲

            //相性属性
            int attackWind = (attacker.phaces[FightData.WINDPHASE] + attacker.bonusAttr[FightData.WINDPHASE]); //四相初始为0，乘积必为0
            int attackFire = (attacker.phaces[FightData.FIREPHASE] + attacker.bonusAttr[FightData.FIREPHASE]); //四相初始为0，乘积必为0
            int attackLand = (attacker.phaces[FightData.LANDPHASE] + attacker.bonusAttr[FightData.LANDPHASE]); //四相初始为0，乘积必为0
            int attackWater = (attacker.phaces[FightData.WATERPHASE] + attacker.bonusAttr[FightData.WATERPHASE]); //四相初始为0，乘积必为0
            int defendWind = (defender.phaces[FightData.WINDRESISTANCE] + defender.bonusAttr[FightData.WINDRESISTANCE]); //四相初始为0，乘积必为0
            int defendFire = (defender.phaces[FightData.FIRERESISTANCE] + defender.bonusAttr[FightData.FIRERESISTANCE]); //四相初始为0，乘积必为0
            int defendLand = (defender.phaces[FightData.LANDRESISTANCE] + defender.bonusAttr[FightData.LANDRESISTANCE]); //四相初始为0，乘积必为0
            int defendWater = (defender.phaces[FightData.WATERRESISTANCE] + defender.bonusAttr[FightData.WATERRESISTANCE]); //四相初始为0，乘积必为0

            // Each phase term is the attacker's value in an element minus the defender's
            // resistance to that same element, floored at 0. The four terms are summed as a
            // percentage of base damage.
            int windAgstLand = Mathf.Max(attackWind - defendWind, 0);
            int landAgstWind = Mathf.Max(attackLand - defendLand, 0);
            int fireAgstWater = Mathf.Max(attackFire - defendFire, 0);
            int waterAgstFire = Mathf.Max(attackWater - defendWater, 0);
            // Worked example: attack 100, defence 40, penetration 25 and increaseDamage 0 give
            // (100 - 30) * 1 = 70. A net phase advantage of 10 then gives phaceDamage 10 * 70 /
            // 100 = 7, taken before mitigation.
            damage = (int)((attactNum - (defenceNum * penetrated) / 100) * (1f + attacker.increaseDamage / 100f));
            phaceDamage = Mathf.Max(0, ((windAgstLand + landAgstWind + fireAgstWater + waterAgstFire) * damage) / 100);
            int specialtyDamage = defender.GetCurrentAttribute(FightData.MITIGATION);
            // Mitigation 20 cuts 70 to 56. realInjury 5 is added after mitigation to give 61, and
            // a crit doubles the sum to 122. Anything below 1 is raised to 1.
            damage = (int)(damage * (1f - specialtyDamage / 100f));

            int realCrit = GetRealCrit(crit, tenacity);
            int r = RandomEx.Instance.Next(0, 100);
            damage += realInjury;
            if (r <= realCrit)
            {
                damage *= 2;
            }
            if (damage < 1)
            {
                damage = 1;
            }
            return damage;
        }
        else
        {
            isMiss = true;
            return 0;
        }
    }

    private int GetRealHitRate(int hitRate, int dodge)
    {
        int realHit = 0;

        // The rate is clamped to 30..100. 40 against 20 gives 20, which is raised to 30; 150
        // against 0 gives 100.
        realHit = (hitRate - dodge > 30) ? (hitRate - dodge) : 30;

        realHit = realHit > 100 ? 100 : realHit;

        return realHit;
    }

    private int GetRealCrit(int crit, int tenacity)
    {
        int realCrit = 0;
        // The rate is clamped to 0..85, so crit 100 against tenacity 5 gives 85.
        realCrit = crit - tenacity > 0 ? crit - tenacity : 0;
        realCrit = realCrit > 85 ? 85 : realCrit;
        return realCrit;
    }

    private int GetPenetrated(int penetrated)
    {
        int seccuteDefence = 0;
        // Penetration 0 keeps all defence (100), and penetration 100 or more removes it (0).
        seccuteDefence = 100 - penetrated > 0 ? 100 - penetrated : 0;
        return seccuteDefence;
    }

    private bool CheckUnAction(FightData fightData)
    {
        foreach (KeyValuePair<string, int> item in fightData.buffs)
        {
            // Only buffs whose value is 0 or more count. Keys unknown to BuffsMgr are skipped, and
            // the first UNACTION buff ends the scan with true.
            if (item.Value >= 0)
            {
                Dbase buff = BuffsMgr.Instance.GetBuffInfo(item.Key);
                if (buff == null)
                {
                    continue;
                }
                BuffType type = (BuffType)buff.QueryInt("type");
                if (type == BuffType.UNACTION)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private string CheckActiveSkill(FightData fightData)
    {
        foreach (KeyValuePair<string, int> item in fightData.buffs)
        {
            // Returns the key of the first SKILL-type buff in enumeration order, or null when
            // there is none. GoToMonsterRound uses it only to choose the SkillA animation.
            if (item.Value >= 0)
            {
                Dbase buff = BuffsMgr.Instance.GetBuffInfo(item.Key);
                if (buff == null)
                {
                    continue;
                }
                BuffType type = (BuffType)buff.QueryInt("type");
                if (type == BuffType.SKILL)
                {
                    return item.Key;
                }
            }
        }
        return null;
    }
}

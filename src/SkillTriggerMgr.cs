/*
 * Reacts to stone and monster events and to skill releases during a fight. Each event handler
 * first removes itself from the event that fired it, so it runs once per subscription, and another
 * call needs a new subscription. CheckFightSkill turns a monster's active buffs into the list of
 * trigger skills the handlers act on; previous carries the last appeared monster's position
 * between appearances, and CountKill accumulates kills per level. OnRealeseSkiilEvent spends mana,
 * plays the skill's effect and sends the skill to ReleaseSkill, a numbered ScriptMgr script or
 * ReleaseSkillToMe, depending on the target type.
 */
using Mars.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 技能付触发管理器，战斗过程中判断是否需要相应技能
/// </summary>
public class SkillTriggerMgr
{
    public static SkillTriggerMgr Instance = new SkillTriggerMgr();

    /// <summary>
    /// OnApperaEvent leaves this with exactly one entry: the current ChapterID mapped to the
    /// position of the monster that appeared last, which the next appearance compares against.
    /// </summary>
    public Dictionary<int, MPos> previous = new Dictionary<int, MPos>();
    /// <summary>
    /// Kill count per map level, incremented by AddKillMonster on every monster death; nothing here
    /// resets it.
    /// </summary>
    public Dictionary<int, int> CountKill = new Dictionary<int, int>();

    /// <summary>
    /// Returns an empty list, never null, for a non-monster. For a monster, the matched triggers
    /// come in the fixed order checked below, which the handlers' loops follow.
    /// </summary>
    public List<string> CheckFightSkill(StoneBehaviour stone)
    {
        List<string> triggers = new List<string>();
        if (stone is MonsterBehaviour)
        {
            MonsterBehaviour monster = (MonsterBehaviour)stone;
            if (CheckMonsterSkill(monster.FightData, Utils.FANZHEN)) { triggers.Add(Utils.FANZHEN); }
            if (CheckMonsterSkill(monster.FightData, Utils.BEITONG)) { triggers.Add(Utils.BEITONG); }
            if (CheckMonsterSkill(monster.FightData, Utils.YEMANSHENGZHANG)) { triggers.Add(Utils.YEMANSHENGZHANG); }
            if (CheckMonsterSkill(monster.FightData, Utils.TUNSHI)) { triggers.Add(Utils.TUNSHI); }
            if (CheckMonsterSkill(monster.FightData, Utils.JIANYINGSHUPI)) { triggers.Add(Utils.JIANYINGSHUPI); }
            if (CheckMonsterSkill(monster.FightData, Utils.NENGLIANGQIEQU)) { triggers.Add(Utils.NENGLIANGQIEQU); }
            if (CheckMonsterSkill(monster.FightData, Utils.JINDUWUQI)) { triggers.Add(Utils.JINDUWUQI); }
            if (CheckMonsterSkill(monster.FightData, Utils.GEBULINZHANHOU)) { triggers.Add(Utils.GEBULINZHANHOU); }
            if (CheckMonsterSkill(monster.FightData, Utils.LIANJI)) { triggers.Add(Utils.LIANJI); }
            if (CheckMonsterSkill(monster.FightData, Utils.LIERENBIAOJI)) { triggers.Add(Utils.LIERENBIAOJI); }
            if (CheckMonsterSkill(monster.FightData, Utils.YUHEZHILI)) { triggers.Add(Utils.YUHEZHILI); }
            if (CheckMonsterSkill(monster.FightData, Utils.YUHE)) { triggers.Add(Utils.YUHE); }
            if (CheckMonsterSkill(monster.FightData, Utils.FUHUAZHILI)) { triggers.Add(Utils.FUHUAZHILI); }
            if (CheckMonsterSkill(monster.FightData, Utils.FUHUA)) { triggers.Add(Utils.FUHUA); }
            if (CheckMonsterSkill(monster.FightData, Utils.NVHOU)) { triggers.Add(Utils.NVHOU); }
            if (CheckMonsterSkill(monster.FightData, Utils.SHIXUE)) { triggers.Add(Utils.SHIXUE); }
            if (CheckMonsterSkill(monster.FightData, Utils.YINGHUAPIFU)) { triggers.Add(Utils.YINGHUAPIFU); }
            if (CheckMonsterSkill(monster.FightData, Utils.ZHANYI)) { triggers.Add(Utils.ZHANYI); }
            if (CheckMonsterSkill(monster.FightData, Utils.MANGSHOUZHILI)) { triggers.Add(Utils.MANGSHOUZHILI); }
            if (CheckMonsterSkill(monster.FightData, Utils.MANGSHOU)) { triggers.Add(Utils.MANGSHOU); }
            if (CheckMonsterSkill(monster.FightData, Utils.TAISHANYADING)) { triggers.Add(Utils.TAISHANYADING); }
            if (CheckMonsterSkill(monster.FightData, Utils.XUANYUN)) { triggers.Add(Utils.XUANYUN); }
            return triggers;
        }
        return triggers;
    }

    private bool CheckMonsterSkill(FightData data, string trigger)
    {
        Dictionary<string, int> buffs = data.buffs;
        if (buffs.Count <= 0) { return false; }
        foreach (KeyValuePair<string, int> item in buffs)
        {
            // Entries with value 0 count as inactive, and buffs unknown to BuffsMgr are skipped. A
            // match compares the config's buff_id field with the trigger rather than the
            // dictionary key.
            if (item.Value == 0) { continue; }
            Dbase info = BuffsMgr.Instance.GetBuffInfo(item.Key);
            if (info == null) { continue; }
            if (info.QueryString("buff_id").Equals(trigger)) { return true; }
        }
        return false;
    }

    public void OnCoverEvent(StoneBehaviour stone)
    {
        stone.OnCoverEvent -= OnCoverEvent;
        FightData data = PlayerMgr.Instance.fightData;
        // ContainsKey decides here, not the buff's value, so an entry left at 0 still triggers the
        // damage.
        if (data.buffs.ContainsKey(Utils.LIERENBIAOJI))
        {
            // Hunter-mark damage uses only the first attribute listed for the buff. With that
            // attribute at 80 and an effect percent of 25, the player takes 80 * 25 / 100 = 20,
            // with integer division truncating.
            string attr = BuffsMgr.Instance.GetEffectAttribute(Utils.LIERENBIAOJI)[0];
            int att = data.GetCurrentAttribute(attr);
            int per = BuffsMgr.Instance.GetEffectPercent(Utils.LIERENBIAOJI, attr);
            PlayerMgr.Instance.fightData.DoDamage((att * per) / 100);
            DropLifeBehaviour.Create("猎人标记" + ((att * per) / 100).ToString(), SweeperMgr.Instance.playerGo.transform.position,
            2, DropTextType.COMMON, true);
        }
        List<string> triggers = Instance.CheckFightSkill(stone);
        foreach (string item in triggers)
        {
            // Triggers are non-empty only for a MonsterBehaviour, so the cast only sees monsters.
            // A mark gained here first causes damage on the next cover, since the damage check
            // above has already run.
            if (Utils.LIERENBIAOJI.Equals(item) && ((MonsterBehaviour)stone).ClassId.Equals("600010"))
            {
                data.AddBuff(Utils.LIERENBIAOJI);
            }
        }
        // Past 30 covers, MANGSHOU is stripped from every monster on the map; OnApperaEvent uses
        // the same threshold to stop granting it.
        if (SweeperMgr.Instance.CountCover > 30)
        {
            StoneBehaviour[,] stones = SweeperMgr.Instance.MapBehaviour.Stones;
            // Iterating the 2D array visits every cell; empty cells fail the is test.
            foreach (StoneBehaviour item in stones)
            {
                if(item is MonsterBehaviour)
                {
                    ((MonsterBehaviour)item).FightData.RemoveBuff(Utils.MANGSHOU);
                }
            }
        }
    }

    public void OnApperaEvent(MonsterBehaviour monster)
    {
        monster.OnApperaEvent -= OnApperaEvent;
        List<string> triggers = Instance.CheckFightSkill(monster);
        foreach (string item in triggers)
        {
            if (Utils.GEBULINZHANHOU.Equals(item)) 
            {
                MPos[] posArray = monster.Pos.Neighbors();
                foreach (MPos pos in posArray)
                {
                    StoneBehaviour stone = SweeperMgr.Instance.MapBehaviour.GetStone(pos);
                    if(stone is MonsterBehaviour)
                    {
                        MonsterBehaviour near = (MonsterBehaviour)stone;
                        // Writes the ZHANHOU entry directly with value 1 on each neighbouring
                        // monster, overwriting any existing count instead of calling AddBuff.
                        near.FightData.buffs[Utils.ZHANHOU] = 1;
                    }
                }
            }
            if (Utils.YEMANSHENGZHANG.Equals(item))
            {
                if(previous.Count > 0)
                {
                    // The lookup uses the current ChapterID, so it relies on the stored entry
                    // having been added under the same chapter.
                    MPos pos = previous[SweeperMgr.Instance.ChapterID];
                    StoneBehaviour stone = SweeperMgr.Instance.MapBehaviour.GetStone(pos);
                    if(stone != null && stone is MonsterBehaviour)
                    {
                        MonsterBehaviour enemy = (MonsterBehaviour)stone;
                        if(monster.ClassId == enemy.ClassId  && !string.IsNullOrEmpty(enemy.ClassId))
                        {
                            // Both monsters of the same non-empty class gain 20 percent,
                            // truncated; max life 100 and life 80 become 120 and 96.
                            monster.FightData.max_life = (int)(monster.FightData.max_life * 1.2);
                            monster.FightData.life = (int)(monster.FightData.life * 1.2);
                            enemy.FightData.max_life = (int)(enemy.FightData.max_life * 1.2);
                            enemy.FightData.life = (int)(enemy.FightData.life * 1.2);                      
                        }
                    }
                }
            }
            if (Utils.MANGSHOUZHILI.Equals(item))
            {
                // This continue only moves on to the next trigger; the MANGSHOU grant is the last
                // branch, so nothing else is skipped.
                if (SweeperMgr.Instance.CountCover > 30){ continue; }
                StoneBehaviour[,] stones = SweeperMgr.Instance.MapBehaviour.Stones;
                foreach (StoneBehaviour one in stones)
                {
                    if (one is MonsterBehaviour)
                    {
                        ((MonsterBehaviour)one).FightData.AddBuff(Utils.MANGSHOU);
                    }
                }
            }
        }
        // Updated after the triggers run, so the comparison above sees the previous monster rather
        // than this one.
        if (previous.Count > 0)
        {
            previous.Clear();
        }
        previous.Add(SweeperMgr.Instance.ChapterID, monster.Pos);
    }

    public void OnAttackEvent(MonsterBehaviour monster)
    {
        monster.OnAttackEvent -= OnAttackEvent;
    
    }

    public void OnRealeseSkiilEvent(string skillKey, MonoBehaviour behaviour, MonoBehaviour mono)
    {
        // mono is the control that raised the event; the handler is removed from it so that one
        // subscription releases one skill.
        if(mono is SelectMonsterBehaviour)
        {
            ((SelectMonsterBehaviour)mono).OnRealeseSkiilEvent -= OnRealeseSkiilEvent;
        }
        else if(mono is SkillRealeseCtrl)
        {
            ((SkillRealeseCtrl)mono).OnRealeseSkiilEvent -= OnRealeseSkiilEvent;
        }
        AttackObjectType type = SkillMgr.Instance.GetSkillAttackObj(skillKey);
        // Mana is spent before the target is examined, whichever branch follows.
        PlayerMgr.Instance.ReduceMana(skillKey);
        if (behaviour is SelectMonsterBehaviour)
        {
            SelectMonsterBehaviour select = (SelectMonsterBehaviour)behaviour;
            MonsterBehaviour monster = SweeperMgr.Instance.GetMonsterBehaviour(select.pos);
            Transform transform = monster.ShowMonster.transform;
            PlayEffectMagic(type, transform, skillKey); 
            // Records the chosen target as the fight position and removes the selection markers
            // before damage is applied.
            FightMgr.Instance.fightPos = select.pos;
            SkillRealeseCtrl.DestroySeletes();
            ReleaseSkill(skillKey, select.pos);
        }
        else if(behaviour is SkillRealeseCtrl)
        {
            PlayEffectMagic(type, SweeperMgr.Instance.ManBehaviour.transform, skillKey); 
            // The skill key is both the script number and its argument, so key "70003" runs
            // Script70003("70003").
            ScriptMgr.Invoke(skillKey, skillKey);
        }
        else if(behaviour is PlayerRoot)
        {
            PlayerRoot root = (PlayerRoot)behaviour;
            PlayEffectMagic(type, root.transform, skillKey);
            ReleaseSkillToMe(skillKey);
        }
        else if(behaviour is MonsterBehaviour)
        {
            MonsterBehaviour monster = (MonsterBehaviour)behaviour;
            PlayEffectMagic(type, monster.transform, skillKey);
            ReleaseSkill(skillKey, monster.Pos);
        }
        // The busy state is cleared and the buff panel refreshed after every branch, including
        // when the behaviour matches none of them.
        BusyMgr.Instance.ClearBusyState("useskill");
        MenuDlg.Instance.RefreshBuffPanel();
    }

    private void PlayEffectMagic(AttackObjectType type, Transform transform, string key)
    {
        // A skill with no magic entry plays nothing. OWN effects play at the player whatever
        // transform is passed, and FOE effects play at the given transform.
        string magic = SkillMgr.Instance.GetSkillMagic(key);
        if(string.IsNullOrEmpty(magic)){ return;}
        switch (type)
        {
            case AttackObjectType.NONE:
                break;
            case AttackObjectType.OWN:
                CombatMagic.PlayOnce(magic, SweeperMgr.Instance.playerGo.transform.position, false);
                break;
            case AttackObjectType.FOE:
                CombatMagic.PlayOnce(magic, transform.position, false);
                break;
            default:
                break;
        }
    }

    public void ReleaseSkill(string key, MPos pos)
    {
        MonsterBehaviour monster = SweeperMgr.Instance.GetMonsterBehaviour(pos);
        if (monster == null) { return; }
        Dbase skillInfo = SkillMgr.Instance.GetSkillInfo(key);
        int effectDamage = skillInfo.QueryInt("effectDamage");
        int effectPer = skillInfo.QueryInt("effectPercent");
        bool isMiss = false;
        int extDamage = 0;
        int realDamage = FightMgr.Instance.CalcDamage(PlayerMgr.Instance.fightData,
            monster.FightData, out isMiss, out extDamage, true);
        // The damage is the computed hit scaled by effectPercent plus a flat effectDamage,
        // multiplying before dividing. A hit of 40, percent 150 and flat 10 give 40 * 150 / 100 +
        // 10 = 70.
        int realReleaseDamage = realDamage * effectPer / 100 + effectDamage;
        string buffs = skillInfo.QueryString("buffs");
        // The buffs field is a comma-separated list, where an empty value or "0" means none. FOE
        // skills put each buff on the monster, OWN skills put it on the player, and other types
        // drop it.
        if(!buffs.Equals(string.Empty) && !buffs.Equals("0")){
            string[] buffsArray = buffs.Split(',');
            foreach (string item in buffsArray)
            {
                AttackObjectType type = SkillMgr.Instance.GetSkillAttackObj(key);
                if(type == AttackObjectType.FOE)
                {
                    monster.FightData.AddBuff(item);
                }
                else if(type == AttackObjectType.OWN)
                {
                    PlayerMgr.Instance.fightData.AddBuff(item);
                }
            }
        }
        monster.DoDamage(realReleaseDamage);
        DropLifeBehaviour.Create(skillInfo.QueryString("name"), monster.transform.position, 2, DropTextType.COMMON);
        if(realReleaseDamage > 0)
        {
            DropLifeBehaviour.Create(realReleaseDamage.ToString(), monster.transform.position, 2, DropTextType.DAMAGE);
            int vampire = PlayerMgr.Instance.fightData.GetCurrentAttribute(FightData.VAMPIRE);
            // Lifesteal is a percentage of the damage dealt, truncated; vampire 15 on 70 damage
            // heals 1050 / 100 = 10, and nothing is shown when it comes to 0.
            int plus = vampire * realReleaseDamage / 100;
            if (plus > 0)
            {
                PlayerMgr.Instance.fightData.DoCure(plus);
                DropLifeBehaviour.Create(string.Format("+{0}", plus),SweeperMgr.Instance.playerGo.transform.position, 1, DropTextType.COMMON);
            }
        }
    }
    
    public void ReleaseSkillToMe(string key)
    {
        Dbase skillInfo = SkillMgr.Instance.GetSkillInfo(key);
        int effectDamage = skillInfo.QueryInt("effectDamage");
        int effectPer = skillInfo.QueryInt("effectPercent");
        int att = PlayerMgr.Instance.fightData.GetCurrentAttribute(FightData.ATTACK);
        // Uses the same formula as ReleaseSkill, but based on the player's own attack and applied
        // to the player; attack 50, percent 20 and flat 0 deal 10. Every listed buff goes to the
        // player regardless of the skill's attack type.
        int realReleaseDamage = att * effectPer / 100 + effectDamage;
        string buffs = skillInfo.QueryString("buffs");
        if (!buffs.Equals(string.Empty) && !buffs.Equals("0"))
        {
            string[] buffsArray = buffs.Split(',');
            foreach (string item in buffsArray)
            {
                PlayerMgr.Instance.fightData.AddBuff(item);
            }
        }
        PlayerMgr.Instance.fightData.DoDamage(realReleaseDamage);
        DropLifeBehaviour.Create(skillInfo.QueryString("name"), SweeperMgr.Instance.ManBehaviour.transform.position, 2, DropTextType.COMMON);
        if (realReleaseDamage > 0)
        {
            DropLifeBehaviour.Create(realReleaseDamage.ToString(), SweeperMgr.Instance.ManBehaviour.transform.position, 2, DropTextType.DAMAGE);
        }
    }

    public void OnDefendEvent(MonsterBehaviour monster)
    {
        monster.OnDefendEvent -= OnDefendEvent;
    }

    public void OnDeathEvent(MonsterBehaviour monster)
    {
        monster.OnDeathEvent -= OnDeathEvent;
        SweeperMgr.Instance.MapBehaviour.RefreshMonsteAmount();
        EventSystem.Instance.PublishEvent("RefreshMonsterAmount", new Dbase());
        // Triggers are collected up front and acted on only after the kill is counted and the
        // neighbours are checked.
        List<string> triggers = Instance.CheckFightSkill(monster);
        #region 统计击杀怪物

        AddKillMonster();

        #endregion
        MPos[] posArray = monster.Pos.Neighbors();
        foreach (MPos pos in posArray)
        {
            StoneBehaviour near = SweeperMgr.Instance.MapBehaviour.GetStone(pos);
            if(near is MonsterBehaviour)
            {
                MonsterBehaviour mon = (MonsterBehaviour)near;
                // Only covered neighbours holding BEITONG gain attack, by 20 percent truncated, so
                // 30 becomes 36 and 7 becomes 8.
                if (mon.FightData.buffs.ContainsKey(Utils.BEITONG) && mon.State == StoneState.COVERED)
                {
                    mon.FightData.attack += (int)(mon.FightData.attack * 0.2);
                    // The text appears over the dead monster, while the effect plays on the
                    // neighbour that gained attack.
                    DropLifeBehaviour.Create("悲痛", monster.transform.position, 2, DropTextType.COMMON);
                    CombatMagic.PlayOnce("Effect_zengjiagongjili", mon.transform.position, false);
                }
            }
        }
        foreach (string item in triggers)
        {
            // A dying MANGSHOUZHILI holder removes MANGSHOU from every monster, undoing the grant
            // made when it appeared.
            if (Utils.MANGSHOUZHILI.Equals(item))
            {
                StoneBehaviour[,] stones = SweeperMgr.Instance.MapBehaviour.Stones;
                foreach (StoneBehaviour one in stones)
                {
                    if (one is MonsterBehaviour)
                    {
                        ((MonsterBehaviour)one).FightData.RemoveBuff(Utils.MANGSHOU);
                    }
                }
            }
        }
    }

    public void OnAliveEvent(MonsterBehaviour monster)
    {
        monster.OnAliveEvent -= OnAliveEvent;
    }

    /// <summary>
    /// 统计消灭怪物
    /// </summary>
    private void AddKillMonster()
    {
        // Counts against the current map level; the first kill on a level adds the entry with 1.
        int level = SweeperMgr.Instance.Level;
        int count = 0;
        if (CountKill.TryGetValue(level, out count))
        {
            CountKill[level] += 1;
        }
        else
        {
            CountKill.Add(level, 1);
        }
    }
}

/*
 * Loads the skill table and the skill effect table from JSON config in Init and answers per-skill
 * queries from them. Init must run first, since both dictionaries stay null until then.
 * GetSkillInfo and GetSkillMagic return null for an unknown key, but every other getter
 * dereferences the lookup result directly and so throws on an unknown key.
 */
using System.Collections.Generic;
using UnityEngine;
using Mars.Core;

public class SkillMgr {

    /// <summary>
    /// Keyed by each row's skill_id, whereas the effect-magic table below is keyed by classId.
    /// </summary>
    private Dictionary<string, Dbase> skills;
    private Dictionary<string, Dbase> skillMagic;

    public static SkillMgr Instance = new SkillMgr();

    public void Init()
    {
        skills = ConfigMgr.Instance.ReadJson<Dbase>("cfgs/skills", "skill_id");
        skillMagic = ConfigMgr.Instance.ReadJson<Dbase>("cfgs/effectmagic", "classId");
    }

    /// <summary>
    /// 获取技能信息
    /// </summary>
    public Dbase GetSkillInfo(string key)
    {
        Dbase skillinfo;
        if (skills.TryGetValue(key, out skillinfo))
        {
            return skillinfo;
        }
        return null;
    }

    public AttackObjectType GetSkillAttackObj(string key)
    {
        Dbase skillInfo = GetSkillInfo(key);
        return skillInfo.QueryEnum<AttackObjectType>("type");
    }

    /// <summary>
    /// 获取技能范围
    /// </summary>
    public int GetSkillRange(string key)
    {
        Dbase skillInfo = GetSkillInfo(key);
        return skillInfo.QueryInt("range");
    }

    /// <summary>
    /// 获得技能魔力消耗
    /// </summary>
    public int GetSkillCost(string key)
    {
        Dbase skillInfo = GetSkillInfo(key);
        return skillInfo.QueryInt("cost");
    }

    public int GetSkillAttributeCost(string key)
    {
        Dbase skillInfo = GetSkillInfo(key);
        return skillInfo.QueryInt("costAttr");
    }

    public SkillCostType GetSkillCostType(string key)
    {
        Dbase skillInfo = GetSkillInfo(key);
        return skillInfo.QueryEnum<SkillCostType>("costType");
    }

    public int GetSkillAttackNumber(string key)
    {
        Dbase skillInfo = GetSkillInfo(key);
        return skillInfo.QueryInt("attackNumber");
    }

    public string GetSkillMagic(string key)
    {
        Dbase dbase;
        if(skillMagic.TryGetValue(key, out dbase))
        {
            // A null result here makes PlayEffectMagic in SkillTriggerMgr play nothing.
            return dbase.QueryString("magicName");
        }
        return null;
    }

    /// <summary>
    /// 获取技能冷却时间
    /// </summary>
    public int GetCoolTime(string classId)
    {
        Dbase skillInfo = GetSkillInfo(classId);
        // Reads the skills table, so the argument must be a skill_id despite its name.
        return skillInfo.QueryInt("coolTime");
    }
}

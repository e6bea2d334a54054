/*
 * Loads monster definitions and per-chapter tuning tables from JSON config, and turns a monster's
 * class id and level into a concrete attribute set. Init must run before any lookup, because every
 * other method reads the arrays and the dictionary it fills. At load time, chapter-specific
 * percentage bonuses are folded into each monster record under "chapter_extras". They are read
 * back against the current chapter and level held by SweeperMgr. Attribute values come from
 * per-monster formula strings evaluated at the requested level.
 */
using Mars.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

//专家负责创建

public class MonsterMgr
{
    private static string MPath = "animators/Monster/";
    /// <summary>
    /// The ten attributes that GetMonsterByClassId computes from level formulas; each one gets its
    /// own chapter bonus lookup.
    /// </summary>
    private static String[] args = { "life", "crit", "dodge", "attack", "hitrate", "tenacity", "phyDefend", "magDefend", "realInjury", "penetrated" };
    private static String[] TumbStonePaths = { "TombstoneA", "TombstoneB", "TombstoneC" };
    public static MonsterMgr Instance = new MonsterMgr();

    private Dictionary<string, Dbase> monsters;
    private Dbase[] extres;
    private Dbase[] monsterLevel;
    private Dbase[] monsterGrade;

    public MonsterMgr()
    {

    }

    public void Init()
    {
        extres = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/monsterextre");
        monsterLevel = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/monsterlevel");
        monsterGrade = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/monstergrade");
        monsters = ConfigMgr.Instance.ReadJson<Dbase>("cfgs/monsters", "classId");

        foreach (Dbase grows in extres)
        {
            int chapter = grows.QueryInt("chapter");
            int chapterLevel = grows.QueryInt("chapterLevel");
            string classId = grows.QueryString("classId");
            string attr = grows.QueryString("attribute");
            int plus = grows.QueryInt("plus");
            // Each extres row must name a classId present in monsters; otherwise the dictionary
            // indexer throws KeyNotFoundException.
            Dbase db = monsters[classId];
            Dbase extreDB = db.QueryDbase("chapter_extras");
            // The nested table is created once per monster and reused by later rows for the same
            // monster.
            if (extreDB == null)
            {
                extreDB = new Dbase();
                db.Set("chapter_extras", extreDB);
            }
            // With chapter 2, chapterLevel 3 and attribute "attack" the key is "2/3/attack".
            // GetExtrePlus rebuilds the same shape from the live chapter and level.
            string key = string.Format("{0}/{1}/{2}", chapter, chapterLevel, attr);
            extreDB.SetInt(key, plus);
        }

    }
    public Dbase GetMonsterInfo(string classId)
    {
        Dbase info;
        if (monsters.TryGetValue(classId, out info)) {
            return info;
        }
        return null;
    }

    /// <summary>
    /// 怪物额外属性提升
    /// </summary>
    /// <param name="classId">怪物id</param>
    /// <param name="attr">attribute</param>
    /// <returns></returns>
    public int GetExtrePlus(string classId, string attr)
    {
        Dbase db = monsters[classId];
        if (db == null)
            return 0;
        Dbase extrePlus = db.QueryDbase("chapter_extras");
        if (extrePlus == null)
            return 0;
        // ChapterID and Level come from the running game, so the bonus depends on where the player
        // currently is, not on any argument.
        int chapterId = SweeperMgr.Instance.ChapterID;
        int level = SweeperMgr.Instance.Level;
        string key = string.Format("{0}/{1}/{2}", chapterId, level, attr);
        return extrePlus.QueryInt(key);
    }

    public int GetLevelByCidLevel(Grade grade, int chapterLevel)
    {
        // Linear scan: the first row matching both grade and level wins, and 0 is returned when
        // none match.
        foreach (var db in monsterLevel)
        {
            if ((int)grade == db.QueryInt("grade") && chapterLevel == db.QueryInt("level"))
            {
                return db.QueryInt("monsterLevel");
            }
        }
        return 0;
    }

    //获取当前关卡怪物等级
    public int GetGradeByCidLevel(string classId, int level = 0)
    {
        // A level of 0 means "use the current level from SweeperMgr", so level 0 itself can't be
        // queried explicitly.
        int levels = level == 0 ? SweeperMgr.Instance.Level : level;
        foreach (var dbase in monsterGrade)
        {
            if (classId.Equals(dbase.QueryString("classId"))
                && levels == dbase.QueryInt("level"))
            {
                return dbase.QueryInt("grade");
            }
        }
        return 0;
    }

    /// <summary>
    /// 获取怪物具体属性（根据等级计算属性）
    /// </summary>
    /// <returns></returns>
    public Dbase GetMonsterByClassId(string classId, int level = 1)
    {
        Dbase info;
        // An unknown id yields an empty record rather than null, so callers such as GetMonsterPath
        // can query it without a null check.
        if (!monsters.TryGetValue(classId, out info))
        {
            return new Dbase();
        }
        Dbase attrbute = new Dbase();
        foreach (string key in args)
        {
            string formula = Utils.FormulaReplace(level, info.QueryString(key));
            //额外属性叠加 
            int plus = GetExtrePlus(classId, key);
            // The evaluated formula is scaled by the chapter bonus as a percentage and then
            // truncated. A formula value of 200 with plus 10 gives 200 * 1.1 = 220; with plus 0
            // the value is only truncated.
            attrbute.Add(key, (int)((double.Parse(Utils.Evaluator.Eval(formula).ToString())) * (1 + (plus / 100f))));

        }
        // The remaining fields are copied as they are from the definition, with no level scaling.
        attrbute.Add("grade", info.QueryInt("grade"));
        attrbute.Add("name", info.QueryString("name"));
        attrbute.Add("bone", info.QueryString("bone"));//此怪物的资源文件名
        attrbute.Add("buffs", info.QueryString("buffs"));
        attrbute.Add("classId", info.QueryString("classId"));
        attrbute.Add("skill_desc", info.QueryString("skill_desc"));

        attrbute.Add("block", info.QueryInt("block"));
        attrbute.Add("doublehit", info.QueryInt("doublehit"));
        attrbute.Add("backshock", info.QueryInt("backshock"));
        attrbute.Add("adddamage", info.QueryInt("adddamage"));
        attrbute.Add("mitigation", info.QueryInt("mitigation"));
        //五行属性
        attrbute.Add("landPhase", info.QueryInt("landPhase"));
        attrbute.Add("firePhase", info.QueryInt("firePhase"));
        attrbute.Add("windPhase", info.QueryInt("windPhase"));
        attrbute.Add("waterPhase", info.QueryInt("waterPhase"));
        //五行抗性
        attrbute.Add("landResistance", info.QueryInt("landResistance"));
        attrbute.Add("fireResistance", info.QueryInt("fireResistance"));
        attrbute.Add("windResistance", info.QueryInt("windResistance"));
        attrbute.Add("waterResistance", info.QueryInt("waterResistance"));
        return attrbute;
    }

    public string GetMonsterPath(string classId)
    {
        // Builds the full level-1 attribute set only to read "bone". An unknown id or an empty
        // bone falls back to the BirdBone animator path.
        Dbase info = GetMonsterByClassId(classId);
        if (string.IsNullOrEmpty(info.QueryString("bone")))
            return MPath + "BirdBone";//base怪物
        return MPath + info.QueryString("bone");
    }

    public String GetMonsterName(string classId)
    {
        Dbase info = GetMonsterByClassId(classId);
        return info.QueryString("name");
    }

    public String GetMonsterBasePath()
    {
        return MPath + "BaseMonster";
    }

    public String GetMonsterRarePath()
    {
        return "GradeRare";
    }
    public String GetMonsterElitePath()
    {
        return "GradeElite";
    }
    public List<string> GetSkillList(string skillStr)
    {
        // Splits on commas exactly as given; empty segments and surrounding whitespace stay in the
        // list.
        String[] skills = skillStr.Split(',');
        return new List<string>(skills);
    }


    /// <summary>
    /// COMMON, RARE and ELITE map to the three tombstone names in order; any other grade falls back
    /// to the first.
    /// </summary>
    public static string GetTumbStonePath(Grade grade)
    {
        switch (grade)
        {
            case Grade.COMMON:
                return TumbStonePaths[0];
            case Grade.RARE:
                return TumbStonePaths[1];
            case Grade.ELITE:
                return TumbStonePaths[2];
        }
        return TumbStonePaths[0];
    }


}

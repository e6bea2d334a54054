/*
 * Loads equipment, attribute-formula, drop, base-attribute, strengthening-rate and
 * strengthening-cost tables into a process-wide singleton, then uses them to roll new equipment
 * and to read existing pieces. Init must run before any other member, because every lookup reads
 * the tables it fills. GenerateAttribute copies a catalogue row, rolls base attributes by type and
 * quality, picks weighted extra attributes and adds mastery data for three armour types, storing
 * each set as a "name/value," string. GetAttributeNumber parses those strings back, scaling base
 * values by strengthening level, and GetEquipCombat turns the totals into one combat score.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Mars.Core;
using UnityEngine;

/// <summary>
/// 装备管理器
/// </summary>
public class EquipmentMgr
{
    public static EquipmentMgr Instance = new EquipmentMgr();
    /// <summary>
    /// Display names for the attribute keys that appear in the "name/value" strings.
    /// </summary>
    public static Dictionary<string, string> NameDict = new Dictionary<string, string>() {
        { "crit","暴击" },
        { "dodge","闪避" },
        { "attack","攻击" },    
        { "hitrate","命中" },   
        { "maxLife","生命"  },  
        { "tenacity","韧性" },  
        { "phyDefend","防御"},    
        { "penetrated","穿透"}, 
        { "realInjury","真伤"}, 
    };

    /// <summary>
    /// Field names that hold attribute strings on generated equipment; GetAttributeNumber applies
    /// the strengthening bonus only to the first entry.
    /// </summary>
    public static string[] PlusAttribute = new string[] { "baseAttributes", "extreAttributes" };

    /// <summary>
    /// Extra-attribute candidates for attack-class equipment; each name is also a column on the
    /// catalogue row, and the second '/' piece of that column is its pick weight.
    /// </summary>
    private static string[] AttackAttribute = new string[] {
        "crit",
        "attack",
        "hitrate",
        "penetrated",
        "realInjury"
    };
    /// <summary>
    /// Extra-attribute candidates for defend-class equipment, read the same way as the attack list.
    /// </summary>
    private static string[] DefendAttribute = new string[] {
        "maxLife",
        "phyDefend",
        "dodge",
        "tenacity"
    };

    /// <summary>
    /// Indexed directly by the quality value, so valid qualities are 0 to 3.
    /// </summary>
    private static string[] QualityImages = new string[] {
        "WhiteQuality",
        "BlueQuality",
        "VioletQuality",
        "OrangeQuality",
    };

    /// <summary>
    /// 所有装备类型
    /// </summary>
    private Dictionary<string, Dbase> equipments;
    /// <summary>
    /// Catalogue rows grouped by equipment type and then by level, filled by Init.
    /// </summary>
    private Dictionary<EquipType, Dictionary<int, Dbase>> type2Equipment;
    /// <summary>
    /// 强化表
    /// </summary>
    private Dictionary<int, Dictionary<CostType, int>> costDict;

    /// <summary>
    /// 强化成功率 1-level 2-successRate
    /// </summary>
    private Dictionary<int, Dictionary<int, float>> successRates; //强化等级 关卡差距 成功率

    /// <summary>
    /// 公式表 
    /// </summary>
    public Dbase[] formulas;
    /// <summary>
    /// 掉落表
    /// </summary>
    public Dbase[] droprates;
    /// <summary>
    /// 基础属性表
    /// </summary>
    public Dbase[] baseattrs;

    private const int MAXQUALITY = 3;  //品质颜色
    /// <summary>
    /// Percent divisor when scaling rolled values, and the upper range of the drop roll.
    /// </summary>
    private const int MAXQWEIGHT = 100; //属性权重
    /// <summary>
    /// Cap on the strengthening level used in GetStrengthRate.
    /// </summary>
    private const int MAXCOINSTRENGTH = 5; //强化最大等级
    /// <summary>
    /// Cap on the level gap used in GetStrengthRate.
    /// </summary>
    private const int MAXDIFFERLEVEL = 50;

    public void Init()
    {
        equipments = new Dictionary<string, Dbase>();
        type2Equipment = new Dictionary<EquipType, Dictionary<int, Dbase>>();
        type2Equipment[EquipType.ARMS] = new Dictionary<int, Dbase>();
        type2Equipment[EquipType.HAT] = new Dictionary<int, Dbase>();
        type2Equipment[EquipType.CLOTHES] = new Dictionary<int, Dbase>();
        type2Equipment[EquipType.SHOES] = new Dictionary<int, Dbase>();
        type2Equipment[EquipType.NECKLACE] = new Dictionary<int, Dbase>();
        type2Equipment[EquipType.RING] = new Dictionary<int, Dbase>();
        Dbase[] eArr = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/equip");
        foreach (Dbase e in eArr)
        {
            // Add throws on a repeated classId, so classIds must be unique in the table.
            equipments.Add(e.QueryString("classId"), e);
            EquipType type = e.QueryEnum<EquipType>("type");
            int level = e.QueryInt("level");
            // The indexer throws for a type outside the six created above, and Add throws when two
            // rows share the same type and level.
            type2Equipment[type].Add(level, e);
        }

        this.formulas = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/equipformulas");

        this.droprates = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/equipdrop");

        this.baseattrs = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/equipbaseattr");

        Dbase[] sArr = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/strength");
        successRates = new Dictionary<int, Dictionary<int, float>>();
        // Builds strength level, then level gap, then success rate; a repeated pair of the two
        // levels throws in Add.
        foreach (Dbase db in sArr)
        {
            int strengthLevel = db.QueryInt("strengthLevel");
            int differLevel = db.QueryInt("differLevel");
            float successRate = db.QueryFloat("successRate");
            if (successRates.ContainsKey(strengthLevel))
            {
                successRates[strengthLevel].Add(differLevel, successRate);
            }
            else
            {
                successRates.Add(strengthLevel, new Dictionary<int, float> { { differLevel, successRate } });
            }
        }

        Dbase[] scArr = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/strengthcost");
        costDict = new Dictionary<int, Dictionary<CostType, int>>();
        // Holds a single cost entry per strengthening level; a second row for the same level
        // throws, so each level has exactly one cost type.
        foreach (Dbase db in scArr)
        {
            int strengthLevel = db.QueryInt("strengthLevel");
            int cost = db.QueryInt("cost");
            CostType type = (CostType)db.QueryInt("costType");
            this.costDict.Add(strengthLevel, new Dictionary<CostType, int> { { type, cost } });
        }
    }

    /// <summary>
    /// Returns null for an unknown classId rather than throwing.
    /// </summary>
    public Dbase GetcEquipmentInfo(string key)
    {
        Dbase db;
        if (equipments.TryGetValue(key, out db))
        {
            return db;
        }
        return null;
    }

    /// <summary>
    /// Returns null when the type or the level has no catalogue row.
    /// </summary>
    public string GetClassIdByLevelType(int level, EquipType type)
    {
        Dictionary<int, Dbase> dic;
        if (!type2Equipment.TryGetValue(type, out dic))
        {
            return null;
        }
        Dbase db;
        if (!dic.TryGetValue(level, out db))
        {
            return null;
        }
        return db.QueryString("classId");
    }

    /// <summary>
    /// 生成装备的属性数据
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public Dbase GenerateAttribute(string key, EquipQuality quality, RandomEx random = null)
    {
        // An unknown key gives null here and the following QueryInt call then fails, so key must
        // be a catalogue classId.
        Dbase eq = GetcEquipmentInfo(key);
        EquipType type = (EquipType)eq.QueryInt("type");
        int level = eq.QueryInt("level");

        Dbase dataDb = CopyEuipment(eq);
        Dictionary<string, string[]> attributes = ReadAttribute(eq);

        // One extra attribute is rolled per quality step, so quality 0 yields none and quality 3
        // yields three; picks are independent, so the same name can appear twice.
        int n = (int)quality;
        string[] extreAttrs = new string[n];
        for (int i = 0; i < n; i++)
        {
            extreAttrs[i] = GetSelect(attributes, random);
        }
        //生成基础属性
        string attrs = GenerateBaseAttribute(type, quality, level, random);
        if (random == null)
        {
            random = RandomEx.Instance;
        }
        // Mastery data exists only for these three types, and its values are half of the base
        // attributes rolled just above.
        if (type == EquipType.HAT || type == EquipType.CLOTHES || type == EquipType.SHOES)
        {
            dataDb.Add("mastery", GenerateMasteryType());
            dataDb.Add("masteryAttributes", GenerateMasteryAttr(attrs));
        }
        string attr = string.Empty;
        foreach (var str in extreAttrs)
        {
            Dbase db = GetFormula(type, str);
            string formulaStr = db.QueryString("formula");
            string[] multiplestr = db.QueryString("multiple").Split('/');
            if (string.IsNullOrEmpty(formulaStr))
            {
                LogMgr.Instance.Error("未配置属性公式——》" + type + "," + str);
            }
            // Substitutes the equipment level into the formula text before the evaluator computes
            // the raw value.
            formulaStr = Utils.FormulaReplace(level, formulaStr);
            double attrValue = double.Parse(Utils.Evaluator.Eval(formulaStr).ToString());
            //拿到随机数  生成属性
            int percent = random.Next(int.Parse(multiplestr[0]), int.Parse(multiplestr[1]));
            // The product is truncated to int and divided by 100 in integer arithmetic: raw 37.5
            // with percent 80 gives 3000, then 30; a result of 0 is raised to 1, so every listed
            // attribute has a positive value.
            attrValue = (int)(attrValue * percent) / MAXQWEIGHT;
            if (attrValue == 0)
            {
                attrValue = 1;
            }
            // Each entry is appended as "name/value,", leaving a trailing comma that the parsers
            // skip as an empty piece.
            attr += str + "/" + attrValue.ToString() + ",";
        }

        dataDb.Add("quality", quality);
        dataDb.Add("baseAttributes", attrs);
        dataDb.Add("extreAttributes", attr);

        return dataDb;
    }

    /// <summary>
    /// Rolls every base-attribute row matching type and quality with the same formula, percent and
    /// minimum-of-one steps as the extra attributes, joining them as "attribute/value," pairs; no
    /// matching rows give an empty string.
    /// </summary>
    public string GenerateBaseAttribute(EquipType type, EquipQuality quality, int level, RandomEx random = null)
    {
        if (random == null)
        {
            random = RandomEx.Instance;
        }
        Dbase[] dbs = GetcBaseAttrInfo((int)type, quality);
        string attr = string.Empty;
        foreach (Dbase db in dbs)
        {
            string formulaStr = db.QueryString("formula");
            formulaStr = Utils.FormulaReplace(level, formulaStr);
            string[] multiplestr = db.QueryString("multiple").Split('/');
            double attrValue = double.Parse(Utils.Evaluator.Eval(formulaStr).ToString());
            //拿到随机数  生成属性
            int percent = random.Next(int.Parse(multiplestr[0]), int.Parse(multiplestr[1]));
            attrValue = (int)(attrValue * percent) / MAXQWEIGHT;
            if (attrValue == 0)
            {
                attrValue = 1;
            }
            attr += db.QueryString("attribute") + "/" + attrValue.ToString() + ",";
        }
        return attr;
    }

    /// <summary>
    /// 根据等级和怪物类型生成品质
    /// </summary>
    /// <param name="level"></param>
    /// <param name="grade"></param>
    /// <returns></returns>
    public int GenerateQuality(int level, Grade grade)
    {
        // Returns -1 when the grade has no drop row, and also when the roll below misses.
        Dbase formula = EquipmentMgr.Instance.GetDropFormula(grade);
        if (formula == null)
        {
            return -1;
        }
        int chapterLevel = Player.Curr.ChapterData.Level;
        // Only levels above the current chapter level count, so a lower level gives 0; level 12 in
        // chapter 10 gives a gap of 2.
        int diffLevel = level - chapterLevel > 0 ? level - chapterLevel : 0;
        string formulaStr = Utils.FormulaReplace(diffLevel, formula.QueryString("formula"));
        // The drop formula must evaluate to integer text, since int.Parse reads it; the result is
        // compared with a roll drawn between 0 and MAXQWEIGHT.
        int ratio = int.Parse(Utils.Evaluator.Eval(formulaStr).ToString());
        int n = RandomEx.Instance.Next(0, MAXQWEIGHT);
        if (n < ratio)
        {
            return formula.QueryInt("quality");
        }
        return -1;
    }


    /// <summary>
    /// 生成专精类型
    /// </summary>
    /// <returns></returns>
    public int GenerateMasteryType()
    {
        // Draws the mastery type from RandomEx with bounds 1 and 4.
        return RandomEx.Instance.Next(1, 4);
    }

    public string GenerateMasteryAttr(string attrs)
    {
        // Halves each value with truncation: "attack/30,phyDefend/15," becomes
        // "attack/15,phyDefend/7,"; the empty piece after the trailing comma is skipped.
        string[] attributes = attrs.Split(',');
        string masteryAttr = string.Empty;
        foreach (var s in attributes)
        {
            if (!string.IsNullOrEmpty(s)) { 
                int value = (int)(int.Parse(s.Split('/')[1]) * 0.5);
                masteryAttr += s.Split('/')[0] + "/" + value + ",";
            }
        }
        return masteryAttr;
    }

    private Dbase GetFormula(EquipType type, string attr)
    {
        // Returns a new Dbase filled by CopyDbase from the first row matching both type and
        // attribute name, so callers never receive the stored row; null when nothing matches.
        foreach (Dbase db in formulas)
        {
            if (db.QueryInt("type") == (int)type && db.QueryString("attribute") == attr)
            {
                Dbase disDb = new Dbase();
                disDb.CopyDbase(db);
                return disDb;
            }
        }
        return null;
    }

    public Dbase GetDropFormula(Grade grade)
    {
        // Unlike the other lookups, this returns the stored row itself, the first one whose grade
        // matches.
        foreach (Dbase db in droprates)
        {
            if (db.QueryInt("grade") == (int)grade)
            {
                return db;
            }
        }
        return null;
    }

    public Dbase[] GetcBaseAttrInfo(int type, EquipQuality quality)
    {
        // Collects copies of every matching row; the array may be empty.
        List<Dbase> equips = new List<Dbase>();
        foreach (Dbase db in baseattrs)
        {
            if (db.QueryInt("type") == type && db.QueryInt("quality") == (int)quality)
            {
                Dbase disDb = new Dbase();
                disDb.CopyDbase(db);
                equips.Add(disDb);
            }
        }
        return equips.ToArray();
    }

    public Dbase CopyEuipment(Dbase equipment)
    {

        // Only these nine columns are carried over, so the attribute-weight columns of the
        // catalogue row do not reach the generated equipment.
        Dbase result = new Dbase();
        { result.Add("classId", equipment.QueryString("classId")); }
        { result.Add("name", equipment.QueryString("name")); }
        { result.Add("type", equipment.QueryInt("type")); }
        { result.Add("level", equipment.QueryInt("level")); }
        { result.Add("costPower", equipment.QueryInt("costPower")); }
        { result.Add("costMoney", equipment.QueryInt("costMoney")); }
        { result.Add("maxLevel", equipment.QueryInt("maxLevel")); }
        { result.Add("strengthLevel", equipment.QueryInt("strengthLevel")); }
        { result.Add("desc", equipment.QueryString("desc")); }
        return result;
    }

    private Dictionary<string, string[]> ReadAttribute(Dbase equipDb)
    {
        Dictionary<string, string[]> attributes = new Dictionary<string, string[]>();
        // Picks the attack or defend candidate list from the numeric type; each column is split on
        // '/', and GetSelect reads the second piece as the weight, so every listed column needs at
        // least two pieces.
        EquipAttributeType attrType = GetEquipAttrType(equipDb.QueryInt("type"));
        if (attrType == EquipAttributeType.ATTACk)
        {
            foreach (var str in AttackAttribute)
            {
                attributes.Add(str, equipDb.QueryString(str).Split('/'));
            }
        }
        else
        {
            foreach (var str in DefendAttribute)
            {
                attributes.Add(str, equipDb.QueryString(str).Split('/'));
            }
        }
        return attributes;
    }

    public EquipAttributeType GetEquipAttrType(int type)
    {
        // Types 2, 3 and 4 count as defend; every other value, including unknown ones, counts as
        // attack.
        if (1 < type && type < 5)
        {
            return EquipAttributeType.DEFEND;
        }
        return EquipAttributeType.ATTACk;
    }

    private string GetSelect(Dictionary<string, string[]> attributes, RandomEx random = null)
    {
        if (random == null)
        {
            random = RandomEx.Instance;
        }
        List<int> weightList = new List<int>();
        List<string> keysList = new List<string>();
        // Weights and keys are added in the same order, so the index returned by random.Select
        // maps back to the key at that position.
        foreach (KeyValuePair<string, string[]> pair in attributes)
        {
            weightList.Add(int.Parse(pair.Value[1]));
            keysList.Add(pair.Key);
        }
        int index = random.Select(weightList.ToArray());

        return keysList[index];
    }

    public float GetStrengthRate(int strengthLevel, int differLevel)
    {
        // Clamps the gap to 0..50 and caps the level at 5 with no lower bound: gap -3 reads 0, gap
        // 72 reads 50, level 8 reads 5; the indexer throws if the table lacks the resulting pair.
        differLevel = Mathf.Min(Mathf.Max(0, differLevel), MAXDIFFERLEVEL);
        strengthLevel = Mathf.Min(strengthLevel, MAXCOINSTRENGTH);
        return successRates[strengthLevel][differLevel];
    }

    public int GetEquipStrengthCost(int strengthLevel)
    {
        // Only the COIN cost is read; a level missing from the table, or one whose single cost row
        // has another type, makes the indexer throw.
        return costDict[strengthLevel][CostType.COIN];
    }

    public Dictionary<string, int> GetAttributeNumber(Dbase equipInfo)
    {
        Dictionary<string, int> attrDict = new Dictionary<string, int>();
        // A null or empty input gives an empty dictionary.
        if (equipInfo != null && equipInfo.Count > 0)
        {
            foreach (string str in EquipmentMgr.PlusAttribute)
            {
                if (string.IsNullOrEmpty(str))
                {
                    continue;
                }
                // Strengthening scales only base attributes; extra attributes keep a factor of 1
                // because the level stays 0 for them.
                int strengthLevel = 0;
                if (str.Equals(EquipmentMgr.PlusAttribute[0]))
                {
                    strengthLevel = equipInfo.QueryInt("strengthLevel");
                }
                string[] attrStr = equipInfo.QueryString(str).Split(',');
                foreach (string strA in attrStr)
                {
                    if (string.IsNullOrEmpty(strA))
                    {
                        continue;
                    }
                    string[] attrs = strA.Split('/');
                    string key = attrs[0];
                    // Scaled value is the parsed value times (1 + strengthLevel *
                    // Utils.STRENGTHLEVELADD), truncated to int; an attribute that appears more
                    // than once, in either string, is summed under one key.
                    int value = (int)(int.Parse(attrs[1]) * (1f + strengthLevel * Utils.STRENGTHLEVELADD));
                    if (attrDict.ContainsKey(key))
                    {
                        attrDict[key] += value;
                    }
                    else
                    {
                        attrDict.Add(key, value);
                    }
                }
            }
        }
        return attrDict;
    }

    /// <summary>
    /// For each summed attribute, adds its value times a rate evaluated from that attribute's
    /// Utils.COMBATCALC formula with the equipment level substituted, truncating each product
    /// before adding.
    /// </summary>
    public int GetEquipCombat(Dbase equip)
    {
        int combat = 0;
        int level = equip.QueryInt("level");

        Dictionary<string, int> dic = EquipmentMgr.Instance.GetAttributeNumber(equip);
        foreach (KeyValuePair<string, int> pair in dic)
        {
            string formula = Utils.COMBATCALC[pair.Key];
            formula = Utils.FormulaReplace(level, formula);
            float aRate = float.Parse(Utils.Evaluator.Eval(formula).ToString());
            combat += (int)(pair.Value * aRate);
        }
        return combat;
    }

    public Dbase GetEquipInfo(bool isBag, int position)
    {
        Dbase equipInfo = new Dbase();
        // Bag items keep their equipment data under the prop's "extre" entry; otherwise the
        // equipped slot at that position is read.
        if (isBag)
        {
            Dbase prop = PlayerMgr.Instance.FindPropByPosition(position.ToString());
            equipInfo = prop.QueryDbase("extre");
        }
        else
        {
            equipInfo = FindEquipByPosition(position.ToString());
        }
        return equipInfo;
    }

    public Dbase FindEquipByPosition(string position)
    {
        object obj = null;
        // While a sweeper run is playing, equipment comes from the current chapter's Equips map,
        // otherwise from the player's equipment entity; either branch leaves null when nothing
        // sits at the position.
        if (SweeperMgr.Instance.IsPlaying)
        {
            Player.Curr.ChapterData.Equips.TryGetValue(position, out obj);
        }
        else
        {
            Entity entivity = Player.Curr.Equipments.Query(position);
            if (entivity != null)
            {
                obj = entivity.GetReadOnlyDbase();
            }
        }
        return (Dbase)obj;
    }

    public static string GetQualityImage(int quality)
    {
        // Throws for a quality outside 0 to 3.
        return QualityImages[quality];
    }
}

/*
 * Loads partner definitions from config in its constructor, so the first access to Instance
 * triggers the read, and serves them by class id. Per-level stats are computed from fixed formulas
 * and written into the stored definition record, which is then returned.
 */
using Mars.Core;
using System;
using System.Collections.Generic;

//专家负责创建
public class PartnerMgr
{

    public static PartnerMgr Instance = new PartnerMgr();

    private Dictionary<string, Dbase> PartnerDict;
    public PartnerMgr()
    {
        Dbase[] arr = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/partners");
        PartnerDict = new Dictionary<string, Dbase>();
        foreach (Dbase dbase in arr)
        {
            String classId = dbase.QueryString("classId");
            // A duplicate classId makes Dictionary.Add throw, which aborts the load.
            PartnerDict.Add(classId, dbase);
        }
    }


    public Dbase GetPartner(string key)
    {
        Dbase dbase = null;
        PartnerDict.TryGetValue(key, out dbase);
        return dbase;
    }

    public Dbase GetPartnerByLevel(string key, int level)
    {
        Dbase dbase = GetPartner(key);
        if (dbase != null)
        {
            // At level 1: life is 1.65 + 7.5 + 991 = 1000.15, truncated to 1000; mana is 110;
            // attack is 30.03, truncated to 30; both defences are 10.01, truncated to 10.
            int life = (int)(1.65 * level * level + 7.5 * level + 141 + 200 + 650);
            int mana = 20 * level + 90;
            int attack = (int)(0.33 * level * level + 1.5 * level + 28.2);
            int phyDefend = (int)(0.11 * level * level + 0.5 * level + 9.4);
            int magDefend = (int)(0.11 * level * level + 0.5 * level + 9.4);

            dbase.Add("life", life);
            dbase.Add("mana", mana);
            dbase.Add("attack", attack);
            dbase.Add("phyDefend", phyDefend);
            dbase.Add("magDefend", magDefend);
            dbase.Add("level", level);
            return dbase;
        }
        else
        {
            LogMgr.Instance.Error("can't find partner!");
            return null;
        }
    }

    public List<string> GetSkillList(string skillStr)
    {
        String[] skills = skillStr.Split(',');

        return new List<string>(skills);
    }
}

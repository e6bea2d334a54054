/*
 * Loads the chapter boss table keyed by bossId and answers lookups on it. Init must run before any
 * lookup, since the table is null until then.
 */
using System.Collections.Generic;
using Mars.Core;

public class BossMgr
{
    public static BossMgr Instance = new BossMgr();

    Dictionary<string, Dbase> cfgs;

    public BossMgr()
    {
    }

    public void Init()
    {
        cfgs = ConfigMgr.Instance.ReadJson<Dbase>("cfgs/chapterboss", "bossId");
    }

    public Dbase GetChapterBoss(string key)
    {
        Dbase boss;
        if (this.cfgs.TryGetValue(key, out boss))
            return boss;
        return null;
    }

    public string[] GetBossBuffs(string key)
    {
        var boss = GetChapterBoss(key);
        var bksList = new List<string>();
        // Splits the "buffs" field on commas and drops empty pieces, so "a,,b," yields ["a", "b"].
        var bks = boss.QueryString("buffs").Split(',');
        foreach (var item in bks)
        {
            if (!string.IsNullOrEmpty(item))
            {
                bksList.Add(item);
            }
        }
        return bksList.ToArray();
    }
}

/*
 * Loads the buff table keyed by buff_id and builds a second index by display name. It then answers
 * questions about one buff: its round count, name and description, and its type (1 for basic-data
 * effects, 2 for damage). It also gives the attributes the buff touches and their percentages.
 * Attributes are a comma list and percentages a slash list, matched by position.
 */
using System.Collections.Generic;
using Mars.Core;

public class BuffsMgr
{
    public static BuffsMgr Instance = new BuffsMgr();
    Dictionary<string, Dbase> buffs;

    Dictionary<string, Dbase> name2Buff;
    public BuffsMgr()
    {
    }

    public void Init()
    {
        // Each buff name must be unique, because Dictionary.Add throws on a repeated name and
        // stops Init.
        name2Buff = new Dictionary<string, Dbase>();
        buffs = ConfigMgr.Instance.ReadJson<Dbase>("cfgs/buffs", "buff_id");
        foreach (var buff in buffs)
        {
            name2Buff.Add(buff.Value.QueryString("name"), buff.Value);
        }
    }

    public Dbase GetBuffInfo(string key)
    {
        Dbase buff;
        if (this.buffs.TryGetValue(key, out buff))
            return buff;
        return null;
    }

    public int GetBuffRound(string key)
    {
        var buff = GetBuffInfo(key);
        return buff.QueryInt("round");
    }

    public string GetBuffName(string key)
    {
        var buff = GetBuffInfo(key);
        return buff.QueryString("name");
    }

    public string GetBuffDesc(string key)
    {
        var buff = GetBuffInfo(key);
        return buff.QueryString("desc");
    }

    public bool EffectBasicData(string key)
    {
        var buff = GetBuffInfo(key);
        if (buff != null)
        {
            return buff.QueryInt("type") == 1;
        }
        return false;
    }

    public bool CheckBussIsDamage(string key)
    {
        var buff = GetBuffInfo(key);
        if (buff != null)
        {
            return buff.QueryInt("type") == 2;
        }
        return false;
    }

    public string[] GetEffectAttribute(string key)
    {
        var buff = GetBuffInfo(key);
        if (buff != null)
        {
            return buff.QueryString("attribute").Split(',');
        }
        return null;
    }

    public int GetEffectPercent(string key, string attribute)
    {
        var buff = GetBuffInfo(key);
        if (buff != null)
        {
            // Stays 0 when the attribute is not listed, so the first percentage is returned in
            // that case.
            var effectIndex = 0;

            var effects = buff.QueryString("attribute").Split(',');
            for (int i = 0; i < effects.Length; i++)
            {
                if (effects[i] == attribute)
                {
                    effectIndex = i;
                    break;
                }
            }
            // Example: attribute "atk,def" with percent "10/20" finds "def" at index 1 and returns
            // 20.
            var percents = buff.QueryString("percent").Split('/');
            return int.Parse(percents[effectIndex]);
        }
        return 0;
    }

    /// <summary>
    /// Reverse lookup through the name index; returns the row's buff_id, or null for an unknown
    /// name.
    /// </summary>
    public string GetKeyByName(string name)
    {
        Dbase buff;
        if (this.name2Buff.TryGetValue(name, out buff))
            return buff.QueryString("buff_id");
        return null;
    }
}

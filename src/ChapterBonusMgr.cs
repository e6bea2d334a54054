/*
 * Builds chapter rewards from the chaptersbonus table, whose rows Init splits by their direction
 * field into item and attribute groups. Given a seed, GenerateItemBonus picks one item row and
 * rolls its amount. GenerateAttributeBonus picks several attribute rows by weight and evaluates
 * each amount formula for the current chapter. Both create a fresh RandomEx from the seed, so the
 * same seed and tables give the same picks. CheckRepeat compares two generated sets by their
 * attribute keys.
 */
using System.Collections.Generic;
using Mars.Core;

public class ChapterBonusMgr 
{
    public static ChapterBonusMgr Instance = new ChapterBonusMgr();

    Dbase[] chapterBonus;

    Dictionary<ChapterBonusType, List<Dbase>> bonusDict;
    public ChapterBonusMgr()
    {
    }

    public void Init()
    {
        chapterBonus = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/chaptersbonus");
        bonusDict = new Dictionary<ChapterBonusType, List<Dbase>>() { { ChapterBonusType.ITEMDIRECTION, new List<Dbase>() }, { ChapterBonusType.ATTRIBUTEDIRECTION, new List<Dbase>() } };
        // 整理juice和item
        foreach (var juice in chapterBonus)
        {
            // A direction value other than the two preset keys makes the indexer throw and stops
            // Init.
            var direction = (ChapterBonusType)juice.QueryInt("direction");
            bonusDict[direction].Add(juice);
        }
    }

    Dbase[] GetBonusByType(ChapterBonusType type)
    {
        return bonusDict[type].ToArray();
    }

    public Dbase[] GenerateItemBonus(int seed)
    {
        var rand = new RandomEx(seed);
        
        var bonus = new List<Dbase>();

        var itemBonus = GetBonusByType(ChapterBonusType.ITEMDIRECTION);
        var mi = rand.Select(itemBonus, -1);
        var bonusKey = itemBonus[mi].QueryString("bonusKey");

        var amount = 0;

        var amountStr = itemBonus[mi].QueryString("amount");
        // An amount written "low/high", such as "2/5", passes 2 and 6 to Next; any other text must
        // parse as a whole number.
        if (amountStr.Contains("/"))
        {
            var lowAndhigh = amountStr.Split('/');
            amount = rand.Next(int.Parse(lowAndhigh[0]), int.Parse(lowAndhigh[1])+1);
        }
        else
        {
            amount = int.Parse(amountStr);
        }

        bonus.Add(new Dbase() {
            { "classId",bonusKey},
            {"num",amount },
            {"type","item" },
             {"name", itemBonus[mi].QueryString("name")}
        });

        return bonus.ToArray();
    }
    public Dbase[] GenerateAttributeBonus(int seed)
    {
        var rand = new RandomEx(seed);
        var chapterId = SweeperMgr.Instance.ChapterID;

        var attributeBonus = GetBonusByType(ChapterBonusType.ATTRIBUTEDIRECTION);
        var len = rand.Next(1, 3);

        var bonus = new List<Dbase>();

        var mis = new int[len];

        var weights = new int[attributeBonus.Length];
        for (int i = 0; i < weights.Length; i++)
        {
            weights[i] = attributeBonus[i].QueryInt("weight");
        }
        for (int i = 0; i < len; i++)
        {
            mis[i] = rand.Select(weights, -1);
            // The chosen row's weight is set to 0 before the next draw, so no row comes up twice
            // as long as Select skips zero weights.
            weights[mis[i]] = 0;
        }

        foreach (var mi in mis)
        {
            var amount = attributeBonus[mi].QueryString("amount");
            // The formula is rewritten for the chapter id and evaluated; truncation toward zero
            // gives 3 for 3.7, and a result that truncates to 0, such as 0.6, is raised to 1.
            amount = Utils.FormulaReplace(chapterId, amount);
            var amountNum = float.Parse(Utils.Evaluator.Eval(amount).ToString());
            var amountToInt = (int)amountNum == 0 ? 1 : (int)amountNum;

            // When only one attribute is granted, its amount is doubled, so 3 becomes 6.
            amountToInt = len == 1 ? amountToInt * 2 : amountToInt;
            var one = new Dbase() {
                {"type","attribute"},
                {"name",attributeBonus[mi].QueryString("name")},
                {"num",amountToInt },
                {"attribute", attributeBonus[mi].QueryString("bonusKey")}
             };
            bonus.Add(one);
        }

        return bonus.ToArray();

    }
    /// <summary>
    /// 判定重复
    /// </summary>
    public static bool CheckRepeat(Dbase[] xDbs, Dbase[] yDbs)
    {
        // Counts matching attribute pairs across every x,y combination and reports a repeat when
        // that count equals the length. For example, [a,b] against [b,a] gives 2 == 2, which is
        // true. Sets of different lengths never repeat.
        if (xDbs.Length == yDbs.Length)
        {
            var count = xDbs.Length;
            var ccount = 0;
            foreach (var xdb in xDbs)
            {
                foreach (var ydb in yDbs)
                {

                    var x = xdb.QueryString("attribute");
                    var y = ydb.QueryString("attribute");

                    if (x.Equals(y))
                    {
                        ccount++;
                    }
                }

            }
            if (ccount == count)
                return true;
        }
        return false;
    }
}

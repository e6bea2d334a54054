/*
 * Loads chapter definitions and the level-to-exp table, and builds the starting description of a
 * chapter level. Chapters are indexed by id and also kept as a sorted id list. BuildLevelInfo
 * fills a fixed 8x11 board with its birth position at (3,1). It seeds the level's random source
 * and asks ScriptMgr for a monster count for each of four grades.
 */
using System.Collections.Generic;
using Mars.Core;

public class ChapterCfg
{
    public int ID;
    public int TotalLevel;
    public string Name;
    public string BossId;
    public string Desc;

    /// <summary>
    /// Monster class ids grouped by grade; a grade with no monsters has no key.
    /// </summary>
    public Dictionary<Grade, List<string>> Monsters;
}

public class ChapterMgr
{
    public static ChapterMgr Instance = new ChapterMgr();

    Dictionary<int, ChapterCfg> id2Chapters = new Dictionary<int, ChapterCfg>();
    List<int> chapterIDs = new List<int>();

    Dictionary<int, int> chapterExps = new Dictionary<int, int>();

    public ChapterMgr()
    {
    }

    public void Init()
    {
        var chapters = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/chapters");
        foreach (var dbase in chapters)
        {
            var chapter = new ChapterCfg();
            chapter.ID = dbase.QueryInt("id");
            chapter.Name = dbase.QueryString("name");
            chapter.BossId = dbase.QueryString("bossId");
            // ClassifyMonster reads each id's level-1 monster record to find its grade, so
            // MonsterMgr must be initialized before this Init.
            chapter.Monsters = ClassifyMonster(dbase.QueryArray<int>("monster"));
           
            chapter.TotalLevel = dbase.QueryInt("levels");
            chapter.Desc = dbase.QueryString("desc");

            // A repeated chapter id makes Add throw.
            id2Chapters.Add(chapter.ID, chapter);
            chapterIDs.Add(chapter.ID);
        }
        // Sorted so GetAllChapter returns ids in ascending order. It hands out this internal list
        // itself, so a caller that changes it changes this manager's state.
        chapterIDs.Sort();

        var cfgs = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/chapterexp");
        foreach (var cfg in cfgs)
        {
            chapterExps.Add(cfg.QueryInt("level"), cfg.QueryInt("exp"));
        }
    }

    public List<int> GetAllChapter()
    {
        return chapterIDs;
    }

    /// <summary>
    /// The level comes from SweeperMgr; a level missing from the chapterexp table throws
    /// KeyNotFoundException.
    /// </summary>
    public int GetLevelExps()
    {
        var level = SweeperMgr.Instance.Level;
        return chapterExps[level];
    }

    Dictionary<Grade, List<string>> ClassifyMonster(int[] arr)
    {
        var dict = new Dictionary<Grade, List<string>>();
        for (int i = 0; i < arr.Length; i++)
        {
            var classId = arr[i].ToString();
            var monster = MonsterMgr.Instance.GetMonsterByClassId(classId, 1);
            var grade = monster.QueryEnum<Grade>("grade");
            List<string> classIds;
            if (!dict.TryGetValue(grade, out classIds))
            {
                classIds = new List<string>();
                dict.Add(grade, classIds);
            }
            classIds.Add(classId);
        }

        return dict;
    }

    List<string> Convert2StringArray(int[] arr)
    {
        var list = new List<string>(arr.Length);
        for (int i = 0; i < arr.Length; i++)
        {
            list.Add(arr[i].ToString());
        }
        return list;
    }
    public ChapterCfg GetChapter(int chapterID)
    {
        ChapterCfg chapter;
        if (id2Chapters.TryGetValue(chapterID, out chapter))
            return chapter;
        return null;
    }

    public ChapterLevelInfo BuildLevelInfo(int chapterID, int level, int randSeed = 0)
    {
        var info = new ChapterLevelInfo();
        info.Level = level;
        info.Width = 8;
        info.Height = 11;
        info.birthPos.x = 3;
        info.birthPos.y = 1;
        info.Barrings = new int[3];
        info.Chapter = GetChapter(chapterID);
        // A seed of 0 means none was given, so DateMgr.Local.Now is used. The seed is logged so
        // the same level can be rebuilt later.
        if (randSeed == 0)
            randSeed = DateMgr.Local.Now;
        info.RandSeed = randSeed;
        info.Rand = new RandomEx(info.RandSeed);
        LogMgr.Instance.Debug("RandSeed:{0}", info.RandSeed);

        info.MonsterNums = new int[4];
        // Indexes 0 to 3 are cast to Grade, one count stored per index.
        for (int i = 0; i < 4; i++)
        {
            info.MonsterNums[i] = ScriptMgr.CalcNumOfMonsterForLevel(info, (Grade)i);
        }
        return info;
    }

    public static string[] SaveType = new string[] { "item", "equip", "exp", "coin" };
}

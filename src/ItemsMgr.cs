/*
 * Loads item and egg configuration into lookup tables, answers per-item queries, builds shop
 * stock, and generates the tile grid for a chapter floor. ItemsMgr.Init must run before any lookup
 * and before map generation, because MapInfoMgr reads EggsDict when it decides egg drops.
 * GenerateMapInfo widens the grid by a frame and places fixed features: the start area, the boss
 * area, the exit, the shop, monster slots and walls. It then fills the remaining open tiles with
 * rolled bonuses and finally assigns monster grades, ids, the key, the egg, the extra bonus and
 * treasure boxes. All level randomness is drawn from levelInfo.Rand, and the tile grid in
 * levelInfo.Datas is the state every step reads and overwrites in turn.
 */
using Mars.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// 物品管理器
/// </summary>
public class ItemsMgr
{
    /// <summary>
    /// Eagerly created shared instance; the constructor does nothing, so ItemDict and EggsDict stay
    /// null until Init is called.
    /// </summary>
    public static ItemsMgr Instance = new ItemsMgr();
    /// <summary>
    /// Prefix joined to every bone name returned here; "commonbox" becomes
    /// "animators/Items/commonbox".
    /// </summary>
    private string bonePath = "animators/Items/";
    /// <summary>
    /// Two-level lookup, first by PropType and then by classId; Init creates only the Equip, Item
    /// and Material buckets.
    /// </summary>
    Dictionary<PropType, Dictionary<string, Dbase>> ItemDict;
    /// <summary>
    /// 单独处理的道具,key:classId
    /// </summary>
    public Dictionary<string, Dbase> EggsDict;
    public ItemsMgr() { }
    public void Init()
    {
        Dbase[] itemsInfo = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/props");
        ItemDict = new Dictionary<PropType, Dictionary<string, Dbase>>() { { PropType.Equip, new Dictionary<string, Dbase>() }, { PropType.Item, new Dictionary<string, Dbase>() }, { PropType.Material, new Dictionary<string, Dbase>() } };
        foreach (Dbase item in itemsInfo)
        {
            // The stored int is cast to PropType; a type with no bucket makes the indexer below
            // throw KeyNotFoundException, and a repeated classId in one bucket makes Add throw
            // ArgumentException.
            PropType type = (PropType)item.QueryInt("type");
            string classId = item.QueryString("classId");
            ItemDict[type].Add(classId, item);
        }

        Dbase[] eggInfos = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/eggs");
        this.EggsDict = new Dictionary<string, Dbase>();
        foreach (Dbase item in eggInfos)
        {
            // A classId repeated in the eggs config makes Add throw ArgumentException.
            EggsDict.Add(item.QueryString("classId"), item);
        }
        // Runs last because shop generation calls GetItemBuyPrice and GetItemName, which need
        // ItemDict filled; it also needs Player.Curr and a current partner to exist.
        GenerateOutShopSell();
    }
    /// <summary>
    /// Walks the PropType values in enum order and returns a copy of the first matching record, so
    /// callers can change the result without touching the loaded config; an unknown id yields an
    /// empty Dbase rather than null.
    /// </summary>
    public Dbase GetItemsByClassId(string classId)
    {
        foreach (PropType type in Enum.GetValues(typeof(PropType)))
        {
            if (ItemDict[type].ContainsKey(classId))
            {
                Dbase tmp = new Dbase();
                tmp.CopyDbase(ItemDict[type][classId]);
                return tmp;
            }
        }
        return new Dbase();
    }
    public string GetItemsBoneByClassId(string classId)
    {
        // Each call to GetItemsByClassId makes a fresh copy, so this path copies the record twice.
        if (GetItemsByClassId(classId) != null)
            return bonePath + GetItemsByClassId(classId).QueryString("bone");
        else
            return null;
    }

    public string GetEggBone()
    {
        return bonePath + "DiarBone";
    }

    /// <summary>
    /// Only COMMON and SENIOR map to a bone; every other box type, including NONE, returns null.
    /// </summary>
    public string GetBoxBone(BoxType type)
    {
        switch (type)
        {
            case BoxType.COMMON:
                return bonePath + "commonbox";
            case BoxType.SENIOR:
                return bonePath + "seniorbox";
            default:
                return null;
        }
    }

    /// <summary>
    /// An upperLimit of 0 is reported as 1; any other stored value is returned unchanged.
    /// </summary>
    public int GetItemLimit(string key)
    {
        Dbase itemInfo = GetItemsByClassId(key);
        if (itemInfo.Count < 0)
            return 1;
        int limit = itemInfo.QueryInt("upperLimit");
        return limit == 0 ? 1 : limit;
    }

    /// <summary>
    /// All price and name getters read from a copy of the record, so an unknown key reads from an
    /// empty Dbase.
    /// </summary>
    public int GetItemSellPrice(string key)
    {
        Dbase itemInfo = GetItemsByClassId(key);
        return itemInfo.QueryInt("sellPrice");
    }

    public int GetItemBuyPrice(string key)
    {
        Dbase itemInfo = GetItemsByClassId(key);
        return itemInfo.QueryInt("buyPrice");
    }

    public string GetItemName(string key)
    {
        Dbase itemInfo = GetItemsByClassId(key);
        return itemInfo.QueryString("name");
    }

    public PropType GetItemType(string classId)
    {
        Dbase itemInfo = GetItemsByClassId(classId);
        return (PropType)itemInfo.QueryInt("type");
    }
    /// <summary>
    /// Fills the profile's shop stock only when none exists yet, so stock already held in the
    /// profile is kept; RefreshShopSell is the path that replaces it.
    /// </summary>
    private void GenerateOutShopSell()
    {
        Dbase sell = Player.Curr.Profile.ShopSell;
        if (sell == null || sell.Count == 0)
        {
            int partnerLevel = PlayerMgr.Instance.GetCurPartner().Level;
            //不满5级设置为1
            int elevel = Mathf.Max(1, (partnerLevel / 5) * 5);
            var sellitems = GenerateShopSell(RandomEx.Instance, elevel);
            Player.Curr.Profile.ShopSell = new Dbase();
            for (int i = 0; i < sellitems.Count; i++)
            {
                // Entries are keyed "0", "1", "2" and so on, in the list order produced by
                // GenerateShopSell.
                Player.Curr.Profile.ShopSell.Add(i.ToString(), sellitems[i]);
            }
        }
    }
    /// <summary>
    /// Unlike GenerateOutShopSell, this always replaces the stock, but does nothing while
    /// SweeperMgr reports a game in progress.
    /// </summary>
    public void RefreshShopSell()
    {
        if (SweeperMgr.Instance.IsPlaying) return;
        int partnerLevel = PlayerMgr.Instance.GetCurPartner().Level;
        //不满5级设置为1
        int elevel = Mathf.Max(1, (partnerLevel / 5) * 5);
        var sellitems = GenerateShopSell(RandomEx.Instance, elevel);
        Player.Curr.Profile.ShopSell = new Dbase();
        for (int i = 0; i < sellitems.Count; i++)
        {
            Player.Curr.Profile.ShopSell.Add(i.ToString(), sellitems[i]);
        }
    }
    /// <summary>
    /// Builds four equipment offers followed by potion offers; equipment slot i uses quality
    /// (EquipQuality)i and price multiplier SHOPEQUIPMENGTSELL[i], so that array needs at least
    /// four entries.
    /// </summary>
    public List<Dbase> GenerateShopSell(RandomEx rand, int elevel)
    {
        List<Dbase> items = new List<Dbase>();
        for (int i = 0; i < 4; i++)
        {
            //1-6
            EquipType type = (EquipType)rand.Next(1, 7);
            //随机装备品质与等级，挂名价格倍率
            string classId = EquipmentMgr.Instance.GetClassIdByLevelType(elevel, type);
            // The loop index doubles as the quality, so slot 0 always gets quality 0 and slot 3
            // gets quality 3.
            Dbase extre = EquipmentMgr.Instance.GenerateAttribute(classId, (EquipQuality)i, rand);
            Dbase equipment = new Dbase();
            equipment.Add("classId", classId);
            equipment.Add("amount", 1);
            equipment.Add("type", 1);
            equipment.Add("name", extre.QueryString("name"));
            equipment.Add("extre", extre);
            // Price is multiplier times base buy price; a multiplier of 3 and a buy price of 40
            // give 120, and sortedValue repeats that price.
            int price = Utils.SHOPEQUIPMENGTSELL[i] * Instance.GetItemBuyPrice(classId);
            equipment.Add("price", price);
            equipment.Add("sortedValue", price);
            items.Add(equipment);
        }
        // During play each potion is offered one at a time; outside play they come in stacks of 5.
        int amount = SweeperMgr.Instance.IsPlaying ? 1 : 5;
        items.Add(new Dbase("name", Instance.GetItemName(Utils.BLOOD_CLASS_ID), "classId", Utils.BLOOD_CLASS_ID, "type", 2, "amount", amount, "price", Instance.GetItemBuyPrice(Utils.BLOOD_CLASS_ID), "sortedValue", Instance.GetItemBuyPrice(Utils.BLOOD_CLASS_ID)));
        items.Add(new Dbase("name", Instance.GetItemName(Utils.MANA_CLASS_ID), "classId", Utils.MANA_CLASS_ID, "type", 2, "amount", amount, "price", Instance.GetItemBuyPrice(Utils.MANA_CLASS_ID), "sortedValue", Instance.GetItemBuyPrice(Utils.MANA_CLASS_ID)));
        // The save, map and bomb offers exist only while a game is in progress, so in-game stock
        // has nine entries and out-of-game stock six.
        if (SweeperMgr.Instance.IsPlaying)
        {
            items.Add(new Dbase("name", Instance.GetItemName(Utils.SAVE_CLASS_ID), "classId", Utils.SAVE_CLASS_ID, "type", 2, "amount", 1, "price", Instance.GetItemBuyPrice(Utils.SAVE_CLASS_ID), "sortedValue", Instance.GetItemBuyPrice(Utils.SAVE_CLASS_ID)));
            items.Add(new Dbase("name", Instance.GetItemName(Utils.MAP_CLASS_ID), "classId", Utils.MAP_CLASS_ID, "type", 2, "amount", 1, "price", Instance.GetItemBuyPrice(Utils.MAP_CLASS_ID), "sortedValue", Instance.GetItemBuyPrice(Utils.MAP_CLASS_ID)));
            items.Add(new Dbase("name", Instance.GetItemName(Utils.BOMB_CLASS_ID), "classId", Utils.BOMB_CLASS_ID, "type", 2, "amount", 1, "price", Instance.GetItemBuyPrice(Utils.BOMB_CLASS_ID), "sortedValue", Instance.GetItemBuyPrice(Utils.BOMB_CLASS_ID)));
        }
        return items;
    }
    public Dbase GetEggInfo(string classId)
    {
        if (EggsDict.ContainsKey(classId))
            return EggsDict[classId];
        else
            return null;
    }
}

public class MapInfoMgr
{
    /// <summary>
    /// Shared instance; the class keeps no fields of its own, so all generation state lives in the
    /// ChapterLevelInfo passed in.
    /// </summary>
    public static MapInfoMgr Instance = new MapInfoMgr();

    public MapInfoMgr() { }

    /// <summary>
    /// Mutates levelInfo in place and returns the same object, so a second call on the same object
    /// would widen the grid by another two tiles. The steps run in a fixed order: fixed features
    /// first, then bonus fill on what is left, then monster attributes once every monster tile
    /// exists.
    /// </summary>
    public ChapterLevelInfo GenerateMapInfo(Player player, ChapterLevelInfo levelInfo)
    {
        // Adds a one-tile frame on each side; a width of 7 becomes 9, with playable columns 1 to
        // 7.
        levelInfo.Width += 2;
        levelInfo.Height += 2;
        levelInfo.Datas = new StoneData[levelInfo.Width, levelInfo.Height];
        levelInfo.Attribs = new int[levelInfo.Width, levelInfo.Height];
        // Position within a group of five floors: level 7 gives 2, and level 10 gives 0, which
        // becomes 5.
        int floorInGroup = levelInfo.Level % 5;
        if (floorInGroup == 0)
            floorInGroup = 5;
        // Only the chapter's last level is a boss floor.
        levelInfo.IsBoss = levelInfo.Level == levelInfo.Chapter.TotalLevel;
        levelInfo.hasExit = true;
        levelInfo.IsEliteMonsterInExit = false;
        levelInfo.IsMonsterInExit = false;
        // A shop appears on levels that are multiples of NEXTSHOP, and a save point on multiples
        // of NEXTSAVE.
        levelInfo.HasShop = levelInfo.Level % Utils.NEXTSHOP == 0;
        levelInfo.HasFileSave = levelInfo.Level % Utils.NEXTSAVE == 0;
        // Next(5, 6 + floorInGroup) yields 5 through 5 + floorInGroup; for level 7, floorInGroup is 2
        // and the count falls in 5..7. GenerateWallStones lowers it if fewer free tiles remain.
        levelInfo.TotolWallNum = levelInfo.Rand.Next(5, 6 + floorInGroup) ;
        GenerateFunctionStone(player, levelInfo);
        GenerateCommonStones(player, levelInfo);
        SetMonsterStoneAttrib(player, levelInfo);
        return levelInfo;
    }

    private void GenerateFunctionStone(Player player, ChapterLevelInfo levelInfo)
    {
        Grade grade;
        // Returns the egg key when an egg drops on this level; grade stays MAX unless the egg is
        // carried by a monster.
        string key = IsGenerateEggsell(levelInfo.Level, levelInfo.Rand, out grade);
        if (key != null)
        {
            levelInfo.IsDropEgg = true;
            levelInfo.EggKey = key;
            if (grade != Grade.MAX)
            {
                levelInfo.HasMonsterEgg = true;
                levelInfo.EggGrade = grade;
            }
        }
        for (int i = 0; i < levelInfo.Width; i++)
        {
            // Frame rows at the top and bottom edges; the column loop below adds the left and
            // right edges, with the corners written twice.
            levelInfo.Datas[i, 0] = WallData.Build(MPos.B(i, 0), WallType.FRAME);
            levelInfo.Datas[i, levelInfo.Height - 1] = WallData.Build(MPos.B(i, levelInfo.Height - 1), WallType.FRAME);
        }

        for (int j = 0; j < levelInfo.Height; j++)
        {
            levelInfo.Datas[0, j] = WallData.Build(MPos.B(0, j), WallType.FRAME);
            levelInfo.Datas[levelInfo.Width - 1, j] = WallData.Build(MPos.B(levelInfo.Width - 1, j), WallType.FRAME);
        }
        // Start tile sits in the middle column of row 1, just inside the frame; a width of 9 puts
        // it at x = 4.
        MPos birthPos = new MPos(levelInfo.Width / 2, 1);
        levelInfo.birthPos = birthPos;
        bool hasPcEgg = false;
        // Only a non-monster egg with the key "10028" is placed next to the start tile; other
        // non-monster eggs are placed during GenerateCommonStones.
        if (levelInfo.IsDropEgg && (!levelInfo.HasMonsterEgg) && levelInfo.EggKey.Equals("10028"))
        {
            hasPcEgg = true;
        }
        // Seeded with x for both coordinates so the loop runs at least once for typical widths; it
        // repeats until the egg lands next to the start tile.
        MPos eggPos = new MPos(birthPos.x, birthPos.x);
        while (eggPos.DistanceEx(birthPos) != 1)
        {
            // Next has an exclusive upper bound here, so x spans birthPos.x - 2 to birthPos.x + 2
            // and y spans birthPos.y to birthPos.y + 2.
            var x = levelInfo.Rand.Next(birthPos.x - 2, birthPos.x + 3);
            var y = levelInfo.Rand.Next(birthPos.y, birthPos.y + 3);
            eggPos = new MPos(x, y);
        }

        // Shapes the 5x5 square around the start: distance 0 and 1 are cleared, distance 2 becomes
        // an uncovered stone flagged in Attribs so the bonus fill may reuse it, and farther tiles
        // stay null.
        for (int k = birthPos.x - 2; k <= birthPos.x + 2; ++k)
        {
            for (int l = birthPos.y - 2; l <= birthPos.y + 2; ++l)
            {
                MPos tilePos = new MPos(k, l);
                // Off-grid tiles, frame column 0 and frame row 0 are skipped so the frame
                // survives.
                if (!levelInfo.IsValidPosition(tilePos) || tilePos.x == 0 || tilePos.y == 0)
                    continue;
                // The egg tile keeps the COVERED state instead of being cleared like the other
                // tiles near the start.
                if (eggPos.Equals(tilePos) && hasPcEgg)
                {
                    levelInfo.Datas[tilePos.x, tilePos.y] = ItemData.Build(tilePos, ItemType.EGG, StoneState.COVERED, levelInfo.EggKey);
                }
                else
                {
                    switch (levelInfo.birthPos.DistanceEx(tilePos))
                    {
                        case 0:
                            levelInfo.Datas[tilePos.x, tilePos.y] = CommonData.Build(tilePos, StoneState.DESTORY);
                            break;
                        case 1:
                            levelInfo.Datas[tilePos.x, tilePos.y] = CommonData.Build(tilePos, StoneState.DESTORY);
                            break;
                        case 2:
                            levelInfo.Datas[tilePos.x, tilePos.y] = CommonData.Build(tilePos, StoneState.UNCOVER);
                            levelInfo.Attribs[tilePos.x, tilePos.y] = 1;
                            break;
                    }
                }
            }
        }

        if (levelInfo.IsBoss)
        {
            // Boss sits two rows below the top frame; a height of 12 puts it at y = 9, with the
            // frame at y = 11.
            MPos bossPos = new MPos(levelInfo.Width / 2, levelInfo.Height - 3);
            for (int k = bossPos.x - 2; k <= bossPos.x + 2; ++k)
            {
                for (int l = bossPos.y - 2; l <= bossPos.y + 2; ++l)
                {
                    MPos tilePos = new MPos(k, l);
                    if (!levelInfo.IsValidPosition(tilePos) || tilePos.x == 0 || tilePos.y == levelInfo.Height - 1)
                        continue;
                    switch (bossPos.DistanceEx(tilePos))
                    {
                        case 0:
                            levelInfo.Datas[tilePos.x, tilePos.y] = MonsterData.Build(tilePos, StoneState.COVERED, Grade.BOSS);
                            break;
                        case 1:
                            // Direction from the tile toward the boss: tiles in the DOWN
                            // directions are opened and flagged for reuse, tiles in the UP
                            // directions become stone walls, and the side tiles are cleared.
                            var direction = tilePos.NeighborDir(bossPos);
                            if (direction == GDirection.LEFTDOWN || direction == GDirection.DOWN || direction == GDirection.RIGHTDOWN)
                            {
                                levelInfo.Datas[tilePos.x, tilePos.y] = CommonData.Build(tilePos, StoneState.UNCOVER);
                                levelInfo.Attribs[tilePos.x, tilePos.y] = 1;
                            }
                            else if (direction == GDirection.LEFTUP || direction == GDirection.UP || direction == GDirection.RIGHTUP)
                            {
                                levelInfo.Datas[tilePos.x, tilePos.y] = WallData.Build(tilePos, WallType.STONE);
                            }
                            else
                            {
                                levelInfo.Datas[tilePos.x, tilePos.y] = CommonData.Build(tilePos, StoneState.DESTORY);
                            }
                            break;
                        case 2:
                            levelInfo.Datas[tilePos.x, tilePos.y] = CommonData.Build(tilePos, StoneState.UNCOVER);
                            levelInfo.Attribs[tilePos.x, tilePos.y] = 1;
                            break;
                    }
                }
            }
        }


        // Collects interior tiles still empty after the start and boss areas are placed; the exit,
        // shop and monsters are drawn from this pool.
        List<MPos> tmpList = new List<MPos>();
        for (int k = 1; k < levelInfo.Width - 1; ++k)
        {
            for (int l = 1; l < levelInfo.Height - 1; ++l)
            {
                MPos tilePos = new MPos(k, l);
                if (levelInfo.GetStoneData(tilePos) == null)
                    tmpList.Add(tilePos);
            }
        }
        if (levelInfo.hasExit)
        {
            MPos randPos;
            // Redraws until the row is at least 5, which keeps the exit away from the start row.
            do
            {
                randPos = tmpList[levelInfo.Rand.Next(tmpList.Count)];
            }
            while (randPos.y < 5);
            levelInfo.exitPos = randPos;
            levelInfo.Datas[randPos.x, randPos.y] = ExitData.Build(randPos);
            // The tile below the exit is either a common monster or an opened stone flagged for
            // reuse; GenerateMapInfo sets IsMonsterInExit to false, so the opened-stone branch
            // runs.
            MPos monsterpos = randPos.Neighbor(GDirection.DOWN);
            if (levelInfo.IsMonsterInExit)
                levelInfo.Datas[monsterpos.x, monsterpos.y] = MonsterData.Build(monsterpos, StoneState.UNCOVER, Grade.COMMON);
            else
            {
                levelInfo.Datas[monsterpos.x, monsterpos.y] = CommonData.Build(monsterpos, StoneState.UNCOVER);
                levelInfo.Attribs[monsterpos.x, monsterpos.y] = 1;
            }
            // Both tiles leave the pool; List.Remove simply returns false if the tile below the
            // exit was not in it.
            tmpList.Remove(randPos);
            tmpList.Remove(monsterpos);
        }

        if (levelInfo.HasShop)
        {
            MPos randPos = tmpList[levelInfo.Rand.Next(tmpList.Count)];
            levelInfo.shopPos = randPos;
            levelInfo.Datas[randPos.x, randPos.y] = ShopData.Build(randPos);
            tmpList.Remove(randPos);
        }


        // One monster is subtracted when the exit tile already holds a monster.
        int minus = levelInfo.IsMonsterInExit ? 1 : 0;
        int totalMonsterNum = 0;
        for (int k = 0; k < levelInfo.MonsterNums.Length; ++k)
        {
            totalMonsterNum += levelInfo.MonsterNums[k];
        }
        totalMonsterNum -= minus;

        if (totalMonsterNum > 0)
        {
            // The count is capped at the free tiles left, so a crowded floor gets fewer monsters
            // than MonsterNums asks for.
            if (totalMonsterNum > tmpList.Count)
                totalMonsterNum = tmpList.Count;
            int[] picks = levelInfo.Rand.SelectNFromM(tmpList.Count, totalMonsterNum);
            for (int k = 0; k < picks.Length; k++)
            {
                MPos pos = tmpList[picks[k]];
                // Monsters go in as COMMON placeholders; SetMonsterStoneAttrib later assigns the
                // real grade, id and level.
                levelInfo.Datas[pos.x, pos.y] = MonsterData.Build(pos, StoneState.UNCOVER, Grade.COMMON);
            }
        }
        tmpList = null;
        // Walls are placed after monsters, so they can only take tiles that are still empty.
        GenerateWallStones(player, levelInfo);
    }

    /// <summary>
    /// Turns some still-empty interior tiles into walls. When fewer tiles are free than
    /// TotolWallNum, the count is lowered and written back, so TotolWallNum always matches what was
    /// placed. A count of 0 returns early and skips the reachability checks.
    /// </summary>
    private void GenerateWallStones(Player player, ChapterLevelInfo levelInfo)
    {
        List<MPos> tmpStone = new List<MPos>();
        for (int j = 1; j < levelInfo.Width - 1; j++)
        {
            for (int k = 1; k < levelInfo.Height - 1; k++)
            {
                MPos pos = MPos.B(j, k);
                if (levelInfo.GetStoneData(pos) == null)
                {
                    tmpStone.Add(pos);
                }
            }
        }
        int destorySitNum = levelInfo.TotolWallNum;
        if (destorySitNum > tmpStone.Count)
        {
            destorySitNum = tmpStone.Count;
            levelInfo.TotolWallNum = destorySitNum;
        }
        if (destorySitNum == 0)
            return;
        int[] picks = levelInfo.Rand.SelectNFromM(tmpStone.Count, destorySitNum);
        for (int k = 0; k < picks.Length; k++)
        {
            MPos pos = tmpStone[picks[k]];
            // Each wall is WALLA or WALLB with a coin flip.
            levelInfo.Datas[pos.x, pos.y] = WallData.Build(pos, (levelInfo.Rand.Next(2) == 1) ? WallType.WALLA : WallType.WALLB);
        }
        // Any tile these checks clear is null again, so GenerateCommonStones, which runs next,
        // refills it.
        if (levelInfo.hasExit)
            CheckReachable(levelInfo.exitPos.Neighbor(GDirection.DOWN), levelInfo);
        CheckReachable(levelInfo.shopPos, levelInfo);
    }

    /// <summary>
    /// Collects the wanted grades from MonsterNums[0..3] into a list and gets a shuffled order of
    /// its indices. The column-by-column scan then hands those grades to the non-boss monster
    /// tiles. Afterward it places the key, the egg, the boss-floor bonus and the boxes from
    /// per-grade position lists.
    /// </summary>
    private void SetMonsterStoneAttrib(Player player, ChapterLevelInfo levelInfo)
    {

        var typeList = new List<Grade>();
        bool hasInsertExitElite = false;
        for (int j = 0; j < 4; j++)
        {
            for (int o = 0; o < levelInfo.MonsterNums[j]; o++)
            {
                // When the exit holds an elite monster, one grade-2 entry is held back because
                // that tile receives ELITE directly below.
                if (levelInfo.hasExit && levelInfo.IsEliteMonsterInExit && !hasInsertExitElite && j == 2)
                {
                    hasInsertExitElite = true;
                }
                else
                    typeList.Add((Grade)j);
            }
        }
        int[] order = levelInfo.Rand.SelectNFromM(typeList.Count, typeList.Count);
        MPos exitMonsterPos = levelInfo.exitPos.Neighbor(GDirection.DOWN);
        // Positions grouped by grade index, with slot 3 holding the boss; each slot stays null
        // until its first monster is added.
        var posByGrade = new List<MPos>[4];

        int p = 0;
        for (int j = 1; j < levelInfo.Width - 1; j++)
        {
            for (int k = 1; k < levelInfo.Height - 1; k++)
            {
                MPos pos = MPos.B(j, k);
                StoneData data = levelInfo.GetStoneData(pos);
                if (data != null)
                {
                    if (data.IsMonsterStone())
                    {
                        MonsterData monsterData = (MonsterData)(data);
                        string classId;
                        switch (monsterData.Grade)
                        {
                            case Grade.BOSS:
                                classId = levelInfo.Chapter.BossId;
                                AssertX.CheckCondition(classId != null);
                                if (posByGrade[3] == null)
                                    posByGrade[3] = new List<MPos>();
                                posByGrade[3].Add(pos);
                                break;
                            default:
                                Grade grade;
                                if (levelInfo.hasExit && levelInfo.IsEliteMonsterInExit && pos == exitMonsterPos)
                                {
                                    grade = Grade.ELITE;
                                }
                                else
                                {
                                    // p advances once per monster that draws from the shuffled
                                    // list, so the count of such monsters must not exceed
                                    // typeList.Count.
                                    grade = typeList[order[p]];
                                    p++;
                                }
                                List<string> classIds = levelInfo.Chapter.Monsters[grade];
                                // The monster id is drawn at random from the chapter's list for
                                // the chosen grade.
                                classId = classIds[levelInfo.Rand.Next(classIds.Count)];
                                AssertX.CheckCondition(classId != null);
                                monsterData.Grade = grade;
                                if (posByGrade[(int)grade] == null)
                                    posByGrade[(int)grade] = new List<MPos>();
                                posByGrade[(int)grade].Add(pos);
                                break;
                        }
                        int level = MonsterMgr.Instance.GetLevelByCidLevel(monsterData.Grade, levelInfo.Level);
                        // Boxes are cleared here and only assigned in the box loop below, so a box
                        // never comes from an earlier state.
                        monsterData.BoxType = BoxType.NONE;
                        monsterData.Level = level;
                        monsterData.ClassID = classId;
                    }
                }
            }
        }

        MPos keyPos;
        // Floors up to 20 and floors without a boss give the key to a grade-0 monster, and later
        // boss floors give it to the boss in slot 3.
        if (levelInfo.Level <= 10)
            keyPos = posByGrade[0][levelInfo.Rand.Next(posByGrade[0].Count)];
        else if (levelInfo.Level <= 20 || !levelInfo.IsBoss)
            keyPos = posByGrade[0][levelInfo.Rand.Next(posByGrade[0].Count)];
        else
            keyPos = posByGrade[3][levelInfo.Rand.Next(posByGrade[3].Count)];
        ((MonsterData)(levelInfo.GetStoneData(keyPos))).HasKey = true;

        // The egg goes only to a monster of the egg's grade; if the floor has none, the egg key is
        // recorded but no monster carries it.
        if (levelInfo.IsDropEgg && levelInfo.HasMonsterEgg && posByGrade[(int)levelInfo.EggGrade] != null)
        {
            MPos hasEggPos = posByGrade[(int)levelInfo.EggGrade][levelInfo.Rand.Next(posByGrade[(int)levelInfo.EggGrade].Count)];
            ((MonsterData)(levelInfo.GetStoneData(hasEggPos))).HasMonsterEgg = true;
            ((MonsterData)(levelInfo.GetStoneData(hasEggPos))).EggKey = levelInfo.EggKey;
        }
        if (levelInfo.IsBoss)
        {
            // Next(2) gives 0 or 1, so the extra bonus goes to a grade-0 or grade-1 monster, never
            // to the boss.
            int index = levelInfo.Rand.Next(2);
            MPos hasExtBonusPos = posByGrade[index][levelInfo.Rand.Next(posByGrade[index].Count)];
            ((MonsterData)(levelInfo.GetStoneData(hasExtBonusPos))).HasExtBonus = true;
        }

        // Select returns an index into TREASUREBOXNUM, and the value at that index is the number
        // of boxes.
        int boxnum = Utils.TREASUREBOXNUM[levelInfo.Rand.Select(Utils.TREASUREBOXNUM)];
        // i advances only on a successful placement; draws that hit an empty grade, an already
        // boxed monster or the key holder are retried. Next(3) never picks slot 3, so the boss
        // never gets a box.
        for (int i = 0; i < boxnum;)
        {
           //从小怪到boss，随机宝箱位置
            var type = levelInfo.Rand.Next(3);
            if (posByGrade[type] == null || posByGrade[type].Count == 0)
                continue;
            MPos boxpos = posByGrade[type][levelInfo.Rand.Next(posByGrade[type].Count)];
            if (((MonsterData)(levelInfo.GetStoneData(boxpos))).BoxType != BoxType.NONE)
            {
                continue;
            }
            BoxType box = BoxType.COMMON;
            // Grade 0 gets a common box, while grades 1 and 2 get a senior box.
            if (type > 0) box = BoxType.SENIOR;
            if (((MonsterData)(levelInfo.GetStoneData(boxpos))).HasKey)
            {
                continue;
            }
            ((MonsterData)(levelInfo.GetStoneData(boxpos))).BoxType = box;
            i++;
        }
        // Runs after all tiles are final, so a wall cleared here stays empty.
        CheckReachable(keyPos, levelInfo);
    }
    /// <summary>
    /// 商店，出口，钥匙至少有一个能到达场外，小怪可以全部被石墙挡住
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="levelInfo"></param>
    private void CheckReachable(MPos pos, ChapterLevelInfo levelInfo)
    {
        // Returns at once if any neighbour is empty or is something other than a wall, shop or
        // exit, because the tile already has an opening. Only a tile ringed entirely by those gets
        // one wall neighbour removed.
        MPos[] poses = pos.Neighbors();
        foreach (var item in poses)
        {
            StoneData data = levelInfo.GetStoneData(item);
            if (data == null || (!data.IsWallStone() && !data.IsShopStone() && !data.IsExitStone()))
                return;
        }

        List<MPos> tmps = new List<MPos>();
        foreach (var item in poses)
        {
            StoneData data = levelInfo.GetStoneData(item);
            //剔除商店，出口
            if (data == null || (!data.IsWallStone() && !data.IsShopStone() && !data.IsExitStone()))
                continue;
            if (data.IsWallStone())
                tmps.Add(item);
        }
        // A tile ringed only by shop and exit tiles has no wall to remove, and this throws.
        if (tmps.Count == 0)
            throw new Exception("None wall to destoried.");
        MPos randPos = tmps[levelInfo.Rand.Next(tmps.Count)];
        levelInfo.Datas[randPos.x, randPos.y] = null;
    }

    /// <summary>
    /// The pool holds every still-empty interior tile plus opened stones flagged in Attribs. Each
    /// pool tile rolls a bonus up to three times, accepting a roll when its limit is -1 or its
    /// count is still below the limit. If all three rolls are rejected the tile stays an empty
    /// stone. For example, with a COIN limit of 2 and two coins placed, a third COIN roll is
    /// rejected and rolled again.
    /// </summary>
    private void GenerateCommonStones(Player player, ChapterLevelInfo levelInfo)
    {
        List<MPos> tmpsPos = new List<MPos>();
        for (int j = 1; j < levelInfo.Width - 1; j++)
        {
            for (int k = 1; k < levelInfo.Height - 1; k++)
            {
                MPos pos = MPos.B(j, k);
                StoneData data = levelInfo.GetStoneData(pos);
                if (data == null)
                    tmpsPos.Add(pos);
                else if (data.IsCommonStone() && levelInfo.Attribs[pos.x, pos.y] == 1)
                    tmpsPos.Add(pos);
            }
        }
        int index = -1;
        // A non-monster egg other than "10028" takes one random pool slot; index stays -1 when
        // there is no such egg.
        if (levelInfo.IsDropEgg && (!levelInfo.HasMonsterEgg) && (!levelInfo.EggKey.Equals("10028")))
        {
            index = levelInfo.Rand.Next(tmpsPos.Count);
        }
        int[] states = new int[ScriptMgr.stoneWeights.Length];
        int poolIndex = 0;
        foreach (MPos pos in tmpsPos)
        {
            ScriptMgr.TileStates state = ScriptMgr.TileStates.INVALID;
            // Compares before incrementing, so the first tile is slot 0, and an index of -1 never
            // matches.
            if (poolIndex++ == index)
            {
                state = ScriptMgr.TileStates.EGG;
            }
            else
            {
                for (int o = 0; o < 3; o++)
                {
                    ScriptMgr.TileStates tileStates = ScriptMgr.RandomStoneBonus(levelInfo.Rand);
                    int stateIndex = (int)tileStates;
                    int count = states[stateIndex];
                    int limit = ScriptMgr.stoneLimits[stateIndex];
                    if (limit == -1 || count < limit)
                    {
                        state = tileStates;
                        break;
                    }
                }
                if (state == ScriptMgr.TileStates.INVALID)
                    state = ScriptMgr.TileStates.EMPTY;
            }
            StoneData result = null;
            switch (state)
            {
                case ScriptMgr.TileStates.EGG:
                    result = ItemData.Build(pos, ItemType.EGG, StoneState.UNCOVER, levelInfo.EggKey);
                    break;
                case ScriptMgr.TileStates.EXP:
                    result = ItemData.Build(pos, ItemType.EXP, StoneState.UNCOVER, string.Empty);
                    break;
                case ScriptMgr.TileStates.COIN:
                    result = ItemData.Build(pos, ItemType.COIN, StoneState.UNCOVER, string.Empty);
                    break;
                case ScriptMgr.TileStates.LIFE:
                    result = ItemData.Build(pos, ItemType.LIFE, StoneState.UNCOVER, string.Empty);
                    break;
                case ScriptMgr.TileStates.MANA:
                    result = ItemData.Build(pos, ItemType.MANA, StoneState.UNCOVER, string.Empty);
                    break;
                case ScriptMgr.TileStates.BOMB:
                    result = ItemData.Build(pos, ItemType.BOMB, StoneState.UNCOVER, string.Empty);
                    break;
                case ScriptMgr.TileStates.TREASURE:
                    result = ItemData.Build(pos, ItemType.TREASURE, StoneState.UNCOVER, string.Empty);
                    break;
                case ScriptMgr.TileStates.MAGNIFIER:
                    result = ItemData.Build(pos, ItemType.MAGNIFIER, StoneState.UNCOVER, string.Empty);
                    break;
                case ScriptMgr.TileStates.EMPTY:
                default:
                    result = CommonData.Build(pos, StoneState.UNCOVER);
                    break;
            }
            // The egg is not counted, so it never uses up a bonus limit.
            if (state != ScriptMgr.TileStates.EGG)
            {
                ++states[(int)state];
            }
            levelInfo.Datas[pos.x, pos.y] = result;
        }
    }

    /// <summary>
    /// Walks EggsDict and skips eggs whose key is already in the player's egg collection. For each
    /// egg whose level list contains this level, it rolls against the egg's rate, and the first
    /// success in dictionary order wins. Grade is set only for monster-carried drops, and stays MAX
    /// otherwise, which GenerateFunctionStone reads as an egg lying on a tile. If this level
    /// appears twice in one egg's list, that egg gets two rolls.
    /// </summary>
    private string IsGenerateEggsell(int level, Mars.Core.RandomEx random, out Grade grade)
    {
        grade = Grade.MAX;
        foreach (var item in ItemsMgr.Instance.EggsDict)
        {
            object dbo;
            Dbase value = item.Value;
            if (Player.Curr.Profile.Eggs.TryGetValue(item.Key, out dbo)) continue;
            int[] arr = value.QueryArray<int>("level");
            int rate = value.QueryInt("rate");
            DropType type = (DropType)value.QueryInt("type");
            foreach (int l in arr)
            {
                if (l == level)
                {
                    int randValue = random.Next(100);
                    // Next(100) gives 0..99, so a rate of 0 never hits and a rate of 100 always
                    // hits.
                    if (rate > randValue)
                    {
                        if (type == DropType.MONSTER)
                            grade = (Grade)value.QueryInt("grade");
                        return item.Key;
                    }
                }
            }
        }
        return null;
    }
}

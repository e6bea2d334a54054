/*
 * Runs one grid level through an eagerly created singleton. StartLevel builds the level info,
 * containers, map, player and shop stock, and EndLevel tears them down and then either saves
 * chapter data or returns to the main dialog. Click handlers (Process*) first stop any current
 * walk. They then act at once on an adjacent target, or compute an A* path over
 * MapBehaviour.FindPathScores and start an auto-walk with the target remembered in
 * WaitToCoverStone. StopAutoWalk resolves that target by covering a stone, starting a fight,
 * opening the shop or winning at the exit. Each successful cover can cascade through
 * GetEmptyStone, reveal isolated hidden monsters and trigger the all-covered coin bonus.
 */
using UnityEngine;
using System.Collections.Generic;
using Mars.Core;
using AStar.Algorithms;
using System;

public class SweeperMgr
{
    /// <summary>
    /// Created when the class is first touched. The private constructor reads
    /// GameRoot.Instance.SceneCamera, so GameRoot and its scene camera must exist before any code
    /// uses SweeperMgr.
    /// </summary>
    public static SweeperMgr Instance = new SweeperMgr();


    /// <summary>
    /// Set by StartLevel and cleared to null by EndLevel. Between levels it is null, and
    /// StopAutoWalk checks for that before touching the map.
    /// </summary>
    public MapBehaviour MapBehaviour;
    public int Level;
    public int ChapterID;
    public bool isSave;
    public string ChapterName;
    public string ChapterBoss;
    public MPos ExitPos;//出口坐标
    public MPos ShopPos;//商店坐标
    public MPos BirthPos;//出生坐标
    /// <summary>
    /// Holds the stone a running auto-walk should act on when it stops; (-1,-1) means none. The
    /// ProcessClick* and FindPathToMonster handlers set it just before StartAutoWalk, and
    /// StopAutoWalk handles it and then resets both coordinates.
    /// </summary>
    public MPos WaitToCoverStone = new MPos(-1, -1);
    public List<Dbase> SellItems;
    public List<Dbase[]> ChapterBonus;
    /// <summary>
    /// GenerateChapterBonus resets this to -1 for each new level, so -1 means no bonus has been
    /// picked yet.
    /// </summary>
    public int SelectedIndex;//当前选择的章节奖励索引

    /// <summary>
    /// ShowItemRange and CanUseItem branch on index 0 and index 2 of this list. Any other class id,
    /// including index 1, gets the default range and usability rules.
    /// </summary>
    public List<string> ItemKeys = new List<string> { Utils.MAP_CLASS_ID, Utils.BOMB_CLASS_ID, Utils.PACKAKE_CLASS_ID};
    public string[] EquipKeys = new string[] {"10004","10005"};

    public PlayerRoot ManBehaviour;
    public MPos ManPosition;
    public bool IsBoss;

    /// <summary>
    /// Set by StartAutoWalk and cleared by StopAutoWalk. StopAutoWalk returns without handling
    /// WaitToCoverStone unless this is true.
    /// </summary>
    public bool IsAutoWalking;//是否正在移动中
    public List<MPos> AutoWalkPaths;
    public bool IsPlaying;

    /// <summary>
    /// Reset to 0 by StartLevel on every level.
    /// </summary>
    public int OpenHide;//免费开隐藏怪的次数

    public GameObject monstersBox;//怪物放置容器
    public GameObject magicsBox;//魔法图层放置容器
    public GameObject itemsBox;//道具放置容器
    public GameObject playerGo;//玩家

    private GameObject itemMenuGo;
    /// <summary>
    /// Written by CreateMenu when a range menu is built. OnItemPointerClick reads it to consume and
    /// invoke the item, then sets it back to null.
    /// </summary>
    private string classId;//玩家主动选择或者主动触发的道具

    private CameraControllerBehaviour cameraController;

    /// <summary>
    /// Reset to 0 per level and incremented once for each stone that CoverStone actually changes.
    /// </summary>
    public int CountCover;

    private SweeperMgr()
    {
        // The camera controller is cached once here and reused by every level for bounds,
        // following and reset.
        cameraController = GameRoot.Instance.SceneCamera.GetComponent<CameraControllerBehaviour>();
        SellItems = new List<Dbase>();
        // Channels are created once for the singleton's lifetime, not per level.
        InitEventChannel();
    }

    public void StartLevel(int chapter, int level, int seed = 0)
    {
        // The returned level info carries the seed actually used. Storing it in the profile and
        // saving straight away records which chapter, level and seed are being played.
        ChapterLevelInfo levelInfo = ChapterMgr.Instance.BuildLevelInfo(chapter, level, seed);
        Player.Curr.Profile.PlayingChapter = chapter;
        Player.Curr.Profile.PlayingChapterLevel = level;
        Player.Curr.Profile.PlayingChapterRand = levelInfo.RandSeed;
        DataSaveMgr.Instance.SavaChapterData();

        Level = level;
        ChapterID = chapter;
        ChapterName = levelInfo.Chapter.Name;
        ChapterBoss = levelInfo.Chapter.BossId;
        MapInfoMgr.Instance.GenerateMapInfo(Player.Curr, levelInfo);
        isSave = levelInfo.HasFileSave;
        ExitPos = levelInfo.exitPos;
        ShopPos = levelInfo.shopPos;
        BirthPos = levelInfo.birthPos;
        IsBoss = levelInfo.IsBoss;
        // The scrollable height grows by 0.9222222 per row above 13. For example, Height 13 gives
        // 14.2222222 and Height 15 gives 14.2222222 + 2 * 0.9222222 = 16.0666666.
        cameraController.SetMovableArea(0f, 0f, 8f, 14.2222222f + (levelInfo.Height - 13) * 0.9222222f);
        // ManPosition must be set before ShowMan, which places the player and camera at it.
        ManPosition = levelInfo.birthPos;
        CountCover = 0;
        // The three containers are created before MapBehaviour.Create, and EndLevel destroys them
        // along with their children.
        GenerateMonsterBox();
        GenerateMagicBox();
        GenerateItemsBox();
        GenerateChapterBonus(levelInfo.RandSeed);
        MapBehaviour = MapBehaviour.Create(levelInfo);
        IsPlaying = true;
        ShowMan(levelInfo);
        DlgMgr.Instance.OpenDlg("MenuDlg");
        // Shop stock is generated only on levels that have a shop. Otherwise SellItems keeps
        // whatever it held, and EndLevel empties it at the end of each level.
        if (levelInfo.HasShop)
        {
            GenerateShopSell(levelInfo.Rand);
        }
        OpenHide = 0;

    }

    private void GenerateMonsterBox()
    {
        monstersBox = new GameObject("Monsters");
        monstersBox.transform.position = Vector3.zero;
    }

    private void GenerateMagicBox()
    {
        magicsBox = new GameObject("Magics");
        magicsBox.transform.position = Vector3.zero;
    }

    private void GenerateItemsBox()
    {
        itemsBox = new GameObject("Items");
        itemsBox.transform.position = Vector3.zero;
    }

    /// <summary>
    /// Builds the shop stock size from an absolute level index across chapters.
    /// </summary>
    private void GenerateShopSell(RandomEx rand)
    {
        // The absolute index counts the levels of earlier chapters plus the current level, for
        // example (2 - 1) * BOSSCHAPTERLEVEL + 3.
        int level = (ChapterID - 1) * Utils.BOSSCHAPTERLEVEL + Level;
        // Integer division gives 0 for absolute levels 1 to 5, 1 for 6 to 15, 2 for 16 to 25, and
        // so on. A 0 becomes 1 item, and any other value is multiplied by 5. For example, level 3
        // gives 1 item, level 6 gives 5 and level 16 gives 10.
        int length = (level + 4) / 10;
        length = length == 0 ? 1 : length * 5;
        SellItems = ItemsMgr.Instance.GenerateShopSell(rand, length);
    }

    /// <summary>
    /// Builds the three level-end choices from the level seed: two attribute bonuses, then one item
    /// bonus. The choices therefore repeat for the same seed.
    /// </summary>
    private void GenerateChapterBonus(int seed)
    {
        SelectedIndex = -1;
        ChapterBonus = new List<Dbase[]>();
        Dbase[] attribute1 = ChapterBonusMgr.Instance.GenerateAttributeBonus(seed);
        Dbase[] attribute2 = ChapterBonusMgr.Instance.GenerateAttributeBonus(seed+1);
        Dbase[] item = ChapterBonusMgr.Instance.GenerateItemBonus(seed);

        // Regenerates the second attribute bonus while CheckRepeat reports it as a repeat of the
        // first. Each retry passes the current seed value and then increments it.
        while (ChapterBonusMgr.CheckRepeat(attribute1, attribute2) )
        {
            attribute2 = ChapterBonusMgr.Instance.GenerateAttributeBonus(seed++);
        }

        ChapterBonus.Add(attribute1);
        ChapterBonus.Add(attribute2);
        ChapterBonus.Add(item);
    }
    #region 事件通道
    private void InitEventChannel()
    {
        EventSystem.Instance.CreateEventChannel("RefreshExp", false);
        EventSystem.Instance.CreateEventChannel("RefreshItem", false);
        EventSystem.Instance.CreateEventChannel("RefreshMoney", false);
        EventSystem.Instance.CreateEventChannel("RefreshAttrbite", false);
        EventSystem.Instance.CreateEventChannel("RefreshChapterLevel", false);
        EventSystem.Instance.CreateEventChannel("RefreshMonsterAmount", false);
    }

    private void DisposeEventChannel()
    {
        EventSystem.Instance.DestroyEventChannel("RefreshExp");
        EventSystem.Instance.DestroyEventChannel("RefreshLife");
        EventSystem.Instance.DestroyEventChannel("RefreshItem");
        EventSystem.Instance.DestroyEventChannel("RefreshMana");
        EventSystem.Instance.DestroyEventChannel("RefreshMoney");
        EventSystem.Instance.DestroyEventChannel("RefreshChapterLevel");
        EventSystem.Instance.DestroyEventChannel("RefreshMonsterAmount");
    }
    #endregion
    #region 结束游戏
    /// <summary>
    /// With exit true, it goes back to the main dialog and resets shop and fight info. Otherwise it
    /// saves chapter data so the level sequence can continue. Callers that still need the board
    /// must read it before calling this, because MapBehaviour is nulled here.
    /// </summary>
    public void EndLevel(bool exit = false)
    {
        if (SellItems.Count > 0 )
        {
            SellItems.Clear();
        }
        // Per-level skill tracking is replaced with fresh dictionaries and cooldowns are cleared,
        // so nothing carries into the next level.
        SkillTriggerMgr.Instance.CountKill = new Dictionary<int, int>();
        SkillTriggerMgr.Instance.previous = new Dictionary<int, MPos>();
        SkillRealeseCtrl.CoolingSkill.Clear();
        DlgMgr.Instance.CloseDlg("MenuDlg");
        GameObject.Destroy(playerGo);
        GameObject.Destroy(monstersBox);
        GameObject.Destroy(magicsBox);
        GameObject.Destroy(itemsBox);
        // Cleanup runs before the map object is destroyed. The field is nulled so StopAutoWalk and
        // other guards see that no level is loaded.
        if (MapBehaviour != null)
        {
            MapBehaviour.Cleanup();
            GameObject.Destroy(MapBehaviour.gameObject);
            MapBehaviour = null;
        }
        if (ManBehaviour != null)
        {
            GameObject.Destroy(ManBehaviour.gameObject);
            ManBehaviour = null;
        }
        cameraController.ResetPosition();
        // IsPlaying goes false before the branch below, so StopAutoWalk stops early if this ran
        // during target handling.
        IsPlaying = false;
        if (exit )
        {
            ItemsMgr.Instance.RefreshShopSell();
            PlayerMgr.Instance.ResetFightInfo();
            DlgMgr.Instance.OpenDlg("MainDlg");
        }
        else
        {
            DataSaveMgr.Instance.SavaChapterData();
        }
    }
    #endregion
    /// <summary>
    /// Adds this level's results to Player.Curr.ChapterData in one pass over every stone. It counts
    /// stones not in the UNCOVER state, kills by grade and a perfect level.
    /// </summary>
    public void CalculateChapterData()
    {
        bool cover = true;
        bool prefect = true;
        StoneBehaviour stone;
        StoneBehaviour[,] temp = MapBehaviour.Stones;
        int mapWidth = temp.GetLength(0);
        int mapHeight = temp.GetLength(1);
        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                stone = temp[i, j];
                // Every stone that has left the UNCOVER state counts toward CoverStoneAmount. A
                // stone still in UNCOVER is ignored unless it is an item or monster, which clears
                // cover and still goes through the monster check below.
                if (stone.State != StoneState.UNCOVER)
                {
                    Player.Curr.ChapterData.CoverStoneAmount++;
                }
                else
                {
                    if (!stone.IsItemStone() && !stone.IsMonsterStone())
                    {
                        continue;
                    }
                    cover = false;
                }
                // A monster in DESTORY state is counted as a kill of its grade. A monster in any
                // other state means the level was not perfect.
                if (stone is MonsterBehaviour)
                {
                    MonsterBehaviour monster = (MonsterBehaviour)stone;
                    if (monster.State == StoneState.DESTORY)
                    {
                        if (monster.Grade == Grade.BOSS )
                        {
                            Player.Curr.ChapterData.KillBoss++;
                        }else if (monster.Grade == Grade.ELITE)
                        {
                            Player.Curr.ChapterData.KillElite++;
                        }else if (monster.Grade == Grade.RARE)
                        {
                            Player.Curr.ChapterData.KillRare++;
                        }
                        else
                        {
                            Player.Curr.ChapterData.KillCommon++;
                        }
                    }
                    else
                    {
                        prefect = false;
                    }
                }
            }
        }

        // PrefectLevel is counted only when no item or monster stone was left in UNCOVER state and
        // every monster was destroyed.
        if (cover && prefect)
        {
            Player.Curr.ChapterData.PrefectLevel++;
        }
    }
    /// <summary>
    /// 通关Level
    /// </summary>
    private void ProcessLevelWin()
    {
        // The finished level is recorded before any dialog opens.
        Player.Curr.Profile.SetChapterFinishLevel(ChapterID, Level);

        // A boss level ends in the liquidation dialog. Other levels show the bonus choice dialog,
        // which receives the action that runs the transition.
        if (Instance.IsBoss)
        {
            DlgMgr.Instance.OpenDlg("LiquidationDlg", true);
        }
        else
        {
            // Order matters here. CalculateChapterData reads MapBehaviour.Stones, which EndLevel
            // destroys and nulls, and StartLevel then builds the next level in the same chapter.
            Action ac = () =>
            {
                CalculateChapterData();
                Player.Curr.ChapterData.SetFightData();
                EndLevel();
                StartLevel(ChapterID, Level + 1);
            };
            DlgMgr.Instance.OpenDlg("ChapterBonusDlg", ac);
        }
    }

    /// <summary>
    /// 通关boss失败
    /// </summary>
    public void ProcessLose()
    {
        DlgMgr.Instance.OpenDlg("LiquidationDlg", false);
    }

    private void DoEndLevelBonus()
    {
        // The experience amount is wrapped in a Dbase with type "exp" and the count under "num",
        // then granted to the current player through BonusMgr.
        int exps = ChapterMgr.Instance.GetLevelExps();
        Dbase dbase = new Dbase("type", "exp", "num", exps);
        LogMgr.Instance.Debug("通关！获得 {0} 经验", exps);
        BonusMgr.Instance.DoBonus(Player.Curr, dbase);
    }

    /// <summary>
    /// Saves only the categories listed in ChapterMgr.SaveType, then clears the chapter's temporary
    /// save data.
    /// </summary>
    public void SaveBonusData()
    {
        string[] saveAttrs = ChapterMgr.SaveType;
        foreach (string key in saveAttrs)
        {
            DoSaveData(key);
        }
        DataSaveMgr.Instance.ClearChapterTempDate();
    }

    private void DoSaveData(string key)
    {
        // Keys other than item, equip, exp and coin are ignored.
        switch (key)
        {
            case "item":
                DataSaveMgr.Instance.SaveAllItem();
                break;
            case "equip":
                DataSaveMgr.Instance.SaveEquip();
                break;
            case "exp":
                DataSaveMgr.Instance.SaveExp();
                break;
            case "coin":
                DataSaveMgr.Instance.SaveCoin();
                break;
            default:
                break;
        }
    }
    #region 角色相关
    private void ShowMan(ChapterLevelInfo levelInfo)
    {
        // The player is instantiated from the Chars/Me resource and kept in playerGo so EndLevel
        // can destroy it.
        GameObject go = (GameObject)Resources.Load("Chars/Me");
        GameObject man = GameObject.Instantiate(go);
        man.name = "Man";
        playerGo = man;

        ManBehaviour = man.GetComponent<PlayerRoot>();
        ManBehaviour.ChangePlayerPosition(ManPosition,GDirection.UP,false);
        cameraController.SetPosition(PosUtils.GetManPos(ManPosition));
        // Extra attributes are recomputed and buffs cleared, so each level's player starts without
        // buffs left from the last one.
        PlayerMgr.Instance.fightData.RefreshAllExtreAttr(false);
        PlayerMgr.Instance.fightData.buffs.Clear();
    }
    #endregion
    #region 道具相关
    /// <summary>
    /// 显示道具的使用范围
    /// </summary>
    /// <param name="classId"></param>
    public void ShowItemRange(string classId)
    {
        // The "useitem" busy state stays set until OnItemPointerClick clears it.
        BusyMgr.Instance.SetBusyState("useitem");
        MPos manPos = ManPosition;
        List<MPos> posList = new List<MPos>(GetCurNeighours());
        // Any existing range menu is destroyed first, so only one menu exists at a time.
        if (itemMenuGo != null )
        {
            RemoveItemRange();
        }
        if (classId == ItemKeys[0])
        {
            // The bound i is captured before the loop, so only the original neighbours are
            // expanded. Positions added here are not expanded again, which keeps the range at two
            // steps. Duplicates and the man's own cell are skipped.
            for (int i = posList.Count, index = 0; index < i; index++)
            {
                List<MPos> neighours = new List<MPos>(posList[index].Neighbors());
                foreach (MPos item in neighours)
                {
                    if (!posList.Contains(item) && !item.Equals(manPos))
                    {
                        posList.Add(item);
                    }
                }
            }
        }
        CreateMenu(classId, posList);
    }

    /// <summary>
    /// Compares coordinates field by field and returns true at the first match, or false for an
    /// empty list.
    /// </summary>
    private bool CheckPosInList(List<MPos> neighours , MPos pos)
    {
        foreach (MPos mpos in neighours)
        {
            if (mpos.x == pos.x && mpos.y == pos.y)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every in-map position gets a background tile. Only positions that pass CanUseItem also get a
    /// clickable icon, so unusable cells show without a click target.
    /// </summary>
    private void CreateMenu(string classId,List<MPos> posList)
    {
        this.classId = classId;
        itemMenuGo = new GameObject();
        itemMenuGo.name = "ItemsMenu";
        foreach (var item in posList)
        {
            if (!CheckPositionInMap(item))
            {
                continue;
            }
            GameObject go = new GameObject();
            
            go.name = "道具";
            SpriteRenderer render = go.AddComponent<SpriteRenderer>();
            Sprite bgSprite = SpriteAtlasMgr.Instance.GetSprite("userbg");
            render.sprite = bgSprite;

            if (CanUseItem(classId,item))
            {
                CreateMenuItem(go,classId);
            }

            go.transform.position = PosUtils.GetTopPos(item);
            go.SetParent(itemMenuGo);
        }
    }

    /// <summary>
    /// Excludes the outer ring of the map. For Width 8, only x from 1 to 6 is accepted, and the
    /// same rule applies to y with Height.
    /// </summary>
    private bool CheckPositionInMap(MPos pos)
    {
        bool insideX = pos.x >= 1 && pos.x <= MapBehaviour.Width - 2;
        bool insideY = pos.y >= 1 && pos.y <= MapBehaviour.Height - 2;
        return insideX && insideY;
    }

    /// <summary>
    /// The icon sprite is looked up by the item class id. A 1x1 BoxCollider2D gives the pointer
    /// something to hit, and the click is routed to OnItemPointerClick.
    /// </summary>
    private void CreateMenuItem(GameObject go, string classId)
    {
        GameObject goMag = new GameObject();
        Sprite bgSprite = SpriteAtlasMgr.Instance.GetSprite(classId);
        SpriteRenderer render = goMag.AddComponent<SpriteRenderer>();
        render.sprite = bgSprite;

        BoxCollider2D collider = goMag.AddComponent<BoxCollider2D>();
        collider.size = Vector2.one;
        
        goMag.AddComponent<EventTriggerListener>().onPointerClick.AddListener(OnItemPointerClick);
        goMag.SetParent(go);
    }

    private void OnItemPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // The busy state is cleared before any check, so it is released even when the click does
        // nothing. The menu stays open if the player has none of the item.
        BusyMgr.Instance.ClearBusyState("useitem");
        if (classId == null)
        {
            return;
        }
        int itemConut = PlayerMgr.Instance.GetItemCount(classId);
        if (itemConut > 0)
        {
            PlayerMgr.Instance.UseItemByClassId(classId, 1);
        }
        else
        {
            return;
        }
        
        // The menu is removed before the item script runs. classId is cleared afterwards, so a
        // later click does nothing until a new menu is built.
        RemoveItemRange();
        ScriptMgr.Invoke(classId);
        classId = null;
    }

    /// <summary>
    /// 获取当前位置的四个方位坐标
    /// </summary>
    /// <returns></returns>
    public MPos[] GetCurNeighours()
    {
        return ManPosition.Neighbors();
    }

    /// <summary>
    /// Same two-step expansion as in ShowItemRange. Only the first ring is expanded, duplicates and
    /// the man's cell are skipped, and the result is not limited to the map.
    /// </summary>
    public List<MPos> GetDoubleNeighours()
    {
        MPos manPos = ManPosition;
        List<MPos> posList = new List<MPos>(manPos.Neighbors());
        for (int i = posList.Count, index = 0; index < i; index++)
        {
            MPos[] temp = new MPos(posList[index].x, posList[index].y).Neighbors();
            foreach (MPos item in temp)
            {
                if (!posList.Contains(item) && !item.Equals(manPos))
                {
                    posList.Add(item);
                }
            }
        }
        return posList;
    }

    /// <summary>
    /// 返回A范围内的MPos列表
    /// </summary>
    /// <param name="range"></param>
    /// <returns></returns>
    public List<MPos> GetRangeMpos(int range)
    {
        // Walks a (2 * range + 1) square centred on the man and skips only the centre. For range
        // 1, start is the man minus (1,1), i and j run 0 to 2, and (1,1) is skipped, which leaves
        // 8 positions. Positions are not checked against the map bounds.
        MPos start = ManPosition - new MPos(range, range);
        List<MPos> posList = new List<MPos>();
        int total = range * 2;
        for (int i = 0; i <= total; i++)
        {
            for (int j = 0; j <= total; j++)
            {
                if (i == j && i == range)
                {
                    continue;
                }
                posList.Add(start + new MPos(i, j));
            }
        }
        return posList;
    }

    /// <summary>
    /// A missing or destroyed stone is never usable. ItemKeys[0] defers to the stone's
    /// IsUseMagnifier, and ItemKeys[2] accepts only stone-type stones still in UNCOVER state. Every
    /// other item accepts anything that is not a frame.
    /// </summary>
    private bool CanUseItem(string classId,MPos pos)
    {
        StoneBehaviour stone = MapBehaviour.GetStone(pos);
        if (stone == null || stone.State == StoneState.DESTORY)
        {
            return false;
        }
        if (classId == ItemKeys[0])
        {
            return stone.IsUseMagnifier();
        }
        else if (classId == ItemKeys[2])
        {
            //视野范围的小偷不能偷窃隐身怪
            if(stone.IsStoneStone())
            {
                return stone.State == StoneState.UNCOVER;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return !stone.IsFrame();
        }
    }

    public void RemoveItemRange()
    {
        if (itemMenuGo == null)
        {
            return;
        }
        GameObject.Destroy(itemMenuGo);
        itemMenuGo = null;
    }

    /// <summary>
    /// Resolves the remembered target only when the man ended next to it. Otherwise nothing
    /// happens.
    /// </summary>
    private void ProcessWaitToCoverStone()
    {
        if (ManPosition.IsNeighbor(WaitToCoverStone))
        {
            StoneBehaviour stone = MapBehaviour.GetStone(WaitToCoverStone);
            if (stone == null)
            {
                return;
            }
            if (stone.IsExitStone())
            {
                switch (stone.State)
                {
                    // At a destroyed exit, the level is won only when the man stands on the cell
                    // directly below it, the same cell ProcessClickExit walks to.
                    case StoneState.DESTORY:
                        if (ExitPos == WaitToCoverStone)
                        {
                            if (ManPosition != ExitPos.Neighbor(GDirection.DOWN))
                            {
                                return;
                            }
                            ProcessLevelWin();
                        }
                        break;
                    case StoneState.UNCOVER:
                        RequestCoverStone(MapBehaviour.GetStone(WaitToCoverStone));
                        break;
                    default:
                        break;
                }
            }
            else if (stone.IsShopStone())
            {
                switch (stone.State)
                {
                    case StoneState.UNCOVER:
                        RequestCoverStone(MapBehaviour.GetStone(WaitToCoverStone));
                        break;
                    // At a shop already out of UNCOVER state, the shop dialog opens. A shop still
                    // in UNCOVER state is covered first instead.
                    case StoneState.COVERED:
                        if (ShopPos == WaitToCoverStone)
                        {
                            if (!ManPosition.IsNeighbor(ShopPos))
                            {
                                return;
                            }
                            DlgMgr.Instance.OpenDlg("ShopDlg");
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (stone is MonsterBehaviour )
            {
                // A marked monster (isSign) does not start a fight. RequestCoverStone is still
                // called, and CoverStone also refuses marked stones.
                if (!stone.isSign)
                {
                    StartFightWithMonster((MonsterBehaviour)stone);
                }
                
                RequestCoverStone(MapBehaviour.GetStone(WaitToCoverStone));
            }
            else
            {
                RequestCoverStone(MapBehaviour.GetStone(WaitToCoverStone));
            }
        }
    }
    #endregion
    #region 自动寻路相关
    /// <summary>
    /// Each click handler calls this first, so an ongoing walk is cut short and its pending target
    /// is still resolved if the man is already adjacent.
    /// </summary>
    public void StopAutoWalk()
    {
        if (MapBehaviour == null)
        {
            return;
        }
        if (!IsAutoWalking)
        {
            return;
        }
        // The flag is cleared before the target is handled, so any StopAutoWalk call made during
        // handling returns at once.
        IsAutoWalking = false;

        if (WaitToCoverStone.x != -1 && WaitToCoverStone.y != -1)
        {
            ProcessWaitToCoverStone();
            // The target is reset right after handling, so it is processed once.
            WaitToCoverStone.x = -1;
            WaitToCoverStone.y = -1;
            // If handling ended the level (EndLevel clears IsPlaying), the map and player may be
            // gone, so nothing else is touched.
            if (!IsPlaying)
            {
                return;
            }
            AutoOpenHideMonster();
        }
        ManBehaviour.StopAutoWalk();
    }

    /// <summary>
    /// An empty cell is always allowed. Otherwise the cell's path score decides: the unreached
    /// score and anything at or above UNCOVER_FIND_PATH_SCORE are refused.
    /// </summary>
    public bool CheckPositionToMoveTo(MPos pos)
    {
        StoneBehaviour stone = MapBehaviour.GetStone(pos);
        if (stone == null)
        {
            return true;
        }
        else
        {
            int score = MapBehaviour.FindPathScores[pos.x, pos.y];
            if (score == Utils.UNREACHED_FIND_PATH_SCORE || score >= Utils.UNCOVER_FIND_PATH_SCORE)
            {
                return false;
            }
            return true;
        }
    }

    public void MagicStone(MPos pos)
    {
        StoneBehaviour stone = MapBehaviour.GetStone(pos);
        // Each buff entry on the stone is run as a script with the stone's position.
        foreach (string item in stone.StoneBuff)
        {
            ScriptMgr.Invoke(item ,pos);
        }
    }

    /// <summary>
    /// Moves the man's logical position and camera, lets nearby stones cover automatically and
    /// checks hidden monsters. It then collects an item stone that is not destroyed, or asks a
    /// monster stone for its equipment drop.
    /// </summary>
    public void DoManMoveTo(MPos pos)
    {
        ManPosition = pos;
        cameraController.FollowMan(PosUtils.GetManPos(ManPosition));
        AutoCoverEmptyStone(pos);
        AutoOpenHideMonster();
        StoneBehaviour unsafeStone = MapBehaviour.GetStone(pos);
        if (unsafeStone == null)
        {
            return;
        }
        if (unsafeStone.IsItemStone() && unsafeStone.State != StoneState.DESTORY)
        {
            DoBonusItem((ItemBehaviour)unsafeStone);
            return;
        }else if (unsafeStone.IsMonsterStone())
        {
            ((MonsterBehaviour)unsafeStone).GenerateBoxEquipBonus();
            return;
        }
    }

    /// <summary>
    /// 开始自动移动
    /// </summary>
    private void StartAutoWalk()
    {
        IsAutoWalking = true;
        ManBehaviour.StartAutoWalk(AutoWalkPaths);
    }

    /// <summary>
    /// The walk goes to the cell directly below the exit, not onto the exit itself. Standing there
    /// already wins the level at once.
    /// </summary>
    public void ProcessClickExit()
    {
        StopAutoWalk();
        MPos toPos = ExitPos.Neighbor(GDirection.DOWN);
        if (!MapBehaviour.IsValidPosition(toPos) || !MapBehaviour.IsBlockReachable(toPos))
        {
            return;
        }
        if (toPos == ManPosition)
        {
            ProcessLevelWin();
            return;
        }
        AutoWalkPaths = CalcAutoWalkPaths(ManPosition, toPos);
        if (AutoWalkPaths == null || AutoWalkPaths.Count == 0)
        {
            return;
        }
        // The target is remembered so that, when the walk stops, ProcessWaitToCoverStone checks
        // the exit's state and the man's cell again.
        WaitToCoverStone = ExitPos;
        StartAutoWalk();
    }

    public void ProcessClickShop()
    {
        StopAutoWalk();
        // Adjacency is measured before the checks, and the shop dialog opens without walking when
        // the man is already beside a valid, reachable shop.
        bool isNeighbor = ShopPos.IsNeighbor(ManPosition);
        if (!MapBehaviour.IsValidPosition(ShopPos) || !MapBehaviour.IsBlockReachable(ShopPos))
        {
            return;
        }
        
        if (isNeighbor)
        {
            DlgMgr.Instance.OpenDlg("ShopDlg");
            return;
        }
        AutoWalkPaths = CalcAutoWalkPaths(ManPosition, ShopPos);
        if (AutoWalkPaths == null || AutoWalkPaths.Count == 0)
        {
            return;
        }
        WaitToCoverStone = ShopPos;
        StartAutoWalk();
    }

    /// <summary>
    /// Walks to a plain position without setting a target, so nothing is resolved when the walk
    /// stops.
    /// </summary>
    public void ProcessClickEvent(MPos pos)
    {
        StopAutoWalk();
        AutoWalkPaths = CalcAutoWalkPaths(ManPosition, pos);
        if (AutoWalkPaths == null || AutoWalkPaths.Count == 0)
        {
            return;
        }
        StartAutoWalk();
    }

    /// <summary>
    /// 处理点击场上石头事件
    /// </summary>
    /// <param name="stone"></param>
    public void ProcessClickStone(StoneBehaviour stone)
    {
        StopAutoWalk();
        // A stone within DistanceEx 2 is covered directly and hidden monsters are rechecked
        // without walking.
        if (stone.Pos.DistanceEx(ManPosition) < 2)
        {
            RequestCoverStone(stone);
            AutoOpenHideMonster();
            return;
        }
        AutoWalkPaths = CalcAutoWalkPaths(ManPosition, stone.Pos);
        if (AutoWalkPaths == null || AutoWalkPaths.Count == 0)
        {
            return;
        }
        // The path's last step is the stone itself. Dropping it makes the man stop beside the
        // stone, and the stone is handled through WaitToCoverStone.
        AutoWalkPaths.RemoveAt(AutoWalkPaths.Count - 1);
        WaitToCoverStone = stone.Pos;
        StartAutoWalk();
    }
    #endregion
    #region 主角与怪物战斗相关逻辑
    /// <summary>
    /// 退出自动寻路，并开始战斗
    /// </summary>
    /// <param name="monster"></param>
    private void StartFightWithMonster(MonsterBehaviour monster)
    {
        // No fight starts while the "move" busy state is set or while the monster plays its
        // isolate animation.
        if (BusyMgr.Instance.CheckBusyState("move"))
        {
            return;
        }
        if (monster.isPlayIsolateAnimation)
        {
            return;
        }
        if (PlayerMgr.Instance.fightData.life > 0 )
        {
            // A monster still in UNCOVER state is treated as hidden. It is covered first, and the
            // combat is told it was hidden.
            bool isHide = monster.State == StoneState.UNCOVER ? true : false;
            monster.isHide = isHide;
            if (isHide)
            {
                CoverStone(monster,false);
            }
            FightMgr.Instance.StartCombat(monster, isHide);
        }
        else
        {
            // With no life left, the player only gets a floating text above the character and no
            // combat starts.
            DropLifeBehaviour.Create("死亡",Instance.playerGo.transform.position,2f,DropTextType.COMMON,true,false);
        }
        
    }

    public void ProcessFightMonster(MonsterBehaviour monster)
    {
        StopAutoWalk();
        // A monster within DistanceEx 2 is fought immediately. Otherwise the man walks next to it
        // first.
        if (monster.Pos.DistanceEx(ManPosition) < 2)
        {
            StartFightWithMonster(monster);
            return;
        }
        FindPathToMonster(monster);
    }
    /// <summary>
    /// 走到怪物附近且怪物当前状态可以进行战斗
    /// </summary>
    /// <param name="monster"></param>
    public void FindPathToMonster(MonsterBehaviour monster)
    {
        AutoWalkPaths = CalcAutoWalkPaths(ManPosition, monster.Pos);
        if (AutoWalkPaths == null || AutoWalkPaths.Count == 0)
        {
            return;
        }
        // As with stones, the final step onto the monster is removed, and the fight starts from
        // WaitToCoverStone when the walk stops.
        AutoWalkPaths.RemoveAt(AutoWalkPaths.Count - 1);
        WaitToCoverStone = monster.Pos;
        StartAutoWalk();
    }

    public bool StoneInReachableArea(MPos pos)
    {

        // Only orthogonal neighbours count. (1,0) and (0,1) give true, while (1,1) and the man's
        // own cell give false.
        int deltaX = Math.Abs(ManPosition.x - pos.x);
        int deltaY = Math.Abs(ManPosition.y - pos.y);
        if ((deltaX == 1 && deltaY == 0) || 
            (deltaX == 0 && deltaY == 1) )
        {
            return true;
        }
        return false;
    }

    public MonsterBehaviour GetMonsterBehaviour(MPos pos)
    {
        // Returns null for an empty cell or any stone that is not a MonsterBehaviour.
        StoneBehaviour stone = Instance.MapBehaviour.GetStone(pos);
        if ((stone is MonsterBehaviour))
        {
            return (MonsterBehaviour)stone;
        }
        else
        {
            return null;
        }
    }
    #endregion

    #region 掉落
    /// <summary>
    /// 处理掉落的道具
    /// </summary>
    /// <param name="item"></param>
    private void DoBonusItem(ItemBehaviour item)
    {
        // An egg is recorded in the profile and shown in its own dialog. It skips all other bonus
        // handling.
        if (item.SubType == ItemType.EGG)
        {
            string classId = item.ItemData.ClassId;
            Player.Curr.Profile.Eggs.Add(classId,true);
            DlgMgr.Instance.OpenDlg("EggshellDlg", classId);
            item.ChangeState(false, false, false);
            return;
        }

        string bonusType = Utils.GetItemClassID(item.SubType);
        MenuDlg menu = (MenuDlg)DlgMgr.Instance.GetDialog("MenuDlg");
        // Item types listed in Utils.DIRECTUSE go straight to the menu's direct bonus handling,
        // without the drop animation used below.
        foreach (string key in Utils.DIRECTUSE)
        {
            if (key.Equals(bonusType))
            {
                menu.DoDirectBonus(bonusType);
                item.ChangeState(false, false, false);
                return;
            }
        }

        int quality = Utils.COMMONQUALITY;

        if (bonusType.Equals(Utils.COIN_CLASS_ID))
        {
            // The coin gain scales with level and chapter. For example, a roll of 5 on level 3 of
            // chapter 2 gives 5 * 3 * 2 = 30 coins.
            int roll = RandomEx.Instance.Next(Utils.COVERSTONECOIN[0],Utils.COVERSTONECOIN[1]);
            int coins = roll * Instance.Level * Instance.ChapterID;
            Dbase dbase = Utils.GetBonusCoin(coins);
            BonusMgr.Instance.DoBonus(Player.Curr, dbase);
            string value = Utils.FormateNumber(dbase.QueryInt("num"));
            DropLifeBehaviour.Create(string.Format("+{0}", value), MenuDlg.Instance.CoinText.transform.position, 2f, DropTextType.MONEY, true, false);
            item.ChangeState(false, false, false);
            return;
        }
        else if (bonusType.Equals(Utils.TREASURE_CLASS_ID))
        {
            // A treasure becomes a random white-quality equipment. Its quality and class id
            // replace the defaults, so the animation shows the equipment rather than the treasure.
            Dbase dbase = Utils.GetRandomEquip(EquipQuality.WHITE);
            quality = dbase.QueryDbase("extre").QueryInt("quality");
            BonusMgr.Instance.DoBonus(Player.Curr, dbase);
            bonusType = dbase.QueryString("classId");
        }
        else
        {
            PlayerMgr.Instance.DoBonus(bonusType, 1);
        }
        Vector3 pos = MapBehaviour.GetStone(item.Pos).transform.position;
        menu.DoBonus(bonusType,pos,quality);
        // Every branch finishes by changing the item stone's state, so the same item is not
        // collected again.
        item.ChangeState(false, false, false);

    }

    /// <summary>
    /// 处理掉落动画
    /// </summary>
    /// <param name="stone"></param>
    /// <param name="classId"></param>
    /// <param name="quality"></param>
    public void DoBonusPropAnimation(StoneBehaviour stone, string classId,int quality = Utils.COMMONQUALITY)
    {
        // The stone is looked up again on the map by its position, and the drop animation starts
        // from that map stone's world position.
        Vector3 pos = MapBehaviour .GetStone(stone.Pos).transform.position;
        MenuDlg.Instance.DoBonus(classId, pos,quality);
    }

    #endregion

    public void ProcessClickItems(ItemBehaviour stoneData)
    {
        StopAutoWalk();
        // The path is kept whole, so the walk ends on the item's own cell, and no WaitToCoverStone
        // target is set.
        AutoWalkPaths = CalcAutoWalkPaths(ManPosition, stoneData.Pos);
        if (AutoWalkPaths == null || AutoWalkPaths.Count == 0)
        {
            return;
        }
        StartAutoWalk();
    }

    /// <summary>
    /// 可翻开的石头
    /// </summary>
    /// <param name="stone"></param>
    private void RequestCoverStone(StoneBehaviour stone)
    {
        if (stone == null)
        {
            return;
        }
        // The surrounding cascade runs only when the stone was actually covered.
        bool isSuccess = CoverStone(stone);
        if (isSuccess)
        {
            AutoCoverEmptyStone(stone.Pos);
        }
    }

    /// <summary>
    /// 翻一块石头
    /// </summary>
    /// <param name="stone"></param>
    public bool CoverStone(StoneBehaviour stone,bool isAuto = false)
    {
        // Only unmarked stones still in UNCOVER state change. Anything else returns false without
        // counting or raising bonuses.
        if (stone.State == StoneState.UNCOVER && !stone.isSign)
        {
            // The skill trigger handlers are attached before ChangeState is called, and monsters
            // also get the appearance handler.
            stone.OnCoverEvent += SkillTriggerMgr.Instance.OnCoverEvent;
            if (stone is MonsterBehaviour)
            {
                MonsterBehaviour monster = (MonsterBehaviour)stone;
                monster.OnApperaEvent += SkillTriggerMgr.Instance.OnApperaEvent;
            }
            CountCover++;
            stone.ChangeState(false,false,false);
            // Walls, shops and exits count as covered but do not start the all-covered check.
            if (stone is WallBehaviour || stone is ShopBehaviour || stone is ExitBehaviour)
            {
                return true;
            }
            DoMapStoneAllCoverBonus();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Pays a coin bonus when a full scan finds no hidden monster and no stone still in UNCOVER
    /// state. Walls, shops and exits are ignored.
    /// </summary>
    private void DoMapStoneAllCoverBonus()
    {
        bool bonus = true;
        StoneBehaviour stone;
        StoneBehaviour[,] temp = MapBehaviour.Stones;
        int mapWidth = temp.GetLength(0);
        int mapHeight = temp.GetLength(1);
        // The inner break ends the row, and the bonus flag in the outer condition ends the whole
        // scan at the first failure.
        for (int i = 0; i < mapWidth && bonus; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                stone = temp[i, j];
                if (stone is WallBehaviour || stone is ShopBehaviour || stone is ExitBehaviour)
                {
                    continue;
                }
                if (stone is MonsterBehaviour )
                {
                    MonsterBehaviour monster = (MonsterBehaviour)stone;
                    if (monster.isHide)
                    {
                        bonus = false;
                        break;
                    }
                }

                if (stone.State == StoneState.UNCOVER)
                {
                    bonus = false;
                    break;
                }
                
            }
        }

        if (bonus)
        {
            // The payout is PREFECTCOVERCOINBASE times a running level index with 20 levels per
            // chapter. For example, chapter 2 level 3 gives base * 23.
            int coins = (Utils.PREFECTCOVERCOINBASE * ((Instance.ChapterID - 1)*20 + Instance.Level));
            Dbase dbase = Utils.GetBonusCoin(coins);
            BonusMgr.Instance.DoBonus(Player.Curr, dbase);
            DropLifeBehaviour.Create(coins.ToString(), MenuDlg.Instance.CoinText.transform.position, 2f, DropTextType.MONEY, true, false);
        }
    }

    /// <summary>
    /// 计算自动寻路的路径
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <returns></returns>
    public List<MPos> CalcAutoWalkPaths(MPos from, MPos to)
    {
        List<MPos> posList = new List<MPos>();
        int[,] scoreMap = MapBehaviour.FindPathScores;
        // The search runs over the map's path scores with diagonal moves and heavy diagonals
        // enabled, and a heuristic estimate of 0.
        PathFinder pf = new PathFinder(scoreMap);
        pf.HeavyDiagonals = true;
        pf.Diagonals = true;
        pf.HeuristicEstimate = 0;
        pf.Formula = HeuristicFormula.DiagonalShortCut;
        AStarPoint start = new AStarPoint(from.x, from.y);
        AStarPoint end = new AStarPoint(to.x, to.y);
        List<PathFinderNode> finderPath;
        // The search always goes from the point that comes first in X-then-Y order. For example,
        // from (2,5) to (2,3) it searches from (2,3) and reverses the result, so the list still
        // runs from `from` to `to`.
        if (LookForStartPoint(start, end))
        {
            finderPath = pf.FindPath(start, end);
        }
        else
        {
            finderPath = pf.FindPath(end, start);
            if (finderPath != null)
            {
                finderPath.Reverse();
            }
        }
        
        if (finderPath == null)
        {
            return null;
        }
        // The first node is the starting cell and is removed. The returned list holds only the
        // steps to take, ending at `to`.
        finderPath.RemoveAt(0);
        foreach (PathFinderNode node in finderPath)
        {
            posList.Add(new MPos(node.X, node.Y));
        }
        return posList;
    }

    /// <summary>
    /// 是否由start点开始找路径
    /// 以start作为起点不然会崩溃
    /// </summary>
    /// <param name="starPoint"></param>
    /// <param name="endPoint"></param>
    /// <returns></returns>
    private bool LookForStartPoint(AStarPoint starPoint, AStarPoint endPoint)
    {
        // Returns true when start is at or before end in X-then-Y order, including when both
        // points are equal.
        if (starPoint.X < endPoint.X)
        {
            return true;
        }else if (starPoint.X == endPoint.X)
        {
            if (starPoint.Y <= endPoint.Y)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 寻找即将能自动覆盖的石头
    /// </summary>
    /// <param name="center"></param>
    /// <param name="willBeCover"></param>
    /// <param name="distance"></param>
    public void GetEmptyStone(MPos center , List<MPos> willBeCover, int distance)
    {
        /** 
         * 找范围内符合条件的石头列表
         * 必须是以下类型的石头才能进行后续处理：
         * 石头  空石头  道具 出口 商店
         */
        List<MPos> visitablePos = new List<MPos>();
        // Candidates are collected from center.Neighbors(step) for each step from 0 up to
        // distance. Only common, item, exit and shop stones at valid positions are kept.
        for (int step = 0; step <= distance; step++)
        {
            foreach (MPos item in center.Neighbors(step))
            {
                if (!MapBehaviour.IsValidPosition(item))
                {
                    continue;
                }
                StoneBehaviour temp = MapBehaviour.GetStone(item);
                if (temp.IsCommon() || temp.IsItemStone() || temp.IsExitStone()|| temp.IsShopStone())
                {
                    visitablePos.Add(item);
                }
            }
        }

        int beforeCover;
        //将自动翻转的石头筛选出来
        //不是石头、空石头、道具、出口要满足以下条件
        //1、石头被踩到
        //2、空石头、出口、商店已经被翻开
        //3、墙被铲除
        //如果不是石头不是空石头、出口、道具则跳过
        //判断方式，判断该石头的临接石头 若不是以上类型的石头则直接翻开
        do
        {
            beforeCover = willBeCover.Count;
            foreach(MPos item in visitablePos)
            {
                bool isCoverWall = false;
                foreach (MPos nei in item.Neighbors())
                {
                    if (!MapBehaviour.IsValidPosition(nei))
                    {
                        continue;
                    }
                    StoneBehaviour stoneData = MapBehaviour.GetStone(nei);
                    //石头类型可翻开
                    //受其他石头翻开时翻开
                    if (MapBehaviour.GetAroundTip(nei) != 0 )
                    {
                        continue;
                    }

                    if (stoneData.IsCommon() || stoneData.IsItemStone() || stoneData.IsExitStone() || stoneData.IsShopStone())
                    {
                        // A passable-type neighbour qualifies the candidate once it has left
                        // UNCOVER state or is already queued in willBeCover.
                        if (stoneData.State != StoneState.UNCOVER || willBeCover.Contains(nei))
                        {
                            isCoverWall = true;
                            break;
                        }
                    }
                    if(stoneData.IsFrame()|| stoneData.IsWallStone() || stoneData.IsStoneStone() || stoneData.IsDoorStone())
                    {
                        // A frame, wall, stone or door neighbour qualifies the candidate only once
                        // it is destroyed.
                        if (stoneData.State == StoneState.DESTORY)
                        {
                            isCoverWall = true;
                            break;
                        }
                    }
                }
                // willBeCover belongs to the caller and is only appended to. The Contains check
                // keeps it free of duplicates across passes.
                if (isCoverWall && !willBeCover.Contains(item))
                {
                    willBeCover.Add(item);
                }
            }
        } while (beforeCover != willBeCover.Count);
    }

    /// <summary>
    /// 自动翻转周围符合条件的石头
    /// </summary>
    /// <param name="pos"></param>
    private void AutoCoverEmptyStone(MPos pos)
    {
        List<MPos> emptyPos = new List<MPos>();
        // The cascade looks two steps out from the given position. Only queued stones still in
        // UNCOVER state are covered, so already covered ones are skipped.
        GetEmptyStone(pos, emptyPos, 2);

        if (emptyPos.Count == 0)
        {
            return;
        }

        
        foreach (MPos item in emptyPos)
        {
            StoneBehaviour stoneData = MapBehaviour.GetStone(item);
            if (stoneData != null && stoneData.State == StoneState.UNCOVER)
            {
                CoverStone(stoneData,true);
            }
        }
    }

    /// <summary>
    /// Depth-first check of whether a monster has nothing it can be fought from. hasProcessed is
    /// shared across the recursion and filled before neighbours are visited, so adjacent monsters
    /// cannot recurse into each other forever.
    /// </summary>
    private bool IsMonsterIsolated(MonsterBehaviour monster,List<MonsterBehaviour> hasProcessed)
    {
        hasProcessed.Add(monster);
        foreach (MPos item in monster.Pos.Neighbors())
        {
            if (!MapBehaviour.IsValidPosition(item))
            {
                continue;
            }
            StoneBehaviour neiStone = MapBehaviour.GetStone(item);
            // A live, unvisited neighbour monster that is itself not isolated makes this monster
            // reachable. Visited or destroyed monsters are skipped.
            if (neiStone.IsMonsterStone())
            {
                //如果已经处理过了则跳过
                if (hasProcessed .Contains((MonsterBehaviour)neiStone))
                {
                    continue;
                }
                //如果没有生命的跳过
                if (neiStone.State == StoneState.DESTORY)
                {
                    continue;
                }
                //如果是隔离的也跳过
                if (IsMonsterIsolated((MonsterBehaviour)neiStone, hasProcessed))
                {
                    continue;
                }
                //如果有进行战斗的条件则返回false
                return false;
            }
            else if (neiStone.IsCommon() ||
                neiStone.IsItemStone() ||
                    neiStone.IsShopStone() ||
                    neiStone.IsExitStone())
            {
                // A common, item, shop or exit neighbour still in UNCOVER state makes the monster
                // reachable. Once it has left that state it no longer counts, and other stone
                // types are ignored.
                if (neiStone.State != StoneState.UNCOVER)
                {
                    continue;
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Scans every cell for monsters still in UNCOVER state. Each check starts with a fresh visited
    /// list, and isolated monsters have their state changed through ChangeState(false, false,
    /// true).
    /// </summary>
    public void AutoOpenHideMonster()
    {
        int[,] checkPoss = new int[MapBehaviour.Width,MapBehaviour.Height];
        for (int i = 0; i < MapBehaviour.Width; i++)
        {
            for (int j = 0; j < MapBehaviour.Height; j++)
            {
                StoneBehaviour temp = MapBehaviour.Stones[i, j];
                if (temp.State != StoneState.UNCOVER)
                {
                    continue;
                }
                if (temp.IsMonsterStone())
                {
                    List<MonsterBehaviour> hasProcessed = new List<MonsterBehaviour>();
                    if (IsMonsterIsolated((MonsterBehaviour)temp, hasProcessed))
                    {
                        temp.ChangeState(false, false ,true);
                    }
                    // The all-covered bonus check runs after each such monster, whether or not
                    // that monster was opened.
                    DoMapStoneAllCoverBonus();
                }
            }
        }
    }
}

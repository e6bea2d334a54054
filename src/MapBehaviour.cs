/*
 * Builds and holds one level's grid. Create instantiates the CombatMap prefab, and Init copies
 * size, level and random source from a ChapterLevelInfo, allocates the Stones, FindPathScores and
 * AroundTips arrays (each Width by Height, indexed [x, y]), creates the stones, computes the
 * monster tips and counts monsters. Stones are placed through RegisterStone and read through
 * GetStone, which returns null outside the grid. A click on the map becomes a grid cell for
 * SweeperMgr, unless an item, skill or fight busy state takes the click first.
 */
using Mars.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

//1.根据不同的关卡信息，生成关卡地图
//2.保存地图中的关卡信息（石块，地块，怪物，装备，道具）
[RequireComponent(typeof(EventTriggerListener))]
[RequireComponent(typeof(BoxCollider2D))]
public class MapBehaviour : MonoBehaviour
{
    public int Level; //关卡地图记录关卡索引
    public string Name; //关卡地图记录关卡名字

    public int Width; //地图宽度
    public int Height; //地图高度

    /// <summary>
    /// Null means an empty cell; RegisterStone fills cells and UnregisterStone clears them.
    /// </summary>
    public StoneBehaviour[,] Stones; //地图中的石块

    [SerializeField]
    private SpriteRenderer Background; //地图背景图

    //====AroundTips=====
    //[true:数字，false-箭头]
    //
    //记录每一个石块的箭头或数字
    //AroundTips[x, y] = -1     表示箭头
    //AroundTips[x, y] =  0     表示显示数字0  ....
    //AroundTips[x, y] =  1     表示显示数字1
    //AroundTips[x, y] =  2     表示显示数字2
    //AroundTips[x, y] =  3     表示显示数字3
    //AroundTips[x, y] =  4     表示显示数字4
    private int[,] AroundTips; //地图中的石块数字箭头信息

    public int TotalBlock { get { return Width * Height; } }
    //====FindPathScores=====
    public int[,] FindPathScores { get; private set; }

    /// <summary>
    /// Rebuilt from scratch by RefreshMonsteAmount, holding only COMMON, RARE and ELITE counts.
    /// </summary>
    public Dictionary<Grade, int> MonsterAmount;

    /// <summary>
    /// Taken from the level info, so this map uses the same random sequence as the level data.
    /// </summary>
    public RandomEx Rand;

    public void Init(ChapterLevelInfo levelInfo)
    {
        //初始化地图
        InitMapFromLevelInfo(levelInfo);
    }

    /// <summary>
    /// Counts every stone whose state is anything other than UNCOVER.
    /// </summary>
    public int CoverStoneCount()
    {
        int coveredCnt = 0;
        foreach (var stone in Stones)
        {
            if (stone.State != StoneState.UNCOVER)
                coveredCnt++;
        }
        return coveredCnt;
    }

    //清理地图
    public void Cleanup()
    {
        // Cells that are empty are skipped; each stone gets its own Cleanup call.
        for (int x = 0; x < Width; ++x)
        {
            for (int y = 0; y < Height; ++y)
            {
                StoneBehaviour stone = Stones[x, y];
                if (stone != null)
                {
                    stone.Cleanup();
                }
            }
        }
    }

    //判断位置是否有效
    public bool IsValidPosition(MPos pos)
    {
        // Bounds are inclusive: valid x runs from 0 to Width-1 and valid y from 0 to Height-1.
        return pos.x >= 0 && pos.x <= Width - 1 && pos.y >= 0 && pos.y <= Height - 1;
    }

    //找到指定的朝向上的石块
    public StoneBehaviour NeighborStone(MPos pos, GDirection dir)
    {
        //1.找到pos 在戈方向上的邻居的位置
        MPos neighbor = pos.Neighbor(dir);

        //2.根据邻居对应的位置返回石块
        return GetStone(neighbor);
    }

    //为石块在地图中注册
    public void RegisterStone(StoneBehaviour stone, MPos pos)
    {
        //1.获取注册位置的石块, 如果为空进行赋值
        StoneBehaviour old = GetStone(pos);
        // An occupied cell keeps its current stone, so replacing one needs UnregisterStone first.
        if (old == null)
        {
            Stones[pos.x, pos.y] = stone;
        }
    }

    public StoneBehaviour GetStone(MPos pos)
    {
        // Positions outside the grid give null instead of an index error, so neighbour lookups at
        // edges are safe to make.
        if (pos.x < 0 || pos.x >= Width || pos.y < 0 || pos.y >= Height)
        {
            return null;
        }
        return Stones[pos.x, pos.y];
    }

    public void UnregisterStone(MPos pos)
    {
        StoneBehaviour old = GetStone(pos);
        // Clears only an occupied cell inside the grid; other calls change nothing.
        if (old != null)
        {
            Stones[pos.x, pos.y] = null;
        }
    }

    //设置寻路分数
    public void SetFindPathScore(MPos pos, int score)
    {
        // Scores outside the grid are dropped silently.
        if (pos.x < 0 || pos.x >= Width || pos.y < 0 || pos.y >= Height)
        {
            return;
        }
        //1.只有在字数不一致的情况下才更新
        if (FindPathScores[pos.x, pos.y] != score)
        {
            FindPathScores[pos.x, pos.y] = score;

            //格子分数(假如只有分数变化才更新) 自动寻路靠什么(数值)
        }
    }

    //当前块是否可染色
    public bool IsBlockReachable(MPos pos)
    {
        if (pos.x < 0 || pos.x >= Width || pos.y < 0 || pos.y >= Height)
        {
            return false;
        }
        // A score of zero means unreachable; every cell starts at zero after InitMapFromLevelInfo.
        return FindPathScores[pos.x, pos.y] != 0;
    }
    //移动人
    //遍历5个箭头或者数字，进行距离计算
    //如果是石块，就不能移动

    //点击空白区域  会在屏幕输入系统中记录一个点击位置
    //屏幕坐标
    //点击空白区域移动人的实现
    private void OnClickMap(PointerEventData data)
    {
        // Busy states are checked in order. A pending item use or skill selection is cancelled by
        // the click and nothing moves; during a fight the click is ignored.
        if (BusyMgr.Instance.CheckBusyState("useitem"))
        {
            SweeperMgr.Instance.RemoveItemRange();

            BusyMgr.Instance.ClearBusyState("useitem");

            return;
        }

        if (BusyMgr.Instance.CheckBusyState("useskill"))
        {
            SkillRealeseCtrl.DestroySeletes();
            BusyMgr.Instance.ClearBusyState("useskill");
            return;
        }

        if (BusyMgr.Instance.CheckBusyState("fight"))
        {
            return;
        }

        //1.将屏幕坐标转换为世界坐标
        Vector2 screenPos = data.position;
        // Uses the scene camera; the z part is dropped by the Vector2 conversion.
        Vector2 worldPos = GameRoot.Instance.SceneCamera.ScreenToWorldPoint(screenPos);

        //2.将世界坐标装换为localPos
        Vector2 localPos = transform.InverseTransformPoint(worldPos);

        //3.判断是否越界,约定空白区域可以点击

        if (localPos.x < 0 || localPos.y < 1.8111111f)
        {
            // Clicks left of the map or below the 1.8111111 band are ignored.
            return;
        }

        //范围4.8地图上的点击
        localPos -= new Vector2(0, 1.8111111f);

        //5.localPos->双数组下标
        localPos.x /= 1.0f; //每个石块的宽度是1
        // Cells are 1 wide and 0.9222222 high.
        localPos.y /= 0.9222222f; //每个石块的高度是 0.9222222f

        //6.向下取整  alt + shift + 向右
        int x = (int)localPos.x + 1;
        // Example: local (2.5, 3.0) becomes y = (3.0 − 1.8111111)/0.9222222 ≈ 1.29, giving cell
        // (3, 2). Both values are non-negative, so the int cast acts as floor, and the +1 shifts
        // past column and row 0.
        int y = (int)localPos.y + 1;

        //出界异常错误是代码质量不好导致的,严重的会程序员终止
        //1- 撸代码的时候(开发组)
        //2.如果已经上线,(TopIDE就容易让客户端奔溃)

        //7.进一步判断位置是否有效
        if (x < 0 || x >= Width || y < 0 || y >= Height)
        {
            // Also drops clicks past the top or right edge, which the band check above does not
            // catch.
            return;
        }

        // Only valid grid cells reach SweeperMgr.
        SweeperMgr.Instance.ProcessClickEvent(MPos.B(x, y));
    }

    public int GetAroundTip(MPos pos)
    {
        if (!IsValidPosition(pos))
        {
            // Positions outside the grid read as 0, the same as a cell with no monsters around it.
            return 0;
        }

        return AroundTips[pos.x, pos.y];
    }

    public void GenerateAroundTips(bool notify = true)
    {
        //2.初始化24个邻居石块的位置
        for (int x = 1; x < Width - 1; ++x)
        {
            // Only inner cells are visited, so every neighbour lookup stays inside the grid and
            // returns a stone.
            for (int y = 1; y < Height - 1; ++y)
            {
                MPos pos = MPos.B(x, y); //当前位置

                int total = 0;
                StoneBehaviour stone = GetStone(pos);

                foreach (var dir in Utils.AllDirection)
                {
                    StoneBehaviour tmpStone = NeighborStone(stone.Pos, dir);

                    //3.判断邻居石块是不是怪物石块且为monsterbehaviour,并且没有boss
                    if (tmpStone.IsMonsterStone() && (tmpStone as MonsterBehaviour).Grade != Grade.BOSS)
                    {
                        // Bosses are left out of the count. Example: two neighbouring common
                        // monsters plus a monster on the cell itself give a total of 3.
                        total++;
                    }
                }

                //4添加当前石块可能是怪物，或者boss情况
                if (stone.IsMonsterStone() && (stone as MonsterBehaviour).Grade != Grade.BOSS)
                {
                    total++;
                }

                if (AroundTips[x, y] != total)
                {
                    // Only changed values are stored, and only those are pushed to the stone
                    // through RefreshTips; Init passes notify false.
                    AroundTips[x, y] = total;
                    if (notify)
                    {
                        //5.设置当前石块箭头显示的状态
                        StoneBehaviour targetStone = GetStone(pos);
                        targetStone.RefreshTips(total);
                    }
                }
            }
        }
    }

    public static MapBehaviour Create(ChapterLevelInfo levelInfo)
    {
        GameObject prefab = Resources.Load<GameObject>("prefabs/CombatMap");
        GameObject go = Object.Instantiate(prefab);
        // The object name shows the chapter name and level number.
        go.name = string.Format("章节({0}/{1})", levelInfo.Chapter.Name, levelInfo.Level);
        MapBehaviour behaviour = go.GetComponent<MapBehaviour>();
        behaviour.Init(levelInfo);
        return behaviour;
    }

    private void InitMapFromLevelInfo(ChapterLevelInfo levelInfo)
    {
        //添加点击事件
        EventTriggerListener eListener = GetComponent<EventTriggerListener>();
        // OnClickMap is attached here, so clicks work only after Init.
        eListener.onPointerClick.AddListener(OnClickMap);

        //随机数对象
        Rand = levelInfo.Rand;

        //初始化关卡基本信息
        Width = levelInfo.Width;
        Height = levelInfo.Height;
        Level = levelInfo.Level;

        //初始化关卡中所有的石块
        Stones = new StoneBehaviour[Width, Height];

        //初始化uiText的坐标
        FindPathScores = new int[Width, Height];
        for (int x = 0; x < Width; ++x)
        {
            for (int y = 0; y < Height; ++y)
            {
                FindPathScores[x, y] = 0;
            }
        }

        //初始化AroundTips
        AroundTips = new int[Width, Height];
        //1.根据章节关卡设置资源 ， 设置背景图片
        GenerateBackground(levelInfo);

        //2.根据章节关卡生成石块
        //石块中随机生成石块类的boss
        GenerateStones(levelInfo);

        //3.初始化箭头数组(monsterbehaviour) 
        GenerateAroundTips(false);

        // Runs last because it reads the stones created above.
        RefreshMonsteAmount();
    }

    private void GenerateBackground(ChapterLevelInfo levelInfo)
    {
        if (Background != null)
        {
            // The same sprite name is used for every level, and a missing renderer is skipped.
            Background.sprite = SpriteAtlasMgr.Instance.GetSprite("背景");
        }
    }

    private void GenerateStones(ChapterLevelInfo levelInfo)
    {
        for (int x = 0; x < levelInfo.Width; ++x)
        {
            for (int y = 0; y < levelInfo.Height; ++y)
            {
                var data = levelInfo.GetStoneData(MPos.B(x, y));
                // Creates a stone for every cell, borders included, from the level's stone data.
                StoneBehaviour.Create(data, this);
            }
        }
    }

    //通过地图上的石块计数怪物信息
    public void RefreshMonsteAmount()
    {
        // A fresh dictionary is built each call, so counts never carry over from an earlier state.
        MonsterAmount = new Dictionary<Grade, int> {
            { Grade.COMMON, 0 },
            { Grade.RARE  , 0 },
            { Grade.ELITE , 0 },
        };
        foreach (var stone in Stones)
        {
            if (stone is MonsterBehaviour)
            {
                //为何强转 stone
                MonsterBehaviour monster = (MonsterBehaviour)stone;
                // Only living monsters that are not bosses are counted, under their own grade.
                if (monster.FightData.life > 0 && monster.Grade != Grade.BOSS)
                {
                    MonsterAmount[monster.Grade]++;
                }
            }
        }
    }
}

/*
 * Drives the player figure on the sweeper map. It chooses between a sprite Animator and a
 * DragonBones skeleton, turns action and direction requests into the matching animation, and walks
 * the figure cell by cell along a path list. Awake runs Init, which sets the static Instance,
 * picks the animation mode in ActionInit, and resets to standing with no path. Each Update moves
 * the walk forward, holding BusyMgr's "move" flag for one step at a time, and reports each arrival
 * to SweeperMgr, which decides when the walk stops.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using DragonBones;

/// <summary>
/// Values start at 1. They are stored as int in previousAction and sent to the Animator's Action
/// parameter, so reordering the members changes both.
/// </summary>
public enum BoneActionType
{
    Stand = 1,
    Hit,
    Death,
    Move,
    HitA,
    HitB,
    SkillA,
    SkillB,
    SkillC,
    SkillD,
    Roar,
}

public class PlayerRoot : MonoBehaviour
{
    // 动画饿哦预制体
    public Animator animator;
    public Animator armsAnimator;

    public SpriteRenderer spriteRenderer;

    public SpriteRenderer armsSpriteRenderer;

    public GameObject PlayerAnimatorOb;

    public GameObject PlayerBoneAnimaOb;

    /// <summary>
    /// True selects the sprite Animator path. ActionInit clears it when skeleton data is found, and
    /// ChangePlayerAction branches on it.
    /// </summary>
    bool useAnimator = true;

    // 扫雷玩家移动函数
    GDirection previousDir;
    /// <summary>
    /// Starts at 0, which no BoneActionType uses, so the first Animator request always writes the
    /// Action parameter.
    /// </summary>
    int previousAction;

    bool previousFlipX = false;

    // 人物行动相关

    public const float INVALID_MOVE_DISTANCE = 0.1f; // 如果首尾两点距离小于这个值就认为没有必要移动
    /// <summary>
    /// Cells left in the current walk. Null or empty means there is no walk, and TakeNextPos takes
    /// cells from the front.
    /// </summary>
    List<MPos> Paths;
    Vector2 moveStartPos;
    Vector2 moveEndPos;
    Vector2 moveCurPos;
    MPos moveNextPos;
    /// <summary>
    /// Stays true from the moment a step is taken until moveCurPos reaches moveEndPos and the
    /// figure snaps to the target cell.
    /// </summary>
    bool moveIsMoving;

    void Awake()
    {
        Init();
    }

    public void ActionInit()
    {
        // 这里加载人物的预制体
        // 根据选定的宠物(这个物体默认是我们扫雷里面的显示, 后续根据需求进行修改)
        if (PlayerAnimatorOb == null)
        {
            // 这里默认使用第一个
            PlayerAnimatorOb = transform.GetChild(0).gameObject;
        }

        // 根据不同的宠物加载
        string classId = PlayerMgr.Instance.GetPartnerInfo().QueryString("classId");
        classId = "40007";
        var resultData = BonesDataAtlasMgr.Instance.GetBoneData(classId);
        // If skeleton data is found, the Animator object is hidden and every entry is loaded into
        // the DragonBones factory. Otherwise any missing Animator and renderer references are
        // taken from the first child and that child's first child.
        if(resultData != null && resultData.Length > 0)
        {
            // 骨骼动画开始

            useAnimator = false;

            // 初始化动画
            PlayerAnimatorOb.SetActive(false);

            foreach (var item in resultData)
            {
                UnityFactory.factory.LoadData(item, false);
            }
        }
        else
        {
            if (animator == null)
            {
                animator = PlayerAnimatorOb.GetComponent<Animator>();
            }

            if (spriteRenderer == null)
            {
                spriteRenderer = PlayerAnimatorOb.GetComponent<SpriteRenderer>();
            }

            if (armsAnimator == null)
            {
                armsAnimator = PlayerAnimatorOb.transform.GetChild(0).GetComponent<Animator>();
            }

            if (armsSpriteRenderer == null)
            {
                armsSpriteRenderer = PlayerAnimatorOb.transform.GetChild(0).GetComponent<SpriteRenderer>();
            }
        }
    }

    public bool ChangePlayerAction(BoneActionType action, GDirection direction = GDirection.INVALID)
    {
        if (direction == GDirection.INVALID)
        {
            direction = previousDir;
        }

        if (useAnimator)
        {
            ChangeAnimatorAction(action, direction);
        }
        else
        {
            ChangeBoneAction(action, direction);
        }

        return true;
    }

    public BoneActionType GetCurrAction()
    {
        return (BoneActionType)previousAction;
    }

    void PlayAnimation(string actionAnima, bool filpX)
    {
        if (PlayerBoneAnimaOb != null)
        {
            // Each call disposes the previous armature and builds a new one under this transform,
            // so every action or direction change rebuilds the skeleton.
            PlayerBoneAnimaOb.GetComponent<UnityArmatureComponent>().Dispose(true);
        }

        PlayerBoneAnimaOb = new GameObject();
        PlayerBoneAnimaOb.name = "PlayerArmature";
        ItweenUtils.SetParent(PlayerBoneAnimaOb, transform);
        PlayerBoneAnimaOb.transform.localPosition = Vector3.zero;
        UnityArmatureComponent armatureComponent = UnityFactory.factory.BuildArmatureComponent(
            Utils.ARMANAME, "BoneData", string.Empty, string.Empty, PlayerBoneAnimaOb); // 核心

        armatureComponent.armature.flipX = filpX; // 朝向处理

        // DragonBones treats a play count of 0 as endless, so looping animations get 0 and all
        // others play once.
        int isLoop = Utils.IsLoop(actionAnima) ? 0 : 1;

        armatureComponent.animation.Play(actionAnima, isLoop);                   // 播放骨骼动画
    }

    /// <summary>
    ///  骨骼动画处理
    /// </summary>
    /// <param name="direction"></param>
    /// <param name="action"></param>
    void ChangeBoneAction(BoneActionType action, GDirection direction, bool reback = false)
    {
        string actionAnima = null;

        switch (action)
        {
            case BoneActionType.Stand: actionAnima = Utils.STANDBY; break;
            case BoneActionType.Move: actionAnima = Utils.WALK; break;
            case BoneActionType.Hit: actionAnima = Utils.ATTACK; break;
            case BoneActionType.HitA: actionAnima = Utils.ATTACKA; break;
            case BoneActionType.HitB: actionAnima = Utils.ATTACKB; break;
            case BoneActionType.Death: actionAnima = Utils.DEATH; break;
            case BoneActionType.SkillA: actionAnima = Utils.SKILLA; break;
            case BoneActionType.SkillB: actionAnima = Utils.SKILLB; break;
            case BoneActionType.SkillC: actionAnima = Utils.SKILLC; break;
            case BoneActionType.SkillD: actionAnima = Utils.SKILLD; break;
        }

        // Roar has no mapping in the switch above, so previousAction keeps its old value for it.
        if(actionAnima != null)
        {
            previousAction = (int)action;
        }

        SetAnimatio(direction, actionAnima);
    }

    // 动画播放策略
    //  1. 如果当前操作是朝着上面或者朝着下面
    //  1-1 如果是寸草不生, 则判定为朝着下, 使用朝下移动的动画故事(从上往下走)
    //  1-2 如果还有物块, 则判定脸所对方向, 从脸部动画移动
    //  2. 方向为左右
    //  2-1. 方向左, 左右动画不翻转
    //  2-2. 方向右, 左右动画翻转 
    //  3. 方向为斜线
    //  3-1. 数据相反, 这里就不赘述了, 有点像象棋可拆分
    //
    // 向上走, 有路往路走, 没路往下走
    void SetAnimatio(GDirection direction, string animation)
    {
        // 整理播放数据
        bool flipX = false;
        // The requested direction is recorded before it may be replaced below, so later calls that
        // pass INVALID reuse it.
        previousDir = direction;
        if (direction == GDirection.UP || direction == GDirection.DOWN)
        {
            // 1-2
            if (Paths != null && Paths.Count > 0)
            {
                // For vertical moves with a path pending, facing comes from the man's cell toward
                // the path's last cell. If GetDirection reports RIGHTUP for that pair, the
                // skeleton is flipped even though the step itself is vertical.
                direction = Utils.GetDirection(SweeperMgr.Instance.ManPosition, Paths[Paths.Count - 1]);
            }
        }

        flipX = GetAnimationData(direction);

        previousFlipX = flipX;

        PlayAnimation(animation, flipX);
    }

    // 获取动画播放的方向
    bool GetAnimationData(GDirection direction)
    {
        bool flipX = false;
        switch (direction)
        {
            case GDirection.UP:
            case GDirection.DOWN:
                // Straight up or down keeps the last flip, so the figure does not turn sideways on
                // vertical moves. Right-hand directions flip and left-hand ones do not.
                flipX = previousFlipX;
                break;
            case GDirection.LEFTUP:
                break;
            case GDirection.RIGHTUP:
                flipX = true;
                break;
            case GDirection.LEFT:
                break;
            case GDirection.RIGHT:
                flipX = true;
                break;
            case GDirection.LEFTDOWN:
                break;
            case GDirection.RIGHTDOWN:
                flipX = true;
                break;
        }

        return flipX;
    }

    // animetor 处理
    void ChangeAnimatorAction(BoneActionType action, GDirection direction = GDirection.INVALID)
    {
        if (direction == GDirection.INVALID)
        {
            direction = PlayerMgr.Instance.curDir;
        }

        // The Animator knows three facings: 0 for down, 2 for up, and 1 for every sideways or
        // diagonal move. Right-hand moves are mirrored through flipX.
        int nDir = 0;
        bool flipX = false;
        switch (direction)
        {
            case GDirection.DOWN: nDir = 0; break;
            case GDirection.UP: nDir = 2; break;
            case GDirection.RIGHT: flipX = true; nDir = 1; break;
            case GDirection.LEFT: nDir = 1; break;
            case GDirection.LEFTUP: nDir = 1; break;
            case GDirection.RIGHTUP: nDir = 1; flipX = true; break;
            case GDirection.RIGHTDOWN: nDir = 1; flipX = true; break;
            case GDirection.LEFTDOWN: nDir = 1; break;
        }

        if (previousAction != (int)action)
        {
            previousAction = (int)action;
            
            animator.SetInteger("Action", (int)action);
        }

        // The direction parameter and the flip are only written when the direction changes, so
        // repeated calls with the same facing leave the Animator alone.
        if (previousDir != direction)
        {
            animator.SetInteger("GDirection", nDir);

            spriteRenderer.flipX = flipX;
            previousDir = direction;
        }
    }

    void MoveInit()
    {
        ChangePlayerAction(BoneActionType.Stand);
        Paths = null;
    }

    public void StartAutoWalk(List<MPos> paths)
    {
        // The path is copied, so the caller's list stays unchanged while TakeNextPos uses up
        // cells.
        Paths = new List<MPos>(paths);
    }

    public void StopAutoWalk()
    {
        ChangePlayerAction(BoneActionType.Stand);
        Paths = null;
    }

    bool TakeNextPos(ref MPos pos)
    {
        MPos tag;
        // 提取出下一个坐标
        do
        {
            // Cells equal to the man's current position are thrown away, so a path that begins at
            // the man's own cell starts with the first real step.
            if (Paths == null || Paths.Count == 0) return false; //没有下一个稳当
            tag = Paths[0];
            Paths.RemoveAt(0); // 移除
        } while (tag == SweeperMgr.Instance.ManPosition); // 判断是否需要移动位置

        pos = tag; // 赋值

        return true;
    }

    // 初次行动无障碍物时直走
    void UpdateMove()
    {
        // After an arrival the loop goes round again to start the next step in the same frame. It
        // returns once a step is under way, a fight is busy or the path runs out.
        while (true)
        {
            if (BusyMgr.Instance.CheckBusyState("fight")) return;

            if (!moveIsMoving)
            {
                if (Paths == null || Paths.Count == 0) return;
                if (BusyMgr.Instance.CheckBusyState("move")) continue;

                bool haveNextPos = TakeNextPos(ref moveNextPos);
                if (!haveNextPos) return;

                BusyMgr.Instance.SetBusyState("move"); // 设置物体忙碌
                // A blocked cell releases the flag and cancels the walk through SweeperMgr before
                // any movement happens.
                if (!SweeperMgr.Instance.CheckPositionToMoveTo(moveNextPos))
                {
                    BusyMgr.Instance.ClearBusyState("move");
                    SweeperMgr.Instance.StopAutoWalk();
                    return;
                }

                moveIsMoving = true; // 正在移动

                GDirection direction = Utils.GetDirection(SweeperMgr.Instance.ManPosition, moveNextPos);
                if (GetCurrAction() != BoneActionType.Move || direction != previousDir)
                {
                    ChangePlayerAction(BoneActionType.Move, direction);
                }

                moveStartPos = PosUtils.GetManPos(SweeperMgr.Instance.ManPosition);
                moveEndPos = PosUtils.GetManPos(moveNextPos);
                moveCurPos = moveStartPos;
                PlayerMgr.Instance.curDir = direction; // 提前设置朝向
            }

            // Each frame adds the whole step vector times deltaTime and PLAYERMOVESPEED, so a step
            // lasts 1/PLAYERMOVESPEED seconds whatever its length. For example, a speed of 4
            // crosses any step in 0.25 s.
            moveCurPos += (Time.deltaTime * (moveEndPos - moveStartPos) * Utils.PLAYERMOVESPEED);

            // The dot product is negative only while moveCurPos lies strictly between start and
            // end. A zero-length step gives 0 and arrives at once.
            if (Vector2.Dot(moveCurPos - moveStartPos, moveCurPos - moveEndPos) < 0.0f)
            {
                Vector3 oldPos = transform.position;
                Vector3 newPos = new Vector3(moveCurPos.x, moveCurPos.y, oldPos.z);
                transform.position = newPos;
                return;
            }
            else
            {
                BusyMgr.Instance.ClearBusyState("move");
                transform.position = PosUtils.GetManPos(moveNextPos);
                // DoManMoveTo updates SweeperMgr's man position, which TakeNextPos and
                // GetDirection read, so it has to run before the next step is taken.
                SweeperMgr.Instance.DoManMoveTo(moveNextPos);
                moveIsMoving = false;
                // The walk is ended here only when the list has been emptied. A null list is
                // handled by the first check of the loop.
                if (Paths != null && Paths.Count == 0)
                {
                    SweeperMgr.Instance.StopAutoWalk();
                    return;
                }
            }
        }
    }

    public void ChangePlayerPosition(MPos pos, GDirection dir, bool relocated = true)
    {
        // 位置跳转
        transform.position = PosUtils.GetManPos(pos);

        // Jumps without animation. With relocated false, only the figure moves and SweeperMgr
        // keeps its position.
        PlayerMgr.Instance.curDir = dir; // 改变朝向

        if (relocated)
        {
            SweeperMgr.Instance.DoManMoveTo(pos);
        }
    }

    public static PlayerRoot Instance;

    public void Init()
    {
        // Whichever PlayerRoot runs Init last becomes the static Instance.
        Instance = this;

        ActionInit();

        MoveInit();
    }

    // Update is called once per frame
    void Update()
    {
        UpdateMove();
    }

    // --------------------------------------------
    public void Cleanup()
    {
    }
}

/*
 * Runs the exit tile: its path weight, its clicks and its redraw all follow StoneState. An
 * uncovered exit is handled by SweeperMgr like an ordinary tile. A covered exit needs a key item
 * and spends one to move its state on. In any other state a click asks SweeperMgr to process the
 * exit. ChangeState moves the state, updates the path score and redraws, playing a break effect
 * and swapping the sprite.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DragonBones;

/// <summary>
/// 出口方块功能实现
/// </summary>
[DisallowMultipleComponent]
public class ExitBehaviour : StoneBehaviour
{
    public override void SetFindPathScore()
    {
        // Only the uncovered state counts as walkable; covered and destroyed exits are both scored
        // as obstacles.
        if (State == StoneState.UNCOVER)
        {
            Map.SetFindPathScore(Pos, Utils.UNCOVER_FIND_PATH_SCORE);
        }
        else
        {
            Map.SetFindPathScore(Pos, Utils.OBSTACLE_FIND_PATH_SCORE);
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (BusyMgr.Instance.CheckBusyState("fight")) return;

        if (State == StoneState.UNCOVER)
        {
            // 开始进行扫雷行动
            SweeperMgr.Instance.ProcessClickStone(this);
        }
        else if (State == StoneState.COVERED)
        {
            // 扫雷行动策略, 如果是被覆盖, 
            int count = PlayerMgr.Instance.GetItemCount(Utils.KEY_CLASS_ID);
            // Without a key the player sees a two-second floating message, and the click still
            // goes to SweeperMgr as an ordinary tile click.
            if (count <= 0)
            {
                DropLifeBehaviour.Create("需要钥匙才能打开！", transform.position, 2.0f);

                SweeperMgr.Instance.ProcessClickStone(this);
            }
            else
            {
                // 进入这里则说明有钥匙, 则移除钥匙一个消失方块，并翻开出口
                PlayerMgr.Instance.UseItemByClassId(Utils.KEY_CLASS_ID, 1);

                // With both flags false, a COVERED exit becomes DESTORY, the state whose later
                // clicks go to ProcessClickExit.
                ChangeState(false, false, false);
                RefreshStone(false);
            }
        }
        else
        {
            SweeperMgr.Instance.ProcessClickExit();
        }
    }

    // 状态变化
    public override void ChangeState(bool isBoom = false, bool isPick = false, bool isIsolate = false)
    {
        // A boom or a pick can only turn an uncovered exit into COVERED. In every other state it
        // returns before the score update and the redraw.
        if (isBoom || isPick) // 界面覆盖 或 拾取
        {
            if (State != StoneState.UNCOVER) return; // 已经是覆盖状态
            State = StoneState.COVERED;
        }
        else
        {
            // A plain change moves UNCOVER to COVERED and any other state to DESTORY.
            if (State == StoneState.UNCOVER)
                State = StoneState.COVERED;
            else
                State = StoneState.DESTORY;
        }

        SetFindPathScore();
        RefreshStone(isIsolate); // 重绘
    }


    // 重绘岩层外界面
    public override void RefreshStone(bool isIsolate = false)
    {
        // 等等, 这里还有一个动画效果, 在动画效果没有执行完成的期间检测处理
        if (State != StoneState.UNCOVER && !Cover)
        {
            CombatMagic.PlayOnce(Utils.STONEBREAKMAGIC, transform.position, false);
        }

        // 备注, 有个顺序问题, 在揭开界面的期间不可以改变图片
        switch (State)
        {
            case StoneState.UNCOVER:
                SetSpriteImage(InitSpriteResource); break;
            case StoneState.COVERED:
                SetSpriteImage(Utils.ExitResources[1]);
                // Both non-uncovered states take their matching ExitResources sprite and snap the
                // tile to PosUtils.GetStonePos called with 4.
                transform.position = PosUtils.GetStonePos(Pos, 4);
                break;
            case StoneState.DESTORY:
                SetSpriteImage(Utils.ExitResources[0]);
                transform.position = PosUtils.GetStonePos(Pos, 4);
                break;
        }
    }
}

/*
 * A map tile whose clicks and path weight depend on its StoneState. Any state change sends it
 * straight to DESTORY, updates its path-finding score and redraws it through the base class.
 * Clicks are ignored while a fight is busy or once the tile is destroyed, and only an uncovered
 * tile passes the click to SweeperMgr.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
/// <summary>
/// 这里是 瓦罐资料处理， 相当于一个数据的map
/// </summary>
[DisallowMultipleComponent]
public class CommonBehaviour : StoneBehaviour
{
    // 外站数据
    CommonData CommonData
    {
        get { return (CommonData)Data; }
    }

    // 设置扫雷过程中的权重
    public override void SetFindPathScore()
    {
        // DESTORY and COVERED share the covered weight, so a cleared tile costs the path finder
        // the same as a covered one. Any other state leaves the score untouched.
        switch (State)
        {
            case StoneState.DESTORY: Map.SetFindPathScore(Pos, Utils.COVER_FIND_PATH_SCORE); break;
            case StoneState.COVERED: Map.SetFindPathScore(Pos, Utils.COVER_FIND_PATH_SCORE); break;
            case StoneState.UNCOVER: Map.SetFindPathScore(Pos, Utils.UNCOVER_FIND_PATH_SCORE); break;
        }
    }

    public override void ChangeState(bool isBoom = false, bool isPick = false, bool isIsolate = false)
    {
        State = StoneState.DESTORY; // 直接设置
        SetFindPathScore();
        RefreshStone(isIsolate);
    }

    // 重写基类方法
    public override void RefreshStone(bool isIsolate)
    {
        base.RefreshStone(false);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (BusyMgr.Instance.CheckBusyState("fight")) return;

        if (Data == null || Data.State == StoneState.DESTORY)
        {
            return;
        }

        // 没有执行敌人战斗时触发, 造成一次打扫行动
        if (Data.State == StoneState.UNCOVER)
        {
            SweeperMgr.Instance.ProcessClickStone(this);
        }
    }
}

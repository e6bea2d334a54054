/*
 * Runs an item tile, which shows a loaded item model while COVERED and removes it once destroyed.
 * A click on an uncovered tile goes to SweeperMgr as an ordinary tile click, and a click on a
 * covered tile goes to ProcessClickItems. ChangeState steps UNCOVER to COVERED to DESTORY, then
 * updates the path weight and redraws. Cleanup destroys the shown model before the base cleanup
 * runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
/// <summary>
/// 这里是 道具类型
/// </summary>
[DisallowMultipleComponent]
public class ItemBehaviour : StoneBehaviour
{
    /// <summary>
    /// Holds the instantiated item model. While it is non-null, RefreshStone skips loading, so a
    /// tile never spawns a second copy.
    /// </summary>
    GameObject showItem;

    // 外站数据
    public ItemData ItemData
    {
        get { return (ItemData)Data; }
    }

    public ItemType SubType
    {
        get { return ItemData.SubType; }
    }

    public override void Cleanup()
    {
        // 清除道具
        if (showItem != null)
        {
            GameObject.Destroy(showItem);
            showItem = null;
        }

        base.Cleanup();
    }

    public override void SetFindPathScore()
    {
        switch (State)
        {
            case StoneState.DESTORY:
                Map.SetFindPathScore(Pos, Utils.COVER_FIND_PATH_SCORE); break;
            case StoneState.COVERED:
                {
                    // Covered life and mana items get a fixed path weight of 15 instead of the
                    // covered weight used for every other item type.
                    if (SubType == ItemType.LIFE || SubType == ItemType.MANA)
                    {
                        Map.SetFindPathScore(Pos, 15);
                        break;
                    }
                    else
                    {
                        Map.SetFindPathScore(Pos, Utils.COVER_FIND_PATH_SCORE);
                        break;
                    }
                }
            case StoneState.UNCOVER:
                Map.SetFindPathScore(Pos, Utils.UNCOVER_FIND_PATH_SCORE); break;
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (BusyMgr.Instance.CheckBusyState("fight")) return;

        if (Data == null || Data.State == StoneState.DESTORY)
        {
            return;
        }

        // 没有执行敌人战斗时触发, 造成一次打扫行动
        // 具体表现为, 没有揭开状态
        if (Data.State == StoneState.UNCOVER)
        {
            SweeperMgr.Instance.ProcessClickStone(this);
            return;
        }

        SweeperMgr.Instance.ProcessClickItems(this);
    }

    public override void ChangeState(bool isBoom = false, bool isPick = false, bool isIsolate = false)
    {
        if (isBoom || isPick) // 界面覆盖 或 拾取
        {
            // A boom or a pick only affects an uncovered tile; in any other state it returns
            // before the score update and the redraw.
            if (State != StoneState.UNCOVER) return; // 已经是覆盖状态
            State = StoneState.COVERED;
        }
        else if (State == StoneState.UNCOVER)
            State = StoneState.COVERED;
        else if (State == StoneState.COVERED)
            State = StoneState.DESTORY;
        else
        {
            // A DESTORY tile has no next state, so the call changes nothing.
            return;
        } 

        SetFindPathScore();
        RefreshStone(isIsolate);
    }

    // 重绘岩层外界面
    public override void RefreshStone(bool isIsolate)
    {
        // The base redraw always runs with isolation off, whatever flag the caller passed.
        base.RefreshStone(false);

        // 下面显示物品挂载点
        if (ItemData.State == StoneState.COVERED)
        {
            // 这里已经有了,则跳过
            if (showItem != null)
            {
                return;
            }

            string path;
            // Eggs take their model path from GetEggBone, and other types turn SubType into a
            // class id first. A null path leaves the tile with no model.
            if (ItemData.SubType == ItemType.EGG)
            {
                path = ItemsMgr.Instance.GetEggBone();
            }
            else
            {
                path = ItemsMgr.Instance.GetItemsBoneByClassId(Utils.GetItemClassID(ItemData.SubType));
            }

            if (path == null) return;

            GameObject obj = Resources.Load(path) as GameObject;
            showItem = GameObject.Instantiate(obj);
            
            // The model is parented under SweeperMgr's itemsBox, not under this tile, so Cleanup
            // and the DESTORY branch destroy it themselves.
            ItweenUtils.SetParent(showItem, SweeperMgr.Instance.itemsBox);
            showItem.transform.position = PosUtils.GetItemPos(ItemData.Pos);
        }
        else if (ItemData.State == StoneState.DESTORY)
        {
            if (showItem != null)
            {
                GameObject.Destroy(showItem);
                showItem = null;
            }
        }
    }
}

/*
 * Virtualizes a long list inside a ScrollRect. A fixed pool of item objects, sized to the visible
 * rows or columns plus reserved ones on each side, is laid out on a grid inside the content. As
 * the view scrolls, items leaving one end are moved to the other end, given a new data index and
 * redrawn through onRefreshItem. Awake caches the ScrollRect and the recycle bounds, the Data
 * setter builds the pool on the first non-null list and resizes the content, and
 * OnScrollValueChange drives ScrollMove, which moves items one row or column at a time. itemList
 * holds the active items in ascending data order, unUsedItemList the deactivated spares, and the
 * vertical axis wins when both are enabled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ListViewEx : MonoBehaviour
{
    public float ItemWidth;
    public float ItemHeight;
    public float ItemSpaceX;
    public float ItemSpaceY;

    /// <summary>
    /// Visible rows (vertical) or columns (horizontal); used only to size the pool in CreateItems.
    /// </summary>
    public int ShowRow;
    public int ShowCol;

    /// <summary>
    /// Items per row when scrolling vertically, which is also the number of items moved per recycle
    /// step; PerRowCount plays the same part per column when scrolling horizontally.
    /// </summary>
    public int PerColCount = 1;
    public int PerRowCount = 1;

    /// <summary>
    /// Lines kept beyond each edge of the view: the pool gets twice this many extra lines, and the
    /// recycle bounds sit this many item pitches outside the viewport.
    /// </summary>
    public int ReservedRow = 3;
    public int ReservedCol = 3;

    /// <summary>
    /// A null result from onCreateItem leaves that slot out of the pool; onRefreshItem draws one
    /// entry on an object, onGetItemName renames it, and onDisposeItem is called only from
    /// PreDestroy.
    /// </summary>
    public System.Func<GameObject> onCreateItem;
    public System.Action<GameObject> onDisposeItem;
    public System.Action<GameObject, object> onRefreshItem;
    public System.Func<object, string> onGetItemName;

    private IList datas;
    /// <summary>
    /// Count seen at the last full reset, so the setter can tell when the same list instance has
    /// grown or shrunk.
    /// </summary>
    private int dataAmount;
    private bool isCreateCache = false;

    private enum Direction { Left, Right, Up, Down };

    private ScrollRect scroll;
    private RectTransform scrollRectTrans;
    private RectTransform content;

    /// <summary>
    /// Last normalized positions read by OnScrollValueChange; the vertical one starts at 1 because
    /// the view starts at the top.
    /// </summary>
    private float verticalNormalizedValue = 1f;
    private float horizontalNormalizedValue;

    /// <summary>
    /// Recycle limits in content-relative coordinates, fixed in Awake from the item and viewport
    /// sizes, so later size changes do not move them.
    /// </summary>
    private float Top_Bound_Value;
    private float Bottom_Bound_Value;

    private float Left_Bound_Value;
    private float Right_Bound_Value;

    /// <summary>
    /// Active items ordered by ascending dataIndex, the first at the top or left.
    /// </summary>
    private LinkedList<ListViewItem> itemList;
    private LinkedList<ListViewItem> unUsedItemList;

    public Transform ContentTrans
    {
        get { return content; }
    }

    void Awake()
    {
        itemList = new LinkedList<ListViewItem>();
        unUsedItemList = new LinkedList<ListViewItem>();

        scroll = GetComponent<ScrollRect>();
        scrollRectTrans = transform as RectTransform;

        // Requires a ScrollRect on the same object; content is the parent of every pooled item.
        content = scroll.content;
        scroll.onValueChanged.AddListener(OnScrollValueChange);

        // Example: ReservedRow 3, ItemHeight 100 and ItemSpaceY 10 give a top bound of 330, and a
        // 600-high viewport gives a bottom bound of -930.
        Top_Bound_Value = ReservedRow * (ItemHeight + ItemSpaceY);
        Bottom_Bound_Value = -(ReservedRow * (ItemHeight + ItemSpaceY) + scrollRectTrans.rect.height);

        Left_Bound_Value = -ReservedCol * (ItemWidth + ItemSpaceX);
        Right_Bound_Value = ReservedCol * (ItemWidth + ItemSpaceX) + scrollRectTrans.rect.width;
    }

    public IList Data
    {
        get { return datas; }
        set
        {
            // The pool is built once, on the first non-null assignment; later null or empty
            // assignments deactivate items instead of destroying them.
            if (datas == null && value != null && !isCreateCache)
            {
                CreateItems();
                isCreateCache = true;
            }

            // Assigning an empty list while another is held empties the held list through
            // RemoveItem, one head element at a time. Each call re-enters this setter with the
            // shrinking list, and the loop ends when that list reaches zero.
            if (datas != null && value != null && value.Count == 0)
            {
                while (datas.Count > 0)
                {
                    RemoveItem(datas[0]);
                }
            }

            // A different list instance or a changed count triggers a full relayout: content size,
            // scroll back to the start, pool trimmed or refilled, then positions reset and items
            // redrawn. The same list with the same count only redraws the visible items.
            if (datas != value || dataAmount != (value == null ? 0 : value.Count))
            {
                datas = value;
                dataAmount = datas == null ? 0 : datas.Count;
                // Content size must be set before ResetItems, because the start positions are
                // derived from content.sizeDelta.
                SetBouns(datas == null ? 0 : datas.Count);

                ResetScrollInfo();
                ResetItems();
                RefreshItems();
            }
            else
            {
                RefreshItems();
            }
        }
    }

    public void ClearAll()
    {
        Data = null;
    }

    /// <summary>
    /// Reassigns the held list so the setter can detect count changes made directly on it.
    /// </summary>
    public void RefreshData()
    {
        Data = datas;
    }

    /// <summary>
    /// Redraws only the visible items currently showing that object.
    /// </summary>
    public void RefreshData(object data)
    {
        RefreshItem(data);
    }

    public void PreDestroy()
    {
        if (null == content)
            return;

        GameObject obj = null;
        // Children are collected first so the callback can detach or destroy them without shifting
        // the indices being walked.
        List<GameObject> removeList = new List<GameObject>(content.childCount);
        for (int i = 0; i < content.childCount; i++)
        {
            obj = content.GetChild(i).gameObject;
            removeList.Add(obj);
        }

        for (int idx = 0; idx < removeList.Count; ++idx)
        {
            obj = removeList[idx];
            if (null != onDisposeItem)
                onDisposeItem(obj);
        }
    }

    //插入一条数据到队尾
    public void AddItem(object data)
    {
        // The held list must be non-null. dataAmount is bumped along with it so a later
        // RefreshData does not treat the append as a count change and reset the scroll.
        datas.Add(data);
        SetBouns(datas.Count);
        dataAmount += 1;

        // A spare is activated right after the last active item; InsertLastPos starts a new row
        // when that item ends one.
        if (unUsedItemList.Count > 0)
        {
            ListViewItem item = unUsedItemList.First.Value;
            ListViewItem last = itemList.Count == 0 ? null : itemList.Last.Value;
            item.itemTrans.gameObject.SetActive(true);
            item.dataIndex = last == null ? 0 : last.dataIndex + 1;
            item.itemTrans.anchoredPosition = InsertLastPos(last);
            itemList.AddLast(item);
            unUsedItemList.RemoveFirst();
            item.RefreshData();
        }
        else
        {
            // With no spare, a forward recycle pass may move leading items past the bound to the
            // tail, where the new entry becomes reachable.
            if (scroll.vertical)
            {
                ScrollMove(Direction.Up);
            }
            else if (scroll.horizontal)
            {
                ScrollMove(Direction.Left);
            }
        }
    }

    //删除指定数据
    public void RemoveItem(object data)
    {
        if (datas != null)
        {
            datas.Remove(data);
        }

        // The position is saved because the setter's full reset scrolls back to the start; it is
        // written back afterwards as a normalized value, keeping the relative position though the
        // content size changed.
        float normalizedValue = 0;
        if (scroll.vertical)
        {
            normalizedValue = scroll.verticalNormalizedPosition;
        }
        else if (scroll.horizontal)
        {
            normalizedValue = scroll.horizontalNormalizedPosition;
        }

        // The count has changed, so this takes the full-reset branch of the setter.
        RefreshData();

        if (scroll.vertical)
        {
            scroll.verticalNormalizedPosition = normalizedValue;
        }
        else if (scroll.horizontal)
        {
            scroll.horizontalNormalizedPosition = normalizedValue;
        }
    }

    /// <summary>
    /// Only the sign of the change since the last call matters. Vertically, a rising value means
    /// moving toward the top, so tail items go to the front (Down), and a falling value sends head
    /// items to the back (Up). Horizontally, a rising value moves toward the right end and recycles
    /// head items (Left).
    /// </summary>
    public void OnScrollValueChange(Vector2 offset)
    {
        if (scroll.vertical)
        {
            if (scroll.verticalNormalizedPosition - verticalNormalizedValue > 0)
            {
                ScrollMove(Direction.Down);
                verticalNormalizedValue = scroll.verticalNormalizedPosition;
            }
            else if (scroll.verticalNormalizedPosition - verticalNormalizedValue < 0)
            {
                ScrollMove(Direction.Up);
                verticalNormalizedValue = scroll.verticalNormalizedPosition;
            }
        }
        else if (scroll.horizontal)
        {
            if (scroll.horizontalNormalizedPosition - horizontalNormalizedValue > 0)
            {
                ScrollMove(Direction.Left);
                horizontalNormalizedValue = scroll.horizontalNormalizedPosition;
            }
            else if (scroll.horizontalNormalizedPosition - horizontalNormalizedValue < 0)
            {
                ScrollMove(Direction.Right);
                horizontalNormalizedValue = scroll.horizontalNormalizedPosition;
            }
        }
    }

    private void ScrollMove(Direction dir)
    {
        // Nothing to recycle when no items are active, before the pool exists or after the list is
        // cleared.
        if (itemList.Count == 0)
        {
            return;
        }

        if (scroll.vertical)
        {
            if (dir == Direction.Up)
            {
                // While the first item, offset by the content position, is above the top bound,
                // whole rows of PerColCount items move to the tail; the loop stops when a move
                // reaches the end of the data.
                while (content.anchoredPosition.y + itemList.First.Value.itemTrans.anchoredPosition.y > Top_Bound_Value)
                {
                    if (MoveFristItemToLast(PerColCount))
                        continue;
                    break;
                }
            }
            else if (dir == Direction.Down)
            {
                // Mirror case: tail rows move to the front while the last item is below the bottom
                // bound and entry 0 has not been reached.
                while (content.anchoredPosition.y + itemList.Last.Value.itemTrans.anchoredPosition.y < Bottom_Bound_Value)
                {
                    if (MoveLastItemToFrist(PerColCount))
                        continue;
                    break;
                }
            }
        }
        else if (scroll.horizontal)
        {
            if (dir == Direction.Left)
            {
                // Same pattern horizontally, moving a column of PerRowCount items at a time
                // against the left and right bounds.
                while (content.anchoredPosition.x + itemList.First.Value.itemTrans.anchoredPosition.x < Left_Bound_Value)
                {
                    if (MoveFristItemToLast(PerRowCount))
                        continue;
                    break;
                }
            }
            else if (dir == Direction.Right)
            {
                while (content.anchoredPosition.x + itemList.Last.Value.itemTrans.anchoredPosition.x > Right_Bound_Value)
                {
                    if (MoveLastItemToFrist(PerRowCount))
                        continue;
                    break;
                }
            }
        }
    }

    private void RefreshItems()
    {
        LinkedListNode<ListViewItem> itNode = itemList.First;
        while (itNode != null)
        {
            itNode.Value.RefreshData();
            itNode = itNode.Next;
        }
    }

    private void RefreshItem(object data)
    {
        LinkedListNode<ListViewItem> itNode = itemList.First;
        while (itNode != null)
        {
            itNode.Value.RefreshData(data);
            itNode = itNode.Next;
        }
    }

    private void CreateItems()
    {
        int count = 0;
        if (scroll.vertical)
        {
            // The pool covers the visible lines plus the reserved ones on both sides; e.g.
            // PerColCount 2, ReservedRow 3 and ShowRow 5 give 2 × 11 = 22 items. With neither axis
            // enabled the count stays 0.
            count = PerColCount * (ReservedRow * 2 + ShowRow);
        }
        else if (scroll.horizontal)
        {
            count = PerRowCount * (ReservedCol * 2 + ShowCol);
        }

        for (int i = 0; i < count; i++)
        {
            GameObject objTemp = null;
            if (onCreateItem != null)
                objTemp = onCreateItem();

            // Null results are skipped, so the pool can end up smaller than count; positions are
            // left to ResetItems.
            if (objTemp != null)
            {
                objTemp.transform.SetParent(content.transform, false);

                ListViewItem item = new ListViewItem(this);
                item.dataIndex = i;
                item.itemTrans = objTemp.transform as RectTransform;
                item.itemTrans.localScale = Vector3.one;
                itemList.AddLast(item);
            }
        }
    }

    //根据数据设置ScrollRect的滑动范围
    private void SetBouns(int dataCount)
    {
        if (scroll.vertical)
        {
            if (dataCount != 0)
            {
                // Rows are counted by ceiling division: 7 entries with PerColCount 3 give (7 + 2)
                // / 3 = 3 rows, and with ItemHeight 100 and ItemSpaceY 10 a height of 3 × 100 + 2
                // × 10 = 320, with spacing only between rows.
                float width = PerColCount * ItemWidth + (PerColCount - 1) * ItemSpaceX;
                int rowCount = (dataCount + PerColCount - 1) / PerColCount;
                float height = rowCount * ItemHeight + (rowCount - 1) * ItemSpaceY;
                content.sizeDelta = new Vector2(width, height);
            }
            else
            {
                content.sizeDelta = Vector2.zero;
            }
        }
        else if (scroll.horizontal)
        {
            if (dataCount != 0)
            {
                float height = PerRowCount * ItemHeight + (PerRowCount - 1) * ItemSpaceY;
                // Horizontal counterpart: columns by ceiling division over PerRowCount, with the
                // height fixed to PerRowCount items.
                int colCount = (dataCount + PerRowCount - 1) / PerRowCount;
                float width = colCount * ItemWidth + (colCount - 1) * ItemSpaceX;
                content.sizeDelta = new Vector2(width, height);
            }
            else
            {
                content.sizeDelta = Vector2.zero;
            }
        }
    }

    //设置Content的滑动起始位置
    private void ResetScrollInfo()
    {
        // Vertical starts at the top (1) and horizontal at the left (0); the cached values are
        // updated so the first OnScrollValueChange compares against the start.
        if (scroll.vertical)
        {
            scroll.verticalNormalizedPosition = 1;
            verticalNormalizedValue = scroll.verticalNormalizedPosition;
        }
        else if (scroll.horizontal)
        {
            scroll.horizontalNormalizedPosition = 0;
            horizontalNormalizedValue = scroll.horizontalNormalizedPosition;
        }
    }

    //重置Item的信息
    private void ResetItems()
    {
        // The pool is trimmed or refilled first, so only as many items as there are entries get
        // laid out.
        RecoverOrRemoveUnUsedItems();
        if (scroll.vertical)
        {
            int idx = 0;
            LinkedListNode<ListViewItem> itNode = itemList.First;
            float startPos = GetVerticalItemStartXPos();

            while (itNode != null)
            {
                ListViewItem item = itNode.Value;

                // Items are renumbered from 0, so after a reset the pool shows the first entries.
                item.dataIndex = idx;

                //XYcout表示第几行第几列
                int xCount = idx % PerColCount;
                // Row-major layout: idx 4 with PerColCount 3 is row 1, column 1, at x = startPos +
                // ItemWidth + ItemSpaceX and y = -(ItemHeight + ItemSpaceY). The zero checks add
                // no gap before the first line.
                int yCount = idx / PerColCount;

                float x = xCount * ItemWidth + ((xCount == 0) ? 0 : xCount * ItemSpaceX) + startPos;
                float y = -yCount * ItemHeight - ((yCount == 0) ? 0 : yCount * ItemSpaceY);

                item.itemTrans.anchoredPosition3D = new Vector3(x, y, 0);

                idx += 1;

                itNode = itNode.Next;
            }
        }
        else if (scroll.horizontal)
        {
            int idx = 0;
            LinkedListNode<ListViewItem> itNode = itemList.First;
            float startPos = GetHorizontalItemStartYPos();

            while (itNode != null)
            {
                ListViewItem item = itNode.Value;

                item.dataIndex = idx;

                //XYcout表示第几行第几列
                int xCount = idx / PerRowCount;
                // Column-major layout: idx runs down a column of PerRowCount items before stepping
                // right.
                int yCount = idx % PerRowCount;

                float x = xCount * ItemWidth + ((xCount == 0) ? 0 : xCount * ItemSpaceX);
                float y = -yCount * ItemHeight - ((yCount == 0) ? 0 : yCount * ItemSpaceY) + startPos;

                item.itemTrans.anchoredPosition3D = new Vector3(x, y, 0);

                idx += 1;

                itNode = itNode.Next;
            }
        }
    }

    private float GetVerticalItemStartXPos()
    {
        // First column offset: half the content width to the left, moved back by half an item;
        // e.g. content width 320 and ItemWidth 100 give -110.
        return -content.sizeDelta.x / 2 + ItemWidth / 2;
    }

    private float GetHorizontalItemStartYPos()
    {
        // Vertical counterpart: half the content height up, less half an item.
        return content.sizeDelta.y / 2 - ItemHeight / 2;
    }

    //移除或者回收多出来的Item
    private void RecoverOrRemoveUnUsedItems()
    {
        // Surplus items are taken from the tail, deactivated and kept for reuse; missing ones come
        // from the spare list until it runs out. No objects are created here, so entries beyond
        // the pool size are reached only by recycling while scrolling.
        int count = datas == null ? 0 : datas.Count;
        if (itemList.Count > count)
        {
            for (int i = itemList.Count - count, j = 0; j < i; j++)
            {
                ListViewItem item = itemList.Last.Value;
                unUsedItemList.AddLast(item);

                itemList.RemoveLast();

                item.itemTrans.gameObject.SetActive(false);
            }
        }
        else if (itemList.Count < count)
        {
            for (int i = count - itemList.Count, j = 0; j < i; j++)
            {
                if (unUsedItemList.Count <= 0)
                    break;

                ListViewItem item = unUsedItemList.First.Value;
                itemList.AddLast(item);

                unUsedItemList.RemoveFirst();

                item.itemTrans.gameObject.SetActive(true);
            }
        }
    }

    #region 触发回调 数据定位

    //根据第一个Item点的信息插入新的Item
    private Vector2 InsertFristPos(ListViewItem frist)
    {
        float x = 0;
        float y = 0;
        if (scroll.vertical)
        {
            // A first item in column 0 means the preceding entry sits in the last column of the
            // row above; otherwise it sits one column left in the same row. E.g. with PerColCount
            // 3 and the first at index 6, the new item goes to column 2, one row pitch higher.
            if (frist.dataIndex % PerColCount == 0)
            {
                x = (PerColCount - 1) * (ItemWidth + ItemSpaceX) + GetVerticalItemStartXPos();
                y = frist.itemTrans.anchoredPosition.y + (ItemSpaceY + ItemHeight);
            }
            else
            {
                x = frist.itemTrans.anchoredPosition.x - (ItemSpaceX + ItemWidth);
                y = frist.itemTrans.anchoredPosition.y;
            }
        }
        else if (scroll.horizontal)
        {
            // Horizontal: row 0 means the preceding entry is at the bottom of the column to the
            // left; otherwise it is one pitch higher in the same column.
            if (frist.dataIndex % PerRowCount == 0)
            {
                x = frist.itemTrans.anchoredPosition.x - (ItemSpaceX + ItemWidth);
                y = -(PerRowCount - 1) * (ItemHeight + ItemSpaceY) + GetHorizontalItemStartYPos();
            }
            else
            {
                x = frist.itemTrans.anchoredPosition.x;
                y = frist.itemTrans.anchoredPosition.y + (ItemSpaceY + ItemHeight);
            }
        }

        return new Vector2(x, y);
    }

    //根据最后一个Item点的信息插入新的Item
    private Vector2 InsertLastPos(ListViewItem last)
    {
        float x = 0;
        float y = 0;
        if (scroll.vertical)
        {
            // With no last item the entry takes the first slot; a last item in the final column
            // starts a new row below; otherwise the entry goes one column to the right.
            if (last == null)
            {
                x = GetVerticalItemStartXPos();
                y = 0;
            }
            else if (last.dataIndex % PerColCount == PerColCount - 1)
            {
                x = GetVerticalItemStartXPos();
                y = last.itemTrans.anchoredPosition.y - (ItemSpaceY + ItemHeight);
            }
            else
            {
                x = last.itemTrans.anchoredPosition.x + ItemSpaceX + ItemWidth;
                y = last.itemTrans.anchoredPosition.y;
            }
        }
        else if (scroll.horizontal)
        {
            // Horizontal counterpart, filling each column downward before stepping right.
            if (last == null)
            {
                x = 0;
                y = GetHorizontalItemStartYPos();
            }
            else if (last.dataIndex % PerRowCount == PerRowCount - 1)
            {
                x = last.itemTrans.anchoredPosition.x + (ItemSpaceX + ItemWidth);
                y = GetHorizontalItemStartYPos();
            }
            else
            {
                x = last.itemTrans.anchoredPosition.x;
                y = last.itemTrans.anchoredPosition.y - (ItemSpaceY + ItemHeight);
            }
        }

        return new Vector2(x, y);
    }

    //向前移数据
    private bool MoveFristItemToLast(int count)
    {
        // Moves up to count items one at a time from the head to just after the tail, renumbering
        // and redrawing each. Returns false, keeping any earlier moves, as soon as the tail
        // already holds the last entry.
        for (int i = 0; i < count; i++)
        {
            ListViewItem first = itemList.First.Value;
            ListViewItem last = itemList.Last.Value;

            if (last.dataIndex + 1 >= Data.Count)
            {
                return false;
            }

            first.itemTrans.anchoredPosition = InsertLastPos(last);
            first.dataIndex = last.dataIndex + 1;

            itemList.RemoveFirst();
            itemList.AddLast(first);

            first.RefreshData();
        }

        return true;
    }

    //向后移数据
    private bool MoveLastItemToFrist(int count)
    {
        // Mirror case: tail items go before the head with the preceding index; returns false once
        // the head shows entry 0.
        for (int i = 0; i < count; i++)
        {
            ListViewItem first = itemList.First.Value;
            ListViewItem last = itemList.Last.Value;

            if (first.dataIndex <= 0)
            {
                return false;
            }

            last.itemTrans.anchoredPosition = InsertFristPos(first);
            last.dataIndex = first.dataIndex - 1;

            itemList.RemoveLast();
            itemList.AddFirst(last);

            last.RefreshData();
        }

        return true;
    }
    #endregion

    /// <summary>
    /// Binds one pooled object to a position in the data; dataIndex is rewritten whenever the item
    /// is recycled or the list is reset.
    /// </summary>
    public class ListViewItem
    {
        public int dataIndex;
        public RectTransform itemTrans;

        private ListViewEx parent;

        public ListViewItem(ListViewEx parent)
        {
            this.parent = parent;
        }

        public bool IsEqualData(object data)
        {
            // Out-of-range indexes, possible after the list shrinks, count as no match.
            if (dataIndex < 0 || dataIndex >= parent.Data.Count)
            {
                return false;
            }
            // Reference comparison: an equal but distinct object does not match.
            return parent.Data[dataIndex] == data;
        }

        public void RefreshData()
        {
            if (dataIndex < 0 || dataIndex >= parent.Data.Count)
            {
                return;
            }
            // onRefreshItem runs before the object is renamed.
            object data = parent.Data[dataIndex];
            if (null != parent.onRefreshItem)
                parent.onRefreshItem(itemTrans.gameObject, data);

            if (null != parent.onGetItemName)
                itemTrans.gameObject.name = parent.onGetItemName(data);
        }

        //刷新指定条目
        public void RefreshData(object data)
        {
            // dataindex 非法
            if (dataIndex < 0 || dataIndex >= parent.Data.Count)
            {
                return;
            }
            // 获取当前的data
            object d = parent.Data[dataIndex] ;
            // 相等才刷新
            if (d != data)
                return;

            if (null != parent.onRefreshItem)
                parent.onRefreshItem(itemTrans.gameObject, d);

            if (null != parent.onGetItemName)
                itemTrans.gameObject.name = parent.onGetItemName(d);
        }
    }
}

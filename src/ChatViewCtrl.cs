/*
 * Drives a virtualized vertical chat list on a ScrollRect. Every pushed message is kept as a
 * ChatData in allChatDatas, and the records for the current channel are mirrored in
 * channelChatDatas. Only a fixed pool of ChatViewItem game objects is created and reused.
 * PushChatData appends a record and trims the oldest one past MAX_SHOW_COUNT, SwitchChatChannel
 * rebuilds the filtered list and lays the pool out again, and OnScrollValueChange calls
 * ScrollMove, which moves items from one end of itemList to the other as they cross
 * Top_Bound_Value or Bottom_Bound_Value. Items stack downward from y = 0 inside content, whose
 * height is the sum of the shown records' heights. Awake must run before any public method,
 * because it builds the lists, the pool and the bounds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class ChatViewCtrl : MonoBehaviour
{
	public GameObject chatItemPrefab;
	/// <summary>
	/// CreateUnusedItems builds Max_Item_Height / Min_Item_Height * 2 + ShowCount pooled items,
	/// which is 100 / 20 * 2 + 5 = 15 with these defaults. Max_Item_Height is also the margin past
	/// the viewport edges before an item is recycled.
	/// </summary>
	public int Min_Item_Height = 20;//每个 chat的项 的最小高度
	public int Max_Item_Height = 100;//每个 chat的项 的最大高度
	public int ShowCount = 5;//显示 聊天项 的个数
	/// <summary>
	/// The cap counts records of every channel in allChatDatas, not only the ones shown.
	/// </summary>
	public int MAX_SHOW_COUNT = 1000;//最大限制的聊天记录
	//-------
	private float item_width;//聊天项的 宽度
	/// <summary>
	/// Channel 0 means all channels, both in PushChatData and in FilterChannelData.
	/// </summary>
	private int curChannel = 0;//当前聊天的频道
	//-------
	private LinkedList<ChatData> allChatDatas;//聊天的所有数据缓存
	/// <summary>
	/// ChatViewItem.dataIndex values are indexes into this list, so it must be shifted together
	/// with itemList whenever its first entry is removed.
	/// </summary>
	private List<ChatData> channelChatDatas;//当前显示频道里，聊天的数据列表（为了 节省 记录聊天高度的时候，每次实例化聊天项都需要遍历 完整个聊天记录 的情况）
	//-------
	private LinkedList<ChatViewItem> itemList;//正在显示的聊天项的列表
	private LinkedList<ChatViewItem> unUsedItemList;//（游戏对象池）用于缓存 不显示的 聊天项
	//-------
	private ScrollRect scroll;
	private RectTransform scrollRectTrans;
	private RectTransform content;
	//---------用于处理 滚动条 的值
	private float Top_Bound_Value = 0;
	private float Bottom_Bound_Value = 0;
	/// <summary>
	/// Starts at 1, the ScrollRect value for the top, matching the empty content placed at the top
	/// in Awake.
	/// </summary>
	private float verticalNormalizedValue = 1f;//记录竖直方向的滚动值
	//=======================
	//=======================基本操作
	void Awake()
	{
		scroll = this.GetComponent<ScrollRect>();
		scrollRectTrans = this.transform as RectTransform;
		content = scroll.content;
		//---------
		scroll.onValueChanged.AddListener (OnScrollValueChange);
		//---------
		item_width = scrollRectTrans.sizeDelta.x;
		//---------
		allChatDatas = new LinkedList<ChatData>();
		channelChatDatas = new List<ChatData>();
		itemList = new LinkedList<ChatViewItem>();
		unUsedItemList = new LinkedList<ChatViewItem>();
		//------------
		//需要最大的 展示 + 缓存 ---> 这个缓存 处理不能超出自身Content窗口大小的时候，需要 上滑下滑 重复启用 自身
		CreateUnusedItems ();
		//------------
		Vector2 size = content.sizeDelta;
		// Content starts with zero height at the top and grows by each record's height in
		// PushChatData.
		size.y = 0;
		content.sizeDelta = size;
		content.anchoredPosition = Vector2.zero;
		Top_Bound_Value = Max_Item_Height;
		// With a viewport 300 high, items are recycled once their top edge is above +100 or below
		// -400.
		Bottom_Bound_Value = -(Max_Item_Height+ scrollRectTrans.rect.height);
		//------------
	}

	void OnDestroy()
	{
	}

	void CreateUnusedItems()
	{
		//创建的个数2倍于当前content的的窗口下的聊天项个数
		int ItemCount = Max_Item_Height / Min_Item_Height * 2;
		int allItemCount = ItemCount + ShowCount;
		for(int i = 0; i < allItemCount; i++)
		{
			GameObject chatItem = GameObject.Instantiate(chatItemPrefab);
			// Passing false keeps the prefab's local layout values instead of preserving its world
			// position.
			chatItem.transform.SetParent(content.transform,false);
			ChatViewItem viewItem = new ChatViewItem (chatItem);
			unUsedItemList.AddLast(viewItem);
			//--------
			chatItem.SetActive(false);
		}
	}


	//	判断content是不是展示到底部
	public bool IsShowLast()
	{
		// The bottom is visible when the content's bottom edge is no lower than the viewport
		// bottom; with size 500, viewport 200 and position 300, curPos is -200 and the result is
		// true.
		float curPos = content.anchoredPosition.y - content.sizeDelta.y;
		if (curPos >= -scrollRectTrans.sizeDelta.y) {
			return true;
		}
		return false;
	}

	//	判断content是不是展示到顶部
	public bool IsShowFrist()
	{
		// anchoredPosition.y grows as the list scrolls down, so 0 or less means the first record's
		// top is showing.
		if (content.anchoredPosition.y <= 0) {
			return true;
		}
		return false;
	}

	//=========================
	//=============新增聊天记录
	public void PushChatData(int channel , string strContent)
	{
		// The ChatData constructor runs ChatViewItemCtrl.Parse, so height is known before content
		// is resized below.
		ChatData addData = new ChatData (item_width,channel, strContent);
		allChatDatas.AddLast (addData);
		//--------
		ChatData delData = null;
		//如果当前记录的聊天个数超过了 制定的聊天个数，删除最早的 那一条聊天记录，减少游戏对象
		if (allChatDatas.Count > MAX_SHOW_COUNT) {
			delData = allChatDatas.First.Value;
			allChatDatas.RemoveFirst();
		}
		//--------
		//如果当前显示的不是 所有的频道 （ 0 == curChannel ）
		//如果 新添加聊天数据的频道 不是当前显示的频道
		//-----> 直接返回，不做展示
		if (curChannel != 0 && curChannel != channel)
		{
			return;
			//ChatViewCtrl 的 Content 不用调整，直接返回；聊天的数据 已经 添加 了 allChatDatas 链表中，等待 切换频道的时候再显示相应的 聊天记录项
		}


		//--------
		//删除当前记录配置的聊天期数的 第一项 聊天记录，不然聊天记录也会 无限制 put 进去 影响效率
		if (delData != null && channelChatDatas.Count > 0 && channelChatDatas[0] == delData)
		{
			//如果当前聊天界面 显示到末尾了
			//重新调整 Content 的正确值
			//优化目的，删除的时候，以免造成 第一项聊天记录 不存在 ，加速索引当前所在的 聊天记录
			{
				//--------调整当前频道 的 content size 大小
				Vector2 pos = content .anchoredPosition;
				// The view shifts up by the removed height, clamped at 0, so the records on screen
				// keep their screen place.
				pos.y -= delData.height;
				if(pos.y<0){
					pos.y = 0;
				}
				content.anchoredPosition = pos;
				//--------
				Vector2 size = content .sizeDelta;
				size.y -= delData.height;
				content.sizeDelta = size;
				//--------调整 聊天记录链表
				if(itemList.Count>0 && itemList.First.Value.dataIndex == 0){//剔除的数据 是 记录聊天链表里的 第一个元素
					if(itemList.Last.Value.dataIndex >= channelChatDatas.Count - 1 ){//如果当前记录正在显示的个数 超过了聊天记录，直接清除这段 聊天
						ChatViewItem viewItem = itemList.First.Value;
						itemList.RemoveFirst();
						unUsedItemList.AddLast(viewItem);
						viewItem.itemTrans.gameObject.SetActive(false);
					}else{//小于聊天记录的时候，把删除的最前面的游戏对象，插入到最后侧，并刷新后续的数据
						//-----
						ChatViewItem firstItem = itemList.First.Value;
						ChatViewItem lastItem = itemList.Last.Value;
						//-----
						itemList.RemoveFirst();//清除最上面的聊天记录
						itemList.AddLast(firstItem);//插入到聊天显示最末尾的地方
						// This index is taken before RemoveAt(0), so the decrement loop below
						// brings it back in line with the shortened list.
						firstItem.dataIndex = lastItem.dataIndex + 1;//更新聊天记录的 数据的索引: 指向 最后显示聊天记录 的 下一条 聊天记录
						//----------
						Vector2 lastPos = lastItem.itemTrans.anchoredPosition;
						lastPos.y -= lastItem.itemTrans.sizeDelta.y;
						firstItem.itemTrans.anchoredPosition = lastPos;
						//----------
						firstItem.RefreshData(channelChatDatas[firstItem.dataIndex]);//添加后续的聊天记录数据
					}
				}
			}
			//--------
			channelChatDatas.RemoveAt(0);
			//--------重排当前的 聊天链表里的 聊天记录的 item
			{//重排当前的 聊天链表里的 聊天记录的 item
				// After the first record is removed, every visible item moves up by its height and
				// its dataIndex drops by one, so positions and indexes stay consistent.
				Vector2 pos = Vector2.zero;
				var itemLast = itemList.First;
				while( null != itemLast ){
					//调整聊天记录的起始坐标
					pos = itemLast.Value.itemTrans.anchoredPosition;
					pos.y += delData.height;
					itemLast.Value.itemTrans.anchoredPosition = pos;
					//------------- 更新 聊天记录的 数据的索引 位置，因为删除了上面的，都要往上提升 一条聊天记录的位置
					itemLast.Value.dataIndex -- ;
					itemLast = itemLast.Next;
				}
			}
		}
		//--------添加 新的聊天记录
		channelChatDatas.Add (addData);
		//----------先判断当前是否在聊天界面的最下方
		bool isShowLast = IsShowLast();
		//--------调整当前频道 的 content size 大小
		Vector2 orignSize = content .sizeDelta;
		// IsShowLast was read before this growth; reading it afterward would almost never report
		// the bottom, because the content has just become taller.
		orignSize.y += addData.height;
		content.sizeDelta = orignSize;
		//--------
		if(unUsedItemList.Count>0){
			ChatViewItem newItemData = unUsedItemList.First.Value;
			// An empty pool skips this step, and the new record only gains an item later, when
			// ScrollMove recycles one.
			ChatViewItem lastItemData = itemList.Count==0 ? null : itemList.Last.Value;
			newItemData.itemTrans.gameObject.SetActive(true);
			//----------
			newItemData.dataIndex = lastItemData == null ? 0 : lastItemData.dataIndex + 1;
			Vector2 lastPos = lastItemData == null ? Vector2.zero : lastItemData.itemTrans.anchoredPosition;
			if(lastItemData!=null){
				lastPos.y -= lastItemData.itemTrans.sizeDelta.y;
			}
			newItemData.itemTrans.anchoredPosition = lastPos;
			itemList.AddLast(newItemData);
			unUsedItemList.RemoveFirst();
			newItemData.RefreshData(channelChatDatas[newItemData.dataIndex]);
		}
		//----------当在 聊天界面的最下方 插入 聊天记录
		if(isShowLast == true){
			Vector2 lastPos = content.anchoredPosition;
			// Snaps to the bottom: with content 500 and a viewport 200 high the position becomes
			// 300; shorter content stays at 0.
			lastPos.y = -scrollRectTrans.sizeDelta.y + content.sizeDelta.y;
			if(lastPos.y < 0){
				lastPos.y = 0;//如果 chat 的content 大小在 chat的显示范围内
			}
			content.anchoredPosition = lastPos;
			// Snapping down can push top items past Top_Bound_Value, so they are recycled to the
			// bottom right away.
			ScrollMove(Direction.Up);
		}
	}


	public void SwitchChatChannel(int channel)
	{
		if (curChannel == channel) {
			return;
		}
		//--------先去把 scroll 效果去掉，计算新的列表 像素宽度 finalsize
		scroll.StopMovement();
		// FilterChannelData refills channelChatDatas and returns the filtered total height;
		// curChannel is updated only after the list matches the new channel.
		float finalsize =  FilterChannelData(channel);
		curChannel = channel;
		//如果 这个频道 没有 聊天记录
		if (finalsize <= 0)
		{
			//四个ViewItem （因为要本地化聊天数据，需要关闭游戏显示）回收到 unUsedItemList 里
			//content 的大小重新修改成 裁剪 框的大小
			//并且content 的现实是从顶部开始的
			//----------
			content.anchoredPosition = Vector2.zero;
			content.sizeDelta = new Vector2(content.sizeDelta.x, 0);
			//----------
			ChatViewItem viewItem = null;
			while( itemList.Count>0 ){
				viewItem = itemList.First.Value;
				itemList.RemoveFirst();
				unUsedItemList.AddLast(viewItem);
				viewItem.itemTrans.gameObject.SetActive(false);
			}
			//----------
			return ;
		}
		//
		Vector2 size = content .sizeDelta;
		size.y = finalsize;
		content .sizeDelta = size;
		//
		Vector2 contentpos = content.anchoredPosition;
		// Content is placed at its bottom, for example size 800 with a viewport 300 gives 500, so
		// the newest records show first.
		contentpos.y = content.sizeDelta.y - scrollRectTrans.sizeDelta.y;
		if (contentpos.y < 0) {
			contentpos.y = 0;//如果 chat 的content 大小在 chat的显示范围内
		}
		content.anchoredPosition = contentpos;
		//----------
		ChatViewItem itemview = null;
		while( itemList.Count>0 ){
			itemview = itemList.First.Value;
			itemList.RemoveFirst();
			unUsedItemList.AddLast(itemview);
			itemview.itemTrans.gameObject.SetActive(false);
		}
		//-------将新的记录 赋值filterdatas 里
		//假设 现实size 的值比较大，需要从底部往上更新 ChatViewItem
		if(finalsize >= scrollRectTrans.sizeDelta.y)//
		{
			//-----------从 记录的最后 一个 往 前面途逆推 ，加载 聊天记录 到 游戏对象中
			//计算 ChatContent 中 坐标 的 末尾处，用来 指向 top 处 的 filterdatas 数据记录下标
			Vector2 pos = Vector2.zero;
			// Content that fills the view is laid out from the newest record upward until the pool
			// runs out. The start is -size, and each record's height is added before placing it,
			// so the last record with height 40 in content 500 sits at -460.
			pos.y -= content.sizeDelta.y;
			for (int index = channelChatDatas.Count - 1; index >=0; index--)
			{
				if(unUsedItemList.Count <= 0){
					break;
				}
				itemview = unUsedItemList.First.Value;
				itemList.AddFirst(itemview);
				unUsedItemList.RemoveFirst();
				itemview.itemTrans.gameObject.SetActive(true);

				itemview.dataIndex = index;
				pos.y += channelChatDatas[index].height;
				//--------
				itemview.itemTrans.anchoredPosition = pos;
				//--------
				itemview.RefreshData(channelChatDatas[index]);
			}
		}else{
			// Content shorter than the viewport is laid out from the top down, each item placed
			// below the previous one using the size RefreshData just gave it.
			Vector2 pos = Vector2.zero;
			for (int index = 0; index < channelChatDatas.Count; index++)
			{
				if(unUsedItemList.Count <= 0){
					break;
				}
				itemview = unUsedItemList.First.Value;
				itemList.AddLast(itemview);
				unUsedItemList.RemoveFirst();
				itemview.itemTrans.gameObject.SetActive(true);
				//--------
				itemview.dataIndex = index;
				//--------
				itemview.itemTrans.anchoredPosition = pos;
				//--------
				itemview.RefreshData(channelChatDatas[index]);
				pos.y -= itemview.itemTrans.sizeDelta.y;
			}
		}
	}

	//清空所有聊天记录
	public void ClearAllChat()
	{
		//----------清除记录的数据
		allChatDatas.Clear();
		// Both lists are cleared, but curChannel is kept, so later pushes still follow the current
		// filter.
		channelChatDatas.Clear();
		//-----------重置content的coords坐标 与 “宽高”
		content.anchoredPosition = Vector2.zero;
		content.sizeDelta = new Vector2(content.sizeDelta.x, 0);
		//----------
		ChatViewItem viewItem = null;
		while( itemList.Count>0 ){
			viewItem = itemList.First.Value;
			itemList.RemoveFirst();
			unUsedItemList.AddLast(viewItem);
			viewItem.itemTrans.gameObject.SetActive(false);
		}
	}

	//-------
	//-------根据频道获得 list 列表中的宽高
	private float FilterChannelData(int channel)
	{
		// One pass over allChatDatas keeps the channel's records in push order and sums their
		// heights, which become the content height.
		float finalsize = 0;
		channelChatDatas.Clear();
		//----------用 sharelist 去链表中遍历，得到 offset 值
		LinkedListNode<ChatData> itemLast = allChatDatas.First;
		while( null != itemLast )
		{
			if (channel == 0 || itemLast.Value.channel == channel) {
				channelChatDatas.Add(itemLast.Value);
				finalsize += itemLast.Value.height;
			}
			itemLast = itemLast.Next;
		}
		return finalsize;
	}

	//=========================
	//=========================滚动条处理

	private void OnScrollValueChange(Vector2 offset)
	{
		if (scroll.vertical == false) {
			return;
		}
		// A rising normalized position means scrolling toward the top, so earlier records are
		// pulled in (Down); a falling one recycles items toward the bottom (Up).
		if (scroll.verticalNormalizedPosition - verticalNormalizedValue > 0) {
			ScrollMove (Direction.Down);
			verticalNormalizedValue = scroll.verticalNormalizedPosition;
		} else if (scroll.verticalNormalizedPosition - verticalNormalizedValue < 0) {
			ScrollMove (Direction.Up);
			verticalNormalizedValue = scroll.verticalNormalizedPosition;
		}
	}

	private void ScrollMove(Direction dir)
	{
		//没有任何 聊天项 的情况下
		if(itemList.Count == 0){
			// Both loops read itemList.First or Last, so an empty list has to return here.
			return ;
		}
		if (scroll.vertical == false) {
			return;
		}
		//
		if (dir == Direction.Up){
			// Keeps moving the top item to the bottom while its top edge is above the bound,
			// stopping when the last record is already shown.
			while(  content.anchoredPosition.y + itemList.First.Value.itemTrans.anchoredPosition.y > Top_Bound_Value ){
				if(MoveFristItemToLast()){

				}else{
					break;
				}
			}
		}
		//
		else if (dir == Direction.Down){
			// Mirrors the Up case: the bottom item moves to the top while it is below the bound
			// and earlier records remain.
			while( content.anchoredPosition.y + itemList.Last.Value.itemTrans.anchoredPosition.y < Bottom_Bound_Value ){
				if(MoveLastItemToFrist()){

				}else{
					break;
				}
			}
		}
	}

	//把第一个 聊天记录项 插入到 链表的最后位置
	private bool MoveFristItemToLast()
	{
		ChatViewItem first = itemList.First.Value;
		ChatViewItem last = itemList.Last.Value;
		//当前 显示的聊天记录项的 前置位置 大于当前的 聊天记录的个数
		if( last.dataIndex + 1 >= channelChatDatas.Count){
			return false ;
		}

		Vector2 pos = last.itemTrans.anchoredPosition;
		// The item goes directly below the last one, using the last item's current height.
		pos.y -= last.itemTrans.sizeDelta.y;
		first.itemTrans.anchoredPosition = pos;
		//-------
		//调整 聊天记录项 的 索引值 : 获得 下一个聊天记录的 值
		first.dataIndex = last.dataIndex + 1;
		//-------
		itemList.RemoveFirst();
		itemList.AddLast(first);
		//-------
		first.RefreshData (channelChatDatas[first.dataIndex]);

		return true;
	}

	//把最后一个 聊天记录项 插入到 链表的 第一个 位置
	private bool MoveLastItemToFrist()
	{
		ChatViewItem first = itemList.First.Value;
		ChatViewItem last = itemList.Last.Value;
		//当前 显示的聊天记录项的 后置位置 小于当前的 聊天记录的个数
		if( first.dataIndex <= 0 ){
			return false ;
		}
		//-------
		//调整 聊天记录项 的 索引值 : 获得 上一个聊天记录的 值
		last.dataIndex = first.dataIndex - 1;
		//-------
		Vector2 pos = first.itemTrans.anchoredPosition;
		// The item's top is placed above the first item by the height of the record it is about to
		// show.
		pos.y += channelChatDatas[last.dataIndex].height;
		last.itemTrans.anchoredPosition = pos;
		//--------
		itemList.RemoveLast();
		itemList.AddFirst(last);
		last.RefreshData(channelChatDatas[last.dataIndex]);
		//-------
		return true;
	}

	//=========================
	//=============游戏对象缓存类
	private class ChatViewItem
	{
		/// <summary>
		/// Index into channelChatDatas of the record this pooled object currently shows.
		/// </summary>
		public int dataIndex;
		public RectTransform itemTrans;
		//------------
		private ChatViewItemCtrl ctrl;

		public ChatViewItem(GameObject go)
		{
			dataIndex = 0;
			itemTrans = go.transform as RectTransform;
			ctrl = go.GetComponent<ChatViewItemCtrl>();
			itemTrans.localScale = Vector3.one;
			itemTrans.anchoredPosition = Vector2.zero;
		}

		public void RefreshData(ChatData data)
		{
			// The size is set here even without a ChatViewItemCtrl, so the layout maths in
			// ChatViewCtrl still works.
			itemTrans.sizeDelta = new Vector2(data.width, data.height);
			if (null != ctrl)
			{
				ctrl.RefreshData(data);
			}
		}
	}
	//=============玩家聊天记录数据
	//=========================
	public class ChatData
	{

		public ChatData(float width ,int channel , string content)
		{
			this.width = width;
			this.channel = channel;
			this.content = content;
			ChatViewItemCtrl.Parse(this);//---------根据聊天内容 解析 出改聊天项的 宽度高度
		}

		/// <summary>
		/// Public setter because Parse fills it after construction.
		/// </summary>
		public float height { get; set; }

		public float width { get; private set; }
		
		public int channel{ get; private set; }
		
		public string content{ get; private set; }
	}
	
	enum Direction
	{
		/// <summary>
		/// Up means moving items from the top to the bottom; Down means the reverse.
		/// </summary>
		Up = 0,
		Down
	}
}

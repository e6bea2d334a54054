/*
 * Base component for map tiles and the wall tile built on it. Create picks a prefab from the
 * concrete StoneData type and calls Init, which caches components once, rewires the click and
 * long-press handlers, attaches and registers the tile on the map, sets its path-finding score,
 * builds fight data for monsters, then calls RefreshStone. RefreshStone turns Data.State into
 * visuals: it raises OnCoverEvent the first time the state leaves UNCOVER, hides the sprite when
 * COVERED, and when DESTORY disables clicks, shrinks the collider to zero and shows the
 * surrounding-count tip. Subclasses supply path scores, click handling and state changes, and
 * Cleanup undoes the map registration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mars.Core;

[RequireComponent(typeof(EventTriggerListener))]
[RequireComponent(typeof(LongPressEventTrigger))]
public abstract class StoneBehaviour : MonoBehaviour
{
	/// <summary>
	/// Raised from RefreshStone at most once per Init, when State first differs from UNCOVER.
	/// </summary>
	public event Action<StoneBehaviour> OnCoverEvent;
	
	protected StoneData Data;
	protected MapBehaviour Map;
	/// <summary>
	/// True once State is anything other than UNCOVER; it stops the cover event and break effect
	/// from repeating.
	/// </summary>
	protected bool Cover;
	protected string InitSpriteResource;
	/// <summary>
	/// Keys added through AddStoneMagic, without duplicates; every Init replaces it with an empty
	/// list.
	/// </summary>
	public List<string> StoneBuff;
	protected Transform trans;
	protected SpriteRenderer spriteRenderer;
	protected EventTriggerListener listener;
	protected LongPressEventTrigger longPress;
	protected GameObject SignGo;
	protected BoxCollider2D _collider;
	/// <summary>
	/// Captured on the first Init and restored on later ones, because the DESTORY branch of
	/// RefreshStone and FRAME walls set the collider size to zero.
	/// </summary>
	protected Vector2 _colliderSize;
	public bool isSign;
	protected TextMesh showTip;
	
	public abstract void SetFindPathScore();
	public abstract void OnPointerClick(PointerEventData eventData);
	public abstract void ChangeState(bool isBoom = false, bool isPick = false, bool isIsolate = false);
	
    public MPos Pos
    {
        get
        {
            return Data.Pos;
        }
    }
    /// <summary>
    /// 只有在逻辑层可以修改这个状态
    /// </summary>
    public StoneState State
    {
        get
        {
            return Data.State;
        }
        set
        {
            Data.State = value;
        }
    }
	
    /// <summary>
    /// 初始化方块
    /// </summary>
    /// <param name="stoneData"></param>
    /// <param name="map"></param>
    public virtual void Init(StoneData stoneData, MapBehaviour map)
    {
		// listener doubles as a first-run flag, so components are looked up only the first time
		// this object is initialised.
		if (listener == null)
		{
			listener = GetComponent<EventTriggerListener >();
			trans = transform;
			spriteRenderer = this.GetComponent<SpriteRenderer>();
			_collider = GetComponent<BoxCollider2D >();
			_colliderSize = _collider.size; // 后面destory的时候需要这个大小
		}
		if (longPress == null)
		{
			longPress = GetComponent<LongPressEventTrigger>();
		}
		_collider.size = _colliderSize;
		// 注册点击事件
		// A recycled stone may still hold its listeners, so each is removed before it is added.
		listener.onPointerClick.RemoveListener(OnPointerClick);
        listener.onPointerClick.AddListener(OnPointerClick);
		// 长按显示标记
		longPress.onLongPress.RemoveListener(OnLongPress);
		longPress.onLongPress.AddListener(OnLongPress);
		// A sign left over from earlier use is destroyed and isSign reset, so a reused tile starts
		// unmarked.
		if (SignGo != null)
			GameObject.Destroy(SignGo);
		SignGo = null;
        isSign = false;
		// 数据
		Data = stoneData;
		// 地图
		Map = map;
		// 刷新 AroundTip 状态
		Cover = Data.State != StoneState.UNCOVER;
		// 设置::方块的父对象为地图
		trans.SetParent(map.transform, false);
		// 设置位置
        trans.position = PosUtils.GetStonePos(stoneData.Pos, 1);
		// ---------- 刷新方块
		// 设置原始方块的图片
		SetInitSpriteResource();
		// 注册
		Map.RegisterStone(this, stoneData.Pos);
		// Data and Map are already set at this point, which SetInitSpriteResource (through
		// Map.Rand) and the SetFindPathScore overrides depend on.
		SetFindPathScore();
		
		// 怪物数据
		if (this is MonsterBehaviour)
		{
			// Boss-grade monsters take their fight data from BossMgr, with buffs chosen by
			// SweeperMgr's chapter boss; other monsters are looked up by class ID and level.
			MonsterData MData = (MonsterData)Data;
			
			// -- 更改战斗数据结构
			if (MData.Grade == Grade.BOSS)
			{
				Dbase bossData = BossMgr.Instance.GetChapterBoss(MData.ClassID);
				(this as MonsterBehaviour).FightData = new FightData(bossData, stoneData.Pos, 0, 0);
				
				// Boss 增益BUFF 
				string[] bossBuffs = BossMgr.Instance.GetBossBuffs(SweeperMgr.Instance.ChapterBoss);
				(this as MonsterBehaviour).FightData.buffs = new System.Collections.Generic.Dictionary<string, int>();
				
				foreach(string bufferName in bossBuffs)
				{
					(this as MonsterBehaviour).FightData.AddBuff(bufferName);
				}
				
			}
			else
			{
				// Level的判断: 因为怪物随着探索的程度，要发生改变
				Dbase monsterData = MonsterMgr.Instance.GetMonsterByClassId(MData.ClassID , MData.Level );
				(this as MonsterBehaviour).FightData = new FightData(monsterData, stoneData.Pos, 0, 0);
			}
			(this as MonsterBehaviour).FightData.dataType = FightDataType.MONSTER;
			(this as MonsterBehaviour).OnAliveEvent += SkillTriggerMgr.Instance.OnAliveEvent;

		}

		// RefreshStone runs last so the visuals reflect the data, map and buffs set above.
		StoneBuff = new List<string>();
		RefreshStone();
    }

    public virtual void Cleanup()
    {
		// 清空方块的ShowStone
		CleanShowTip();
		// 设置为废弃的方块
		Map.SetFindPathScore(Pos, Utils.COVER_FIND_PATH_SCORE);
		// The cell gets the cover score before the tile unregisters, so the map no longer treats
		// it by this tile's type.
		Map.UnregisterStone(Pos);
    }
	
	public void SetSpriteImage(string spriteName)
	{
		// 设置图片
		spriteRenderer.sprite = spriteName == null ? null : SpriteAtlasMgr.Instance.GetSprite(spriteName);
	}
	
	private void CleanShowTip()
	{
		if (showTip != null)
		{
			GameObject.Destroy(showTip.gameObject);
			showTip = null;
		}
	}

	public virtual void RefreshTips(int newValue)
	{
		// Values below 1 return without touching an existing tip, and monster tiles never show
		// one.
		if (newValue < 1)
			return;
		
		if (IsMonsterStone() == true)
			return;

		AssureShowTipGameObject();
        showTip.text = newValue.ToString();
	}
	
	protected TextMesh AssureShowTipGameObject()
    {
		if (showTip != null)
		{
			return showTip;
		}
		
		// The tip object is created on first use only and placed at the tile's bottom position.
		GameObject aroundTipPre  = Resources.Load("maps/blocks/aroundtip") as GameObject;
		GameObject showTipGo = Instantiate(aroundTipPre);
		showTipGo.transform.SetParent(transform);
		showTipGo.transform.position = PosUtils.GetButtomPos(Pos);
		
		showTip = showTipGo.GetComponent<TextMesh>();
		
		return showTip;
    }

	public void AddStoneMagic(string key)
	{
		if (StoneBuff.Contains(key))
			return;
		
		StoneBuff.Add(key);
	}

    /// <summary>
    /// 刷新
    /// </summary>
    /// <param name="isIsolate"></param>
    public virtual void RefreshStone(bool isIsolate = false)
    {
		// 因为炸弹伤害会导致挖开方块，所以这里直接判断数据
        if (Data.State != StoneState.UNCOVER && Cover == false)
        {
			// 第一次挖开方块
			Cover = true;
			// Runs only on the first transition away from UNCOVER, because Cover stays true until
			// the next Init.
			if (OnCoverEvent != null)
				OnCoverEvent(this);
			
			// isIsolate skips the break effect here and, in the COVERED branch, keeps the current
			// sprite.
			if (isIsolate == false)
			{
				// 之前检测状态的方法是放在这里的: UNCOVER 状态出现周围数字提示
				CombatMagic.PlayOnce(Utils.STONEBREAKMAGIC, transform.position);
			}
        }
		
		if (Data.State == StoneState.UNCOVER)
		{
            SetSpriteImage(InitSpriteResource);
		}
		else if (Data.State == StoneState.COVERED)
        {
			if (isIsolate == false)
			{
				// 去除自身的展示图片
            	SetSpriteImage(null);
			}
			// Leaving UNCOVER removes the sign and its long-press handler; Init adds the handler
			// back on reuse.
			if (SignGo != null)
			{
				GameObject.Destroy(SignGo);
				SignGo = null;
				longPress.onLongPress.RemoveListener(OnLongPress);
			}
        }
        else if (Data.State == StoneState.DESTORY)
        {
			// 点击事件 -- 数据层的更改
			listener.onPointerClick.RemoveListener(OnPointerClick);
			
			// 碰撞范围 -- 用于消除鼠标的交互
			_collider.size = Vector2.zero;
            
			// 刷新周围提示
			RefreshTips (Map.GetAroundTip(Data.Pos));
			
			// 设置图片
            SetSpriteImage(null);
						
			// A destroyed tile has no click handler or collider, so the long-press handler is
			// removed as well.
			if (SignGo != null)
			{
				GameObject.Destroy(SignGo);
				SignGo = null;
				longPress.onLongPress.RemoveListener(OnLongPress);
			}
        }
    }
	
	// 点击方块标记
	private void OnLongPress()
	{
		// 只能对未爆开的方块进行标记
		if (State != StoneState.UNCOVER)
			return;
		
		// Long press toggles the sign on and off, and only while the tile is still UNCOVER.
		if (isSign)
		{
			if (SignGo != null)
			{
				GameObject.Destroy(SignGo);
				SignGo = null;
			}
		}
		else
		{
			SignGo = new GameObject();
			SignGo.name = "SignTips";
			SpriteRenderer spriteRenderer = SignGo.AddComponent<SpriteRenderer>();
			ItweenUtils.SetParent(SignGo, gameObject);
			SignGo.transform.position = PosUtils.GetTopPos(Pos);
			spriteRenderer.sprite = SpriteAtlasMgr.Instance.GetSprite (Utils.SIGNTIPPATH);
		}
		
		isSign = !isSign;
	}

	/// <summary>
	///     初始化方块类型判断
	/// </summary>
	/// <returns></returns>
	public bool IsCommon()
	{
		return Data.IsCommonStone();
	}

	public bool IsFrame()
	{
		return Data.IsFrameStone();
	}

	public bool IsExitStone()
	{
		return Data.IsExitStone();
	}

	public bool IsShopStone()
	{
		return Data.IsShopStone();
	}

	public bool IsMonsterStone()
	{
		return Data.IsMonsterStone();
	}

	public bool IsItemStone()
	{
		return Data.IsItemStone();
	}

	public bool IsDoorStone()
	{
		return Data.IsDoorStone();
	}

	public bool IsWallStone()
	{
		return Data.IsWallStone();
	}

	public bool IsStoneStone()
	{
		return Data.IsStoneStone();
	}
	
	public bool IsUseMagnifier()
	{
		return Data.IsUseMagnifier();
	}

    /// <summary>
    /// 设置原始方块的原始精灵
    /// </summary>
    protected virtual void SetInitSpriteResource()
    {
        // Draws from the map's own Rand, so the choice follows that generator's sequence.
        InitSpriteResource = Utils.CommonResources[Map.Rand.Next(Utils.CommonResources.Length)];
    }

    #region 静态方法

    public static void Create(StoneData stoneData, MapBehaviour mapBehaviour)
    {
        GameObject gameObject;
        //---------------- 墙
        if (stoneData is WallData)
        {
            gameObject = Instantiate(Resources.Load("maps/blocks/wall")) as GameObject;
        }
        //---------------- 普通
        else if (stoneData is CommonData)
        {
            gameObject = Instantiate(Resources.Load("maps/blocks/common")) as GameObject;
        }
        //---------------- 道具 
        else if (stoneData is ItemData)
        {
            gameObject = Instantiate(Resources.Load("maps/blocks/item")) as GameObject;
        }
        //---------------- 怪物
        else if (stoneData is MonsterData)
        {
            gameObject = Instantiate(Resources.Load("maps/blocks/monster")) as GameObject;
        }
        //---------------- 出口
        else if (stoneData is ExitData)
        {
            gameObject = Instantiate(Resources.Load("maps/blocks/exit")) as GameObject;
        }
        //---------------- 商店
        else if (stoneData is ShopData)
        {
            gameObject = Instantiate(Resources.Load("maps/blocks/shop")) as GameObject;
        }
        else
        {
            // Any other StoneData type trips the assertion and creates no object.
            AssertX.CheckCondition(false);
            return; //返回避免编译器报错
        }


        gameObject.name = string.Format("内块:{0}", stoneData);


        // The prefab's StoneBehaviour subclass receives Init, so that type's overrides apply.
        var stoneBlock = gameObject.GetComponent<StoneBehaviour>();
        stoneBlock.Init(stoneData, mapBehaviour);
    }
	
	#endregion
}

// 墙
[DisallowMultipleComponent]
public class WallBehaviour : StoneBehaviour
{
	private WallData WallData
	{
		get
		{
			return (WallData)Data;
		}
	}
	
    public WallType SubType
    {
        get
        {
            return ((WallData)Data).SubType;
        }
    }
	
	public override void Init (StoneData stoneData, MapBehaviour map)
	{
		base.Init(stoneData, map);
		
		// base.Init restored the cached collider size first, so FRAME walls must zero it again to
		// take no pointer input.
		if(SubType == WallType.FRAME)
		{
			_collider.size = new Vector2(0, 0);
		}
		
	}
	
    public override void SetFindPathScore()
    {
		// Checks run in order, so a FRAME wall stays unreachable even after a bomb destroys it;
		// other destroyed walls get the cover score; STONE and DOOR walls get the door score; all
		// remaining walls are obstacles.
		if (SubType == WallType.FRAME)
        {
            Map.SetFindPathScore(Pos, Utils.UNREACHED_FIND_PATH_SCORE);
        }
        else if (State == StoneState.DESTORY)
        {
            Map.SetFindPathScore(Pos, Utils.COVER_FIND_PATH_SCORE);
        }
        else if (SubType == WallType.STONE || SubType == WallType.DOOR)
        {
            Map.SetFindPathScore(Pos, Utils.DOOR_FIND_PATH_SCORE);
        }
        else
        {
            Map.SetFindPathScore(Pos, Utils.OBSTACLE_FIND_PATH_SCORE);
        }
	}

	public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
	{
		// Clicks are ignored while the "fight" busy state is set.
		if (BusyMgr.Instance.CheckBusyState("fight"))
		{
			return;
		}
		if (Data == null || Data.State == StoneState.DESTORY)
		{
			return;
		}
		// Only DOOR walls pass clicks on to SweeperMgr.
		if (WallData.SubType == WallType.DOOR)
		{
			SweeperMgr.Instance.ProcessClickStone(this);
		}
	}

	public override void ChangeState(bool isBoom = false, bool isPick = false, bool isIsolate = false)
    {
        // A bomb destroys any wall subtype not yet destroyed, a pick destroys only STONE walls,
        // and a call with neither flag changes nothing.
        if (isBoom)
        {
            if (State == StoneState.DESTORY)
            {
                return;
            }
            State = StoneState.DESTORY;
        }
        else if (isPick)
        {
            if (SubType != WallType.STONE || State == StoneState.DESTORY)
            {
                return;
            }

            State = StoneState.DESTORY;
        }
		else
		{
			return;
		}

        // Reached only after a real state change, so the path score and visuals are updated
        // together.
        SetFindPathScore();
        RefreshStone(isIsolate);
    }

	public override void RefreshStone(bool isIsolate = false)
	{
		base.RefreshStone(isIsolate);
	}

	/// <summary>
	/// 设置原始方块的原始精灵
	/// </summary>
	protected override void SetInitSpriteResource()
	{
		// FRAME walls get no initial sprite; the other subtypes pick at random from their arrays
		// using the map's Rand.
		switch (SubType)
		{
			case WallType.DOOR:
				InitSpriteResource = Utils.DoorResources[Map.Rand.Next(Utils.DoorResources.Length)];
				break;
			case WallType.FRAME:
				InitSpriteResource = null;
				break;
			case WallType.STONE:
				InitSpriteResource = Utils.StoneResources[Map.Rand.Next(Utils.StoneResources.Length)];
				break;
			default:
				InitSpriteResource = Utils.WallResources[Map.Rand.Next(Utils.WallResources.Length)];
				break;
		}
	}
}

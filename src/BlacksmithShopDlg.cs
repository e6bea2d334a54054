/*
 * Runs an equipment strengthening dialog with two slots. The waiting slot holds the item to be
 * upgraded and the material slot holds the item spent on it. Init looks up the UI outlets, wires
 * the tab, buttons and list-view callbacks, then fills the worn-equipment boxes and the bag list.
 * Placing or removing an item goes through SetWaitingEquip, SetMaterialEquip, TakeOffWaiting or
 * TackOffMateria, and each of them re-runs RefreshBodyEquip, RefreshBagItem and RefreshSuccessRate
 * so that slotted items drop out of both lists. The shared state is waitintEquip and materiaEquip,
 * and OnStrength later reads cost and success rate back from the texts those refreshes wrote.
 */
using System;
using System.Collections.Generic;
using Mars;
using Mars.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using DragonBones;

public class BlacksmithShopDlg : DlgBehaviour {

    private	UITabBehavious									PageTab								;
	private	ListViewEx											ItemsPanel							;
    private Text CostText;
    private Text SuccessText;

    private Text BeforeText;
    private Text BeforeAttrsText;

    private Text AfterText;
    private Text AfterAttrsText;

    private Button StrenghButton;

    private Text WLevelText;
    private Text WStrengthLevelText;
    private Image WItemImage;
    private Image WQuilityImage;

    private Text SLevelText;
    private Text SStrengthLevelText;
    private Image SItemImage;
    private Image SQuilityImage;

    private Button CloseButton;
    private UnityArmatureComponent SuccessMagic;

    private List<Dbase> equipsList;
    private List<Dbase> itemsList;

    public Dbase waitintEquip;//需要放入的装备
    public Dbase materiaEquip;//材料装备

    public ScrollRect scrollRect;

    private Transform LeftEquip;
    private Transform RightEquip;
    /// <summary>
    /// Maps a panel key, "left" or "right", to a map from child index to equipment type.
    /// InitEquipPosition fills it and GetEquipPanelIndex searches it.
    /// </summary>
    private Dictionary<string, Dictionary<int, int>> posDict;

    public Transform WaitingItemPanel;
    public Transform StrengthItemPanel;

    protected override DlgBehaviour.MaskType GetMaskType()
    {
        return DlgBehaviour.MaskType.All;
    }

    protected override bool HasOpenedEffectOfDlg()
    {
        return true;
    }

    public override void Init()
    {
        CostText = GetOutlet<Text>("CostText");
        AfterText = GetOutlet<Text>("AfterText");
        BeforeText = GetOutlet<Text>("BeforeText");
        SuccessText = GetOutlet<Text>("SuccessText");
        AfterAttrsText = GetOutlet<Text>("AfterAttrsText");
        BeforeAttrsText = GetOutlet<Text>("BeforeAttrsText");
        StrenghButton = GetOutlet<Button>("StrenghButton");
        ItemsPanel = GetOutlet<ListViewEx>("ItemsPanel");
        PageTab = GetOutlet<UITabBehavious>("PageTab");
        WLevelText = GetOutlet<Text>("WLevelText");
        WItemImage = GetOutlet<Image>("WItemImage");
        WQuilityImage = GetOutlet<Image>("WQuilityImage");
        WStrengthLevelText = GetOutlet<Text>("WStrengthLevelText");
        SLevelText = GetOutlet<Text>("SLevelText");
        SItemImage = GetOutlet<Image>("SItemImage");
        SQuilityImage = GetOutlet<Image>("SQuilityImage");
        SStrengthLevelText = GetOutlet<Text>("SStrengthLevelText");
        CloseButton = GetOutlet<Button>("CloseButton");
        SuccessMagic = GetOutlet<UnityArmatureComponent>("SuccessMagic");
        WaitingItemPanel = GetOutlet<Transform>("WaitingItemPanel");
        StrengthItemPanel = GetOutlet<Transform>("StrengthItemPanel");
        LeftEquip = GetOutlet<Transform>("LeftEquip");
        RightEquip = GetOutlet<Transform>("RightEquip");

        // Stays hidden until OnStrength shows it after a successful strengthen.
        GameObjectUtils.SetActiveEx(SuccessMagic.gameObject, false);

        StrenghButton.onClick.AddListener(OnStrength);

        scrollRect = ItemsPanel.GetComponent<ScrollRect>();

        // Must run before RefreshBodyEquip, because GetEquipPanelIndex iterates posDict.
        InitEquipPosition();

        AddListenerToButtons();

        InitCenterPanel();

        RefreshBodyEquip();

        // Registers the list-view callbacks so they are in place when RefreshBagItem assigns
        // ItemsPanel.Data.
        InitBagItemsListView();

        // A ScrollRect vertical position of 1 is the top, so the bag list opens scrolled to its
        // start.
        RefreshBagItem(1);
    }

    private void AddListenerToButtons()
    {
        // Only tab 0 is usable; any higher index shows a tip and snaps the tab back to 0.
        PageTab.RegisterClickEvent((index) => {
            if (index>0)
            {
                TipsMgr.Instance.ShowSmallTip("功能未开启");
                PageTab.SetIndex(0);
            }
        });
    }

    /// <summary>
    /// Runs only when CheckStrengthCondition passes. Cost and rate are parsed from the displayed
    /// texts, so RefreshCost and RefreshSuccessRate must already reflect the current pair of items.
    /// </summary>
    void OnStrength()
    {
        if (CheckStrengthCondition())
        {
            int cost = int.Parse(CostText.text);
            // For example, "35%" splits at '%' into "35", which parses as 35.
            string val = SuccessText.text.Split('%')[0];
            float successRate = float.Parse(val);
            
            // StrengthEquip receives the parsed cost, the rate and both slot records, and its
            // result chooses between the animation and a failure tip. The main dialog is refreshed
            // in both cases.
            bool success = PlayerMgr.Instance.StrengthEquip(cost, successRate, waitintEquip, materiaEquip);
            MainDlg.Instance.RefreshDlg();
            if (success)
            {
                GameObjectUtils.SetActiveEx(SuccessMagic.gameObject, true);
                SuccessMagic.transform.localScale = new Vector3(30, 30, 30);
                // Plays the DragonBones animation "newAnimation" once.
                SuccessMagic.animation.Play("newAnimation",1);
            }
            else
            {
                TipsMgr.Instance.ShowSmallTip("强化失败！");
            }

            // Runs after success or failure alike, so the material slot is emptied and the waiting
            // item reloaded with its new level.
            RefreshStrength();
        }
    }

    /// <summary>
    /// Checks in this order: waiting slot filled, strength level below 5, material slot filled,
    /// material quality at least the waiting item's, money at least the cost. The first check that
    /// fails shows a tip and returns false. The level comes from EquipmentMgr because the
    /// waitintEquip record holds only isBag, position and quality.
    /// </summary>
    bool CheckStrengthCondition()
    {
        if (waitintEquip == null)
        {
            TipsMgr.Instance.ShowSmallTip("请放入强化的装备！");
            return false;
        }

        Dbase weqInfo = EquipmentMgr.Instance.GetEquipInfo(waitintEquip.QueryBoolean("isBag"), waitintEquip.QueryInt("position"));
        int level = weqInfo.QueryInt("strengthLevel");

        if (level >= 5)
        {
            TipsMgr.Instance.ShowSmallTip("已达最高强化等级");
            return false;
        }

        if (materiaEquip == null)
        {
            TipsMgr.Instance.ShowSmallTip("请放入材料的装备！");
            return false;
        }
        // A waiting quality of 3 with material quality 2 is rejected; equal qualities pass.
        if (waitintEquip.QueryInt("quality")> materiaEquip.QueryInt("quality") )
        {
            TipsMgr.Instance.ShowSmallTip("请放入同品阶及以上的材料装备！");
            return false;
        }

        int money = Player.Curr.Profile.Money;
        int cost = int.Parse(CostText.text);

        if (money<cost)
        {
            TipsMgr.Instance.ShowSmallTip("金币不足！");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Clears materiaEquip before SetWaitingEquip so that the rebuild no longer hides the spent
    /// item and the rate falls back to 0%. It relies on waitintEquip being set, which OnStrength
    /// ensures by calling it only after the checks pass.
    /// </summary>
    void RefreshStrength()
    {
        materiaEquip = null;
        SetWaitingEquip(waitintEquip.QueryBoolean("isBag"), waitintEquip.QueryInt("position"));
        SLevelText.text = string.Empty;
        SStrengthLevelText.text = string.Empty;
        SItemImage.gameObject.SetActive(false);
        SQuilityImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts CostText at "0" and SuccessText at "0%", which keeps both parseable. Clicking the
    /// waiting icon empties the waiting slot, and clicking the material icon empties the material
    /// slot.
    /// </summary>
    private void InitCenterPanel()
    {
        
        CostText.text = "0";
        AfterText.text = string.Empty;
        WLevelText.text = string.Empty;
        SLevelText.text = string.Empty;
        BeforeText.text = string.Empty;
        SuccessText.text = "0%";
        AfterAttrsText.text = string.Empty;
        BeforeAttrsText.text = string.Empty;
        WStrengthLevelText.text = string.Empty;
        SStrengthLevelText.text = string.Empty;
        SItemImage.gameObject.SetActive(false);
        WItemImage.gameObject.SetActive(false);
        SQuilityImage.gameObject.SetActive(false);
        WQuilityImage.gameObject.SetActive(false);


        WItemImage.GetComponent<EventTriggerListener>().onPointerClick.AddListener((a) => {
            TakeOffWaiting();
        });

        SItemImage.GetComponent<EventTriggerListener>().onPointerClick.AddListener((a) => {
            TackOffMateria();
        });
    }

    private void InitBagItemsListView()
    {
        ItemsPanel.onCreateItem += OnCreateEquip;
        ItemsPanel.onDisposeItem += OnDisposeItem;
        ItemsPanel.onGetItemName += OnGetName;
        ItemsPanel.onRefreshItem += OnRefreshEquipData;
    }

    /// <summary>
    /// Rebuilds the bag list from Player.Curr.Prop, keeping only props of Type 1 that are not in a
    /// slot. Callers other than Init pass the current scroll position so the list does not jump.
    /// </summary>
    public void RefreshBagItem(float vPos=1)
    {
        bool isBag = true;
        itemsList = new List<Dbase>();

        foreach (var item in Player.Curr.Prop)
        {
            Prop prop = (Prop) item.Value;
            if (prop.Type == 1)
            {
                // The Prop key is the bag position; it is parsed to compare with slot positions,
                // while the record keeps it as its raw key.
                if (!CheckInStrength(isBag, int.Parse(item.Key)))
                {
                    Dbase newItemInfo = new Dbase //重新定义一个数据结构，用来储存背包的装备
					{
                        { "isBag",isBag },
                        { "position", item.Key },
                        { "amount", prop.Amount },
                        { "classId",prop.ClassID },
                        { "quality",prop.Extre.QueryInt("quality")},
                        { "strengthLevel", prop.Extre.QueryInt("strengthLevel") }
                    };
                    itemsList.Add(newItemInfo);
                }
            }
        }

        // Sorts so that the highest bag position comes first.
        itemsList.Sort(CompareByPos);
     
        ItemsPanel.Data = itemsList;
        scrollRect.verticalNormalizedPosition = vPos;
    }

    /// <summary>
    /// Compares y against x, giving descending order: positions 2 and 7 are sorted as 7, 2.
    /// </summary>
    int CompareByPos(Dbase x, Dbase y)
    {
        int xPos = int.Parse(x.QueryString("position"));
        return int.Parse(y.QueryString("position")).CompareTo(xPos);
    }

    /// <summary>
    /// Uses the chapter's equipment while SweeperMgr is playing, otherwise the player's own. Each
    /// item is shown in the box chosen by its type, and the box is disabled when that item sits in
    /// a slot.
    /// </summary>
    void RefreshBodyEquip()
    {
        Dictionary<string, object> equips = new Dictionary<string, object>();
        if (SweeperMgr.Instance.IsPlaying)
        {
            equips = Player.Curr.ChapterData.Equips;
        }
        else
        {
            equips = Player.Curr.Equipments.GetReadOnlyDbase();
        }
        if (equips == null) return;
        bool isBag = false;

        foreach (var item in equips)
        {
            Dbase equipInfo = (Dbase) item.Value;
            int type = equipInfo.QueryInt("type");
           
            GameObject equipGo = GetEquipGoPosition(type);
            EquipBoxCtrl equipBox = equipGo.GetComponent<EquipBoxCtrl>();
            if (equipBox != null)
            {
                equipBox.RefreshData(equipInfo);
            }

            // Worn items pass isBag false and their type as the position, so they match slot
            // records created with those values.
            if (!CheckInStrength(isBag, type))
            {
                equipBox.SetEquipActive(true);
            }
            else
            {
                equipBox.SetEquipActive(false);
            }
        }

    }

    /// <summary>
    /// 根据装备类型，转成在身体装备中的位置
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    GameObject GetEquipGoPosition(int type)
    {
        int index;
        GameObject target=null;

        // A type missing from posDict gives index -1 and a null result. Type 4, for example,
        // resolves to "left" index 2, which is LeftEquip child 2.
        string position = GetEquipPanelIndex(type, out index);
        if (index<0)
        {
            return target;
        }

        switch (position)
        {
            case "left":
                target = LeftEquip.GetChild(index).gameObject;
                break;
            case "right":
                target = RightEquip.GetChild(index).gameObject;
                break;
        }
        return target;
    }

    /// <summary>
    /// Left children 0 to 2 hold types 2, 3 and 4; right children 0 to 2 hold types 5, 6 and 1.
    /// </summary>
    void InitEquipPosition()
    {
        posDict = new Dictionary<string, Dictionary<int, int>>()
        {
            {"left",new Dictionary<int, int>()
                    {
                        {0,2 },
                        {1,3 },
                        {2,4 },
                    }
            },
            {"right",new Dictionary<int, int>()
                    {
                        {0,5 },
                        {1,6 },
                        {2,1 }
                    }
            }
        };
    }

    /// <summary>
    /// Searches both maps for the first entry whose value equals type and returns its panel key and
    /// child index. With no match it returns an empty string and -1; type 1, for example, yields
    /// "right" and 2.
    /// </summary>
    string GetEquipPanelIndex(int type,out int index)
    {
        string equipPanel=string.Empty;
        index = -1;

        foreach (var pos in posDict)
        {
            foreach (var typeVal in pos.Value)
            {
                if (typeVal.Value == type)
                {
                    equipPanel = pos.Key;
                    index = typeVal.Key;
                    return equipPanel;
                }
            }
        }
        return equipPanel;
    }

    /// <summary>
    /// A null info clears the preview. Otherwise it shows attributes at the current level and,
    /// below the cap of 5, at the next level.
    /// </summary>
    void RefreshStrengthContetn(Dbase info=null)
    {
        if (info == null)
        {
            AfterText.text = string.Empty;
            BeforeText.text= string.Empty;
            AfterAttrsText.text = string.Empty;
            BeforeAttrsText.text= string.Empty;
            return;
        }

        int level = info.QueryInt("strengthLevel");

        string beforeVal = GetAttrContent(info.QueryString("baseAttributes"), level);
        BeforeAttrsText.text = beforeVal;
        BeforeText.text = string.Format("装备强化{0}级", level);

        if (level < 5)
        {
            string afterVal = GetAttrContent(info.QueryString("baseAttributes"), level + 1);
            AfterAttrsText.text = afterVal;
            AfterText.text = string.Format("装备强化{0}级", level + 1);
        }
        else
        {
            AfterText.text = "最高强化等级！";
            AfterAttrsText.text = string.Empty;
        }
    }

    /// <summary>
    /// Cost is the next level's strengthen cost times the waiting item's level read from
    /// WLevelText. If GetEquipStrengthCost(3) returned 100 for an item of level 12, the text would
    /// be "1200". With no waiting item, or at level 5, it shows "0".
    /// </summary>
    void RefreshCost(int strengthLevel=0)
    {
        if (waitintEquip!=null && strengthLevel<5 )//当强化等级达到最高等级时就不会显示继续扣除的强化费用
        {

            int cost = EquipmentMgr.Instance.GetEquipStrengthCost(strengthLevel+1);
            // SetWaitingEquip writes WLevelText before calling this, so the parse sees the new
            // item's level.
            int wLevel = int.Parse(WLevelText.text);

            CostText.text = (cost * wLevel).ToString();
        }
        else
        {
            CostText.text =  "0";
        }
    }

    /// <summary>
    /// Needs both slots filled and the waiting item below level 5; otherwise the rate shows 0%.
    /// </summary>
    void RefreshSuccessRate()
    {
        if (CheckEquipsReady())
        {
            bool isBag = waitintEquip.QueryBoolean("isBag");
            int position = waitintEquip.QueryInt("position");
            Dbase equip = EquipmentMgr.Instance.GetEquipInfo(isBag, position);
            int level = equip.QueryInt("strengthLevel");

            if (level <5)
            {
                int rateLevel = int.Parse(WLevelText.text);
                int rateLevel2 = int.Parse(SLevelText.text);

                // A level of 1 counts as 0 on either side. Waiting level 10 with material level 1
                // gives 10, and 10 with 12 gives -2. The total is passed to GetStrengthRate along
                // with the next strength level.
                int total = (rateLevel == 1 ? 0 : rateLevel) - (rateLevel2 == 1 ? 0 : rateLevel2);

                float rate = EquipmentMgr.Instance.GetStrengthRate(level + 1, total);
                SuccessText.text = string.Format("{0}%", rate);
                return;
            }
        }
        SuccessText.text = string.Format("{0}%", 0);
    }

    /// <summary>
    /// Fills the waiting slot's icon, quality frame, level and "+n" strength label. It stores the
    /// reduced record before the refreshes, so CheckInStrength already hides the item when the
    /// lists rebuild.
    /// </summary>
    public void SetWaitingEquip(bool isBag,int position)
    {
        Dbase equipInfo = EquipmentMgr.Instance.GetEquipInfo(isBag, position);
        if (equipInfo == null) return;

        int quality = equipInfo.QueryInt("quality");
        int strengthLevel = equipInfo.QueryInt("strengthLevel");
        string qualityImage = EquipmentMgr.GetQualityImage(quality);

        WItemImage.gameObject.SetActive(true);
        WQuilityImage.gameObject.SetActive(true);

        WLevelText.text = equipInfo.QueryInt("level").ToString();
        WItemImage.sprite = SpriteAtlasMgr.Instance.GetSprite(equipInfo.QueryString("classId"));
        WQuilityImage.sprite = SpriteAtlasMgr.Instance.GetSprite(qualityImage);
        WStrengthLevelText.text = strengthLevel>0? string.Format("+{0}", strengthLevel):string.Empty;

        // Only isBag, position and quality are kept; strength level is re-read through
        // EquipmentMgr when needed.
        waitintEquip = new Dbase()
        {
            {"isBag", isBag },
            {"position",position },
            {"quality",quality }
        };

        RefreshCost(strengthLevel);

        RefreshBodyEquip();
        RefreshBagItem(scrollRect.verticalNormalizedPosition);
        RefreshSuccessRate();
        RefreshStrengthContetn(equipInfo);

    }

    /// <summary>
    /// Works like SetWaitingEquip for the material slot but leaves cost and the attribute preview
    /// alone, since those depend only on the waiting item.
    /// </summary>
    public void SetMaterialEquip(bool isBag, int position)
    {
        Dbase equipInfo = EquipmentMgr.Instance.GetEquipInfo(isBag, position);
        if (equipInfo == null) return;

        int quality = equipInfo.QueryInt("quality");
        int strengthLevel = equipInfo.QueryInt("strengthLevel");
        string qualityImage = EquipmentMgr.GetQualityImage(quality);
        SItemImage.gameObject.SetActive(true);
        SQuilityImage.gameObject.SetActive(true);

        SLevelText.text = equipInfo.QueryInt("level").ToString();
        SItemImage.sprite = SpriteAtlasMgr.Instance.GetSprite(equipInfo.QueryString("classId"));
        SQuilityImage.sprite = SpriteAtlasMgr.Instance.GetSprite(qualityImage);
        SStrengthLevelText.text = strengthLevel > 0 ? string.Format("+{0}", strengthLevel) : string.Empty;
		materiaEquip = new Dbase()
		{
		    {"isBag", isBag },
		    {"position",position },
		    {"quality",quality }
		};

		RefreshBodyEquip();
        RefreshBagItem(scrollRect.verticalNormalizedPosition);
        RefreshSuccessRate();
    }

    /// <summary>
    /// Empties the waiting slot and removes the icon's drag listeners, keeping the click listener
    /// added in InitCenterPanel. RefreshCost with its default gives "0", and the preview is
    /// cleared.
    /// </summary>
    void TakeOffWaiting()
    {
        waitintEquip = null;
        WLevelText.text = string.Empty;
        WStrengthLevelText.text = string.Empty;
        WItemImage.gameObject.SetActive(false);
        WQuilityImage.gameObject.SetActive(false);
        WaitingItemPanel.localScale=Vector3.one;
        EventTriggerListener listener =
            WItemImage.GetComponent<EventTriggerListener>();
        listener.onBeginDrag.RemoveAllListeners();
        listener.onDrag.RemoveAllListeners();
        listener.onEndDrag.RemoveAllListeners();

        RefreshCost();
        RefreshBodyEquip();
        RefreshBagItem(scrollRect.verticalNormalizedPosition);
        RefreshSuccessRate();
        RefreshStrengthContetn();
    }

    /// <summary>
    /// Empties the material slot the same way; cost and preview stay as they are because they do
    /// not depend on the material.
    /// </summary>
    void TackOffMateria()
    {
        materiaEquip = null;
        SLevelText.text = string.Empty;
        SStrengthLevelText.text = string.Empty;
        SItemImage.gameObject.SetActive(false);
        SQuilityImage.gameObject.SetActive(false);

        StrengthItemPanel.localScale = Vector3.one;
        EventTriggerListener listener =
            SItemImage.GetComponent<EventTriggerListener>();
        listener.onBeginDrag.RemoveAllListeners();
        listener.onDrag.RemoveAllListeners();
        listener.onEndDrag.RemoveAllListeners();

        RefreshBodyEquip();
        RefreshBagItem(scrollRect.verticalNormalizedPosition);
        RefreshSuccessRate();
    }

    /// <summary>
    /// baseAttributes is a comma-separated list of "name/value" pairs, and empty entries are
    /// skipped. Each value is multiplied by 1 + strengthLevel × STRENGTHLEVELADD and truncated.
    /// With a factor of 0.1, "a/100" at level 2 gives 120, labelled through EquipmentMgr.NameDict.
    /// </summary>
    string GetAttrContent(string baseAttributes,int strengthLevel)
    {
        string val = string.Empty;
        string[] arrAtts = baseAttributes.Split(',');
        foreach (string str in arrAtts)
        {
            if (!string.IsNullOrEmpty(str))
            {
                string[] attr = str.Split('/');
                int sum = (int) (int.Parse(attr[1]) * (1 + strengthLevel*Utils.STRENGTHLEVELADD));
                string valueText = string.Format("{0}:+{1}\n", EquipmentMgr.NameDict[attr[0]], sum);
                val += valueText;
            }
        }
        return val;
    }

    /// <summary>
    /// Returns true when (isBag, position) matches the waiting or the material record. Because
    /// isBag must also match, bag position 3 and worn type 3 never collide.
    /// </summary>
    bool CheckInStrength(bool isBag,int position)
    {
        bool isTrue = false;

        if (waitintEquip != null)
        {
            if (waitintEquip.QueryBoolean("isBag") == isBag)
            {
                isTrue = waitintEquip.QueryInt("position") == position;
                if (isTrue)
                {
                    return true;
                }
            }
        }
        if (materiaEquip != null)
        {
            if (materiaEquip.QueryBoolean("isBag") == isBag)
            {
                isTrue = materiaEquip.QueryInt("position") == position;
                if (isTrue)
                {
                    return true;
                }
            }
        }


        return isTrue;
    }

    bool CheckEquipsReady()
    {
        return waitintEquip!=null && materiaEquip != null;
    }

    #region 关于equipmentbag的ListView方法
    /// <summary>
    /// The list-view callbacks create an ItemBox instance per row, destroy rows, name each row by
    /// classId, and fill rows through ItemBoxCtrl.
    /// </summary>
    GameObject OnCreateEquip()
    {
        GameObject prefab = LoadPrefab("ItemBox");
        return GameObject.Instantiate(prefab);
    }

    void OnDisposeItem(GameObject go)
    {
        GameObject.Destroy(go);
    }

    string OnGetName(object obj)
    {
        Dbase data = (Dbase) obj;
        return data.QueryString("classId");
    }

    void OnRefreshEquipData(GameObject go, object data)
    {
       // Casting a null object gives null, so empty rows are skipped.
       Dbase itemData = (Dbase) data;
       if (itemData == null) return;

        ItemBoxCtrl itemBoxCtrl = go.GetComponent<ItemBoxCtrl>();
        if (null != itemBoxCtrl)
        {
            itemBoxCtrl.RefreshData(itemData);
        }
    
    }

    
    #endregion
}

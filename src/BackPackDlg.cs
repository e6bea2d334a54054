/*
 * A backpack dialog that lists the player's items, shows worn gear in slot boxes, and displays the
 * hero's stats and combat power. Init fetches the UI outlets, builds the slot map, binds the list
 * view callbacks, fills the item list and the worn gear, then subscribes to two event channels
 * whose handlers refresh the list or the stats. Cleanup unsubscribes those same two handlers.
 * Items, worn gear, level and exp come from chapter data while SweeperMgr reports it is playing,
 * otherwise from the player's stored data. posDict turns an equipment type into a panel and child
 * index, and placing, wearing and taking off gear all find their slot through it.
 */
using Mars.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BackPackDlg : DlgBehaviour
{
    #region sub ui var
    private Transform LeftEquip;
    private Transform RightEquip;
    private Transform DownEquip;

    private Text LevelText;
    private Text LifeText;
    private Text ManaText;
    private Text ExpText;
    private Image LifeImage;
    private Image ManaImage;
    private Image ExpImage;

    private Transform HeroSprite;

    /// <summary>
    /// Maps a panel key (LEFT, RIGHT or DOWN) to a table of child index to equip type; lookups
    /// search it in reverse, from type to panel and index.
    /// </summary>
    private Dictionary<string, Dictionary<int, int>> posDict;

    private Text CombatValueText;
    private Text AttackValueText;
    private Text DefendValueText;
    private Text CritValueText;
    private Text DodgeValueText;
    private Text PenetValueText;
    private Text HitrateValueText;
    private Text TenacValueText;
    private Text RealInjueValueText;
    

    private Text FireText;
    private Text LandText;
    private Text WaterText;
    private Text WindText;

    private Text FireDefendText;
    private Text LandDefendText;
    private Text WaterDefendText;
    private Text WindDefendText;

    private Button DeleteButton;
    private Button ButtonA;
    private Button ButtonB;
    private Button ButtonC;
    #endregion

    /// <summary>
    /// 左边列表
    /// </summary>
    public Transform ShowEquipPanel;

    /// <summary>
    /// 装备背包发
    /// </summary>
    public ListViewEx EquipmentsPanel;
    public ScrollRect scrollRect;
    /// <summary>
    /// 0 shows every item; any other value is the tab index, compared directly with each item's
    /// "type".
    /// </summary>
    private int ItemType = 0;
    private UITabBehavious TypeItemTab;
    /// <summary>
    /// Rebuilt on each RefreshBagItem, then replaced by its sorted copy, which is what the list
    /// view receives.
    /// </summary>
    public List<Dbase> propList;
    public const string LEFT = "left";
    public const string RIGHT = "right";
    public const string DOWN = "down";

    /// <summary>
    /// Both handlers are kept in fields so Cleanup can pass the very same delegate instances to
    /// UnsubscribeEventChannel.
    /// </summary>
    private EventHandler attrHandle;
    private EventHandler itemHandle;

    protected override MaskType GetMaskType()
    {
        return MaskType.All;
    }

    protected override bool HasOpenedEffectOfDlg()
    {
        return true;
    }

    #region override代码
    public override void Init()
    {
        // 获取在Inspector面板中查看UI组件中的对象
        GetUIOutlet();

        // posDict must exist before InitEquipPosition fills it, and scrollRect before
        // RefreshBagItem sets its scroll position.
        posDict = new Dictionary<string, Dictionary<int, int>>();
        scrollRect = EquipmentsPanel.GetComponent<ScrollRect>();

        // 初始化装备位置字典
        InitEquipPosition();

        //初始化背包列表
        InitBagListView();

        // 刷新背包列表
        RefreshBagItem();

        // 初始化装备身上装备
        InitBodyEquip();

        // 背包物品属性变化
        attrHandle = args =>
        {
            // Stats are redrawn from the current fight data whenever "RefreshAttrbite" is raised.
            RefreshHeroData();
            return true;
        };

        itemHandle = args =>
        {
            // Passes the current scroll position so the list stays where the player left it after
            // an item change.
            RefreshBagItem(scrollRect.verticalNormalizedPosition);
            return true;
        };

        // 订阅事件 刷新背包列表 刷新属性
        EventSystem.Instance.SubscribeEventChannel("RefreshItem", itemHandle);
        EventSystem.Instance.SubscribeEventChannel("RefreshAttrbite", attrHandle);

        // Runs after GetUIOutlet, since it writes into the Text and Image outlets.
        RefreshHeroData();
        // button点击事件
        AddListenerToButtons();

    }

    public override void Cleanup()
    {
        EventSystem.Instance.UnsubscribeEventChannel("RefreshItem", itemHandle);
        EventSystem.Instance.UnsubscribeEventChannel("RefreshAttrbite", attrHandle);
    }

    #endregion

    #region private funcs
    /// <summary>
    /// Each outlet is found by its name string, so renaming an object in the prefab breaks the
    /// matching lookup.
    /// </summary>
    void GetUIOutlet()
    {
        LeftEquip = GetOutlet<Transform>("LeftEquip");
        RightEquip = GetOutlet<Transform>("RightEquip");
        DownEquip = GetOutlet<Transform>("DownEquip");
        HeroSprite = GetOutlet<Transform>("HeroSprite");
        LifeImage = GetOutlet<Image>("LifeImage");
        ManaImage = GetOutlet<Image>("ManaImage");
        ExpImage = GetOutlet<Image>("ExpImage");
        LevelText = GetOutlet<Text>("LevelText");
        LifeText = GetOutlet<Text>("LifeText");
        ManaText = GetOutlet<Text>("ManaText");
        ExpText = GetOutlet<Text>("ExpText");

        DodgeValueText = GetOutlet<Text>("DodgeValueText");
        CombatValueText = GetOutlet<Text>("CombatValueText");
        AttackValueText = GetOutlet<Text>("AttackValueText");
        DefendValueText = GetOutlet<Text>("DefendValueText");
        CritValueText = GetOutlet<Text>("CritValueText");
        PenetValueText = GetOutlet<Text>("PenetratedValueText");
        HitrateValueText = GetOutlet<Text>("HitrateValueText");
        TenacValueText = GetOutlet<Text>("TenacityValueText");
        RealInjueValueText = GetOutlet<Text>("RealInjueValueText");

        FireText = GetOutlet<Text>("FireText");
        LandText = GetOutlet<Text>("LandText");
        WaterText = GetOutlet<Text>("WaterText");
        WindText = GetOutlet<Text>("WindText");

        FireDefendText = GetOutlet<Text>("FireDefendText");
        LandDefendText = GetOutlet<Text>("LandDefendText");
        WaterDefendText = GetOutlet<Text>("WaterDefendText");
        WindDefendText = GetOutlet<Text>("WindDefendText");

        TypeItemTab = GetOutlet<UITabBehavious>("TypeItemTab");

        DeleteButton = GetOutlet<Button>("DeleteButton");
        ButtonA = GetOutlet<Button>("ButtonA");
        ButtonB = GetOutlet<Button>("ButtonB");
        ButtonC = GetOutlet<Button>("ButtonC");

        // The delete button and the three lettered buttons only show a small tip and change no
        // state.
        DeleteButton.onClick.AddListener(() =>
        {
            TipsMgr.Instance.ShowSmallTip("功能未开启");
        });

        ButtonA.onClick.AddListener(() =>
        {
            TipsMgr.Instance.ShowSmallTip("神器系统未开启");
        });
        ButtonB.onClick.AddListener(() =>
        {
            TipsMgr.Instance.ShowSmallTip("神器系统未开启");
        });
        ButtonC.onClick.AddListener(() =>
        {
            TipsMgr.Instance.ShowSmallTip("神器系统未开启");
        });
    }

    /// <summary>
    /// 初始化装备位置映射
    /// </summary>
    private void InitEquipPosition()
    {
        // left
        posDict.Add(LEFT, new Dictionary<int, int> {
            { 0, (int) Mars.Core.EquipType.Cloth },
            { 1, (int) Mars.Core.EquipType.Trousers },
            { 2, (int) Mars.Core.EquipType.Shoe },
        });
        // right 
        posDict.Add(RIGHT, new Dictionary<int, int> {
            { 0, (int) Mars.Core.EquipType.Stick },
            { 1, (int) Mars.Core.EquipType.Helmet },
            { 2, (int) Mars.Core.EquipType.Weapon },
        });
        // down
        posDict.Add(DOWN, new Dictionary<int, int> {
            { 0, (int) Mars.Core.EquipType.Neckalce },
            { 1, (int) Mars.Core.EquipType.Girdle },
        });
    }

    /// <summary>
    /// Callbacks are attached here, before Init's first RefreshBagItem hands data to the list view.
    /// </summary>
    private void InitBagListView()
    {
        //此处要为item绑定事件
        EquipmentsPanel.onCreateItem += OnCreateItem;
        EquipmentsPanel.onDisposeItem += OnDisposeItem;
        EquipmentsPanel.onGetItemName += OnGetName;
        EquipmentsPanel.onRefreshItem += OnRefreshData;
    }


    /// <summary>
    /// 刷新背包列表dataList
    /// </summary>
    public void RefreshBagItem(float vPos = 1f)
    {
        // A fresh list per call, so items from the previous filter never carry over.
        propList = new List<Dbase>();
        Dictionary<string, object> dict = new Dictionary<string, object>();
        if (SweeperMgr.Instance.IsPlaying)
        {
            dict = Player.Curr.ChapterData.Items;
        }
        else
        {
            dict = Player.Curr.Prop.GetReadOnlyDbase();
        }
        foreach (var kv in dict)
        {
            // Keys must be integer strings, since int.Parse throws on anything else.
            int position = int.Parse(kv.Key);
            Dbase value = (Dbase)kv.Value;
            // Entries with an amount of zero or less are left out of the list.
            if (value.QueryInt("amount") > 0)
            {
                // With ItemType 0 every type passes; otherwise only items whose "type" equals the
                // selected tab index.
                if (ItemType == 0 || value.QueryInt("type") == ItemType)
                {
                    // A flat copy holding only the fields the list cells and sorters read;
                    // "position" keeps the original string key.
                    Dbase itemData = new Dbase
                    {
                        {"position", kv.Key},
                        {"classId", value.QueryString("classId")},
                        {"type", value.QueryInt("type")},
                        {"amount", value.QueryInt("amount")},
                        {"lock", value.QueryBoolean("lock")},
                        {"fresh", value.QueryBoolean("fresh")}
                    };
                    // Level, quality and strength level are added only when the item has an
                    // "extre" record, which CompareEquip then sorts on.
                    Dbase extra = value.QueryDbase("extre");
                    if (extra != null)
                    {
                        itemData.Add("level", extra.QueryInt("level"));
                        itemData.Add("quality", extra.QueryInt("quality"));
                        itemData.Add("strengthLevel", extra.QueryInt("strengthLevel"));
                    }
                    propList.Add(itemData);
                }
            }
        }
        // SortProps reads this.propList, so the list must be fully built before this call.
        this.propList = SortProps();
        EquipmentsPanel.Data = propList;
        // Set after Data, so the restored position applies to the new content; the default 1 puts
        // the view at the top.
        scrollRect.verticalNormalizedPosition = vPos;
    }

    /// <summary>
    /// 将列表排序
    /// 道具【材料，道具，装备】
    /// </summary>
    /// <returns></returns>
    private List<Dbase> SortProps()
    {
        // Groups the list as materials first, then items, then equipment; entries of any other
        // PropType are dropped.
        List<Dbase> items = new List<Dbase>();
        List<Dbase> materialList = new List<Dbase>();
        // This local shadows the field: the loop reads this.propList, while this list gathers only
        // PropType.Item entries.
        List<Dbase> propList = new List<Dbase>();
        List<Dbase> equipList = new List<Dbase>();
        foreach (var data in this.propList)
        {
            PropType type = (PropType)data.QueryInt("type");
            if (type == PropType.Item)
            {
                propList.Add(data);
            }
            else if (type == PropType.Equip)
            {
                equipList.Add(data);
            }
            else if (type == PropType.Material)
            {
                // Materials are not sorted and keep the order in which the source dictionary
                // enumerated them.
                materialList.Add(data);
            }
        }
        propList.Sort(CompareItem);
        equipList.Sort(CompareEquip);

        foreach (var item in materialList)
        {
            items.Add(item);
        }
        foreach (var item in propList)
        {
            items.Add(item);
        }
        foreach (var item in equipList)
        {
            items.Add(item);
        }
        return items;
    }

    /// <summary>
    /// Sorts by classId descending, then amount descending; for classIds 3 and 7, the 7 comes
    /// first, and two stacks of class 5 with amounts 5 and 20 put the 20 first.
    /// </summary>
    private int CompareItem(Dbase x, Dbase y)
    {
        // classId is stored as a string and must parse as an integer.
        int xClassId = int.Parse(x.QueryString("classId"));
        int yClassId = int.Parse(y.QueryString("classId"));
        if (xClassId == yClassId)
        {
            int xAmount = x.QueryInt("amount");
            int yAmount = y.QueryInt("amount");
            return yAmount.CompareTo(xAmount);
        }
        return yClassId.CompareTo(xClassId);
    }

    /// <summary>
    /// Sorts equipment by strength level, then quality, then level, then position, all descending:
    /// at equal strength, quality 4 comes before quality 2, and with all else equal position "12"
    /// comes before position "3".
    /// </summary>
    private int CompareEquip(Dbase x, Dbase y)
    {
        int xStrengthLevel = x.QueryInt("strengthLevel");
        int yStrengthLevel = y.QueryInt("strengthLevel");
        if (xStrengthLevel == yStrengthLevel)
        {
            int xQuality = x.QueryInt("quality");
            int yQuality = y.QueryInt("quality");
            if (xQuality == yQuality)
            {
                int xLevel = x.QueryInt("level");
                int yLevel = y.QueryInt("level");
                if (yLevel == xLevel)
                {
                    int xPos = int.Parse(x.QueryString("position"));
                    int yPos = int.Parse(y.QueryString("position"));
                    return yPos.CompareTo(xPos);
                }
                return yLevel.CompareTo(xLevel);
            }
            return yQuality.CompareTo(xQuality);
        }
        return yStrengthLevel.CompareTo(xStrengthLevel);
    }

    /// <summary>
    /// Places each worn item into its slot box; a null source leaves every slot as it was.
    /// </summary>
    private void InitBodyEquip()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        if (SweeperMgr.Instance.IsPlaying)
        {
            dict = Player.Curr.ChapterData.Equips;
        }
        else
        {
            dict = Player.Curr.Equipments.GetReadOnlyDbase();
        }
        if (dict == null)
        {
            return;
        }
        foreach (var kv in dict)
        {
            Dbase prop = (Dbase)kv.Value;
            int type = prop.QueryInt("type");
            // The type comes from the worn entry itself and must be one of the eight types in
            // posDict, since GetEquipGoPosition returns null for an unmapped type.
            GameObject go = GetEquipGoPosition(type);
            EquipBoxCtrl ctrl = go.GetComponent<EquipBoxCtrl>();
            if (ctrl != null)
            {
                // Here the whole worn entry is passed, whereas ReplaceEquip passes only the item's
                // "extre" record.
                ctrl.RefreshData(prop);
            }
        }
    }

    /// <summary>
    /// Each shown stat is base plus ext plus bonus; real injury has no bonus term, and elemental
    /// values add phaces and bonus only.
    /// </summary>
    private void RefreshHeroData()
    {
        // fd = fightdata
        FightData fd = PlayerMgr.Instance.fightData;
        CombatValueText.text = "战斗力：" + CalculateCombat().ToString();

        AttackValueText.text = string.Empty + (fd.attack + fd.ext_attack + fd.bonusAttr[FightData.ATTACK]);
        DefendValueText.text = string.Empty + (fd.phy_defend + fd.ext_phyDefend + fd.bonusAttr[FightData.PHYDEFEND]);
        CritValueText.text = string.Empty + (fd.crit + fd.ext_crit + fd.bonusAttr[FightData.CRIT]);
        PenetValueText.text = string.Empty + (fd.penetrated + fd.ext_penetrated + fd.bonusAttr[FightData.PENETRATED]);
        HitrateValueText.text = string.Empty + (fd.hitrate + fd.ext_hitrate + fd.bonusAttr[FightData.HITRATE]);
        TenacValueText.text = string.Empty + (fd.tenacity + fd.ext_tenacity + fd.bonusAttr[FightData.TENACITY]);
        DodgeValueText.text = string.Empty + (fd.dodge + fd.ext_dodge + fd.bonusAttr[FightData.DODGE]);
        RealInjueValueText.text = string.Empty + (fd.realInjury + fd.ext_realInjury);

        FireText.text = string.Empty + (fd.phaces[FightData.FIREPHASE] + fd.bonusAttr[FightData.FIREPHASE]);
        LandText.text = string.Empty + (fd.phaces[FightData.LANDPHASE] + fd.bonusAttr[FightData.LANDPHASE]);
        WaterText.text = string.Empty + (fd.phaces[FightData.WATERPHASE] + fd.bonusAttr[FightData.WATERPHASE]);
        WindText.text = string.Empty + (fd.phaces[FightData.WINDPHASE] + fd.bonusAttr[FightData.WINDPHASE]);

        FireDefendText.text = string.Empty + (fd.phaces[FightData.FIRERESISTANCE] + fd.bonusAttr[FightData.FIRERESISTANCE]);
        LandDefendText.text = string.Empty + (fd.phaces[FightData.LANDRESISTANCE] + fd.bonusAttr[FightData.LANDRESISTANCE]);
        WaterDefendText.text = string.Empty + (fd.phaces[FightData.WATERRESISTANCE] + fd.bonusAttr[FightData.WATERRESISTANCE]);
        WindDefendText.text = string.Empty + (fd.phaces[FightData.WINDRESISTANCE] + fd.bonusAttr[FightData.WINDRESISTANCE]);

        Dbase partnerInfo = PlayerMgr.Instance.GetPartnerInfo();
        string name = partnerInfo.QueryString("name");
        int level = 0;
        int exp = 0;
        if (SweeperMgr.Instance.IsPlaying)
        {
            level = Player.Curr.ChapterData.Level;
            exp = Player.Curr.ChapterData.Exp;
        }
        else
        {
            Partner partner = PlayerMgr.Instance.GetCurPartner();
            level = partner.Level;
            exp = partner.Exp;
        }
        // A level of 0 is shown as 1.
        LevelText.text = string.Format("{0}：{1}", name, level == 0 ? 1 : level);

        int MaxLife = fd.max_life + fd.ext_maxLife + fd.bonusAttr[FightData.MAXLIFE];
        string lifeStr = string.Format("{0}/{1}", fd.life, MaxLife);
        // Fill is the life fraction: 300 life of 1200 max gives 0.25.
        LifeImage.fillAmount = (float)fd.life / MaxLife;
        LifeText.text = lifeStr;

        string manaStr = string.Format("{0}/{1}", fd.mana, fd.max_mana + fd.ext_maxMana);
        // Max mana here is max_mana plus ext_maxMana, with no bonus term, unlike max life.
        ManaImage.fillAmount = (float)fd.mana / (fd.max_mana + fd.ext_maxMana);
        ManaText.text = manaStr;

        string expStr = string.Format("{0}/{1}",
                                        PlayerMgr.Instance.GetCurrentExp(level, exp),
                                        PlayerMgr.Instance.GetTotleExpToNextLevel(level));
        // The same "current/total" string shown in ExpText is handed to the evaluator, so the bar
        // relies on it computing that quotient, e.g. "50/200" gives 0.25.
        ExpImage.fillAmount = float.Parse(Utils.Evaluator.Eval(expStr).ToString());
        ExpText.text = expStr;
    }

    /// <summary>
    /// Switching a tab stores its index as the filter and reloads the list from the top, since vPos
    /// takes its default.
    /// </summary>
    private void AddListenerToButtons()
    {
        // 背包分类切换
        TypeItemTab.RegisterClickEvent(index =>
        {
            ItemType = index;
            this.RefreshBagItem();
        });
    }

    #endregion

    #region public funcs
    /// <summary>
    /// 使用装备
    /// </summary>
    public void UseWquipment(string position)
    {
        // The item is found by its backpack position, and its slot type is read from its "extre"
        // record; items without one are not worn.
        Dbase prop = PlayerMgr.Instance.FindPropByPosition(position);
        Dbase extra = prop.QueryDbase("extre");
        if (extra == null)
        {
            return;
        }
        int Type = extra.QueryInt("type");

        GameObject obj = GetEquipGoPosition(Type);
        // ReplaceEquip changes the slot only if PutOnEquip accepts the item, but the bag list
        // below is reloaded either way.
        ReplaceEquip(obj, prop);

        // Keeps the current scroll position so the list does not jump after equipping.
        RefreshBagItem(scrollRect.verticalNormalizedPosition);
    }

    /// <summary>
    /// 脱下装备
    /// </summary>
    /// <param name="position"></param>
    public void TackOffEquipment(int position)
    {
        // The argument is looked up in posDict as an equip type to find the slot box whose
        // ReBackEquip is called.
        GameObject obj = GetEquipGoPosition(position);
        EquipBoxCtrl ctrl = obj.GetComponent<EquipBoxCtrl>();
        if (ctrl != null)
        {
            ctrl.ReBackEquip();
        }
    }
    #endregion

    #region private funcs
    /// <summary>
    /// 获取装备GameObject
    /// </summary>
    private GameObject GetEquipGoPosition(int type)
    {
        // GetEquipPanelIndex sets index to -1 for an unmapped type, and then null is returned.
        int index;
        GameObject obj = null;
        string equipPanel = GetEquipPanelIndex(type, out index);
        if (index < 0)
        {
            return obj;
        }
        // For example Helmet maps to RIGHT with index 1, giving RightEquip's child 1, so each
        // slot's child order must match posDict.
        switch (equipPanel)
        {
            case LEFT:
                obj = LeftEquip.GetChild(index).gameObject;
                break;

            case RIGHT:
                obj = RightEquip.GetChild(index).gameObject;
                break;

            case DOWN:
                obj = DownEquip.GetChild(index).gameObject;
                break;
        }
        return obj;
    }

    /// <summary>
    /// Linear search over every panel and index; the first panel holding the type wins, and on no
    /// match it returns an empty string with index -1.
    /// </summary>
    private string GetEquipPanelIndex(int type, out int index)
    {
        string equipPanel = string.Empty;
        index = -1;
        foreach (var kv in posDict)
        {
            foreach (var inner in kv.Value)
            {
                if (inner.Value == type)
                {
                    equipPanel = kv.Key;
                    index = inner.Key;
                    return equipPanel;
                }
            }
        }
        return equipPanel;
    }

    /// <summary>
    /// 替换装备
    /// </summary>
    private void ReplaceEquip(GameObject go, Dbase prop)
    {
        // If PutOnEquip reports failure, the slot box is left unchanged.
        if (!PlayerMgr.Instance.PutOnEquip(prop))
        {
            return;
        }
        EquipBoxCtrl ctrl = go.GetComponent<EquipBoxCtrl>();
        if (ctrl != null)
        {
            ctrl.RefreshData(prop.QueryDbase("extre"));
        }
    }

    /// <summary>
    /// Combat power is the sum over 17 stats of value times a level-dependent coefficient, each
    /// product truncated to int before adding.
    /// </summary>
    private int CalculateCombat()
    {
        int combatValue = 0;
        int level = 0;
        
        // The level feeds the coefficient formulas, so combat power depends on the same
        // chapter-or-partner choice as RefreshHeroData.
        if (SweeperMgr.Instance.IsPlaying)
        {
            level = Player.Curr.ChapterData.Level;
        }
        else
        {
            Partner partner = PlayerMgr.Instance.GetCurPartner();
            level = partner.Level;
        }
        FightData fightData = PlayerMgr.Instance.fightData;
        // Each key must also be a key of Utils.COMBATCALC, which supplies that stat's coefficient
        // formula.
        Dictionary<string, int> combatDict = new Dictionary<string, int>()
        {
                { "life", fightData.max_life + fightData.ext_maxLife + fightData.bonusAttr[FightData.MAXLIFE] },
                { "attack", fightData.attack + fightData.ext_attack + fightData.bonusAttr[FightData.ATTACK] },
                { "phyDefend", fightData.phy_defend + fightData.ext_phyDefend + fightData.bonusAttr[FightData.PHYDEFEND] },
                { "realInjury", fightData.realInjury + fightData.ext_realInjury},
                { "crit", fightData.crit + fightData.ext_crit + fightData.bonusAttr[FightData.CRIT] },
                { "penetrated", fightData.penetrated + fightData.ext_penetrated + fightData.bonusAttr[FightData.PENETRATED] },
                { "tenacity", fightData.tenacity + fightData.ext_tenacity +fightData.bonusAttr[FightData.TENACITY] },
                { "hitrate", fightData.hitrate + fightData.ext_hitrate + fightData.bonusAttr[FightData.HITRATE] },
                { "dodge", fightData.dodge + fightData.ext_dodge + fightData.bonusAttr[FightData.DODGE] },
                { "landPhase",  fightData.phaces[FightData.LANDPHASE] + fightData.bonusAttr[FightData.LANDPHASE]},
                { "firePhase", fightData.phaces[FightData.FIREPHASE] + fightData.bonusAttr[FightData.FIREPHASE] },
                { "windPhase", fightData.phaces[FightData.WINDPHASE] + fightData.bonusAttr[FightData.WINDPHASE] },
                { "waterPhase", fightData.phaces[FightData.WATERPHASE] + fightData.bonusAttr[FightData.WATERPHASE] },
                { "landResistance", fightData.phaces[FightData.LANDRESISTANCE] + fightData.bonusAttr[FightData.LANDRESISTANCE] },
                { "fireResistance", fightData.phaces[FightData.FIRERESISTANCE] + fightData.bonusAttr[FightData.FIRERESISTANCE] },
                { "windResistance", fightData.phaces[FightData.WINDRESISTANCE] + fightData.bonusAttr[FightData.WINDRESISTANCE] },
                { "waterResistance", fightData.phaces[FightData.WATERRESISTANCE] + fightData.bonusAttr[FightData.WATERRESISTANCE] }
        };

        foreach (var ele in combatDict)
        {
            // The stat's formula text has the level substituted by FormulaReplace and is then
            // evaluated to a float coefficient.
            string equa = Utils.COMBATCALC[ele.Key];
            equa = Utils.FormulaReplace(level, equa);
            float coe = float.Parse(Utils.Evaluator.Eval(equa).ToString());
            // Truncation is per stat: attack 150 with coefficient 1.5 adds 225, while dodge 3 with
            // coefficient 0.3 adds 0 rather than 0.9.
            combatValue += (int)(ele.Value * coe);
        }
        return combatValue;
    }
    #endregion

    #region ListView Event
    /// <summary>
    /// Each list cell is a new instance of the "ItemBox" prefab, and OnDisposeItem destroys it when
    /// the list view gives it back.
    /// </summary>
    GameObject OnCreateItem()
    {
        var go = LoadPrefab("ItemBox");
        return Instantiate(go);
    }

    void OnDisposeItem(GameObject go)
    {
        Destroy(go);
    }

    //返回当前对象的标识，用ID比较合适
    string OnGetName(object obj)
    {
        // The list view identifies a cell by the item's classId string.
        var data = (Dbase)obj;
        return data.QueryString("classId");
    }

    //刷新背包
    void OnRefreshData(GameObject go, object data)
    {
        // Null data leaves the cell untouched; the data is expected to be a Dbase built by
        // RefreshBagItem.
        Dbase prop = (Dbase)data;
        if (prop == null)
        {
            return;
        }
        // Cells without an ItemBoxCtrl are skipped rather than failing.
        var ctrl = go.GetComponent<ItemBoxCtrl>();
        if (null != ctrl)
        {
            ctrl.RefreshData(prop);
        }
    }
    #endregion
}

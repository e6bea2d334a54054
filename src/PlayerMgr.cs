/*
 * Manages the player's side of play: the experience table, the active partner and the FightData
 * built from it, coins, and the bag and equipment slots. Most inventory operations branch on
 * SweeperMgr.IsPlaying. During a run they work on the chapter-scoped Dbase tables in
 * Player.Curr.ChapterData, and outside one on the persistent Prop and Equipments entities. Init
 * must run after the player data is loaded, since it seeds a default partner, picks the active one
 * and builds fightData. LevelUp, ReduceMana and the equip methods then update that fightData, and
 * changes are announced through events such as RefreshItem, RefreshMoney and RefreshAttrbite.
 */
using UnityEngine;
using System.Collections.Generic;
using Mars.Core;

public class PlayerMgr
{
	public static PlayerMgr Instance = new PlayerMgr();
	/// <summary>
	/// Starts at 10 and is replaced by the number of rows in the exp config when LoadExpCfg runs.
	/// </summary>
	public static int MAX_LEVEL = 10;

	public GDirection curDir;
	/// <summary>
	/// Indexed by config level minus 1; filled by LoadExpCfg.
	/// </summary>
	public int[] needExp;
	public FightData fightData;
	/// <summary>
	/// Index of the partner whose State is 1. Init sets it, and GetCurPartner reads it.
	/// </summary>
	public string partnerId;

	public PlayerMgr()
	{

	}

	public void Init()
    {
        //加载参数
        LoadExpCfg();
        //加载数据
        Partners partners = Player.Curr.Partners;
        // A player with no partners gets partner "40001" at level 1 with state 1, which makes it
        // the one GetCurPartnerKey picks.
        if (partners.Count == 0)
        {
            Dbase dbase = new Dbase("level", 1, "state", 1, "exp", 0);
            partners.New("40001", dbase);
        }

        if (Player.Curr.Profile.Eggs == null)
        {
            Player.Curr.Profile.Eggs = new Dbase();
        }

        partnerId = GetCurPartnerKey();
        // fightData is built only after partnerId is set, because GetPartnerInfo reads the current
        // partner through partnerId.
        fightData = new FightData(Instance.GetPartnerInfo(), new MPos(0, 0), 0, 0);
        fightData.dataType = FightDataType.PARTNER;
        fightData.RefreshAllExtreAttr(true);
    }
 
    public void LoadExpCfg()
    {
        Dbase[] arr = ConfigMgr.Instance.ReadJson<Dbase[]>("cfgs/exp");
        // Each row's "level" must lie between 1 and the row count, or the index into needExp is
        // out of range; a level that never appears leaves its entry at 0.
        MAX_LEVEL = arr.Length;
        needExp = new int[MAX_LEVEL];
        foreach (var dbase in arr)
        {
            int level = dbase.QueryInt("level");
            needExp[level - 1] = dbase.QueryInt("exp");
        }
    }

    /// <summary>
	/// 升级所需经验
	/// </summary>
	public int GetTotleExpToNextLevel(int level)
    {
        // Returns needExp[level], which is the entry of the config row whose level is level + 1;
        // out-of-range levels give 0.
        if (level < 0 || level >= MAX_LEVEL)
            return 0;
        return needExp[level];
    }

	/// <summary>
	/// 当前本级已获经验
	/// </summary>
	public int GetCurrentExp(int level, int exp)
    {
        if (level <= 0 || level >= MAX_LEVEL)
            return 0;

        // For levels outside 1 to MAX_LEVEL - 1 the result is 0; otherwise it is the experience
        // beyond the total needed to reach this level.
        int totalExp = GetTotalExpToLevel(level);

        return exp - totalExp;
    }

    /// <summary>
    /// 距离下一级的经验
    /// </summary>
    /// <returns></returns>
	public int GetExpToNextLevel()
    {
        ChapterData chapterData = Player.Curr.ChapterData;
        int level = chapterData.Level;//当前等级
        if (level < 0 || level >= MAX_LEVEL)
            return 0;

        // The gap is the total needed for the next level minus the chapter's accumulated exp; at
        // or beyond MAX_LEVEL the result is 0.
        int toLevelExp = GetTotalExpToLevel(level + 1);
        int playerExp = chapterData.Exp;
        return toLevelExp - playerExp;
    }

    /// <summary>
    /// 到达某等级的总经验
    /// </summary>
    /// <param name="toLevel">level等级从1级开始</param>
    /// <returns></returns>
	public int GetTotalExpToLevel(int toLevel)
    {
        // 注意是小于等级，不包含右边界
        if (toLevel >= MAX_LEVEL) toLevel = MAX_LEVEL;

        int sum = 0;
        // Sums GetTotleExpToNextLevel(1) through (toLevel - 1). GetTotalExpToLevel(3) adds
        // needExp[1] and needExp[2], and any toLevel of 1 or less gives 0.
        for (int i = 1; i < toLevel; i++)
        {
            sum += GetTotleExpToNextLevel(i);
        }
        return sum;
    }

    public int GetItemCount(string classId)
    {
        Dbase prop = FindPropByClassId(classId);
        if (prop != null)
        {
            return prop.QueryInt("amount");
        }
        return 0;
    }

    public void UseCoin(int number = 1)
    {
        // Deducts from the chapter coin count, which belongs to the run; UseCoinOut deducts from
        // the profile's money instead.
        Player.Curr.ChapterData.Coin -= number;
        EventSystem.Instance.PublishEvent("RefreshMoney", new Dbase());
    }
    public void UseCoinOut(int number = 1)
    {

        Player.Curr.Profile.Money -= number;
        EventSystem.Instance.PublishEvent("RefreshMoney", new Dbase());
    }
    /// <summary>
    /// 区域道具存储位置
    /// </summary>
    /// <returns></returns>
    public int FindChapterPropBox()
    {
        // Returns the lowest slot index with no entry, so gaps left by removed items are reused:
        // with "0", "1" and "3" taken, it returns 2.
        int slot = 0;
        while (true)
        {
            object prop = null;
            Player.Curr.ChapterData.Items.TryGetValue(slot.ToString(), out prop);
            if (prop == null)
            {
                break;
            }
            ++slot;
        }
        return slot;
    }

    public int FindPropBox()
    {
        int slot = 0;
        while (true)
        {
            // Same lowest-free-slot search as FindChapterPropBox, but over the persistent Prop
            // entities.
            object prop = Player.Curr.Prop.Query<Prop>(slot.ToString());
            if (prop == null)
            {
                break;
            }
            ++slot;
        }
        return slot;
    }

    public Dbase FindPropByClassId(string classId)
    {
        Dictionary<string, object> items = new Dictionary<string, object>();
        // Uses the run's item table during play and the persistent prop table otherwise. The first
        // entry with a matching classId is returned, or null when there is none.
        if (SweeperMgr.Instance.IsPlaying)
        {
            items = Player.Curr.ChapterData.Items;
        }
        else
        {
            items = Player.Curr.Prop.GetReadOnlyDbase();
        }
       
        if (items != null) {
            foreach (var pair in items)
            {
                // Every value in either table must be a Dbase, or this cast throws.
                Dbase prop = (Dbase)pair.Value;
                if (prop.QueryString("classId") == classId)
                {
                    return prop;
                }
            }
        }
        return null;
    }

    public Dbase FindPropByPosition(string position)
    {
        object item = null;
        if (SweeperMgr.Instance.IsPlaying)
        {
            Player.Curr.ChapterData.Items.TryGetValue(position, out item);
        }
        else
        {
            Entity prop = Player.Curr.Prop.Query(position);
            if (prop != null)
            {
                item = prop.GetReadOnlyDbase();
            }
        }

        // Returns null when nothing is stored at the position.
        return (Dbase)item;
    }

    public void DoBonus(string classId, int number = 1, bool isFresh = true, Dbase extraDb = null)
    {
        int limit = ItemsMgr.Instance.GetItemLimit(classId);
        Dbase prop = FindPropByClassId(classId);
        int type = (int)ItemsMgr.Instance.GetItemType(classId);
        // The lock flag is taken from extraDb when it is given; otherwise new slots start
        // unlocked.
        bool isLock = false;
        if (extraDb != null)
            isLock = extraDb.QueryBoolean("lock");

        if (prop != null)
        {
            // When the existing stack would pass the limit, it is filled to the limit and the rest
            // goes into one new slot. With limit 99, amount 90 and number 20, room is 9: the stack
            // becomes 99 and a new slot holds 11.
            if (prop.QueryInt("amount") + number > limit)
            {
                int room = limit - prop.QueryInt("amount");
                prop["amount"] = prop.QueryInt("amount") + room;
                int overflow = number - room;
                int position = FindChapterPropBox();
                Dbase data = new Dbase("position", position.ToString(), "classId", classId, "type", type, "lock", isLock, "fresh", isFresh, "amount", overflow, "extre", extraDb);
                Player.Curr.ChapterData.Items.Add(position.ToString(), data);
            }
            else
            {
                prop["amount"] = prop.QueryInt("amount") + number;
            }
        }
        else
        {
            // With no existing stack, new slots of up to limit items are added until number is
            // used up: number 250 with limit 99 makes slots of 99, 99 and 52. Because this is a
            // do-while, one slot is always added, even when number is 0.
            do
            {
                int position = FindChapterPropBox();
                Dbase data = new Dbase("position", position.ToString(), "classId", classId, "type", type, "lock", isLock, "amount", Mathf.Min(number, limit), "fresh", isFresh, "extre", extraDb);
                Player.Curr.ChapterData.Items.Add(position.ToString(), data);
                number -= limit;
            } while (number > 0);
        }

        EventSystem.Instance.PublishEvent("RefreshItem", new Dbase());
    }

    public void DoBonusOut(string classId, int number = 1, bool isFresh = true, Dbase extraDb = null)
    {
        // Only the Item and Equip types are handled; any other type adds nothing. Items go to the
        // persistent store, and the amount is written through the Prop entity at the stack's
        // stored position. Equipment gets a new bag slot built from extraDb.
        PropType type = ItemsMgr.Instance.GetItemType(classId);
        if (type == PropType.Item)
        {

            Dbase prop = FindPropByClassId(classId);
            int limit = ItemsMgr.Instance.GetItemLimit(classId);
            bool isLock = false;
            if (prop != null)
            {
                string position = prop.QueryString("position");
                // Splits the stack the same way as DoBonus, but writes to Prop entities, and new
                // slots are always unlocked here.
                if (prop.QueryInt("amount") + number > limit)
                {
                    int room = limit - prop.QueryInt("amount");
                    Player.Curr.Prop.Query<Prop>(position).Amount = prop.QueryInt("amount") + room;
                    int overflow = number - room;
                    int primitivePosition = FindPropBox();
                    Dbase data = new Dbase("position", primitivePosition.ToString(), "classId", classId, "type", type, "lock", isLock, "fresh", isFresh, "amount", overflow, "extre", extraDb);
                    Player.Curr.Prop.New(primitivePosition.ToString(), data);
                }
                else
                {
                    Player.Curr.Prop.Query<Prop>(position).Amount = prop.QueryInt("amount") + number;
                }
            }
            else
            {
                do
                {
                    int primitivePosition = FindPropBox();
                    Dbase data = new Dbase("position", primitivePosition.ToString(), "classId", classId, "type", type, "lock", isLock, "amount", Mathf.Min(number, limit), "fresh", isFresh, "extre", extraDb);
                    Player.Curr.Prop.New(primitivePosition.ToString(), data);
                    number -= limit;
                } while (number > 0);
            }
        }
        else if (type == PropType.Equip)//是装备
        {
            BonusEquipOut(extraDb, isFresh);
        }
    }

    /// <summary>
    /// 使用道具
    /// </summary>
    /// <param name="position"></param>
    /// <param name="number"></param>
    public void UseItem(string position, int number = 1)
    {
        bool isInCombat = SweeperMgr.Instance.IsPlaying;
        Dbase propinfo = FindPropByPosition(position);
        // A missing item counts as amount 0, so nothing changes apart from a debug log.
        int amount = propinfo != null ? propinfo.QueryInt("amount") : 0;
        if (propinfo != null && amount > 0)
        {
            // During play the run's Dbase is edited directly; otherwise the change goes through
            // the Prop entity's Amount.
            if (isInCombat)
            {
                propinfo["amount"] = amount - number;
            }
            else
            {
                Player.Curr.Prop.Query<Prop>(position).Amount = amount - number;
            }

            // The slot is removed only when the amount lands exactly on 0.
            if (propinfo.QueryInt("amount") == 0)
            {
                if (isInCombat)
                {
                    Player.Curr.ChapterData.Items.Remove(position);
                }
                else
                {
                    Player.Curr.Prop.Remove(position);
                }
            }
        }
        else
        {
            LogMgr.Instance.Debug("无该道具，无法使用!");
        }

        // RefreshItem is published whether or not anything was used.
        EventSystem.Instance.PublishEvent("RefreshItem", new Dbase());
    }

    public void SellItem()
    {
    }

    public void SetPropUnFresh(string position)
    {
        Dbase propinfo = FindPropByPosition(position);
        // An item must exist at position, since the result of FindPropByPosition is used without a
        // null check.
        propinfo["fresh"] = false;
    }

    public void LockItem(bool isEquip, string position)
    {
        // Toggles the lock flag. During play it flips the run's Items or Equips Dbase at that
        // position; otherwise it flips the Prop or Equipment entity. The position must hold an
        // entry in the chosen store.
        if (SweeperMgr.Instance.IsPlaying)
        {
            if (!isEquip)
            {
                Dbase datas = Player.Curr.ChapterData.Items;
                Dbase data = datas.QueryDbase(position + "");
                bool locked = data.QueryBoolean("lock");
                data["lock"] = !locked;
            }
            else
            {
                Dbase datas = Player.Curr.ChapterData.Equips;
                Dbase data = datas.QueryDbase(position + "");
                bool locked = data.QueryBoolean("lock");
                data["lock"] = !locked;
            }
        }
        else
        {
            if (!isEquip)
            {
                Prop prop = Player.Curr.Prop.Query<Prop>(position+"");
                prop.Lock = !prop.Lock;
            }
            else
            {
                Equipment equip = Player.Curr.Equipments.Query<Equipment>(position + "");
                equip.Lock = !equip.Lock;
            }
        }

    }


    /// <summary>
    /// 根据classId使用道具
    /// </summary>
    /// <param name="classId"></param>
    /// <param name="number"></param>
    public void UseItemByClassId(string classId, int number = 1)
    {
        Dbase propinfo = FindPropByClassId(classId);
        // At least one stack with this classId must exist; the first one found is the one drawn
        // from.
        UseItem(propinfo.QueryString("position"), number);
    }

    //----------------------------------------------------------------------------------//
    /// <summary>
    /// 升级
    /// </summary>
    public void LevelUp()
    {
        // The chapter level rises before fightData is rebuilt, so GetPartnerInfo computes stats at
        // the new level, and the full heal uses those new values.
        Player.Curr.ChapterData.Level++;
        fightData.RefreshObject(GetPartnerInfo());
        fightData.DoCureAll();
        EventSystem.Instance.PublishEvent("RefreshExp", new Dbase());
        EventSystem.Instance.PublishEvent("RefreshAttrbite", new Dbase());

        // The "upgrade" effect is parented to the player object and placed one unit along
        // -Vector3.forward in local space.
        GameObject go = CombatMagic.PlayOnce("upgrade", SweeperMgr.Instance.ManBehaviour.transform.position, true);
        ItweenUtils.SetParent(go, SweeperMgr.Instance.playerGo);
        go.transform.localPosition = -Vector3.forward;
    }

    public void ResetFightInfo()
    {
        // Rebuilds stats from the current partner, clears bonus attributes, then recomputes extra
        // attributes.
        fightData.RefreshObject(GetPartnerInfo());
        fightData.ClearBonusAttr();
        fightData.RefreshAllExtreAttr(true);
    }
    public string GetCurPartnerKey()
    {
        // The first partner with State 1 is the active one; null is returned when none has it.
        foreach (var pair in Player.Curr.Partners)
        {
            Partner ptInfo = (Partner)pair.Value;
            if (ptInfo.State == 1)
            {
                return ptInfo.Index;
            }
        }
        return null;
    }

    public Partner GetCurPartner()
    {
        return Player.Curr.Partners.Query<Partner>(partnerId);
    }

    /// <summary>
    /// 脱去装备
    /// </summary>
    /// <param name="position"></param>
    public void TakeOffEquip(string position)
    {
        // Worn entries are keyed by equip type, as PutOnEquip stores them, so position here is
        // that type string; an empty slot is left as it is.
        Dbase equipinfo = EquipmentMgr.Instance.FindEquipByPosition(position);
        if (equipinfo == null)
        {
            return;
        }
        if (SweeperMgr.Instance.IsPlaying)
        {
            Player.Curr.ChapterData.Equips.Remove(position);
        }
        else
        {
            Player.Curr.Equipments.Remove(position);
        }

        // The removed piece goes back to the bag. During play it goes through DoBonus, with the
        // equip data as extraDb and isFresh false; otherwise it becomes a new persistent bag prop.
        if (SweeperMgr.Instance.IsPlaying)
        {
            Instance.DoBonus(equipinfo.QueryString("classId"), 1, false, equipinfo);
        }
        else
        {
            BonusEquipOut(equipinfo, false);
        }
        fightData.RefreshAllExtreAttr(false);
        EventSystem.Instance.PublishEvent("RefreshAttrbite", new Dbase());
        EventSystem.Instance.PublishEvent("RefreshItem", new Dbase());
    }

    public void BonusEquipOut(Dbase extre, bool fresh=false)
    {
        // Takes the lowest free persistent slot. The prop stores the whole equip record under
        // "extre", with amount 1 and type 1.
        string position = FindPropBox().ToString();
        Dbase propinfo = new Dbase()
        {
            { "position", position },
            { "classId", extre.QueryString("classId") },
            { "amount", 1 },
            { "type", 1 },//1 装备 2 材料
            { "lock", false },
            { "fresh", fresh },
            { "extre", extre }
        };
        Player.Curr.Prop.New(position, propinfo);
    }


    /// <summary>
    /// 穿上装备
    /// </summary>
    public bool PutOnEquip(Dbase prop)
    {
        Dbase equipinfo = prop.QueryDbase("extre");
        int type = equipinfo.QueryInt("type");
        // Equipment whose "level" exceeds the current level is refused with a tip, and nothing
        // changes.
        if (!LevelInLimit(equipinfo.QueryInt("level")))
        {
            TipsMgr.Instance.ShowSmallTip("等级不足！");
            return false;
        }


        // The bag item's lock flag is copied onto the equip record, so it carries over while the
        // piece is worn.
        equipinfo.Add("lock", prop.QueryBoolean("lock"));

        //提前卸下装备
        TakeOffEquip(type + "");

        // The type key is reused for the new record, and it is free because the previous piece was
        // taken off just above. The bag item is consumed only afterwards, so the free-slot search
        // during the take-off can't hand out its slot.
        if (SweeperMgr.Instance.IsPlaying)
        {
            Player.Curr.ChapterData.Equips.Add(type + "", equipinfo);
        }
        else
        {
            Player.Curr.Equipments.New(type + "", equipinfo);
        }
        // Consumes one from the bag item that was just equipped.
        PlayerMgr.Instance.UseItem(prop.QueryString("position"));

        fightData.RefreshAllExtreAttr(false);
        EventSystem.Instance.PublishEvent("RefreshAttrbite", new Dbase());
        EventSystem.Instance.PublishEvent("RefreshItem", new Dbase());
        return true;
    }

    //等级限制
    private bool LevelInLimit(int level)
    {
        int playerlevel = 0;
        if (SweeperMgr.Instance.IsPlaying)
        {
            playerlevel = Player.Curr.ChapterData.Level;
        }
        else
        {
            Partner partner = PlayerMgr.Instance.GetCurPartner();
            playerlevel = partner.Level;
        }
        // True when the item level is at most the chapter level during play, or at most the active
        // partner's level outside play.
        return level <= playerlevel;
    }


    /// <summary>
    /// 合主角+伙伴属性
    /// </summary>
    /// <returns></returns>
    public Dbase GetPartnerInfo()
    {
        Partner partner = PlayerMgr.Instance.GetCurPartner();
        if (partner == null)
        {
            LogMgr.Instance.Error("没有上阵的伙伴");
            return null;
        }
        // During a run the chapter level decides the stats; outside one, the partner's own level
        // does.
        int level = 0;
        if (SweeperMgr.Instance.IsPlaying)
        {
            level = Player.Curr.ChapterData.Level;
        }
        else
        {
            level = partner.Level;
        }
        string classId = partner.ClassId;
        return PartnerMgr.Instance.GetPartnerByLevel(classId, level);
    }

    public void ReduceMana(string key)
    {
        int cost = SkillMgr.Instance.GetSkillCost(key);
        int atrCost = SkillMgr.Instance.GetSkillAttributeCost(key);
        // LIFE costs mana plus a flat amount of life. MAXLIFE costs mana plus a percentage of
        // maxLife, so maxLife 500 with atrCost 10 takes 50 life. MANA costs mana only, and MAXMANA
        // costs a percentage of maxMana as mana.
        switch (SkillMgr.Instance.GetSkillCostType(key))
        {
            case SkillCostType.LIFE:
                fightData.CostMana(cost);
                fightData.life -= atrCost;
                break;
            case SkillCostType.MAXLIFE:
                fightData.CostMana(cost);
                fightData.life -= (fightData.GetCurrentAttribute("maxLife") * atrCost / 100);
                break;
            case SkillCostType.MANA:
                fightData.CostMana(cost);
                break;
            case SkillCostType.MAXMANA:
                fightData.CostMana(fightData.GetCurrentAttribute("maxMana") * cost / 100);
                break;
        }
        // Life and mana are floored at 0 after the cost is applied.
        if (fightData.life <= 0)
        {
            fightData.life = 0;
        }
        if (fightData.mana <= 0)
        {
            fightData.mana = 0;
        }
        EventSystem.Instance.PublishEvent("RefreshAttrbite", new Dbase());
    }

    /// <summary>
    /// 装备强化，消耗道具+材料
    /// </summary>
    public bool StrengthEquip(int cost, float rate, Dbase wEquip, Dbase mEquip)
    {
        // Values 0 to 99. With ran < rate, a rate of 30 succeeds on 30 of the 100 values.
        int ran = RandomEx.Instance.Next(0, 100);//[min , max) ;
        // Coins and the material equipment are spent before the roll is checked, so they are lost
        // on failure too.
        UseCoinOut(cost);
        bool isBag = wEquip.QueryBoolean("isBag");
        // The target is looked up in the bag when isBag is set and among worn equipment otherwise,
        // using its integer position turned into a string.
        string wPosition = wEquip.QueryInt("position") + "";
        UseMateriaEquip(mEquip);
        if (ran < rate)
        {
            if (!isBag)
            {
                Equipment wEquiimpment = Player.Curr.Equipments.Query<Equipment>(wPosition);
                wEquiimpment.StrengthLevel++;
                wEquiimpment.SetToDirty();
            }
            else
            {
                Prop wProp = Player.Curr.Prop.Query<Prop>(wPosition);
                // Bag items keep the level in their Extre table and worn pieces in StrengthLevel;
                // either one is marked dirty after the change.
                wProp.Extre["strengthLevel"] = (int)wProp.Extre["strengthLevel"] + 1;
                wProp.SetToDirty();
            }
            return true;
        }
        return false;
    }

    private void UseMateriaEquip(Dbase info)
    {
        // The material is removed from the bag when isBag is set, and from the worn equipment
        // slots otherwise.
        bool isBag = info.QueryBoolean("isBag");
        int position = info.QueryInt("position");
        if (isBag)
        {
            Player.Curr.Prop.Remove(position+"");
        }
        else
        {
            Player.Curr.Equipments.Remove(position + "");
        }
    }
}

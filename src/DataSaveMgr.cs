/*
 * Connects the player's data objects to persistent storage and moves progress between the
 * persistent player and a per-chapter working copy. Init registers a sync routine that writes
 * changed profile, prop, partner or equipment data under its domain key. It then builds the "me"
 * player from six stored sections. CreateChapterData resets ChapterData and moves equipment,
 * non-part props, and the partner's level and exp plus the profile's money and diamonds into it.
 * The Save methods copy results back to the player. Update asks the current player to flush its
 * dirty objects on each call.
 */
using System.Collections.Generic;
using UnityEngine;
using Mars.Core;
using System;


public class DataSaveMgr
{
    public static DataSaveMgr Instance = new DataSaveMgr();

    public DataSaveMgr()
    {
       
    }

    public void Init()
    {
        DataObject.RegisterSyncRoutine(0, "DataSaveMgr", OnDataObjectChanged);

        Player.CreatePlayer(ReadPlayerDatas("me"), "me", true);
    }

    void OnDataObjectChanged(DataObject d, Dbase db, Dbase dirtyFields)
    {
        // The type checks run in order and the first match returns; any other kind of object is
        // not written by this routine.
        if (d is PlayerProfile)
        {
            Persistence.Set("profile", d.Domain.DomainKey, d.GetReadOnlyDbase());
            return;
        }

        if (d is Prop)
        {
            Persistence.Set("prop", d.Domain.DomainKey, ((Prop)d).Container.GetReadOnlyDbase());
            return;
        }

        if (d is Partner)
        {
            Persistence.Set("partners", d.Domain.DomainKey, ((Partner)d).Container.GetReadOnlyDbase());
            return;
        }

        if (d is Equipment)
        {
            Persistence.Set("equipments", d.Domain.DomainKey, ((Equipment)d).Container.GetReadOnlyDbase());
            return;
        }
    }


    /// <summary>
    /// Also reads the "move" and "chapterData" sections; chapterData is stored separately by
    /// SavaChapterData.
    /// </summary>
    Dbase ReadPlayerDatas(string guid)
    {

        return new Dbase() {
            { "profile",  Persistence.Get<Dbase>("profile", guid)},
            { "move",Persistence.Get<Dbase>("move",guid)},
            { "prop", Persistence.Get<Dbase>("prop",guid)},
            { "partners", Persistence.Get<Dbase>("partners",guid)},
            { "equipments", Persistence.Get<Dbase>("equipments",guid)},
            {"chapterData",Persistence.Get<Dbase>("chapterData",guid) }
        };
    }

    public void CreateChapterData()
    {
        // Fields are zeroed and containers replaced before ArrangeBagAndEquip adds to them, so
        // nothing from an earlier chapter remains.
        Player.Curr.ChapterData.Level = 0;
        Player.Curr.ChapterData.Exp = 0;
        Player.Curr.ChapterData.Coin = 0;
        Player.Curr.ChapterData.Items = new Dbase();
        Player.Curr.ChapterData.Equips = new Dbase();
        Player.Curr.ChapterData.FightData = new Dbase();

        ArrangeBagAndEquip();

        var partner = PlayerMgr.Instance.GetCurPartner();
        // A partner at level 0 starts the chapter at level 1.
        Player.Curr.ChapterData.Level = partner.Level == 0 ? 1 : partner.Level;
        Player.Curr.ChapterData.Exp = partner.Exp;
        Player.Curr.ChapterData.Coin = Player.Curr.Profile.Money;
        Player.Curr.ChapterData.Diamonds = Player.Curr.Profile.Diamonds;
    }

    public void SavaChapterData()
    {
        var chapterData = Player.Curr.ChapterData;
        Persistence.Set("chapterData", chapterData.Domain.DomainKey, chapterData.GetReadOnlyDbase());
    }

    public void ArrangeBagAndEquip()
    {

        var equips = Player.Curr.Equipments;
        // Equipment is copied keyed by its type, so each type may appear once; Add throws on a
        // repeated type.
        foreach (var kv in equips)
        {
            var equip = (Equipment)kv.Value;
            var value = equip.GetReadOnlyDbase();
            Player.Curr.ChapterData.Equips.Add(equip.Type, value);
        }

        var prop = Player.Curr.Prop;
        var keys = new List<string>();
        foreach (var kv in prop)
        {
            var data = (Prop)kv.Value;
            // Quality parts and base-attribute props stay in the persistent bag. Every other prop
            // is copied into the chapter copy by position and then removed from the bag.
            if (data.Type == (int)PropType.quality || data.Type == (int)PropType.base_attribute)
                continue;

            var value = data.GetReadOnlyDbase();
            Player.Curr.ChapterData.Items.Add(data.Position, value);
            keys.Add(kv.Key);
        }

        // Keys are gathered first and removed after the loop, so the container isn't changed while
        // it is being enumerated.
        foreach (var key in keys)
        {
            Player.Curr.Prop.Remove(key);
        }
        // With no equipment at all, the starting knife from Utils.GetBeginKnife is placed under
        // key "1".
        if (equips.Count == 0)
        {
            var baseKife = Utils.GetBeginKnife();
            Player.Curr.ChapterData.Equips.Add("1", baseKife);
        }
    }

    //结束清除临时数据
    public void ClearChapterTempDate()
    {
        Player.Curr.Profile.PlayingChapterRand = 0;
        Player.Curr.Profile.PlayingChapter = 0;
        Player.Curr.Profile.PlayingChapterLevel = 0;
        Player.Curr.ChapterData.FightData = new Dbase();
    }
    //获得背包所有物品
    public void SaveAllItem()
    {
        var items = Player.Curr.ChapterData.Items;
        foreach (var kv in items)
        {
            var data = (Dbase)kv.Value;
            if (data.QueryInt("type") == (int)PropType.consume)
                continue;

            // Each non-consumable item gets a free slot from FindPropBox, and its position field
            // is rewritten to that slot before it is added under the same key.
            var freeBox = PlayerMgr.Instance.FindPropBox();
            data["position"] = freeBox.ToString();
            Player.Curr.Prop.New(freeBox.ToString(), data);
        }
    }

    //玩家采录率几率获得零部件,其余获得宝箱里的道具
    public void SavePartItem()
    {
        var items = Player.Curr.ChapterData.Items;
        foreach (var kv in items)
        {
            var data = (Dbase)kv.Value;
            // 物品为采集率时要满足几率条件
            if (data.QueryInt("type") == (int)PropType.quality)
            {
                var extre = data.QueryDbase("extre");
                var quality = extre.QueryInt("quality");
                // Next(100) gives 0 to 99 and the test uses <, so a rate of 0 never succeeds.
                var rand = RandomEx.Instance.Next(100);
                // The quality value indexes Utils.TAKERATES; a rate of 30 keeps the part when the
                // roll is 0 to 29.
                if (rand < Utils.TAKERATES[quality])
                {
                    var freeBox = PlayerMgr.Instance.FindPropBox();
                    data["position"] = freeBox.ToString();
                    Player.Curr.Prop.New(freeBox.ToString(), data);
                }
            }
            // 属性道具一定保存
            else if (data.QueryInt("type") == (int)PropType.base_attribute)
            {
                var freeBox = PlayerMgr.Instance.FindPropBox();
                data["position"] = freeBox.ToString();
                Player.Curr.Prop.New(freeBox.ToString(), data);
            }
            //消耗性道具（药，气血）使用后或退出时即消失
        }
    }

    //获得装备（武器替换另算）
    public void SaveEquip()
    {
        var equips = Player.Curr.ChapterData.Equips;

        var keys = new List<string>();
        foreach (var kv in Player.Curr.Equipments)
        {
            keys.Add(kv.Key);
        }
        //每次清空一下装备，防止有自动存储的情况
        foreach (var key in keys)
        {
            Player.Curr.Equipments.Remove(key);
        }

        //把内存里的装备物品循环加回原容器,这里清空的是内存，设计原因容器里有内部保持数据持久化
        foreach (var kv in equips)
        {
            var data = (Dbase)kv.Value;
            // Each piece is added back keyed by its type field as text, matching how
            // ArrangeBagAndEquip keyed them.
            Player.Curr.Equipments.New(data.QueryInt("type").ToString(), data);
        }
    }

    //获取经验,可以有等级部分
    public void SaveExp()
    {
        //取出role并清除数据
        var partner = PlayerMgr.Instance.GetCurPartner();
        // The chapter's level and exp replace the partner's, and the chapter copy is zeroed.
        partner.Level = Player.Curr.ChapterData.Level;
        partner.Exp = Player.Curr.ChapterData.Exp;
        Player.Curr.ChapterData.Level = 0;
        Player.Curr.ChapterData.Exp = 0;
    }

    //获取货币
    public void SaveCoin()
    {
        // Money is replaced by the chapter coin total rather than added to it; this holds because
        // CreateChapterData started Coin from Money.
        Player.Curr.Profile.Money = Player.Curr.ChapterData.Coin;
        Player.Curr.ChapterData.Coin = 0;
    }
    public void Update()
    {
        if (Player.Curr != null)
            Player.Curr.FlushDirtyObject();
    }
}

/*
 * Grants rewards held in Dbase records whose "type" field picks one of four handlers set up in the
 * singleton's constructor: exp, money, item and attribute. Callers can check a list first and then
 * grant it. Each grant is wrapped between BeforeBonus and AfterBonus events, on channels that Init
 * creates and Dispose destroys. The handlers also give display text and fold many reward lists
 * into one list, with one merged record per type, or per classId or attribute for items and
 * attributes. Every lookup uses the dictionary indexer, so an unregistered type, or any type after
 * Dispose, throws KeyNotFoundException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mars.Core;

public class BonusMgr {
    public static BonusMgr Instance = new BonusMgr();

    /// <summary>
    /// Maps each handler's type string to its single handler instance; it is filled only in the
    /// constructor.
    /// </summary>
    private Dictionary<string, BonusFunc> bonusFuncDic = new Dictionary<string, BonusFunc>();

    /// <summary>
    /// Each Add would throw on a repeated key, so the four handlers must report distinct type
    /// strings.
    /// </summary>
    private BonusMgr() {
        BonusFunc func = new BonusPlayerExpFunc();
        bonusFuncDic.Add(func.type, func);

        func = new BonusMoneyFunc();
        bonusFuncDic.Add(func.type, func);

        func = new BonusPlayerItemFunc();
        bonusFuncDic.Add(func.type, func);

        func = new BonusAttributeFunc();
        bonusFuncDic.Add(func.type, func);
    }

    public void Init() {
        EventSystem.Instance.CreateEventChannel("BeforeBonus");
        EventSystem.Instance.CreateEventChannel("AfterBonus");
    }

    public void Dispose() {
        EventSystem.Instance.DestroyEventChannel("BeforeBonus");
        EventSystem.Instance.DestroyEventChannel("AfterBonus");
        bonusFuncDic.Clear();
    }

    /// <summary>
    /// 检查是否能发这个奖励
    /// </summary>
    public string CheckCanDoBonus(Player player, Dbase bonusDb) {
        var type = bonusDb.QueryString("type");
        // Returns the handler's error text, or null when the bonus may be granted; all four
        // registered handlers return null.
        return bonusFuncDic[type].CheckBonus(player, bonusDb);
    }

    /// <summary>
    /// Stops at the first record that fails and returns its error; returns null when all records
    /// pass or the array is empty.
    /// </summary>
    public string CheckDoBonus(Player player, Dbase[] list) {
        string err = null;
        for (int i = 0; i < list.Length; i++) {
            err = CheckCanDoBonus(player, list[i]);
            if (err != null) {
                break;
            }
        }
        return err;
    }

    /// <summary>
    /// 发奖，bonusFrom作为提示信息
    /// </summary>
    public void DoBonus(Player player, Dbase bonusDb, string bonusFrom = "") {
        // BeforeBonus is published before the handler runs, so subscribers see the bonus before it
        // is applied, and AfterBonus with the same args once it is.
        if (bonusDb == null) return;
        var type = bonusDb.QueryString("type");
        // The record is wrapped rather than published directly, so subscribers read it back
        // through the "bonusDb" key.
        var db = new Dbase();
        db.Add("bonusDb", bonusDb);
        EventSystem.Instance.PublishEvent("BeforeBonus", db);
        bonusFuncDic[type].DoBonus(player, bonusDb, bonusFrom);
        EventSystem.Instance.PublishEvent("AfterBonus", db);
    }

    public void DoBonus(Player player, Dbase[] list, string bonusFrom) {
        // A null array is ignored, and the single-record overload skips null entries; records are
        // granted in array order, each with its own pair of events.
        if (list == null) return;
        for (int i = 0; i < list.Length; i++) {
            DoBonus(player, list[i], bonusFrom);
        }
    }

    public string GetBonusDesc(Dbase[] list) {
        // Each record fills the slot at its own index, so an empty description, such as exp or
        // money with num 0, still takes a slot in the array that is joined with commas.
        var strs = new string[list.Length];
        for (int i = 0; i < list.Length; i++) {
            var db = list[i];
            var type = db.QueryString("type");
            strs[i] = bonusFuncDic[type].GetBonusDesc(db);
        }
        return StringUtil.ImplodeString(strs, ",");
    }

    public string GetBonusDesc(List<Dbase> list) {
        // Copies the list to an array and reuses the array overload.
        return GetBonusDesc(list.ToArray());
    }

    /// <summary>
    /// 合并多个奖励列表为一个列表
    /// </summary>
    /// <param name="lists">要合并的列表</param>
    /// <returns>合并后的列表</returns>
    public List<Dbase> MergeBonuses(List<Dbase[]> lists) {
        // One merged value per type: "item" and "attribute" keep a record per classId or attribute,
        // the others sum into a single num.
        var result = new List<Dbase>();
        // Keyed by bonus type; each value is what that type's BuildMergedBonus returned, created
        // the first time the type appears.
        var mapList = new Dictionary<string, System.Object>();
        for (int i = 0; i < lists.Count; i++) {
            foreach (var db in lists[i]) {
                var type = db.QueryString("type");
                var func = bonusFuncDic[type];
                System.Object merged;
                if (!mapList.TryGetValue(type, out merged)) {
                    merged = func.BuildMergedBonus();
                    mapList.Add(type, merged);
                }
                // E.g. lists [exp 5, item A num 1] and [exp 3, item A num 2, item B num 1] leave
                // the exp record at num 8 and the item dictionary with A at 3 and B at 1.
                func.MergeBonus(merged, db);
            }
        }
        // Output order follows dictionary enumeration, not input order. Dbase is tested first, so
        // the exp and money records take that branch, while the item and attribute dictionaries
        // take the IDictionary branch and contribute their Values.
        foreach (var pair in mapList) {
            System.Object value = pair.Value;
            if (value is Dbase) {
                result.Add((Dbase)value);
            }
            else if (value is IList) {
                var list = (IList)value;
                foreach (var item in list) {
                    result.Add((Dbase)item);
                }
            }
            else if (value is IDictionary) {
                foreach (var item in ((IDictionary)value).Values) {
                    result.Add((Dbase)item);
                }
            }
            else {
                // A merged value of any other kind is logged and left out of the result.
                LogMgr.Instance.Error("Error type:{0}", value.GetType());
            }
        }

        return result;
    }

    /// <summary>
    /// Reads only the "exp" and "money" keys of the config and adds an exp record, then a money
    /// record, for each key present; a config with neither key gives an empty array.
    /// </summary>
    public Dbase[] BuildBonusList(Player player, Dbase bonusConfig, string bonusFrom) {
        var result = new List<Dbase>();
        if (bonusConfig.ContainsKey("exp")) {
            result.Add(new Dbase(new object[] {
                "type", "exp",
                "num",bonusConfig.QueryInt("exp")
            }));
        }
        if (bonusConfig.ContainsKey("money")) {
            result.Add(new Dbase(new object[] {
            "type", "money",
            "num",bonusConfig.QueryInt("money")
        }));
        }
        return result.ToArray();
    }

    /// <summary>
    /// There is one subclass per reward type, and BonusMgr dispatches to it by the type property;
    /// MergeBonus receives the object that the same subclass's BuildMergedBonus created.
    /// </summary>
    public abstract class BonusFunc {
        public abstract string type { get; }

        /// <summary>
        /// 检查能否且给某个角色发某个奖励
        /// </summary>
        /// <param name="player">角色</param>
        /// <param name="db">奖励</param>
        /// <returns>如果错误信息</returns>
        public abstract string CheckBonus(Player player, Dbase db);

        /// <summary>
        /// 给某个角色发某个奖励
        /// </summary>
        /// <param name="player">角色</param>
        /// <param name="db">奖励</param>
        /// <param name="bonusFrom">发奖原因</param>
        public abstract void DoBonus(Player player, Dbase db, string bonusFrom);

        /// <summary>
        /// 奖励的描述
        /// </summary>
        public abstract string GetBonusDesc(Dbase db);

        /// <summary>
        /// 用来在合并多个相同类型的奖励的时候，记录合并之后的奖励
        /// </summary>
        /// <returns>合并记录类型，可能是List，也可能是dbase</returns>
        public abstract System.Object BuildMergedBonus();

        /// <summary>
        /// 合并第一个参数的奖励至 合并后奖励
        /// </summary>
        public abstract void MergeBonus(System.Object merged, Dbase bonus);

        /// <summary>
        /// Sums bonus's num into the merged record of its keyName value, made on first use.
        /// </summary>
        protected void MergeByKey(Dictionary<string, Dbase> merged, string keyName, Dbase bonus) {
            var key = bonus.QueryString(keyName);
            Dbase record;
            if (!merged.TryGetValue(key, out record)) {
                // A new record starts at num 0 and carries this handler's type plus the key, so it
                // can be granted like any single record.
                record = new Dbase(new object[] { "type", type, keyName, key, "num", 0 });
                merged.Add(key, record);
            }
            // E.g. two item bonuses with classId A and num 2 and 3 leave one record A with num 5.
            record.Set("num", record.QueryInt("num") + bonus.QueryInt("num"));
        }
    }

    /// <summary>
    /// 指挥官经验
    /// </summary>
    public class BonusPlayerExpFunc : BonusFunc {
        public override string type {
            get {
                return "exp";
            }
        }

        public override string CheckBonus(Player player, Dbase db) {
            return null;
        }

        public override void DoBonus(Player player, Dbase db, string bonusFrom) {
            int score = db.QueryInt("num");
            // At the total exp of the max level nothing is added; the loop levels up until exp to
            // next level is positive again or the top level is reached, so one large grant can pass
            // several levels.
            var currlevelTotalExp = Player.Curr.ChapterData.Exp;
            if (PlayerMgr.Instance.GetTotalExpToLevel(PlayerMgr.MAX_LEVEL) == currlevelTotalExp) {
                return;
            }
            Player.Curr.ChapterData.Exp += score;
            var expToNextLevel = PlayerMgr.Instance.GetExpToNextLevel();
            while (expToNextLevel <= 0 && Player.Curr.ChapterData.Level < PlayerMgr.MAX_LEVEL) {
                PlayerMgr.Instance.LevelUp();
                expToNextLevel = PlayerMgr.Instance.GetExpToNextLevel();
            }
            // Both refresh events are published on every grant that gets past the max-level check,
            // whether or not a level was gained.
            EventSystem.Instance.PublishEvent("RefreshExp", new Dbase());
            EventSystem.Instance.PublishEvent("RefreshAttrbite", new Dbase());
        }

        public override string GetBonusDesc(Dbase db) {
            int num = db.QueryInt("num");
            if (num == 0) {
                return string.Empty;
            }
            return "经验：" + num;
        }

        public override object BuildMergedBonus() {
            // A single record collects all exp, starting at num 0.
            return new Dbase(new object[] {"type",type, "num", 0});
        }

        public override void MergeBonus(object merged, Dbase bonus) {
            var mergedD = (Dbase)merged;
            mergedD.Set("num", mergedD.QueryInt("num") + bonus.QueryInt("num"));
        }
    }

    /// <summary>
    /// 金钱
    /// </summary>
    public class BonusMoneyFunc : BonusFunc {
        public override string type {
            get {
                return "money";
            }
        }

        public override string CheckBonus(Player player, Dbase db) {
            return null;
        }

        public override void DoBonus(Player player, Dbase db, string bonusFrom) {
            // While SweeperMgr reports play, money goes to the chapter's Coin; otherwise it goes
            // to the profile's Money. ShopDlg.RefreshMoney reads from the same two places.
            if (SweeperMgr.Instance.IsPlaying) {
                player.ChapterData.Coin += db.QueryInt("num");
            }
            else {
                player.Profile.Money += db.QueryInt("num");
            }
            EventSystem.Instance.PublishEvent("RefreshMoney", new Dbase());
        }

        public override string GetBonusDesc(Dbase db) {
            int num = db.QueryInt("num");
            if (num == 0) {
                return string.Empty;
            }
            return "金钱：" + num;
        }

        public override object BuildMergedBonus() {
            return new Dbase(new object[] { "type", type, "num", 0 });
        }

        public override void MergeBonus(object merged, Dbase bonus) {
            var mergedD = (Dbase)merged;
            mergedD.Set("num", mergedD.QueryInt("num") + bonus.QueryInt("num"));
        }
    }

    /// <summary>
    /// 玩家物品
    /// </summary>
    public class BonusPlayerItemFunc : BonusFunc {
        public override string type {
            get {
                return "item";
            }
        }

        public override string CheckBonus(Player player, Dbase db) {
            return null;
        }

        public override void DoBonus(Player player, Dbase db, string bonusFrom) {
            int amount = db.QueryInt("num");
            string classId = db.QueryString("classId");
            var extre = db.QueryDbase("extre");
            // Amount, classId and the optional "extre" record go to PlayerMgr; RefreshItem then
            // lets listeners such as the shop's bag list redraw.
            PlayerMgr.Instance.DoBonus(classId, amount, true, extre);
            EventSystem.Instance.PublishEvent("RefreshItem", new Dbase());
        }

        public override string GetBonusDesc(Dbase db) {
            string name = db.QueryString("classId");
            if (name.Equals(string.Empty)) {
                return string.Empty;
            }
            return "物品：" + name;
        }

        public override object BuildMergedBonus() {
            // One record per classId, its num summed.
            return new Dictionary<string, Dbase>();
        }

        public override void MergeBonus(object merged, Dbase bonus) {
            MergeByKey((Dictionary<string, Dbase>)merged, "classId", bonus);
        }
    }

    /// <summary>
    /// 玩家属性
    /// </summary>
    public class BonusAttributeFunc : BonusFunc {
        public override string type {
            get {
                return "attribute";
            }
        }

        public override string CheckBonus(Player player, Dbase db) {
            return null;
        }

        public override void DoBonus(Player player, Dbase db, string bonusFrom) {
            int amount = db.QueryInt("num");
            string attribute = db.QueryString("attribute");
            // Adds the amount to the named entry of the fight data's bonus attributes, then calls
            // SetFightData on the current chapter data before RefreshAttrbite is announced.
            PlayerMgr.Instance.fightData.bonusAttr[attribute] += amount;
            Player.Curr.ChapterData.SetFightData();
            EventSystem.Instance.PublishEvent("RefreshAttrbite", new Dbase());
        }

        public override string GetBonusDesc(Dbase db) {
            string name = db.QueryString("attribute");
            if (name.Equals(string.Empty)) {
                return string.Empty;
            }
            return "物品：" + name;
        }

        public override object BuildMergedBonus() {
            // Keeps one record per attribute name, with num summed through MergeByKey.
            return new Dictionary<string, Dbase>();
        }

        public override void MergeBonus(object merged, Dbase bonus) {
            MergeByKey((Dictionary<string, Dbase>)merged, "attribute", bonus);
        }
    }
}

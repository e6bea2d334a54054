/*
 * Keeps per-chapter player progress in a Dbase-backed data object, where each property reads and
 * writes one string key through Get and Set. SetFightData snapshots the live fight state from
 * PlayerMgr into the fightdata entry. FightData's constructor reads those buffs and bonuses back
 * when it resumes a fighter. ResetChapterCalc zeroes the run counters when a chapter starts.
 */
using Mars.Core;

public class ChapterData : DataObject
{
    public ChapterData(Player domain, Dbase db) : base(domain, null, db, true)
    {
        
    }

    public int Level{
          get { return this.Get<int>("level"); }
          set { this.Set<int>("level", value); }
    }

    public int Exp{
          get { return this.Get<int>("exp"); }
          set { this.Set<int>("exp", value); }
    }

    public int Coin{
          get { return this.Get<int>("coin"); }
          set { this.Set<int>("coin", value); }
    }

    public int Diamonds{
          get { return this.Get<int>("diamonds"); }
          set { this.Set<int>("diamonds", value); }
    }

    public Dbase Equips{
          get { return this.Get<Dbase>("equips"); }
          set { this.Set<Dbase>("equips", value); }
    }

    public Dbase Items{
          get { return this.Get<Dbase>("items"); }
          set { this.Set<Dbase>("items", value); }
    }

    public Dbase FightData{
          get { return this.Get<Dbase>("fightdata"); }
          set { this.Set<Dbase>("fightdata", value); }
    }

    public int BeginLevel{
          get { return this.Get<int>("beginLevel"); }
          set { this.Set<int>("beginLevel", value); }
    }

    public int KillCommon{
          get { return this.Get<int>("killCommon"); }
          set { this.Set<int>("killCommon", value); }
    }

    public int KillRare{
          get { return this.Get<int>("killRare"); }
          set { this.Set<int>("killRare", value); }
    }

    public int KillElite{
          get { return this.Get<int>("killElite"); }
          set { this.Set<int>("killElite", value); }
    }

    public int KillBoss{
          get { return this.Get<int>("killBoss"); }
          set { this.Set<int>("killBoss", value); }
    }

    public int CoverStoneAmount{
          get { return this.Get<int>("coverStoneAmount"); }
          set { this.Set<int>("coverStoneAmount", value); }
    }

    public int PrefectLevel{
          get { return this.Get<int>("prefectLevel"); }
          set { this.Set<int>("prefectLevel", value); }
    }

    /// <summary>
    /// Copies each buff and bonus entry into new Dbase objects, so the stored snapshot keeps the
    /// values as they are now rather than the live dictionaries. The keys lifePercent, manaPercent,
    /// buffs and bonusAttr are the ones FightData's constructor reads back.
    /// </summary>
    public void SetFightData()
    {
        Dbase tmpBuffs = new Dbase();
        Dbase tmpBonusAttr = new Dbase();
        Dbase db = new Dbase();
        FightData fd = PlayerMgr.Instance.fightData;
        foreach (var data in fd.buffs)
        {
            tmpBuffs.Add(data.Key, data.Value);
        }

        foreach (var data in fd.bonusAttr)
        {
             tmpBonusAttr.Add(data.Key, data.Value);
        }
        db.Add("lifePercent", fd.GetLifePercent());
        db.Add("manaPercent", fd.GetManaPercent());
        db.Add("buffs", tmpBuffs);
        db.Add("bonusAttr", tmpBonusAttr);
        this.FightData = db;
    }

    /// <summary>
    /// Treats each chapter as 20 levels, so chapter 3, level 5 gives BeginLevel (3 - 1) * 20 + 5 =
    /// 45; every kill and stone counter starts again at 0.
    /// </summary>
    public void ResetChapterCalc(int chapter, int chapterlevel){
        this.KillBoss = 0;
        this.BeginLevel = (chapter - 1) * 20 + chapterlevel;
        this.KillCommon = 0;
        this.KillRare = 0;
        this.KillElite = 0;
        this.PrefectLevel = 0;
        this.CoverStoneAmount = 0;
    }
}

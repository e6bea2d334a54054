/*
 * Player is the Domain that owns five data objects, each built from the sub-Dbase under its own
 * key: profile, prop, partners, equipments and chapterData. Refresh updates only the parts whose
 * key appears in the incoming Dbase. ExportToDbase writes all five parts back under the same keys,
 * so exported data can be fed back to Refresh. The static Curr holds the active player, and
 * CreatePlayer sets it unless told not to.
 */
using UnityEngine;
using DG.Tweening;
using Mars.Core;

public class Player : Domain
{
    public PlayerProfile Profile;
    public PropContainer Prop;
    public Partners Partners;
    public EquipmentContainer Equipments;
	public ChapterData ChapterData;
	
	/// <summary>
	/// Adding a part means using one key consistently here, in Refresh and in ExportToDbase.
	/// </summary>
	public Player(string domainKey, Dbase db, int domainType = 0) : base(domainKey, domainType)
    {
        Profile = new PlayerProfile(this, db.QueryDbase("profile"));
        Prop = new PropContainer(this, db.QueryDbase("prop"));
        Partners = new Partners(this, db.QueryDbase("partners"));
        Equipments = new EquipmentContainer(this, db.QueryDbase("equipments"));
		ChapterData = new ChapterData(this, db.QueryDbase("chapterData"));
    }

    public override void Refresh(Mars.Core.Dbase db)
    {
        // Refresh is partial: a key missing from db leaves that part as it was.
        if (db.ContainsKey("profile"))
        {
            Profile.Refresh(db.QueryDbase("profile"));
        }

        if (db.ContainsKey("prop"))
        {
            Prop.Refresh(db.QueryDbase("prop"));
        }

        if (db.ContainsKey("partners"))
        {
            Partners.Refresh(db.QueryDbase("partners"));
        }

        if (db.ContainsKey("equipments"))
        {
            Equipments.Refresh(db.QueryDbase("equipments"));
        }

		if (db.ContainsKey("chapterData"))
        {
            ChapterData.Refresh(db.QueryDbase("chapterData"));
        }
    }

    public override Mars.Core.Dbase ExportToDbase()
    {
        Dbase db = new Dbase();
        db.Set("profile", Profile.GetReadOnlyDbase());
        db.Set("prop", Prop.GetReadOnlyDbase());
        db.Set("partners", Partners.GetReadOnlyDbase());
        db.Set("equipments", Equipments.GetReadOnlyDbase());
		db.Set("chapterData", ChapterData.GetReadOnlyDbase());
        return db;
    }

    /// <summary>
    /// The value comes back as an untyped object, so callers must cast it.
    /// </summary>
    public object QueryProfile(string key)
    {
        return Profile.Get<object>(key);
    }

    #region Static Member

    /// <summary>
    /// With replaceCurr false, a player is built without touching Curr, for example when loading a
    /// second player's data.
    /// </summary>
    public static Player CreatePlayer(Dbase db, string guid = "me", bool replaceCurr = true)
    {
        Player newPlayer = new Player(guid, db);
        if (replaceCurr) {
            Curr = newPlayer;
        }
        return newPlayer;
    }

    /// <summary>
    /// Curr is shared static state and stays null until CreatePlayer runs or it is assigned
    /// directly.
    /// </summary>
    static Player curr;
    public static Player Curr
    {
        get { return curr; }
        set { curr = value; }
    }

    #endregion
}

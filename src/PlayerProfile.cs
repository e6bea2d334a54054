/*
 * PlayerProfile is a DataObject created with no index and isDirty true. It stores the player's
 * scalar values and nested Dbase values under string keys. Chapter progress is kept under one key
 * per chapter, built as "zj_" plus the chapter number. SetChapterFinishLevel only raises that
 * value, and IsChapterFinished compares it with the chapter's TotalLevel from ChapterMgr.
 */
using UnityEngine;
using Mars.Core;

public class PlayerProfile : DataObject
{
	public PlayerProfile(Player domain, Dbase db) : base(domain, null, db, true){}
	
	/// <summary>
	/// 玩家当前正在闯哪个章节
	/// </summary>
	public int PlayingChapter{
		get { return Get<int>("zj_pid"); }
		set { Set("zj_pid", value); }
	}
	
	/// <summary>
	/// 玩家当前正在闯哪个章节的第几关
	/// </summary>
	public int PlayingChapterLevel{
		get { return Get<int>("zj_plv"); }
		set { Set("zj_plv", value); }
	}
	
	/// <summary>
	/// 玩家当前正在闯哪个章节的关卡的第几个随机数（随机数是在关卡配置中的MapRandList字段配置）
	/// </summary>
	public int PlayingChapterRand{
		get { return Get<int>("zj_prs"); }
		set { Set("zj_prs", value); }
	}
	
	/// <summary>
	/// Progress never goes down. For chapter 3, if key zj_3 holds 5, calling with level 4 writes
	/// nothing, while level 6 writes 6.
	/// </summary>
	public void SetChapterFinishLevel(int chapter, int level){
		string name = "zj_"+chapter;
		int finished = GetChapterFinishLevel(chapter);
		if(finished >= level)
			return;
		
		Set(name, level);
	}
	
	/// <summary>
	/// For example, chapter 3 reads the key zj_3.
	/// </summary>
	public int GetChapterFinishLevel(int chapter){
		string name = "zj_"+chapter;
		return Get<int>(name);
	}
	
	/// <summary>
	/// The result is true only when the stored level exactly equals the config's TotalLevel. The
	/// config returned by GetChapter is dereferenced without a check.
	/// </summary>
	public bool IsChapterFinished(int chapter){
		int level = GetChapterFinishLevel(chapter);
		ChapterCfg config = ChapterMgr.Instance.GetChapter(chapter);
		return level == config.TotalLevel;
	}
	
	public int Level
    {
        get { return Get<int>("level"); }
        set { Set("level", value); }
    }
	
	public int Money
    {
        get { return Get<int>("money"); }
        set { Set("money", value); }
    }

    public int Diamonds
    {
        get { return Get<int>("diamonds"); }
        set { Set("diamonds", value); }
    }

    public int Exp
    {
        get { return Get<int>("exp"); }
        set { Set("exp", value); }
    }
    
    /// <summary>
    /// 背包扩展页数
    /// </summary>
    public int BagPage
    {
    	get { return Get<int>("bagpage"); }
    	set { Set("bagpage", value); }
    }
    
    /// <summary>
    /// ShopSell and Eggs hold nested Dbase values rather than scalars.
    /// </summary>
    public Dbase ShopSell
    {
    	get { return Get<Dbase>("shopsell"); }
        set { Set("shopsell", value); }
    }
    
	public Dbase Eggs
    {
    	get { return Get<Dbase>("eggs"); }
        set { Set("eggs", value); }
    }
}

/*
 * Holds one fighter's combat stats: base values loaded from a Dbase, equipment additions in the
 * ext_ fields, chapter bonuses in bonusAttr, and buffs mapped to remaining rounds. The constructor
 * loads base stats, then either restores percentages, buffs and bonuses from the chapter snapshot
 * or parses buffs from the Dbase, and finally rebuilds life and mana from the percentages.
 * Effective max life is max_life + ext_maxLife + bonusAttr[maxLife], and effective max mana is
 * max_mana + ext_maxMana. A buff round value of -2 never changes, and -1 marks a buff for removal.
 */
using Mars.Core;
using System.Collections.Generic;

public class FightData    
{
    /// <summary>
    /// Percent of effective max, truncated to a whole number by the update methods;
    /// RefreshLifeAttribute and RefreshManaAttribute rebuild life and mana from it.
    /// </summary>
    private float lifePercent;
    private float manaPercent;

    /// <summary>
    /// Base stats as read from the Dbase; GetAttributeData returns these without the ext_ or bonus
    /// parts.
    /// </summary>
    public int level; 
    public int life;
    public int max_life;
    public int mana;
    public int max_mana;
    public int attack; 
    public int phy_defend;
    public int mag_defend;
    public int backshock;
    public int dodge;
    public int tenacity;	
    public int hitrate; 		
    public int penetrated;  	
    public int crit; 			    
    public int realInjury; 		
    public int block; 		
    public int doublehit; 		
    public int vampire; 		
    public int mitigation; 		
    public int adddamage; 	
    public int increaseDamage; 	
    public int range;

    /// <summary>
    /// Equipment additions, rebuilt from zero by RefreshAllExtreAttr through EquipAddAttribute.
    /// </summary>
    public int ext_attack; 
    public int ext_phyDefend;
    public int ext_magDefend;
    public int ext_maxLife;
    public int ext_maxMana;
    public int ext_tenacity;	
    public int ext_dodge;
    public int ext_hitrate; 		
    public int ext_penetrated;  			
    public int ext_crit; 			    	
    public int ext_realInjury; 		
    public int ext_vampire; 		
    
    public int round;
    public string[] skills;
    public MPos pos;
    public int mastery;
    /// <summary>
    /// Buff id to remaining rounds; -2 is never counted down, and -1 is removed by the next
    /// RefreshBuffs.
    /// </summary>
    public Dictionary<string , int> buffs;
    /// <summary>
    /// Phase and resistance values keyed by the eight phase constants, filled from the Dbase in the
    /// constructor.
    /// </summary>
    public Dictionary<string , int> phaces;

    /// <summary>
    /// Chapter bonuses; ChapterBonusAttribute can only raise keys that InitBonusAttr created.
    /// </summary>
    public Dictionary<string, int> bonusAttr;
    public FightDataType dataType;

    /// <summary>
    /// Keys shared by the Dbase fields, bonusAttr, EquipAddAttribute and the attribute switches;
    /// ALL is matched by IsAllAttributeBuff, so a buff effect with it applies to whatever attribute
    /// is asked for.
    /// </summary>
    public const string ALL = "all";
    public const string LIFE = "life";
    public const string MANA = "mana";
    public const string CRIT = "crit";
    public const string LEVEL = "level";
    public const string RANGE = "range";
    public const string DODGE = "dodge";
    public const string BLOCK = "block";
    public const string ATTACK = "attack";	
    public const string MAXLIFE = "maxLife";	
    public const string MAXMANA = "maxMana";	
    public const string VAMPIRE = "vampire";	
    public const string HITRATE = "hitrate";	
    public const string TENACITY = "tenacity";	
    public const string PHYDEFEND = "phyDefend";	
    public const string MAGDEFEND = "magDefend";	
    public const string BACKSHOCK = "backshock";	
    public const string ADDDAMAGE = "adddamage";	
    public const string DOUBLEHIT = "doublehit";	
    public const string MITIGATION = "mitigation";	
    public const string PENETRATED = "penetrated";	
    public const string REALINJURY = "realInjury";

    public const string LANDPHASE = "landPhase";
    public const string FIREPHASE = "firePhase";
    public const string WINDPHASE = "windPhase";
    public const string WATERPHASE = "waterPhase";


    public const string LANDRESISTANCE = "landResistance";
    public const string FIRERESISTANCE = "fireResistance";
    public const string WINDRESISTANCE = "windResistance";
    public const string WATERRESISTANCE = "waterResistance";

    /// <summary>
    /// Maps each phase key, and below each resistance key, to its display text.
    /// </summary>
    public static Dictionary<string , string > PHASENAME = new Dictionary<string, string>(){
        { LANDPHASE, "地相"},
        { FIREPHASE, "火相"},
        { WINDPHASE, "风相"},
        { WATERPHASE, "水相"}
    };

    public static Dictionary<string , string > PHASEDEFENDNAME = new Dictionary<string, string>(){
        { LANDRESISTANCE, "地抗"},
        { FIRERESISTANCE, "火抗"},
        { WINDRESISTANCE, "风抗"},
        { WATERRESISTANCE, "水抗"}
    };

    /// <summary>
    /// Current and max life and mana are read from the same keys, so outside the resume path life
    /// and mana start at their max.
    /// </summary>
    public FightData(Dbase db, MPos pos, float lifePercent = 0f, float manaPercent = 0f){
        this.level = db.QueryInt(LEVEL);
        this.range = db.QueryInt(RANGE);

        this.life = db.QueryInt(LIFE);
        this.mana = db.QueryInt(MANA);
        this.max_mana = db.QueryInt(MANA);
        this.max_life = db.QueryInt(LIFE);   
        
        
        this.crit = db.QueryInt(CRIT);                  //暴击
        this.block = db.QueryInt(BLOCK);                //格挡
        this.dodge = db.QueryInt(DODGE);                //闪避
        this.attack = db.QueryInt(ATTACK);      
        this.hitrate = db.QueryInt(HITRATE);            //命中
        this.vampire = db.QueryInt(VAMPIRE);            //吸血
        this.tenacity = db.QueryInt(TENACITY);          //韧性
        this.doublehit = db.QueryInt(DOUBLEHIT);        //连击几率 
        this.adddamage = db.QueryInt(ADDDAMAGE);        //伤害增加 
        this.backshock = db.QueryInt(BACKSHOCK);        //反震  
        this.phy_defend = db.QueryInt(PHYDEFEND);       //物防  
        this.mag_defend = db.QueryInt(MAGDEFEND);       //法防
        this.penetrated = db.QueryInt(PENETRATED);      //穿透
        this.realInjury = db.QueryInt(REALINJURY);      //真实伤 
        this.mitigation = db.QueryInt(MITIGATION);      //免伤

        // Overwritten below when a saved lifePercent is passed; RefreshLifeAttribute reads it at
        // the end.
        this.lifePercent = (int)(((float)life / (float)max_life) * 100);
        this.manaPercent = (int)(((float)mana / (float)max_mana) * 100);
        this.pos = pos;
        this.buffs = new Dictionary<string, int>();
        this.phaces = new Dictionary<string , int>();
        this.bonusAttr = new Dictionary<string, int>();

        // Must run before the saved-bonus copy and the final refresh, which index
        // bonusAttr[maxLife] and would throw KeyNotFoundException on a missing key.
        this.InitPhases();
        this.InitBonusAttr();

        // A nonzero lifePercent means resuming: buffs and bonuses come from the snapshot
        // ChapterData.SetFightData stored, and any buffs string in db is ignored. A lifePercent of
        // 0 takes the other path.
        if(lifePercent != 0f){
            this.lifePercent = lifePercent;
            this.manaPercent = manaPercent;
            Dbase tmpDb = Player.Curr.ChapterData.FightData.QueryDbase("buffs");
            foreach (var data in tmpDb)
            {
                this.buffs.Add(data.Key, (int)data.Value);
            }
            Dbase bonusDb = Player.Curr.ChapterData.FightData.QueryDbase("bonusAttr");
            foreach (var data in bonusDb)
            {
                // Saved values overwrite the zero defaults by key, and saved keys that
                // InitBonusAttr did not create are added.
                this.bonusAttr[data.Key] = (int)data.Value;
            }
        }else if(!string.IsNullOrEmpty(db.QueryString("buffs"))){
            string[] buffs = db.QueryString("buffs").Split(new char[]{','});
            foreach(var buff in buffs){
                if(!string.IsNullOrEmpty(buff) && int.Parse(buff) != 0){
                    this.buffs.Add(buff, BuffsMgr.Instance.GetBuffRound(buff));
                }
            }
        }
        

        if(!string.IsNullOrEmpty(db.QueryString("skills"))){
            this.skills = db.QueryString("skills").Split(',');
        }

        // Keys are copied to a list first, so the dictionary is not written while its Keys
        // collection is being enumerated; each phase then takes its value from db under the same
        // key.
        List<string> phaseKeyArr = new List<string>();
        foreach (var key in this.phaces.Keys)
        {
            phaseKeyArr.Add(key);
        }

        foreach (var key in phaseKeyArr)
        {
            this.phaces[key] = db.QueryInt(key);
        }

        // Rebuilds life and mana as percent times (max + ext, plus the bonus for life). For example,
        // max_life 200 at 50 gives life 100.
        this.RefreshLifeAttribute();
        this.RefreshManaAttribute();
    }

    /// <summary>
    /// Starts all eight phase and resistance keys at 0, so the constructor's key list covers each
    /// of them.
    /// </summary>
    private void InitPhases(){
        this.phaces.Add(LANDPHASE, 0);
        this.phaces.Add(FIREPHASE, 0);
        this.phaces.Add(WINDPHASE, 0);
        this.phaces.Add(WATERPHASE, 0);

        this.phaces.Add(LANDRESISTANCE, 0);
        this.phaces.Add(FIRERESISTANCE, 0);
        this.phaces.Add(WINDRESISTANCE, 0);
        this.phaces.Add(WATERRESISTANCE, 0);
    }

    /// <summary>
    /// Lists the attributes a chapter bonus can raise; keys not listed here, such as life or level,
    /// are ignored by ChapterBonusAttribute. ClearBonusAttr calls this again on a fresh dictionary.
    /// </summary>
    private void InitBonusAttr(){
        this.bonusAttr.Add(MANA, 0);
        this.bonusAttr.Add(CRIT, 0);                  //暴击
        this.bonusAttr.Add(DODGE, 0);                //闪避
        this.bonusAttr.Add(ATTACK, 0);      
        this.bonusAttr.Add(MAXLIFE, 0);
        this.bonusAttr.Add(HITRATE, 0);            //命中
        this.bonusAttr.Add(TENACITY, 0);          //韧性
        this.bonusAttr.Add(PHYDEFEND, 0);       //物防  
        this.bonusAttr.Add(MAGDEFEND, 0);       //法防
        this.bonusAttr.Add(PENETRATED, 0);      //穿透
        this.bonusAttr.Add(LANDPHASE, 0);
        this.bonusAttr.Add(FIREPHASE, 0);
        this.bonusAttr.Add(WINDPHASE, 0);
        this.bonusAttr.Add(WATERPHASE, 0);
        this.bonusAttr.Add(LANDRESISTANCE, 0);
        this.bonusAttr.Add(FIRERESISTANCE, 0);
        this.bonusAttr.Add(WINDRESISTANCE, 0);
        this.bonusAttr.Add(WATERRESISTANCE, 0);
    }

    /// <summary>
    /// Floors life at 0 and recomputes the percent against effective max life. With max_life 200,
    /// ext 50 and bonus 0, life 200 hit for 75 gives 125 and percent (int)(125 / 250 * 100) = 50.
    /// Only a PARTNER publishes RefreshAttrbite, with an empty Dbase.
    /// </summary>
    public void DoDamage(int damage){
		this.life -= damage;
        this.life = this.life <= 0 ? 0 : this.life;
        int MLife = this.max_life + this.ext_maxLife + this.bonusAttr[MAXLIFE];
        this.lifePercent = (int)(((float)this.life / (float)MLife) * 100);
        if(this.dataType == FightDataType.PARTNER){
            Mars.Core.EventSystem.Instance.PublishEvent(EventDefine.RefreshAttrbite, new Dbase());
        }
	}

    /// <summary>
    /// Adds the cure and caps it at effective max life; healing 80 on 200 of 250 gives 250 and
    /// percent 100.
    /// </summary>
    public void DoCure(int cure){
		this.life += cure;
        int MLife = this.max_life + this.ext_maxLife + this.bonusAttr[MAXLIFE];
        this.life = this.life > MLife ? MLife : this.life;
        this.lifePercent = (int)(((float)this.life / (float)MLife) * 100);
	}

    /// <summary>
    /// Refills both to effective max; mana's max has no bonus part because bonusAttr has no maxMana
    /// key.
    /// </summary>
    public void DoCureAll() {
        this.life = this.max_life + this.ext_maxLife + this.bonusAttr[MAXLIFE];
        this.lifePercent = 100;
        this.mana = this.max_mana + this.ext_maxMana;
        this.manaPercent = 100;
    }

    /// <summary>
    /// Caps at max_mana + ext_maxMana: mana 30 of a 50 max plus 40 gives 50 and percent 100.
    /// </summary>
    public void AddMana(int count){
        int MMana = this.max_mana + this.ext_maxMana;
        int tmpMana = this.mana + count;
        this.mana = tmpMana > MMana ? MMana : tmpMana;
        this.manaPercent = (int)(((float)this.mana / (float)MMana) * 100);
    }

    /// <summary>
    /// Floors at 0: with a 50 max, costing 25 from 50 gives 25 and percent 50.
    /// </summary>
    public void CostMana(int count) {
        int MMana = this.max_mana + this.ext_maxMana;
        int tmpMana = this.mana - count;
        this.mana = tmpMana >= 0 ? tmpMana : 0;
        this.manaPercent = (int)(((float)this.mana / (float)MMana) * 100);
    }

    /// <summary>
    /// A new buff starts at BuffsMgr's round count. An existing one gains that many more rounds
    /// unless it is at -2, which stays.
    /// </summary>
    public void AddBuff(string key){
        bool hasBuff = this.buffs.ContainsKey(key);
        if(hasBuff){
            var value = this.buffs[key];
            if(value != -2){
                int add = BuffsMgr.Instance.GetBuffRound(key);
                this.buffs[key] = value + add;
            }
        }else{
            int round = BuffsMgr.Instance.GetBuffRound(key);
            this.buffs.Add(key, round);
        }
    }

    /// <summary>
    /// Counts a buff down by one round while it is above 0 and removes it at 0 or below, except at
    /// -2, where it is left as it is.
    /// </summary>
    public void RemoveBuff(string key){
        bool hasBuff = this.buffs.ContainsKey(key);
        if(hasBuff){
            var value = this.buffs[key];
            if(value != -2){
                int round = this.buffs[key];
                if(round > 0){
                    this.buffs[key] = round - 1;
                }else{
                    this.buffs.Remove(key);
                }
            }
        }
    }

    //回合结束剩余回合数
    public void RefreshBuffs() {
        // Collects keys first because the dictionary cannot be changed while it is enumerated.
        // Buffs at -1 are removed and buffs at 0 or more lose one round, so 0 becomes -1 and goes
        // on the following call; -2 and lower stay.
        List<string> foreverBuffs = new List<string>();
        List<string> deleteBuffs = new List<string>();
        foreach (var buff in this.buffs)
        {
            int round = buff.Value;
            if(round >= 0) {
                foreverBuffs.Add(buff.Key);
            }

            if(round == -1) {
                deleteBuffs.Add(buff.Key);
            }
        }

        foreach (var key in deleteBuffs)
        {  
            this.buffs.Remove(key);
        }

        foreach (var key in foreverBuffs)
        {  
         if(buffs[key] >= 0){
                buffs[key]--;
            }
        }
    }

    /// <summary>
    /// Replaces base life, mana, attack, defences and range from db, with current and max read from
    /// the same key, so both percents come out 100. Other stats, the ext_ fields and the bonuses
    /// keep their values.
    /// </summary>
    public void RefreshObject(Dbase db){
        this.life = db.QueryInt(LIFE);
        this.max_life = db.QueryInt(LIFE);
        this.mana = db.QueryInt(MANA);
        this.max_mana = db.QueryInt(MANA);
        this.attack = db.QueryInt(ATTACK);
        this.phy_defend = db.QueryInt(PHYDEFEND);
        this.mag_defend = db.QueryInt(MAGDEFEND);
        this.range = db.QueryInt(RANGE);
        this.lifePercent = (int)(((float)this.life / (float)this.max_life) * 100);
        this.manaPercent = (int)(((float)this.mana / (float)this.max_mana) * 100);
    }

    /// <summary>
    /// Builds a new dictionary rather than clearing the old one, so any reference to the old
    /// bonusAttr keeps its old values.
    /// </summary>
    public void ClearBonusAttr() {
        this.bonusAttr = new Dictionary<string, int>();
        this.InitBonusAttr();
    }

    /// <summary>
    /// With no buffs, or no buff effect on attr, returns the base value alone; otherwise it adds
    /// the increment and floors at 0. Attack 100, ext_attack 20, bonus 10 and one 50 percent attack
    /// buff add 130 * 50 / 100 = 65 to base 100, giving 165.
    /// </summary>
    public int GetCurrentAttribute(string attr){
        if(this.buffs.Count <= 0){
            return this.GetAttributeData(attr);
        }

        int totleIncrese = this.CalcTotleIncrement(attr);
        if(totleIncrese == 0){
            return this.GetAttributeData(attr);
        }else{
            int curValue = totleIncrese + this.GetAttributeData(attr);
            return curValue >= 0 ? curValue : 0;
        }
    }

    /// <summary>
    /// Sums over buffs that BuffsMgr marks as affecting basic data and that are not at -1. Each
    /// effect with a nonzero percent counts once if it is the all effect or names attr.
    /// </summary>
    private int CalcTotleIncrement(string attr){
        int value = 0;
        foreach (KeyValuePair<string , int> item in this.buffs)  
        {  
            if(BuffsMgr.Instance.EffectBasicData(item.Key) && item.Value != -1){
                string[] effectAttributes = BuffsMgr.Instance.GetEffectAttribute(item.Key);
                foreach (string effectAttr in effectAttributes){
                    int effectPercent = BuffsMgr.Instance.GetEffectPercent(item.Key, effectAttr);
                    if(effectAttr != null && effectPercent != 0 && this.IsAllAttributeBuff(effectAttr)){
                        value += this.GetSingleIncrement(attr, effectPercent);
                    }else if(effectAttr != null && effectPercent != 0 && effectAttr.Equals(attr)){
                        value += this.GetSingleIncrement(attr, effectPercent);
                    }
                }
            }
        }

        return value;
    }

    //计算单个增量值
    public int GetSingleIncrement(string attribute, int percent = 100){
        switch(attribute){
            case LIFE:
                return this.life * percent / 100;

            case ATTACK:
                return (this.attack + this.ext_attack + this.bonusAttr[ATTACK]) * percent / 100;
            case PHYDEFEND:
                return this.phy_defend * percent / 100;
            case MAGDEFEND:
                return this.mag_defend * percent / 100;
            case BACKSHOCK:
                return percent;
            case DODGE:
                return percent;
            case BLOCK:
                return percent;
            case DOUBLEHIT:
                return percent;
            case MITIGATION:
                return percent;
            case ADDDAMAGE:
                return percent;
            case VAMPIRE:
                return percent;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Adds to the matching ext_ field; keys with no ext_ field, such as life or block, are
    /// ignored.
    /// </summary>
    public void EquipAddAttribute(string attribute, int number){
        switch (attribute)
        {
            case ATTACK:
                this.ext_attack += number;
                break;
            case PHYDEFEND:
                this.ext_phyDefend += number;
                break;
            case MAGDEFEND:
                this.ext_magDefend += number;
                break;
            case MAXLIFE:
                this.ext_maxLife += number;
                break;
            case MAXMANA:
                this.ext_maxMana += number;
                break;
            case TENACITY:
                this.ext_tenacity += number;
                break;
            case DODGE:
                this.ext_dodge += number;
                break;
            case HITRATE:
                this.ext_hitrate += number;
                break;
            case PENETRATED:
                this.ext_penetrated += number;
                break;
            case CRIT:
                this.ext_crit += number;
                break;
            case REALINJURY:
                this.ext_realInjury += number;
                break;
            case VAMPIRE:
                this.ext_vampire += number;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Adds only to keys already in bonusAttr; other keys are silently dropped.
    /// </summary>
    public void ChapterBonusAttribute(string attribute, int number){
        int defaultNum = 0;
        if(this.bonusAttr.TryGetValue(attribute, out defaultNum))
        {
            this.bonusAttr[attribute] += number;
        }
    }

    /// <summary>
    /// Returns base fields only, without ext_ or bonus parts; attributes not listed here, such as
    /// crit or vampire, give 0.
    /// </summary>
    public int GetAttributeData(string attribute){
        switch(attribute){
            case LIFE:
                return this.life;
            case MAXLIFE:
                return this.max_life;
            case MANA:
                return this.mana;
            case MAXMANA:
                return this.max_mana;
            case ATTACK:
                return this.attack;
            case PHYDEFEND:
                return this.phy_defend;
            case MAGDEFEND:
                return this.mag_defend;
            case BACKSHOCK:
                return this.backshock;
            case DODGE:
                return this.dodge;
            case BLOCK:
                return this.block;
            case DOUBLEHIT:
                return this.doublehit;
            case MITIGATION:
                return this.mitigation;
            case ADDDAMAGE:
                return this.adddamage;
            default:
                return 0;
        }
    }

    public bool IsAllAttributeBuff(string attribute) {
        return attribute.Equals(ALL);
    }

    /// <summary>
    /// Zeroing the ext fields first keeps repeated calls from stacking. Equipment comes from the
    /// chapter while SweeperMgr is playing and from the player otherwise, and each entry must be a
    /// Dbase. Life is capped at the effective max life, and recure then refills life and mana.
    /// </summary>
    public void RefreshAllExtreAttr(bool recure = false){
        this.ClearExtreAttr();
        Dictionary<string, object> equips = new Dictionary<string, object>();

        if(SweeperMgr.Instance.IsPlaying){
            equips = Player.Curr.ChapterData.Equips;
        }else{
            equips = Player.Curr.Equipments.GetReadOnlyDbase();
        }
        foreach(KeyValuePair<string, object> tempData in equips){
            Dbase equipData = (Dbase)tempData.Value;
            // Only base attributes scale with the strength level; extre and mastery attributes
            // pass 0.
            int strengthLevel = equipData.QueryInt("strengthLevel");

            if(!string.IsNullOrEmpty(equipData.QueryString("baseAttributes"))){
                this.RefreshExtreAttr(equipData.QueryString("baseAttributes").Split(','), strengthLevel);
            }

            if(!string.IsNullOrEmpty(equipData.QueryString("extreAttributes"))){
                this.RefreshExtreAttr(equipData.QueryString("extreAttributes").Split(','), 0);
            }

            // Mastery attributes apply only when the item's mastery equals this fighter's mastery
            // field.
            if(this.IsMastery(equipData.QueryInt("mastery")) && !string.IsNullOrEmpty(equipData.QueryString("masteryAttributes"))){
                this.RefreshExtreAttr(equipData.QueryString("masteryAttributes").Split(','), 0);
            }
        }

        // Only life is capped here; mana is left as it is.
        int MLife = max_life + this.ext_maxLife + this.bonusAttr[MAXLIFE];
        if(this.life > MLife){
            this.life = MLife;
        }

        if(recure){
            this.DoCureAll();
        }
    }
    /// <summary>
    /// Each entry is name/value. The value is multiplied by 1 + strengthLevel *
    /// Utils.STRENGTHLEVELADD and truncated to int, so at level 0 attack/30 adds exactly 30 to
    /// ext_attack. An entry without a slash throws IndexOutOfRangeException.
    /// </summary>
    private void RefreshExtreAttr(string[] attrs, int strengthLevel = 0){
        foreach(string attr in attrs){
            if(!string.IsNullOrEmpty(attr)){
                string[] attrArr = attr.Split('/');
                int value = (int)(int.Parse(attrArr[1]) * (1 + strengthLevel * Utils.STRENGTHLEVELADD));
                this.EquipAddAttribute(attrArr[0], value);
            }
        } 
    }

    private bool IsMastery(int mastery){
        return this.mastery == mastery;
    }

    /// <summary>
    /// Zeroes all twelve ext_ fields that EquipAddAttribute can raise.
    /// </summary>
    private void ClearExtreAttr(){
        this.ext_attack = 0;
        this.ext_phyDefend = 0;
        this.ext_magDefend = 0;
        this.ext_maxLife = 0;
        this.ext_hitrate = 0;
        this.ext_maxMana = 0;
        this.ext_tenacity = 0;
        this.ext_dodge = 0;
        this.ext_vampire = 0;
        this.ext_penetrated = 0;
        this.ext_crit = 0;
        this.ext_realInjury = 0;
    }

    private void RefreshLifeAttribute(){
        this.life = (int)((this.max_life + this.ext_maxLife + this.bonusAttr[MAXLIFE]) * this.lifePercent / 100f);
    }

    /// <summary>
    /// Uses max_mana + ext_maxMana with no bonus part: max 80 and ext 20 at 50 percent gives 50.
    /// </summary>
    private void RefreshManaAttribute(){
        this.mana = (int)((this.max_mana + this.ext_maxMana) * this.manaPercent / 100f);
    }

    public float GetLifePercent(){
        return this.lifePercent;
    }

    public float GetManaPercent(){
        return this.manaPercent;
    }

    /// <summary>
    /// Only life is checked, so a fighter at 0 life counts as dead.
    /// </summary>
    public bool IsAlive(){
        return life > 0;
    }
}

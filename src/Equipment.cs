/*
 * Equipment is an Entity whose fields are each read and written through Get and Set under a fixed
 * string key, so its state lives in the entity's backing data rather than in C# fields. Type is
 * the exception: it returns the index given to the constructor, not a stored value.
 * CreateEquipment has the same signature as Partner.CreatePartner and Prop.CreateItem, which their
 * containers pass to the Container base constructor as a factory.
 */
using UnityEngine;
using DG.Tweening;

public class Equipment : Entity
{
    public Equipment(Container container, string index, Mars.Core.Dbase db, bool isDirty) : base(container, index, db, isDirty) { }
	
    /// 
    /// 装备基本属性
    /// 
    public string Type
    {
        // Type has no setter because the index is fixed when the entity is constructed.
        get { return index; }
    }

    public string ClassId
    {
        get { return this.Get<string>("classId"); }
        set { this.Set("classId", value); }
    }

    public int Level
    {
        get { return this.Get<int>("level"); }
        set { this.Set("level", value); }
    }

    public string Name
    {
        get { return this.Get<string>("name"); }
        set { this.Set("name", value); }
    }

    public int StrengthLevel
    {
        get { return this.Get<int>("strengthLevel"); }
        set { this.Set("strengthLevel", value); }
    }

    public int Quality
    {
        get { return this.Get<int>("quality"); }
        set { this.Set("quality", value); }
    }

    public int CostMoney
    {
        get { return this.Get<int>("costMoney"); }
        set { this.Set("costMoney", value); }
    }

    public int CostPower
    {
        get { return this.Get<int>("costPower"); }
        set { this.Set("costPower", value); }
    }

    public string BaseAttributes
    {
        get { return this.Get<string>("baseAttributes"); }
        set { this.Set("baseAttributes", value); }
    }

    /// <summary>
    /// The key string must match the stored data exactly; Prop.Extre uses the same spelling.
    /// </summary>
    public string ExtreAttributes
    {
        get { return this.Get<string>("extreAttributes"); }
        set { this.Set("extreAttributes", value); }
    }

    public int Mastery
    {
        get { return this.Get<int>("mastery"); }
        set { this.Set("mastery", value); }
    }
    
    public string MasteryAttributes
    {
        get { return this.Get<string>("masteryAttributes"); }
        set { this.Set("masteryAttributes", value); }
    }
    
	public int MaxLevel{
		get { return this.Get<int>("maxLevel"); }
		set { this.Set("maxLevel", value); }
	}	
	
	public string Desc{
		get { return this.Get<string>("desc"); }
		set { this.Set("desc", value); }
	}
	
    public bool Lock
    {
        get { return this.Get<bool>("lock"); }
        set { this.Set("lock", value); }
    }

    /// <summary>
    /// This is a static factory matching the Container factory shape, so it can be passed by method
    /// reference.
    /// </summary>
    public static Entity CreateEquipment(Container container, string index, Mars.Core.Dbase db, bool isDirty)
    {
        return new Equipment(container, index, db, isDirty);
    }
}

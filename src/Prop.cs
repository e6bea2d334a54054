/*
 * PropContainer builds each entry through Prop.CreateItem. A Prop reads and writes its fields
 * through Get and Set under string keys, except for Position, whose getter returns the entity's
 * index.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Mars.Core;

public class PropContainer : Container
{
    /// <summary>
    /// The Prop.CreateItem method reference is the factory the base Container uses to create each
    /// Prop.
    /// </summary>
    public PropContainer(Player domain, Mars.Core.Dbase db = null) : base(domain, Prop.CreateItem, db) {}
}

public class Prop : Entity
{
    public Prop(Container container, string index, Mars.Core.Dbase db, bool isDirty) : base(container, index, db, isDirty) { }

    public string Position
    {
        get { return index; }
        set { Set("position", value); }
    }

    public string ClassID
    {
        get { return Get<string>("classId"); }
        set { Set("classId", value); }
    }

    public int Amount
    {
        get { return Get<int>("amount"); }
        set { Set("amount", value); }
    }

    public int Type
    {
        get { return Get<int>("type"); }
        set { Set("type", value); }
    }

    public int Icon
    {
        get { return Get<int>("icon"); }
        set { Set("icon", value); }
    }
    
    public bool Lock
    {
        get { return this.Get<bool>("lock"); }
        set { this.Set("lock", value); }
    }
    
    public bool Fresh
    {
        get { return this.Get<bool>("fresh"); }
        set { this.Set("fresh", value); }
    }
    
    /// <summary>
    /// Extre holds a nested Dbase, so callers read sub-values from it rather than from the Prop
    /// itself.
    /// </summary>
    public Dbase Extre
    {
    	get { return this.Get<Dbase>("extre"); }
        set { this.Set("extre", value); }
    }

    /// <summary>
    /// This has the same signature as the other entity factories, so it can be passed to the
    /// Container base constructor.
    /// </summary>
    public static Entity CreateItem(Container container, string index, Mars.Core.Dbase db, bool isDirty)
    {
        return new Prop(container, index, db, isDirty);
    }
}

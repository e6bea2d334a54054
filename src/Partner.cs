/*
 * Partners is a Container that builds each entry through Partner.CreatePartner. A Partner reads
 * level, exp and state through Get and Set, and takes its ClassId from its index.
 */
using UnityEngine;
using DG.Tweening;

public class Partners : Container
{
    /// <summary>
    /// db defaults to null and is passed on to the base unchanged.
    /// </summary>
    public Partners(Player domain, Mars.Core.Dbase db = null) : base(domain, Partner.CreatePartner, db) {}
}

public class Partner : Entity
{
    public Partner(Container container, string index, Mars.Core.Dbase db, bool isDirty) : base(container, index, db, isDirty) { }

    /// 
    /// 伙伴基本属性
    /// 
    public string ClassId
    {
        // ClassId is the partner's index in its container, so it is read-only.
        get { return index; }
    }

    public int Level
    {
        get { return this.Get<int>("level"); }
        set { this.Set("level", value); }
    }

    public int Exp
    {
        get { return this.Get<int>("exp"); }
        set { this.Set("exp", value); }
    }

    public int State
    {
        get { return this.Get<int>("state"); }
        set { this.Set("state", value); }
    }

    public static Entity CreatePartner(Container container, string index, Mars.Core.Dbase db, bool isDirty)
    {
        return new Partner(container, index, db, isDirty);
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using Mars.Core;

/// <summary>
/// A data object kept in a Container under its index.
/// </summary>
public class Entity : DataObject
{
    public Container Container { get; private set; }

    public Entity(Container container, string index, Dbase db, bool isDirty) : base(container.domain, null, db, isDirty)
    {
        Container = container;
        this.index = index;
    }
}

/// <summary>
/// Entities keyed by index, each built by the factory the container is given. Its Dbase maps
/// each index to that entity's live Dbase. New marks the new entity dirty and Remove marks the
/// removed one dirty, so the sync routines that save an entity's container see both changes.
/// </summary>
public class Container : IEnumerable<KeyValuePair<string, Entity>>
{
    internal readonly Domain domain;
    readonly Func<Container, string, Dbase, bool, Entity> factory;
    readonly Dictionary<string, Entity> entities = new Dictionary<string, Entity>();
    readonly Dbase dbase = new Dbase();

    public Container(Domain domain, Func<Container, string, Dbase, bool, Entity> factory, Dbase db = null)
    {
        this.domain = domain;
        this.factory = factory;
        Load(db);
    }

    void Load(Dbase db)
    {
        if (db == null)
            return;
        foreach (var kv in db)
        {
            var data = kv.Value as Dbase;
            if (data != null)
                Put(kv.Key, factory(this, kv.Key, data, false));
        }
    }

    void Put(string index, Entity entity)
    {
        entities[index] = entity;
        dbase[index] = entity.GetReadOnlyDbase();
    }

    public int Count
    {
        get { return entities.Count; }
    }

    /// <summary>Builds an entity for index from db (kept as its live Dbase), replacing any entity there.</summary>
    public Entity New(string index, Dbase db)
    {
        Remove(index);
        var entity = factory(this, index, db ?? new Dbase(), true);
        Put(index, entity);
        entity.SetToDirty();
        return entity;
    }

    public void Remove(string index)
    {
        Entity entity;
        if (!entities.TryGetValue(index, out entity))
            return;
        entities.Remove(index);
        dbase.Remove(index);
        entity.SetToDirty();
    }

    /// <summary>The entity at index; null when there is none (or index is null).</summary>
    public Entity Query(string index)
    {
        Entity entity = null;
        if (index != null)
            entities.TryGetValue(index, out entity);
        return entity;
    }

    public T Query<T>(string index) where T : Entity
    {
        return Query(index) as T;
    }

    /// <summary>The live Dbase of index to entity Dbase.</summary>
    public Dbase GetReadOnlyDbase()
    {
        return dbase;
    }

    /// <summary>Rebuilds every entity from db; nothing is marked dirty.</summary>
    public void Refresh(Dbase db)
    {
        if (db == dbase)
            return;
        entities.Clear();
        dbase.Clear();
        Load(db);
    }

    public IEnumerator<KeyValuePair<string, Entity>> GetEnumerator()
    {
        return entities.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

using System;
using System.Collections.Generic;

namespace Mars.Core
{
    /// <summary>
    /// Owner of data objects, keyed by DomainKey. Objects put themselves on their domain's dirty
    /// list when changed; FlushDirtyObject hands each to the sync routines.
    /// </summary>
    public abstract class Domain
    {
        public string DomainKey { get; private set; }
        readonly List<DataObject> dirtyObjects = new List<DataObject>();

        public Domain(string domainKey, int domainType)
        {
            DomainKey = domainKey;
        }

        public abstract void Refresh(Dbase db);

        public abstract Dbase ExportToDbase();

        internal void AddDirty(DataObject obj)
        {
            dirtyObjects.Add(obj);
        }

        /// <summary>
        /// Calls every sync routine with each object changed since the last flush. Objects changed
        /// by a routine are left for the next flush.
        /// </summary>
        public void FlushDirtyObject()
        {
            var objects = dirtyObjects.ToArray();
            dirtyObjects.Clear();
            foreach (var obj in objects)
                obj.Flush();
        }
    }

    /// <summary>
    /// A record kept in a live Dbase. Set stores the value and marks the object dirty.
    /// </summary>
    public class DataObject
    {
        struct SyncRoutine
        {
            public int Order;
            public string Name;
            public Action<DataObject, Dbase, Dbase> Routine;
        }

        static readonly List<SyncRoutine> syncRoutines = new List<SyncRoutine>();

        /// <summary>
        /// Routines run in ascending order; registering a name again replaces its routine.
        /// </summary>
        public static void RegisterSyncRoutine(int order, string name, Action<DataObject, Dbase, Dbase> routine)
        {
            syncRoutines.RemoveAll(r => r.Name == name);
            int i = 0;
            while (i < syncRoutines.Count && syncRoutines[i].Order <= order)
                i++;
            syncRoutines.Insert(i, new SyncRoutine { Order = order, Name = name, Routine = routine });
        }

        protected string index;
        Dbase dbase;
        Dbase dirtyFields = new Dbase();
        bool isDirty;

        public Domain Domain { get; private set; }

        public string Index
        {
            get { return index; }
        }

        public DataObject(Domain domain, DataObject parent, Dbase db, bool isDirty)
        {
            Domain = domain;
            dbase = db ?? new Dbase();
            if (isDirty)
                SetToDirty();
        }

        /// <summary>The stored value converted to T (the stored reference itself for Dbase); default when missing.</summary>
        public T Get<T>(string key)
        {
            object v;
            dbase.TryGetValue(key, out v);
            return (T)JsonData.ConvertTo(v, typeof(T));
        }

        public void Set<T>(string key, T value)
        {
            dbase[key] = value;
            dirtyFields[key] = value;
            SetToDirty();
        }

        /// <summary>The live Dbase: writes into it change the object.</summary>
        public Dbase GetReadOnlyDbase()
        {
            return dbase;
        }

        /// <summary>Replaces the content with db's entries, keeping the same live Dbase.</summary>
        public void Refresh(Dbase db)
        {
            if (db == dbase)
                return;
            dbase.Clear();
            if (db != null)
                dbase.CopyDbase(db);
        }

        public void SetToDirty()
        {
            if (isDirty)
                return;
            isDirty = true;
            if (Domain != null)
                Domain.AddDirty(this);
        }

        internal void Flush()
        {
            var fields = dirtyFields;
            dirtyFields = new Dbase();
            isDirty = false;
            foreach (var r in syncRoutines.ToArray())
                r.Routine(this, dbase, fields);
        }
    }
}

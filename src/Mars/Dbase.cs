using System.Collections.Generic;

namespace Mars.Core
{
    /// <summary>
    /// The data bag every table row, save record and bonus is: string keys to plain values
    /// (int, long, double, float, string, bool, enum, Dbase, arrays).
    /// </summary>
    public class Dbase : Dictionary<string, object>
    {
        public Dbase() { }

        /// <summary>A copy, deep for nested Dbase values.</summary>
        public Dbase(Dbase source)
        {
            CopyDbase(source);
        }

        /// <summary>Alternating key and value: new Dbase("level", 1, "state", 1).</summary>
        public Dbase(params object[] keyValuePairs)
        {
            for (int i = 0; i + 1 < keyValuePairs.Length; i += 2)
                this[keyValuePairs[i].ToString()] = keyValuePairs[i + 1];
        }

        /// <summary>Sets the key, whether or not it already exists.</summary>
        public new void Add(string key, object value)
        {
            this[key] = value;
        }

        public void Set(string key, object value)
        {
            this[key] = value;
        }

        public void SetInt(string key, int value)
        {
            this[key] = value;
        }

        object Value(string key)
        {
            object v;
            TryGetValue(key, out v);
            return v;
        }

        public int QueryInt(string key)
        {
            return (int)JsonData.ConvertTo(Value(key), typeof(int));
        }

        public float QueryFloat(string key)
        {
            return (float)JsonData.ConvertTo(Value(key), typeof(float));
        }

        public bool QueryBoolean(string key)
        {
            return (bool)JsonData.ConvertTo(Value(key), typeof(bool));
        }

        /// <summary>"" for a missing key; numbers are written culture-invariant.</summary>
        public string QueryString(string key)
        {
            return (string)JsonData.ConvertTo(Value(key), typeof(string)) ?? "";
        }

        public Dbase QueryDbase(string key)
        {
            return Value(key) as Dbase;
        }

        public T[] QueryArray<T>(string key)
        {
            return (T[])JsonData.ConvertTo(Value(key), typeof(T[]));
        }

        public T QueryEnum<T>(string key)
        {
            return (T)JsonData.ConvertTo(Value(key), typeof(T));
        }

        /// <summary>Copies the source entries into this; nested Dbase values are copied too.</summary>
        public void CopyDbase(Dbase source)
        {
            if (source == null)
                return;
            foreach (var kv in source)
                this[kv.Key] = kv.Value is Dbase ? new Dbase((Dbase)kv.Value) : kv.Value;
        }
    }
}

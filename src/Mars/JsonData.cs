using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mars.Core
{
    /// <summary>
    /// The one JSON-to-object conversion of the framework: objects become Dbase, arrays object[],
    /// integers int (long beyond int range), other numbers double. Also converts stored values to
    /// the type a caller asks for.
    /// </summary>
    internal static class JsonData
    {
        public static object Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                return ToObject(JToken.ReadFrom(reader));
        }

        public static object ToObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var db = new Dbase();
                    foreach (var p in (JObject)token)
                        db[p.Key] = ToObject(p.Value);
                    return db;
                case JTokenType.Array:
                    var arr = (JArray)token;
                    var list = new object[arr.Count];
                    for (int i = 0; i < list.Length; i++)
                        list[i] = ToObject(arr[i]);
                    return list;
                case JTokenType.Integer:
                    var l = Convert.ToInt64(((JValue)token).Value, CultureInfo.InvariantCulture);
                    if (l >= int.MinValue && l <= int.MaxValue)
                        return (int)l;
                    return l;
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        /// <summary>
        /// Converts a stored value to t: numbers, numeric strings, booleans and enums between each
        /// other, sequences to arrays element by element. Null or an unconvertible value gives t's
        /// default.
        /// </summary>
        public static object ConvertTo(object v, Type t)
        {
            if (v == null)
                return Default(t);
            if (t == typeof(object) || t.IsInstanceOfType(v))
                return v;
            if (t == typeof(string))
                return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
            if (t.IsArray)
            {
                var seq = v as IEnumerable;
                if (seq == null || v is string)
                    return null;
                var items = new System.Collections.Generic.List<object>();
                foreach (var o in seq)
                    items.Add(o);
                var result = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                    result.SetValue(ConvertTo(items[i], t.GetElementType()), i);
                return result;
            }
            try
            {
                if (v is string s)
                {
                    s = s.Trim();
                    if (t == typeof(bool))
                    {
                        bool b;
                        if (bool.TryParse(s, out b))
                            return b;
                    }
                    if (t.IsEnum && !IsNumber(s))
                        return Enum.Parse(t, s, true);
                    long n;
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                        v = n;
                    else
                        v = double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                if (v is Enum)
                    v = Convert.ToInt64(v);
                if (t.IsEnum)
                    return Enum.ToObject(t, Convert.ToInt64(Truncate(v), CultureInfo.InvariantCulture));
                if (IsIntegral(t))
                    v = Truncate(v);
                return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return Default(t);
            }
        }

        static bool IsNumber(string s)
        {
            double d;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        static object Truncate(object v)
        {
            if (v is double || v is float || v is decimal)
                return Math.Truncate(Convert.ToDouble(v, CultureInfo.InvariantCulture));
            return v;
        }

        static bool IsIntegral(Type t)
        {
            return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)
                || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);
        }

        static object Default(Type t)
        {
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }
    }
}

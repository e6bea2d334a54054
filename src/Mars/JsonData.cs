/*
 * Turns a stored value into the type a caller asks for; the Dbase Query methods pass each value
 * through ConvertTo. Strings are first parsed to a long or a double, and enums are reduced to
 * their long value, so one numeric path serves every target. Fractions are cut toward zero before
 * an integral or enum target. A conversion that throws inside the try yields the target type's
 * default instead of an exception.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Mars.Core
{
    /// <summary>
    /// Converts stored values (as JSON reading leaves them: Dbase, object[], int, long, double,
    /// string, bool, or boxed enums) to the type a caller asks for.
    /// </summary>
    internal static class JsonData
    {
        /// <summary>
        /// Converts a stored value to t: numbers, numeric strings, booleans and enums between each
        /// other, sequences to arrays element by element. Null or an unconvertible value gives t's
        /// default.
        /// </summary>
        public static object ConvertTo(object v, Type t)
        {
            if (v == null)
                return Default(t);
            // A value already of type t is returned as is, without copying, and so is any value
            // when object is asked for.
            if (t == typeof(object) || t.IsInstanceOfType(v))
                return v;
            // Numbers and other IFormattable values are written with the invariant culture, so 1.5
            // stays "1.5" whatever the current locale.
            if (t == typeof(string))
                return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
            if (t.IsArray)
            {
                var seq = v as IEnumerable;
                // A string enumerates as chars but is not treated as a sequence; it and
                // non-sequences give a null array, not an empty one.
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
                    // Enum names match case-insensitively; a numeric string such as "2" falls
                    // through and is used as the member's value.
                    if (t.IsEnum && !IsNumber(s))
                        return Enum.Parse(t, s, true);
                    long n;
                    // Integers are tried first so a large long keeps its exact value; "3.9" fails
                    // here and becomes the double 3.9, while a non-number throws into the catch.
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
                // Overflow lands here too: the long 5000000000 asked as int gives 0.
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
            // This gives 0 for numbers, false for bool and value 0 for an enum, even when no
            // member has it.
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }
    }
}

using System;

namespace Mars.Core
{
    /// <summary>Local time; Now is the current time in whole seconds since 1970 (UTC).</summary>
    public class DateMgr
    {
        public static readonly DateMgr Local = new DateMgr();

        public int Now
        {
            get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }
    }

    public static class AssertX
    {
        /// <summary>Throws when the condition is false.</summary>
        public static void CheckCondition(bool condition)
        {
            if (!condition)
                throw new InvalidOperationException("Assertion failed");
        }
    }

    public static class StringUtil
    {
        /// <summary>Joins the parts with the separator between them.</summary>
        public static string ImplodeString(string[] parts, string separator)
        {
            return string.Join(separator, parts);
        }
    }

    /// <summary>The display text of an enum member, read by Utils.GetDescription.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDescriptionAttribute : Attribute
    {
        public string Description { get; private set; }

        public EnumDescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}

// Stand-in for JsonFx's JsonReader: reads through Newtonsoft.Json, with JSON objects as the registered default object type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    public class JsonReader
    {
        static Type defaultObjectType = typeof(Dictionary<string, object>);

        // JSON objects read where the target is object (or T) become T, a string-keyed dictionary of object.
        public static void RegisterDefaultObjectType<T>()
        {
            defaultObjectType = typeof(T);
        }

        public static T Deserialize<T>(string value)
        {
            using (var reader = new JsonTextReader(new StringReader(value)) { DateParseHandling = DateParseHandling.None })
                return (T)Convert(JToken.ReadFrom(reader), typeof(T));
        }

        static object Convert(JToken token, Type type)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    if (type == typeof(object) || type.IsAssignableFrom(defaultObjectType))
                    {
                        var d = (IDictionary<string, object>)Activator.CreateInstance(defaultObjectType);
                        foreach (var p in (JObject)token) d[p.Key] = Convert(p.Value, typeof(object));
                        return d;
                    }
                    if (typeof(IDictionary).IsAssignableFrom(type) && type.IsGenericType)
                    {
                        var d = (IDictionary)Activator.CreateInstance(type);
                        var valueType = type.GetGenericArguments()[1];
                        foreach (var p in (JObject)token) d[p.Key] = Convert(p.Value, valueType);
                        return d;
                    }
                    break;
                case JTokenType.Array:
                    if (type == typeof(object) || type.IsArray)
                    {
                        var items = (JArray)token;
                        var elementType = type.IsArray ? type.GetElementType() : typeof(object);
                        var a = Array.CreateInstance(elementType, items.Count);
                        for (int i = 0; i < items.Count; i++) a.SetValue(Convert(items[i], elementType), i);
                        return a;
                    }
                    break;
                case JTokenType.Integer:
                    if (type == typeof(object))
                    {
                        var n = (long)token;
                        return n >= int.MinValue && n <= int.MaxValue ? (object)(int)n : n;
                    }
                    break;
                case JTokenType.Float:
                    if (type == typeof(object)) return (double)token;
                    break;
                case JTokenType.Null:
                    return null;
            }
            return token.ToObject(type);
        }
    }
}

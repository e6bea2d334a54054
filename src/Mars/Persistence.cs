using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Mars.Core
{
    /// <summary>
    /// Saved records as JSON files: persistentDataPath/category/key.json. Loaded numbers come
    /// back as int where they fit, otherwise long or double.
    /// </summary>
    public static class Persistence
    {
        static string PathOf(string category, string key)
        {
            return Path.Combine(Application.persistentDataPath, category, key + ".json");
        }

        /// <summary>The saved record converted to T, or default(T) when there is none.</summary>
        public static T Get<T>(string category, string key)
        {
            string path = PathOf(category, key);
            if (!File.Exists(path))
                return default(T);
            return JsonFx.Json.JsonReader.Deserialize<T>(File.ReadAllText(path));
        }

        public static void Set(string category, string key, Dbase value)
        {
            string path = PathOf(category, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value));
        }

        /// <summary>True when the save folder can be created, written and read back.</summary>
        public static bool OwnerPermission()
        {
            try
            {
                string dir = Application.persistentDataPath;
                Directory.CreateDirectory(dir);
                string test = Path.Combine(dir, "permission.test");
                string text = DateTime.Now.Ticks.ToString();
                File.WriteAllText(test, text);
                bool ok = File.ReadAllText(test) == text;
                File.Delete(test);
                return ok;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

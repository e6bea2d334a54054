using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Mars.Core;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace Mars
{
    /// <summary>Binary JSON (BSON) tables, read as the JSON ones are.</summary>
    public static class FastJson
    {
        public static T BinaryDeserialize<T>(byte[] data)
        {
            using (var reader = new BsonDataReader(new MemoryStream(data)) { ReadRootValueAsArray = typeof(T).IsArray })
                return JsonFx.Json.JsonReader.Deserialize<T>(JToken.ReadFrom(reader).ToString());
        }
    }

    public static class BytesUtil
    {
        /// <summary>The data without a leading UTF-8 byte order mark; null stays null.</summary>
        public static byte[] EscapeBom(string path, byte[] data)
        {
            if (data == null || data.Length < 3 || data[0] != 0xEF || data[1] != 0xBB || data[2] != 0xBF)
                return data;
            var result = new byte[data.Length - 3];
            Array.Copy(data, 3, result, 0, result.Length);
            return result;
        }
    }

    /// <summary>
    /// A read-only view of a zip file's entries by their full name ("assets/cfgs/x.json"). A path
    /// that is not a readable zip gives an empty view.
    /// </summary>
    public class RoZipFS : IDisposable
    {
        ZipArchive zip;
        readonly Dictionary<string, ZipArchiveEntry> entries = new Dictionary<string, ZipArchiveEntry>();

        public static RoZipFS Create(string path)
        {
            var fs = new RoZipFS();
            try
            {
                fs.zip = ZipFile.OpenRead(path);
                foreach (var entry in fs.zip.Entries)
                    fs.entries[entry.FullName.Replace('\\', '/')] = entry;
            }
            catch (Exception)
            {
                fs.Dispose();
            }
            return fs;
        }

        public bool ExistFile(string name)
        {
            return entries.ContainsKey(name);
        }

        /// <summary>The entry's bytes, or null when there is no such entry.</summary>
        public byte[] ReadFile(string name)
        {
            ZipArchiveEntry entry;
            if (!entries.TryGetValue(name, out entry))
                return null;
            using (var stream = entry.Open())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public void Dispose()
        {
            if (zip != null)
                zip.Dispose();
            zip = null;
            entries.Clear();
        }
    }
}

/*
 * Reads configuration data by relative path, first from a writable local patch folder under the
 * persistent data path, then from the app package opened at Init. A binary ".bytes" file found in
 * either place is used instead of the ".json" one. JSON rows can also be turned into a dictionary
 * keyed by one field. Init must run before any read that reaches the package, and Dispose releases
 * it.
 */
using System.Collections.Generic;
using Mars;
using Mars.Core;
using JsonFx.Json;

using Application = UnityEngine.Application;

public class ConfigMgr
{
    public static ConfigMgr Instance = new ConfigMgr();

    RoZipFS apk;
    string _PersistentDataPath;
    string _StreamingAssetsPath;
    string _LocalPatchPath;

    public ConfigMgr()
    {
    }

    //加载安装包里的资源
    public void Init()
    {
        apk = RoZipFS.Create(Application.dataPath);
    }

    public void Dispose()
    {
        if (apk != null)
        {
            apk.Dispose();
            apk = null;
        }
    }

    /// <summary>
    /// Null is returned when the rows can't be read. A key value that repeats across rows makes
    /// Dictionary.Add throw.
    /// </summary>
    public Dictionary<string, T> ReadJson<T>(string path, string key = "classId") where T:Dbase
    {
        var rows =  this.ReadJson<T[]>(path);
        if (rows == null)
            return null;

        var dict = new Dictionary<string, T>();

        foreach (var one in rows) {
            dict.Add(one.QueryString(key), one);
        }

        return dict;
    }
    public T ReadJson<T>(string path)
    {
        if (path == null)
            return default(T);

        // Once the binary file exists, JSON is never tried, even if the byte read returns null.
        string fullFileName = path + ".bytes";
        if (this.Exist(fullFileName))
        {
            byte[] bytes = this.ReadBytes(fullFileName);
            if (bytes != null)
                return FastJson.BinaryDeserialize<T>(bytes);
            return default(T);
        }

        fullFileName = path + ".json";
        string json = ReadString(fullFileName);
        if (json != null)
        {
            // 加载json配置
            return JsonReader.Deserialize<T>(json);
        }

        return default(T);
    }


    private byte[] ReadBytes(string path)
    {
        // The patch folder takes priority, so a file placed there replaces the shipped file with
        // the same relative path.
        if (ExistInLocalPatch(path))
            return ReadBytesFromLocalPatch(path);
        else
            return ReadBytesFromPackage(path);
    }

    private string ReadString(string path)
    {
        return this.ReadString(path, System.Text.Encoding.UTF8);
    }

    private string ReadString(string path, System.Text.Encoding encoding)
    {
        byte[] bytes = ReadBytes(path);
        return encoding.GetString(bytes);
    }

    private bool Exist(string path)
    {
        return ExistInLocalPatch(path) || ExistInPackage(path);
    }

    /// <summary>
    /// Package entries sit under "assets/", so "cfgs/buffs.json" is read as
    /// "assets/cfgs/buffs.json".
    /// </summary>
    private string GetAssetPath(string path)
    {
        return "assets/" + path;
    }

    private byte[] ReadBytesFromLocalPatch(string path)
    {
        string fullName = LocalPatchPath + "/" + path;
        return BytesUtil.EscapeBom(path, System.IO.File.ReadAllBytes(fullName));
    }

    private string GetFilePathInLocalPatch(string path)
    {
        return LocalPatchPath + "/" + path;
    }

    private bool ExistInLocalPatch(string path)
    {
        string fullName = LocalPatchPath + "/" + path;
        return System.IO.File.Exists(fullName);
    }

    private byte[] ReadBytesFromPackage(string path)
    {
        return BytesUtil.EscapeBom(path, apk.ReadFile(GetAssetPath(path)));
    }

    private string GetFilePathInPackage(string path)
    {
        throw new System.NotSupportedException();
    }

    private bool ExistInPackage(string path)
    {
        return apk.ExistFile(GetAssetPath(path));
    }

    /// <summary>
    /// 可读可写的数据目录。
    /// </summary>
    public string PersistentDataPath
    {
        get
        {
            if (_PersistentDataPath == null)
                _PersistentDataPath = Application.persistentDataPath;
            return _PersistentDataPath;
        }
    }

    /// <summary>
    /// 资源真实的放置目录。
    /// </summary>
    public string StreamingAssetsPath
    {
        get
        {
            if (_StreamingAssetsPath == null)
                _StreamingAssetsPath = Application.streamingAssetsPath;
            return _StreamingAssetsPath;
        }
    }

    /// <summary>
    /// 本地资源补丁目录。
    /// </summary>
    public string LocalPatchPath
    {
        get
        {
            // Built once from the persistent data path: a persistent path P gives P/LocalPatch.
            if (_LocalPatchPath == null)
                _LocalPatchPath = PersistentDataPath + "/" + "LocalPatch";
            return _LocalPatchPath;
        }
    }
}

// Replacement for Easy Save 3 (ES3): the members SaveLoadManager calls. A file is one JSON document of
// keys; its JSON work is handed on to Newtonsoft.Json through the engine stand-in's serializer.
// Cache files live in memory keyed by path; relative File paths resolve under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ES3Settings
{
    public static ES3Settings defaultSettings { get; } = new ES3Settings(ES3.Location.File);

    /// <summary>
    /// This stub's settings carry only a path and a location, while Easy Save 3 settings also hold
    /// encryption, compression and format options.
    /// </summary>
    public string path;
    public ES3.Location location;

    public ES3Settings(ES3.Location _eLocation)
    {
        location = _eLocation;
    }

    public ES3Settings(string _strPath, ES3Settings _baseSettings)
    {
        path = _strPath;
        location = _baseSettings.location;
    }
}

public static class ES3
{
    public enum Location
    {
        File,
        Cache
    }

    private static readonly Dictionary<string, byte[]> s_dictCache = new Dictionary<string, byte[]>();

    /// <summary>
    /// The stub writes the bare value under its key, while Easy Save 3 stores each key as an object
    /// holding its type and value, so the file formats differ.
    /// </summary>
    public static void Save<T>(string _strKey, T _value, ES3Settings _settings)
    {
        JObject document = documentLoad(_settings);
        document[_strKey] = UnitySerializer.ToToken(_value);

        SaveRaw(Encoding.UTF8.GetBytes(document.ToString()), _settings);
    }

    /// <summary>
    /// A missing key returns the very default object passed in.
    /// </summary>
    public static T Load<T>(string _strKey, T _defaultValue, ES3Settings _settings)
    {
        if (!documentLoad(_settings).TryGetValue(_strKey, out JToken value))
            return _defaultValue;

        return value.ToObject<T>(UnitySerializer.s_serializer);
    }

    public static string LoadString(string _strKey, string _strDefaultValue, ES3Settings _settings)
    {
        return Load(_strKey, _strDefaultValue, _settings);
    }

    public static bool KeyExists(string _strKey, ES3Settings _settings)
    {
        return documentLoad(_settings).ContainsKey(_strKey);
    }

    public static string[] GetKeys(ES3Settings _settings)
    {
        return documentLoad(_settings).Properties().Select(property => property.Name).ToArray();
    }

    public static void DeleteKey(string _strKey, ES3Settings _settings)
    {
        JObject document = documentLoad(_settings);

        if (document.Remove(_strKey))
        {
            SaveRaw(Encoding.UTF8.GetBytes(document.ToString()), _settings);
        }
    }

    public static void DeleteFile(ES3Settings _settings)
    {
        if (_settings.location == Location.Cache)
            s_dictCache.Remove(_settings.path);
        else
            File.Delete(strGetFullPath(_settings.path));
    }

    public static void SaveRaw(byte[] _arBytes, ES3Settings _settings)
    {
        SaveRaw(_arBytes, _settings.path, _settings);
    }

    public static void SaveRaw(byte[] _arBytes, string _strPath, ES3Settings _settings)
    {
        if (_settings.location == Location.Cache)
        {
            s_dictCache[_strPath] = _arBytes;
            return;
        }

        string strFullPath = strGetFullPath(_strPath);
        Directory.CreateDirectory(Path.GetDirectoryName(strFullPath));
        File.WriteAllBytes(strFullPath, _arBytes);
    }

    /// <summary>
    /// The file as bytes; an empty document where nothing was written.
    /// </summary>
    public static byte[] LoadRawBytes(ES3Settings _settings)
    {
        return arLoadBytes(_settings.path, _settings) ?? Encoding.UTF8.GetBytes("{}");
    }

    public static byte[] LoadRawBytes(string _strPath)
    {
        return arLoadBytes(_strPath, ES3Settings.defaultSettings) ?? Encoding.UTF8.GetBytes("{}");
    }

    public static bool FileExists(string _strPath)
    {
        return File.Exists(strGetFullPath(_strPath));
    }

    public static byte[] Serialize<T>(T _value)
    {
        return Encoding.UTF8.GetBytes(UnitySerializer.strSerialize(_value));
    }

    public static void DeserializeInto<T>(byte[] _arBytes, T _target) where T : class
    {
        UnitySerializer.Populate(Encoding.UTF8.GetString(_arBytes), _target);
    }

    internal static void ClearCache()
    {
        s_dictCache.Clear();
    }

    private static byte[] arLoadBytes(string _strPath, ES3Settings _settings)
    {
        if (_settings.location == Location.Cache)
            return s_dictCache.TryGetValue(_strPath, out byte[] arBytes) ? arBytes : null;

        string strFullPath = strGetFullPath(_strPath);

        return File.Exists(strFullPath) ? File.ReadAllBytes(strFullPath) : null;
    }

    private static JObject documentLoad(ES3Settings _settings)
    {
        return JObject.Parse(Encoding.UTF8.GetString(LoadRawBytes(_settings)));
    }

    private static string strGetFullPath(string _strPath)
    {
        return Path.Combine(Application.persistentDataPath, _strPath);
    }
}

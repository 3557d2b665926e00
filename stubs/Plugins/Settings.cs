// Stand-in for Xam.Plugins.Settings (not served here): string/int/bool settings kept in a JSON
// file, <folder>/settings.json, where <folder> is $BRARERIX_SETTINGS_DIR or else
// ApplicationData/BrareRix. Loaded on first use (and again if the variable names another folder),
// saved on every write; a null string removes the key. The fileName arguments are accepted and
// ignored: everything lives in the one file.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// All values sit in one JObject, cached for the current file path and guarded by one lock. Get
    /// turns the stored token into the asked type and falls back to the default when the key is
    /// missing, null or not convertible; for example, a key holding "abc" read as an int gives the
    /// default. Set changes the cache and rewrites the whole file, and it returns true whenever the
    /// write does not throw. Xam.Plugins.Settings keeps values in each platform's own preferences
    /// store instead.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly ISettings mCurrent = new JsonFileSettings();

        public static ISettings Current => mCurrent;
    }

    internal class JsonFileSettings : ISettings
    {
        public const string FolderVariable = "BRARERIX_SETTINGS_DIR";

        private readonly object mLock = new object();
        private string mFilePath;
        private JObject mValues;

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue);

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue);

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue);

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value == null ? null : new JValue(value));

        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, new JValue(value));

        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, new JValue(value));

        private T Get<T>(string key, T defaultValue)
        {
            lock (mLock)
            {
                var token = Values()[key];
                if (token == null || token.Type == JTokenType.Null)
                {
                    return defaultValue;
                }
                try
                {
                    return token.ToObject<T>();
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

        private bool Set(string key, JToken value)
        {
            lock (mLock)
            {
                var values = Values();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(mFilePath));
                File.WriteAllText(mFilePath, values.ToString(Formatting.Indented));
                return true;
            }
        }

        private JObject Values()
        {
            var path = Path.Combine(Folder(), "settings.json");
            if (mValues == null || path != mFilePath)
            {
                mFilePath = path;
                mValues = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            }
            return mValues;
        }

        private static string Folder()
        {
            var folder = Environment.GetEnvironmentVariable(FolderVariable);
            if (!string.IsNullOrEmpty(folder))
            {
                return folder;
            }
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(string.IsNullOrEmpty(appData) ? Path.GetTempPath() : appData, "BrareRix");
        }
    }
}

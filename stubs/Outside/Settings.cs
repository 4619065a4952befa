// Stand-in for Plugin.Settings: the app's settings, kept in a JSON file in the phone's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public class FileSettings : ISettings
    {
        readonly string path;
        readonly Dictionary<string, string> values;

        public FileSettings(string path)
        {
            this.path = path;
            values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (values) return values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue) => bool.Parse(GetValueOrDefault(key, defaultValue.ToString()));

        public int GetValueOrDefault(string key, int defaultValue) => int.Parse(GetValueOrDefault(key, defaultValue.ToString()));

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
            return true;
        }

        public bool AddOrUpdateValue(string key, bool value) => AddOrUpdateValue(key, value.ToString());

        public bool AddOrUpdateValue(string key, int value) => AddOrUpdateValue(key, value.ToString());
    }

    public static class CrossSettings
    {
        static FileSettings current;
        static string currentPath;

        /// <summary>The settings file of the phone's current data folder.</summary>
        public static ISettings Current
        {
            get
            {
                // Plugin.Settings keeps one fixed Current. This one opens a new FileSettings,
                // reread from the file, whenever Phone.DataFolder names another folder.
                var path = Path.Combine(StandIn.Phone.DataFolder, "settings.json");
                if (current == null || currentPath != path)
                {
                    Directory.CreateDirectory(StandIn.Phone.DataFolder);
                    current = new FileSettings(path);
                    currentPath = path;
                }
                return current;
            }
        }
    }
}

// Stand-in for the Plugin.Settings library (not served by NuGet here): settings kept per app in a JSON file under the local application-data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        /// <summary>
        /// AppName exists only in this stub, not in the real CrossSettings; it names the folder
        /// holding the settings file.
        /// </summary>
        public static string AppName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name ?? "App";
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        // Read on every get and written on every set: the folder may change between runs.
        static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            CrossSettings.AppName, "settings.json");

        static Dictionary<string, JsonElement> Load()
        {
            var path = FilePath;
            if (!File.Exists(path)) return new Dictionary<string, JsonElement>();
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                   ?? new Dictionary<string, JsonElement>();
        }

        static bool Save(string key, object value)
        {
            var values = Load();
            values[key] = JsonSerializer.SerializeToElement(value);
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(values));
            return true;
        }

        public string GetValueOrDefault(string key, string defaultValue) =>
            Load().TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public bool GetValueOrDefault(string key, bool defaultValue) =>
            Load().TryGetValue(key, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False)
                ? v.GetBoolean() : defaultValue;

        public bool AddOrUpdateValue(string key, string value) => Save(key, value);

        public bool AddOrUpdateValue(string key, bool value) => Save(key, value);
    }
}

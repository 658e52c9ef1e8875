// Stand-in for the Plugin.Settings package (not served here): settings kept in settings.json in the app's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> current = new Lazy<ISettings>(() => new SettingsImplementation());

        public static ISettings Current => current.Value;
    }

    /// <summary>
    /// Values are held as invariant text in one JSON object; the file is read on first use and
    /// written again after each change.
    /// </summary>
    public class SettingsImplementation : ISettings
    {
        private readonly object gate = new object();
        private Dictionary<string, string> values;

        /// <summary>
        /// LANDEVEL_DATA, or the LandeVel folder in the user's local application data.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("LANDEVEL_DATA");
                return string.IsNullOrWhiteSpace(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LandeVel")
                    : folder;
            }
        }

        public string FilePath { get; } = Path.Combine(DataFolder, "settings.json");

        public string GetValueOrDefault(string key, string defaultValue) => Get(key, out var text) ? text : defaultValue;

        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, out var text) ? bool.Parse(text) : defaultValue;

        public long GetValueOrDefault(string key, long defaultValue) => Get(key, out var text) ? long.Parse(text, CultureInfo.InvariantCulture) : defaultValue;

        public bool AddOrUpdateValue(string key, string value) => Set(key, value);

        public bool AddOrUpdateValue(string key, bool value) => Set(key, value ? "True" : "False");

        public bool AddOrUpdateValue(string key, long value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        public bool Contains(string key)
        {
            lock (gate)
            {
                return Load().ContainsKey(key);
            }
        }

        public void Remove(string key)
        {
            lock (gate)
            {
                if (Load().Remove(key))
                    Save();
            }
        }

        private bool Get(string key, out string text)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out text);
            }
        }

        private bool Set(string key, string text)
        {
            lock (gate)
            {
                Load()[key] = text;
                Save();
                return true;
            }
        }

        private Dictionary<string, string> Load()
        {
            if (values == null)
            {
                values = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            }
            return values;
        }

        /// <summary>
        /// Writes a temporary file first, so a stopped process never leaves half a file.
        /// </summary>
        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var temp = FilePath + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(values, Formatting.Indented));
            if (File.Exists(FilePath))
                File.Replace(temp, FilePath, null);
            else
                File.Move(temp, FilePath);
        }
    }
}

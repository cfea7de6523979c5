// Stand-in for Xam.Plugins.Settings: the phone's preferences, kept as one key/value file under the
// app's data folder so that they survive a restart. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool AddOrUpdateValue<T>(string key, T value);
        void Remove(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> settings = new Lazy<ISettings>(() => new FileSettings());

        public static ISettings Current => settings.Value;
    }

    class FileSettings : ISettings
    {
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        readonly string _path;

        public FileSettings()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            if (string.IsNullOrEmpty(folder)) folder = AppContext.BaseDirectory;
            _path = Path.Combine(folder, "Settings.prefs");
            if (!File.Exists(_path)) return;
            foreach (var line in File.ReadAllLines(_path))
            {
                var tab = line.IndexOf('\t');
                if (tab > 0) _values[line.Substring(0, tab)] = Uri.UnescapeDataString(line.Substring(tab + 1));
            }
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (_values)
            {
                if (!_values.TryGetValue(key, out var text)) return defaultValue;
                if (typeof(T) == typeof(DateTime))
                    return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (_values)
            {
                _values[key] = value is DateTime time
                    ? time.ToString("o", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                Save();
            }
            return true;
        }

        public void Remove(string key)
        {
            lock (_values)
            {
                if (_values.Remove(key)) Save();
            }
        }

        void Save()
        {
            var lines = new List<string>();
            foreach (var pair in _values) lines.Add(pair.Key + "\t" + Uri.EscapeDataString(pair.Value ?? ""));
            File.WriteAllLines(_path, lines);
        }
    }
}

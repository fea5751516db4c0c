// Stand-in for the BepInEx plug-in loader: the plug-in attribute and base class, a settings
// file at BepInEx/config/<GUID>.cfg under the working folder, and a log to the console.
using System.Globalization;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;
        /// <summary>
        /// This stub drops the version argument; the real BepInPlugin keeps it as its Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        private readonly List<(string section, string key, string description, Func<object> value)> entries =
            new List<(string, string, string, Func<object>)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && equals >= 0)
                    saved[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        /// <summary>The value saved in the file, else the default; the file is written at once.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // A saved value that does not convert throws here, whereas real BepInEx logs a warning
            // and keeps the default; real Bind also returns the existing entry for a repeated
            // section and key, where this stub adds a second one.
            var entry = new ConfigEntry<T>(this, saved.TryGetValue(section + "." + key, out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue);
            entries.Add((section, key, description, () => entry.Value));
            Save();
            return entry;
        }

        internal void Save()
        {
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.section))
            {
                lines.Add($"[{group.Key}]");
                foreach (var e in group) lines.AddRange(new[] { "", "## " + e.description, $"{e.key} = {e.value()}" });
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private T value;
        internal ConfigEntry(ConfigFile file, T value) { this.file = file; this.value = value; }

        /// <summary>Setting it saves the file.</summary>
        public T Value { get => value; set { this.value = value; file.Save(); } }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{source}] {data}");
    }
}

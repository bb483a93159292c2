// Replacement for BepInEx.Configuration: a config file of sections and "key = value" lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public string Description { get; internal set; }
        public object DefaultValue { get; internal set; }
        internal abstract string Text { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here neither saves nor raises an event, unlike BepInEx, where a change
        /// saves the file while SaveOnConfigSet is on.
        /// </summary>
        public T Value { get; set; }

        internal override string Text => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public class ConfigFile
    {
        readonly Dictionary<string, string> read = new Dictionary<string, string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            // Windows-style separators in a plugin's path still name a file under the folder.
            ConfigFilePath = configPath.Replace('\\', Path.DirectorySeparatorChar);
            // In BepInEx, SaveOnConfigSet is its own setting that starts true, and saveOnInit
            // writes a missing file at once; this stub makes one the other and writes nothing
            // here.
            SaveOnConfigSet = saveOnInit;
            if (File.Exists(ConfigFilePath))
            {
                string section = "";
                foreach (var raw in File.ReadAllLines(ConfigFilePath))
                {
                    var line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                    }
                    else if (!line.StartsWith("#") && line.Contains("="))
                    {
                        int i = line.IndexOf('=');
                        read[section + "\n" + line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                    }
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, DefaultValue = defaultValue, Value = defaultValue };
            if (read.TryGetValue(section + "\n" + key, out var text))
            {
                entry.Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            entries.Add(entry);
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in entries.GroupBy(e => e.Section))
            {
                text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (var entry in section)
                {
                    text.Append("## ").AppendLine(entry.Description);
                    text.Append("# Default value: ").AppendLine(Convert.ToString(entry.DefaultValue, CultureInfo.InvariantCulture));
                    text.Append(entry.Key).Append(" = ").AppendLine(entry.Text).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}

// Stand-in for BepInEx's configuration: a ConfigFile of `[Section]` and `Key = value` lines, and its entries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public record struct ConfigDefinition(string Section, string Key);

    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private T value;

        internal ConfigEntry(ConfigFile file, T value) { this.file = file; this.value = value; }

        public T Value
        {
            get => value;
            set { this.value = value; if (file.SaveOnConfigSet) file.Save(); }
        }

        public override string ToString() => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<ConfigDefinition, object> entries = new Dictionary<ConfigDefinition, object>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                var split = line.IndexOf('=');
                if (split > 0) OrphanedEntries[new ConfigDefinition(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
            }
        }

        /// <summary>Entries read from the file that no Bind has claimed.</summary>
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>
        /// Unlike BepInEx, this Bind ignores the description, never saves, and replaces an entry
        /// already bound instead of returning it; text that fails to convert throws here rather
        /// than leaving the default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var definition = new ConfigDefinition(section, key);
            var value = defaultValue;
            if (OrphanedEntries.TryGetValue(definition, out var text))
            {
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                OrphanedEntries.Remove(definition);
            }
            var entry = new ConfigEntry<T>(this, value);
            entries[definition] = entry;
            return entry;
        }

        /// <summary>
        /// Unlike BepInEx, this writes no description or default-value lines, only each key and
        /// value under its section.
        /// </summary>
        public void Save()
        {
            var lines = entries.Select(e => (e.Key, Text: e.Value.ToString())).Concat(OrphanedEntries.Select(e => (e.Key, Text: e.Value)))
                .GroupBy(e => e.Key.Section)
                .SelectMany(g => new[] { $"[{g.Key}]" }.Concat(g.Select(e => $"{e.Key.Key} = {e.Text}")).Append(""));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }
}

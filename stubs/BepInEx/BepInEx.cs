// Stand-in for the BepInEx 5 plug-in loader (BepInEx, BepInEx.Configuration, BepInEx.Logging):
// the plug-in base class with its logger and its .cfg settings file, the plug-in attributes and
// Paths. Written from the plug-in's calls; not the loader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; private set; }
        public string Name { get; private set; }
        public string Version { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
        public string DependencyGUID { get; private set; }
        public DependencyFlags Flags { get; private set; }
    }

    // The host sets the folder before it loads a plug-in.
    public static class Paths
    {
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; private set; }
        public ConfigFile Config { get; private set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string sourceName) { source = sourceName; }
        public void LogInfo(object data) { Console.WriteLine("[Info  : " + source + "] " + data); }
        public void LogError(object data) { Console.WriteLine("[Error : " + source + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    // One settings file: "[Section]" headers, "## description" comments and "Key = value" lines.
    // Every bind or change writes the file again with all the entries bound so far.
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> stored = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            if (File.Exists(path))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                    else if (!line.StartsWith("#") && eq > 0) stored[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            string text;
            if (stored.TryGetValue(section + "." + key, out text)) entry.Read(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Only the entries bound so far are written. Values read from the file but not yet bound
        /// stay in memory for Bind but drop out of the file, so saving on init with nothing bound
        /// leaves an empty file; BepInEx writes such orphaned entries back instead.
        /// </summary>
        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string section in entries.Select(e => e.Section).Distinct())
            {
                // BepInEx also writes a header naming the plug-in, plus each setting's type and
                // default value as comments. This stub writes only the description and the current
                // value.
                sb.Append('[').Append(section).Append("]\n\n");
                foreach (ConfigEntryBase e in entries.Where(e => e.Section == section))
                    sb.Append("## ").Append(e.Description).Append('\n').Append(e.Key).Append(" = ").Append(e.Write()).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, sb.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        internal abstract string Write();
        internal abstract void Read(string text);
    }

    // Values are written and read with the invariant culture; text that does not read as the
    // entry's type leaves the default in place.
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            this.file = file;
            Section = section; Key = key; Description = description;
            value = defaultValue;
        }

        public T Value
        {
            get { return value; }
            set { this.value = value; file.Save(); }
        }

        internal override string Write()
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal override void Read(string text)
        {
            try
            {
                object v = typeof(T) == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text)
                    : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                value = (T)v;
            }
            catch (Exception) { }
        }
    }

    // "Main + Modifier + ..."; Empty is written as an empty value and never fires.
    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();
        private readonly KeyCode[] keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            keys = new[] { mainKey }.Concat(modifiers).ToArray();
        }

        public KeyCode MainKey { get { return keys != null ? keys[0] : KeyCode.None; } }
        public IEnumerable<KeyCode> Modifiers { get { return keys != null ? keys.Skip(1) : Enumerable.Empty<KeyCode>(); } }

        // True in the frame the main key goes down while every modifier is held.
        public bool IsDown()
        {
            return MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);
        }

        public static KeyboardShortcut Deserialize(string text)
        {
            KeyCode[] parsed = text.Split('+').Select(s => s.Trim()).Where(s => s.Length > 0)
                .Select(s => (KeyCode)Enum.Parse(typeof(KeyCode), s, true)).ToArray();
            return parsed.Length == 0 ? Empty : new KeyboardShortcut(parsed[0], parsed.Skip(1).ToArray());
        }

        public override string ToString() { return keys == null ? "" : string.Join(" + ", keys); }
    }
}

// Stand-in for BepInEx 5: its attributes, and BaseUnityPlugin with a logger and BepInEx/config/<GUID>.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public readonly string GUID;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; }
    }

    public class BepInDependency : Attribute { public BepInDependency(string DependencyGUID, string MinimumVersion) { } }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; } = new();
        public Configuration.ConfigFile Config { get; }
        protected BaseUnityPlugin() => Config = new Configuration.ConfigFile(Path.Combine(AppContext.BaseDirectory,
            "BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
    }

    public class ManualLogSource
    {
        public void LogInfo(object data) => System.Console.WriteLine("[Info] " + data);
        public void LogWarning(object data) => System.Console.WriteLine("[Warning] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _values = new();

        public ConfigFile(string path)
        {
            var section = "";
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                var pair = line.Split('=', 2);
                if (line.StartsWith("[")) section = line.Trim('[', ']', ' ');
                else if (pair.Length == 2 && !line.StartsWith("#")) _values[section + "." + pair[0].Trim()] = pair[1].Trim();
            }
        }

        /// <summary>
        /// Unlike BepInEx, this Bind never writes the file and keeps no entry, so binding one key
        /// twice gives two separate entries.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            object value = !_values.TryGetValue(section + "." + key, out var text) ? defaultValue
                : typeof(T) == typeof(KeyboardShortcut) ? new KeyboardShortcut(text == "" ? null : text)
                : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return new ConfigEntry<T> { Value = (T)value };
        }
    }

    public class ConfigEntry<T> { public T Value { get; set; } }

    public readonly record struct KeyboardShortcut(string Key)
    {
        public static readonly KeyboardShortcut Empty = default;
        /// <summary>
        /// Real IsDown checks the main key and its modifiers; here it only compares a name with
        /// Input.keyDown.
        /// </summary>
        public bool IsDown() => Key != null && Key == Input.keyDown;
    }
}

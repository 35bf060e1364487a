// Stand-in for the BepInEx mod loader, with only what the plugin calls. The plugin base class
// takes its log source and config file from its [BepInPlugin] attribute, as the loader does.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

#pragma warning disable CS9113

namespace BepInEx
{
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile(string path)
    {
        // A key missing from the file is added with its default and description, for a user to edit.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string current = null;
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : [])
            {
                if (line.StartsWith('[')) current = line;
                var parts = line.Split('=', 2);
                if (current == $"[{section}]" && parts.Length == 2 && parts[0].Trim() == key)
                    return new ConfigEntry<T> { Value = (T)Convert.ChangeType(parts[1].Trim(), typeof(T)) };
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllLines(path, [$"[{section}]", $"## {description}", $"{key} = {defaultValue}"]);
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Log("Info", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    }
}

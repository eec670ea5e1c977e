/*
 * Stand-in for the BepInEx mod loader: the plugin attribute and base class, the plugin's logger
 * and config file, the config folder, and the chainloader step that starts a plugin. A plugin's
 * Logger is named after the plugin and prints "[Level  :Source] message" lines to standard output;
 * its Config is BepInEx/config/<GUID>.cfg in the running program's own folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        public static string ConfigPath =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BepInEx", "config");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        // Finds the assembly's plugin class and starts it on a new persistent object, which runs
        // its Awake.
        public static BaseUnityPlugin LoadPlugin(Assembly assembly)
        {
            Type pluginType = assembly.GetTypes().First(type =>
                typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.IsDefined(typeof(BepInPlugin), false));
            BepInPlugin info = pluginType.GetCustomAttribute<BepInPlugin>();
            Log.LogInfo($"Loading [{info.Name} {info.Version}]");

            var owner = new GameObject(info.GUID);
            UnityEngine.Object.DontDestroyOnLoad(owner);
            return (BaseUnityPlugin)owner.AddComponent(pluginType);
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data)
        {
            Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
        }
    }
}

// Stand-in for BepInEx's plug-in attributes, BaseUnityPlugin, PluginInfo and Paths.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { SoftDependency = 2 }
        /// <summary>
        /// Flags are dropped here, and the enum lacks HardDependency; in BepInEx a missing hard
        /// dependency keeps the plug-in from loading.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { this.DependencyGUID = DependencyGUID; }
        public string DependencyGUID { get; }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // Set here, before Awake: AddComponent constructs the plug-in and then calls its Awake.
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Chainloader.PluginInfos[metadata.GUID];
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        /// <summary>The game's folder; the host sets it before the preloader runs.</summary>
        public static string GameRootPath { get; set; }
        /// <summary>
        /// BepInEx puts Managed under the game's _Data folder, not straight under the root as here.
        /// </summary>
        public static string ManagedPath => Path.Combine(GameRootPath, "Managed");
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
        public static string PatcherPluginPath => Path.Combine(BepInExRootPath, "patchers");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
}

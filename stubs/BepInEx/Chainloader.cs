// Stand-in for BepInEx's chainloader: loads the plug-ins of Paths.PluginPath in dependency order.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        public static void Start()
        {
            var log = new ManualLogSource("BepInEx");
            // Plug-ins reference each other: a reference is found by its file name anywhere in the plug-in folder.
            System.AppDomain.CurrentDomain.AssemblyResolve += (_, args) => Directory
                .GetFiles(Paths.PluginPath, new AssemblyName(args.Name).Name + ".dll", SearchOption.AllDirectories).Select(Assembly.LoadFrom).FirstOrDefault();
            var plugins = Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories)
                .SelectMany(file => Assembly.LoadFrom(file).GetTypes())
                .Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && !type.IsAbstract && type.GetCustomAttribute<BepInPlugin>() != null)
                .ToDictionary(type => type.GetCustomAttribute<BepInPlugin>().GUID);

            // Each plug-in starts after the plug-ins that it names as dependencies and that are present.
            var visited = new HashSet<string>();
            void Load(string guid)
            {
                if (!visited.Add(guid)) return;
                var type = plugins[guid];
                foreach (var dependency in type.GetCustomAttributes<BepInDependency>())
                    if (plugins.ContainsKey(dependency.DependencyGUID)) Load(dependency.DependencyGUID);
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
                PluginInfos[guid] = new PluginInfo { Location = type.Assembly.Location };
                new GameObject(metadata.Name).AddComponent(type);
            }
            foreach (var guid in plugins.Keys.OrderBy(guid => guid)) Load(guid);
        }
    }
}

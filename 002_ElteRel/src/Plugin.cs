/*
 * BepInEx entry point that sets up logging and applies Harmony patches once per process. Awake
 * stores the logger and instance, then calls Patch. Patch first runs CompatibilityUtils.Init to
 * detect other plugins. It then patches the whole assembly, and applies four more patch classes
 * only when RalreTix is absent. Unpatch removes every patch made under this plugin's Harmony id.
 * The Log helpers forward to the BepInEx logger, so they work only after Awake has assigned
 * Logger.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using ElteRel.Patches;
using ElteRel.Utils;
using System.Runtime.CompilerServices;

namespace ElteRel
{
    /// <summary>
    /// The soft dependencies make BepInEx load these plugins first when they are installed, without
    /// requiring them. Their entries are then present in Chainloader.PluginInfos when
    /// CompatibilityUtils.Init runs.
    /// </summary>
    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    [BepInDependency(CompatibilityUtils.GUID_RALRETIX, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(CompatibilityUtils.GUID_CRUISER_IMPROVED, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(CompatibilityUtils.GUID_JLL, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// A static flag, so any later Awake call, even on another instance, returns without
        /// patching a second time.
        /// </summary>
        internal static bool initialized = false;

        public static Plugin Instance { get; private set; }

        internal static new ManualLogSource Logger { get; private set; }

        internal static Harmony? Harmony { get; set; }

        public void Awake()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;
            Logger = base.Logger;
            Instance = this;

            Patch();
            LogInfo($"{MyPluginInfo.PLUGIN_GUID} v{MyPluginInfo.PLUGIN_VERSION} has loaded!");
        }

        internal static void Patch()
        {
            // The Harmony instance is created only once. Calling Patch again after Unpatch reuses
            // it, so both calls share the same Harmony id.
            Harmony ??= new Harmony(MyPluginInfo.PLUGIN_GUID);

            LogDebug("Patching...");

            // Must run before the check below, because it sets INSTALLED_RALRETIX.
            CompatibilityUtils.Init(Harmony);
            Harmony.PatchAll();
            // RalreTix already carries these fixes, so these four classes are applied only when
            // it is absent.
            if (!CompatibilityUtils.INSTALLED_RALRETIX)
            {
                // Each PatchAll(Type) call applies only the attributed methods of that one class.
                Harmony.PatchAll(typeof(BushWolfEnemyPatches));
                Harmony.PatchAll(typeof(InteractTriggerPatches));
                Harmony.PatchAll(typeof(PlayerControllerBPatches));
                Harmony.PatchAll(typeof(StartOfRoundPatches));
            }

            LogDebug("Finished patching!");
        }

        internal static void Unpatch()
        {
            LogDebug("Unpatching...");

            // UnpatchSelf removes only the patches registered under this Harmony id. If Patch
            // never ran, the null-conditional makes this call do nothing.
            Harmony?.UnpatchSelf();

            LogDebug("Finished unpatching!");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void LogMessage(string messageLog)
        {
            Logger.LogMessage(messageLog);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void LogDebug(string debugLog)
        {
            Logger.LogDebug(debugLog);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void LogInfo(string infoLog)
        {
            Logger.LogInfo(infoLog);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void LogWarning(string warningLog)
        {
            Logger.LogWarning(warningLog);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void LogError(string errorLog)
        {
            Logger.LogError(errorLog);
        }
    }
}

/*
 * Finds out which optional plugins are loaded by looking up their GUIDs in BepInEx's
 * Chainloader.PluginInfos. Each result is recorded in a static INSTALLED flag that other code can
 * branch on. For four of the five plugins, it also applies the Harmony patch class written for
 * that plugin. Plugin.Patch calls Init with its Harmony instance before its general PatchAll.
 */
using HarmonyLib;
using BepInEx.Bootstrap;
using RalreTix.Compatibility;

namespace RalreTix.Utils;

internal static class CompatibilityUtils
{
    internal const string GUID_JLL = "JacobG5.JLL";
    internal const string GUID_LETHALELEMENTS = "voxx.LethalElementsPlugin";
    internal const string GUID_CRUISER_IMPROVED = "DiggC.CruiserImproved";
    internal const string GUID_IMMERSIVE_VISOR = "ImmersiveVisor";
    internal const string GUID_WEATHERREGISTRY = "mrov.WeatherRegistry";

    /// <summary>
    /// These flags stay false until Init runs, so reading them earlier reports every plugin as
    /// absent.
    /// </summary>
    internal static bool INSTALLED_JLL;
    internal static bool INSTALLED_LETHALELEMENTS;
    internal static bool INSTALLED_CRUISER_IMPROVED;
    internal static bool INSTALLED_IMMERSIVE_VISOR;
    internal static bool INSTALLED_WEATHERREGISTRY;

    internal static void Init(Harmony harmony)
    {
        if (Chainloader.PluginInfos.ContainsKey(GUID_JLL))
        {
            INSTALLED_JLL = true;
            harmony.PatchAll(typeof(JLLCompatibility));
            Plugin.LogDebug("CROSS-COMPATIBILITY - JLL detected");
        }

        if (Chainloader.PluginInfos.ContainsKey(GUID_LETHALELEMENTS))
        {
            INSTALLED_LETHALELEMENTS = true;
            harmony.PatchAll(typeof(LethalElementsCompatibility));
            Plugin.LogDebug("CROSS-COMPATIBILITY - LethalElements detected.");
        }

        if (Chainloader.PluginInfos.ContainsKey(GUID_IMMERSIVE_VISOR))
        {
            INSTALLED_IMMERSIVE_VISOR = true;
            harmony.PatchAll(typeof(ImmersiveVisorCompatibility));
            Plugin.LogDebug("CROSS-COMPATIBILITY - ImmersiveVisor detected.");
        }

        if (Chainloader.PluginInfos.ContainsKey(GUID_CRUISER_IMPROVED))
        {
            INSTALLED_CRUISER_IMPROVED = true;
            harmony.PatchAll(typeof(CruiserImprovedCompatibility));
            Plugin.LogDebug("CROSS-COMPATIBILITY - CruiserImproved detected");
        }

        // This plugin only gets its flag set; no patch class is applied for it.
        if (Chainloader.PluginInfos.ContainsKey(GUID_WEATHERREGISTRY))
        {
            INSTALLED_WEATHERREGISTRY = true;
            Plugin.LogDebug("CROSS-COMPATIBILITY - WeatherRegistry detected");
        }
    }
}

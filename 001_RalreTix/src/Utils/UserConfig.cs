/*
 * Binds the mod's single config entry, the debug toggle read by Plugin.LogDebug. It then rewrites
 * the config file so it keeps only bound entries.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;

namespace RalreTix.Utils;

public class UserConfig
{
    public static ConfigEntry<bool> EnableDebugLogging;

    internal static void InitConfig()
    {
        var config = Plugin.Instance.Config;
        // Autosave is off during binding and clearing, so Save writes the file once before
        // autosave is restored.
        config.SaveOnConfigSet = false;

        EnableDebugLogging = config.Bind("Debug", "Debug-Logging", false, "If true, activates debug logging");

        ClearOrphanedEntries(config);
        config.Save();
        config.SaveOnConfigSet = true;
    }

    private static void ClearOrphanedEntries(ConfigFile config)
    {
        var orph = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries");
        var val = (Dictionary<ConfigDefinition, string>)orph.GetValue(config);
        val.Clear(); // Clear orphaned entries (Unbinded/Abandoned entries)
    }
}

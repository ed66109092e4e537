/*
 * Detects other BepInEx plugins by GUID in Chainloader.PluginInfos and records each one in a
 * static flag. The flags start false and are only ever set to true. It reacts to two of them: it
 * removes one CruiserImproved postfix, and it applies JLLPatches only when RalreTix is absent.
 * Plugin.Patch calls Init before its own patching, so INSTALLED_RALRETIX is already set when it is
 * read there.
 */
using BepInEx.Bootstrap;
using HarmonyLib;
using ElteRel.Patches.Compatibility;
using ElteRel.UnPatches;

namespace ElteRel.Utils
{
    internal static class CompatibilityUtils
    {
        internal const string GUID_CRUISER_IMPROVED = "DiggC.CruiserImproved";
        internal const string GUID_JLL = "JacobG5.JLL";
        internal const string GUID_RALRETIX = "quaremex.ralretix";

        internal static bool INSTALLED_CRUISER_IMPROVED = false;
        internal static bool INSTALLED_JLL = false;
        internal static bool INSTALLED_RALRETIX = false;

        /// <summary>
        /// The harmony argument is used only to apply JLLPatches, so JLL compatibility patches
        /// share the caller's Harmony id and are undone by its UnpatchSelf.
        /// </summary>
        internal static void Init(Harmony harmony)
        {
            if (Chainloader.PluginInfos.ContainsKey(GUID_CRUISER_IMPROVED))
            {
                INSTALLED_CRUISER_IMPROVED = true;

                // CruiserImproved has already been loaded by this point because of the soft
                // dependency, so its Harmony instance and patches exist when the postfix is
                // removed.
                CruiserImprovedUnPatches.CruiserImproved_UnPatch_GrabbableObjectPatch();

                Plugin.LogDebug("CROSS-COMPATIBILITY - CruiserImproved detected");
            }

            // This check must come before the JLL branch, which reads INSTALLED_RALRETIX.
            if (Chainloader.PluginInfos.ContainsKey(GUID_RALRETIX))
            {
                INSTALLED_RALRETIX = true;

                Plugin.LogDebug("CROSS-COMPATIBILITY - RalreTix detected");
            }

            if (Chainloader.PluginInfos.ContainsKey(GUID_JLL))
            {
                INSTALLED_JLL = true;

                // With RalreTix present the JLL patches are not applied; the pairing is only
                // logged.
                if (INSTALLED_RALRETIX)
                {
                    Plugin.LogDebug("CROSS-COMPATIBILITY - JLL & RalreTix detected");
                }
                else
                {
                    harmony.PatchAll(typeof(JLLPatches));
                    Plugin.LogDebug("CROSS-COMPATIBILITY - JLL detected");
                }
            }
        }
    }
}

/*
 * Uses CruiserImproved's own Harmony instance to detach only its private static
 * PlaceGrabbableObject_Postfix from PlayerControllerB.PlaceGrabbableObject. If reflection cannot
 * find that postfix, it logs an error and leaves CruiserImproved's patches unchanged.
 */
using CruiserImproved;
using CruiserImproved.Patches;
using HarmonyLib;
using ElteRel.Utils;
using GameNetcodeStuff;
using System.Reflection;

namespace ElteRel.UnPatches
{
    public static class CruiserImprovedUnPatches
    {
        public static void CruiserImproved_UnPatch_GrabbableObjectPatch()
        {
            Harmony harmony = CruiserImproved.CruiserImproved.Instance.harmony;
            MethodInfo method = typeof(PlayerControllerPatches).GetMethod("PlaceGrabbableObject_Postfix", BindingFlags.NonPublic | BindingFlags.Static);
            if (method == null)
            {
                Plugin.LogError("Could not find 'CruiserImproved.PlaceGrabbableObject_Postfix'!");
                return;
            }

            // Only this postfix is removed from the method it patches; CruiserImproved's other patches stay.
            harmony.Unpatch(PatchUtils.Method(typeof(PlayerControllerB), "PlaceGrabbableObject"), method);
        }
    }
}

// Stand-in for the CruiserImproved plug-in: its Harmony, its landmine knockback rule and its placing postfix.
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx;
using GameNetcodeStuff;
using HarmonyLib;

namespace CruiserImproved
{
    [BepInPlugin("DiggC.CruiserImproved", "CruiserImproved", "1.0.0")]
    public class CruiserImproved : BaseUnityPlugin
    {
        public static CruiserImproved Instance { get; private set; }
        public Harmony harmony = new Harmony("DiggC.CruiserImproved");

        private void Awake()
        {
            Instance = this;
            harmony.PatchAll(typeof(Patches.PlayerControllerPatches));
            harmony.PatchAll(typeof(Patches.LandminePatches));
        }
    }
}

namespace CruiserImproved.Patches
{
    [HarmonyPatch(typeof(PlayerControllerB))]
    public static class PlayerControllerPatches
    {
        [HarmonyPatch("PlaceGrabbableObject")]
        [HarmonyPostfix]
        private static void PlaceGrabbableObject_Postfix(GrabbableObject placeObject) => placeObject.EnableItemMeshes(true);
    }

    [HarmonyPatch(typeof(Landmine))]
    public static class LandminePatches
    {
        /// <summary>A player riding in a vehicle is not knocked back.</summary>
        public static bool ShouldNotDealKnockback(PlayerControllerB instance) => instance.physicsParent != null;
    }
}

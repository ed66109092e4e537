// Stand-in for the CruiserImproved plug-in: its Harmony, its landmine knockback rule and transpiler, and its placing postfix.
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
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
        // Not inlined, so that a caller compiled before this method was patched still runs the patch.
        /// <summary>A player riding in a vehicle is not knocked back.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ShouldNotDealKnockback(PlayerControllerB instance) => instance.physicsParent != null;

        /// <summary>Before a player is knocked back (the test <c>offset.magnitude &gt; 2f</c>), a player that ShouldNotDealKnockback
        /// keeps goes on as one out of range.</summary>
        [HarmonyPatch("SpawnExplosion")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> SpawnExplosion_Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var code = new List<CodeInstruction>(instructions);
            var at = code.FindIndex(c => c.opcode == OpCodes.Ldc_R4 && (float)c.operand == 2f);
            if (at < 0 || !code[at + 1].Branches(out var outOfRange)) return code;
            var player = code.Take(at).Last(c => c.IsStloc() && c.operand is LocalBuilder local && local.LocalType == typeof(PlayerControllerB)).operand;
            code.InsertRange(at + 2, [
                new CodeInstruction(OpCodes.Ldloc_S, player),
                CodeInstruction.Call(typeof(LandminePatches), nameof(ShouldNotDealKnockback)),
                new CodeInstruction(OpCodes.Brtrue, outOfRange)]);
            return code;
        }
    }
}

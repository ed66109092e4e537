/*
 * Guards RadMechAI.OnCollideWithPlayer against players that Utilities.IsPlayerProtectedByVehicle
 * reports as protected, by returning before the rest of the handler. The transpiler searches for
 * the store of the MeetsStandardPlayerCollisionConditions result into local 0 and places the guard
 * right after it. Without that pattern, it logs a warning and returns the instructions untouched.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using RalreTix.Utils;
using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Patches.Enemies;

[HarmonyPatch]
public static class RadMechAIPatches
{
    [HarmonyPatch(typeof(RadMechAI), nameof(RadMechAI.OnCollideWithPlayer))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> RadMechAI_Trans_OnCollideWithPlayer(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        var codes = new List<CodeInstruction>(instructions);

        Plugin.LogDebug($"Attempting to transpile '{nameof(RadMechAI.OnCollideWithPlayer)}' for 'RadMechAI'");

        var meetsPlayerCollisionConditions = Method(typeof(EnemyAI), nameof(EnemyAI.MeetsStandardPlayerCollisionConditions));
        var isPlayerProtectedByVehicle = Method(typeof(RalreTix.Utils.Utilities), nameof(RalreTix.Utils.Utilities.IsPlayerProtectedByVehicle));

        var receiveHitMatches = new List<OpcodeMatch>
        {
            new(OpCodes.Call, meetsPlayerCollisionConditions),
            new(OpCodes.Stloc_0)
        };

        var receiveHitMatch = LocateCodeSegment(0, codes, receiveHitMatches);
        if (receiveHitMatch == -1)
        {
            Plugin.LogWarning($"Could not transpile '{nameof(RadMechAI.OnCollideWithPlayer)}' on '{nameof(RadMechAI)}.{nameof(RadMechAI.OnCollideWithPlayer)}'!");
            return codes;
        }

        // Two past the match is the first instruction after local 0 is assigned; placing the guard
        // any earlier would load local 0 before it holds the collision result.
        receiveHitMatch += 2;

        var jumpLabel = generator.DefineLabel();
        codes[receiveHitMatch].labels.Add(jumpLabel);

        // The label was attached before the insert, so it still marks the original instruction,
        // now five entries further down. A false check resumes there, and a true check exits
        // through ret.
        codes.InsertRange(
            receiveHitMatch, 
            [
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldloc_0),
                new CodeInstruction(OpCodes.Call, isPlayerProtectedByVehicle),
                new CodeInstruction(OpCodes.Brfalse, jumpLabel),
                new CodeInstruction(OpCodes.Ret)
            ]);

        return codes;
    }
}

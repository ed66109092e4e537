/*
 * Lets RedLocustBees.OnCollideWithPlayer bail out for a player whom
 * Utilities.IsPlayerProtectedByVehicle reports as protected. The transpiler finds the call to
 * MeetsStandardPlayerCollisionConditions and its store into local 0, then inserts a guard right
 * behind that store. If the search fails, a warning is logged and the original instructions are
 * returned unchanged.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using RalreTix.Utils;
using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Patches.Enemies;

[HarmonyPatch]
public static class RedLocustBeesPatches
{
    [HarmonyPatch(typeof(RedLocustBees), nameof(RedLocustBees.OnCollideWithPlayer))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> RedLocustBees_Trans_OnCollideWithPlayer(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        var codes = new List<CodeInstruction>(instructions);

        Plugin.LogDebug($"Attempting to transpile '{nameof(RedLocustBees.OnCollideWithPlayer)}' for 'RedLocustBees'");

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
            Plugin.LogWarning($"Could not transpile '{nameof(RedLocustBees.OnCollideWithPlayer)}' on '{nameof(RedLocustBees)}.{nameof(RedLocustBees.OnCollideWithPlayer)}'!");
            return codes;
        }

        // The match index plus the pattern length of two is where the guard goes, after local 0
        // has been written.
        receiveHitMatch += 2;

        var jumpLabel = generator.DefineLabel();
        codes[receiveHitMatch].labels.Add(jumpLabel);

        // The bees (arg 0) and local 0 are passed to the check. True returns before the handler's
        // remaining code, while false branches to the label on the instruction that followed the
        // store.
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

/*
 * Adds an early return to MouthDogAI.OnCollideWithPlayer for players that
 * Utilities.IsPlayerProtectedByVehicle reports as protected. A transpiler finds where the result
 * of MeetsStandardPlayerCollisionConditions is stored in local 0 and inserts a check directly
 * after that store. If that two-instruction pattern cannot be found, a warning is logged and the
 * method is left as it was.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using RalreTix.Utils;
using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Patches.Enemies;

[HarmonyPatch]
public static class MouthDogAIPatches
{
    [HarmonyPatch(typeof(MouthDogAI), nameof(MouthDogAI.OnCollideWithPlayer))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> MouthDogAI_Trans_OnCollideWithPlayer(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        var codes = new List<CodeInstruction>(instructions);

        Plugin.LogDebug($"Attempting to transpile '{nameof(MouthDogAI.OnCollideWithPlayer)}' for 'MouthDogAI'");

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
            Plugin.LogWarning($"Could not transpile '{nameof(MouthDogAI.OnCollideWithPlayer)}' on '{nameof(MouthDogAI)}.{nameof(MouthDogAI.OnCollideWithPlayer)}'!");
            return codes;
        }

        // Stepping over the call and the stloc.0 puts the insertion point on the first instruction
        // that runs after local 0 is set.
        receiveHitMatch += 2;

        var jumpLabel = generator.DefineLabel();
        codes[receiveHitMatch].labels.Add(jumpLabel);
        
        // The dog (arg 0) and local 0 go to the check. True reaches ret and leaves the rest of the
        // handler unrun; false branches to the label on the displaced original instruction.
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

/*
 * Makes PumaAI.OnCollideWithPlayer stop early when Utilities.IsPlayerProtectedByVehicle reports
 * the colliding player as protected. The transpiler locates the stored result of
 * MeetsStandardPlayerCollisionConditions and inserts a check right behind it. A failed search only
 * logs a warning and hands back the original instructions.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using RalreTix.Utils;
using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Patches.Enemies;

[HarmonyPatch]
public static class PumaAIPatches
{
    [HarmonyPatch(typeof(PumaAI), nameof(PumaAI.OnCollideWithPlayer))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> PumaAI_Trans_OnCollideWithPlayer(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        var codes = new List<CodeInstruction>(instructions);

        Plugin.LogDebug($"Attempting to transpile '{nameof(PumaAI.OnCollideWithPlayer)}' for 'PumaAI'");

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
            Plugin.LogWarning($"Could not transpile '{nameof(PumaAI.OnCollideWithPlayer)}' on '{nameof(PumaAI)}.{nameof(PumaAI.OnCollideWithPlayer)}'!");
            return codes;
        }

        // Advancing by the two-instruction pattern length lands after the stloc.0, so the check
        // always sees the value just written to local 0.
        receiveHitMatch += 2;

        var jumpLabel = generator.DefineLabel();
        codes[receiveHitMatch].labels.Add(jumpLabel);

        // The check receives the puma and local 0. On true it returns, so none of the original
        // code after the store runs; on false it jumps to the label, which now follows the
        // inserted ret.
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

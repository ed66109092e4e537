/*
 * Patches MaskedPlayerEnemy.OnCollideWithPlayer so that contact with a player whom
 * Utilities.IsPlayerProtectedByVehicle reports as protected ends the method early. The transpiler
 * looks for the call to MeetsStandardPlayerCollisionConditions followed by the store to local 0,
 * and inserts a guard just after that store. When the pattern is missing, a warning is logged and
 * the unchanged instructions are returned.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using RalreTix.Utils;
using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Patches.Enemies;

[HarmonyPatch]
public static class MaskedPlayerEnemyPatches
{
    [HarmonyPatch(typeof(MaskedPlayerEnemy), nameof(MaskedPlayerEnemy.OnCollideWithPlayer))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> MaskedPlayerEnemy_Trans_OnCollideWithPlayer(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        var codes = new List<CodeInstruction>(instructions);

        Plugin.LogDebug($"Attempting to transpile '{nameof(MaskedPlayerEnemy.OnCollideWithPlayer)}' for 'MaskedPlayerEnemy'");

        var meetsPlayerCollisionConditions = Method(typeof(EnemyAI), nameof(EnemyAI.MeetsStandardPlayerCollisionConditions));
        var isPlayerProtectedByVehicle = Method(typeof(Utilities), nameof(Utilities.IsPlayerProtectedByVehicle));

        var receiveHitMatches = new List<OpcodeMatch>
        {
            new(OpCodes.Call, meetsPlayerCollisionConditions),
            new(OpCodes.Stloc_0)
        };

        var receiveHitMatch = LocateCodeSegment(0, codes, receiveHitMatches);
        if (receiveHitMatch == -1)
        {
            Plugin.LogWarning($"Could not transpile '{nameof(MaskedPlayerEnemy.OnCollideWithPlayer)}' on '{nameof(MaskedPlayerEnemy)}.{nameof(MaskedPlayerEnemy.OnCollideWithPlayer)}'!");
            return codes;
        }

        // The index moves past the two matched instructions, so local 0 holds the collision result
        // by the time the guard loads it.
        receiveHitMatch += 2;
        var jumpLabel = generator.DefineLabel();
        // The label stays on the instruction that was here; after the insert it sits right behind
        // the ret, so a false check skips only the guard.
        codes[receiveHitMatch].labels.Add(jumpLabel);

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

/*
 * Rewrites the IL of two ForestGiantAI methods so that either method returns early for a player
 * whom Utilities.IsPlayerProtectedByVehicle reports as protected. Each transpiler finds a short
 * instruction pattern that leaves the player in local 0. It then inserts a guard there that loads
 * the giant and the player, calls the check, and either branches back into the game code or
 * returns. If the pattern is not found, a warning is logged and the instructions come back
 * unmodified, so the game method runs without the guard.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using GameNetcodeStuff;
using HarmonyLib;
using RalreTix.Utils;
using UnityEngine;
using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Patches.Enemies;

[HarmonyPatch]
public static class ForestGiantAIPatches
{
    #region AnimationEventA

    [HarmonyPatch(typeof(ForestGiantAI), nameof(ForestGiantAI.AnimationEventA))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> ForestGiantAI_Trans_AnimationEventA(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        var codes = new List<CodeInstruction>(instructions);

        Plugin.LogDebug($"Attempting to transpile '{nameof(ForestGiantAI.AnimationEventA)}' for 'ForestGiantAI'");

        // The lookup must resolve to the GetComponent call closed over PlayerControllerB, or the
        // pattern cannot match the callvirt in the game code.
        var playerControllerGet = Method(typeof(Component), nameof(Component.GetComponent), null, [typeof(PlayerControllerB)]);
        var isPlayerProtectedByTruck = Method(typeof(RalreTix.Utils.Utilities), nameof(RalreTix.Utils.Utilities.IsPlayerProtectedByVehicle));

        var receiveHitMatches = new List<OpcodeMatch>
        {
            new(OpCodes.Callvirt, playerControllerGet),
            new(OpCodes.Stloc_0)
        };

        var receiveHitMatch = LocateCodeSegment(0, codes, receiveHitMatches);
        if (receiveHitMatch == -1)
        {
            Plugin.LogWarning($"Could not transpile '{nameof(ForestGiantAI.AnimationEventA)}' on '{nameof(ForestGiantAI)}.{nameof(ForestGiantAI.AnimationEventA)}'!");
            return codes;
        }

        // Two is the length of the matched pattern, so the index now points at the instruction
        // after stloc.0, and local 0 already holds the player when the guard loads it.
        receiveHitMatch += 2;

        var jumpLabel = generator.DefineLabel();
        // The label goes on the original instruction before the insert, and InsertRange pushes
        // that instruction five places down, so a false check jumps over the guard into the
        // untouched code.
        codes[receiveHitMatch].labels.Add(jumpLabel);

        // Passes the giant (arg 0) and the player from local 0 to IsPlayerProtectedByVehicle, and
        // returns for a protected player, so it is not grabbed.
        codes.InsertRange(
            receiveHitMatch,
            [
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldloc_0),
                new CodeInstruction(OpCodes.Call, isPlayerProtectedByTruck),
                new CodeInstruction(OpCodes.Brfalse, jumpLabel),
                new CodeInstruction(OpCodes.Ret)
            ]);

        return codes;
    }

    #endregion

    #region OnCollideWithPlayer

    [HarmonyPatch(typeof(ForestGiantAI), nameof(ForestGiantAI.OnCollideWithPlayer))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> ForestGiantAI_Trans_OnCollideWithPlayer(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        var codes = new List<CodeInstruction>(instructions);

        Plugin.LogDebug($"Attempting to transpile '{nameof(ForestGiantAI.OnCollideWithPlayer)}' for 'ForestGiantAI'");

        var meetsPlayerCollisionConditions = Method(typeof(EnemyAI), nameof(EnemyAI.MeetsStandardPlayerCollisionConditions));
        var isPlayerProtectedByVehicle = Method(typeof(RalreTix.Utils.Utilities), nameof(RalreTix.Utils.Utilities.IsPlayerProtectedByVehicle));

        var receiveHitMatches = new List<OpcodeMatch>
        {
            new(OpCodes.Call, meetsPlayerCollisionConditions),
            new(OpCodes.Stloc_0)
        };

        // Matching the call together with stloc.0 pins the spot where the result of
        // MeetsStandardPlayerCollisionConditions lands in local 0, which the guard then passes as
        // the player.
        var receiveHitMatch = LocateCodeSegment(0, codes, receiveHitMatches);
        if (receiveHitMatch == -1)
        {
            Plugin.LogWarning($"Could not transpile '{nameof(ForestGiantAI.OnCollideWithPlayer)}' on '{nameof(ForestGiantAI)}.{nameof(ForestGiantAI.OnCollideWithPlayer)}'!");
            return codes;
        }

        receiveHitMatch += 2;
        var jumpLabel = generator.DefineLabel();
        codes[receiveHitMatch].labels.Add(jumpLabel);

        // A true result returns from OnCollideWithPlayer before any code after the store runs. A
        // false result takes the label and carries on as before.
        codes.InsertRange(
            receiveHitMatch, 
            [
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldloc_0),
                new CodeInstruction(OpCodes.Call, isPlayerProtectedByVehicle),
                new CodeInstruction(OpCodes.Brfalse, jumpLabel),
                new CodeInstruction(OpCodes.Ret)
            ]
        );

        return codes;
    }

    #endregion
}

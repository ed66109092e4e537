/*
 * Keeps GiantKiwiAI from reaching a player in a vehicle by patching its chase navigation and its
 * contact handler. The navigation transpiler adds a call to TargetPlayerInVehicle inside the
 * branch taken when a measured distance is under 10. When that call reports true, after it has
 * redirected the kiwi, the method returns early. The collision transpiler adds the shared
 * IsPlayerProtectedByVehicle guard and also writes timeSinceHittingPlayer before returning.
 * IsTargetPlayerInVehicle does the actual test through the player's IPlayerManager physics region.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using GameNetcodeStuff;
using HarmonyLib;
using JetBrains.Annotations;
using RalreTix.Interfaces;
using RalreTix.Utils;
using UnityEngine;
using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Patches.Enemies;

[HarmonyPatch]
public static class GiantKiwiAIPatches
{
    [HarmonyPatch(typeof(GiantKiwiAI), nameof(GiantKiwiAI.NavigateTowardsTargetPlayer))]
    [HarmonyTranspiler]
    static IEnumerable<CodeInstruction> GiantKiwiAI_Trans_NavigateTowardsTargetPlayer(
        IEnumerable<CodeInstruction> instructions,
        ILGenerator generator)
    {
        var codes = instructions.ToList();

        Plugin.LogDebug($"Attempting to transpile '{nameof(GiantKiwiAI.NavigateTowardsTargetPlayer)}' for 'GiantKiwiAI'");

        var vector3DistanceMethod = Method(typeof(Vector3), nameof(Vector3.Distance));
        // The helper is resolved from this class, so the injected call stays inside the mod's own
        // code rather than the game's.
        var targetPlayerInVehicleMethod = AccessTools.Method(typeof(GiantKiwiAIPatches), nameof(TargetPlayerInVehicle));
        
        // bge.un branches away when the distance is 10 or more, or when the comparison is
        // unordered. The instruction after it therefore starts the code that runs only under 10: a
        // distance of 7.5 falls through, while 12 jumps.
        var playerVehicleDistanceMatches = new List<OpcodeMatch> {
            new(OpCodes.Call, vector3DistanceMethod),
            new(OpCodes.Ldc_R4, 10.0f),
            new(OpCodes.Bge_Un),
        };
        var playerVehicleDistanceMatch = LocateCodeSegment(0, codes, playerVehicleDistanceMatches);
        if (playerVehicleDistanceMatch == -1)
        {
            Plugin.LogError($"Failed to locate vehicle distance check on '{nameof(GiantKiwiAI)}.{nameof(GiantKiwiAI.NavigateTowardsTargetPlayer)}'!");
            return codes;
        }
        
        // The label is made by the generator, so it is defined in the patched method.
        var jumpLabel = generator.DefineLabel();

        // Adding the pattern length of three reaches that fall-through instruction, and the label
        // keeps it as the target for a false result from TargetPlayerInVehicle.
        playerVehicleDistanceMatch += 3;
        codes[playerVehicleDistanceMatch].labels.Add(jumpLabel);

        // Local 0 goes in as the second argument, which TargetPlayerInVehicle takes as a
        // VehicleController. A true result then returns from NavigateTowardsTargetPlayer, skipping
        // the rest of the under-10 branch.
        codes.InsertRange(
            playerVehicleDistanceMatch,
            [
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldloc_0),
                new CodeInstruction(OpCodes.Call, targetPlayerInVehicleMethod),
                new CodeInstruction(OpCodes.Brfalse_S, jumpLabel),
                new CodeInstruction(OpCodes.Ret),
            ]);

        return codes;
    }

    [HarmonyPatch(typeof(GiantKiwiAI), nameof(GiantKiwiAI.OnCollideWithPlayer))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> GiantKiwiAI_Trans_OnCollideWithPlayer(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        var codes = new List<CodeInstruction>(instructions);

        Plugin.LogDebug($"Attempting to transpile '{nameof(GiantKiwiAI.OnCollideWithPlayer)}' for 'GiantKiwiAI'");

        var meetsPlayerCollisionConditions = Method(typeof(EnemyAI), nameof(EnemyAI.MeetsStandardPlayerCollisionConditions));
        var timeSinceHittingPlayer = Field(typeof(GiantKiwiAI), nameof(GiantKiwiAI.timeSinceHittingPlayer));
        var isPlayerProtectedByVehicle = Method(typeof(Utilities), nameof(Utilities.IsPlayerProtectedByVehicle));

        var receiveHitMatches = new List<OpcodeMatch>
        {
            new(OpCodes.Call, meetsPlayerCollisionConditions),
            new(OpCodes.Stloc_0)
        };

        var receiveHitMatch = LocateCodeSegment(0, codes, receiveHitMatches);
        if (receiveHitMatch == -1)
        {
            Plugin.LogWarning($"Could not transpile '{nameof(GiantKiwiAI.OnCollideWithPlayer)}' on 'GiantKiwiAI.{nameof(GiantKiwiAI.OnCollideWithPlayer)}'!");
            return codes;
        }

        receiveHitMatch += 2;
        var jumpLabel = generator.DefineLabel();
        codes[receiveHitMatch].labels.Add(jumpLabel);

        // For a protected player, the guard pushes the kiwi and 0.2, stores them into
        // timeSinceHittingPlayer with stfld, and only then returns. The field therefore changes
        // even though the rest of the handler is skipped. An unprotected player branches to the
        // label and the original code runs.
        codes.InsertRange(
            receiveHitMatch, 
            new[]
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldloc_0),
                new CodeInstruction(OpCodes.Call, isPlayerProtectedByVehicle),
                new CodeInstruction(OpCodes.Brfalse, jumpLabel),
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldc_R4, 0.2f),
                new CodeInstruction(OpCodes.Stfld, timeSinceHittingPlayer),
                new CodeInstruction(OpCodes.Ret)
            });

        return codes;
    }

    /// <summary>
    /// Returning true makes the patched navigation return at once. With no target it returns false
    /// and the game code continues. When the target is in a vehicle, it sets targetPlayerIsInTruck
    /// and sends the kiwi to a NavMesh position sampled around the player, passing 5.5f and -33
    /// straight to GetNavMeshPosition.
    /// </summary>
    [UsedImplicitly]
    internal static bool TargetPlayerInVehicle(GiantKiwiAI giantKiwiAi, VehicleController vehicleController)
    {
        if (giantKiwiAi.targetPlayer == null)
            return false;
        if (IsTargetPlayerInVehicle(giantKiwiAi))
        {
            giantKiwiAi.targetPlayerIsInTruck = true;
            giantKiwiAi.destination = RoundManager.Instance.GetNavMeshPosition(giantKiwiAi.targetPlayer.transform.position, RoundManager.Instance.navHit, 5.5f, -33);
            return true;
        }
        return false;
    }
    
    [UsedImplicitly]
    public static bool IsTargetPlayerInVehicle(GiantKiwiAI giantKiwiAi)
    {
        // The conditions short-circuit in order: a target that is null or not an IPlayerManager,
        // or one with no current physics region, gives false before the region is ever asked.
        return giantKiwiAi.targetPlayer is IPlayerManager playerManager 
               && playerManager.CurrentPlayerPhysicsRegion != null 
               && playerManager.CurrentPlayerPhysicsRegion.IsTargetPlayerInVehicle(giantKiwiAi.targetPlayer, giantKiwiAi);
    }
}

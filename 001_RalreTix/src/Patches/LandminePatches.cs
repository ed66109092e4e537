/*
 * Transpiles the landmine explosion so a player's knockback is skipped when their current physics
 * region protects them. The patch adds one condition after the explosion's distance check and does
 * nothing when CruiserImproved is installed.
 */
using RalreTix.Interfaces;
using RalreTix.Utils;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Reflection;
using System.Linq;

namespace RalreTix.Patches;

[HarmonyPatch]
public static class LandminePatches
{
    internal static bool ShouldCheckCustomKnockback(PlayerControllerB player)
    {
        return player is IPlayerManager playerManager && playerManager.CurrentPlayerPhysicsRegion != null;
    }

    internal static bool CanPlayerBeKnockedBack(PlayerControllerB player)
    {
        // A player without IPlayerManager is never knocked back by the patched branch. With it,
        // knockback applies unless the current physics region protects the player.
        return player is IPlayerManager playerManager && (playerManager.CurrentPlayerPhysicsRegion == null || !playerManager.CurrentPlayerPhysicsRegion.IsPlayerProtectedFromKnockback(player));
    }

    internal static bool ShouldDealKnockback(PlayerControllerB instance)
    {
        return CanPlayerBeKnockedBack(instance);
    }

    [HarmonyPatch(typeof(Landmine), nameof(Landmine.SpawnExplosion))]
    [HarmonyTranspiler]
    static IEnumerable<CodeInstruction> Landmine_Trans_SpawnExplosion(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> code = instructions.ToList();

        if (CompatibilityUtils.INSTALLED_CRUISER_IMPROVED)
        {
            Plugin.LogDebug("Skipping Landmine transpiler as CruiserImproved is present");
            return code;
        }

        MethodInfo miGetMagnitude = PatchUtils.Method(typeof(Vector3), "get_magnitude");

        // Matches the magnitude-over-2 test and the load for the 10 test. Ble_Un jumps past the
        // knockback when the magnitude is 2 or less, so 1.5 branches out while 5 reaches the
        // inserted check.
        List<PatchUtils.OpcodeMatch> matches =
        [
            new(OpCodes.Ldloca_S, 16),
            new(OpCodes.Call, miGetMagnitude),
            new(OpCodes.Ldc_R4, 2f),
            new(OpCodes.Ble_Un),
            new(OpCodes.Ldloca_S, 16),
            new(OpCodes.Call, miGetMagnitude),
            new(OpCodes.Ldc_R4, 10f),
        ];

        int insertIndex = PatchUtils.LocateCodeSegment(0, code, matches);

        if (insertIndex == -1)
        {
            Plugin.LogWarning("Could not find Landmine vehicle knockback check!");
            return code;
        }

        // The inserted check, placed after the branch and given local 4, reuses this Ble_Un
        // target, so a refused knockback exits the same way as a too-close one.
        object exitJumpTarget = code[insertIndex + 3].operand;

        code.InsertRange(insertIndex + 4,
        [
            // if (!LandminePatches.ShouldDealKnockback(item))
            //     return;
            new(OpCodes.Ldloc_S, 4),
            new(OpCodes.Call, PatchUtils.Method(typeof(LandminePatches), nameof(ShouldDealKnockback))),
            new(OpCodes.Brfalse_S, exitJumpTarget)
        ]);

        return code;

    }
}

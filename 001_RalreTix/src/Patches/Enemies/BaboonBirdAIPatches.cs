/*
 * Rewrites BaboonBirdAI.OnCollideWithPlayer at the IL level. Right after the result of
 * EnemyAI.MeetsStandardPlayerCollisionConditions is stored in local 1, the method now passes this
 * enemy and that value to Utilities.IsPlayerProtectedByVehicle. When that call returns true, the
 * method returns early. If the call-and-store pair is not found, a warning is logged and the IL is
 * returned unchanged.
 */
using GameNetcodeStuff;
using HarmonyLib;
using RalreTix.Utils;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Unity.Netcode;
using UnityEngine;
using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Patches.Enemies;

[HarmonyPatch]
public static class BaboonBirdAIPatches
{
    #region OnCollideWithPlayer

    [HarmonyPatch(typeof(BaboonBirdAI), nameof(BaboonBirdAI.OnCollideWithPlayer))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> BaboonBirdAI_Trans_OnCollideWithPlayer(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        List<CodeInstruction> code = new List<CodeInstruction>(instructions);
        Plugin.LogDebug($"Attempting to transpile 'OnCollideWithPlayer' for 'BaboonBirdAI'");

        MethodInfo meetsStandardPlayerCollisionConditionsMethod = Method(typeof(EnemyAI), "MeetsStandardPlayerCollisionConditions");
        MethodInfo playerVehicleCheckMethod = Method(typeof(Utilities), nameof(Utilities.IsPlayerProtectedByVehicle));

        List<PatchUtils.OpcodeMatch> structTransLocation = new List<PatchUtils.OpcodeMatch>()
        {
            new PatchUtils.OpcodeMatch(OpCodes.Call, meetsStandardPlayerCollisionConditionsMethod),
            new PatchUtils.OpcodeMatch(OpCodes.Stloc_1)
        };

        int startLoc = LocateCodeSegment(0, code, structTransLocation);

        if (startLoc == -1)
        {
            Plugin.LogWarning($"Could not transpile 'OnCollideWithPlayer' on 'BaboonBirdAI.OnCollideWithPlayer'!");
            return code;
        }

        // Moves past the matched call and its Stloc_1, so the inserted check reads local 1 only
        // after it has been written.
        startLoc += 2;
        Label continueLabel = generator.DefineLabel();
        // The label goes on the instruction that followed the store. InsertRange pushes that
        // instruction down, so the label still marks the original continuation that the false
        // branch jumps to.
        code[startLoc].labels.Add(continueLabel);

        code.InsertRange(startLoc, new[]
        {
            new CodeInstruction(OpCodes.Ldarg_0), // BaboonBirdAI class
            new CodeInstruction(OpCodes.Ldloc_1),
            new CodeInstruction(OpCodes.Call, playerVehicleCheckMethod),
            new CodeInstruction(OpCodes.Brfalse, continueLabel),
            new CodeInstruction(OpCodes.Ret)
        });

        return code;
    }

    #endregion OnCollideWithPlayer
}

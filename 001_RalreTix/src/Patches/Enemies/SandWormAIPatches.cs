/*
 * Makes SandWormAI.EatPlayer return immediately when Utilities.IsPlayerProtectedByVehicle reports
 * the given player as protected. No pattern search is done: the guard goes at the very start of
 * the method, so it has no failure path, and nothing of EatPlayer runs for a protected player.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using RalreTix.Utils;
using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Patches.Enemies;

[HarmonyPatch]
public static class SandWormAIPatches
{
    [HarmonyPatch(typeof(SandWormAI), nameof(SandWormAI.EatPlayer))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> SandWormAI_Trans_EatPlayer(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        var codes = new List<CodeInstruction>(instructions);

        Plugin.LogDebug($"Attempting to transpile '{nameof(SandWormAI.EatPlayer)}' for 'SandWormAI'");

        var isPlayerProtectedByVehicle = Method(typeof(RalreTix.Utils.Utilities), nameof(RalreTix.Utils.Utilities.IsPlayerProtectedByVehicle));

        var jumpLabel = generator.DefineLabel();
        // The label marks the method's original first instruction, which the insert pushes behind
        // the guard's ret.
        codes[0].labels.Add(jumpLabel);

        // Ldarg_1 loads the first declared parameter of EatPlayer, which the check receives as the
        // player, since arg 0 is the worm itself.
        codes.InsertRange(
            0, 
            [
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldarg_1),
                new CodeInstruction(OpCodes.Call, isPlayerProtectedByVehicle),
                new CodeInstruction(OpCodes.Brfalse, jumpLabel),
                new CodeInstruction(OpCodes.Ret)
            ]);

        return codes;
    }
}

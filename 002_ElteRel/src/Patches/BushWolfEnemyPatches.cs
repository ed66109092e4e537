/*
 * Harmony transpiler that removes one statement from BushWolfEnemy.CancelReelingPlayerIn: the
 * store of false into the dragged player's inSpecialInteractAnimation, so cancelling the reel no
 * longer clears that flag. It finds the four-instruction sequence and deletes it. If the sequence
 * is not found, it logs an error and returns the instructions unchanged, so the game method runs
 * as before.
 */
using GameNetcodeStuff;
using HarmonyLib;
using ElteRel.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace ElteRel.Patches
{
    /// <summary>
    /// Applied only when RalreTix is not installed.
    /// </summary>
    public static class BushWolfEnemyPatches
    {
        [HarmonyPatch(typeof(BushWolfEnemy), "CancelReelingPlayerIn")]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> BushWolfEnemy_Trans_CancelReelingPlayerIn(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = instructions.ToList();
            Plugin.LogDebug($"Attempting to transpile 'CancelReelingPlayerIn' for 'BushWolfEnemy'");

            FieldInfo draggingPlayer = PatchUtils.Field(typeof(BushWolfEnemy), "draggingPlayer");
            FieldInfo inSpecialInteractAnimation = PatchUtils.Field(typeof(PlayerControllerB), "inSpecialInteractAnimation");

            List<PatchUtils.OpcodeMatch> match = new List<PatchUtils.OpcodeMatch>()
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, draggingPlayer),
                new PatchUtils.OpcodeMatch(OpCodes.Ldc_I4_0),
                new PatchUtils.OpcodeMatch(OpCodes.Stfld, inSpecialInteractAnimation)
            };
            // The search starts at instruction 0, and -1 means the sequence was not found.
            int idx = PatchUtils.LocateCodeSegment(0, code, match);
            if (idx == -1)
            {
                Plugin.LogError("Failed to transpile 'BushWolfEnemy.CancelReelingPlayerIn'!");
                return code;
            }
            // The count 4 equals the number of entries in match. This drops the load of this, the
            // field load, the constant and the store together, which keeps the evaluation stack
            // balanced.
            code.RemoveRange(idx, 4);

            return code;
        }
    }
}

/*
 * Patches two BushWolfEnemy methods at the IL level. In Update, a call to
 * Utilities.IsPlayerProtectedByVehicle with the wolf and its targetPlayer is placed in front of
 * the first this.dragging read. When that call returns true, control jumps to the labeled
 * instruction two places after the first read of VehicleController.backDoorOpen. In
 * CancelReelingPlayerIn, the store that sets draggingPlayer.inSpecialInteractAnimation to false is
 * removed. Either transpiler logs an error and returns the IL unchanged when its pattern is not
 * found.
 */
using GameNetcodeStuff;
using HarmonyLib;
using RalreTix.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Unity.Netcode;
using UnityEngine;
using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Patches.Enemies;

[HarmonyPatch]
public static class BushWolfEnemyPatches
{
    #region Update

    [HarmonyPatch(typeof(BushWolfEnemy), nameof(BushWolfEnemy.Update))]
    [HarmonyBefore("butterystancakes.lethalcompany.butterybalance")]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> BushWolfEnemy_Trans_Update(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> code = instructions.ToList();


        FieldInfo targetPlayerField = Field(typeof(EnemyAI), nameof(EnemyAI.targetPlayer));
        FieldInfo draggingField = Field(typeof(BushWolfEnemy), nameof(BushWolfEnemy.dragging));
        FieldInfo backDoorOpenField = Field(typeof(VehicleController), nameof(VehicleController.backDoorOpen));

        MethodInfo playerBackDoorVehicleCheckMethod = Method(typeof(Utilities), nameof(Utilities.IsPlayerProtectedByVehicle));


        List<PatchUtils.OpcodeMatch> firstStructTransLocation = new List<PatchUtils.OpcodeMatch>()
        {
            new PatchUtils.OpcodeMatch(OpCodes.Ldfld, backDoorOpenField),
        };

        int firstStartLoc = LocateCodeSegment(0, code, firstStructTransLocation);

        if (firstStartLoc == -1)
        {
            Plugin.LogError("Failed to locate 'backDoorOpen' on 'VehicleController' in 'BushWolfEnemy.Update''!");
            return code;
        }

        // Steps two instructions past the backDoorOpen load. That instruction must carry at least
        // one label, because labels[0] is read from it below and an empty label list would throw.
        firstStartLoc += 2;


        List<PatchUtils.OpcodeMatch> secondStructTransLocation = new List<PatchUtils.OpcodeMatch>()
        {
            new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
            new PatchUtils.OpcodeMatch(OpCodes.Ldfld, draggingField),
        };

        // Searched from index 0 independently of the first match, so the two locations may come in
        // either order; the jump target is held as a Label, not an index, so the insertion does
        // not disturb it.
        int secondStartLoc = LocateCodeSegment(0, code, secondStructTransLocation);

        if (secondStartLoc == -1)
        {
            Plugin.LogError($"Failed to locate continue block!");
            return code;
        }


        Label playerBackCheckContinueLabel = code[firstStartLoc].labels[0];

        // Copies and then clears the labels of the dragging check and puts them on the first
        // inserted instruction. Every branch that used to land on the dragging check therefore
        // runs the vehicle check first.
        List<Label> labels = code[secondStartLoc].labels.ToList();
        code[secondStartLoc].labels.Clear();

        // The inserted code pushes this and then this.targetPlayer as the two call arguments. A
        // false result falls through into the unchanged dragging check.
        code.InsertRange(secondStartLoc, new[]
        {
            new CodeInstruction(OpCodes.Ldarg_0) { labels = labels}, // Bushwolf class
            new CodeInstruction(OpCodes.Ldarg_0), // Bushwolf class
            new CodeInstruction(OpCodes.Ldfld, targetPlayerField),
            new CodeInstruction(OpCodes.Call, playerBackDoorVehicleCheckMethod),
            new CodeInstruction(OpCodes.Brtrue, playerBackCheckContinueLabel)
        });

        return code;
    }

    #endregion Update

    #region CancelReelingPlayerIn

    [HarmonyPatch(typeof(BushWolfEnemy), nameof(BushWolfEnemy.CancelReelingPlayerIn))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> BushWolfEnemy_Trans_CancelReelingPlayerIn(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> code = new List<CodeInstruction>(instructions);
        Plugin.LogDebug($"Attempting to transpile 'CancelReelingPlayerIn' for 'BushWolfEnemy'");

        FieldInfo draggingPlayerField = Field(typeof(BushWolfEnemy), nameof(BushWolfEnemy.draggingPlayer));
        FieldInfo inSpecialInteractAnimationField = Field(typeof(PlayerControllerB), nameof(PlayerControllerB.inSpecialInteractAnimation));

        List<PatchUtils.OpcodeMatch> structTransLocation = new List<PatchUtils.OpcodeMatch>()
        {
            new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
            new PatchUtils.OpcodeMatch(OpCodes.Ldfld, draggingPlayerField),
            new PatchUtils.OpcodeMatch(OpCodes.Ldc_I4_0),
            new PatchUtils.OpcodeMatch(OpCodes.Stfld, inSpecialInteractAnimationField)
        };

        int startLoc = LocateCodeSegment(0, code, structTransLocation);

        if (startLoc == -1)
        {
            Plugin.LogError("Failed to transpile 'BushWolfEnemy.CancelReelingPlayerIn'!");
            return code;
        }

        // Only the first match is removed. Those four instructions load this.draggingPlayer, push
        // 0 and store it into inSpecialInteractAnimation, so that flag is left as it was when
        // reeling is cancelled.
        code.RemoveRange(startLoc, 4); // No instructions to jump to, so we don't have to worry abt moving jump labels

        return code;
    }

    #endregion CancelReelingPlayerIn
}

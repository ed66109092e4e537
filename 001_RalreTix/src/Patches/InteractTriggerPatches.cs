/*
 * Harmony transpilers and helpers that change the game's interact triggers so vehicle seats work
 * through a VehicleSeatAnimator component and remote players' special animations are set up
 * consistently. On a seat trigger, Interact is cut short. The first call raises the early-interact
 * event and sets the shared interactedLastFrame flag, and later calls do nothing until
 * OnStopInteractTriggerSpecialAnimation or CancelVehicleSeatInteraction clears it.
 * StopSpecialAnimation is patched three times to clear control tips, null the animating player and
 * pass the stop to the seat animator. The client RPCs are routed into helpers that set or clear
 * per-player state looked up in allPlayerScripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Reflection;
using GameNetcodeStuff;
using RalreTix.Scripts;
using RalreTix.Utils;
using UnityEngine;
using UnityEngine.Events;
using HarmonyLib;
using Unity.Netcode;

namespace RalreTix.Patches;

[HarmonyPatch]
public static class InteractTriggerPatches
{
    /// <summary>
    /// Shared by every trigger. It becomes true once a seat Interact has fired the early event,
    /// which blocks repeat fires. Only the stop hook and CancelVehicleSeatInteraction reset it.
    /// </summary>
    public static bool interactedLastFrame = false;

    [HarmonyPatch(typeof(InteractTrigger), nameof(InteractTrigger.Interact))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> InteractTrigger_Trans_Interact(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        List<CodeInstruction> code = instructions.ToList();

        Plugin.LogDebug("Attempting to transpile 'Interact' for 'InteractTrigger'");

        MethodInfo miResetFallGravity = PatchUtils.Method(typeof(PlayerControllerB), "ResetFallGravity");
        // Selects the generic TryGetComponent<T>(out T) overload by asking for one generic
        // parameter taking a by-ref T, then closes it over VehicleSeatAnimator so the IL can call
        // it directly.
        MethodInfo miTryGetVehicleSeatAnimator = typeof(Component)
            .GetMethod(nameof(Component.TryGetComponent), 1, [Type.MakeGenericMethodParameter(0).MakeByRefType()])
            .MakeGenericMethod(typeof(VehicleSeatAnimator));
        FieldInfo fiInteractedLastFrame = PatchUtils.Field(typeof(InteractTriggerPatches), nameof(interactedLastFrame));
        FieldInfo fiOnInteractEarly = PatchUtils.Field(typeof(InteractTrigger), nameof(InteractTrigger.onInteractEarly));
        // Invoke is resolved on the field's declared event type with one PlayerControllerB
        // parameter, which matches the single argument the inserted IL pushes.
        MethodInfo miInvokeOnInteractEarly = PatchUtils.Method(fiOnInteractEarly.FieldType, nameof(UnityEvent<PlayerControllerB>.Invoke), [typeof(PlayerControllerB)]);

        List<PatchUtils.OpcodeMatch> matches =
        [
            new(OpCodes.Callvirt, miResetFallGravity),
        ];

        int insertIndex = PatchUtils.LocateCodeSegment(0, code, matches);

        if (insertIndex == -1)
        {
            Plugin.LogError("Failed to transpile 'InteractTrigger.Interact'!");
            return code;
        }

        insertIndex += 1;

        // Only receives the out value; the inserted code tests the returned bool and never reads
        // the animator.
        LocalBuilder vehicleAnimator = generator.DeclareLocal(typeof(VehicleSeatAnimator));
        Label lAlreadyInteracted = generator.DefineLabel();
        Label lInvoke = generator.DefineLabel();
        // The label goes on the original instruction before the insert. After InsertRange, that
        // instruction sits right after the new block, so a trigger without a seat animator
        // branches back into the unchanged flow.
        code[insertIndex].labels.Add(lInvoke);

        // Both exits return from Interact, so none of the game's remaining interaction code runs
        // on a seat trigger. The first Ret follows the invoke, and the second is the target when
        // the flag is already set. The event gets null as its player argument.
        code.InsertRange(insertIndex,
        [
            // if (TryGetComponent(out vehicleAnimator))
            // {
            //     if (!interactedLastFrame)
            //     {
            //         interactedLastFrame = true;
            //         onInteractEarly.Invoke(null);
            //     }
            //     return;
            // }
            new(OpCodes.Ldarg_0),
            new(OpCodes.Ldloca_S, vehicleAnimator),
            new(OpCodes.Callvirt, miTryGetVehicleSeatAnimator),
            new(OpCodes.Brfalse_S, lInvoke),
            new(OpCodes.Ldsfld, fiInteractedLastFrame),
            new(OpCodes.Brtrue_S, lAlreadyInteracted),
            new(OpCodes.Ldc_I4_1), // true
            new(OpCodes.Stsfld, fiInteractedLastFrame),
            new(OpCodes.Ldarg_0), // this
            new(OpCodes.Ldfld, fiOnInteractEarly),
            new(OpCodes.Ldnull),
            new(OpCodes.Callvirt, miInvokeOnInteractEarly),
            new(OpCodes.Ret),
            new(OpCodes.Ret) { labels = { lAlreadyInteracted } },
        ]);

        return code;
    }

    [HarmonyPatch(typeof(InteractTrigger), nameof(InteractTrigger.StopSpecialAnimation))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> InteractTrigger_Trans_StopSpecialAnimation(IEnumerable<CodeInstruction> instructions)
    {
        // Inserts a call that clears the HUD control tips just before local 0's isHoldingObject is
        // tested, so the tips are cleared ahead of that held-object check.
        List<CodeInstruction> code = [.. instructions];

        Plugin.LogDebug("Attempting to transpile 'StopSpecialAnimation' for 'InteractTrigger'");

        MethodInfo miGetInstance = PatchUtils.Method(typeof(HUDManager), "get_" + nameof(HUDManager.Instance));
        FieldInfo fiIsHoldingObject = PatchUtils.Field(typeof(PlayerControllerB), nameof(PlayerControllerB.isHoldingObject));
        MethodInfo miClearControlTips = PatchUtils.Method(typeof(HUDManager), nameof(HUDManager.ClearControlTips));

        List<PatchUtils.OpcodeMatch> matches =
        [
            new(OpCodes.Ldloc_0),
            new(OpCodes.Ldfld, fiIsHoldingObject),
            new(OpCodes.Brfalse)
        ];

        int insertIndex = PatchUtils.LocateCodeSegment(0, code, matches);

        if (insertIndex == -1)
        {
            Plugin.LogWarning("Could not transpile 'StopSpecialAnimation' on 'InteractTrigger.StopSpecialAnimation'!");
            return code;
        }

        code.InsertRange(insertIndex,
        [
            // HUDManager.Instance.ClearControlTips();
            new(OpCodes.Call, miGetInstance),
            new(OpCodes.Callvirt, miClearControlTips),
        ]);

        return code;
    }

    [HarmonyPatch(typeof(InteractTrigger), nameof(InteractTrigger.StopSpecialAnimation))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> InteractTrigger_Trans_StopSpecialAnimation_ClearPlayerSpecialAnim(IEnumerable<CodeInstruction> instructions)
    {
        // Makes StopSpecialAnimation null playerScriptInSpecialAnimation right before it sets
        // isPlayingSpecialAnimation to false, so the trigger stops referencing the player when the
        // animation ends.
        List<CodeInstruction> code = [.. instructions];

        Plugin.LogDebug("Attempting to transpile 'StopSpecialAnimation' for 'InteractTrigger'");

        FieldInfo fiIsPlayingSpecialAnimation = PatchUtils.Field(typeof(InteractTrigger), nameof(InteractTrigger.isPlayingSpecialAnimation));
        FieldInfo fiPlayerInSpecialAnimation = PatchUtils.Field(typeof(InteractTrigger), nameof(InteractTrigger.playerScriptInSpecialAnimation));

        List<PatchUtils.OpcodeMatch> matches =
        [
            new(OpCodes.Ldarg_0),
            new(OpCodes.Ldc_I4_0),
            new(OpCodes.Stfld, fiIsPlayingSpecialAnimation)
        ];

        int insertIndex = PatchUtils.LocateCodeSegment(0, code, matches);

        if (insertIndex == -1)
        {
            Plugin.LogError("Could not transpile 'StopSpecialAnimation' for 'InteractTrigger'!");
            return code;
        }

        // Labels move from the matched store onto the first inserted instruction. Any branch that
        // jumped to that store now runs the null assignment as well, instead of skipping past it.
        List<Label> labels = code[insertIndex].ExtractLabels();

        code.InsertRange(insertIndex,
        [
            // playerScriptInSpecialAnimation = null;
            new CodeInstruction(OpCodes.Ldarg_0) { labels = labels },
            new CodeInstruction(OpCodes.Ldnull),
            new CodeInstruction(OpCodes.Stfld, fiPlayerInSpecialAnimation),
        ]);

        return code;
    }

    [HarmonyPatch(typeof(InteractTrigger), nameof(InteractTrigger.StopSpecialAnimation))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> InteractTrigger_Trans_StopSpecialAnimation_PrePost(IEnumerable<CodeInstruction> instructions)
    {
        // Adds two seat hooks to StopSpecialAnimation: one after the player component is stored in
        // local 0, and one after the held item's control tips are set. If the second match fails,
        // the returned list already contains the first insert.
        List<CodeInstruction> code = [.. instructions];

        Plugin.LogDebug("Attempting to transpile 'StopSpecialAnimation' for 'InteractTrigger'");

        MethodInfo miGetComponent = PatchUtils.Method(typeof(Component), "GetComponent", null, [typeof(PlayerControllerB)]);
        MethodInfo miStopSpecialAnimationCoroutine = PatchUtils.Method(typeof(InteractTriggerPatches), nameof(StopSpecialAnimationCoroutine));
        MethodInfo miOnStopInteractTriggerSpecialAnimation = PatchUtils.Method(typeof(InteractTriggerPatches), nameof(OnStopInteractTriggerSpecialAnimation));

        List<PatchUtils.OpcodeMatch> matches =
        [
            new(OpCodes.Callvirt, miGetComponent),
            new(OpCodes.Stloc_0)
        ];

        int insertIndex = PatchUtils.LocateCodeSegment(0, code, matches);

        if (insertIndex == -1)
        {
            Plugin.LogError("Could not transpile 'StopSpecialAnimation' for 'InteractTrigger'!");
            return code;
        }

        // The match begins at the GetComponent call. Adding 2 skips that call and the Stloc_0, so
        // local 0 already holds the player when the helper runs.
        insertIndex += 2;

        code.InsertRange(insertIndex,
        [
            // StopSpecialAnimationCoroutine(this, playerControllerB);
            new(OpCodes.Ldarg_0),
            new(OpCodes.Ldloc_0),
            new(OpCodes.Call, miStopSpecialAnimationCoroutine),
        ]);

        MethodInfo miSetControlTipsForItem = PatchUtils.Method(typeof(GrabbableObject), nameof(GrabbableObject.SetControlTipsForItem));

        matches =
        [
            new(OpCodes.Callvirt, miSetControlTipsForItem)
        ];

        // The search starts at the first insert point, so it only finds a SetControlTipsForItem
        // call that comes after the player lookup.
        insertIndex = PatchUtils.LocateCodeSegment(insertIndex, code, matches);

        if (insertIndex == -1)
        {
            Plugin.LogError("Could not transpile 'StopSpecialAnimation' for 'InteractTrigger'!");
            return code;
        }


        insertIndex += 1;
        // Labels on the instruction after SetControlTipsForItem move onto the inserted load, so
        // every path reaching that point also calls the seat hook.
        List<Label> labels = code[insertIndex].ExtractLabels();

        code.InsertRange(insertIndex,
        [
            // OnStopInteractTriggerSpecialAnimation(this, playerControllerB);
            new(OpCodes.Ldarg_0) { labels = labels },
            new(OpCodes.Ldloc_0),
            new(OpCodes.Call, miOnStopInteractTriggerSpecialAnimation),
        ]);

        return code;
    }

    /// <summary>
    /// Acts only on seat triggers. It tells the animator the player has stopped and resets the
    /// shared flag, so the next seat Interact fires the early event again.
    /// </summary>
    internal static void OnStopInteractTriggerSpecialAnimation(InteractTrigger trigger, PlayerControllerB player)
    {
        if (!trigger.gameObject.TryGetComponent(out VehicleSeatAnimator seatAnimator))
            return;

        seatAnimator.OnStopInteract(player);
        interactedLastFrame = false;
    }

    /// <summary>
    /// Runs near the start of StopSpecialAnimation and stops the seat animator's interact
    /// coroutine; triggers without a VehicleSeatAnimator are left alone.
    /// </summary>
    internal static void StopSpecialAnimationCoroutine(InteractTrigger trigger, PlayerControllerB player)
    {
        if (!trigger.gameObject.TryGetComponent(out VehicleSeatAnimator seatAnimator))
            return;

        seatAnimator.StopSpecialInteractAnimationCoroutine();
    }

    [HarmonyPatch(typeof(InteractTrigger), nameof(InteractTrigger.StopUsingClientRpc))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> InteractTrigger_Trans_StopUsingClientRpc(IEnumerable<CodeInstruction> instructions)
    {
        // Calls ClearPlayerOverrideOnInteractTrigger right after the RPC stores
        // inVehicleAnimation, passing this trigger and the RPC's first argument as the player
        // index.
        List<CodeInstruction> code = [.. instructions];

        Plugin.LogDebug("Attempting to transpile 'StopUsingClientRpc' for 'InteractTrigger'");

        FieldInfo fiAllPlayerScripts = PatchUtils.Field(typeof(StartOfRound), nameof(StartOfRound.allPlayerScripts));
        FieldInfo fiInVehicleAnimation = PatchUtils.Field(typeof(PlayerControllerB), nameof(PlayerControllerB.inVehicleAnimation));
        MethodInfo miClearPlayerOverride = PatchUtils.Method(typeof(InteractTriggerPatches), nameof(ClearPlayerOverrideOnInteractTrigger));

        List<PatchUtils.OpcodeMatch> matches =
        [
            new(OpCodes.Stfld, fiInVehicleAnimation)
        ];

        int insertIndex = PatchUtils.LocateCodeSegment(0, code, matches);

        if (insertIndex == -1)
        {
            Plugin.LogError("Could not transpile 'StopUsingClientRpc' for 'InteractTrigger'!");
            return code;
        }

        insertIndex += 1;

        code.InsertRange(insertIndex,
        [
            // ClearPlayerOverrideOnInteractTrigger(trigger, playerUsing);
            new(OpCodes.Ldarg_0),
            new(OpCodes.Ldarg_1),
            new(OpCodes.Call, miClearPlayerOverride),
        ]);

        return code;
    }

    [HarmonyPatch(typeof(InteractTrigger), nameof(InteractTrigger.UpdateUsedByPlayerClientRpc))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> InteractTrigger_Trans_UpdateUsedByPlayerClientRpc(IEnumerable<CodeInstruction> instructions)
    {
        // Execution that reaches the load of onInteractEarlyOtherClients runs
        // SetPlayerInSpecialAnimationTrigger with the first argument as the player number, then
        // returns. The game's remaining RPC code after that point does not run.
        List<CodeInstruction> code = [.. instructions];

        Plugin.LogDebug("Attempting to transpile 'UpdateUsedByPlayerClientRpc' for 'InteractTrigger'");

        FieldInfo fiOnInteractEarlyOtherClients = PatchUtils.Field(typeof(InteractTrigger), nameof(InteractTrigger.onInteractEarlyOtherClients));
        MethodInfo miSetPlayerInSpecialAnimationTrigger = PatchUtils.Method(typeof(InteractTriggerPatches), nameof(SetPlayerInSpecialAnimationTrigger));

        List<PatchUtils.OpcodeMatch> matches =
        [
            new(OpCodes.Ldarg_0),
            new(OpCodes.Ldfld, fiOnInteractEarlyOtherClients)
        ];

        int insertIndex = PatchUtils.LocateCodeSegment(0, code, matches);

        if (insertIndex == -1)
        {
            Plugin.LogError("Could not transpile 'UpdateUsedByPlayerClientRpc' for 'InteractTrigger'!");
            return code;
        }

        code.InsertRange(insertIndex,
        [
            // SetPlayerInSpecialAnimationTrigger(this, playerNum);
            new(OpCodes.Ldarg_0),
            new(OpCodes.Ldarg_1),
            new(OpCodes.Call, miSetPlayerInSpecialAnimationTrigger),
            new(OpCodes.Ret)
        ]);

        return code;
    }

    /// <summary>
    /// Applies one player's use of a trigger on each client. The early event for other clients
    /// fires first. If the user is the local player, the method returns before any animation state
    /// is written.
    /// </summary>
    internal static void SetPlayerInSpecialAnimationTrigger(InteractTrigger trigger, int playerNum)
    {
        // playerNum indexes allPlayerScripts directly, so an out-of-range value throws before
        // anything changes.
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerNum];
        trigger.onInteractEarlyOtherClients.Invoke(player);

        // When someone else now uses a trigger the local player is locked to, the local player is
        // removed from it. Its coroutines, including any animation timer, are stopped before
        // StopSpecialAnimation runs.
        if (player != GameNetworkManager.Instance.localPlayerController && trigger.lockedPlayer == GameNetworkManager.Instance.localPlayerController.transform)
        {
            Plugin.LogDebug($"Client is getting kicked off of InteractTrigger animation");
            trigger.StopAllCoroutines();
            trigger.StopSpecialAnimation();
        }

        if (GameNetworkManager.Instance.localPlayerController == player)
            return;

        // Unity's object test skips this when no override parent is set, so the player keeps the
        // current physics parent.
        if (trigger.overridePlayerParent)
            player.overridePhysicsParent = trigger.overridePlayerParent;

        trigger.isPlayingSpecialAnimation = true;
        trigger.lockedPlayer = player.thisPlayerBody;
        trigger.playerScriptInSpecialAnimation = player;
        trigger.playerUsingId = playerNum;

        if (trigger.setVehicleAnimation)
        {
            player.inVehicleAnimation = true;
            player.syncFullCameraRotation = player.gameplayCamera.transform.localEulerAngles;
        }

        if (trigger.hidePlayerItem && player.currentlyHeldObjectServer != null)
            player.currentlyHeldObjectServer.EnableItemMeshes(false);

        player.inSpecialInteractAnimation = true;
        player.currentTriggerInAnimationWith = trigger;

        // Manually stopped triggers get no timer, so the state set above stays until the animation
        // is stopped elsewhere.
        if (trigger.stopAnimationManually)
            return;

        trigger.StartCoroutine(trigger.isSpecialAnimationPlayingTimer(playerNum));
    }

    internal static void SetPlayerOverrideParent(InteractTrigger trigger, int playerNum)
    {
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerNum];

        if (trigger.overridePlayerParent)
            player.overridePhysicsParent = trigger.overridePlayerParent;

        Plugin.LogError("Set override!");
    }

    internal static void SetPlayerNumIfNotSet(InteractTrigger trigger, int playerNum)
    {
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerNum];

        if (trigger.playerUsingId != playerNum)
            trigger.playerUsingId = playerNum;

        Plugin.LogError("Set num!");
    }

    internal static void SetInSpecialAnimationIfNull(InteractTrigger trigger, int playerNum)
    {
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerNum];

        if (trigger.playerScriptInSpecialAnimation == null || player.currentTriggerInAnimationWith != trigger)
        {
            trigger.lockedPlayer = player.transform;
            trigger.playerScriptInSpecialAnimation = player;
            trigger.isPlayingSpecialAnimation = true;
            player.currentTriggerInAnimationWith = trigger;
        }

        Plugin.LogError("Set special!");
    }

    internal static bool IsLocalPlayer(int playerNum)
    {
        Plugin.LogError("local player checkaroo!");
        return StartOfRound.Instance.allPlayerScripts[playerNum] == GameNetworkManager.Instance.localPlayerController;
    }

    /// <summary>
    /// Called from StopUsingClientRpc. The parent is cleared only while it is still the one this
    /// trigger set, so a physics parent assigned by anything else is kept.
    /// </summary>
    internal static void ClearPlayerOverrideOnInteractTrigger(InteractTrigger trigger, int playerUsing)
    {
        PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[playerUsing];

        if (trigger.overridePlayerParent && player.overridePhysicsParent == trigger.overridePlayerParent)
            player.overridePhysicsParent = null;
    }

    /// <summary>
    /// Ends a seat interaction without going through StopSpecialAnimation; the next seat Interact
    /// fires the early event again.
    /// </summary>
    public static void CancelVehicleSeatInteraction()
    {
        interactedLastFrame = false;
    }

    [HarmonyPatch(typeof(InteractTrigger), nameof(InteractTrigger.CancelLadderAnimation))]
    [HarmonyPrefix]
    public static bool InteractTrigger_Pre_CancelLadderAnimation(InteractTrigger __instance)
    {
        // Default - Stop debug messages spam when being forced off of vehicles
        if (__instance.playerScriptInSpecialAnimation != null)
        {
            // Returning true lets the game's CancelLadderAnimation run. With no player in the
            // animation, returning false skips it.
            return true;
        }
        else
        {
            return false;
        }
    }
}

/*
 * Harmony patches on PlayerControllerB that keep a per-player physics region, stored through
 * IPlayerManager, in step with the game's own physics-parent fields, and then act on that region.
 * Transpilers insert calls to the internal static helpers at chosen IL points in LateUpdate,
 * KillPlayer, KillPlayerClientRpc, RemovePlayerPhysicsParentClientRpc and
 * UpdatePlayerPhysicsParentLocal. Those helpers look for a VehicleManager on physicsParent,
 * overridePhysicsParent or lastSyncedPhysicsParent and set or clear CurrentPlayerPhysicsRegion.
 * Update later reads that region through UseGlobalEulerAnglesRot to replace local-space rotation
 * with world-space smoothing. Other patches hold a fixed body and arm pose during vehicle
 * animation, send zone and look-input changes over RPCs, swap the crouch raycast mask and filter
 * hover-tip hits by tag. If a transpiler's pattern search fails, it logs an error and returns the
 * list as it stands at that point.
 */
using GameNetcodeStuff;
using HarmonyLib;
using RalreTix.Interfaces;
using RalreTix.Networking;
using RalreTix.Scripts;
using RalreTix.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Unity.Netcode;
using UnityEngine;

namespace RalreTix.Patches
{
    [HarmonyPatch]
    public static class PlayerControllerBPatches
    {
        /// <summary>
        /// Fixed local pose values that TrySetPlayerBodyTransform writes every LateUpdate while a
        /// player is in a vehicle animation. They are plain statics shared by all players, so
        /// editing one changes the pose for everyone.
        /// </summary>
        private static Quaternion armsMetarigParentRot = Quaternion.Euler(90, 0, 0);
        private static Quaternion armsMetarigRot = Quaternion.Euler(-90, 0, 0);
        private static Vector3 localArmsPos = new Vector3(0.0f, -0.008f, -0.43f);
        private static Quaternion localArmsRot = Quaternion.Euler(84.78056f, 0.0f, 0.0f);
        private static Vector3 playerBodyPos = Vector3.zero;
        private static Quaternion playerBodyRot = Quaternion.Euler(-90, 0, 0);

        /// <summary>
        /// Returning false skips the original method. Remote player instances are never compared
        /// against the flag, because the inequality with localPlayerController short-circuits to
        /// true for them.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.UpdatePlayerAnimationsToOtherClients))]
        [HarmonyPrefix]
        public static bool PlayerControllerB_Pre_UpdatePlayerAnimationsToOtherClients(PlayerControllerB __instance, Vector2 moveInputVector)
        {
            // If the player is local, and animation syncing should be disabled, skip over this method.
            // True lets the original method run. Only the local player, and only while the flag is
            // set, skips it.
            return __instance != GameNetworkManager.Instance.localPlayerController || !Utilities.disableAnimationSync;
        }

        /// <summary>
        /// Finds the first two stores of `this.parentedToElevatorLastFrame = false` in LateUpdate.
        /// It calls TrySetPlayerPhysicsRegionFromOverride right after the first store and
        /// TrySetPlayerPhysicsRegion right after the second. It also calls
        /// TryRemovePlayerPhysicsRegion just before the first `this.lastSyncedPhysicsParent =
        /// null`.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.LateUpdate))]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> PlayerControllerB_Trans_LateUpdate(IEnumerable<CodeInstruction> instructions)
        {
            // Copied into a list so that instructions can be inserted by index.
            List<CodeInstruction> matcher = new List<CodeInstruction>(instructions);

            Plugin.LogDebug("Attempting to transpile 'LateUpdate' for 'PlayerControllerB'");

            // Fields and methods are looked up by their names as strings, so these names must
            // match PlayerControllerB and this class exactly.
            FieldInfo parentedToElevatorLastFrameField = PatchUtils.Field(typeof(PlayerControllerB), "parentedToElevatorLastFrame");
            FieldInfo lastSyncedPhysicsParentField = PatchUtils.Field(typeof(PlayerControllerB), "lastSyncedPhysicsParent");
            MethodInfo trySetPlayerPhysicsRegionFromOverrideMethod = PatchUtils.Method(typeof(PlayerControllerBPatches), nameof(PlayerControllerBPatches.TrySetPlayerPhysicsRegionFromOverride));
            MethodInfo trySetPlayerPhysicsRegionMethod = PatchUtils.Method(typeof(PlayerControllerBPatches), nameof(PlayerControllerBPatches.TrySetPlayerPhysicsRegion));
            MethodInfo tryRemovePlayerPhysicsRegionMethod = PatchUtils.Method(typeof(PlayerControllerBPatches), nameof(PlayerControllerBPatches.TryRemovePlayerPhysicsRegion));

            // IL for `this.parentedToElevatorLastFrame = false`: load this, push 0, store the
            // field.
            List<PatchUtils.OpcodeMatch> matchItem = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldc_I4_0),
                new PatchUtils.OpcodeMatch(OpCodes.Stfld, parentedToElevatorLastFrameField),
            };

            int matchIndex = PatchUtils.LocateCodeSegment(0, matcher, matchItem);
            if (matchIndex == -1)
            {
                Plugin.LogError("Could not locate first 'parentedToElevatorLastFrame' assignment in 'PlayerControllerB.LateUpdate'!");
                // Nothing has been inserted yet, so LateUpdate keeps its original IL.
                return matcher;
            }

            // The search starts just past the first match, so it cannot find the same three
            // instructions again.
            int matchIndex2 = PatchUtils.LocateCodeSegment(matchIndex + matchItem.Count, matcher, matchItem);
            if (matchIndex2 == -1)
            {
                Plugin.LogError("Could not locate second 'parentedToElevatorLastFrame' assignment in 'PlayerControllerB.LateUpdate'!");
                return matcher;
            }

            // Insert instructions
            List<CodeInstruction> injectingInstructions = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call, trySetPlayerPhysicsRegionFromOverrideMethod),
            };
            // Inserting after the matched stfld makes the helper run immediately after the flag is
            // cleared.
            matcher.InsertRange(matchIndex + matchItem.Count, injectingInstructions);

            // The two instructions inserted above sit before the second match, so its index moves
            // up by 2. For example, a first match at 10 inserts at 13. A second match found at 40
            // is now at 42, and its insertion goes to 45. Without this shift, the call would land
            // inside the matched store sequence.
            matchIndex2 += 2;

            // Insert instructions
            List<CodeInstruction> injectingInstructions2 = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call, trySetPlayerPhysicsRegionMethod),
            };
            matcher.InsertRange(matchIndex2 + matchItem.Count, injectingInstructions2);

            // IL for `this.lastSyncedPhysicsParent = null`.
            List<PatchUtils.OpcodeMatch> matchItem2 = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldnull),
                new PatchUtils.OpcodeMatch(OpCodes.Stfld, lastSyncedPhysicsParentField),
            };

            // This search runs on the list that already holds the first two insertions. A failure
            // here returns that list with both of them applied.
            int matchIndex3 = PatchUtils.LocateCodeSegment(0, matcher, matchItem2);
            if (matchIndex3 == -1)
            {
                Plugin.LogError("Could not locate 'lastSyncedPhysicsParent' reset in 'PlayerControllerB.LateUpdate'!");
                return matcher;
            }

            // Insert instructions
            List<CodeInstruction> injectingInstructions3 = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call, tryRemovePlayerPhysicsRegionMethod),
            };
            // The call goes before the null store, not after it, because
            // TryRemovePlayerPhysicsRegion reads lastSyncedPhysicsParent and would find null if it
            // ran later.
            matcher.InsertRange(matchIndex3, injectingInstructions3);

            return matcher;
        }

        /// <summary>
        /// Calls TryRemovePlayerPhysicsRegionLocal before the first `physicsParent = null` store in
        /// KillPlayerClientRpc. The matched store writes through local 0. The inserted call passes
        /// argument 0, the instance the RPC runs on.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.KillPlayerClientRpc))]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> PlayerControllerB_Trans_KillPlayerClientRpc(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> matcher = new List<CodeInstruction>(instructions);

            Plugin.LogDebug("Attempting to transpile 'KillPlayerClientRpc' for 'PlayerControllerB'");

            FieldInfo physicsParentField = PatchUtils.Field(typeof(PlayerControllerB), "physicsParent");
            MethodInfo tryRemovePlayerPhysicsRegionLocalMethod = PatchUtils.Method(typeof(PlayerControllerBPatches), nameof(PlayerControllerBPatches.TryRemovePlayerPhysicsRegionLocal));

            List<PatchUtils.OpcodeMatch> matchItem = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldloc_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldnull),
                new PatchUtils.OpcodeMatch(OpCodes.Stfld, physicsParentField),
            };

            int matchIndex = PatchUtils.LocateCodeSegment(0, matcher, matchItem);
            if (matchIndex == -1)
            {
                Plugin.LogError("Could not transpile 'KillPlayerClientRpc' on 'PlayerControllerB.KillPlayerClientRpc'!");
                return matcher;
            }

            // Insert instructions
            List<CodeInstruction> injectingInstructions = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call, tryRemovePlayerPhysicsRegionLocalMethod),
            };
            matcher.InsertRange(matchIndex, injectingInstructions);

            return matcher;
        }

        /// <summary>
        /// Clears the region only when the last synced physics parent carries a VehicleManager. A
        /// null parent, a parent without that component, or a player that doesn't implement
        /// IPlayerManager leaves the region unchanged.
        /// </summary>
        internal static void TryRemovePlayerPhysicsRegion(PlayerControllerB player)
        {
            if (player is not IPlayerManager playerManager)
                return;

            Transform lastSyncedPhysicsParent = player.lastSyncedPhysicsParent;
            if (lastSyncedPhysicsParent == null)
                return;

            if (!lastSyncedPhysicsParent.TryGetComponent(out VehicleManager vehicleManager))
                return;

            playerManager.CurrentPlayerPhysicsRegion = null;
        }

        /// <summary>
        /// Calls TryRemovePlayerPhysicsRegionLocal before the first `this.physicsParent = null` in
        /// KillPlayer, so the region is cleared on the same path that drops the parent.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.KillPlayer))]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> PlayerControllerB_Trans_KillPlayer(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> matcher = new List<CodeInstruction>(instructions);

            Plugin.LogDebug("Attempting to transpile 'KillPlayer' for 'PlayerControllerB'");

            FieldInfo physicsParentField = PatchUtils.Field(typeof(PlayerControllerB), "physicsParent");
            MethodInfo tryRemovePlayerPhysicsRegionLocalMethod = PatchUtils.Method(typeof(PlayerControllerBPatches), nameof(PlayerControllerBPatches.TryRemovePlayerPhysicsRegionLocal));

            List<PatchUtils.OpcodeMatch> matchItem = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldnull),
                new PatchUtils.OpcodeMatch(OpCodes.Stfld, physicsParentField),
            };

            int matchIndex = PatchUtils.LocateCodeSegment(0, matcher, matchItem);
            if (matchIndex == -1)
            {
                Plugin.LogError("Could not transpile 'KillPlayer' on 'PlayerControllerB.KillPlayer'!");
                return matcher;
            }

            // Insert instructions
            List<CodeInstruction> injectingInstructions = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call, tryRemovePlayerPhysicsRegionLocalMethod),
            };
            matcher.InsertRange(matchIndex, injectingInstructions);

            return matcher;
        }

        /// <summary>
        /// Calls TryRemovePlayerPhysicsRegionLocal just before the first `this.isPlayerDead` load
        /// that is followed by a brfalse in RemovePlayerPhysicsParentClientRpc.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.RemovePlayerPhysicsParentClientRpc))]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> PlayerControllerB_Trans_RemovePlayerPhysicsParentClientRpc(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> matcher = new List<CodeInstruction>(instructions);

            Plugin.LogDebug("Attempting to transpile 'RemovePlayerPhysicsParentClientRpc' for 'PlayerControllerB'");

            FieldInfo isPlayerDeadField = PatchUtils.Field(typeof(PlayerControllerB), "isPlayerDead");
            MethodInfo tryRemovePlayerPhysicsRegionLocalMethod = PatchUtils.Method(typeof(PlayerControllerBPatches), nameof(PlayerControllerBPatches.TryRemovePlayerPhysicsRegionLocal));

            List<PatchUtils.OpcodeMatch> matchItem = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, isPlayerDeadField),
                new PatchUtils.OpcodeMatch(OpCodes.Brfalse),
            };

            int matchIndex = PatchUtils.LocateCodeSegment(0, matcher, matchItem);
            if (matchIndex == -1)
            {
                Plugin.LogError("Could not locate 'isPlayerDead' check in 'PlayerControllerB.RemovePlayerPhysicsParentClientRpc'!");
                return matcher;
            }

            // Labels on the matched ldarg_0 are moved onto the first inserted instruction. Any
            // branch that jumped to the check now runs the helper first. If they stayed where they
            // were, those jumps would bypass the inserted call.
            var matchLabels = matcher[matchIndex].ExtractLabels();

            // Insert instructions
            List<CodeInstruction> injectingInstructions = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0).WithLabels(matchLabels),
                new CodeInstruction(OpCodes.Call, tryRemovePlayerPhysicsRegionLocalMethod),
            };
            matcher.InsertRange(matchIndex, injectingInstructions);

            return matcher;
        }

        /// <summary>
        /// Clears the region whatever parent it came from. It does nothing if the player doesn't
        /// implement IPlayerManager or the region is already null.
        /// </summary>
        internal static void TryRemovePlayerPhysicsRegionLocal(PlayerControllerB player)
        {
            if (player is not IPlayerManager playerManager)
                return;

            if (playerManager.CurrentPlayerPhysicsRegion == null)
                return;

            playerManager.CurrentPlayerPhysicsRegion = null;
        }

        /// <summary>
        /// Inserts `TryUpdatePhysicsRegionLocal(this, &lt;argument 2&gt;)` before the first
        /// `this.isPlayerDead` check followed by a brfalse. Argument 0 is this, so Ldarg_2 loads
        /// the second declared parameter. The helper's signature takes it as its bool isOverride.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.UpdatePlayerPhysicsParentLocal))]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> PlayerControllerB_Trans_UpdatePlayerPhysicsParentLocal(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> matcher = new List<CodeInstruction>(instructions);

            Plugin.LogDebug("Attempting to transpile 'UpdatePlayerPhysicsParentLocal' for 'PlayerControllerB'");

            FieldInfo isPlayerDeadField = PatchUtils.Field(typeof(PlayerControllerB), "isPlayerDead");
            MethodInfo tryUpdatePhysicsRegionLocalMethod = PatchUtils.Method(typeof(PlayerControllerBPatches), nameof(PlayerControllerBPatches.TryUpdatePhysicsRegionLocal));

            List<PatchUtils.OpcodeMatch> matchItem = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, isPlayerDeadField),
                new PatchUtils.OpcodeMatch(OpCodes.Brfalse),
            };

            int matchIndex = PatchUtils.LocateCodeSegment(0, matcher, matchItem);
            if (matchIndex == -1)
            {
                Plugin.LogError("Could not locate 'isPlayerDead' check in 'PlayerControllerB.UpdatePlayerPhysicsParentLocal'!");
                return matcher;
            }

            // Insert instructions
            List<CodeInstruction> injectingInstructions = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldarg_2),
                new CodeInstruction(OpCodes.Call, tryUpdatePhysicsRegionLocalMethod),
            };
            matcher.InsertRange(matchIndex, injectingInstructions);

            return matcher;
        }

        /// <summary>
        /// Before `this.physicsParent = local1` in LateUpdate, inserts `if
        /// (this.overridePhysicsParent != null) local1 = this.overridePhysicsParent;`. The parent
        /// then receives the override whenever one is set.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.LateUpdate))]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> PlayerControllerB_Trans_LateUpdate_SetOverride(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            List<CodeInstruction> matcher = new List<CodeInstruction>(instructions);

            Plugin.LogDebug("Attempting to transpile 'LateUpdate' for 'PlayerControllerB'");

            FieldInfo physicsParentField = PatchUtils.Field(typeof(PlayerControllerB), "physicsParent");
            FieldInfo overridePhysicsParentField = PatchUtils.Field(typeof(PlayerControllerB), "overridePhysicsParent");

            List<PatchUtils.OpcodeMatch> matchItem = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldloc_1),
                new PatchUtils.OpcodeMatch(OpCodes.Stfld, physicsParentField),
            };

            int matchIndex = PatchUtils.LocateCodeSegment(0, matcher, matchItem);
            if (matchIndex == -1)
            {
                Plugin.LogError("Could not locate 'physicsParent' assignment in 'PlayerControllerB.LateUpdate'!");
                return matcher;
            }

            Label label = generator.DefineLabel();
            // The new label is attached to the original ldarg_0 of the store. Inserting before
            // that instruction keeps the label on it, so the brfalse jumps over only the override
            // assignment and lands on the store.
            matcher[matchIndex].labels.Add(label);

            // Insert instructions
            List<CodeInstruction> injectingInstructions = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldfld, overridePhysicsParentField),
                new CodeInstruction(OpCodes.Brfalse_S, label),
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldfld, overridePhysicsParentField),
                new CodeInstruction(OpCodes.Stloc_1),
            };
            matcher.InsertRange(matchIndex, injectingInstructions);

            return matcher;
        }

        /// <summary>
        /// Calls TrySetPlayerBodyTransform(this) just before the first read of
        /// `this.playersManager.overrideSpectateCamera` in LateUpdate.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.LateUpdate))]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> PlayerControllerB_Trans_LateUpdate_Transform(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> matcher = new List<CodeInstruction>(instructions);

            Plugin.LogDebug("Attempting to transpile 'LateUpdate' for 'PlayerControllerB'");

            FieldInfo playersManagerField = PatchUtils.Field(typeof(PlayerControllerB), "playersManager");
            FieldInfo overrideSpectateCameraField = PatchUtils.Field(typeof(StartOfRound), "overrideSpectateCamera");
            MethodInfo trySetPlayerBodyTransformMethod = PatchUtils.Method(typeof(PlayerControllerBPatches), nameof(PlayerControllerBPatches.TrySetPlayerBodyTransform));

            List<PatchUtils.OpcodeMatch> matchItem = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, playersManagerField),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, overrideSpectateCameraField),
            };

            int matchIndex = PatchUtils.LocateCodeSegment(0, matcher, matchItem);
            if (matchIndex == -1)
            {
                Plugin.LogError("Could not transpile 'LateUpdate' on 'PlayerControllerB.LateUpdate'!");
                return matcher;
            }

            // Insert instructions
            List<CodeInstruction> injectingInstructions = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call, trySetPlayerBodyTransformMethod),
            };
            matcher.InsertRange(matchIndex, injectingInstructions);

            return matcher;
        }

        /// <summary>
        /// Runs only for a controlled, living player in a vehicle animation. It writes the fixed
        /// local rotations and positions to the arms metarig's parent, the metarig, the local arms
        /// and the body animator's transform. Because it runs inside LateUpdate, which Unity calls
        /// after animators are evaluated, these values replace what the animator wrote this frame.
        /// </summary>
        internal static void TrySetPlayerBodyTransform(PlayerControllerB player)
        {
            if (player == null
                || !player.isPlayerControlled || player.isPlayerDead
                || !player.inVehicleAnimation)
                return;

            Transform playerModelArmsMetarig = player.playerModelArmsMetarig;
            Transform localArmsTransform = player.localArmsTransform;
            Transform transform = player.playerBodyAnimator.transform;

            playerModelArmsMetarig.parent.transform.localRotation = armsMetarigParentRot;
            playerModelArmsMetarig.localRotation = armsMetarigRot;

            localArmsTransform.localPosition = localArmsPos;
            localArmsTransform.localRotation = localArmsRot;

            transform.localPosition = playerBodyPos;
            transform.localRotation = playerBodyRot;
        }

        /// <summary>
        /// Takes the region from the VehicleManager on overridePhysicsParent. A null override or
        /// one without a VehicleManager leaves the previous region in place, so this never clears
        /// it.
        /// </summary>
        internal static void TrySetPlayerPhysicsRegionFromOverride(PlayerControllerB player)
        {
            if (player is not IPlayerManager playerManager)
                return;

            if (player.overridePhysicsParent == null)
                return;

            if (!player.overridePhysicsParent.TryGetComponent(out VehicleManager vehicleManager))
                return;

            playerManager.CurrentPlayerPhysicsRegion = vehicleManager.physicsRegion;
        }

        /// <summary>
        /// Same as the override variant, but reads physicsParent. It never clears the region
        /// either.
        /// </summary>
        internal static void TrySetPlayerPhysicsRegion(PlayerControllerB player)
        {
            if (player is not IPlayerManager playerManager)
                return;

            if (player.physicsParent == null)
                return;

            if (!player.physicsParent.TryGetComponent(out VehicleManager vehicleManager))
                return;

            playerManager.CurrentPlayerPhysicsRegion = vehicleManager.physicsRegion;
        }

        /// <summary>
        /// isOverride picks the field to read: true uses overridePhysicsParent, false uses
        /// physicsParent. The region is only ever set here, never cleared.
        /// </summary>
        internal static void TryUpdatePhysicsRegionLocal(PlayerControllerB player, Boolean isOverride)
        {
            if (player is not IPlayerManager playerManager)
                return;

            Transform parentTransform = isOverride ? player.overridePhysicsParent : player.physicsParent;
            if (parentTransform == null)
                return;

            if (!parentTransform.TryGetComponent(out VehicleManager vehicleManager))
                return;

            playerManager.CurrentPlayerPhysicsRegion = vehicleManager.physicsRegion;
        }

        /// <summary>
        /// Owner-side zone sync that sends an RPC only when the zone changes. For example, entering
        /// a zone with id 2 sends 2 once. Later frames in the same zone send nothing, and leaving
        /// sends -1 through that zone's VehicleManager.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.LateUpdate))]
        [HarmonyPostfix]
        public static void PlayerControllerB_Post_LateUpdate(PlayerControllerB __instance)
        {
            // Only the owning, controlled instance reports its zone, so each player's zone is sent
            // by one client.
            if (!__instance.IsOwner || !__instance.isPlayerControlled)
                return;

            if (__instance is not IPlayerManager playerInterface)
                return;

            // SyncedPlayerZone holds the last zone sent. Comparing it with CurrentPlayerZone is
            // what limits RPCs to changes.
            if (playerInterface.CurrentPlayerZone != null)
            {
                if (playerInterface.SyncedPlayerZone != playerInterface.CurrentPlayerZone)
                {
                    playerInterface.SyncedPlayerZone = playerInterface.CurrentPlayerZone;
                    playerInterface.CurrentPlayerZone.vehicleManager.UpdateCurrentPlayerZoneRpc(__instance, playerInterface.CurrentPlayerZone.zoneId);
                }
            }
            else if (playerInterface.SyncedPlayerZone != null)
            {
                // The manager is read before SyncedPlayerZone is cleared, because that field is
                // the only path to it here.
                VehicleManager vehicleManager = playerInterface.SyncedPlayerZone.vehicleManager;
                playerInterface.SyncedPlayerZone = null;
                vehicleManager.UpdateCurrentPlayerZoneRpc(__instance, -1);
            }
        }

        /// <summary>
        /// Wraps two local-Euler-angle rotation blocks in Update with `if
        /// (UseGlobalEulerAnglesRot(this)) skip block`. The first block follows the
        /// isClimbingLadder branch. The second is the block that reads localEulerAngles x and y
        /// together with targetYRot. When the helper returns true, it has already applied its own
        /// world-space rotation.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.Update))]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> PlayerControllerB_Trans_Update(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            List<CodeInstruction> matcher = new List<CodeInstruction>(instructions);

            Plugin.LogDebug("Attempting to transpile 'Update' for 'PlayerControllerB'");

            MethodInfo getTransformMethod = PatchUtils.Method(typeof(Component), "get_transform");
            MethodInfo getLocalEulerAnglesMethod = PatchUtils.Method(typeof(Transform), "get_localEulerAngles");
            MethodInfo setLocalEulerAnglesMethod = PatchUtils.Method(typeof(Transform), "set_localEulerAngles");
            FieldInfo isClimbingLadderField = PatchUtils.Field(typeof(PlayerControllerB), "isClimbingLadder");
            FieldInfo disableSyncInAnimationField = PatchUtils.Field(typeof(PlayerControllerB), "disableSyncInAnimation");
            FieldInfo inVehicleAnimationField = PatchUtils.Field(typeof(PlayerControllerB), "inVehicleAnimation");
            FieldInfo inSpecialInteractAnimationField = PatchUtils.Field(typeof(PlayerControllerB), "inSpecialInteractAnimation");
            FieldInfo targetYRotField = PatchUtils.Field(typeof(PlayerControllerB), "targetYRot");
            MethodInfo useGlobalEulerAnglesRotMethod = PatchUtils.Method(typeof(PlayerControllerBPatches), nameof(PlayerControllerBPatches.UseGlobalEulerAnglesRot));

            List<PatchUtils.OpcodeMatch> matchItem1 = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, isClimbingLadderField),
                new PatchUtils.OpcodeMatch(OpCodes.Brtrue),
            };

            int matchIndex1 = PatchUtils.LocateCodeSegment(0, matcher, matchItem1);
            if (matchIndex1 == -1)
            {
                Plugin.LogError("Could not locate 'isClimbingLadder' branch in 'PlayerControllerB.Update'!");
                return matcher;
            }

            List<PatchUtils.OpcodeMatch> matchItem1_2 = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Call, getTransformMethod),
                new PatchUtils.OpcodeMatch(OpCodes.Callvirt, getLocalEulerAnglesMethod),
                new PatchUtils.OpcodeMatch(OpCodes.Stloc_S),
            };

            // Starting three past the ladder match puts the search after its ldarg_0, ldfld,
            // brtrue.
            int matchIndex1_2 = PatchUtils.LocateCodeSegment(matchIndex1 + 3, matcher, matchItem1_2);
            if (matchIndex1_2 == -1)
            {
                Plugin.LogError("Could not locate local Euler angle rotation code in 'PlayerControllerB.Update'!");
                return matcher;
            }

            List<PatchUtils.OpcodeMatch> matchItem1_3 = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Call, getTransformMethod),
                new PatchUtils.OpcodeMatch(OpCodes.Ldloc_S),
                new PatchUtils.OpcodeMatch(OpCodes.Callvirt, setLocalEulerAnglesMethod),
            };

            // The matching setter must come after the getter, so the search starts one past the
            // getter's first instruction.
            int matchIndex1_3 = PatchUtils.LocateCodeSegment(matchIndex1_2 + 1, matcher, matchItem1_3);
            if (matchIndex1_3 == -1)
            {
                Plugin.LogError("Could not locate end of local Euler angle rotation code in 'PlayerControllerB.Update'!");
                return matcher;
            }

            // Insert instructions
            Label label1End = generator.DefineLabel();
            // Index + 4 is the instruction just after the four-instruction setter, so the branch
            // skips the whole block, setter included. Labels belong to the instruction object, so
            // the insertion at matchIndex1_2 below doesn't move this one.
            matcher[matchIndex1_3 + 4].labels.Add(label1End);

            List<CodeInstruction> injectingInstructionsInitial = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call, useGlobalEulerAnglesRotMethod),
                new CodeInstruction(OpCodes.Brtrue, label1End),
            };
            // Placed before the getter, so the original read-modify-write runs only when the
            // helper returns false. This shifts every later index by 3, which is why the next
            // pattern is searched for afresh rather than derived from earlier indices.
            matcher.InsertRange(matchIndex1_2, injectingInstructionsInitial);

            List<PatchUtils.OpcodeMatch> matchItem2 = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Call, getTransformMethod),
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Call, getTransformMethod),
                new PatchUtils.OpcodeMatch(OpCodes.Callvirt, getLocalEulerAnglesMethod),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld),
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Call, getTransformMethod),
                new PatchUtils.OpcodeMatch(OpCodes.Callvirt, getLocalEulerAnglesMethod),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld),
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, targetYRotField),
            };

            // After the insertion, matchIndex1_2 points at the inserted ldarg_0, so +1 starts
            // inside the three new instructions, which cannot match this twelve-instruction
            // pattern.
            int matchIndex2 = PatchUtils.LocateCodeSegment(matchIndex1_2 + 1, matcher, matchItem2);
            if (matchIndex2 == -1)
            {
                Plugin.LogError("Could not locate second local Euler angle rotation code in 'PlayerControllerB.Update'!");
                return matcher;
            }

            List<PatchUtils.OpcodeMatch> matchItem3 = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, targetYRotField),
            };

            // Serves only as the start point for the setter search below, tying that setter to
            // this block.
            int matchIndex3 = PatchUtils.LocateCodeSegment(matchIndex2, matcher, matchItem3);
            if (matchIndex3 == -1)
            {
                Plugin.LogError("Could not locate targetYRot in remote rotation code in 'PlayerControllerB.Update'!");
                return matcher;
            }

            List<PatchUtils.OpcodeMatch> matchItem4 = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Call, getTransformMethod),
                new PatchUtils.OpcodeMatch(OpCodes.Ldloc_S),
                new PatchUtils.OpcodeMatch(OpCodes.Callvirt, setLocalEulerAnglesMethod),
            };

            int matchIndex4 = PatchUtils.LocateCodeSegment(matchIndex3, matcher, matchItem4);
            if (matchIndex4 == -1)
            {
                Plugin.LogError("Could not locate end of remote X/Z rotation code in 'PlayerControllerB.Update'!");
                return matcher;
            }

            // Insert instructions
            Label label2End = generator.DefineLabel();
            // Same scheme as the first block: the label goes on the instruction after the
            // four-instruction setter.
            matcher[matchIndex4 + 4].labels.Add(label2End);

            List<CodeInstruction> injectingInstructionsInitial2 = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call, useGlobalEulerAnglesRotMethod),
                new CodeInstruction(OpCodes.Brtrue, label2End),
            };
            // Inserted at the start of the matched pattern, so the whole remote rotation block,
            // from its first transform read to its setter, is skipped.
            matcher.InsertRange(matchIndex2, injectingInstructionsInitial2);

            return matcher;
        }

        /// <summary>
        /// Returns false, leaving the original rotation code to run, unless all of these hold: the
        /// player has a physicsParent, has no override parent, implements IPlayerManager, and has a
        /// region with useGlobalRot. Otherwise it rotates the transform in world space and returns
        /// true.
        /// </summary>
        public static bool UseGlobalEulerAnglesRot(PlayerControllerB player)
        {
            if (player == null || player.physicsParent == null || player.overridePhysicsParent != null)
                return false;

            if (player is not IPlayerManager playerInterface)
                return false;

            if (playerInterface.CurrentPlayerPhysicsRegion == null || !playerInterface.CurrentPlayerPhysicsRegion.useGlobalRot)
                return false;

            // Remote players ease yaw toward the negated targetYRot and level pitch and roll. The
            // local player only levels pitch and roll, so its yaw is left untouched here.
            if (player != GameNetworkManager.Instance.localPlayerController)
            {
                Vector3 eulerAngles = player.transform.eulerAngles;
                eulerAngles.y = Mathf.LerpAngle(eulerAngles.y, -player.targetYRot, 24f * Time.deltaTime);
                // Mathf.LerpAngle clamps t to 0–1. At 60 fps, t is 25 × 0.0167 ≈ 0.42, so 30° of
                // pitch becomes about 17.5° in one frame. Below 25 fps, t reaches 1 and the angle
                // snaps straight to 0.
                eulerAngles.x = Mathf.LerpAngle(eulerAngles.x, 0f, 25f * Time.deltaTime);
                eulerAngles.z = Mathf.LerpAngle(eulerAngles.z, 0f, 25f * Time.deltaTime);
                player.transform.eulerAngles = eulerAngles;
            }
            else
            {
                Vector3 eulerAngles = player.transform.eulerAngles;
                eulerAngles.x = Mathf.LerpAngle(eulerAngles.x, 0f, 15f * Time.deltaTime);
                eulerAngles.z = Mathf.LerpAngle(eulerAngles.z, 0f, 15f * Time.deltaTime);
                player.transform.eulerAngles = eulerAngles;
            }

            return true;
        }

        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.PlaceGrabbableObject))]
        [HarmonyPostfix]
        public static void PlayerControllerB_Post_PlaceGrabbableObject(GrabbableObject placeObject)
        {
        }

        /// <summary>
        /// While the owner is in a vehicle or special-interact animation, it decays both external
        /// force vectors toward zero at rate 2 × deltaTime. At 60 fps that trims about 3.3% per
        /// frame. Once a vector's magnitude is 0.05 or less it stops shrinking, and it is not set
        /// to zero.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.Update))]
        [HarmonyPrefix]
        public static void PlayerControllerB_Pre_Update(PlayerControllerB __instance)
        {
            if (__instance == null || !__instance.IsOwner || !__instance.isPlayerControlled)
                return;

            if (!__instance.inVehicleAnimation && !__instance.inSpecialInteractAnimation)
                return;

            if (__instance.externalForces.magnitude > 0.05f)
            {
                __instance.externalForces = Vector3.Lerp(__instance.externalForces, Vector3.zero, 2f * Time.deltaTime);
            }
            if (__instance.externalForceAutoFade.magnitude > 0.05f)
            {
                __instance.externalForceAutoFade = Vector3.Lerp(__instance.externalForceAutoFade, Vector3.zero, 2f * Time.deltaTime);
            }
        }

        /// <summary>
        /// Same owner and animation gate as the prefix. Look input is synced only while one of
        /// those animations is active.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.Update))]
        [HarmonyPostfix]
        public static void PlayerControllerB_Post_Update(PlayerControllerB __instance)
        {
            if (__instance == null || !__instance.IsOwner || !__instance.isPlayerControlled)
                return;

            if (!__instance.inVehicleAnimation && !__instance.inSpecialInteractAnimation)
                return;

            if (__instance is not IPlayerManager playerInterface)
                return;

            SyncPlayerLookInput(__instance, playerInterface);
        }

        /// <summary>
        /// Throttles look-input RPCs to at most one per 0.15 s. The timer runs up to 0.15 and then
        /// stops growing. From then on, the first change is sent at once and resets the timer. For
        /// example, a change 0.05 s after a send waits about 0.1 s more.
        /// </summary>
        private static void SyncPlayerLookInput(PlayerControllerB playerScript, IPlayerManager playerInterface)
        {
            if (playerInterface.SyncedLookInputTimer >= 0.15f)
            {
                // The same value is not sent again. The timer stays at or above 0.15 until a real
                // change arrives.
                if (playerInterface.SyncedLookInput != playerScript.ladderCameraHorizontal)
                {
                    playerInterface.SyncedLookInputTimer = 0.0f;
                    playerInterface.SyncedLookInput = playerScript.ladderCameraHorizontal;
                    RalreTixNetworker.Instance.SyncPlayerLookInputRpc(playerScript, playerScript.ladderCameraHorizontal);
                }
            }
            else
            {
                playerInterface.SyncedLookInputTimer += Time.deltaTime;
            }
        }

        /// <summary>
        /// Replaces the load of `playersManager.collidersAndRoomMask` in Crouch with a constant
        /// mask.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), "Crouch")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> PlayerControllerB_Trans_Crouch(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> matcher = instructions.ToList();

            Plugin.LogDebug("Attempting to transpile 'Crouch' for 'PlayerControllerB'");

            FieldInfo playersManagerField = PatchUtils.Field(typeof(PlayerControllerB), "playersManager");
            FieldInfo collidersAndRoomMaskField = PatchUtils.Field(typeof(StartOfRound), "collidersAndRoomMask");
            int raycastMask = 1107302656;

            List<PatchUtils.OpcodeMatch> matchItem = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, playersManagerField),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, collidersAndRoomMaskField),
            };

            int matchIndex = PatchUtils.LocateCodeSegment(0, matcher, matchItem);
            if (matchIndex == -1)
            {
                Plugin.LogError("Failed to transpile Raycast mask on 'PlayerControllerB.Crouch'!");
                return matcher;
            }

            // Insert instructions
            matcher.RemoveRange(matchIndex, 2);

            List<CodeInstruction> injectingInstructions = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Pop),
                new CodeInstruction(OpCodes.Ldc_I4, raycastMask),
            };
            matcher.InsertRange(matchIndex, injectingInstructions);

            return matcher;
        }

        /// <summary>
        /// After the `layer == 30` beq test in SetHoverTipAndCurrentInteractTrigger, inserts `if
        /// (!ValidRayHit(this))` with a jump to that same beq target. Hits on other layers then go
        /// on only when the collider's tag is one that ValidRayHit accepts. The whole transpiler is
        /// skipped when the compatibility flag below is set.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.SetHoverTipAndCurrentInteractTrigger))]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> PlayerControllerB_Trans_SetHoverTipAndCurrentInteractTrigger(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> matcher = new List<CodeInstruction>(instructions);

            if (CompatibilityUtils.INSTALLED_CRUISER_IMPROVED)
            {
                Plugin.LogDebug("Skipping HoverTip transpiler as CruiserImproved is present");
                return matcher;
            }

            Plugin.LogDebug("Attempting to transpile 'SetHoverTipAndCurrentInteractTrigger' for 'PlayerControllerB'");

            MethodInfo getLayerMethod = PatchUtils.Method(typeof(GameObject), "get_layer");

            List<PatchUtils.OpcodeMatch> matchItem = new List<PatchUtils.OpcodeMatch>
            {
                new PatchUtils.OpcodeMatch(OpCodes.Callvirt, getLayerMethod),
                new PatchUtils.OpcodeMatch(OpCodes.Ldc_I4_S, 30),
                new PatchUtils.OpcodeMatch(OpCodes.Beq),
            };

            int matchIndex = PatchUtils.LocateCodeSegment(0, matcher, matchItem);
            if (matchIndex == -1)
            {
                Plugin.LogError("Could not transpile 'SetHoverTipAndCurrentInteractTrigger' on 'PlayerControllerB.SetHoverTipAndCurrentInteractTrigger'!");
                return matcher;
            }

            // Reusing the beq's own label operand sends rejected hits to exactly where a layer-30
            // hit goes.
            object jumpLabel = matcher[matchIndex + 2].operand;

            // The three matched instructions end with the beq, so +3 is the fall-through path
            // taken when the layer is not 30.
            matchIndex += 3; // Place ourselves after layer 30 check

            MethodInfo validRayHitMethod = PatchUtils.Method(typeof(PlayerControllerBPatches), nameof(PlayerControllerBPatches.ValidRayHit));

            List<CodeInstruction> injectingInstructions = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldarg_0),                   // this
                new CodeInstruction(OpCodes.Call, validRayHitMethod),   // ValidRayHit(this)
                new CodeInstruction(OpCodes.Brfalse, jumpLabel),        // if (!ValidRayHit(this))
            };
            matcher.InsertRange(matchIndex, injectingInstructions);

            return matcher;
        }

        /// <summary>
        /// Reads the player's stored raycast hit and compares its collider's tag, by exact string
        /// match, against the two accepted tags. Any other tag returns false.
        /// </summary>
        public static bool ValidRayHit(PlayerControllerB player)
        {
            string tag = player.hit.collider.tag;
            return tag == "PhysicsProp" || tag == "InteractTrigger";
        }
    }
}

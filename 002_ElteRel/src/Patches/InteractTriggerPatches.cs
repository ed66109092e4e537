/*
 * Rewrites several InteractTrigger methods through Harmony transpilers, plus one prefix. Each
 * transpiler looks for a short opcode pattern with PatchUtils.LocateCodeSegment, then inserts
 * instructions or calls one of the static helpers below. On a miss it logs an error and returns
 * the original instructions. StopUsingClientRpc gains a call that clears a player's physics-parent
 * override. UpdateUsedByPlayerClientRpc is cut short and handed to
 * SetPlayerInSpecialAnimationTrigger, which sets the trigger and player state for a remote user.
 * StopSpecialAnimation is patched by two transpilers, and Harmony chains them, so each one sees
 * the other's output. All patches here are applied only when RalreTix is absent.
 */
using GameNetcodeStuff;
using HarmonyLib;
using ElteRel.Utils;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace ElteRel.Patches
{
    /// <summary>
    /// Applied only when RalreTix is not installed.
    /// </summary>
    public static class InteractTriggerPatches
    {
        /// <summary>
        /// Inserts HUDManager.Instance.ClearControlTips() just before the test of the local
        /// player's isHoldingObject. The tips are then cleared whenever execution reaches that
        /// test, whichever way the branch goes.
        /// </summary>
        [HarmonyPatch(typeof(InteractTrigger), "StopSpecialAnimation")]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> InteractTrigger_Trans_StopSpecialAnimation(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            Plugin.LogDebug($"Attempting to transpile 'StopSpecialAnimation' for 'InteractTrigger'");

            MethodInfo getInstance = PatchUtils.Method(typeof(HUDManager), "get_Instance");
            FieldInfo isHoldingObject = PatchUtils.Field(typeof(PlayerControllerB), "isHoldingObject");
            MethodInfo clearControlTips = PatchUtils.Method(typeof(HUDManager), "ClearControlTips");

            List<PatchUtils.OpcodeMatch> match = new List<PatchUtils.OpcodeMatch>()
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldloc_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, isHoldingObject),
                new PatchUtils.OpcodeMatch(OpCodes.Brfalse)
            };
            int idx = PatchUtils.LocateCodeSegment(0, code, match);
            if (idx == -1)
            {
                Plugin.LogError($"Could not transpile 'StopSpecialAnimation' on 'InteractTrigger.StopSpecialAnimation'!");
                return code;
            }

            // The getter pushes the HUDManager instance, and the callvirt consumes it as the
            // receiver. The pair is inserted ahead of ldloc.0, so the matched pattern stays intact
            // after it.
            code.InsertRange(idx, new CodeInstruction[]
            {
                new CodeInstruction(OpCodes.Call, getInstance),
                new CodeInstruction(OpCodes.Callvirt, clearControlTips)
            });

            return code;
        }

        /// <summary>
        /// After the first store to PlayerControllerB.inVehicleAnimation, calls
        /// ClearPlayerOverrideOnInteractTrigger(this, first argument), so the leaving player's
        /// physics parent is reset in the same RPC.
        /// </summary>
        [HarmonyPatch(typeof(InteractTrigger), "StopUsingClientRpc")]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> InteractTrigger_Trans_StopUsingClientRpc(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            Plugin.LogDebug("Attempting to transpile 'StopUsingClientRpc' for 'InteractTrigger'");

            FieldInfo allPlayerScripts = PatchUtils.Field(typeof(StartOfRound), "allPlayerScripts");
            FieldInfo inVehicleAnimation = PatchUtils.Field(typeof(PlayerControllerB), "inVehicleAnimation");
            MethodInfo clearPlayerOverrideOnInteractTrigger = PatchUtils.Method(typeof(InteractTriggerPatches), "ClearPlayerOverrideOnInteractTrigger");

            List<PatchUtils.OpcodeMatch> match = new List<PatchUtils.OpcodeMatch>()
            {
                new PatchUtils.OpcodeMatch(OpCodes.Stfld, inVehicleAnimation),
            };
            int idx = PatchUtils.LocateCodeSegment(0, code, match);
            if (idx == -1)
            {
                Plugin.LogError("Could not transpile 'StopUsingClientRpc' for 'InteractTrigger'!");
                return code;
            }
            // idx points at the stfld itself. Stepping past it puts the call after the store, not
            // before it.
            idx++;

            // In an instance method, ldarg.0 is this and ldarg.1 is the first declared parameter,
            // which the helper uses as an index into allPlayerScripts.
            code.InsertRange(idx, new CodeInstruction[]
            {
                new CodeInstruction(OpCodes.Ldarg_0, null),
                new CodeInstruction(OpCodes.Ldarg_1, null),
                new CodeInstruction(OpCodes.Call, clearPlayerOverrideOnInteractTrigger)
            });

            return code;
        }

        /// <summary>
        /// Second StopSpecialAnimation transpiler. Ahead of this.isPlayingSpecialAnimation = false,
        /// it adds this.playerScriptInSpecialAnimation = null, so a stopped trigger no longer
        /// points at the player who used it.
        /// </summary>
        [HarmonyPatch(typeof(InteractTrigger), "StopSpecialAnimation")]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> InteractTrigger_Trans_StopSpecialAnimation_ClearPlayerSpecialAnim(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            Plugin.LogDebug("Attempting to transpile 'StopSpecialAnimation' for 'InteractTrigger'");

            FieldInfo isPlayingSpecialAnimation = PatchUtils.Field(typeof(InteractTrigger), "isPlayingSpecialAnimation");
            FieldInfo playerScriptInSpecialAnimation = PatchUtils.Field(typeof(InteractTrigger), "playerScriptInSpecialAnimation");

            List<PatchUtils.OpcodeMatch> match = new List<PatchUtils.OpcodeMatch>()
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldc_I4_0),
                new PatchUtils.OpcodeMatch(OpCodes.Stfld, isPlayingSpecialAnimation)
            };
            int idx = PatchUtils.LocateCodeSegment(0, code, match);
            if (idx == -1)
            {
                Plugin.LogError("Could not transpile 'StopSpecialAnimation' for 'InteractTrigger'!");
                return code;
            }

            // The labels move from the matched ldarg.0 onto the inserted one. Any branch that
            // jumped to the original assignment now runs the null store first instead of skipping
            // it.
            List<Label> labels = code[idx].ExtractLabels();
            code.InsertRange(idx, new CodeInstruction[]
            {
                new CodeInstruction(OpCodes.Ldarg_0, null).WithLabels(labels),
                new CodeInstruction(OpCodes.Ldnull, null),
                new CodeInstruction(OpCodes.Stfld, playerScriptInSpecialAnimation)
            });

            return code;
        }

        /// <summary>
        /// Puts a helper call and a ret just before the first load of onInteractEarlyOtherClients.
        /// The original instructions from that point on still exist but are never reached;
        /// SetPlayerInSpecialAnimationTrigger does the rest of the work.
        /// </summary>
        [HarmonyPatch(typeof(InteractTrigger), "UpdateUsedByPlayerClientRpc")]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> InteractTrigger_Trans_UpdateUsedByPlayerClientRpc(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            Plugin.LogDebug("Attempting to transpile 'UpdateUsedByPlayerClientRpc' for 'InteractTrigger'");

            FieldInfo onInteractEarlyOtherClients = PatchUtils.Field(typeof(InteractTrigger), "onInteractEarlyOtherClients");
            MethodInfo setPlayerInSpecialAnimationTrigger = PatchUtils.Method(typeof(InteractTriggerPatches), "SetPlayerInSpecialAnimationTrigger");

            List<PatchUtils.OpcodeMatch> match = new List<PatchUtils.OpcodeMatch>()
            {
                new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
                new PatchUtils.OpcodeMatch(OpCodes.Ldfld, onInteractEarlyOtherClients)
            };
            int idx = PatchUtils.LocateCodeSegment(0, code, match);
            if (idx == -1)
            {
                Plugin.LogError("Could not transpile 'UpdateUsedByPlayerClientRpc' for 'InteractTrigger'!");
                return code;
            }

            code.InsertRange(idx, new CodeInstruction[]
            {
                new CodeInstruction(OpCodes.Ldarg_0, null),
                new CodeInstruction(OpCodes.Ldarg_1, null),
                new CodeInstruction(OpCodes.Call, setPlayerInSpecialAnimationTrigger),
                new CodeInstruction(OpCodes.Ret, null)
            });

            return code;
        }
        /// <summary>
        /// playerNum indexes StartOfRound.allPlayerScripts, so it must be a valid slot. The event
        /// fires for every caller, including the local player. Only a remote player's state is then
        /// written onto the trigger and the player.
        /// </summary>
        internal static void SetPlayerInSpecialAnimationTrigger(InteractTrigger trigger, int playerNum)
        {
            PlayerControllerB script = StartOfRound.Instance.allPlayerScripts[playerNum];
            trigger.onInteractEarlyOtherClients.Invoke(script);

            // If another player has taken a trigger the local player is locked into, the local
            // client is stopped first. This must happen before the assignments below, because
            // StopSpecialAnimation resets isPlayingSpecialAnimation and
            // playerScriptInSpecialAnimation, which would otherwise wipe the new user's values.
            if (script != GameNetworkManager.Instance.localPlayerController && trigger.lockedPlayer == GameNetworkManager.Instance.localPlayerController.transform)
            {
                Plugin.LogDebug("Client is getting kicked off of InteractTrigger animation");
                trigger.StopAllCoroutines();
                trigger.StopSpecialAnimation();
            }

            // For the local player, the method ends after the event and the kick-off check, and no
            // trigger fields are written here.
            if (GameNetworkManager.Instance.localPlayerController == script)
            {
                return;
            }

            // The Unity object-to-bool conversion is false for a null or destroyed transform. In
            // that case the player's existing overridePhysicsParent is left alone.
            if (trigger.overridePlayerParent)
            {
                script.overridePhysicsParent = trigger.overridePlayerParent;
            }
            // These four fields record which player occupies the trigger. CancelLadderAnimation's
            // prefix and ClearPlayerOverrideOnInteractTrigger read playerScriptInSpecialAnimation
            // and overridePhysicsParent later.
            trigger.isPlayingSpecialAnimation = true;
            trigger.lockedPlayer = script.thisPlayerBody;
            trigger.playerScriptInSpecialAnimation = script;
            trigger.playerUsingId = playerNum;

            // The player's current camera angles are copied into syncFullCameraRotation when the
            // vehicle animation starts.
            if (trigger.setVehicleAnimation)
            {
                script.inVehicleAnimation = true;
                script.syncFullCameraRotation = script.gameplayCamera.transform.localEulerAngles;
            }
            // Held item meshes are hidden only when the trigger asks for it and the player
            // actually holds something, which avoids a null dereference.
            if (trigger.hidePlayerItem && script.currentlyHeldObjectServer != null)
            {
                script.currentlyHeldObjectServer.EnableItemMeshes(false);
            }

            script.inSpecialInteractAnimation = true;
            script.currentTriggerInAnimationWith = trigger;

            // Triggers flagged stopAnimationManually get no timer, so their animation lasts until
            // something calls StopSpecialAnimation.
            if (trigger.stopAnimationManually)
            {
                return;
            }
            trigger.StartCoroutine(trigger.isSpecialAnimationPlayingTimer(playerNum));

            return;
        }

        /// <summary>
        /// The override is cleared only if it still equals this trigger's overridePlayerParent. If
        /// the player has since been parented by another trigger, that newer parent is kept.
        /// </summary>
        internal static void ClearPlayerOverrideOnInteractTrigger(InteractTrigger trigger, int playerUsing)
        {
            PlayerControllerB script = StartOfRound.Instance.allPlayerScripts[playerUsing];
            if (trigger.overridePlayerParent && script.overridePhysicsParent == trigger.overridePlayerParent)
            {
                script.overridePhysicsParent = null;
            }
        }

        /// <summary>
        /// A Harmony prefix that returns false skips the original method. CancelLadderAnimation
        /// therefore runs only while the trigger has a recorded player, and becomes a no-op once
        /// StopSpecialAnimation has set that field to null.
        /// </summary>
        [HarmonyPatch(typeof(InteractTrigger), "CancelLadderAnimation")]
        [HarmonyPrefix]
        public static bool InteractTrigger_Pre_CancelLadderAnimation(InteractTrigger __instance)
        {
            return __instance.playerScriptInSpecialAnimation != null;
        }
    }
}

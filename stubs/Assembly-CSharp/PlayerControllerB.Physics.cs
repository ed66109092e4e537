// Stand-in for the game's player controller: parenting to moving objects, rotation and death.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace GameNetcodeStuff
{
    public partial class PlayerControllerB
    {
        /// <summary>Eases the player's rotation: the owner's tilt back upright; on the other clients, unless a special animation holds the
        /// synced rotation (disableSyncInAnimation), its yaw toward the synced targetYRot and its tilt back upright.</summary>
        public void Update()
        {
            float delta = Time.deltaTime;
            bool owner = IsOwner;
            float turn = 10f * delta;
            float tilt = 8f * delta;
            if (!isClimbingLadder)
            {
                if (owner)
                {
                    Vector3 angles = transform.localEulerAngles;
                    angles.x = Mathf.LerpAngle(angles.x, 0f, tilt);
                    angles.z = Mathf.LerpAngle(angles.z, 0f, tilt);
                    transform.localEulerAngles = angles;
                }
                else if (!disableSyncInAnimation)
                {
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, Mathf.LerpAngle(transform.localEulerAngles.y, targetYRot, turn), transform.localEulerAngles.z);
                    Vector3 angles = transform.localEulerAngles;
                    angles.x = Mathf.LerpAngle(angles.x, 0f, tilt);
                    angles.z = Mathf.LerpAngle(angles.z, 0f, tilt);
                    transform.localEulerAngles = angles;
                }
            }
        }

        /// <summary>Parents the player to the object it stands on (physicsParent) or to its override, or unparents it, then poses the body.</summary>
        public void LateUpdate()
        {
            Transform body = playerBodyAnimator.transform;
            // The parent picked for this frame: the moving object the player stands on, as set since the last frame.
            Transform parent = physicsParent;
            physicsParent = parent;
            if (overridePhysicsParent != null)
            {
                parentedToElevatorLastFrame = false;
                lastSyncedPhysicsParent = overridePhysicsParent;
                if (transform.parent != overridePhysicsParent) transform.SetParent(overridePhysicsParent);
            }
            else if (parent != null)
            {
                parentedToElevatorLastFrame = false;
                lastSyncedPhysicsParent = parent;
                if (transform.parent != parent) transform.SetParent(parent);
            }
            else if (lastSyncedPhysicsParent != null)
            {
                transform.SetParent(null);
                lastSyncedPhysicsParent = null;
            }
            // The animator's pose of the body for this frame.
            body.localPosition = Vector3.zero;
            body.localRotation = Quaternion.identity;
            // A dead player watches through the round's spectate camera when one is set, not through its own.
            bool spectating = playersManager.overrideSpectateCamera != null && isPlayerDead;
            gameplayCamera.enabled = !spectating;
        }

        // Not inlined, so that a caller compiled before this method was patched still runs the patch.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KillPlayer(Vector3 bodyVelocity)
        {
            if (isPlayerDead) return;
            isPlayerDead = true;
            physicsParent = null;
            KillPlayerClientRpc((int)playerClientId, bodyVelocity);
        }

        /// <summary>The other clients' copy of the dead player dies too; the owner has died in KillPlayer.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KillPlayerClientRpc(int playerId, Vector3 bodyVelocity)
        {
            PlayerControllerB player = playersManager.allPlayerScripts[playerId];
            if (player.IsOwner) return;
            player.isPlayerDead = true;
            player.physicsParent = null;
        }

        /// <summary>Clears the player's parents and, unless it is dead (its body stays where it is), unparents it.</summary>
        public void RemovePlayerPhysicsParentClientRpc()
        {
            physicsParent = null;
            overridePhysicsParent = null;
            if (isPlayerDead) return;
            transform.SetParent(null);
            lastSyncedPhysicsParent = null;
        }

        /// <summary>Applies a synced parent, as the override or as physicsParent; a dead player's body is not moved.</summary>
        public void UpdatePlayerPhysicsParentLocal(Transform newParent, bool isOverride)
        {
            if (isOverride) overridePhysicsParent = newParent;
            else physicsParent = newParent;
            lastSyncedPhysicsParent = newParent;
            if (isPlayerDead) return;
            if (transform.parent != newParent) transform.SetParent(newParent);
        }
    }
}

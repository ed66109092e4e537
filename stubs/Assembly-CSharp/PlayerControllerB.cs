// Stand-in for the game's player controller.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff
{
    public partial class PlayerControllerB : NetworkBehaviour
    {
        public StartOfRound playersManager;
        public ulong playerClientId;
        public bool isPlayerControlled;
        public bool isPlayerDead;
        public bool disconnectedMidGame;
        public int health = 100;
        public Transform thisPlayerBody;
        public Camera gameplayCamera;
        public Animator playerBodyAnimator;
        public Transform playerModelArmsMetarig;
        public Transform localArmsTransform;
        public Transform physicsParent;
        public Transform overridePhysicsParent;
        public Transform lastSyncedPhysicsParent;
        public bool parentedToElevatorLastFrame;
        public bool inSpecialInteractAnimation;
        public bool inVehicleAnimation;
        public bool disableSyncInAnimation;
        public InteractTrigger currentTriggerInAnimationWith;
        public bool isClimbingLadder;
        public float ladderCameraHorizontal;
        public float targetYRot;
        public Vector3 syncFullCameraRotation;
        public bool clampLooking;
        public float minVerticalClamp;
        public float maxVerticalClamp;
        public float horizontalClamp;
        public Vector3 externalForces;
        public Vector3 externalForceAutoFade;
        public bool isCrouching;
        public bool isHoldingObject;
        public GrabbableObject currentlyHeldObjectServer;
        public float updatePlayerAnimationsInterval;
        public float currentAnimationSpeed;
        public float previousAnimationSpeed;
        public List<int> currentAnimationStateHash = new List<int>();
        public List<int> previousAnimationStateHash = new List<int>();
        public bool isInHangarShipRoom;
        public bool isInElevator;
        public bool isInsideFactory;
        public bool inAnimationWithEnemy;
        public AudioReverbTrigger currentAudioTrigger;
        public PlayerVoiceIngameSettings currentVoiceChatIngameSettings;
        public Collider underwaterCollider;
        public bool isUnderwater;
        public bool isFaceUnderwaterOnServer;
        public bool wasUnderwaterLastFrame;
        public bool voiceMuffledByEnemy;
        public RaycastHit hit;
        public InteractTrigger hoveringOverTrigger;
        public string cursorTip = "";
        public float fallValue;

        public void ResetFallGravity() => fallValue = 0f;

        /// <summary>
        /// This stub only subtracts the damage and kills with zero velocity at or below zero
        /// health; the game's DamagePlayer takes more arguments and also checks ownership and
        /// death, plays sounds and sends RPCs.
        /// </summary>
        public void DamagePlayer(int damageNumber)
        {
            health -= damageNumber;
            if (health <= 0) KillPlayer(Vector3.zero);
        }
    }

    public class PlayerVoiceIngameSettings : MonoBehaviour
    {
        public AudioSource voiceAudio;
    }
}

// Stand-in for the game's player controller: special animations and their sync to the other clients.
using UnityEngine;

namespace GameNetcodeStuff
{
    public partial class PlayerControllerB
    {
        private void Start()
        {
            // The sync keeps one state per layer of the body animator.
            for (var i = 0; playerBodyAnimator && i < playerBodyAnimator.layerCount; i++)
            {
                currentAnimationStateHash.Add(0);
                previousAnimationStateHash.Add(0);
            }
        }

        /// <summary>Tells the other clients whether the player is in a special animation, facing yVal.</summary>
        public void UpdateSpecialAnimationValue(bool specialAnimation, short yVal)
        {
            inSpecialInteractAnimation = specialAnimation;
            targetYRot = yVal;
        }

        /// <summary>Sends each layer whose state, or the speed, changed since the last send.</summary>
        public void UpdatePlayerAnimationsToOtherClients(Vector2 moveInputVector)
        {
            updatePlayerAnimationsInterval = 0f;
            currentAnimationSpeed = playerBodyAnimator.GetFloat("animationSpeed");
            for (var i = 0; i < playerBodyAnimator.layerCount; i++)
            {
                currentAnimationStateHash[i] = playerBodyAnimator.GetCurrentAnimatorStateInfo(i).fullPathHash;
                if (currentAnimationStateHash[i] == previousAnimationStateHash[i] && currentAnimationSpeed == previousAnimationSpeed) continue;
                previousAnimationStateHash[i] = currentAnimationStateHash[i];
                previousAnimationSpeed = currentAnimationSpeed;
                UpdatePlayerAnimationServerRpc(currentAnimationStateHash[i], currentAnimationSpeed);
            }
        }

        /// <summary>Passed by the server to the other clients, whose copy of the player takes the owner's speed
        /// (the stand-in's animator can't tell which layer holds the state).</summary>
        public void UpdatePlayerAnimationServerRpc(int animationState, float animationSpeed)
        {
            if (!IsOwner) playerBodyAnimator.SetFloat("animationSpeed", animationSpeed);
        }
    }
}

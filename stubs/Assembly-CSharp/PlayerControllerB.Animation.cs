// Stand-in for the game's player controller: special animations and their sync to the other clients.
using UnityEngine;

namespace GameNetcodeStuff
{
    public partial class PlayerControllerB
    {
        public void UpdateSpecialAnimationValue(bool specialAnimation, short yVal) { }

        public void UpdatePlayerAnimationsToOtherClients(Vector2 moveInputVector) { }

        public void UpdatePlayerAnimationServerRpc(int animationState, float animationSpeed) { }
    }
}

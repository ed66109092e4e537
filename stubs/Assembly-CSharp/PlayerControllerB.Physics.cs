// Stand-in for the game's player controller: parenting to moving objects, rotation and death.
using UnityEngine;

namespace GameNetcodeStuff
{
    public partial class PlayerControllerB
    {
        public void Update() { }

        public void LateUpdate() { }

        public void KillPlayer(Vector3 bodyVelocity) { }

        public void KillPlayerClientRpc(int playerId, Vector3 bodyVelocity) { }

        public void RemovePlayerPhysicsParentClientRpc() { }

        public void UpdatePlayerPhysicsParentLocal(Transform newParent, bool isOverride) { }
    }
}

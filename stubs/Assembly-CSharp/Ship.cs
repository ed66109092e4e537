// Stand-in for the game's ship and its animated objects.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class ElevatorAnimationEvents : MonoBehaviour
{
    /// <summary>The ship has left: a local player who is not aboard (isInElevator) is left behind and dies.</summary>
    public void ElevatorFullyRunning()
    {
        PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
        if (!player.isInElevator) player.KillPlayer(Vector3.zero);
    }
}

public class AnimatedObjectTrigger : NetworkBehaviour { }

using GameNetcodeStuff;
using RalreTix.Scripts;
using UnityEngine;

namespace RalreTix.Components;

public class ExtendedPhysicsRegion : PhysicsRegionManager
{
    private bool setParent;

    /// <summary>
    /// Written each frame by ExtendedPlayerZone. While true the local player's physicsParent is
    /// the vehicle (the transform carrying the VehicleManager); on turning false a physicsParent
    /// still pointing there is cleared, so the game unparents the player.
    /// </summary>
    public bool overrideSetParent
    {
        get => setParent;
        set
        {
            bool wasSet = setParent;
            setParent = value;
            if (!value && !wasSet)
                return;

            PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
            Transform vehicleTransform = GetComponentInParent<VehicleManager>().transform;
            if (value)
                player.physicsParent = vehicleTransform;
            else if (player.physicsParent == vehicleTransform)
                player.physicsParent = null;
        }
    }
}

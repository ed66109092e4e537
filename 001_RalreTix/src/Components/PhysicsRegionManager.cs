/*
 * Answers vehicle questions from the player's current zone. A player counts as inside when its
 * zone belongs to this region. It is sheltered from enemies and knockback when that zone is also
 * enclosed. The local player is heated or cooled only while sheltered.
 */
using GameNetcodeStuff;
using RalreTix.Interfaces;
using UnityEngine;

namespace RalreTix.Components;

/// <summary>
/// A player is in this vehicle while its CurrentPlayerZone belongs to this region, and is
/// protected while that zone is also enclosed.
/// </summary>
public class PhysicsRegionManager : MonoBehaviour
{
    public bool useGlobalRot;
    public bool saveLocalPlayerInOrbit;

    public bool coolsPlayer;
    public bool heatsPlayer;
    public float heatTransferRate = 1f;
    public float acceleratedHeatTransferRate = 1f;

    public bool IsTargetPlayerInVehicle(PlayerControllerB player, EnemyAI enemy)
    {
        // The cast succeeds only after PlayerManagerPatcher has made PlayerControllerB implement
        // IPlayerManager; an unpatched player or a null zone gives false.
        return player is IPlayerManager playerManager && playerManager.CurrentPlayerZone != null && playerManager.CurrentPlayerZone.physicsRegion == this;
    }

    public bool IsPlayerProtectedFromEnemy(PlayerControllerB player, EnemyAI enemy)
    {
        return IsPlayerProtectedFromKnockback(player);
    }

    public bool IsPlayerProtectedFromKnockback(PlayerControllerB player)
    {
        // The cast cannot fail here, because && runs it only after IsTargetPlayerInVehicle has
        // shown the player is an IPlayerManager with a zone.
        return IsTargetPlayerInVehicle(player, null) && ((IPlayerManager)player).CurrentPlayerZone.isEnclosedZone;
    }

    public bool IsLocalPlayerSheltered()
    {
        return IsPlayerProtectedFromKnockback(GameNetworkManager.Instance.localPlayerController);
    }

    public bool IsLocalPlayerCooled()
    {
        return coolsPlayer && IsLocalPlayerSheltered();
    }

    public bool IsLocalPlayerHeated()
    {
        return heatsPlayer && IsLocalPlayerSheltered();
    }

    public float GetHeatTransferRateLocalPlayer(bool accelerated)
    {
        return accelerated ? acceleratedHeatTransferRate : heatTransferRate;
    }
}

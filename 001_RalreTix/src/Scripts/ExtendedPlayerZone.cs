/*
 * Tracks whether the local player is inside a vehicle zone and publishes it through
 * IPlayerManager.CurrentPlayerZone and the physics region's overrideSetParent flag. OnTriggerStay
 * only raises a flag, and Update turns that flag into zone membership with a short grace period.
 * While the player is seated in the vehicle, the seated flags decide membership instead. A linked
 * otherPlayerZone has its collider turned off while this zone holds the player.
 */
using GameNetcodeStuff;
using RalreTix.Components;
using RalreTix.Interfaces;
using UnityEngine;

namespace RalreTix.Scripts;

public class ExtendedPlayerZone : MonoBehaviour
{
    /// <summary>
    /// Index in the owning VehicleManager's playerZones array, set in its OnEnable; -1 means no
    /// index was assigned.
    /// </summary>
    [HideInInspector]
    public int zoneId = -1;
    public VehicleManager vehicleManager;
    public ExtendedPhysicsRegion physicsRegion;
    public ExtendedPlayerZone otherPlayerZone;
    public Transform vehicleTransform;
    public Collider physicsCollider;
    private float playerInsideInterval;
    private bool playerInsideThisFrame;
    private bool removePlayerFromZoneNextFrame;
    private float checkZoneInterval;
    public bool unsetInZoneWhileSeated;
    public bool setInZoneWhileSeated;
    public bool playerInZone;
    public bool disableZone;

    public bool isEnclosedZone = true;
    
    public bool hideRainEffects = true;
    
    internal virtual void OnEnable()
    {
        // Exactly one of the two seated flags must be set; both or neither falls back to unsetting
        // the zone while seated.
        if (setInZoneWhileSeated && unsetInZoneWhileSeated)
        {
            Plugin.Logger.LogWarning("'Set in zone' and 'Unset in zone' are set simulteanously! this will cause issues!");
            Plugin.Logger.LogWarning("Fallback to set behaviour 'Set zone --> not seated'");
            setInZoneWhileSeated = false;
            unsetInZoneWhileSeated = true;
            return;
        }

        if (!setInZoneWhileSeated && !unsetInZoneWhileSeated)
        {
            Plugin.Logger.LogWarning("'Set in zone' and 'Unset in zone' are unset simulteanously! this will cause issues!");
            Plugin.Logger.LogWarning("Fallback to set behaviour 'Set zone --> not seated'");
            setInZoneWhileSeated = false;
            unsetInZoneWhileSeated = true;
        }
    }

    internal virtual void OnDestroy()
    {
        disableZone = true;
    }

    internal void OnTriggerStay(Collider other)
    {
        if(disableZone)
            return;
        
        PlayerControllerB playerController = GameNetworkManager.Instance.localPlayerController;
        if(playerController == null)
            return;
        if(other.gameObject != playerController.gameObject)
            return;

        playerInsideThisFrame = true;
        playerInsideInterval = 0f;
    }

    /// <summary>
    /// Seated means overridePhysicsParent is this zone's vehicleTransform; VehicleSeatAnimator sets
    /// it to the seat's overridePlayerParent.
    /// </summary>
    internal bool IsPlayerSeatedInVehicle(PlayerControllerB playerController)
    {
        return playerController != null && playerController.overridePhysicsParent != null && playerController.overridePhysicsParent == vehicleTransform;
    }
    
    internal void Update()
    {
        if (physicsRegion == null || vehicleTransform == null || disableZone)
        {
            physicsCollider.enabled = false;
            return;
        }

        PlayerControllerB playerController = GameNetworkManager.Instance.localPlayerController;
        
        // seated scenario
        if (IsPlayerSeatedInVehicle(playerController))
        {
            if (setInZoneWhileSeated)
            {
                SetPlayerInZone(true);
            }
            else if (unsetInZoneWhileSeated)
            {
                SetPlayerInZone(false);
            }
            // While seated the trigger timers are reset, so standing up starts a fresh grace
            // period instead of an expired one.
            removePlayerFromZoneNextFrame = false;
            checkZoneInterval = 0f;
        }
        else
        {
            UpdatePlayerZone();
            SetPlayerZone();
        }

        // The linked zone's collider is on only while this zone doesn't hold the player, and it is
        // written only when it would change.
        if (otherPlayerZone != null)
        {
            bool setOtherZone = !playerInZone;
            if (otherPlayerZone.physicsCollider.enabled != setOtherZone)
            {
                otherPlayerZone.physicsCollider.enabled = setOtherZone;
            }
        }
        
        if (!physicsCollider.enabled)
        {
            return;
        }

        physicsRegion.overrideSetParent = playerInZone;
    }

    internal void UpdatePlayerZone()
    {
        // While the flag is up the player is marked in the zone every frame. The flag drops once
        // playerInsideInterval passes 0.15, roughly 10 frames at 60 fps without another
        // OnTriggerStay.
        if(!playerInsideThisFrame)
            return;

        if (playerInsideThisFrame)
        {
            SetPlayerZoneActive();
        }

        if (playerInsideInterval <= 0.15f)
        {
            playerInsideInterval += Time.deltaTime;
            return;
        }
        playerInsideThisFrame = false; 
        playerInsideInterval = 0f;
    }
    
    internal void SetPlayerZoneActive()
    {
        checkZoneInterval = 0f;
        removePlayerFromZoneNextFrame = false;
        SetPlayerInZone(true);
    }

    /// <summary>
    /// Only a change of value does anything. Leaving clears CurrentPlayerZone only if it still
    /// points here, so a zone the player has since entered keeps its claim.
    /// </summary>
    private void SetPlayerInZone(bool value)
    {
        PlayerControllerB playerController = GameNetworkManager.Instance.localPlayerController;
        if (playerController is not IPlayerManager playerManager)
        {
            return;
        }
        if (playerInZone == value)
            return;
        
        playerInZone = value;
        if (!playerInZone)
        {
            if (playerManager.CurrentPlayerZone == this)
            {
                playerManager.CurrentPlayerZone = null;
            }
            return;
        }

        playerManager.CurrentPlayerZone = this;
    }

    /// <summary>
    /// After the inside flag drops, removal waits until checkZoneInterval passes 0.15 and then one
    /// more frame. At 60 fps the player leaves about a third of a second after the last contact.
    /// </summary>
    internal void SetPlayerZone()
    {
        if (!playerInZone)
        {
            return;
        }

        if (checkZoneInterval <= 0.15f)
        {
            checkZoneInterval += Time.deltaTime;
            return;
        }

        if (!removePlayerFromZoneNextFrame)
        {
            removePlayerFromZoneNextFrame = true;
            return;
        }
        removePlayerFromZoneNextFrame = false; 
        checkZoneInterval = 0f;
        SetPlayerInZone(false);
    }
}

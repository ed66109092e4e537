/*
 * Abstract base for vehicles built on the game's VehicleController. Most members are virtual
 * no-ops that derived vehicles override, while a few carry shared behaviour for ignition
 * coroutines and exit checks.
 */
using System.Collections;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using RalreTix.Networking;
using Unity.Netcode;
using UnityEngine;

namespace RalreTix.Scripts;

public abstract class ExtendedVehicleController : VehicleController
{
    public virtual void SetBackDoorOpen(bool setOpen)
    {
    }

    public virtual void SetFrontCabinLightOn(bool setOn)
    {
    }

    public virtual void Start()
    {
    }

    public virtual void SetWheelFriction()
    {
    }

    public virtual void RemoveKeyFromIgnition()
    {
    }

    /// <summary>
    /// The default key removal only clears the ignition coroutine handle, so
    /// CancelIgnitionCoroutine won't later stop a finished coroutine.
    /// </summary>
    public virtual IEnumerator RemoveKey()
    {
        keyIgnitionCoroutine = null;
        yield break;
    }

    public virtual void StartTryCarIgnition()
    {
    }

    public virtual void CancelTryCarIgnition()
    {
    }

    public virtual void CancelIgnitionAnimation()
    {
        CancelIgnitionCoroutine();
    }
    
    /// <summary>
    /// Stops the ignition coroutine if one is tracked and clears the handle, so repeated calls do
    /// nothing further.
    /// </summary>
    public virtual void CancelIgnitionCoroutine()
    {
        if (keyIgnitionCoroutine != null)
        {
            StopCoroutine(keyIgnitionCoroutine);
            keyIgnitionCoroutine = null;
        }
    }

    public virtual void SetIgnition(bool setStarted)
    {
    }

    public virtual void SetDriverInVehicle()
    {
    }

    public virtual void OnDriverExitVehicle()
    {
    }

    public virtual void SetPassengerInVehicle()
    {
    }

    public virtual void OnPassengerExitVehicle()
    {
    }

    /// <summary>
    /// Returns the index of the first exit point whose line from the local player's camera hits
    /// nothing on exitCarLayerMask, ignoring triggers. It returns -1 for a null or empty array, or
    /// when every point is blocked. With point 0 behind a wall and point 1 clear, the result is 1.
    /// </summary>
    public virtual int CanExitVehicle(Transform[] exitPoints)
    {
        if (exitPoints == null)
        {
            RalreTix.Plugin.LogWarning("No exit points found for; " + gameObject.name);
            return -1;
        }

        for (int i = 0; i < exitPoints.Length; i++)
        {
            if (!Physics.Linecast(GameNetworkManager.Instance.localPlayerController.gameplayCamera.transform.position, exitPoints[i].position, exitCarLayerMask, QueryTriggerInteraction.Ignore))
            {
                return i;
            }
        }

        return -1;
    }

    public virtual void EnableVehicleCollisionForAllPlayers()
    {
    }
    
    public virtual void DisableVehicleCollisionForAllPlayers()
    {
    }

    public virtual void SetVehicleCollisionForPlayer(bool setEnabled, PlayerControllerB playerController)
    {
    }

    public virtual void ActivateControl()
    {
    }

    public virtual void DisableControl()
    {
    }

    public virtual void ShiftGearForward()
    {
    }
    
    public virtual void ShiftGearBack()
    {
    }

    public virtual void ShiftToGearAndSync(int setGear)
    {
    }
    
    /// <summary>
    /// Netcode RPC delivered to every client, sender included; RequireOwnership = false lets
    /// non-owners call it.
    /// </summary>
    [Rpc(SendTo.Everyone, RequireOwnership = false)]
    protected void ShiftToGearAndSyncRpc(int setGear)
    {
    }

    public virtual void SetGearOnLocalClient(int setGear)
    {
    }
}

/*
 * Seats a player on a vehicle InteractTrigger and swaps their body animator for a vehicle animator
 * while seated. SetLocalPlayerIntoSeat starts SpecialInteractAnimation, which parents the local
 * player to the seat, locks the trigger and swaps animations. It then calls UpdateUsedByPlayerRpc
 * so every client mirrors the same parenting and trigger state. OnStopInteract undoes the local
 * side through ReturnPlayerAnimations, which restores the controller cached by
 * SetPlayerAnimations, so the two must be paired. On the server, Update frees the seat when its
 * occupant disconnected mid-game.
 */
using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using RalreTix.Patches;
using RalreTix.Utils;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

namespace RalreTix.Scripts;

public class VehicleSeatAnimator : NetworkBehaviour
{
    public RuntimeAnimatorController playerVehicleAnimator;
    
    public InteractTrigger seatTrigger;
    
    /// <summary>
    /// Handle of the running SpecialInteractAnimation; the coroutine clears it itself when it
    /// finishes or bails out.
    /// </summary>
    private Coroutine specialInteractCoroutine;
    
    /// <summary>
    /// Null means ReturnPlayerAnimations falls back to StartOfRound's local or other-clients
    /// controller.
    /// </summary>
    private RuntimeAnimatorController cachedPlayerAnimatorController;

    public void SetLocalPlayerIntoSeat()
    {
        // Stopping a running coroutine first keeps two instances from writing to the trigger and
        // the player at once.
        if (specialInteractCoroutine != null)
        {
            StopCoroutine(specialInteractCoroutine);
            specialInteractCoroutine = null;
        }
        specialInteractCoroutine = StartCoroutine(SpecialInteractAnimation(seatTrigger, GameNetworkManager.Instance.localPlayerController));
    }

    public void StopSpecialInteractAnimationCoroutine()
    {
        if (specialInteractCoroutine != null)
        {
            StopCoroutine(specialInteractCoroutine);
            specialInteractCoroutine = null;
        }
    }
    
    public IEnumerator SpecialInteractAnimation(InteractTrigger seatTrigger, PlayerControllerB playerController)
    {
        // On a missing trigger or player it resets interactedLastFrame and the handle, so a later
        // interaction can start again.
        if (seatTrigger == null)
        {
            Plugin.LogError("No seat found for trigger " + gameObject.name);
            InteractTriggerPatches.interactedLastFrame = false;
            specialInteractCoroutine = null;
            yield break;
        }
        
        if (playerController == null)
        {
            Plugin.LogError("No player argument was passed for trigger " + gameObject.name);
            InteractTriggerPatches.interactedLastFrame = false;
            specialInteractCoroutine = null;
            yield break;
        }
        
        
        // disableAnimationSync stays true until OnStopInteract sets it back to false.
        playerController.updatePlayerAnimationsInterval = 0f;
        Utilities.disableAnimationSync = true;

        int playerIndex = (int)playerController.playerClientId;
        // When the seat has an overridePlayerParent, it goes into all three parent fields and the
        // transform hierarchy, so the player moves with the seat. ExtendedPlayerZone treats a
        // matching overridePhysicsParent as seated.
        if (seatTrigger.overridePlayerParent)
        {
            playerController.parentedToElevatorLastFrame = false;
            playerController.physicsParent = seatTrigger.overridePlayerParent;
            playerController.lastSyncedPhysicsParent = seatTrigger.overridePlayerParent;
            playerController.overridePhysicsParent = seatTrigger.overridePlayerParent;
            if (playerController.transform.parent != seatTrigger.overridePlayerParent)
            {
                playerController.transform.SetParent(seatTrigger.overridePlayerParent);
            }
            PlayerControllerBPatches.TrySetPlayerPhysicsRegionFromOverride(playerController);
        }
        
        // The early event runs here for the local player. UpdateUsedByPlayerRpc then repeats the
        // seat state on every client, using playerClientId as the index into allPlayerScripts.
        seatTrigger.onInteractEarlyOtherClients.Invoke(playerController);
        UpdateUsedByPlayerRpc(playerIndex);
        
        seatTrigger.isPlayingSpecialAnimation = true;
        seatTrigger.lockedPlayer = playerController.thisPlayerBody;
        seatTrigger.playerScriptInSpecialAnimation = playerController;
        seatTrigger.playerUsingId = playerIndex;
        if (seatTrigger.clampLooking)
        {
            playerController.minVerticalClamp = seatTrigger.minVerticalClamp;
            playerController.maxVerticalClamp = seatTrigger.maxVerticalClamp;
            playerController.horizontalClamp = seatTrigger.horizontalClamp;
            playerController.clampLooking = true;
        }
        if (seatTrigger.setVehicleAnimation)
        {
            playerController.inVehicleAnimation = true;
        }
        if (seatTrigger.hidePlayerItem && playerController.currentlyHeldObjectServer != null)
        {
            playerController.currentlyHeldObjectServer.EnableItemMeshes(false);
        }
        // The seat node's yaw is passed as a short, so 270.6 degrees becomes 270.
        playerController.UpdateSpecialAnimationValue(true, (short) seatTrigger.playerPositionNode.eulerAngles.y);
        playerController.inSpecialInteractAnimation = true;
        playerController.currentTriggerInAnimationWith = seatTrigger;

        SetPlayerAnimations(playerController, true);
        
        HUDManager.Instance.ClearControlTips();
        // With stopAnimationManually set, the coroutine ends without stopping the animation, and
        // StopSpecialAnimation must be called elsewhere. Otherwise the seat is released after
        // animationWaitTime seconds.
        if (!seatTrigger.stopAnimationManually)
        {
            yield return new WaitForSeconds(seatTrigger.animationWaitTime);
            seatTrigger.StopSpecialAnimation();
        }
        
        InteractTriggerPatches.interactedLastFrame = false;
        specialInteractCoroutine = null;
    }

    [Rpc(SendTo.Everyone, RequireOwnership = false)]
    private void UpdateUsedByPlayerRpc(int playerNum)
    {
        // Runs on every client, sender included; an index outside allPlayerScripts or a null slot
        // is logged and ignored.
        PlayerControllerB[] allPlayerScripts = StartOfRound.Instance.allPlayerScripts;
        if (allPlayerScripts == null || playerNum < 0 || playerNum >= allPlayerScripts.Length || allPlayerScripts[playerNum] == null)
        {
            Plugin.LogError("Update used by player rpc received an invalid player index for InteractTrigger: " + gameObject.name);
            return;
        }
        PlayerControllerB player = allPlayerScripts[playerNum];
        // The sender invoked it already in SpecialInteractAnimation.
        if (player != GameNetworkManager.Instance.localPlayerController)
            seatTrigger.onInteractEarlyOtherClients.Invoke(player);
        Plugin.LogDebug("Update used by player rpc has been called for InteractTrigger: " + gameObject.name);
        // If another player's call arrives while this seat still has the local player locked, the
        // local player's animation is stopped first.
        if (player != GameNetworkManager.Instance.localPlayerController && seatTrigger.lockedPlayer == GameNetworkManager.Instance.localPlayerController.transform)
        {
            Plugin.LogDebug("Client is getting kicked off of InteractTrigger animation");
            seatTrigger.StopSpecialAnimation();
        }
        
        // Mirrors the sender's parenting and trigger state, so every client sees the same player
        // in the seat.
        if (seatTrigger.overridePlayerParent)
        {
            player.parentedToElevatorLastFrame = false;
            player.physicsParent = seatTrigger.overridePlayerParent;
            player.lastSyncedPhysicsParent = seatTrigger.overridePlayerParent;
            player.overridePhysicsParent = seatTrigger.overridePlayerParent;
            if (player.transform.parent != seatTrigger.overridePlayerParent)
            {
                player.transform.SetParent(seatTrigger.overridePlayerParent);
            }
            PlayerControllerBPatches.TrySetPlayerPhysicsRegionFromOverride(player);
        }
        
        seatTrigger.isPlayingSpecialAnimation = true;
        seatTrigger.lockedPlayer = player.thisPlayerBody;
        seatTrigger.playerScriptInSpecialAnimation = player;
        seatTrigger.playerUsingId = playerNum;
        if (seatTrigger.setVehicleAnimation)
        {
            player.inVehicleAnimation = true;
            // syncFullCameraRotation is seeded from the camera's current local angles when the
            // vehicle animation starts.
            player.syncFullCameraRotation = player.gameplayCamera.transform.localEulerAngles;
        }
        if (seatTrigger.hidePlayerItem && player.currentlyHeldObjectServer != null)
        {
            player.currentlyHeldObjectServer.EnableItemMeshes(false);
        }
        player.inSpecialInteractAnimation = true;
        player.currentTriggerInAnimationWith = seatTrigger;
        
        if (seatTrigger.stopAnimationManually)
        {
            return;
        }
        // The timer runs on the trigger, not on this component, and is given the player's index.
        seatTrigger.StartCoroutine(seatTrigger.isSpecialAnimationPlayingTimer(playerNum));
    }

    public void SetPlayerAnimations(PlayerControllerB playerController, bool isLocalPlayer)
    {
        // Dead or uncontrolled players keep their current animator.
        if (playerController == null || playerController.isPlayerDead || !playerController.isPlayerControlled)
        {
            return;
        }
        
        
        if (isLocalPlayer)
        {   
            SetPlayerSeated(true, playerController);
            UncrouchPlayer(playerController);
        }
        
        ResetPlayerData(playerController);
        
        cachedPlayerAnimatorController = null;
        // Keeps the current controller so ReturnPlayerAnimations can put it back; there is one
        // cache per seat, not per player.
        cachedPlayerAnimatorController = playerController.playerBodyAnimator.runtimeAnimatorController;
        // For the local player, the animator parameters are stored before the swap so
        // ReturnPlayerAnimations can restore them.
        if (isLocalPlayer)
        {
            Utilities.StoreParameters(playerController.playerBodyAnimator);
        }
        playerController.playerBodyAnimator.runtimeAnimatorController = playerVehicleAnimator;
        
        // Both triggers are reset before the seat trigger is set, so a pending stop or an earlier
        // seat trigger can't fire on the new controller.
        playerController.playerBodyAnimator.ResetTrigger(Utilities.stopAnimationID);
        playerController.playerBodyAnimator.ResetTrigger(seatTrigger.animationString);
        playerController.playerBodyAnimator.SetTrigger(seatTrigger.animationString);
    }

    public void ReturnPlayerAnimations(PlayerControllerB playerController, bool isLocalPlayer)
    {
        if (playerController == null)
        {
            return;
        }
        
        // Without a cached controller it falls back to the game's default local or remote
        // controller.
        if (cachedPlayerAnimatorController != null)
        {
            playerController.playerBodyAnimator.runtimeAnimatorController = cachedPlayerAnimatorController;
            if(isLocalPlayer)
                Utilities.RestoreParameters(playerController.playerBodyAnimator);
        }
        else if (isLocalPlayer)
        {
            playerController.playerBodyAnimator.runtimeAnimatorController = StartOfRound.Instance.localClientAnimatorController;
        }
        else
        {
            playerController.playerBodyAnimator.runtimeAnimatorController = StartOfRound.Instance.otherClientsAnimatorController;
        }
        // Only the local player is unseated, uncrouched and has its new animator state sent to the
        // server.
        if (isLocalPlayer)
        {   
            playerController.playerBodyAnimator.ResetTrigger(Utilities.stopAnimationID);
            SetPlayerSeated(false, playerController);
            UncrouchPlayer(playerController);
            ReUpdatePlayerAnimations(playerController);
        }
        
        ResetPlayerData(playerController);
        
        // Clearing the cache means a second return without a new SetPlayerAnimations uses the
        // fallback.
        cachedPlayerAnimatorController = null;
    }

    internal void ReUpdatePlayerAnimations(PlayerControllerB localPlayer)
    {
        if (localPlayer == null)
        {
            return;
        }
        // Copies each layer's current state hash into both the current and previous arrays and
        // sends one server RPC per layer, so a three-layer animator sends three. The hash arrays
        // must have at least layerCount entries.
        localPlayer.updatePlayerAnimationsInterval = 0f;
        
        localPlayer.currentAnimationSpeed = localPlayer.playerBodyAnimator.GetFloat("animationSpeed");
        for (int index = 0; index < localPlayer.playerBodyAnimator.layerCount; index++)
        {
            localPlayer.currentAnimationStateHash[index] = localPlayer.playerBodyAnimator.GetCurrentAnimatorStateInfo(index).fullPathHash;
            localPlayer.previousAnimationStateHash[index] = localPlayer.currentAnimationStateHash[index];
            localPlayer.previousAnimationSpeed = localPlayer.currentAnimationSpeed;
            localPlayer.UpdatePlayerAnimationServerRpc(localPlayer.currentAnimationStateHash[index], localPlayer.currentAnimationSpeed);
        }
    }

    /// <summary>
    /// Local counterpart of SpecialInteractAnimation: restores the player's animator and turns
    /// animation sync back on.
    /// </summary>
    public void OnStopInteract(PlayerControllerB playerController)
    {
        ReturnPlayerAnimations(playerController, true);
        playerController.updatePlayerAnimationsInterval = 0f;
        Utilities.disableAnimationSync = false;
    }

    /// <summary>
    /// Hook called by Update after the server releases a seat whose player left.
    /// </summary>
    public virtual void OnPlayerLeaveGame()
    {

    }

    public void Update()
    {
        // Only a listening server, host included, checks the seat.
        if (seatTrigger.NetworkManager == null || !seatTrigger.NetworkManager.IsListening || !seatTrigger.NetworkManager.IsServer)
        {
            return;
        }

        PlayerControllerB playerScriptInSpecialAnimation = seatTrigger.playerScriptInSpecialAnimation;
        if (playerScriptInSpecialAnimation == null)
        {
            return;
        }
        // The server acts only for a seated player that is no longer controlled and disconnected
        // mid-game, freeing the seat for others.
        if (playerScriptInSpecialAnimation.isPlayerControlled || !playerScriptInSpecialAnimation.disconnectedMidGame)
        {
            return;
        }
        seatTrigger.StopUsingClientRpc((int)playerScriptInSpecialAnimation.playerClientId);
        OnPlayerLeaveGame();
    }
    
    public void UncrouchPlayer(PlayerControllerB player)
    {
        // Clears both the player flag and the animator bool, so the crouch state and the animation
        // agree.
        player.isCrouching = false;
        player.playerBodyAnimator.SetBool("crouching", false);
    }
    
    /// <summary>
    /// Hook called from both SetPlayerAnimations and ReturnPlayerAnimations for the player they act
    /// on.
    /// </summary>
    public virtual void ResetPlayerData(PlayerControllerB player)
    {
    }
    
    /// <summary>
    /// Hook called for the local player, with true when seated and false when leaving.
    /// </summary>
    public virtual void SetPlayerSeated(bool setSeated, PlayerControllerB localPlayer)
    {
    }
    
}

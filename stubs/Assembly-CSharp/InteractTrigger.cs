// Stand-in for the game's interact trigger: what a player uses, climbs or sits in.
using System.Collections;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

public class InteractEvent : UnityEvent<PlayerControllerB> { }

public class InteractTrigger : NetworkBehaviour
{
    public InteractEvent onInteract = new InteractEvent();
    public InteractEvent onInteractEarly = new InteractEvent();
    public InteractEvent onInteractEarlyOtherClients = new InteractEvent();
    public Transform overridePlayerParent;
    public Transform playerPositionNode;
    public string animationString;
    public float animationWaitTime = 2f;
    public bool specialCharacterAnimation;
    public bool stopAnimationManually;
    public bool clampLooking;
    public float minVerticalClamp;
    public float maxVerticalClamp;
    public float horizontalClamp;
    public bool setVehicleAnimation;
    public bool hidePlayerItem;
    public bool isPlayingSpecialAnimation;
    public Transform lockedPlayer;
    public PlayerControllerB playerScriptInSpecialAnimation;
    public int playerUsingId = -1;

    public void Interact(Transform playerTransform)
    {
        var player = playerTransform.GetComponent<PlayerControllerB>();
        player.ResetFallGravity();
        if (!specialCharacterAnimation)
        {
            onInteract.Invoke(player);
            return;
        }
        onInteractEarly.Invoke(player);
        SetPlayerInAnimation(player, (int)player.playerClientId);
    }

    // Not inlined, so that a caller compiled before this method was patched still runs the patch.
    /// <summary>Ends the locked player's special animation and frees the trigger.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopSpecialAnimation()
    {
        if (!lockedPlayer) return;
        var player = lockedPlayer.GetComponent<PlayerControllerB>();
        if (player.isHoldingObject)
            player.currentlyHeldObjectServer.SetControlTipsForItem();
        isPlayingSpecialAnimation = false;
        lockedPlayer = null;
        ClearPlayer(player);
    }

    /// <summary>Another client's player stopped using the trigger.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopUsingClientRpc(int playerUsing)
    {
        // This stub runs it as a plain local call, whereas in the game this method and
        // UpdateUsedByPlayerClientRpc are Netcode client RPCs that run on every client.
        var player = StartOfRound.Instance.allPlayerScripts[playerUsing];
        player.inVehicleAnimation = false;
        isPlayingSpecialAnimation = false;
        lockedPlayer = null;
        playerScriptInSpecialAnimation = null;
        ClearPlayer(player);
    }

    /// <summary>Another client's player started using the trigger.</summary>
    public void UpdateUsedByPlayerClientRpc(int playerNum)
    {
        onInteractEarlyOtherClients.Invoke(StartOfRound.Instance.allPlayerScripts[playerNum]);
        SetPlayerInAnimation(StartOfRound.Instance.allPlayerScripts[playerNum], playerNum);
    }

    public void CancelLadderAnimation()
    {
        StopAllCoroutines();
        StopSpecialAnimation();
    }

    public IEnumerator isSpecialAnimationPlayingTimer(int playerNum)
    {
        yield return new WaitForSeconds(animationWaitTime);
        StopSpecialAnimation();
    }

    private void SetPlayerInAnimation(PlayerControllerB player, int playerNum)
    {
        if (overridePlayerParent) player.overridePhysicsParent = overridePlayerParent;
        isPlayingSpecialAnimation = true;
        lockedPlayer = player.thisPlayerBody;
        playerScriptInSpecialAnimation = player;
        playerUsingId = playerNum;
        if (setVehicleAnimation) player.inVehicleAnimation = true;
        if (hidePlayerItem && player.currentlyHeldObjectServer) player.currentlyHeldObjectServer.EnableItemMeshes(false);
        player.inSpecialInteractAnimation = true;
        player.currentTriggerInAnimationWith = this;
        if (!stopAnimationManually) StartCoroutine(isSpecialAnimationPlayingTimer(playerNum));
    }

    private void ClearPlayer(PlayerControllerB player)
    {
        if (hidePlayerItem && player.currentlyHeldObjectServer) player.currentlyHeldObjectServer.EnableItemMeshes(true);
        player.inSpecialInteractAnimation = false;
        player.currentTriggerInAnimationWith = null;
        player.inVehicleAnimation = false;
        player.clampLooking = false;
    }
}

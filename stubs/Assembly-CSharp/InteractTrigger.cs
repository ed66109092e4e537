// Stand-in for the game's interact trigger: what a player uses, climbs or sits in.
using System.Collections;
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

    public void Interact(Transform playerTransform) { }

    public void StopSpecialAnimation() { }

    public void StopUsingClientRpc(int playerUsing) { }

    public void UpdateUsedByPlayerClientRpc(int playerNum) { }

    public void CancelLadderAnimation() { }

    public IEnumerator isSpecialAnimationPlayingTimer(int playerNum)
    {
        yield return new WaitForSeconds(animationWaitTime);
        StopSpecialAnimation();
    }
}

// Stand-in for the game's round manager on the ship.
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public AllItemsList allItemsList = new AllItemsList();
    public RuntimeAnimatorController localClientAnimatorController;
    public RuntimeAnimatorController otherClientsAnimatorController;
    public Animator currentPlanetAnimator;
    public bool beganLoadingNewLevel;
    public int collidersAndRoomMask;
    public Camera overrideSpectateCamera;

    public void Awake() => Instance = this;

    public void Start() { }

    public void EndOfGameClientRpc(int bodiesInsured, int daysPlayersSurvived, int connectedPlayersOnServer, int scrapCollectedOnServer) { }

    public void ResetPlayersLoadedValueClientRpc(bool landingShip = false) { }

    public void RefreshPlayerVoicePlaybackObjects() { }

    public void UpdatePlayerVoiceEffects() { }
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

public class Item : ScriptableObject
{
    public GameObject spawnPrefab;
}

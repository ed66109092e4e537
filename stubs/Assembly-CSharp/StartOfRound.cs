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

    /// <summary>The round's start: the players' voices get their effects.</summary>
    public void Start() => UpdatePlayerVoiceEffects();

    /// <summary>The round's end: the players are back from the facility and the outside music stops.</summary>
    public void EndOfGameClientRpc(int bodiesInsured, int daysPlayersSurvived, int connectedPlayersOnServer, int scrapCollectedOnServer)
    {
        foreach (var player in allPlayerScripts) if (player != null) player.isInsideFactory = false;
        SoundManager.Instance.playingOutsideMusic = false;
    }

    /// <summary>The next level is loading: the planet shows the ship landing.</summary>
    public void ResetPlayersLoadedValueClientRpc(bool landingShip = false)
    {
        if (currentPlanetAnimator != null) currentPlanetAnimator.SetBool("landing", landingShip);
    }

    /// <summary>Points each player at the voice playback object under it.</summary>
    public void RefreshPlayerVoicePlaybackObjects()
    {
        foreach (var player in allPlayerScripts)
            if (player != null) player.currentVoiceChatIngameSettings = player.GetComponentInChildren<PlayerVoiceIngameSettings>();
    }

    /// <summary>Muffles the voice of each player who is underwater or muffled by an enemy.</summary>
    public void UpdatePlayerVoiceEffects()
    {
        foreach (var player in allPlayerScripts)
        {
            var occlude = player?.currentVoiceChatIngameSettings?.voiceAudio?.GetComponent<OccludeAudio>();
            if (occlude == null) continue;
            occlude.overridingLowPass = player.isUnderwater || player.voiceMuffledByEnemy;
            if (occlude.overridingLowPass) occlude.lowPassOverride = 600f;
        }
    }
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

public class Item : ScriptableObject
{
    public GameObject spawnPrefab;
}

using System.Collections.Generic;
using GameNetcodeStuff;
using RalreTix.Components;
using RalreTix.Scripts;
using Unity.Netcode;
using UnityEngine;

namespace Tests;

/// <summary>
/// Builds players and vehicles in the booted stand-in game, as the game and a vehicle mod's prefab would, and
/// destroys them again. Use it only inside tests of the "Host" collection (after the host has patched the game).
/// </summary>
public static class Scene
{
    private static readonly List<GameObject> made = [];

    /// <summary>A player with a 1x2x1 collider at position; the local one is GameNetworkManager's local player (owner),
    /// the others belong to client id + 1. Each is put in StartOfRound.allPlayerScripts at index id.</summary>
    public static PlayerControllerB Player(int id, bool local, Vector3 position = default)
    {
        var body = Make("Player" + id);
        body.transform.position = position;
        body.AddComponent<NetworkObject>().OwnerClientId = local ? 0ul : (ulong)id + 1;
        body.AddComponent<Collider>().size = new Vector3(1f, 2f, 1f);
        var player = body.AddComponent<PlayerControllerB>();
        player.playerClientId = (ulong)id;
        player.isPlayerControlled = true;
        player.thisPlayerBody = body.transform;
        player.playersManager = StartOfRound.Instance;
        player.gameplayCamera = Child(body, "Camera").AddComponent<Camera>();
        player.gameplayCamera.transform.localPosition = new Vector3(0f, 1.5f, 0f);
        player.playerBodyAnimator = Child(body, "Body").AddComponent<Animator>();
        player.playerBodyAnimator.runtimeAnimatorController = new RuntimeAnimatorController();
        player.playerModelArmsMetarig = Child(Child(body, "ArmsParent"), "ArmsMetarig").transform;
        player.localArmsTransform = Child(body, "LocalArms").transform;
        var players = StartOfRound.Instance.allPlayerScripts;
        if (players.Length <= id) System.Array.Resize(ref players, id + 1);
        players[id] = player;
        StartOfRound.Instance.allPlayerScripts = players;
        if (local) GameNetworkManager.Instance.localPlayerController = player;
        return player;
    }

    /// <summary>A vehicle at position with a VehicleManager and an ExtendedPhysicsRegion, and one zone a child
    /// for each entry of zoneSizes, each a trigger box of that size around the vehicle's position.</summary>
    public static VehicleManager Vehicle(Vector3 position, params Vector3[] zoneSizes)
    {
        var root = Make("Vehicle");
        root.transform.position = position;
        var region = root.AddComponent<ExtendedPhysicsRegion>();
        var zones = new ExtendedPlayerZone[zoneSizes.Length];
        for (var i = 0; i < zones.Length; i++)
        {
            var zoneObject = Child(root, "Zone" + i);
            zoneObject.SetActive(false);
            var trigger = zoneObject.AddComponent<Collider>();
            trigger.isTrigger = true;
            trigger.size = zoneSizes[i];
            zones[i] = zoneObject.AddComponent<ExtendedPlayerZone>();
            zones[i].physicsRegion = region;
            zones[i].vehicleTransform = root.transform;
            zones[i].physicsCollider = trigger;
            zones[i].unsetInZoneWhileSeated = true;
        }
        root.SetActive(false);
        var manager = root.AddComponent<VehicleManager>();
        manager.physicsRegion = region;
        manager.playerZones = zones;
        foreach (var zone in zones) zone.vehicleManager = manager;
        foreach (var zone in zones) zone.gameObject.SetActive(true);
        root.SetActive(true);
        return manager;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    public static GameObject Make(string name)
    {
        var gameObject = new GameObject(name);
        made.Add(gameObject);
        return gameObject;
    }

    /// <summary>Steps the given number of frames of deltaTime seconds.</summary>
    public static void Step(int frames = 1, float deltaTime = 0.02f)
    {
        for (var i = 0; i < frames; i++) Frame.Step(deltaTime);
    }

    /// <summary>Destroys what the tests made and forgets the players.</summary>
    public static void Clear()
    {
        foreach (var gameObject in made) Object.Destroy(gameObject);
        made.Clear();
        StartOfRound.Instance.allPlayerScripts = [];
        GameNetworkManager.Instance.localPlayerController = null;
    }
}

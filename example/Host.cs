using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Preloader;
using Unity.Netcode;
using UnityEngine;

namespace Example;

/// <summary>
/// Stand-in for the host's part of starting the game (what Unity and BepInEx's entry point do): the preloader,
/// the chainloader, then the stand-in game. The example and the tests both start through Boot.
/// </summary>
public static class Host
{
    public static void Boot(string gameRoot)
    {
        Paths.GameRootPath = gameRoot;
        Preloader.Run();
        Chainloader.Start();
        StartGame();
    }

    // Kept out of Boot so the game's assembly loads only when this runs, after the preloader has patched it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void StartGame()
    {
        // The host is the server, listening for clients.
        var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        network.IsServer = network.IsListening = true;
        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
        new GameObject("HUDManager").AddComponent<HUDManager>();
        // GameNetworkManager starts in the first frame, before the ship's round manager wakes.
        Frame.Step(0.02f);
        new GameObject("StartOfRound").AddComponent<StartOfRound>();
        for (var i = 0; i < 5; i++) Frame.Step(0.02f);
    }
}

/*
 * After GameNetworkManager.Start runs, initializes RalreTix networking, so it is set up once the
 * game's network manager exists.
 */
using HarmonyLib;
using RalreTix.Networking;

namespace RalreTix.Patches;

[HarmonyPatch]
public static class GameNetworkManagerPatches
{
    [HarmonyPatch(typeof(GameNetworkManager), nameof(GameNetworkManager.Start))]
    [HarmonyPostfix]
    private static void GameNetworkManager_Post_Start(GameNetworkManager __instance)
    {
        RalreTixNetworker.Init();
    }

}

/*
 * Stops helmet condensation from building, after the game's own drops routine runs, whenever the
 * local player is in a zone flagged to hide rain effects.
 */
using System.Reflection.Emit;
using GameNetcodeStuff;
using UnityEngine;
using HarmonyLib;
using RalreTix.Interfaces;

namespace RalreTix.Patches;

[HarmonyPatch]
public static class HUDManagerPatches
{
    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.HelmetCondensationDrops))]
    [HarmonyPostfix]
    private static void HUDManager_Post_HelmetCondensationDrops(HUDManager __instance)
    {
        PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;

        // Without IPlayerManager or a current zone, the game's value is kept.
        if (player is not IPlayerManager pManager || pManager.CurrentPlayerZone == null || !pManager.CurrentPlayerZone.hideRainEffects)
            return;

        __instance.increaseHelmetCondensation = false;
    }
}

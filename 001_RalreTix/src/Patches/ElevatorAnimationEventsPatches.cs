/*
 * Before the elevator reports it is fully running, copies the current physics region's
 * saveLocalPlayerInOrbit onto the local player's isInElevator flag. Players that aren't an
 * IPlayerManager, or that have no region, are left untouched.
 */
using GameNetcodeStuff;
using HarmonyLib;
using RalreTix.Interfaces;

namespace RalreTix.Patches;

[HarmonyPatch]
public static class ElevatorAnimationEventsPatches
{
    [HarmonyPatch(typeof(ElevatorAnimationEvents), nameof(ElevatorAnimationEvents.ElevatorFullyRunning))]
    [HarmonyPrefix]
    private static void ElevatorAnimationEvents_Pre_ElevatorFullyRunning()
    {
        PlayerControllerB playerController = GameNetworkManager.Instance.localPlayerController;
        if(playerController is not IPlayerManager playerManager || playerManager.CurrentPlayerPhysicsRegion == null)
            return;
        
        playerController.isInElevator = playerManager.CurrentPlayerPhysicsRegion.saveLocalPlayerInOrbit;
    }
}

/*
 * Holds a vehicle's physics region and player zones and numbers the zones by array index. It lets
 * any client broadcast, by that index, which zone a player is in.
 */
using GameNetcodeStuff;
using RalreTix.Components;
using RalreTix.Interfaces;
using Unity.Netcode;
using UnityEngine;

namespace RalreTix.Scripts;

public class VehicleManager : NetworkBehaviour
{
    public ExtendedPhysicsRegion physicsRegion;

    public ExtendedPlayerZone[] playerZones;

    public void OnEnable()
    {
        // Each zone's id is its array index, the number UpdateCurrentPlayerZoneRpc receives; null
        // entries are logged and skipped.
        for(int i = 0; i < playerZones.Length; i++)
        {
            if (playerZones[i] == null)
            {
                Plugin.LogError($"The zone at index; {i} was null when trying to assign zone ids!");
                continue;
            }
            playerZones[i].zoneId = i;
        }
    }

    [Rpc(SendTo.Everyone, RequireOwnership = false)]
    public void UpdateCurrentPlayerZoneRpc(NetworkBehaviourReference playerNetObjRef, int zoneId)
    {
        if (!playerNetObjRef.TryGet(out PlayerControllerB player))
        {
            Plugin.LogError("UpdateCurrentPlayerZoneRpc failed to find player reference from network behaviour!");
            return;
        }

        if(player is not IPlayerManager playerManager)
            return;

        // An id of -1 clears both the current and the synced zone. Other ids must index a non-null
        // zone, or the call logs and changes nothing. With three zones, id 2 selects
        // playerZones[2].
        if (zoneId == -1)
        {
            playerManager.CurrentPlayerZone = null;
            playerManager.SyncedPlayerZone = null;
            return;
        }
        
        if (playerZones == null || zoneId < 0 || zoneId >= playerZones.Length)
        {
            Plugin.LogError($"The zone id; {zoneId} is out of range of the zone array!");
            return;
        }
        
        ExtendedPlayerZone playerZone = playerZones[zoneId];
        if (playerZone == null)
        {
            Plugin.LogError("The zone to set was null in the array!");
            return;
        }

        playerManager.CurrentPlayerZone = playerZone;
        playerManager.SyncedPlayerZone = playerZone;
    }
}

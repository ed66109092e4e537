/*
 * Checks how players are tied to a vehicle: its physics region follows a player's physicsParent,
 * zones follow the local player's position and their seated rules, the region rotates and poses
 * riders, and zones and regions shelter from rain and from the ship leaving. Each test builds its
 * scene with Scene helpers and reads player state through IPlayerManager. ZonesTrackTheLocalPlayer
 * patches UpdateCurrentPlayerZoneRpc with the Sent prefix under the id tests.zones, and Dispose
 * removes that patch and clears the scene so nothing carries into the next test.
 */
using System.Collections.Generic;
using System.IO;
using GameNetcodeStuff;
using HarmonyLib;
using RalreTix.Interfaces;
using RalreTix.Scripts;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>Players tied to a vehicle's physics region and zones, their rotation, pose and shelter.</summary>
[Collection(HostCollection.Name)]
public class PhysicsRegionTests(HostFixture host) : System.IDisposable
{
    private static readonly List<int> sent = [];
    /// <summary>
    /// Used as a Harmony prefix: Harmony fills zoneId by parameter name, so it must match the
    /// patched method's parameter name; sent keeps every id in call order.
    /// </summary>
    private static void Sent(int zoneId) => sent.Add(zoneId);

    /// <summary>
    /// ZoneRules reads this log only from the length it had when the test started.
    /// </summary>
    private string LogFile => Path.Combine(host.Root, "BepInEx", "LogOutput.log");

    public void Dispose()
    {
        new Harmony("tests.zones").UnpatchSelf();
        Scene.Clear();
    }

    [Fact]
    public void RegionFollowsParent()
    {
        var local = Scene.Player(0, true, new Vector3(9f, 0f, 0f));
        var remote = Scene.Player(1, false);
        var vehicle = Scene.Vehicle(Vector3.zero);
        var plain = Scene.Make("Plain").transform;
        var l = (IPlayerManager)local;
        var region = vehicle.physicsRegion;

        // One step gives the player the vehicle's region and reparents its transform; clearing
        // physicsParent undoes both.
        local.physicsParent = vehicle.transform;
        Scene.Step();
        Assert.Same(region, l.CurrentPlayerPhysicsRegion);
        Assert.Same(vehicle.transform, local.transform.parent);
        local.physicsParent = null;
        Scene.Step();
        Assert.Null(l.CurrentPlayerPhysicsRegion);
        Assert.Null(local.transform.parent);

        // The step copies the override into physicsParent.
        local.overridePhysicsParent = vehicle.transform;
        Scene.Step();
        Assert.Same(region, l.CurrentPlayerPhysicsRegion);
        Assert.Same(vehicle.transform, local.physicsParent);
        // The RPC clears the region at once, with no step.
        local.RemovePlayerPhysicsParentClientRpc();
        Assert.Null(l.CurrentPlayerPhysicsRegion);

        // A parent without VehicleManager, set or left, keeps the region.
        local.UpdatePlayerPhysicsParentLocal(vehicle.transform, true);
        Assert.Same(region, l.CurrentPlayerPhysicsRegion);
        local.overridePhysicsParent = null;
        local.physicsParent = plain;
        Scene.Step();
        local.physicsParent = null;
        Scene.Step();
        Assert.Same(region, l.CurrentPlayerPhysicsRegion);
        Assert.Null(local.transform.parent);

        // With the region cleared by hand, the local update sets it again with either flag value.
        l.CurrentPlayerPhysicsRegion = null;
        local.UpdatePlayerPhysicsParentLocal(vehicle.transform, false);
        Assert.Same(region, l.CurrentPlayerPhysicsRegion);
        // 100 damage also clears the region, as KillPlayerClientRpc does for the remote player
        // below.
        local.DamagePlayer(100);
        Assert.Null(l.CurrentPlayerPhysicsRegion);

        remote.physicsParent = vehicle.transform;
        Scene.Step();
        Assert.Same(region, ((IPlayerManager)remote).CurrentPlayerPhysicsRegion);
        remote.KillPlayerClientRpc(1, Vector3.zero);
        Assert.Null(((IPlayerManager)remote).CurrentPlayerPhysicsRegion);
    }

    [Fact]
    public void ZonesTrackTheLocalPlayer()
    {
        var harmony = new Harmony("tests.zones");
        harmony.Patch(AccessTools.Method(typeof(VehicleManager), nameof(VehicleManager.UpdateCurrentPlayerZoneRpc)), new HarmonyMethod(typeof(PhysicsRegionTests), nameof(Sent)));
        sent.Clear();
        var local = Scene.Player(0, true, new Vector3(9f, 0f, 0f));
        var l = (IPlayerManager)local;
        // Two 4-wide zones, each reaching 2 either side of its centre; the second is moved 20
        // along z so only the first holds the origin.
        var vehicle = Scene.Vehicle(Vector3.zero, new Vector3(4f, 4f, 4f), new Vector3(4f, 4f, 4f));
        var (zone, other) = (vehicle.playerZones[0], vehicle.playerZones[1]);
        other.transform.localPosition = new Vector3(0f, 0f, 20f);
        zone.otherPlayerZone = other;
        Assert.Equal((0, 1), (zone.zoneId, other.zoneId));

        local.transform.position = Vector3.zero;
        // Within 3 steps zone 0 is sent once and the player gets zone, synced zone, parent and
        // region, while the linked zone's physics collider turns off.
        Scene.Step(3);
        Assert.Equal([0], sent);
        Assert.Same(zone, l.CurrentPlayerZone);
        Assert.Same(zone, l.SyncedPlayerZone);
        Assert.Same(vehicle.transform, local.transform.parent);
        Assert.Same(vehicle.physicsRegion, l.CurrentPlayerPhysicsRegion);
        Assert.False(other.physicsCollider.enabled);

        // At x 9 the player is well outside the zone's -2 to 2, yet it is still in the zone after
        // 12 steps and out after 22, with -1 sent and everything undone.
        local.transform.position = new Vector3(9f, 0f, 0f);
        Scene.Step(12);
        Assert.Same(zone, l.CurrentPlayerZone);
        Scene.Step(10);
        Assert.Equal([0, -1], sent);
        Assert.Null(l.CurrentPlayerZone);
        Assert.Null(l.SyncedPlayerZone);
        Assert.Null(l.CurrentPlayerPhysicsRegion);
        Assert.Null(local.transform.parent);
        Assert.True(other.physicsCollider.enabled);
    }

    [Fact]
    public void ZoneRules()
    {
        var local = Scene.Player(0, true);
        var l = (IPlayerManager)local;
        var vehicle = Scene.Vehicle(Vector3.zero, new Vector3(4f, 4f, 4f));
        var zone = vehicle.playerZones[0];
        var start = File.ReadAllText(LogFile).Length;

        // Seated: unsetInZoneWhileSeated keeps the player out though inside the trigger; setInZoneWhileSeated puts it in though outside.
        local.overridePhysicsParent = vehicle.transform;
        Scene.Step(3);
        Assert.Null(l.CurrentPlayerZone);
        (zone.setInZoneWhileSeated, zone.unsetInZoneWhileSeated) = (true, false);
        local.transform.position = new Vector3(9f, 0f, 0f);
        Scene.Step();
        Assert.Same(zone, l.CurrentPlayerZone);
        // Re-enabling the zone turns both-on or both-off into set off and unset on, logging a
        // warning for each.
        foreach (var both in new[] { true, false })
        {
            (zone.setInZoneWhileSeated, zone.unsetInZoneWhileSeated) = (both, both);
            zone.enabled = false;
            zone.enabled = true;
            Assert.Equal((false, true), (zone.setInZoneWhileSeated, zone.unsetInZoneWhileSeated));
        }

        // Id 1 is out of range with one zone; with a null at index 1 it is reported null instead,
        // and the player keeps its zone.
        vehicle.UpdateCurrentPlayerZoneRpc(local, 1);
        vehicle.playerZones = [zone, null];
        vehicle.UpdateCurrentPlayerZoneRpc(local, 1);
        Assert.Same(zone, l.CurrentPlayerZone);
        // Re-enabling the vehicle reports the null entry at index 1.
        vehicle.enabled = false;
        vehicle.enabled = true;
        var log = File.ReadAllText(LogFile)[start..];
        foreach (var line in new[] { "'Set in zone' and 'Unset in zone' are set simulteanously!", "'Set in zone' and 'Unset in zone' are unset simulteanously!",
            "The zone id; 1 is out of range of the zone array!", "The zone to set was null in the array!", "The zone at index; 1 was null" })
            Assert.Contains(line, log);
        // Exactly two fallback messages across all the steps above.
        Assert.Equal(2, log.Split("Fallback to set behaviour").Length - 1);
    }

    [Fact]
    public void RotationPoseAndForces()
    {
        // Equal within 0.01, angles modulo 360.
        System.Action<Vector3, Vector3> Near = (expected, actual) => Assert.All(new[] { actual.x - expected.x, actual.y - expected.y, actual.z - expected.z },
            d => Assert.True(System.MathF.Abs(d - 360f * System.MathF.Round(d / 360f)) < 0.01f, $"{expected} != {actual}"));
        var local = Scene.Player(0, true);
        var remote = Scene.Player(1, false);
        var vehicle = Scene.Vehicle(Vector3.zero);
        vehicle.transform.eulerAngles = new Vector3(10f, 30f, 0f);
        vehicle.physicsRegion.useGlobalRot = true;
        local.physicsParent = remote.physicsParent = vehicle.transform;
        Scene.Step();
        local.transform.eulerAngles = new Vector3(20f, 50f, 0f);
        remote.targetYRot = 90f;
        // With useGlobalRot the local player keeps world yaw 50 but loses its pitch, and the
        // remote one ends at world yaw -90.
        Scene.Step(100);
        Near(new Vector3(0f, 50f, 0f), local.transform.eulerAngles);
        Near(new Vector3(0f, -90f, 0f), remote.transform.eulerAngles);
        vehicle.physicsRegion.useGlobalRot = false;
        // Without it angles are relative to the vehicle: local yaw 50 minus the vehicle's 30 gives
        // 20, and the remote's local yaw matches targetYRot 90.
        Scene.Step(100);
        Near(new Vector3(0f, 90f, 0f), remote.transform.localEulerAngles);
        Near(new Vector3(0f, 20f, 0f), local.transform.localEulerAngles);

        local.inVehicleAnimation = remote.inVehicleAnimation = true;
        local.externalForces = remote.externalForces = local.externalForceAutoFade = new Vector3(5f, 0f, 0f);
        // In a vehicle animation the local player's forces fade within 2 steps while the remote's
        // stay at 5, and the local body, arms and metarig take the posed values below.
        Scene.Step(2);
        Assert.True(local.externalForces.x < 5f && local.externalForceAutoFade.x < 5f);
        Assert.Equal(5f, remote.externalForces.x);
        Near(new Vector3(-90f, 0f, 0f), local.playerBodyAnimator.transform.localRotation.eulerAngles);
        Near(new Vector3(0f, -0.008f, -0.43f), local.localArmsTransform.localPosition);
        Near(new Vector3(-90f, 0f, 0f), local.playerModelArmsMetarig.localRotation.eulerAngles);
    }

    [Fact]
    public void Shelter()
    {
        var local = Scene.Player(0, true);
        var l = (IPlayerManager)local;
        var vehicle = Scene.Vehicle(Vector3.zero, Vector3.one);
        var hud = Scene.Make("HUD").AddComponent<HUDManager>();
        var ship = Scene.Make("Ship").AddComponent<ElevatorAnimationEvents>();

        // The zone hides rain by default, which stops helmet condensation; with hideRainEffects
        // off it comes back.
        l.CurrentPlayerZone = vehicle.playerZones[0];
        hud.HelmetCondensationDrops();
        Assert.False(hud.increaseHelmetCondensation);
        vehicle.playerZones[0].hideRainEffects = false;
        hud.HelmetCondensationDrops();
        Assert.True(hud.increaseHelmetCondensation);

        // Already in the elevator, the player is left there when it has no region.
        local.isInElevator = true;
        ship.ElevatorFullyRunning();
        Assert.True(local.isInElevator);
        l.CurrentPlayerPhysicsRegion = vehicle.physicsRegion;
        // With saveLocalPlayerInOrbit a player outside the elevator is moved in and survives;
        // without it the same call leaves the player out, dead and without a region.
        vehicle.physicsRegion.saveLocalPlayerInOrbit = true;
        local.isInElevator = false;
        ship.ElevatorFullyRunning();
        Assert.True(local.isInElevator && !local.isPlayerDead);
        vehicle.physicsRegion.saveLocalPlayerInOrbit = false;
        ship.ElevatorFullyRunning();
        Assert.True(!local.isInElevator && local.isPlayerDead);
        Assert.Null(l.CurrentPlayerPhysicsRegion);
    }
}

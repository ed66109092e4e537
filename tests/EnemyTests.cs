/*
 * Checks that enemy contact, the giant's grab, the worm's bite, the bush wolf's targeting and
 * dragging, and landmine knockback all spare a player in an enclosed vehicle zone, and that the
 * kiwi's navigation counts a rider as in the truck. Rider.Make gives every test the same protected
 * local player, and the tests flip isEnclosedZone on its zone to compare protected and exposed
 * outcomes. The landmine case is replayed through GameRoot with CruiserImproved present, where
 * RalreTix must skip its own landmine patch. Dispose clears the scene after each test.
 */
using System;
using System.IO;
using GameNetcodeStuff;
using RalreTix.Interfaces;
using RalreTix.Scripts;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>A vehicle at the origin with one 4-wide zone, and the local player at (1, 0, 0) in it: protected while the zone is enclosed.</summary>
public static class Rider
{
    public static readonly Vector3 Position = new Vector3(1f, 0f, 0f);

    public static (PlayerControllerB, ExtendedPlayerZone) Make()
    {
        var vehicle = Scene.Vehicle(Vector3.zero, new Vector3(4f, 4f, 4f));
        var player = Scene.Player(0, true, Position);
        // After 30 steps the player must already be in the zone, so each test starts from a rider
        // the zone has registered.
        Scene.Step(30);
        Assert.Same(vehicle.playerZones[0], ((IPlayerManager)player).CurrentPlayerZone);
        return (player, vehicle.playerZones[0]);
    }

    /// <summary>Whether a blast 5 from the player knocks it back.</summary>
    public static bool KnockedBack(PlayerControllerB player)
    {
        // Cleared first so any force afterwards comes from this blast, 5 units along z with
        // physicsForce 10.
        player.externalForces = Vector3.zero;
        Landmine.SpawnExplosion(player.transform.position + new Vector3(0f, 0f, 5f), physicsForce: 10f);
        return player.externalForces != Vector3.zero;
    }
}

/// <summary>Enemies and landmine blasts leave players whom their vehicle protects alone.</summary>
[Collection(HostCollection.Name)]
public class EnemyTests : IDisposable
{
    public void Dispose() => Scene.Clear();

    [Fact]
    public void ContactSparesProtected()
    {
        var types = new[] { typeof(MouthDogAI), typeof(PumaAI), typeof(RadMechAI), typeof(RedLocustBees), typeof(MaskedPlayerEnemy), typeof(ForestGiantAI), typeof(GiantKiwiAI), typeof(BaboonBirdAI) };
        var enemies = Array.ConvertAll(types, type => (EnemyAI)Scene.Make(type.Name).AddComponent(type));
        var (player, zone) = Rider.Make();
        var collider = player.GetComponent<Collider>();
        var rock = Scene.Make("Rock").AddComponent<Collider>();
        foreach (var enemy in enemies)
        {
            // A collision with a non-player collider comes first; nothing is asserted about it
            // beyond not throwing.
            enemy.OnCollideWithPlayer(rock);
            // Full health each round, so the open-zone hit must cost this particular enemy some of
            // it.
            player.health = 100;
            zone.isEnclosedZone = false;
            enemy.OnCollideWithPlayer(collider);
            Assert.True(player.health < 100, enemy.name);
            // Enclosed again: a second contact must leave health where the open hit left it.
            zone.isEnclosedZone = true;
            var health = player.health;
            enemy.OnCollideWithPlayer(collider);
            Assert.Equal(health, player.health);
            if (enemy is GiantKiwiAI kiwi) Assert.Equal(0.2f, kiwi.timeSinceHittingPlayer);
        }
    }

    [Fact]
    public void GiantAndWormSpareProtected()
    {
        var giant = Scene.Make("Giant").AddComponent<ForestGiantAI>();
        var worm = Scene.Make("Worm").AddComponent<SandWormAI>();
        var (player, zone) = Rider.Make();
        giant.AnimationEventA();
        // Enclosed runs first, so the worm's bite finds the player at 100 health; the open round
        // then expects the grab and health 0.
        foreach (var enclosed in new[] { true, false })
        {
            zone.isEnclosedZone = enclosed;
            giant.reachingFor = player.GetComponent<Collider>();
            giant.AnimationEventA();
            Assert.Equal(enclosed ? null : player, giant.holdingPlayer);
            worm.EatPlayer(player);
            Assert.Equal(enclosed ? 100 : 0, player.health);
        }
    }

    [Fact]
    public void BushWolfCantReachProtected()
    {
        var wolf = Scene.Make("Wolf").AddComponent<BushWolfEnemy>();
        var (player, zone) = Rider.Make();
        foreach (var enclosed in new[] { false, true })
        {
            zone.isEnclosedZone = enclosed;
            wolf.targetPlayer = player;
            Scene.Step();
            Assert.Equal(enclosed ? null : player, wolf.targetPlayer);
        }
        (wolf.targetPlayer, wolf.dragging, wolf.draggingPlayer, player.inSpecialInteractAnimation) = (player, true, player, true);
        Scene.Step();
        Assert.False(wolf.dragging);
        Assert.True(player.inSpecialInteractAnimation);
    }

    [Fact]
    public void KiwiChasesIntoVehicle()
    {
        Scene.Make("RoundManager").AddComponent<RoundManager>();
        var kiwi = Scene.Make("Kiwi").AddComponent<GiantKiwiAI>();
        kiwi.transform.position = new Vector3(5f, 0f, 0f);
        var (player, zone) = Rider.Make();
        zone.vehicleManager.gameObject.AddComponent<VehicleController>();
        var walker = Scene.Player(1, false, new Vector3(0f, 0f, 9f));
        // Each case presets targetPlayerIsInTruck to the opposite of what it should become, so the
        // assert proves the call wrote it; with no target, the destination stays at the rider's
        // spot from the first case.
        foreach (var (target, inTruck, destination) in new[] { (player, true, Rider.Position), (null, false, Rider.Position), (walker, false, walker.transform.position) })
        {
            kiwi.targetPlayer = target;
            kiwi.targetPlayerIsInTruck = !inTruck;
            kiwi.NavigateTowardsTargetPlayer();
            Assert.Equal(inTruck, kiwi.targetPlayerIsInTruck);
            Assert.Equal(destination, kiwi.destination);
        }
    }

    [Fact]
    public void LandmineSparesProtected()
    {
        var (player, zone) = Rider.Make();
        Assert.False(Rider.KnockedBack(player));
        zone.isEnclosedZone = false;
        Assert.True(Rider.KnockedBack(player));
    }

    [Fact]
    public void CruiserImprovedTakesLandmine()
    {
        var root = GameRoot.Prepare("RalreTix", "CruiserImproved");
        Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config"));
        // Turns on debug logging so the run writes the skip message asserted below.
        File.WriteAllText(Path.Combine(root, "BepInEx", "config", "quaremex.ralretix.cfg"), "[Debug]\nDebug-Logging = true\n");
        var log = GameRoot.RunExample(root);
        Assert.Contains("Skipping Landmine transpiler as CruiserImproved is present", log);
        // Replays the knockback checks inside the prepared game root, with both plugins loaded.
        GameRoot.RunScenario(CruiserImprovedKnockback, "RalreTix", "CruiserImproved");
    }

    /// <summary>RalreTix answers for a player in a region (its parent, CruiserImproved's rule, aside); CruiserImproved for any other.</summary>
    public static void CruiserImprovedKnockback()
    {
        var (player, zone) = Rider.Make();
        Assert.False(Rider.KnockedBack(player));
        zone.isEnclosedZone = false;
        Assert.True(Rider.KnockedBack(player));
        var other = Scene.Player(1, false, new Vector3(20f, 0f, 0f));
        // A player far from the vehicle whose physicsParent is a plain object must still be
        // spared.
        other.physicsParent = Scene.Make("Car").transform;
        Assert.False(Rider.KnockedBack(other));
    }
}

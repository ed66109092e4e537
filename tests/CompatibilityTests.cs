using System;
using GameNetcodeStuff;
using HarmonyLib;
using JLL.Components;
using RalreTix.Interfaces;
using RalreTix.Scripts;
using UnityEngine;
using VoxxWeatherPlugin.Patches;
using VoxxWeatherPlugin.Utils;
using VoxxWeatherPlugin.Weathers;
using Woecust.ImmersiveVisor;
using Xunit;

namespace Tests;

/// <summary>RalreTix's patches of JLL, LethalElements and ImmersiveVisor, in the booted host.</summary>
[Collection(HostCollection.Name)]
public class CompatibilityTests : IDisposable
{
    public void Dispose() => Scene.Clear();

    [Fact]
    public void FansAndAcidRainSpareZones()
    {
        var (local, _) = Ride.InZone();
        var other = Scene.Player(1, false, new Vector3(10f, 0f, 0f));
        var inShip = Scene.Player(2, false, new Vector3(20f, 0f, 0f));
        inShip.isInHangarShipRoom = true;
        var acid = Scene.Child(Scene.Child(Scene.Make("AcidRainFinal(Clone)"), "AcidRainTimer"), "AcidAnimCont");
        foreach (var path in new[] { "Rain", "StormyRain" })
        {
            var container = Scene.Child(acid, path + "ParticleContainer");
            var system = Scene.Child(container, "Particle System");
            system.AddComponent<ParticleSystem>();
            Scene.Child(system, "RainHitParticle").AddComponent<ParticleSystem>();
            if (path == "StormyRain") Ride.Trigger(Scene.Child(container, "HurtZone")).AddComponent<DamageTrigger>();
        }
        // The game's Awake runs again, as when the ship loads, and RalreTix remembers the acid rain's hurt zone.
        StartOfRound.Instance.Awake();
        Ride.Trigger(Scene.Make("Fan")).AddComponent<JBlowerFan>();
        Ride.Trigger(Scene.Make("Spikes")).AddComponent<DamageTrigger>();
        Scene.Step();
        Assert.Equal(Vector3.zero, local.externalForceAutoFade);
        Assert.Equal(Vector3.zero, inShip.externalForceAutoFade);
        Assert.NotEqual(Vector3.zero, other.externalForceAutoFade);
        Assert.Equal([90, 80, 80], new[] { local.health, other.health, inShip.health });
    }

    [Fact]
    public void BlizzardWindInRegions()
    {
        var (player, zone) = Ride.InZone();
        var region = zone.physicsRegion;
        region.coolsPlayer = true;
        region.heatTransferRate = 2f;
        region.acceleratedHeatTransferRate = 3f;
        var blizzard = Scene.Make("Blizzard").AddComponent<BlizzardWeather>();
        blizzard.isLocalPlayerInWind = true;
        blizzard.windDirection = new Vector3(1f, 0f, 0f);
        blizzard.windForce = 5f;
        Vector3 Blow(bool enclosed, bool elevator)
        {
            zone.isEnclosedZone = enclosed;
            player.isInElevator = elevator;
            player.externalForces = Vector3.zero;
            blizzard.isPlayerInBlizzard = enclosed || elevator; // the opposite of what a region leaves
            (PlayerEffectsManager.heatTransferRate, PlayerEffectsManager.isInColdZone) = (9f, false);
            Scene.Step();
            return player.externalForces;
        }

        // Sheltered: the region's rate, accelerated as it cools, and no blizzard whatever the wind.
        Assert.Equal(Vector3.zero, Blow(true, false));
        Assert.Equal((3f, false), (PlayerEffectsManager.heatTransferRate, blizzard.isPlayerInBlizzard));
        region.coolsPlayer = false;
        Blow(true, false);
        Assert.Equal(2f, PlayerEffectsManager.heatTransferRate);
        // Unsheltered: rate 1 and the wind where it is allowed; the blizzard's own code is skipped (it never sets the cold zone).
        Assert.Equal(new Vector3(5f, 0f, 0f), Blow(false, false));
        Assert.Equal((1f, true, false), (PlayerEffectsManager.heatTransferRate, blizzard.isPlayerInBlizzard, PlayerEffectsManager.isInColdZone));
        Assert.Equal(Vector3.zero, Blow(false, true));
        Assert.False(blizzard.isPlayerInBlizzard);
        // No region: the blizzard's own code (which ignores elevators) runs.
        ((IPlayerManager)player).CurrentPlayerPhysicsRegion = null;
        Assert.Equal(new Vector3(5f, 0f, 0f), Blow(false, true));
        Assert.Equal((9f, true), (PlayerEffectsManager.heatTransferRate, PlayerEffectsManager.isInColdZone));

        // SetColdZoneState: a heating region takes the player out of the cold zone, a cooling one puts it in.
        ((IPlayerManager)player).CurrentPlayerPhysicsRegion = region;
        zone.isEnclosedZone = true;
        (region.heatsPlayer, blizzard.isPlayerInBlizzard) = (true, true);
        blizzard.SetColdZoneState();
        Assert.False(PlayerEffectsManager.isInColdZone);
        (region.heatsPlayer, region.coolsPlayer, blizzard.isPlayerInBlizzard) = (false, true, false);
        blizzard.SetColdZoneState();
        Assert.True(PlayerEffectsManager.isInColdZone);
    }

    [Fact]
    public void HeatwaveInRegions()
    {
        var (player, zone) = Ride.InZone();
        var region = zone.physicsRegion;
        (region.heatTransferRate, region.acceleratedHeatTransferRate) = (2f, 3f);

        // Heating stops also when the region cools the player.
        Assert.False(HeatwavePatches.CheckConditionsForHeatingStop(player));
        region.coolsPlayer = true;
        Assert.True(HeatwavePatches.CheckConditionsForHeatingStop(player));

        // A heating region puts the player in the heat zone; none takes one out.
        PlayerEffectsManager.isInHeatZone = true;
        HeatwavePatches.HeatStrokePatchLatePostfix(player);
        Assert.True(PlayerEffectsManager.isInHeatZone);
        PlayerEffectsManager.isInHeatZone = false;
        HeatwavePatches.HeatStrokePatchLatePostfix(player);
        Assert.False(PlayerEffectsManager.isInHeatZone);
        region.heatsPlayer = true;
        HeatwavePatches.HeatStrokePatchLatePostfix(player);
        Assert.True(PlayerEffectsManager.isInHeatZone);

        // Heating never pauses in a region, unless an earlier prefix has already answered.
        player.isInsideFactory = true;
        Assert.False(HeatwavePatches.CheckConditionsForHeatingPause(player));
        var pause = AccessTools.Method(typeof(HeatwavePatches), nameof(HeatwavePatches.CheckConditionsForHeatingPause));
        var harmony = new Harmony("tests.heatwave");
        harmony.Patch(pause, new HarmonyMethod(typeof(Ride), nameof(Ride.Answer)) { priority = Priority.First });
        var answered = HeatwavePatches.CheckConditionsForHeatingPause(player);
        harmony.Unpatch(pause, HarmonyPatchType.Prefix, harmony.Id);
        Assert.True(answered);

        // During an active heatwave the rate is the region's: accelerated when it heats (the heat stroke's heating), plain
        // when it only cools.
        var heatwave = Scene.Make("Heatwave").AddComponent<HeatwaveWeather>();
        var effects = player.gameObject.AddComponent<PlayerEffectsManager>();
        float Rate(bool active, bool heats, bool cools, bool stroke = true)
        {
            (heatwave.IsActive, region.heatsPlayer, region.coolsPlayer) = (active, heats, cools);
            PlayerEffectsManager.heatTransferRate = 9f;
            if (stroke) HeatwavePatches.HeatStrokePatchLatePostfix(player);
            else effects.SetPlayerTemperature(1f);
            return PlayerEffectsManager.heatTransferRate;
        }
        Assert.Equal([3f, 2f, 9f, 9f], new[] { Rate(true, true, false), Rate(true, false, true, false), Rate(true, false, false), Rate(false, true, false) });
        ((IPlayerManager)player).CurrentPlayerPhysicsRegion = null;
        Assert.True(HeatwavePatches.CheckConditionsForHeatingPause(player));
        Assert.Equal(9f, Rate(true, true, false));
    }

    [Fact]
    public void VisorSeesNoRainInZones()
    {
        var (_, zone) = Ride.InZone();
        var visor = Scene.Make("Visor").AddComponent<VisorRainState>();
        Assert.True(visor.LineCastForCeiling());
        zone.hideRainEffects = false;
        Assert.False(visor.LineCastForCeiling());
        Scene.Make("Roof").AddComponent<Collider>().transform.position = new Vector3(0f, 5f, 0f);
        Assert.True(visor.LineCastForCeiling());
    }
}

/// <summary>Scene pieces for the compatibility tests.</summary>
public static class Ride
{
    /// <summary>The local player at the origin, in the enclosed zone of a vehicle (after two frames) and in its region.</summary>
    public static (PlayerControllerB, ExtendedPlayerZone) InZone()
    {
        var player = Scene.Player(0, true);
        var zone = Scene.Vehicle(Vector3.zero, new Vector3(4f, 4f, 4f)).playerZones[0];
        Scene.Step(2);
        Assert.Equal(zone, ((IPlayerManager)player).CurrentPlayerZone);
        return (player, zone);
    }

    /// <summary>A trigger box of 50 around its object, covering the players.</summary>
    public static GameObject Trigger(GameObject gameObject)
    {
        var box = gameObject.AddComponent<Collider>();
        (box.isTrigger, box.size) = (true, new Vector3(50f, 50f, 50f));
        return gameObject;
    }

    /// <summary>A prefix that answers for the original and skips it.</summary>
    public static bool Answer(ref bool __result) => !(__result = true);
}

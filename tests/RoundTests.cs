/*
 * Tests for round start and end, level loading, ship and weather setup, audio mixer routing,
 * crouching and hover tips, all run against a shared host scene. Helpers build object trees from
 * slash-separated paths (At), make drowning players with voice objects, read only the log text
 * written after a mark (Since), and reach fields of RalreTix.Utils.References by reflection (Ref).
 * Each test clears the scene on Dispose, and tests that change shared state, such as the items
 * list, config values or the room mask, restore it themselves. Some tests end by passing a second
 * check with a list of names to GameRoot.RunScenario, and that check expects different behaviour
 * from the main test.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using GameNetcodeStuff;
using HarmonyLib;
using JLL.Components;
using RalreTix.Compatibility;
using RalreTix.Scripts;
using RalreTix.Utils;
using UnityEngine;
using UnityEngine.Audio;
using static LevelWeatherType;
using static UnityEngine.ParticleSystemOverlapAction;
using Xunit;

namespace Tests;

/// <summary>The round's start, end and level loading, the ship and weather, audio, crouching and hover tips.</summary>
[Collection(HostCollection.Name)]
public class RoundTests : IDisposable
{
    /// <summary>
    /// Clearing after every test keeps objects made through At or Scene from turning up in later
    /// tests of the collection.
    /// </summary>
    public void Dispose() => Scene.Clear();

    /// <summary>
    /// The References type is found by its full name, and callers pass null to GetValue and
    /// SetValue, so the fields read here are static.
    /// </summary>
    private static System.Reflection.FieldInfo Ref(string name) => AccessTools.Field(AccessTools.TypeByName("RalreTix.Utils.References"), name);

    /// <summary>
    /// The log length is taken once at the call, and the returned function rereads the file and
    /// gives only the text appended since then.
    /// </summary>
    private static Func<string> Since()
    {
        string Log() => File.ReadAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"));
        var start = Log().Length;
        return () => Log()[start..];
    }

    /// <summary>The object at a path of names from a root, made where missing.</summary>
    private static GameObject At(string path)
    {
        var parts = path.Split('/');
        // Only root objects match the first name. FindObjectsOfTypeAll also returns inactive
        // objects, so the hurricane that Weathers deactivates is still found later. When no root
        // matches, a new one is made.
        var at = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(g => g.name == parts[0] && !g.transform.parent) ?? Scene.Make(parts[0]);
        // Each later name is looked up among the direct children and made when missing, so calling
        // At twice with the same path returns the same object, which the tests rely on.
        foreach (var part in parts.Skip(1)) at = at.transform.Find(part)?.gameObject ?? Scene.Child(at, part);
        return at;
    }

    /// <summary>A player underwater in quicksand and muffled, with a voice object under it, occluded or not.</summary>
    private static PlayerControllerB Drowning(int id, bool occluded)
    {
        var player = Scene.Player(id, id == 0);
        var voice = Scene.Child(player.gameObject, "Voice");
        voice.AddComponent<PlayerVoiceIngameSettings>().voiceAudio = voice.AddComponent<AudioSource>();
        // The occluded voice starts with a 500 low-pass override, so AssertDry can tell that the
        // override was reset to 20000 and switched off.
        if (occluded) { var occlude = voice.AddComponent<OccludeAudio>(); occlude.overridingLowPass = true; occlude.lowPassOverride = 500f; }
        var sand = Scene.Make("Quicksand");
        sand.AddComponent<QuicksandTrigger>();
        player.underwaterCollider = sand.AddComponent<Collider>();
        // All four flags start true so that AssertDry can check each one was cleared.
        player.isUnderwater = player.isFaceUnderwaterOnServer = player.wasUnderwaterLastFrame = player.voiceMuffledByEnemy = true;
        return player;
    }

    private static void AssertDry(PlayerControllerB player)
    {
        var occlude = player.GetComponentInChildren<OccludeAudio>();
        Assert.False(player.isUnderwater || player.isFaceUnderwaterOnServer || player.wasUnderwaterLastFrame || player.voiceMuffledByEnemy || occlude.overridingLowPass);
        Assert.Equal(20000f, occlude.lowPassOverride);
        Assert.Null(player.underwaterCollider);
    }

    private static SoundManager Sound()
    {
        var manager = Scene.Make("SoundManager").AddComponent<SoundManager>();
        // The mixer has a single group, and the AudioMixerFixer test expects that groups[0] ends
        // up stored in References.diageticSFXGroup. Awake is called directly instead of waiting
        // for a scene step.
        manager.diageticMixer = new AudioMixer { groups = [new AudioMixerGroup { name = "Master/SFX" }] };
        manager.Awake();
        return manager;
    }

    [Fact]
    public void RoundStartClearsVoicesAndGivesScanNodesABody()
    {
        // Only player 0, the local player and the one with an occluded voice, is expected to be
        // cleared. Player 1 keeps every flag.
        PlayerControllerB drowning = Drowning(0, true), plain = Drowning(1, false);
        var items = StartOfRound.Instance.allItemsList.itemsList;
        At("Item/Node").AddComponent<ScanNodeProperties>();
        At("Item").AddComponent<GrabbableObject>();
        At("Other/Node").AddComponent<ScanNodeProperties>();
        // The three items are a prefab with a GrabbableObject root and a scan-node child, a prefab
        // with a scan node but no GrabbableObject, and an item with no prefab at all.
        items.AddRange([new Item { spawnPrefab = At("Item") }, new Item { spawnPrefab = At("Other") }, new Item()]);
        // Start runs twice to show that no second Rigidbody is added. The finally block empties
        // the shared items list even when Start throws.
        try { StartOfRound.Instance.Start(); StartOfRound.Instance.Start(); }
        finally { items.Clear(); }
        AssertDry(drowning);
        Assert.True(plain.isUnderwater && plain.voiceMuffledByEnemy && plain.underwaterCollider);
        Assert.True(Assert.Single(At("Item").GetComponentsInChildren<Rigidbody>()).isKinematic);
        // Other's node gets no body because its prefab root has no GrabbableObject.
        Assert.True(At("Item/Node").GetComponent<Rigidbody>() && !At("Other/Node").GetComponent<Rigidbody>());
    }

    [Fact]
    public void RoundEndClearsVoices()
    {
        var player = Drowning(0, true);
        var sound = Sound();
        sound.playingOutsideMusic = true;
        StartOfRound.Instance.EndOfGameClientRpc(0, 1, 1, 0);
        AssertDry(player);
        Assert.False(sound.playingOutsideMusic);
    }

    [Fact]
    public void LevelLoadingBegins()
    {
        var round = StartOfRound.Instance;
        // The loop covers both a null planet animator and a real one. The flag is reset before
        // each pass so each case has to set it on its own.
        foreach (var animator in new[] { null, At("Planet").AddComponent<Animator>() })
        {
            round.beganLoadingNewLevel = false;
            round.currentPlanetAnimator = animator;
            round.ResetPlayersLoadedValueClientRpc(true);
            Assert.True(round.beganLoadingNewLevel);
        }
    }

    /// <summary>
    /// Acid ends with a slash, so appending a child path to it gives a full path.
    /// </summary>
    private const string Hurricane = "HurricaneWeatherRainEffect(Clone)", Acid = "AcidRainFinal(Clone)/AcidRainTimer/AcidAnimCont/";
    private static readonly string[] Rains = [Hurricane + "/Particle System (2)", "ForsakenWeatherRainEffect(Clone)/Particle System",
        Acid + "RainParticleContainer/Particle System", Acid + "StormyRainParticleContainer/Particle System"];

    /// <summary>The custom weathers' particle systems, colliding with layer 0, the hurricane inactive.</summary>
    private static ParticleSystem[] Weathers()
    {
        // Each of the four rain paths gives its own system and a RainHitParticle child, plus the
        // hurricane's SandParticles, for 9 systems in all.
        var systems = Rains.SelectMany(rain => new[] { rain, rain + "/RainHitParticle" }).Append(Hurricane + "/SandParticles")
            .Select(path => At(path).AddComponent<ParticleSystem>()).ToArray();
        // Every system starts colliding with layer 0 only. After Awake the test expects 1 | 1 <<
        // 30, which keeps layer 0 and adds layer 30.
        foreach (var system in systems) { var collision = system.collision; collision.collidesWith = 1; }
        // The hurricane is inactive, yet Awake is still expected to set up its systems.
        At(Hurricane).SetActive(false);
        return systems;
    }

    [Fact]
    public void ShipAndWeatherEffects()
    {
        var trigger = At("Environment/HangarShip/MagnetLever").AddComponent<AnimatedObjectTrigger>();
        var systems = Weathers();
        At(Acid + "StormyRainParticleContainer/HurtZone").AddComponent<DamageTrigger>();
        StartOfRound.Instance.Awake();

        Assert.Same(trigger.gameObject, Ref("magnetLever").GetValue(null));
        Assert.Same(trigger, Ref("magnetTrigger").GetValue(null));
        Assert.Same(At(Acid + "StormyRainParticleContainer/HurtZone"), JLLCompatibility.acidRainTriggerObj);
        // Collision must be on with lifetimeLoss 1, and the trigger module must kill particles on
        // enter, exit and inside, with collider queries disabled.
        Assert.All(systems, system => Assert.True(system.collision is { enabled: true, collidesWith.value: 1 | 1 << 30, lifetimeLoss: 1f } && system.trigger is
            { enabled: true, colliderQueryMode: ParticleSystemColliderQueryMode.Disabled, enter: Kill, exit: Kill, inside: Kill }));

        // Raining while a custom weather's rain emits, else while the game's rain, storm or flood is on.
        var effects = At("TimeOfDay").AddComponent<TimeOfDay>().effects;
        Assert.False(Utilities.IsItRaining());
        foreach (var rain in Rains.Select(path => At(path).GetComponent<ParticleSystem>()))
        {
            rain.isEmitting = true;
            Assert.True(Utilities.IsItRaining());
            rain.isEmitting = false;
        }
        for (var i = 0; i < effects.Length; i++)
        {
            effects[i].effectEnabled = true;
            // The effect index is cast to LevelWeatherType, and only Rainy, Stormy and Flooded
            // count as raining.
            Assert.Equal((LevelWeatherType)i is Rainy or Stormy or Flooded, Utilities.IsItRaining());
            effects[i].effectEnabled = false;
        }

        // A missing lever, trigger or effect is logged.
        Scene.Clear();
        var log = Since();
        UserConfig.EnableDebugLogging.Value = true;
        StartOfRound.Instance.Awake();
        At("Environment/HangarShip/MagnetLever");
        StartOfRound.Instance.Awake();
        // Debug logging is a shared config value, so it is switched back off before asserting.
        UserConfig.EnableDebugLogging.Value = false;
        Assert.All(new[] { "Magnet-lever is null", "Magnet-trigger is null", "Could not find Hurricane", "Could not find Forsaken", "Could not find Acid-Rain" },
            line => Assert.Contains(line, log()));

        GameRoot.RunScenario(WeatherNeedsRegistry, "RalreTix");
    }

    private static void WeatherNeedsRegistry()
    {
        var systems = Weathers();
        StartOfRound.Instance.Awake();
        // When the scenario lists only RalreTix, Awake must leave both modules disabled on every
        // system.
        Assert.DoesNotContain(systems, system => system.collision.enabled || system.trigger.enabled);
    }

    [Fact]
    public void AudioMixerFixerRoutesToTheSfxGroup()
    {
        // The static group is cleared so the first SoundManager's assignment can be seen. The
        // second Sound() call must not replace it with its own group.
        Ref("diageticSFXGroup").SetValue(null, null);
        var group = Sound().diageticMixer.groups[0];
        Sound();
        Assert.Same(group, Ref("diageticSFXGroup").GetValue(null));

        // A vehicle spawned from its prefab with a count of sources, the second one null (a negative count is a null array): its own sources.
        AudioSource[] Fix(int count)
        {
            var prefab = Scene.Make("Vehicle");
            // The prefab is inactive so the fixer never runs on it. It runs only on the instance,
            // after that is parented under Spawned and activated.
            prefab.SetActive(false);
            // With a count of 3, index 1 is null and only sources 0 and 2 exist on the prefab. A
            // negative count gives a null array, and 0 gives an empty one.
            prefab.AddComponent<AudioMixerFixer>().allAudios = count < 0 ? null : Enumerable.Range(0, count).Select(i => i == 1 ? null : prefab.AddComponent<AudioSource>()).ToArray();
            var vehicle = UnityEngine.Object.Instantiate(prefab);
            vehicle.transform.SetParent(Scene.Make("Spawned").transform);
            vehicle.SetActive(true);
            Scene.Step();
            return vehicle.GetComponentsInChildren<AudioSource>();
        }
        var log = Since();
        Assert.All(Fix(3), a => Assert.Same(group, a.outputAudioMixerGroup));
        Assert.Contains("Audio source at index; 1 is null", log());
        Fix(-1);
        Fix(0);
        // Splitting the log on the message gives 3 pieces when it appears twice, once for the null
        // array and once for the empty one.
        Assert.Equal(3, log().Split("Audio array was either null or empty").Length);

        Ref("diageticSFXGroup").SetValue(null, null);
        // With no stored group, the one source keeps no mixer group, and the missing mixer is
        // logged.
        Assert.Null(Fix(1)[0].outputAudioMixerGroup);
        Assert.Contains("Audio mixer is null", log());
    }

    [Fact]
    public void CrouchCeilingUsesItsOwnMask()
    {
        var player = Scene.Player(0, true);
        var ceiling = At("Ceiling");
        ceiling.transform.position = new Vector3(0, 2, 0);
        ceiling.AddComponent<Collider>();
        // Only layer 9 is in collidersAndRoomMask. A ceiling on layer 9 lets the player stand, but
        // on layer 8 it keeps the player crouched, so the stand-up check does not use this mask.
        StartOfRound.Instance.collidersAndRoomMask = 1 << 9;
        foreach (var (layer, blocked) in new[] { (9, false), (8, true) })
        {
            ceiling.layer = layer;
            player.isCrouching = true;
            player.Crouch(false);
            Assert.Equal(blocked, player.isCrouching);
        }
        // The room mask belongs to the shared StartOfRound, so it is reset.
        StartOfRound.Instance.collidersAndRoomMask = 0;
    }

    /// <summary>The hover tip of a local player looking at a prop with the given tag.</summary>
    private static string HoverTip(string tag)
    {
        var player = Scene.Player(0, true);
        var prop = At("Prop");
        // The prop is placed 2 units along z from the gameplay camera.
        prop.transform.position = player.gameplayCamera.transform.position + new Vector3(0, 0, 2);
        prop.AddComponent<Collider>();
        prop.tag = tag;
        player.SetHoverTipAndCurrentInteractTrigger();
        // The scene is cleared before returning, but the cursor tip string has already been set.
        Scene.Clear();
        return player.cursorTip;
    }

    [Fact]
    public void HoverTipsOnlyForPropsAndTriggers()
    {
        Assert.Equal("Prop", HoverTip("PhysicsProp"));
        Assert.Equal("Prop", HoverTip("InteractTrigger"));
        Assert.Equal("", HoverTip("Untagged"));
        // When CruiserImproved is also listed, an untagged prop shows a tip as well.
        GameRoot.RunScenario(GameRuleWithCruiserImproved, "RalreTix", "CruiserImproved");
    }

    private static void GameRuleWithCruiserImproved() => Assert.Equal("Prop", HoverTip("Untagged"));
}

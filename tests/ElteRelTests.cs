/*
 * Checks ElteRel's guards on PlayAudioAnimationEvent: each event must act only when a RoundManager
 * exists and its source and its clip (or a non-empty random array) are present. Acts builds a
 * fully equipped object for each run, takes away at most one piece, invokes the event by
 * reflection and clears the scene afterwards. The fix scenarios run in GameRoot with only the
 * named plug-ins loaded. The remaining checks read Harmony's patch info in the shared host, where
 * RalreTix's transpiler is expected on the wolf.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>ElteRel's audio-event guards, its fixes when RalreTix is absent, and CruiserImproved's postfix.</summary>
[Collection(HostCollection.Name)]
public class ElteRelTests
{
    // Each event, whether it plays on audioToPlayB, and the clip or array that its guard asks for ("" is the source's own clip).
    private static readonly (string method, bool b, string clip)[] Events =
    [
        ("PlayAudio1", false, "audioClip"), ("PlayAudio1RandomClip", false, "randomClips"), ("PlayAudio2RandomClip", true, "randomClips2"),
        ("PlayAudioB1", true, "audioClip"), ("PlayAudio1Oneshot", false, "audioClip"), ("PlayAudio2", false, "audioClip2"),
        ("PlayAudioB2", true, "audioClip2"), ("PlayAudio2Oneshot", false, "audioClip2"), ("PlayAudio3Oneshot", false, "audioClip3"),
        ("StopAudio", false, ""), ("PauseAudio", false, ""), ("PlayAudio1DefaultClip", false, ""), ("PlayAudio1DefaultClipIfNotPlaying", false, "")
    ];

    /// <summary>Runs the event on a fully set-up object and tells whether its source changed state (started or stopped).</summary>
    private static bool Acts((string method, bool b, string clip) e, bool round, object missing)
    {
        var gameObject = Scene.Make("Audio");
        var audio = gameObject.AddComponent<PlayAudioAnimationEvent>();
        audio.audioToPlay = gameObject.AddComponent<AudioSource>();
        audio.audioToPlayB = gameObject.AddComponent<AudioSource>();
        audio.audioClip = new AudioClip();
        audio.audioClip2 = new AudioClip();
        audio.audioClip3 = new AudioClip();
        audio.randomClips = [new AudioClip()];
        audio.randomClips2 = [new AudioClip()];
        var source = e.b ? audio.audioToPlayB : audio.audioToPlay;
        source.clip = new AudioClip();
        // Stop and pause only change state on a playing source, so the source is started first;
        // otherwise they could never count as acting.
        if (e.method is "StopAudio" or "PauseAudio") source.Play();
        // Events that use the source's own clip take the destroyed clip in its place, and keep
        // their clip when missing is null. Named fields get null for a missing clip, and an array,
        // such as the empty one, is written as given.
        if (e.clip == "") source.clip = (AudioClip)missing ?? source.clip;
        else if (missing != null) typeof(PlayAudioAnimationEvent).GetField(e.clip).SetValue(audio, missing is AudioClip ? null : missing);
        var roundManager = round ? Scene.Make("RoundManager").AddComponent<RoundManager>() : null;
        // The result compares before and after, so both a start and a stop count as acting.
        var before = source.isPlaying;
        try
        {
            // Each event takes no arguments, hence the null argument list.
            typeof(PlayAudioAnimationEvent).GetMethod(e.method).Invoke(audio, null);
            return source.isPlaying != before;
        }
        finally
        {
            // Runs even when the event throws, so the next case starts with an empty scene and no
            // RoundManager.
            Object.Destroy(roundManager);
            Scene.Clear();
        }
    }

    [Fact]
    public void AudioEventsRunOnlyInARoundWithTheirSourceAndClip()
    {
        foreach (var e in Events)
        {
            Assert.True(Acts(e, true, null), e.method);
            Assert.False(Acts(e, false, null), e.method + " outside a round");
            // A missing clip (destroyed counts as missing), or an empty array for the random ones.
            var destroyed = new AudioClip();
            Object.Destroy(destroyed);
            // Random events get an empty array, for example randomClips for PlayAudio1RandomClip;
            // every other event gets a destroyed clip.
            Assert.False(Acts(e, true, e.clip.StartsWith("random") ? new AudioClip[0] : destroyed), e.method + " without its clip");
        }
    }

    /// <summary>
    /// Only ElteRel is named, so its own fixes run without RalreTix.
    /// </summary>
    [Fact]
    public void FixesWithoutRalreTix() => GameRoot.RunScenario(FixesScenario, "ElteRel");

    private static void FixesScenario()
    {
        var local = Scene.Player(0, true);
        var other = Scene.Player(1, false);
        var wolf = Scene.Make("Wolf").AddComponent<BushWolfEnemy>();
        // The wolf gives up the player it drags into the ship.
        wolf.dragging = local.inSpecialInteractAnimation = local.isInHangarShipRoom = true;
        wolf.draggingPlayer = wolf.targetPlayer = local;
        // One frame lets the wolf react: it stops dragging, and the player's animation flag is
        // left set.
        Scene.Step();
        Assert.True(!wolf.dragging && local.inSpecialInteractAnimation);

        var seat = Scene.Make("Seat").AddComponent<InteractTrigger>();
        seat.overridePlayerParent = Scene.Make("Car").transform;
        seat.stopAnimationManually = seat.setVehicleAnimation = true;
        // With no player in the trigger, cancelling leaves it as it is.
        seat.lockedPlayer = local.transform;
        seat.CancelLadderAnimation();
        // The locked player stays because no player is in the trigger.
        Assert.Same(local.transform, seat.lockedPlayer);
        seat.lockedPlayer = null;
        // ElteRel's own seating takes over: nothing recorded for the local player, the camera synced for others.
        seat.UpdateUsedByPlayerClientRpc(0);
        Assert.False(seat.isPlayingSpecialAnimation);
        other.gameplayCamera.transform.localEulerAngles = new Vector3(0f, 30f, 0f);
        seat.UpdateUsedByPlayerClientRpc(1);
        Assert.Same(other, seat.playerScriptInSpecialAnimation);
        // The camera's local angles are copied into the synced rotation.
        Assert.Equal(new Vector3(0f, 30f, 0f), other.syncFullCameraRotation);
        Assert.Same(seat.overridePlayerParent, other.overridePhysicsParent);

        HUDManager.Instance.controlTips = ["Use"];
        seat.StopSpecialAnimation();
        // Stopping the special animation also clears the control tips.
        Assert.Empty(HUDManager.Instance.controlTips);
        Assert.Null(seat.playerScriptInSpecialAnimation);
        // Stopping clears the player's parent only while it is the trigger's.
        seat.StopUsingClientRpc(1);
        Assert.Null(other.overridePhysicsParent);
        // A parent that is not the seat's car must survive the second stop.
        other.overridePhysicsParent = local.transform;
        seat.StopUsingClientRpc(1);
        Assert.Same(local.transform, other.overridePhysicsParent);
    }

    [Fact]
    public void WithRalreTixElteRelLeavesTheFixesToIt()
    {
        var wolf = Harmony.GetPatchInfo(AccessTools.Method(typeof(BushWolfEnemy), "CancelReelingPlayerIn"));
        // The wolf's method carries RalreTix's transpiler alone, so ElteRel added none of its own.
        Assert.Equal(["quaremex.ralretix"], wolf.Transpilers.Select(p => p.owner));
        // With RalreTix present, ElteRel's only patches are on PlayAudioAnimationEvent.
        Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains("quaremex.elterel") && m.DeclaringType != typeof(PlayAudioAnimationEvent));
    }

    [Fact]
    public void CruiserImprovedLosesOnlyItsPlacingPostfix() => GameRoot.RunScenario(CruiserImprovedScenario, "ElteRel", "CruiserImproved");

    private static void CruiserImprovedScenario()
    {
        var placing = Harmony.GetPatchInfo(AccessTools.Method(typeof(GameNetcodeStuff.PlayerControllerB), "PlaceGrabbableObject"));
        // The placing postfix is gone, or the method is unpatched altogether.
        Assert.True(placing == null || placing.Postfixes.Count == 0);
        // CruiserImproved's other patches, such as its landmine transpiler, stay.
        Assert.Contains(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains("DiggC.CruiserImproved"));
    }

    [Fact]
    public void JllWithoutRalreTix()
    {
        var log = GameRoot.RunExample(GameRoot.Prepare("JLL", "ElteRel"));
        Assert.Contains("[Debug: ElteRel] CROSS-COMPATIBILITY - JLL detected", log);
        // The combined JLL and RalreTix message is absent because RalreTix is not loaded.
        Assert.DoesNotContain("JLL & RalreTix", log);
    }
}

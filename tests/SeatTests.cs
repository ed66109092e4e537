/*
 * Tests for vehicle seats, seat animation and its release, look-input syncing, the network handler
 * spawn and the vehicle exit and ignition helpers. Seat() builds a vehicle with a seat trigger and
 * VehicleSeatAnimator whose early interact listener puts the local player into the seat, plus a
 * local player with a two-layer body animator and a remote player. Tests drive Interact and client
 * RPCs directly, then step the scene to let timed releases run. Non-public members are reached by
 * reflection, and the networker type is resolved by name. Dispose clears the scene and the two
 * static flags so that a failed test cannot leave the latch set for the next one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography;
using BepInEx;
using RalreTix;
using RalreTix.Interfaces;
using RalreTix.Patches;
using RalreTix.Scripts;
using RalreTix.Utils;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using Param = UnityEngine.AnimatorControllerParameter;

namespace Tests;

/// <summary>Vehicle seats, animation sync, look input, the network handler and the vehicle library.</summary>
[Collection(HostCollection.Name)]
public class SeatTests : IDisposable
{
    /// <summary>
    /// One flag set covers the non-public static Instance property and networkPrefab field, and the
    /// non-public instance RPC methods.
    /// </summary>
    private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public void Dispose()
    {
        Scene.Clear();
        // Both flags are static and shared by every test in the collection.
        InteractTriggerPatches.interactedLastFrame = Utilities.disableAnimationSync = false;
    }

    /// <summary>
    /// Only the log text that act appended is returned.
    /// </summary>
    private static string Logged(Action act)
    {
        var path = Path.Combine(Paths.BepInExRootPath, "LogOutput.log");
        var mark = File.ReadAllText(path).Length;
        act();
        return File.ReadAllText(path)[mark..];
    }

    /// <summary>
    /// Waits in game time, then runs the action. Tests use whether the action ran to tell if a
    /// coroutine was stopped.
    /// </summary>
    private static IEnumerator After(float seconds, Action then)
    {
        yield return new WaitForSeconds(seconds);
        then();
    }

    /// <summary>
    /// The networker type is taken by full name from the Plugin's assembly, and Handler reads its
    /// non-public static Instance property.
    /// </summary>
    private static System.Type Networker => typeof(Plugin).Assembly.GetType("RalreTix.Networking.RalreTixNetworker");

    private static object Handler => Networker.GetProperty("Instance", Hidden).GetValue(null);

    private static GameNetcodeStuff.PlayerControllerB Player(int id) => StartOfRound.Instance.allPlayerScripts[id];

    /// <summary>A seat on a vehicle as a vehicle prefab builds it, the local player 0 (a body animator of two layers)
    /// and a remote player 1, started.</summary>
    private static InteractTrigger Seat(bool manual = false)
    {
        var vehicle = Scene.Vehicle(Vector3.zero);
        var seat = Scene.Child(vehicle.gameObject, "Seat");
        var trigger = seat.AddComponent<InteractTrigger>();
        (trigger.overridePlayerParent, trigger.playerPositionNode, trigger.animationString) = (vehicle.transform, seat.transform, "SA_Sit");
        (trigger.animationWaitTime, trigger.stopAnimationManually, trigger.horizontalClamp) = (0.5f, manual, 60f);
        // These settings are what the asserts check after sitting: the player is parented to the
        // vehicle, looking is clamped to 60, the vehicle animation is used and the held item is
        // hidden.
        trigger.clampLooking = trigger.setVehicleAnimation = trigger.hidePlayerItem = true;
        var animator = seat.AddComponent<VehicleSeatAnimator>();
        animator.seatTrigger = trigger;
        // The seat controller has only the SA_Sit trigger. The player's own controller has
        // animationSpeed, emote and two layers, and standing up must restore all of them.
        animator.playerVehicleAnimator = new() { parameters = [new Param { name = "SA_Sit", type = AnimatorControllerParameterType.Trigger }] };
        // This listener is added before any test adds its own, so the player is seated before
        // those run.
        trigger.onInteractEarly.AddListener(_ => animator.SetLocalPlayerIntoSeat());
        Scene.Player(0, true).playerBodyAnimator.runtimeAnimatorController = new()
        {
            parameters = [new Param { name = "animationSpeed", type = AnimatorControllerParameterType.Float }, new Param { name = "emote", type = AnimatorControllerParameterType.Int }],
            layerCount = 2
        };
        // The remote player is not local and stands at (3, 3, 3).
        Scene.Player(1, false, Vector3.one * 3f);
        // One step lets Start run on the new components.
        Scene.Step();
        return trigger;
    }

    [Fact]
    public void SittingDownAndStandingUp()
    {
        var trigger = Seat();
        var (local, seat) = (Player(0), trigger.GetComponent<VehicleSeatAnimator>());
        var body = local.playerBodyAnimator;
        body.SetFloat("animationSpeed", 1.5f);
        body.SetInteger("emote", 3);
        // Layer 1 is put in state 77 at normalized time 0.25 so that its restoration after
        // standing can be checked.
        body.Play(77, 1, 0.25f);
        var item = Scene.Make("Item").AddComponent<GrabbableObject>();
        (local.isHoldingObject, local.currentlyHeldObjectServer, local.isCrouching) = (true, item, true);
        HUDManager.Instance.controlTips = ["Old"];
        var early = 0;
        trigger.onInteractEarly.AddListener(_ => early++);
        trigger.onInteract.AddListener(_ => early += 10);

        // The second Interact while seated must do nothing. onInteractEarly adds 1 and onInteract
        // adds 10, so a total of 1 means the early event fired once and onInteract never fired.
        trigger.Interact(local.transform);
        trigger.Interact(local.transform);
        Assert.Equal(1, early);
        var parent = trigger.overridePlayerParent;
        // All four parent fields must point at the vehicle transform.
        Assert.All(new[] { local.transform.parent, local.physicsParent, local.lastSyncedPhysicsParent, local.overridePhysicsParent }, p => Assert.Same(parent, p));
        Assert.Same(parent.GetComponent<VehicleManager>().physicsRegion, ((IPlayerManager)local).CurrentPlayerPhysicsRegion);
        Assert.Equal((true, local.transform, local, 0), (trigger.isPlayingSpecialAnimation, trigger.lockedPlayer, trigger.playerScriptInSpecialAnimation, trigger.playerUsingId));
        // The item's meshes are hidden because of hidePlayerItem, and crouching is cancelled.
        Assert.Equal((true, 60f, true, false, false), (local.clampLooking, local.horizontalClamp, local.inVehicleAnimation, item.meshesEnabled, local.isCrouching));
        Assert.True(body.runtimeAnimatorController == seat.playerVehicleAnimator && body.GetBool("SA_Sit"));
        Assert.Empty(HUDManager.Instance.controlTips);

        // After the wait it stands up: the player's controller, parameters and layer states back, each layer reported.
        HUDManager.Instance.controlTips = ["Old"];
        local.isHoldingObject = false;
        // Thirty steps let the seat's timed release run. The tips are reset to Old beforehand to
        // show that standing up clears them again.
        Scene.Step(30);
        Assert.Empty(HUDManager.Instance.controlTips);
        Assert.Equal((false, null, false), (trigger.isPlayingSpecialAnimation, trigger.playerScriptInSpecialAnimation, local.inSpecialInteractAnimation));
        Assert.NotSame(seat.playerVehicleAnimator, body.runtimeAnimatorController);
        Assert.Equal((1.5f, 3, 0.25f), (body.GetFloat("animationSpeed"), body.GetInteger("emote"), body.GetCurrentAnimatorStateInfo(1).normalizedTime));
        // Layer 0's hash is 0 and layer 1's is 77, which was set before sitting.
        Assert.Equal(new[] { 0, 77 }, local.previousAnimationStateHash);
        Assert.False(Utilities.disableAnimationSync || InteractTriggerPatches.interactedLastFrame);

        // A seat without its trigger, or without a local player, logs and releases the latch.
        seat.seatTrigger = null;
        Assert.Contains("No seat found for trigger Seat", Logged(() => trigger.Interact(local.transform)));
        Assert.False(InteractTriggerPatches.interactedLastFrame);
        (seat.seatTrigger, GameNetworkManager.Instance.localPlayerController) = (trigger, null);
        Assert.Contains("No player argument was passed for trigger Seat", Logged(() => trigger.Interact(local.transform)));
        Assert.False(InteractTriggerPatches.interactedLastFrame);
    }

    [Fact]
    public void OtherPlayers()
    {
        var trigger = Seat();
        var (local, remote) = (Player(0), Player(1));
        var item = remote.currentlyHeldObjectServer = Scene.Make("Item").AddComponent<GrabbableObject>();
        remote.gameplayCamera.transform.localEulerAngles = Vector3.one;
        var others = 0;
        trigger.Interact(local.transform);
        // This listener is added after the local player sits, so it counts only the remote
        // takeover.
        trigger.onInteractEarlyOtherClients.AddListener(_ => others++);

        // Another player takes the seat: the local player is kicked off, the rest of the original is replaced.
        trigger.UpdateUsedByPlayerClientRpc(1);
        // When player 1 takes the seat, the local player leaves its animation and animation sync
        // is re-enabled.
        Assert.Equal((1, false, false), (others, local.inSpecialInteractAnimation, Utilities.disableAnimationSync));
        Assert.Equal((true, remote.transform, remote, 1, trigger.overridePlayerParent), (trigger.isPlayingSpecialAnimation, trigger.lockedPlayer, trigger.playerScriptInSpecialAnimation, trigger.playerUsingId, remote.overridePhysicsParent));
        // The remote's full camera rotation is synced from its camera's local angles of (1, 1, 1),
        // and its held item is hidden.
        Assert.Equal((true, Vector3.one, false, true), (remote.inVehicleAnimation, remote.syncFullCameraRotation, item.meshesEnabled, remote.inSpecialInteractAnimation));
        Scene.Step(30);
        Assert.Equal((null, false), (trigger.playerScriptInSpecialAnimation, remote.inSpecialInteractAnimation));

        // StopUsingClientRpc leaves an override parent that isn't the trigger's.
        remote.overridePhysicsParent = trigger.transform;
        // The override is set to the trigger's own transform rather than the vehicle, and
        // StopUsingClientRpc must leave it in place.
        trigger.StopUsingClientRpc(1);
        Assert.Same(trigger.transform, remote.overridePhysicsParent);

        // A seated player is freed once it is no longer controlled and left mid-game.
        trigger.UpdateUsedByPlayerClientRpc(1);
        remote.disconnectedMidGame = true;
        // disconnectedMidGame alone keeps the player seated. The player is freed only once
        // isPlayerControlled is also false.
        Scene.Step();
        Assert.Same(remote, trigger.playerScriptInSpecialAnimation);
        remote.isPlayerControlled = false;
        Scene.Step();
        Assert.Equal((null, null, false), (trigger.playerScriptInSpecialAnimation, remote.overridePhysicsParent, remote.inSpecialInteractAnimation));

        // With no player in it, CancelLadderAnimation leaves the trigger's coroutines running.
        var ran = false;
        trigger.StartCoroutine(After(0.1f, () => ran = true));
        // With no player in the seat, the coroutine started above must keep running and complete.
        trigger.CancelLadderAnimation();
        Scene.Step(10);
        Assert.True(ran);

        var rpc = typeof(VehicleSeatAnimator).GetMethod("UpdateUsedByPlayerRpc", Hidden);
        // Index 2 was never set up as a player by Seat, so the RPC logs it as invalid.
        Assert.Contains("invalid player index for InteractTrigger: Seat", Logged(() => rpc.Invoke(trigger.GetComponent<VehicleSeatAnimator>(), [2])));
    }

    [Fact]
    public void AnimationSync()
    {
        var trigger = Seat();
        trigger.Interact(Player(0).transform);
        foreach (var player in StartOfRound.Instance.allPlayerScripts)
        {
            player.playerBodyAnimator.SetFloat("animationSpeed", 2f);
            player.UpdatePlayerAnimationsToOtherClients(default);
        }
        // The seated local player's speed is not taken from its animator and stays 0, while the
        // remote's becomes 2. Once the seat releases after 30 steps, the local player syncs again.
        Assert.Equal((0f, 2f), (Player(0).currentAnimationSpeed, Player(1).currentAnimationSpeed));
        Scene.Step(30);
        Player(0).playerBodyAnimator.SetFloat("animationSpeed", 2f);
        Player(0).UpdatePlayerAnimationsToOtherClients(default);
        Assert.Equal(2f, Player(0).currentAnimationSpeed);
    }

    [Fact]
    public void LookInput()
    {
        // Manual stop keeps the player seated for the whole look test.
        var trigger = Seat(manual: true);
        var (local, remote) = (Player(0), Player(1));
        var look = (IPlayerManager)local;
        trigger.Interact(local.transform);

        // Sent once 0.15 s have passed, then at once on the next change.
        local.ladderCameraHorizontal = 1f;
        // Eight steps are not yet 0.15 s, so nothing is sent. The ninth step sends the value, and
        // after that a change is sent on the very next step.
        Scene.Step(8);
        Assert.Equal(0f, look.SyncedLookInput);
        Scene.Step();
        Assert.Equal(1f, look.SyncedLookInput);
        Scene.Step(10);
        local.ladderCameraHorizontal = 2f;
        Scene.Step();
        Assert.Equal(2f, look.SyncedLookInput);

        var rpc = Networker.GetMethod("SyncPlayerLookInputRpc", Hidden);
        rpc.Invoke(Handler, [new NetworkBehaviourReference(remote), 0.5f]);
        // The RPC sets both the remote's synced look input and its ladderCameraHorizontal.
        Assert.Equal((0.5f, 0.5f), (((IPlayerManager)remote).SyncedLookInput, remote.ladderCameraHorizontal));
        // A default reference resolves to no player, and the failure is logged.
        Assert.Contains("SyncPlayerLookInputRpc failed to find player reference", Logged(() => rpc.Invoke(Handler, [default(NetworkBehaviourReference), 0f])));
    }

    [Fact]
    public void NetworkHandler()
    {
        var prefab = (GameObject)Networker.GetField("networkPrefab", Hidden).GetValue(null);
        var registered = (List<GameObject>)typeof(NetworkPrefabHandler).GetField("prefabs", Hidden).GetValue(NetworkManager.Singleton.PrefabHandler);
        // The expected id is the first four bytes of the MD5 hash of the UTF-8 bytes, read by
        // BitConverter.
        Assert.Equal(BitConverter.ToUInt32(MD5.HashData("RalreTixRalreTixNetworker"u8), 0), prefab.GetComponent<NetworkObject>().GlobalObjectIdHash);
        var first = Handler;
        UserConfig.EnableDebugLogging.Value = true;
        try
        {
            var log = Logged(() =>
            {
                // GameNetworkManager.Start registers the prefab, StartOfRound.Awake spawns a copy
                // on the server, and the step runs that copy's Start.
                GameNetworkManager.Instance.Start();
                StartOfRound.Instance.Awake();
                Scene.Step();
            });
            Assert.Equal("RalreTixNetworker", Assert.Single(registered).name);
            var copy = (NetworkBehaviour)Handler;
            // The handler must now be a spawned instance, distinct from both the earlier handler
            // and the prefab.
            Assert.True(first != copy && prefab != copy.gameObject && copy.IsSpawned);
            foreach (var line in new[] { "Skipped network handler registration", "Successfully spawned network handler.", "Start on 'RalreTixNetworker' called." })
                Assert.Contains(line, log);

            // A client spawns none.
            NetworkManager.Singleton.IsServer = false;
            // As a client, Awake spawns nothing and the handler stays the same.
            StartOfRound.Instance.Awake();
            Assert.Same(copy, Handler);
        }
        finally
        {
            // The server flag and logging are restored even when an assert fails.
            NetworkManager.Singleton.IsServer = true;
            UserConfig.EnableDebugLogging.Value = false;
        }
    }

    [Fact]
    public void VehicleLibrary()
    {
        // Car is a subclass of ExtendedVehicleController defined in a separate dynamic assembly,
        // and the exit warning logs it under that name.
        var module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Mod"), AssemblyBuilderAccess.Run).DefineDynamicModule("Mod");
        var car = (ExtendedVehicleController)Scene.Make("Car").AddComponent(module.DefineType("Car", TypeAttributes.Public, typeof(ExtendedVehicleController)).CreateType());
        car.exitCarLayerMask = 1 << 9;
        Scene.Player(0, true);
        Transform At(float x, int layer = -1)
        {
            var point = Scene.Make("Point");
            point.transform.position = new Vector3(x, 1.5f, 0f);
            // A layer of -1 gives a bare point. Otherwise the point gets a 0.5 collider cube on
            // that layer.
            if (layer >= 0) (point.layer, point.AddComponent<Collider>().size) = (layer, Vector3.one * 0.5f);
            return point.transform;
        }

        // The first exit with nothing on the mask between the camera and it.
        Transform[] exits = [At(4f), At(-4f)];
        // The layer-9 box at x = 2 blocks the exit at 4. The box at -2 is on layer 0, which is
        // outside the mask, so exit 1 at -4 is clear.
        At(2f, 9);
        At(-2f, 0);
        Assert.Equal(1, car.CanExitVehicle(exits));
        // A layer-9 box at -3 blocks the second exit too, so no index is found and -1 is returned.
        At(-3f, 9);
        Assert.Equal(-1, car.CanExitVehicle(exits));
        Assert.Contains("[Warning: RalreTix] No exit points found for; Car", Logged(() => Assert.Equal(-1, car.CanExitVehicle(null))));

        var ran = false;
        car.keyIgnitionCoroutine = car.StartCoroutine(After(0.1f, () => ran = true));
        // Cancelling stops the pending coroutine before its action runs and nulls the field.
        car.CancelIgnitionAnimation();
        Scene.Step(10);
        Assert.False(ran);
        Assert.Null(car.keyIgnitionCoroutine);
        car.keyIgnitionCoroutine = car.StartCoroutine(After(1f, () => { }));
        // The field is already null right after StartCoroutine, so RemoveKey clears it before its
        // first yield.
        car.StartCoroutine(car.RemoveKey());
        Assert.Null(car.keyIgnitionCoroutine);
    }
}

/*
 * Relays each player's look input to the other peers through one network object. Init builds and
 * registers a hidden prefab once, hashing the assembly name plus the prefab name so every peer
 * derives the same GlobalObjectIdHash. Create spawns a copy on the server. Awake and
 * OnNetworkSpawn keep Instance on the spawned copy.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using RalreTix.Interfaces;

namespace RalreTix.Networking;

internal class RalreTixNetworker : NetworkBehaviour
{
	internal static RalreTixNetworker Instance { get; private set; }
	internal static GameObject networkPrefab;

	internal static void Init()
	{
		// A repeat call returns early, so the prefab is registered at most once.
		if (networkPrefab != null) {
			Plugin.LogDebug("Skipped network handler registration, because it has already been initialized.");

			return;
		}

		try {
			networkPrefab = new GameObject("RalreTixNetworker") { hideFlags = HideFlags.HideAndDontSave };

			var networkObject = networkPrefab.AddComponent<NetworkObject>();

			var inputBytes = MD5.Create()
				.ComputeHash(Encoding.UTF8.GetBytes(typeof(RalreTixNetworker).Assembly.GetName().Name + networkPrefab.name));
			// Only the first four bytes of the hash are used, read as a UInt32.
			networkObject.GlobalObjectIdHash = BitConverter.ToUInt32(inputBytes, 0);

			networkPrefab.AddComponent<RalreTixNetworker>();

			NetworkManager.Singleton.PrefabHandler.AddNetworkPrefab(networkPrefab);

			Plugin.LogDebug("Successfully registered network handler.");
		}
		catch (Exception ex) {
			Plugin.LogError($"Encountered some fatal error while registering network handler. The mod will not function like this.\n{ex}");
		}
	}

	internal static void Create()
	{
		try {
			// Clients do nothing here. Their copy arrives through the spawn, which needs the
			// prefab that Init registered.
			if (NetworkManager.Singleton.IsServer && networkPrefab != null) {
				var netObject = GameObject.Instantiate(networkPrefab).GetComponent<NetworkObject>();

				netObject.Spawn(true);
			}
		}
		catch {
			Plugin.LogError("Encountered some fatal error while spawning network handler. It is likely that registration failed earlier on start-up, please consult your logs.");
		}
	}

	void Awake()
	{
		// Awake runs for every instantiated copy, so Instance points at the latest one until
		// OnNetworkSpawn checks it.
		Instance = this;
	}

	public override void OnNetworkSpawn()
	{
		base.OnNetworkSpawn();

		if (Instance != this) {
			// Another copy holding Instance is destroyed if it was never spawned, and this spawned
			// copy takes over.
			if (Instance != null && Instance.TryGetComponent<NetworkObject>(out var netObject) &&
				!netObject.IsSpawned && Instance != networkPrefab) {
				Destroy(Instance);
			}

			Plugin.LogWarning("There are 2 RalreTixNetworkers instantiated, and the wrong one was assigned as Instance. This shouldn't happen, but is recoverable.");

			Instance = this;
		}

		Plugin.LogDebug("Successfully spawned network handler.");
	}

	void Start()
	{
		if (this != Instance || !IsSpawned) {
			return;
		}

		Plugin.LogDebug("Start on 'RalreTixNetworker' called.");
	}

	[Rpc(SendTo.NotMe, RequireOwnership = false)]
	internal void SyncPlayerLookInputRpc(NetworkBehaviourReference playerNetObjRef, float lookInput)
	{
		// The reference is resolved on each receiver. If it can't be resolved, the value is
		// dropped and an error is logged.
		if (playerNetObjRef.TryGet<PlayerControllerB>(out var playerController))
		{
			if (playerController is IPlayerManager playerManager) {
				playerManager.SyncedLookInput = lookInput;
				// The value is also written to the player's ladderCameraHorizontal.
				playerController.ladderCameraHorizontal = lookInput;
			}
		}
		else
		{
			Plugin.LogError("SyncPlayerLookInputRpc failed to find player reference from network behaviour!");
		}
	}
}

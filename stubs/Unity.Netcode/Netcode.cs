// Stand-in for Unity Netcode for GameObjects: one process stands for every client, so an Rpc is a plain call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public enum SendTo { Everyone, NotMe }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target) { }
        public bool RequireOwnership { get; set; }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; set; }
        public bool IsListening { get; set; }
        public ulong LocalClientId { get; set; }
        public NetworkPrefabHandler PrefabHandler { get; } = new NetworkPrefabHandler();

        private void Awake() => Singleton = this;
    }

    public class NetworkPrefabHandler
    {
        internal readonly List<GameObject> prefabs = new List<GameObject>();
        public void AddNetworkPrefab(GameObject prefab) => prefabs.Add(prefab);
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public uint GlobalObjectIdHash { get; set; }
        public bool IsSpawned { get; private set; }
        public ulong OwnerClientId { get; set; }

        /// <summary>Marks the object spawned and runs OnNetworkSpawn on its network behaviours.</summary>
        public void Spawn(bool destroyWithScene)
        {
            IsSpawned = true;
            foreach (var behaviour in gameObject.GetComponentsInChildren<NetworkBehaviour>(true)) behaviour.OnNetworkSpawn();
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsOwner => NetworkManager != null && (NetworkObject == null ? NetworkManager.LocalClientId == 0 : NetworkObject.OwnerClientId == NetworkManager.LocalClientId);

        public virtual void OnNetworkSpawn() { }
    }

    public struct NetworkBehaviourReference
    {
        private NetworkBehaviour behaviour;

        public NetworkBehaviourReference(NetworkBehaviour networkBehaviour) { behaviour = networkBehaviour; }

        public static implicit operator NetworkBehaviourReference(NetworkBehaviour networkBehaviour) => new NetworkBehaviourReference(networkBehaviour);

        public bool TryGet<T>(out T networkBehaviour) where T : NetworkBehaviour
        {
            networkBehaviour = behaviour as T;
            return networkBehaviour != null;
        }
    }
}

// Stand-in for the game's level manager.
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }
    public NavMeshHit navHit;

    private void Awake() => Instance = this;

    /// <summary>With no navmesh here, the nearest navigable position is the position given.</summary>
    public Vector3 GetNavMeshPosition(Vector3 pos, NavMeshHit navMeshHit = default, float sampleRadius = 5f, int areaMask = -1) => pos;
}

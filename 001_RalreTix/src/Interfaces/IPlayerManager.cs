/*
 * Declares the per-player state that the player controller must implement for vehicle protection
 * to apply, read through a cast in Utilities. It covers physics region, zones, physics objects,
 * entrances and synced look input.
 */
using System.Collections.Generic;
using RalreTix.Components;
using RalreTix.Scripts;
using UnityEngine;
using UnityEngine.AI;

namespace RalreTix.Interfaces;

/// <summary>
///     Implemented by classes that manage players on a moving vehicle
/// </summary>
public interface IPlayerManager
{
    /// <summary>
    /// When this is null, the Utilities protection checks return false.
    /// </summary>
    public PhysicsRegionManager CurrentPlayerPhysicsRegion { get; set; }
    public GameObject PlayerContainer { get; set; }
    public NavMeshAgent PlayerNavMeshAgent { get; set; }
    public CollisionDetect CollisionDetect { get; set; }
    public GameObject CenterOfMass { get; set; }
    public Rigidbody Rigidbody { get; set; }
    public List<EntranceTeleport> InteriorEntrances { get; set; }
    public ExtendedPlayerZone CurrentPlayerZone { get; set; }
    public ExtendedPlayerZone SyncedPlayerZone { get; set; }
    public float SyncedLookInput { get; set; }
    public float SyncedLookInputTimer { get; set; }
}

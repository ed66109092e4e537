// Stand-in for the game's enemies.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class EnemyAI : NetworkBehaviour
{
    public PlayerControllerB targetPlayer;
    public Vector3 destination;

    /// <summary>The live, controlled player on the collider's object, or null when the enemy may not touch it.</summary>
    public PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other, bool inKillAnimation = false, bool overrideIsInsideFactoryCheck = false)
    {
        var player = other.gameObject.GetComponent<PlayerControllerB>();
        return inKillAnimation || player == null || !player.isPlayerControlled || player.isPlayerDead ? null : player;
    }

    public virtual void OnCollideWithPlayer(Collider other) { }
}

public class MouthDogAI : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other)
    {
        var player = MeetsStandardPlayerCollisionConditions(other);
        if (player != null) player.DamagePlayer(80);
    }
}

public class PumaAI : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other)
    {
        var player = MeetsStandardPlayerCollisionConditions(other);
        if (player != null) player.DamagePlayer(40);
    }
}

public class RadMechAI : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other)
    {
        var player = MeetsStandardPlayerCollisionConditions(other);
        if (player != null) player.DamagePlayer(60);
    }
}

public class RedLocustBees : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other)
    {
        var player = MeetsStandardPlayerCollisionConditions(other);
        if (player != null) player.DamagePlayer(10);
    }
}

public class MaskedPlayerEnemy : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other)
    {
        var player = MeetsStandardPlayerCollisionConditions(other);
        if (player != null) player.DamagePlayer(50);
    }
}

public class BaboonBirdAI : EnemyAI
{
    /// <summary>The hawk's hit hurts the player and shoves it away.</summary>
    public override void OnCollideWithPlayer(Collider other)
    {
        var away = other.transform.position - transform.position;
        var player = MeetsStandardPlayerCollisionConditions(other);
        if (player == null) return;
        player.DamagePlayer(20);
        player.externalForces += away.normalized * 5f;
    }
}

public class ForestGiantAI : EnemyAI
{
    /// <summary>The collider of the player the giant reaches for; its hand closes on it at AnimationEventA.</summary>
    public Collider reachingFor;
    public PlayerControllerB holdingPlayer;

    public override void OnCollideWithPlayer(Collider other)
    {
        var player = MeetsStandardPlayerCollisionConditions(other);
        if (player == null) return;
        player.DamagePlayer(20);
        reachingFor = other;
    }

    /// <summary>The grab: the giant takes the player it reached for in its hand.</summary>
    public void AnimationEventA()
    {
        if (reachingFor == null) return;
        var player = reachingFor.GetComponent<PlayerControllerB>();
        reachingFor = null;
        if (player == null || player.isPlayerDead) return;
        holdingPlayer = player;
        player.inAnimationWithEnemy = true;
    }
}

public class GiantKiwiAI : EnemyAI
{
    public float timeSinceHittingPlayer;
    public bool targetPlayerIsInTruck;

    private void Update() => timeSinceHittingPlayer += Time.deltaTime;

    /// <summary>A peck at most every half second.</summary>
    public override void OnCollideWithPlayer(Collider other)
    {
        var player = MeetsStandardPlayerCollisionConditions(other);
        if (player == null || timeSinceHittingPlayer < 0.5f) return;
        timeSinceHittingPlayer = 0f;
        player.DamagePlayer(35);
    }

    /// <summary>Near a vehicle that its target rides in, the kiwi heads for the vehicle; otherwise for the target.</summary>
    public void NavigateTowardsTargetPlayer()
    {
        var vehicle = FindObjectOfType<VehicleController>();
        if (vehicle != null && Vector3.Distance(transform.position, vehicle.transform.position) < 10f)
        {
            if (targetPlayer != null && targetPlayer.physicsParent == vehicle.transform)
            {
                targetPlayerIsInTruck = true;
                destination = vehicle.transform.position;
                return;
            }
        }
        targetPlayerIsInTruck = false;
        if (targetPlayer != null) destination = targetPlayer.transform.position;
    }
}

public class SandWormAI : EnemyAI
{
    /// <summary>The worm swallows the player whole.</summary>
    public void EatPlayer(PlayerControllerB player)
    {
        player.inAnimationWithEnemy = true;
        player.DamagePlayer(100);
    }
}

public class BushWolfEnemy : EnemyAI
{
    public bool dragging;
    public PlayerControllerB draggingPlayer;

    /// <summary>Reels the dragged player in, and gives up a target in the ship or in a vehicle with its back door shut.</summary>
    public void Update()
    {
        if (dragging) draggingPlayer.externalForces += (transform.position - draggingPlayer.transform.position).normalized * 10f;
        if (targetPlayer == null) return;
        var vehicle = targetPlayer.physicsParent == null ? null : targetPlayer.physicsParent.GetComponentInParent<VehicleController>();
        if (targetPlayer.isInHangarShipRoom || vehicle != null && !vehicle.backDoorOpen)
        {
            CancelReelingPlayerIn();
            targetPlayer = null;
        }
    }

    // Not inlined, so that a caller compiled before this method was patched still runs the patch.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CancelReelingPlayerIn()
    {
        if (!dragging) return;
        dragging = false;
        draggingPlayer.inSpecialInteractAnimation = false;
        draggingPlayer = null;
    }
}

// Stand-in for the game's enemies.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class EnemyAI : NetworkBehaviour
{
    public PlayerControllerB targetPlayer;
    public Vector3 destination;

    public PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other, bool inKillAnimation = false, bool overrideIsInsideFactoryCheck = false)
    {
        return other.gameObject.GetComponent<PlayerControllerB>();
    }

    public virtual void OnCollideWithPlayer(Collider other) { }
}

public class MouthDogAI : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other) { }
}

public class PumaAI : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other) { }
}

public class RadMechAI : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other) { }
}

public class RedLocustBees : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other) { }
}

public class MaskedPlayerEnemy : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other) { }
}

public class BaboonBirdAI : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other) { }
}

public class ForestGiantAI : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other) { }

    public void AnimationEventA() { }
}

public class GiantKiwiAI : EnemyAI
{
    public override void OnCollideWithPlayer(Collider other) { }

    public float timeSinceHittingPlayer;
    public bool targetPlayerIsInTruck;

    public void NavigateTowardsTargetPlayer() { }
}

public class SandWormAI : EnemyAI
{
    public void EatPlayer(PlayerControllerB player) { }
}

public class BushWolfEnemy : EnemyAI
{
    public bool dragging;
    public PlayerControllerB draggingPlayer;

    public void Update() { }

    public void CancelReelingPlayerIn() { }
}

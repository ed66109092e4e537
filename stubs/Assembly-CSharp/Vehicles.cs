// Stand-in for the game's vehicles and landmines.
using Unity.Netcode;
using UnityEngine;

public class VehicleController : NetworkBehaviour
{
    public bool backDoorOpen;
    public Coroutine keyIgnitionCoroutine;
    public int exitCarLayerMask;
}

public class Landmine : NetworkBehaviour
{
    /// <summary>Kills the players within killRange of the blast and hurts those within damageRange, unless a wall or the car
    /// they ride in (when the blast doesn't go through cars) shields them; knocks back those between 2 and 10 from it.</summary>
    public static void SpawnExplosion(Vector3 explosionPosition, bool spawnExplosionEffect = false, float killRange = 1f, float damageRange = 1f, int nonLethalDamage = 50, float physicsForce = 0f, GameObject overridePrefab = null, bool goThroughCar = false)
    {
        var players = StartOfRound.Instance.allPlayerScripts;
        var wallMask = StartOfRound.Instance.collidersAndRoomMask;
        if (spawnExplosionEffect)
        {
            var effect = overridePrefab != null ? Object.Instantiate(overridePrefab) : new GameObject("Explosion");
            effect.transform.position = explosionPosition;
        }
        for (var i = 0; i < players.Length; i++)
        {
            var player = players[i];
            if (player == null || !player.isPlayerControlled || player.isPlayerDead) continue;
            var feet = player.transform.position;
            var head = player.gameplayCamera.transform.position;
            var distance = Vector3.Distance(feet, explosionPosition);
            var car = player.physicsParent == null ? null : player.physicsParent.GetComponentInParent<VehicleController>();
            var inCar = car != null && !goThroughCar;
            var behindWall = Physics.Linecast(explosionPosition, head, wallMask, QueryTriggerInteraction.Ignore);
            var exposed = !inCar && !behindWall;
            var away = (feet - explosionPosition).normalized;
            var killed = exposed && distance < killRange;
            var hurt = exposed && !killed && distance < damageRange;
            var bodyVelocity = away * 40f + Vector3.up * 10f;
            if (killed) player.KillPlayer(bodyVelocity);
            else if (hurt) player.DamagePlayer(nonLethalDamage);
            var offset = feet - explosionPosition;
            if (offset.magnitude > 2f && offset.magnitude < 10f) player.externalForces += offset.normalized * (physicsForce / offset.magnitude);
        }
    }
}

// Stand-in for the game's vehicles and landmines.
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;

public class VehicleController : NetworkBehaviour
{
    public bool backDoorOpen;
    public Coroutine keyIgnitionCoroutine;
    public int exitCarLayerMask;
}

public class Landmine : NetworkBehaviour
{
    public static void SpawnExplosion(Vector3 explosionPosition, bool spawnExplosionEffect = false, float killRange = 1f, float damageRange = 1f, int nonLethalDamage = 50, float physicsForce = 0f, GameObject overridePrefab = null, bool goThroughCar = false) { }
}

// Stand-in for the game's managers, vehicles, items and world objects.
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public PlayerControllerB localPlayerController;

    public void Start() => Instance = this;
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance { get; private set; }
    public bool increaseHelmetCondensation;

    private void Awake() => Instance = this;

    public void ClearControlTips() { }

    public void HelmetCondensationDrops() { }
}

public class SoundManager : NetworkBehaviour
{
    public static SoundManager Instance { get; private set; }
    public AudioMixer diageticMixer;
    public bool playingOutsideMusic;

    public void Awake() => Instance = this;
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }
    public NavMeshHit navHit;

    private void Awake() => Instance = this;

    /// <summary>With no navmesh here, the nearest navigable position is the position given.</summary>
    public Vector3 GetNavMeshPosition(Vector3 pos, NavMeshHit navMeshHit = default, float sampleRadius = 5f, int areaMask = -1) => pos;
}

public enum LevelWeatherType { None = -1, DustClouds, Rainy, Stormy, Foggy, Flooded, Eclipsed }

public class WeatherEffect
{
    public bool effectEnabled;
}

public class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance { get; private set; }
    public WeatherEffect[] effects = { new WeatherEffect(), new WeatherEffect(), new WeatherEffect(), new WeatherEffect(), new WeatherEffect(), new WeatherEffect() };

    private void Awake() => Instance = this;
}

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

public class ElevatorAnimationEvents : MonoBehaviour
{
    public void ElevatorFullyRunning() { }
}

public class GrabbableObject : NetworkBehaviour
{
    public void SetControlTipsForItem() { }

    public void EnableItemMeshes(bool enable) { }
}

public class EntranceTeleport : NetworkBehaviour { }
public class CollisionDetect : MonoBehaviour { }
public class AnimatedObjectTrigger : NetworkBehaviour { }

public class AudioReverbTrigger : NetworkBehaviour
{
    public bool insideLighting;
}

public class QuicksandTrigger : MonoBehaviour
{
    public void OnExit(Collider other) { }
}

public class OccludeAudio : MonoBehaviour
{
    public bool overridingLowPass;
    public float lowPassOverride = 20000f;
}

public class ScanNodeProperties : MonoBehaviour { }

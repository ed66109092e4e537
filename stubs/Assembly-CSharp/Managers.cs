// Stand-in for the game's managers, weather and small world components.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public PlayerControllerB localPlayerController;

    public void Start() => Instance = this;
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

public class EntranceTeleport : NetworkBehaviour { }

public class CollisionDetect : MonoBehaviour { }

// Stand-in for the LethalElements plug-in: blizzard and heatwave weathers and the player's temperature.
using System.Runtime.CompilerServices;
using BepInEx;
using GameNetcodeStuff;
using UnityEngine;
using VoxxWeatherPlugin.Utils;

namespace VoxxWeatherPlugin
{
    [BepInPlugin("voxx.LethalElementsPlugin", "LethalElements", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }
}

namespace VoxxWeatherPlugin.Utils
{
    /// <summary>The local player's temperature, on its object.</summary>
    public class PlayerEffectsManager : MonoBehaviour
    {
        public static bool isInColdZone;
        public static bool isInHeatZone;
        public static float heatTransferRate = 1f;
        public float temperature;

        // Not inlined, so that a caller compiled before this method was patched still runs the patch.
        /// <summary>Moves the player's temperature by the delta, at the current heat transfer rate.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPlayerTemperature(float temperatureDelta) => temperature += temperatureDelta * heatTransferRate;
    }
}

namespace VoxxWeatherPlugin.Weathers
{
    public class BlizzardWeather : MonoBehaviour
    {
        public bool isPlayerInBlizzard;
        public bool isLocalPlayerInWind;
        public Vector3 windDirection;
        public float windForce;

        /// <summary>Blows the local player with the wind while it stands in it outdoors, then sets its cold zone state.</summary>
        public void Update()
        {
            var localPlayer = GameNetworkManager.Instance.localPlayerController;
            isPlayerInBlizzard = isLocalPlayerInWind && !localPlayer.isInHangarShipRoom && !localPlayer.isInsideFactory && !localPlayer.isPlayerDead;
            if (isPlayerInBlizzard) localPlayer.externalForces += windDirection * windForce;
            SetColdZoneState();
        }

        /// <summary>The local player is in the cold zone while it is in the blizzard.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetColdZoneState() => PlayerEffectsManager.isInColdZone = isPlayerInBlizzard;
    }

    public class HeatwaveWeather : MonoBehaviour
    {
        public static HeatwaveWeather Instance { get; private set; }
        public bool IsActive { get; set; }

        private void Awake() => Instance = this;
    }
}

namespace VoxxWeatherPlugin.Patches
{
    public static class HeatwavePatches
    {
        /// <summary>Heating stops for a player who is dead or in the ship (both read, so the answer leaves through one return).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckConditionsForHeatingStop(PlayerControllerB playerController) =>
            playerController.isPlayerDead | playerController.isInHangarShipRoom;

        /// <summary>Heats the player while it stands in a heat zone.</summary>
        public static void HeatStrokePatchLatePostfix(PlayerControllerB playerController)
        {
            if (!PlayerEffectsManager.isInHeatZone) return;
            if (!CheckConditionsForHeatingStop(playerController) && playerController.TryGetComponent(out PlayerEffectsManager effects))
                effects.SetPlayerTemperature(Time.deltaTime);
        }

        /// <summary>Heating pauses while the player is inside the factory.</summary>
        public static bool CheckConditionsForHeatingPause(PlayerControllerB playerController) => playerController.isInsideFactory;
    }
}

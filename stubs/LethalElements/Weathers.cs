// Stand-in for the LethalElements plug-in: blizzard and heatwave weathers and the player's temperature.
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
    public class PlayerEffectsManager : MonoBehaviour
    {
        public static bool isInColdZone;
        public static bool isInHeatZone;
        public static float heatTransferRate = 1f;
        public static float temperature;

        /// <summary>Moves the player's temperature by the delta, at the current heat transfer rate.</summary>
        public static void SetPlayerTemperature(float temperatureDelta) => temperature += temperatureDelta * heatTransferRate;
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
        public bool isColdZone = true;

        /// <summary>Blows the local player with the wind while it stands in it.</summary>
        public void Update()
        {
            var localPlayer = GameNetworkManager.Instance.localPlayerController;
            isPlayerInBlizzard = isLocalPlayerInWind && !localPlayer.isInHangarShipRoom && !localPlayer.isInsideFactory;
            if (isPlayerInBlizzard) localPlayer.externalForces += windDirection * windForce;
        }

        public void SetColdZoneState() => PlayerEffectsManager.isInColdZone = isColdZone && !GameNetworkManager.Instance.localPlayerController.isInHangarShipRoom;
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
        /// <summary>Heating stops for a player who is dead or in the ship.</summary>
        public static bool CheckConditionsForHeatingStop(PlayerControllerB playerController)
        {
            return playerController.isPlayerDead || playerController.isInHangarShipRoom;
        }

        /// <summary>Heats the player while it stands in a heat zone.</summary>
        public static void HeatStrokePatchLatePostfix(PlayerControllerB playerController)
        {
            if (!PlayerEffectsManager.isInHeatZone) return;
            if (!CheckConditionsForHeatingStop(playerController)) PlayerEffectsManager.SetPlayerTemperature(Time.deltaTime);
        }

        /// <summary>Heating pauses while the player is inside the factory.</summary>
        public static bool CheckConditionsForHeatingPause(PlayerControllerB playerController) => playerController.isInsideFactory;
    }
}

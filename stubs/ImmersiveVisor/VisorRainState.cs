// Stand-in for the ImmersiveVisor plug-in: the visor's rain state, which hides rain under a ceiling.
using BepInEx;
using UnityEngine;

namespace Woecust.ImmersiveVisor
{
    [BepInPlugin("ImmersiveVisor", "ImmersiveVisor", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }

    public class VisorRainState : MonoBehaviour
    {
        /// <summary>Whether a collider lies above the local player's head.</summary>
        public bool LineCastForCeiling()
        {
            var head = GameNetworkManager.Instance.localPlayerController.gameplayCamera.transform.position;
            return Physics.Linecast(head, head + Vector3.up * 20f, ~0, QueryTriggerInteraction.Ignore);
        }
    }
}

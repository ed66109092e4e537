// Stand-in for the JLL plug-in: its blower fan and damage trigger components.
using System.Runtime.CompilerServices;
using BepInEx;
using GameNetcodeStuff;
using UnityEngine;

namespace JLL
{
    [BepInPlugin("JacobG5.JLL", "JLL", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }
}

namespace JLL.Components
{
    public class JBlowerFan : MonoBehaviour
    {
        public float blowForce = 10f;

        /// <summary>Pushes a player standing in the fan's trigger along the fan's facing.</summary>
        public void OnTriggerStay(Collider other)
        {
            PlayerControllerB player = other.GetComponent<PlayerControllerB>();
            if (player == null) return;
            float force = blowForce * Time.deltaTime;
            player.externalForceAutoFade += transform.forward * force;
        }
    }

    public class DamageTrigger : MonoBehaviour
    {
        public int damage = 10;

        /// <summary>Damages the players in the trigger.</summary>
        public void OnTriggerStay(Collider other)
        {
            PlayerControllerB player = other.GetComponent<PlayerControllerB>();
            if (player != null) DamagePlayer(player);
        }

        // Not inlined, so that a caller compiled before this method was patched still runs the patch.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DamagePlayer(PlayerControllerB player) => player.DamagePlayer(damage);
    }
}

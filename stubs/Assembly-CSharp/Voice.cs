// Stand-in for the game's voice, audio and quicksand triggers.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class AudioReverbTrigger : NetworkBehaviour
{
    public bool insideLighting;
}

public class QuicksandTrigger : MonoBehaviour
{
    /// <summary>A player leaving lets go of this trigger's water.</summary>
    public void OnExit(Collider other)
    {
        var player = other.GetComponent<PlayerControllerB>();
        if (player != null && player.underwaterCollider != null && player.underwaterCollider.gameObject == gameObject) player.underwaterCollider = null;
    }
}

public class OccludeAudio : MonoBehaviour
{
    public bool overridingLowPass;
    public float lowPassOverride = 20000f;
}

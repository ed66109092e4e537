// Stand-in for the game's voice, audio and quicksand triggers.
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;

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

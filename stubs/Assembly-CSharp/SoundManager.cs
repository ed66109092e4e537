// Stand-in for the game's sound manager.
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;

public class SoundManager : NetworkBehaviour
{
    public static SoundManager Instance { get; private set; }
    public AudioMixer diageticMixer;
    public bool playingOutsideMusic;

    public void Awake() => Instance = this;
}

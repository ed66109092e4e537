// Stand-in for the game's sound manager.
using Unity.Netcode;
using UnityEngine.Audio;

public class SoundManager : NetworkBehaviour
{
    public static SoundManager Instance { get; private set; }
    public AudioMixer diageticMixer;
    public bool playingOutsideMusic;

    public void Awake() => Instance = this;
}

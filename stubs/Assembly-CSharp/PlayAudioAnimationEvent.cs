// Stand-in for the game's animation-event audio player.
using UnityEngine;

public class PlayAudioAnimationEvent : MonoBehaviour
{
    public AudioSource audioToPlay;
    public AudioSource audioToPlayB;
    public AudioClip audioClip;
    public AudioClip audioClip2;
    public AudioClip audioClip3;
    public AudioClip[] randomClips;
    public AudioClip[] randomClips2;

    public void PlayAudio1()
    {
        audioToPlay.clip = audioClip;
        audioToPlay.Play();
    }

    public void PlayAudio1RandomClip() => audioToPlay.PlayOneShot(randomClips[Random.Range(0, randomClips.Length)]);

    public void PlayAudio2RandomClip() => audioToPlayB.PlayOneShot(randomClips2[Random.Range(0, randomClips2.Length)]);

    public void PlayAudioB1()
    {
        audioToPlayB.clip = audioClip;
        audioToPlayB.Play();
    }

    public void PlayAudio1Oneshot() => audioToPlay.PlayOneShot(audioClip);

    public void PlayAudio2()
    {
        audioToPlay.clip = audioClip2;
        audioToPlay.Play();
    }

    public void PlayAudioB2()
    {
        audioToPlayB.clip = audioClip2;
        audioToPlayB.Play();
    }

    public void PlayAudio2Oneshot() => audioToPlay.PlayOneShot(audioClip2);

    public void PlayAudio3Oneshot() => audioToPlay.PlayOneShot(audioClip3);

    public void StopAudio() => audioToPlay.Stop();

    public void PauseAudio() => audioToPlay.Pause();

    public void PlayAudio1DefaultClip() => audioToPlay.Play();

    public void PlayAudio1DefaultClipIfNotPlaying()
    {
        if (!audioToPlay.isPlaying) audioToPlay.Play();
    }
}

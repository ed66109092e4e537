using RalreTix.Utils;
using UnityEngine;

namespace RalreTix.Scripts;

/// <summary>
///     A script that is meant to be on a parent game object of the scene <br />
///     This will set the output audio mixer group for all children under it once the object has loaded
/// </summary>
public class AudioMixerFixer : MonoBehaviour
{
    public AudioSource[] allAudios;

    /// <summary>
    /// Runs once when the object starts. References.diageticSFXGroup must already be set by then,
    /// or no source is changed.
    /// </summary>
    public void Start()
    {
        if (References.diageticSFXGroup == null)
        {
            Plugin.LogError("Audio mixer is null");
            return;
        }

        if (allAudios == null || allAudios.Length == 0)
        {
            Plugin.LogError("Audio array was either null or empty");
            return;
        }

        for (var i = 0; i < allAudios.Length; i++)
        {
            // A null entry is logged and skipped, and the remaining sources are still routed.
            if (allAudios[i] == null)
            {
                Plugin.LogError($"Audio source at index; {i} is null");
                continue;
            }

            allAudios[i].outputAudioMixerGroup = References.diageticSFXGroup;
        }

        // The logged count is the array length and includes any skipped null entries.
        Plugin.LogDebug($"Corrected output mixer on {allAudios.Length} audios");
    }
}

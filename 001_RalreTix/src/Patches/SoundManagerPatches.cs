/*
 * Before each SoundManager Awake, caches the diagetic mixer's Master/SFX group in References
 * unless one is already stored.
 */
using HarmonyLib;
using RalreTix.Utils;
using UnityEngine;
using UnityEngine.Audio;

namespace RalreTix.Patches;

[HarmonyPatch]
public static class SoundManagerPatches
{
    [HarmonyPatch(typeof(SoundManager), nameof(SoundManager.Awake))]
    [HarmonyPrefix]
    public static void SoundManager_Pre_Awake(SoundManager __instance)
    {
        if (References.diageticSFXGroup == null)
        {
            AudioMixerGroup[] sfxGroup = __instance.diageticMixer.FindMatchingGroups("Master/SFX");
            // Takes the first matching group; an empty match array would throw here.
            References.diageticSFXGroup = sfxGroup[0];
        }
    }
}

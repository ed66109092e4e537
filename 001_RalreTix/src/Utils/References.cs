/*
 * Holds static handles shared between scripts: rain particle systems and their trigger modules,
 * custom weather objects, the diegetic sound mixer group and a magnet lever. Each starts null or
 * default until other code assigns it, so readers such as Utilities.IsItRaining check for null
 * first.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace RalreTix.Utils;

internal static class References
{
    internal static ParticleSystem? rainParticles;

    internal static ParticleSystem? rainHitParticles;

    internal static ParticleSystem? stormyRainParticles;

    internal static ParticleSystem? stormyRainHitParticles;

    /// <summary>
    /// TriggerModule is a struct that refers back to its particle system, so a stored copy can
    /// later be edited to change that system's triggers.
    /// </summary>
    internal static ParticleSystem.TriggerModule rainParticlesTrigger;

    internal static ParticleSystem.TriggerModule rainHitParticlesTrigger;

    internal static ParticleSystem.TriggerModule stormyRainParticlesTrigger;

    internal static ParticleSystem.TriggerModule stormyRainHitParticlesTrigger;


    internal static GameObject? wesleyHurricaneRainObj;

    internal static ParticleSystem? wesleyHurricaneRainParticles;

    internal static ParticleSystem? wesleyHurricaneSandParticles;

    internal static ParticleSystem? wesleyHurricaneRainHitParticles;

    internal static GameObject? wesleyForsakenRainObj;

    internal static ParticleSystem? wesleyForsakenRainParticles;

    internal static ParticleSystem? wesleyForsakenRainHitParticles;


    internal static GameObject? kenjiAcidRainObj;

    internal static GameObject? kenjiAcidStormyRainObj;

    internal static ParticleSystem? kenjiAcidRainParticles;

    internal static ParticleSystem? kenjiAcidRainHitParticles;

    internal static ParticleSystem? kenjiAcidStormyRainParticles;

    internal static ParticleSystem? kenjiAcidStormyRainHitParticles;

    internal static GameObject? kenjiAcidStormyRainHurtZoneObj;


    /// <summary>
    /// While this is null, AudioMixerFixer logs an error and leaves its audio sources unchanged.
    /// </summary>
    internal static AudioMixerGroup? diageticSFXGroup;

    internal static GameObject? magnetLever;

    internal static AnimatedObjectTrigger? magnetTrigger;
}

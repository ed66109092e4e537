/*
 * Hooks StartOfRound at several points. Before the game's Awake runs, it creates the RalreTix
 * networker. After Awake, it fills static References fields with the magnet lever, its
 * AnimatedObjectTrigger and, when WeatherRegistry compatibility is flagged, particle systems and
 * objects from three custom weather effects. Start gets calls to RefreshPlayerVoiceEffects and
 * TryAddRigidBodyToItemScanNodes prepended, and EndOfGameClientRpc calls RefreshPlayerVoiceEffects
 * again just before it clears SoundManager's playingOutsideMusic. ResetPlayersLoadedValueClientRpc
 * sets beganLoadingNewLevel to true ahead of its currentPlanetAnimator null check. Pattern-based
 * transpilers log a warning and return the IL unchanged when their pattern is missing.
 */
using GameNetcodeStuff;
using HarmonyLib;
using RalreTix.Networking;
using RalreTix.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Patches;

[HarmonyPatch]
public static class StartOfRoundPatches
{
    #region Awake

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.Awake))]
    [HarmonyPrefix]
    private static void StartOfRound_Pre_Awake(StartOfRound __instance)
    {
        // This is a prefix, so the networker is created before the original Awake body and before
        // the postfix below.
        RalreTixNetworker.Create();
    }

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.Awake))]
    [HarmonyPostfix]
    private static void StartOfRound_Post_Awake(StartOfRound __instance)
    {
        // Setting Custom Weathers
        SetCustomWeather();

        // GameObject.Find matches this hierarchy path among active objects and returns null
        // otherwise. On null, the trigger lookup is skipped and magnetTrigger keeps whatever value
        // it had.
        References.magnetLever = GameObject.Find("Environment/HangarShip/MagnetLever");
        if (References.magnetLever == null)
        {
            Plugin.LogError("Magnet-lever is null");
            return;
        }

        // GetComponent gives null when the lever has no AnimatedObjectTrigger; that case is only
        // logged.
        References.magnetTrigger = References.magnetLever.GetComponent<AnimatedObjectTrigger>();

        if (References.magnetTrigger == null)
        {
            Plugin.LogError("Magnet-trigger is null");
            return;
        }
    }

    private static void SetCustomWeather()
    {
        // Without the WeatherRegistry flag, none of the weather References fields are touched, so
        // they keep their earlier values.
        if (!CompatibilityUtils.INSTALLED_WEATHERREGISTRY) return;

        {
            // Resources.FindObjectsOfTypeAll also returns inactive objects, which GameObject.Find
            // would miss. Matching the exact "(Clone)" name picks instantiated copies, and
            // FirstOrDefault yields null when there is none. Each effect repeats this full scan.
            References.wesleyHurricaneRainObj = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(hw => hw.name == "HurricaneWeatherRainEffect(Clone)");
            if (References.wesleyHurricaneRainObj != null)
            {
                // transform.Find returns null for a missing path, so every child path listed here
                // must exist under the found object before GetComponent is called on it.
                References.wesleyHurricaneRainParticles = References.wesleyHurricaneRainObj.transform.Find("Particle System (2)").GetComponent<ParticleSystem>();
                References.wesleyHurricaneRainHitParticles = References.wesleyHurricaneRainObj.transform.Find("Particle System (2)/RainHitParticle").GetComponent<ParticleSystem>();
                References.wesleyHurricaneSandParticles = References.wesleyHurricaneRainObj.transform.Find("SandParticles").GetComponent<ParticleSystem>();

                Utilities.SetParticleEffects(References.wesleyHurricaneRainParticles);
                Utilities.SetParticleEffects(References.wesleyHurricaneRainHitParticles);
                Utilities.SetParticleEffects(References.wesleyHurricaneSandParticles);
            }
            else
            {
                Plugin.LogDebug("Could not find Hurricane weather effects");
            }


            References.wesleyForsakenRainObj = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(fw => fw.name == "ForsakenWeatherRainEffect(Clone)");
            if (References.wesleyForsakenRainObj != null)
            {
                // Follows the same pattern as the hurricane effect, with two particle systems
                // instead of three.
                References.wesleyForsakenRainParticles = References.wesleyForsakenRainObj.transform.Find("Particle System").GetComponent<ParticleSystem>();
                References.wesleyForsakenRainHitParticles = References.wesleyForsakenRainObj.transform.Find("Particle System/RainHitParticle").GetComponent<ParticleSystem>();

                Utilities.SetParticleEffects(References.wesleyForsakenRainParticles);
                Utilities.SetParticleEffects(References.wesleyForsakenRainHitParticles);
            }
            else
            {
                Plugin.LogDebug("Could not find Forsaken weather effects");
            }


            References.kenjiAcidRainObj = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(arf => arf.name == "AcidRainFinal(Clone)");
            if (References.kenjiAcidRainObj != null)
            {
                References.kenjiAcidRainParticles = References.kenjiAcidRainObj.transform.Find("AcidRainTimer/AcidAnimCont/RainParticleContainer/Particle System").GetComponent<ParticleSystem>();
                References.kenjiAcidRainHitParticles = References.kenjiAcidRainObj.transform.Find("AcidRainTimer/AcidAnimCont/RainParticleContainer/Particle System/RainHitParticle").GetComponent<ParticleSystem>();

                References.kenjiAcidStormyRainParticles = References.kenjiAcidRainObj.transform.Find("AcidRainTimer/AcidAnimCont/StormyRainParticleContainer/Particle System").GetComponent<ParticleSystem>();
                References.kenjiAcidStormyRainHitParticles = References.kenjiAcidRainObj.transform.Find("AcidRainTimer/AcidAnimCont/StormyRainParticleContainer/Particle System/RainHitParticle").GetComponent<ParticleSystem>();
                // The stormy container and its HurtZone are stored as GameObjects rather than
                // ParticleSystems; only the hurt zone is passed on below.
                References.kenjiAcidStormyRainObj = References.kenjiAcidRainObj.transform.Find("AcidRainTimer/AcidAnimCont/StormyRainParticleContainer").gameObject;
                References.kenjiAcidStormyRainHurtZoneObj = References.kenjiAcidRainObj.transform.Find("AcidRainTimer/AcidAnimCont/StormyRainParticleContainer/HurtZone").gameObject;

                Utilities.SetParticleEffects(References.kenjiAcidRainParticles);
                Utilities.SetParticleEffects(References.kenjiAcidRainHitParticles);

                Utilities.SetParticleEffects(References.kenjiAcidStormyRainParticles);
                Utilities.SetParticleEffects(References.kenjiAcidStormyRainHitParticles);

                // Hands the stored hurt zone object to the JLL compatibility helper. This is
                // reached only when the acid rain object was found.
                Compatibility.JLLCompatibility.TrySetDamageTrigger(References.kenjiAcidStormyRainHurtZoneObj);
            }
            else
            {
                Plugin.LogDebug("Could not find Acid-Rain weather effects");
            }
        }
    }

    #endregion Awake


    #region Start

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.Start))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> StartOfRound_Trans_Start(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> code = new List<CodeInstruction>(instructions);
        Plugin.LogDebug($"Attempting to transpile 'Start' for 'StartOfRound'");

        MethodInfo refreshPlayerVoiceEffectsMethod = Method(typeof(StartOfRoundPatches), nameof(RefreshPlayerVoiceEffects));
        MethodInfo itemScanNodesVelocityFixMethod = Method(typeof(StartOfRoundPatches), nameof(TryAddRigidBodyToItemScanNodes));

        // Inserting at index 0 needs no search, so this patch always applies. The voice refresh
        // runs first and the scan node pass second, both before any original Start code, each
        // receiving the instance through Ldarg_0.
        code.InsertRange(0, new[]
        {
            new CodeInstruction(OpCodes.Ldarg_0), // StartOfRound class
            new CodeInstruction(OpCodes.Call, refreshPlayerVoiceEffectsMethod),

            new CodeInstruction(OpCodes.Ldarg_0), // StartOfRound class
            new CodeInstruction(OpCodes.Call, itemScanNodesVelocityFixMethod)
        });

        return code;
    }

    /// <summary>
    /// Walks every item prefab in allItemsList. For each one with a GrabbableObject, it gives the
    /// first ScanNodeProperties found in its hierarchy a kinematic Rigidbody. Null prefabs and
    /// prefabs without a GrabbableObject are skipped.
    /// </summary>
    internal static void TryAddRigidBodyToItemScanNodes(StartOfRound startOfRound)
    {
        for (int i = 0; i < startOfRound.allItemsList.itemsList.Count; i++)
        {
            GameObject itemObj = startOfRound.allItemsList.itemsList[i].spawnPrefab;

            if (itemObj == null) continue;

            // Check if the item has a GrabbableObject component
            if (itemObj.TryGetComponent(out GrabbableObject grabObj))
            {
                // GetComponentInChildren also checks the item's own GameObject and returns only
                // the first match, so any further scan nodes are left alone.
                ScanNodeProperties scanNode = grabObj.GetComponentInChildren<ScanNodeProperties>(); // GetComponentInChildren

                // The Unity null check on scanNode and the TryGetComponent test mean a second run
                // adds no duplicate Rigidbody. Because the component is added to the prefab,
                // instances spawned afterwards carry it too.
                if (scanNode
                    && !scanNode.TryGetComponent<Rigidbody>(out _)) // Rigidbody
                {
                    Rigidbody rigidBody = scanNode.gameObject.AddComponent<Rigidbody>();
                    // Kinematic, so gravity and physics forces do not move the scan node.
                    rigidBody.isKinematic = true;
                }
            }
        } // End For Loop
    }

    #endregion Start

    #region EndOfGameClientRpc

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.EndOfGameClientRpc))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> StartOfRound_Trans_EndOfGameClientRpc(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> code = new List<CodeInstruction>(instructions);
        Plugin.LogDebug($"Attempting to transpile 'EndOfGameClientRpc' for 'StartOfRound'");

        // The Instance property is matched by its getter method name, since the IL calls
        // get_Instance.
        MethodInfo getInstanceMethod = Method(typeof(SoundManager), "get_Instance");
        FieldInfo playingOutsideMusicField = Field(typeof(SoundManager), nameof(SoundManager.playingOutsideMusic));
        MethodInfo refreshPlayerVoiceEffectsMethod = Method(typeof(StartOfRoundPatches), nameof(RefreshPlayerVoiceEffects));

        List<PatchUtils.OpcodeMatch> structTransLocation = new List<PatchUtils.OpcodeMatch>()
        {
            new PatchUtils.OpcodeMatch(OpCodes.Call, getInstanceMethod),
            new PatchUtils.OpcodeMatch(OpCodes.Ldc_I4_0),
            new PatchUtils.OpcodeMatch(OpCodes.Stfld, playingOutsideMusicField)
        };

        int startLoc = LocateCodeSegment(0, code, structTransLocation);

        if (startLoc == -1)
        {
            Plugin.LogWarning($"Could not transpile 'EndOfGameClientRpc' on 'StartOfRound.EndOfGameClientRpc'!");
            return code;
        }

        // Inserted before the get_Instance call, so the refresh runs immediately before
        // playingOutsideMusic is set to false.
        code.InsertRange(startLoc, new[]
        {
            new CodeInstruction(OpCodes.Ldarg_0), // StartOfRound class
            new CodeInstruction(OpCodes.Call, refreshPlayerVoiceEffectsMethod),
        });

        return code;
    }

    /// <summary>
    /// Shared by the Start and EndOfGameClientRpc patches. It first rebuilds the voice playback
    /// objects, then clears per-player underwater and muffling state for players whose voice audio
    /// has an OccludeAudio. It calls UpdatePlayerVoiceEffects last, so voice effects are recomputed
    /// from the cleared state.
    /// </summary>
    internal static void RefreshPlayerVoiceEffects(StartOfRound startOfRound)
    {
        startOfRound.RefreshPlayerVoicePlaybackObjects();

        for (int i = 0; i < startOfRound.allPlayerScripts.Length; i++)
        {
            PlayerControllerB player = startOfRound.allPlayerScripts[i];

            if (player == null) continue;

            // Players with no voice settings, no voice audio, or no OccludeAudio on that audio are
            // left completely unchanged, including their underwater flags.
            if (player.currentVoiceChatIngameSettings?.voiceAudio != null
                && player.currentVoiceChatIngameSettings.voiceAudio.TryGetComponent<OccludeAudio>(out OccludeAudio occludeAudioComponent))
            {
                if (player.underwaterCollider != null) // Leave Quicksand if player happens to be underwater while leaving
                {
                    // OnExit is given the player's own Collider. If the underwater collider has no
                    // QuicksandTrigger, nothing is exited, but the flags below are still cleared.
                    QuicksandTrigger quicksandTrigger = player.underwaterCollider.gameObject.GetComponent<QuicksandTrigger>();
                    if (quicksandTrigger != null)
                        quicksandTrigger.OnExit(player.gameObject.GetComponent<Collider>());
                }

                player.isUnderwater = false;
                player.isFaceUnderwaterOnServer = false;
                player.wasUnderwaterLastFrame = false;

                player.voiceMuffledByEnemy = false;

                // Disables the low-pass override on this player's voice and writes a fixed value
                // back into lowPassOverride.
                occludeAudioComponent.overridingLowPass = false;
                occludeAudioComponent.lowPassOverride = 20000f;
            }
        }

        startOfRound.UpdatePlayerVoiceEffects();
    }

    #endregion EndOfGameClientRpc

    #region ResetPlayersLoadedValueClientRpc

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.ResetPlayersLoadedValueClientRpc))]
    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> StartOfRound_Trans_ResetPlayersLoadedValueClientRpc(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> code = new List<CodeInstruction>(instructions);
        Plugin.LogDebug($"Attempting to transpile 'ResetPlayersLoadedValueClientRpc' for 'StartOfRound'");

        FieldInfo currentPlanetAnimatorField = Field(typeof(StartOfRound), nameof(StartOfRound.currentPlanetAnimator));
        FieldInfo beganLoadingNewLevelField = Field(typeof(StartOfRound), nameof(StartOfRound.beganLoadingNewLevel));

        // Matches this.currentPlanetAnimator compared with null and the Brfalse that follows; the
        // Call entry names no method.
        List<PatchUtils.OpcodeMatch> structTransLocation = new List<PatchUtils.OpcodeMatch>()
        {
            new PatchUtils.OpcodeMatch(OpCodes.Ldarg_0),
            new PatchUtils.OpcodeMatch(OpCodes.Ldfld, currentPlanetAnimatorField),
            new PatchUtils.OpcodeMatch(OpCodes.Ldnull),
            new PatchUtils.OpcodeMatch(OpCodes.Call),
            new PatchUtils.OpcodeMatch(OpCodes.Brfalse)
        };

        int startLoc = LocateCodeSegment(0, code, structTransLocation);

        if (startLoc == -1)
        {
            Plugin.LogWarning($"Could not transpile 'ResetPlayersLoadedValueClientRpc' on 'StartOfRound.ResetPlayersLoadedValueClientRpc'!");
            return code;
        }

        // Places the store ahead of the whole null check, so beganLoadingNewLevel is set to true
        // before that check runs, regardless of its result.
        code.InsertRange(startLoc, new[]
        {
            new CodeInstruction(OpCodes.Ldarg_0), // StartOfRound class
            new CodeInstruction(OpCodes.Ldc_I4_1),
            new CodeInstruction(OpCodes.Stfld, beganLoadingNewLevelField),
        });

        return code;
    }

    #endregion ResetPlayersLoadedValueClientRpc
}

/*
 * Helpers used across the mod. They keep a one-slot snapshot of an Animator's parameters and
 * per-layer states that can be stored and later replayed. They check vehicle protection through
 * the player's IPlayerManager physics region. They make particles die on collision or trigger, and
 * they test for rain using both custom weather particles and the game's weather effects. The
 * snapshot lives in shared static arrays, so each StoreParameters call replaces the last one.
 */
using GameNetcodeStuff;
using RalreTix.Interfaces;
using UnityEngine;

namespace RalreTix.Utils;

/// <summary>
///     A collection of useful methods across multiple areas.
/// </summary>
public static class Utilities
{
    public static readonly int stopAnimationID = Animator.StringToHash("SA_stopAnimation");

    public static bool disableAnimationSync = false;

    /// <summary>
    /// These start empty, so calling RestoreParameters before any store restores nothing.
    /// </summary>
    private static float[] storedParameters = [];
    private static bool[] storedBools = [];
    private static int[] storedInts = [];
    private static AnimationInfo[] storedAnimations = [];

    public static void StoreParameters(Animator playerAnimator)
    {
        var animatorParams = playerAnimator.parameters;
        // Each array is sized to the full parameter count, but only the slot matching a
        // parameter's type is written. For example, [Float speed, Bool grounded] fills
        // storedParameters[0] and storedBools[1] and leaves other slots at defaults. Trigger
        // parameters are not captured.
        storedParameters = new float[animatorParams.Length];
        storedBools = new bool[animatorParams.Length];
        storedInts = new int[animatorParams.Length];
        storedAnimations = new AnimationInfo[playerAnimator.layerCount];

        for (var i = 0; i < animatorParams.Length; i++)
        {
            var param = animatorParams[i];
            switch (param.type)
            {
                case AnimatorControllerParameterType.Float:
                    storedParameters[i] = playerAnimator.GetFloat(param.name);
                    break;
                case AnimatorControllerParameterType.Int:
                    storedInts[i] = playerAnimator.GetInteger(param.name);
                    break;
                case AnimatorControllerParameterType.Bool:
                    storedBools[i] = playerAnimator.GetBool(param.name);
                    break;
            }
        }

        for (var i = 0; i < playerAnimator.layerCount; i++)
        {
            var currentState = playerAnimator.GetCurrentAnimatorStateInfo(i);
            var animStateInfo = new AnimationInfo
            {
                stateName = currentState.fullPathHash.ToString(), normalizedTime = currentState.normalizedTime
            };
            storedAnimations[i] = animStateInfo;
        }
    }

    public static void RestoreParameters(Animator playerAnimator)
    {
        var animatorParams = playerAnimator.parameters;
        // Values are matched by index, so restoring assumes the same parameter order as when
        // stored. Indices past the stored length are skipped.
        for (var i = 0; i < animatorParams.Length; i++)
        {
            var param = animatorParams[i];
            switch (param.type)
            {
                case AnimatorControllerParameterType.Float:
                    if (i >= storedParameters.Length) continue;
                    playerAnimator.SetFloat(param.name, storedParameters[i]);
                    break;
                case AnimatorControllerParameterType.Int:
                    if (i >= storedInts.Length) continue;
                    playerAnimator.SetInteger(param.name, storedInts[i]);
                    break;
                case AnimatorControllerParameterType.Bool:
                    if (i >= storedBools.Length) continue;
                    playerAnimator.SetBool(param.name, storedBools[i]);
                    break;
            }
        }

        for (var i = 0; i < playerAnimator.layerCount; i++)
        {
            if (i >= storedAnimations.Length) continue;
            var currentAnim = storedAnimations[i];
            // Each layer's state was saved as its full path hash in string form. It is parsed back
            // to the int Animator.Play takes and resumes at the saved normalized time.
            playerAnimator.Play(int.Parse(currentAnim.stateName), i, currentAnim.normalizedTime);
        }
    }

    public static bool IsTargetPlayerProtectedByVehicle(PlayerControllerB player, VehicleController vehicle,
        EnemyAI enemyAi)
    {
        // Only players implementing IPlayerManager and having a current physics region can be
        // protected. The region decides the rest.
        if (player is not IPlayerManager playerManager)
            return false;

        var currentPlayerPhysicsRegion = playerManager.CurrentPlayerPhysicsRegion;
        if (currentPlayerPhysicsRegion == null) return false;

        return currentPlayerPhysicsRegion.IsPlayerProtectedFromEnemy(player, enemyAi);
    }

    internal static bool IsPlayerProtectedByVehicle(EnemyAI enemyAi, PlayerControllerB player)
    {
        if (player is not IPlayerManager playerManager)
            return false;

        var currentPlayerPhysicsRegion = playerManager.CurrentPlayerPhysicsRegion;

        if (currentPlayerPhysicsRegion == null)
        {
            return false;
        }

        return currentPlayerPhysicsRegion.IsPlayerProtectedFromEnemy(player, enemyAi);
    }

    public static void SetParticleEffects(ParticleSystem particleSystem)
    {
        if (particleSystem == null)
        {
            return;
        }


        // Modules are struct views onto the system, so editing these locals changes it. The OR
        // adds layer bit 30 (1 << 30) without dropping existing layers, and lifetimeLoss 1 removes
        // a particle at its first collision.
        var collision = particleSystem.collision;
        collision.enabled = true;
        collision.collidesWith |= 1 << 30;
        collision.lifetimeLoss = 1f;

        var trigger = particleSystem.trigger;
        trigger.enabled = true;
        trigger.colliderQueryMode = ParticleSystemColliderQueryMode.Disabled;
        trigger.enter = ParticleSystemOverlapAction.Kill;
        trigger.exit = ParticleSystemOverlapAction.Kill;
        trigger.inside = ParticleSystemOverlapAction.Kill;
    }

    public static bool IsItRaining()
    {
        // Check if custom moon weather is active
        if ((References.wesleyHurricaneRainParticles != null && References.wesleyHurricaneRainParticles.isEmitting) ||
            (References.wesleyForsakenRainParticles != null && References.wesleyForsakenRainParticles.isEmitting))
            return true;
        // Like the check above, a custom system counts only when it exists and is emitting.
        if ((References.kenjiAcidRainParticles != null && References.kenjiAcidRainParticles.isEmitting) ||
            (References.kenjiAcidStormyRainParticles != null && References.kenjiAcidStormyRainParticles.isEmitting))
            return true;


        // Moon weather and rain weather
        return TimeOfDay.Instance.effects[(int)LevelWeatherType.Rainy].effectEnabled ||
               TimeOfDay.Instance.effects[(int)LevelWeatherType.Stormy].effectEnabled ||
               TimeOfDay.Instance.effects[(int)LevelWeatherType.Flooded].effectEnabled;
    }

    private struct AnimationInfo
    {
        public string stateName;
        public float normalizedTime;
    }
}

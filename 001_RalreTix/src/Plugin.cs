/*
 * Sets up the mod under BepInEx. Awake runs once: it publishes the logger and instance, binds the
 * config, loads a shared asset bundle from beside the plugin file and then applies Harmony
 * patches. The static Log helpers wrap the BepInEx logger, and only LogDebug checks the config
 * toggle.
 */
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using RalreTix.Utils;
using UnityEngine;

namespace RalreTix;

/// <summary>
/// Soft dependencies let these plugins be absent without blocking load, while ordering them first
/// when present; CompatibilityUtils looks up the same identifiers.
/// </summary>
[BepInPlugin("quaremex.ralretix", "RalreTix", "1.0.26")]
[BepInDependency("JacobG5.JLL", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("DiggC.CruiserImproved", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("ImmersiveVisor", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("voxx.LethalElementsPlugin", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("mrov.WeatherRegistry", BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BaseUnityPlugin
{
    internal static bool initialized;
    public static Plugin Instance { get; private set; }
    internal static ManualLogSource Logger { get; private set; }
    internal static Harmony? Harmony { get; set; }

    public void Awake()
    {
        // The static flag makes any later Awake return before touching Instance, config or
        // patches.
        if (initialized) return;
        initialized = true;

        // Logger and Instance must be set before InitConfig, which reads Instance.Config. The
        // config must exist before Patch, because LogDebug reads EnableDebugLogging.Value.
        Logger = base.Logger;
        Instance = this;

        UserConfig.InitConfig();
        LoadAssetBundle();

        Patch();

        LogInfo("quaremex.ralretix v1.0.26 has loaded!");
    }

    internal void LoadAssetBundle()
    {
        // Info.Location is the plugin's own file, so the bundle is looked up in that folder. A
        // missing or unreadable file yields null, and only an error is logged.
        var assetBundlePath = Path.Combine(Path.GetDirectoryName(Info.Location), "quaremexsharedassets");
        var sharedAssetsBundle = AssetBundle.LoadFromFile(assetBundlePath);
        if (sharedAssetsBundle == null)
        {
            LogError("[AssetBundle] Failed to load asset bundle: sharedAssetsBundle");
            return;
        }

        LogInfo("[AssetBundle] Successfully loaded asset bundle: sharedAssetsBundle");
    }

    internal static void Patch()
    {
        // A repeated Patch reuses the existing instance. Compatibility patches are applied before
        // the assembly-wide PatchAll.
        Harmony ??= new Harmony("quaremex.ralretix");

        LogDebug("Patching...");

        CompatibilityUtils.Init(Harmony);

        Harmony.PatchAll();

        LogDebug("Finished patching!");
    }

    internal static void Unpatch()
    {
        LogDebug("Unpatching...");

        Harmony?.UnpatchSelf();

        LogDebug("Finished unpatching!");
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void LogMessage(string messageLog)
    {
        Logger.LogMessage(messageLog);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void LogDebug(string debugLog)
    {
        if (!UserConfig.EnableDebugLogging.Value) return;
        Logger.LogDebug(debugLog);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void LogInfo(string infoLog)
    {
        Logger.LogInfo(infoLog);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void LogWarning(string warningLog)
    {
        Logger.LogWarning(warningLog);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void LogError(string errorLog)
    {
        Logger.LogError(errorLog);
    }
}

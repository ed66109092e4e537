using System;
using System.IO;
using ElteRel;
using Xunit;

namespace Tests;

/// <summary>Loading the plug-ins, each case through the example, run as a child process on a prepared game folder, and its log.</summary>
public class LoadingTests
{
    private const string DebugOn = "[Debug]\nDebug-Logging = true\n";
    private static readonly string[] Others = ["JLL", "LethalElements", "ImmersiveVisor", "CruiserImproved", "WeatherRegistry"];

    private static readonly string[] Detected =
    [
        "[Debug: RalreTix] CROSS-COMPATIBILITY - JLL detected", "[Debug: RalreTix] CROSS-COMPATIBILITY - LethalElements detected.",
        "[Debug: RalreTix] CROSS-COMPATIBILITY - ImmersiveVisor detected.", "[Debug: RalreTix] CROSS-COMPATIBILITY - CruiserImproved detected",
        "[Debug: RalreTix] CROSS-COMPATIBILITY - WeatherRegistry detected", "[Debug: ElteRel] CROSS-COMPATIBILITY - CruiserImproved detected",
        "[Debug: ElteRel] CROSS-COMPATIBILITY - JLL & RalreTix detected"
    ];

    private static string Config(string root) => Path.Combine(root, "BepInEx", "config", "quaremex.ralretix.cfg");

    private static string Run(string config, string[] plugins, bool bundle = true)
    {
        var root = GameRoot.Prepare(plugins);
        Directory.CreateDirectory(Path.GetDirectoryName(Config(root)));
        File.WriteAllText(Config(root), config);
        if (!bundle) File.Delete(Path.Combine(root, "BepInEx", "plugins", "RalreTix", "quaremexsharedassets"));
        return GameRoot.RunExample(root) + File.ReadAllText(Config(root));
    }

    [Fact]
    public void RalreTixLoads()
    {
        // An entry that no Bind claims is dropped; Debug-Logging is written with its default, and debug lines stay off.
        var log = Run("[Old]\nStale = 1\n", ["RalreTix"]);
        Assert.Contains("[Info: RalreTix] [AssetBundle] Successfully loaded asset bundle: sharedAssetsBundle", log);
        Assert.Contains("[Info: RalreTix] quaremex.ralretix v1.0.26 has loaded!", log);
        Assert.Contains("[Debug]" + Environment.NewLine + "Debug-Logging = false", log);
        Assert.DoesNotContain("Stale", log);
        Assert.DoesNotContain("Patching...", log);

        // With debug logging on and no bundle, the failure is logged and patching still happens.
        log = Run(DebugOn, ["RalreTix"], bundle: false);
        Assert.Contains("[Error: RalreTix] [AssetBundle] Failed to load asset bundle: sharedAssetsBundle", log);
        Assert.Contains("[Debug: RalreTix] Patching...", log);
        Assert.Contains("[Debug: RalreTix] Finished patching!", log);
        Assert.Contains("Debug-Logging = true", log);
    }

    [Fact]
    public void ElteRelLoads() =>
        Assert.Contains($"[Info: {MyPluginInfo.PLUGIN_NAME}] {MyPluginInfo.PLUGIN_GUID} v{MyPluginInfo.PLUGIN_VERSION} has loaded!", Run("", ["ElteRel"]));

    [Fact]
    public void SoftDependencies()
    {
        // Present, each stand-in starts before both plug-ins and each is detected.
        var log = Run(DebugOn, [.. Others, "RalreTix", "ElteRel"]);
        Assert.All(Detected, line => Assert.Contains(line, log));
        var first = Math.Min(log.IndexOf("Loading [RalreTix "), log.IndexOf("Loading [ElteRel "));
        Assert.All(Others, name => Assert.InRange(log.IndexOf($"Loading [{name} "), 0, first));

        log = Run(DebugOn, ["RalreTix", "ElteRel"]);
        Assert.All(Detected, line => Assert.DoesNotContain(line, log));
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using Xunit;

namespace Tests;

/// <summary>Game folders for the hosts: copies of the one that the build lays out beside the tests, each with a chosen set of plug-ins.</summary>
public static class GameRoot
{
    public static readonly string[] DefaultPlugins = ["RalreTix", "ElteRel", "JLL", "LethalElements", "ImmersiveVisor", "WeatherRegistry"];
    private static readonly string Built = AppContext.BaseDirectory;

    /// <summary>A fresh temporary game folder with the game, the patchers and the named plug-ins (from BepInEx/plugins or OtherPlugins).</summary>
    public static string Prepare(params string[] plugins)
    {
        var root = Directory.CreateTempSubdirectory("ralretix-").FullName;
        Copy(Path.Combine(Built, "Managed"), Path.Combine(root, "Managed"));
        Copy(Path.Combine(Built, "BepInEx", "patchers"), Path.Combine(root, "BepInEx", "patchers"));
        Directory.CreateDirectory(Path.Combine(root, "BepInEx", "plugins"));
        foreach (var plugin in plugins)
            Copy(new[] { Path.Combine(Built, "BepInEx", "plugins", plugin), Path.Combine(Built, "OtherPlugins", plugin) }.First(Directory.Exists),
                Path.Combine(root, "BepInEx", "plugins", plugin));
        return root;
    }

    private static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
    }

    /// <summary>Runs the example on a prepared game folder and returns its log, BepInEx/LogOutput.log.</summary>
    public static string RunExample(string root)
    {
        var (code, output) = Run(Path.Combine(Built, "example.dll"), root);
        Assert.True(code == 0, output);
        return File.ReadAllText(Path.Combine(root, "BepInEx", "LogOutput.log"));
    }

    /// <summary>Runs a static scenario method in a child process booted with the given plug-ins; fails with its output unless the scenario returns.</summary>
    public static void RunScenario(Action scenario, params string[] plugins)
    {
        var (code, output) = Run(Path.Combine(Built, "tests.dll"), string.Join(",", plugins), $"{scenario.Method.DeclaringType.FullName}.{scenario.Method.Name}");
        Assert.True(code == 0, output);
    }

    private static (int, string) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }
}

/// <summary>The in-process host, booted once per test process with the default plug-ins. Tests that use it join [Collection(HostCollection.Name)].</summary>
public sealed class HostFixture
{
    public HostFixture() => Host.Boot(Root = GameRoot.Prepare(GameRoot.DefaultPlugins));
    public string Root { get; }
}

[CollectionDefinition(Name)]
public class HostCollection : ICollectionFixture<HostFixture>
{
    public const string Name = "Host";
}

public static class Program
{
    /// <summary>`dotnet tests.dll plug-in,... Namespace.Class.Method`: boots the host with those plug-ins in a fresh game folder, then runs the static scenario.</summary>
    public static int Main(string[] args)
    {
        try
        {
            Host.Boot(GameRoot.Prepare(args[0].Split(',', StringSplitOptions.RemoveEmptyEntries)));
            var split = args[1].LastIndexOf('.');
            typeof(Program).Assembly.GetType(args[1][..split], true)
                .GetMethod(args[1][(split + 1)..], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            return 1;
        }
    }
}

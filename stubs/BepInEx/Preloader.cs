// Stand-in for BepInEx's preloader: runs the patchers on the game's assembly before anything loads it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;

namespace BepInEx.Preloader
{
    public static class Preloader
    {
        private const string Target = "Assembly-CSharp.dll";

        public static void Run()
        {
            // Each start writes a new log, as BepInEx does.
            File.Delete(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"));
            var game = AssemblyDefinition.ReadAssembly(Path.Combine(Paths.ManagedPath, Target));
            // A patcher is a public static class with TargetDLLs and Patch(AssemblyDefinition).
            foreach (var type in Directory.GetFiles(Paths.PatcherPluginPath, "*.dll", SearchOption.AllDirectories)
                         .SelectMany(file => Assembly.LoadFrom(file).GetExportedTypes()).Where(type => type.IsAbstract && type.IsSealed))
                if (type.GetProperty("TargetDLLs")?.GetValue(null) is IEnumerable<string> targets && targets.Contains(Target))
                    type.GetMethod("Patch", new[] { typeof(AssemblyDefinition) })?.Invoke(null, new object[] { game });
            var stream = new MemoryStream();
            game.Write(stream);
            var patched = Assembly.Load(stream.ToArray());
            // On .NET this event follows a failed lookup of the default load context.
            System.AppDomain.CurrentDomain.AssemblyResolve += (_, args) => new AssemblyName(args.Name).Name == game.Name.Name ? patched : null;
        }
    }
}

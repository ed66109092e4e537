using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace RalreTix.Preloader;

/// <summary>
/// Makes the game's PlayerControllerB implement RalreTix's IPlayerManager before the game's assembly loads:
/// each of the interface's properties becomes an auto-property with its own backing field.
/// </summary>
public static class PlayerManagerPatcher
{
    public static IEnumerable<string> TargetDLLs { get; } = ["Assembly-CSharp.dll"];

    public static void Patch(AssemblyDefinition assembly)
    {
        var module = assembly.MainModule;
        // The interface is read from RalreTix.dll as metadata, loading nothing; without RalreTix there is none to implement.
        var path = Directory.GetFiles(Paths.PluginPath, "RalreTix.dll", SearchOption.AllDirectories).FirstOrDefault();
        if (path == null) return;
        using var ralretix = ModuleDefinition.ReadModule(path);
        var manager = ralretix.GetType("RalreTix.Interfaces.IPlayerManager");
        var player = module.GetType("GameNetcodeStuff.PlayerControllerB");
        player.Interfaces.Add(new InterfaceImplementation(module.ImportReference(manager)));

        const MethodAttributes accessor = MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final |
                                          MethodAttributes.NewSlot | MethodAttributes.HideBySig | MethodAttributes.SpecialName;
        foreach (var property in manager.Properties)
        {
            var type = Import(module, property.PropertyType);
            var field = new FieldDefinition($"<{property.Name}>k__BackingField", FieldAttributes.Private, type);
            var getter = new MethodDefinition("get_" + property.Name, accessor, type);
            var il = getter.Body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ret);
            var setter = new MethodDefinition("set_" + property.Name, accessor, module.TypeSystem.Void);
            setter.Parameters.Add(new ParameterDefinition("value", ParameterAttributes.None, type));
            il = setter.Body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, field);
            il.Emit(OpCodes.Ret);
            player.Fields.Add(field);
            player.Methods.Add(getter);
            player.Methods.Add(setter);
            player.Properties.Add(new PropertyDefinition(property.Name, PropertyAttributes.None, type) { GetMethod = getter, SetMethod = setter });
        }
    }

    // A type of the game's own assembly maps to its definition there (importing it would make the assembly
    // reference itself); any other type is imported, and a generic instance is mapped argument by argument.
    private static TypeReference Import(ModuleDefinition module, TypeReference type)
    {
        if (type is GenericInstanceType generic)
        {
            var instance = new GenericInstanceType(Import(module, generic.ElementType));
            foreach (var argument in generic.GenericArguments) instance.GenericArguments.Add(Import(module, argument));
            return instance;
        }
        return type.Scope is AssemblyNameReference scope && scope.Name == module.Assembly.Name.Name
            ? module.GetType(type.FullName)
            : module.ImportReference(type);
    }
}

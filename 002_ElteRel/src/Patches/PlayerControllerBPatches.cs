using System.Reflection.Emit;
using GameNetcodeStuff;
using HarmonyLib;
using ElteRel.Utils;
using UnityEngine;

namespace ElteRel.Patches;

/// <summary>
/// Holds no patches; Plugin still passes it to PatchAll when RalreTix is absent.
/// </summary>
public static class PlayerControllerBPatches
{

}

using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using GameNetcodeStuff;
using HarmonyLib;
using RalreTix.Components;
using RalreTix.Interfaces;
using RalreTix.Utils;
using UnityEngine;
using VoxxWeatherPlugin.Utils;
using VoxxWeatherPlugin.Weathers;

using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Compatibility;

/// <summary>
/// Partial class that holds all patches relating to
/// heatwaves.
/// </summary>
internal static partial class LethalElementsCompatibility
{
	/// <summary>
	/// Makes 'CheckConditionsForHeatingStop' also return true when the
	/// player is cooled by their current region.
	/// </summary>
	/// <param name="instructions">The instructions to transpile</param>
	/// <param name="generator">The 'ILGenerator' that is part of transpiling</param>
	/// <returns>The transpiled code instructions</returns>
	[HarmonyPatch(typeof(VoxxWeatherPlugin.Patches.HeatwavePatches), nameof(VoxxWeatherPlugin.Patches.HeatwavePatches.CheckConditionsForHeatingStop))]
	[HarmonyTranspiler]
	internal static IEnumerable<CodeInstruction> HeatwavePatches_Trans_CheckConditionsForHeatingStop(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
	{
		var code = instructions.ToList();

		Plugin.LogDebug($"Attempting to transpile 'CheckConditionsForHeatingStop' for 'HeatwavePatches'");
		
		var isLocalPlayerCooledMethod = Method(typeof(LethalElementsCompatibility), nameof(IsLocalPlayerCooled));
		
		// The first ret in the method is used; this assumes the method has a single return of its
		// result.
		List<OpcodeMatch> matches = new List<OpcodeMatch> {
			new OpcodeMatch(OpCodes.Ret)
		};

		int start = PatchUtils.LocateCodeSegment(0, code, matches);

		if (start == -1) {
			Plugin.LogError($"Failed to transpile 'HeatwavePatches.CheckConditionsForHeatingStop'!");
			return code;
		}

		Label branchIfTrue = generator.DefineLabel();

		// Label Jump;
		// if (<return val> || <player is cooled>) return true;
		// Jump:
		//		return false;

		code[start].labels.Add(branchIfTrue);
		// Result true: the duplicate stays on the stack for the ret. Otherwise it is popped and
		// IsLocalPlayerCooled supplies the return value, so the result is original OR cooled.
		code.InsertRange(start, new[] {
			new CodeInstruction(OpCodes.Dup), // Duplicate result
			new CodeInstruction(OpCodes.Brtrue_S, branchIfTrue), // If duplicate result is true, jump
			new CodeInstruction(OpCodes.Pop), // Pop the duplicate
			new CodeInstruction(OpCodes.Ldarg_0), // Push local player
			new CodeInstruction(OpCodes.Call, isLocalPlayerCooledMethod) // Check if player is cooled
		});

		return code;
	}

	/// <summary>
	/// Inserts a call to 'CheckConditionsForAndSetOverheating' right before
	/// the 'isInHeatZone' check.
	/// </summary>
	/// <param name="instructions">The instructions to transpile</param>
	/// <returns>The transpiled codes</returns>
	[HarmonyPatch(typeof(VoxxWeatherPlugin.Patches.HeatwavePatches), nameof(VoxxWeatherPlugin.Patches.HeatwavePatches.HeatStrokePatchLatePostfix))]
	[HarmonyTranspiler]
	internal static IEnumerable<CodeInstruction> HeatwavePatches_Trans_HeatStrokePatchLatePostfix(IEnumerable<CodeInstruction> instructions)
	{
		var code = instructions.ToList();

		Plugin.LogDebug($"Attempting to transpile 'HeatStrokePatchLatePostfix' for 'HeatwavePatches'");

		var isInHeatZoneField = Field(typeof(PlayerEffectsManager), nameof(PlayerEffectsManager.isInHeatZone));
		var checkConditionsForAndSetOverheatingMethod = Method(typeof(LethalElementsCompatibility), nameof(CheckConditionsForAndSetOverheating));

		List<OpcodeMatch> matches = new List<OpcodeMatch> {
			new OpcodeMatch(OpCodes.Ldsfld, isInHeatZoneField),
			new OpcodeMatch(OpCodes.Brtrue)
		};

		int start = PatchUtils.LocateCodeSegment(0, code, matches);

		if (start == -1) {
			Plugin.LogError($"Could not locate 'isInHeatZone' check in 'HeatwavePatches.HeatStrokePatchLatePostfix'!");
			return code;
		}

		// The labels are moved onto the inserted call so that jumps aimed at the check also run
		// the heating step first.
		var labels = code[start].ExtractLabels();

		code.InsertRange(start, new[] {
			new CodeInstruction(OpCodes.Ldarg_0).WithLabels(labels),
			new CodeInstruction(OpCodes.Call, checkConditionsForAndSetOverheatingMethod)
		});


		return code;
	}

	/// <summary>
	/// Checks if the player is heated by their current region, and marks
	/// them as being in a heat zone if true.
	/// </summary>
	/// <param name="localPlayer">The player to check</param>
	internal static void CheckConditionsForAndSetOverheating(PlayerControllerB localPlayer)
	{
		bool isHeated = false;

		if (localPlayer is IPlayerManager localManager && localManager.CurrentPlayerPhysicsRegion && localManager.CurrentPlayerPhysicsRegion.IsLocalPlayerHeated()) {
			isHeated = true;
		}

		// This only ever sets the flag to true, so a heat zone already found by the original code
		// is never cleared.
		if (isHeated)
		{
			PlayerEffectsManager.isInHeatZone = true;
		}
	}

	/// <summary>
	/// Prevents heating from pausing while the player is inside a physics region.
	/// </summary>
	/// <param name="playerController">The controlled player</param>
	/// <param name="__runOriginal">Should RunOriginal be true</param>
	/// <param name="__result">Should stop pausing</param>
	/// <returns>RunOriginal</returns>
	[HarmonyPatch(typeof(VoxxWeatherPlugin.Patches.HeatwavePatches), nameof(VoxxWeatherPlugin.Patches.HeatwavePatches.CheckConditionsForHeatingPause))]
	[HarmonyPrefix]
	internal static bool HeatwavePatches_Pre_CheckConditionsForHeatingPause(PlayerControllerB playerController, bool __runOriginal, ref bool __result)
	{
		// When an earlier prefix has already skipped the original, this one does so too, leaving
		// __result as it was.
		if (!__runOriginal)
			return false;

		if (playerController is IPlayerManager playerManager && playerManager.CurrentPlayerPhysicsRegion)
		{
			// False means heating does not pause while the player is in a physics region.
			__result = false;
			return false;
		}

		return true;
	}

	[HarmonyPatch(typeof(VoxxWeatherPlugin.Utils.PlayerEffectsManager), nameof(VoxxWeatherPlugin.Utils.PlayerEffectsManager.SetPlayerTemperature))]
	[HarmonyPrefix]
	internal static void PlayerEffectsManager_Pre_SetPlayerTemperature(PlayerEffectsManager __instance, float temperatureDelta)
	{
		// Only while a heatwave is active; otherwise the transfer rate stays as it was.
		if (!HeatwaveWeather.Instance || !HeatwaveWeather.Instance.IsActive)
			return;

		var localPlayer = GameNetworkManager.Instance.localPlayerController;

		bool isCoolingPlayer = IsLocalPlayerCooled(localPlayer);
		bool isHeatingPlayer = IsLocalPlayerHeated(localPlayer);
		
		// Heating wins over cooling for the accelerated flag. Outside any region the rate is left
		// alone.
		if (isCoolingPlayer || isHeatingPlayer)
			PlayerEffectsManager.heatTransferRate = GetHeatTransferRateLocalPlayer(localPlayer, isHeatingPlayer);
	}
}

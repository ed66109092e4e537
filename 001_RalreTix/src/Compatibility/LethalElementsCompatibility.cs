/*
 * Adapts VoxxWeatherPlugin's blizzard to this mod's physics regions. A transpiler injects
 * CheckAndSetIsWindAllowedForZone into BlizzardWeather.Update right after the local player is
 * read. When the player has a physics region, that helper sets wind, blizzard state and
 * PlayerEffectsManager.heatTransferRate itself, and Update then returns early. A postfix on
 * SetColdZoneState overrides the cold-zone flag from the region's heating or cooling. The cooled,
 * heated and heat-rate helpers each need both a physicsParent and a current region, falling back
 * to false, false and 1.
 */
using System;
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

internal static partial class LethalElementsCompatibility
{
	#region Blizzard
	[HarmonyPatch(typeof(BlizzardWeather), nameof(BlizzardWeather.SetColdZoneState))]
	[HarmonyPostfix]
	public static void BlizzardWeather_Post_SetColdZoneState(BlizzardWeather __instance)
	{
		var localPlayer = GameNetworkManager.Instance.localPlayerController;
		
		// Players that aren't IPlayerManager keep the blizzard's own cold-zone decision.
		if (localPlayer is not IPlayerManager playerManager)
			return;

		bool isCoolingPlayer = IsLocalPlayerCooled(localPlayer);
		bool isHeatingPlayer = IsLocalPlayerHeated(localPlayer);

		// Heating wins when both are true. With neither, the value SetColdZoneState just set is
		// kept.
		if (isHeatingPlayer) {
			PlayerEffectsManager.isInColdZone = false;
		}
		else if (isCoolingPlayer) {
			PlayerEffectsManager.isInColdZone = true;
		}

	}

	[HarmonyPatch(typeof(BlizzardWeather), nameof(BlizzardWeather.Update))]
	[HarmonyTranspiler]
	internal static IEnumerable<CodeInstruction> BlizzardWeather_Trans_Update(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
	{
		var code = instructions.ToList();

		Plugin.LogDebug($"Attempting to transpile 'BlizzardWeather.Update'");

		var instanceGet = AccessTools.PropertyGetter(typeof(GameNetworkManager), nameof(GameNetworkManager.Instance));
		var localPlayerField = Field(typeof(GameNetworkManager), nameof(GameNetworkManager.localPlayerController));
		var compatHandler = Method(typeof(LethalElementsCompatibility), nameof(CheckAndSetIsWindAllowedForZone));

		List<OpcodeMatch> matches = new List<OpcodeMatch> {
			new OpcodeMatch(OpCodes.Call, instanceGet),
			new OpcodeMatch(OpCodes.Ldfld, localPlayerField),
			new OpcodeMatch(OpCodes.Stloc_0)
		};

		// The match is the Instance getter call, ldfld localPlayerController and stloc.0, so local
		// 0 holds the local player once the sequence ends.
		int start = LocateCodeSegment(0, code, matches);

		if (start == -1) {
			Plugin.LogError($"Could not locate 'localPlayer' assignment in 'BlizzardWeather.Update'!");
			return code;
		}

		Label jumpToOriginal = generator.DefineLabel();

		// var localPlayer = GameNetworkManager.Instance.localPlayerController;
		// if (CheckAndSetIsWindAllowedForZone(this, localPlayer))
		//		return;

		code[start + matches.Count].labels.Add(jumpToOriginal);
		// The new block goes ahead of the instruction that followed stloc.0, and that instruction
		// already holds the label. A false result therefore resumes exactly where Update
		// originally continued.
		code.InsertRange(start + matches.Count, new[] {
			new CodeInstruction(OpCodes.Ldarg_0), // Load local instance
			new CodeInstruction(OpCodes.Ldloc_0), // Load local player, we can bypass the above check and do it as a single call
			new CodeInstruction(OpCodes.Call, compatHandler), // Run CheckAndSetIsWindAllowedForZone(this, localPlayer)
			new CodeInstruction(OpCodes.Brfalse, jumpToOriginal), // If false, jump to original
			new CodeInstruction(OpCodes.Ret) // Else return
		});

		return code;
	}

	/// <summary>
	/// Determines if the local player is within an allowable position
	/// </summary>
	/// <param name="localPlayer">Player to check</param>
	/// <returns>True if wind is allowed, else false</returns>
	internal static bool IsWindAllowedPlayerZone(PlayerControllerB localPlayer)
	{
		// Every condition must hold. For example, a living player outdoors with no indoor-lighting
		// audio trigger gets wind, while the ship, the factory, the elevator, an enemy animation
		// or death each block it.
		return !localPlayer.isInHangarShipRoom &&
				!localPlayer.isInsideFactory &&
				!localPlayer.isInElevator &&
				!localPlayer.inAnimationWithEnemy &&
				!localPlayer.isPlayerDead &&
				(localPlayer.currentAudioTrigger == null || !localPlayer.currentAudioTrigger.insideLighting);
	}

	/// <summary>
	/// Checks if wind is allowed and set it according to weather region.
	/// </summary>
	/// <param name="blizzard">Blizzard instance</param>
	/// <param name="localPlayer">The player controller for checking zone region and visibility</param>
	/// <returns>True if the player is in a physics region and the original logic should be skipped</returns>
	internal static bool CheckAndSetIsWindAllowedForZone(BlizzardWeather blizzard, PlayerControllerB localPlayer)
	{
		// Without a region this returns false, so Update runs its own logic unchanged.
		if (localPlayer is not IPlayerManager localManager || localManager.CurrentPlayerPhysicsRegion == null) return false;

		if (localManager.CurrentPlayerPhysicsRegion.IsLocalPlayerSheltered())
		{
			// Cooling here also requires a physicsParent, so a sheltered player without one is
			// treated as not cooled when the rate is chosen.
			bool isCoolingPlayer = IsLocalPlayerCooled(localPlayer);

			PlayerEffectsManager.heatTransferRate = localManager.CurrentPlayerPhysicsRegion
				.GetHeatTransferRateLocalPlayer(isCoolingPlayer);

			blizzard.isPlayerInBlizzard = false;
			return true;
		}
		
		// The rate is reset on every unsheltered call so a rate set while sheltered doesn't carry
		// over.
		PlayerEffectsManager.heatTransferRate = 1f;

		if (IsWindAllowedPlayerZone(localPlayer))
		{
			if (blizzard.isLocalPlayerInWind)
			{
				// Applied only when the player's state allows wind and the blizzard flags the
				// local player as in wind. The push is windDirection scaled by windForce, added on
				// each Update call.
				localPlayer.externalForces += blizzard.windDirection * blizzard.windForce;
				blizzard.isPlayerInBlizzard = true;
				return true;
			}
		}
		
		blizzard.isPlayerInBlizzard = false;
		// Every path that has a region returns true, so the rest of Update is skipped even when no
		// wind is applied.
		return true;
	}


	internal static bool IsLocalPlayerCooled(PlayerControllerB localPlayer)
	{
		// A player in a region but with no physicsParent counts as not cooled. IsLocalPlayerHeated
		// uses the same rule.
		if (localPlayer.physicsParent != null &&
			localPlayer is IPlayerManager localManager) {

			if (localManager.CurrentPlayerPhysicsRegion != null)
			{
				return localManager.CurrentPlayerPhysicsRegion.IsLocalPlayerCooled();
			}

		}

		return false;
	}

	internal static bool IsLocalPlayerHeated(PlayerControllerB localPlayer)
	{
		if (localPlayer.physicsParent != null &&
			localPlayer is IPlayerManager localManager) {

			if (localManager.CurrentPlayerPhysicsRegion != null)
			{
				return localManager.CurrentPlayerPhysicsRegion.IsLocalPlayerHeated();
			}
		}

		return false;
	}

	internal static float GetHeatTransferRateLocalPlayer(PlayerControllerB localPlayer, bool acceleratedHeatTransfer = false)
	{
		if (localPlayer.physicsParent != null &&
			localPlayer is IPlayerManager localManager) {

			if (localManager.CurrentPlayerPhysicsRegion != null)
			{
				return localManager.CurrentPlayerPhysicsRegion.GetHeatTransferRateLocalPlayer(acceleratedHeatTransfer);
			}
		}

		// Returns 1 without a physicsParent or region. Otherwise acceleratedHeatTransfer is passed
		// to the region unchanged.
		return 1f;
	}
	#endregion
}

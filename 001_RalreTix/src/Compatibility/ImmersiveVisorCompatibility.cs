/*
 * Makes the visor rain effect's ceiling line cast report a hit while the local player is in a zone
 * flagged to hide rain, so the visor acts as if sheltered there.
 */
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using Woecust.ImmersiveVisor;
using RalreTix.Interfaces;

namespace RalreTix.Compatibility
{
	public static class ImmersiveVisorCompatibility
	{
		[HarmonyPatch(typeof(VisorRainState), nameof(VisorRainState.LineCastForCeiling))]
		[HarmonyPrefix]
		public static bool VisorRainState_Pre_LineCastForCeiling(VisorRainState __instance, ref bool __result)
		{
			var localPlayer = GameNetworkManager.Instance.localPlayerController;

			if (localPlayer)
			{
				if (localPlayer is IPlayerManager playerManager && playerManager.CurrentPlayerZone && playerManager.CurrentPlayerZone.hideRainEffects)
				{
					// A true result counts as being under a ceiling. Returning false skips the
					// real line cast, and every other case falls through to it.
					__result = true;
					return false;
				}
			}

			return true;
		}
	}
}

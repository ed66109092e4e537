/*
 * Lets this mod decide whether a player is knocked back whenever LandminePatches says a custom
 * knockback check applies; otherwise CruiserImproved's own check runs.
 */
using GameNetcodeStuff;
using HarmonyLib;

using RalreTix.Interfaces;
using RalreTix.Patches;

namespace RalreTix.Compatibility;

public static class CruiserImprovedCompatibility
{
	[HarmonyPatch(typeof(CruiserImproved.Patches.LandminePatches), "ShouldNotDealKnockback")]
	[HarmonyPrefix]
	static public bool LandminePatches_Pre_ShouldNotDealKnockback(PlayerControllerB instance, ref bool __result)
	{
		if (LandminePatches.ShouldCheckCustomKnockback(instance))
		{
			// The result is inverted because the patched method answers whether knockback should
			// be skipped; returning false skips the original.
			__result = !LandminePatches.CanPlayerBeKnockedBack(instance);
			return false;
		}

		return true;
	}
}

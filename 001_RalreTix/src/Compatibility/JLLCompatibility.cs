/*
 * Stops JLL hazards from acting on players who are inside one of this mod's zones. A transpiler on
 * JBlowerFan.OnTriggerStay guards the fan's push with ShouldBlowPlayer. A prefix on
 * DamageTrigger.DamagePlayer drops damage from the single trigger object stored by
 * TrySetDamageTrigger. Both rely on IsPlayerInZone, which reads the zone tracked through
 * IPlayerManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HarmonyLib;
using System.Reflection.Emit;

using Object = UnityEngine.Object;
using GameNetcodeStuff;
using RalreTix.Interfaces;
using RalreTix.Networking;
using RalreTix.Utils;

using JLL.Components;

using static RalreTix.Utils.PatchUtils;

namespace RalreTix.Compatibility
{
	/// <summary>
	/// Provides compatibility for players with JLL.
	/// </summary>
	public static class JLLCompatibility
	{
		/// <summary>
		/// Set only by TrySetDamageTrigger. While no object is stored, the prefix lets all damage
		/// proceed.
		/// </summary>
		public static GameObject acidRainTriggerObj = null;

		/// <summary>
		/// Add a condition that players in weather regions shouldn't be blown by fans.
		/// </summary>
		[HarmonyPatch(typeof(JBlowerFan), "OnTriggerStay")]
		[HarmonyTranspiler]
		static IEnumerable<CodeInstruction> JBlowerFan_Trans_OnTriggerStay(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			var code = instructions.ToList();

			Plugin.LogDebug($"Attempting to transpile 'OnTriggerStay' for 'JBlowerFan'");

			var shouldBlowPlayerMethod = AccessTools.Method(typeof(JLLCompatibility), nameof(ShouldBlowPlayer));
			var externalForceAutoFadeField = AccessTools.Field(typeof(PlayerControllerB), nameof(PlayerControllerB.externalForceAutoFade));

			List<OpcodeMatch> matches = new List<OpcodeMatch> {
				new OpcodeMatch(OpCodes.Ldloc_0),
				new OpcodeMatch(OpCodes.Dup),
				new OpcodeMatch(OpCodes.Ldfld, externalForceAutoFadeField),
			};

			// The match is ldloc.0, dup, ldfld externalForceAutoFade. The guard is inserted at the
			// returned index, so it runs before that sequence.
			int start = PatchUtils.LocateCodeSegment(0, code, matches);

			if (start == -1) {
				Plugin.LogError($"Failed to transpile 'OnTriggerStay' on 'JBlowerFan.OnTriggerStay'!");
				return code;
			}

			Label jumpTarget = generator.DefineLabel();

			// A false result skips the ten instructions starting at the matched ldloc.0. The label
			// is attached before InsertRange, so shifting indexes do not move it.
			code[start + 10].labels.Add(jumpTarget);
			// Calls ShouldBlowPlayer with local 0 and branches past the push on false. On true,
			// execution falls through into the unchanged code.
			code.InsertRange(start, new[] {
				new CodeInstruction(OpCodes.Ldloc_0),
				new CodeInstruction(OpCodes.Call, shouldBlowPlayerMethod),
				new CodeInstruction(OpCodes.Brfalse_S, jumpTarget)
			});

			return code;
		}

		public static void TrySetDamageTrigger(GameObject hurtObject)
		{
			if (hurtObject == null)
				return;

			// Only objects carrying a DamageTrigger are kept. For any other object the previously
			// stored one remains.
			if (!hurtObject.TryGetComponent<DamageTrigger>(out _))
				return;

			acidRainTriggerObj = hurtObject;
		}

		[HarmonyPatch(typeof(DamageTrigger), "DamagePlayer")]
		[HarmonyPrefix]
		public static bool DamageTrigger_Pre_DamagePlayer(DamageTrigger __instance, PlayerControllerB player)
		{
			// DamagePlayer is skipped only for the stored trigger, and only when the player is in
			// a zone.
			if (__instance.gameObject == acidRainTriggerObj && IsPlayerInZone(player))
				return false;

			return true;
		}

		static bool ShouldBlowPlayer(PlayerControllerB instance)
		{
			// Players in the hangar ship room are never blown, whatever their zone.
			if (instance.isInHangarShipRoom)
				return false;

			return !IsPlayerInZone(instance);
		}
		public static bool IsPlayerInZone(PlayerControllerB player)
		{
			// Players that don't implement IPlayerManager count as outside every zone.
			if (player is IPlayerManager playerManager)
				return playerManager.CurrentPlayerZone != null;

			return false;
		}
	}
}

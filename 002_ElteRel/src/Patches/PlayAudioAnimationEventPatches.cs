/*
 * Stops the sound-playing, stopping and pausing animation-event handlers of
 * PlayAudioAnimationEvent from running when required audio is missing. Each Harmony transpiler
 * copies the handler's IL, looks up the fields it reads and the private ShouldPlayAudio helper,
 * and puts a short prologue in front of the original code. The prologue pushes the handler's
 * AudioSource, a clip or clip array, and a mode flag, then calls ShouldPlayAudio. On true it jumps
 * to a label on the handler's original first instruction; on false it returns before any original
 * code runs. The transpilers share no state, and each rewrites only its own target method.
 */
using GameNetcodeStuff;
using HarmonyLib;
using ElteRel.Utils;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine;
using static ElteRel.Utils.PatchUtils;

namespace ElteRel.Patches
{
	/// <summary>
	/// The class-level HarmonyPatch marks this type for Harmony's attribute scanning, and each
	/// transpiler below names its target method in its own HarmonyPatch attribute. Everything is
	/// static because Harmony calls transpilers and the injected ShouldPlayAudio call without an
	/// instance.
	/// </summary>
	[HarmonyPatch]

	public static class PlayAudioAnimationEventPatches
	{
		/// <summary>
		/// Shared gate that every injected prologue calls. Its parameter order (source, clip, flag,
		/// array) must match the order in which the prologues push values, because the IL call
		/// takes its four arguments straight off the evaluation stack. The defaults apply only to
		/// C# callers; the IL always pushes all four values.
		/// </summary>
		private static bool ShouldPlayAudio(AudioSource audio, AudioClip audioToPlay = null, bool checkArray = false, AudioClip[] audioArray = null)
		{
			// These comparisons are compiled in C# against UnityEngine.Object types, so Unity's
			// overloaded equality applies and a destroyed AudioSource also counts as null here.
			// Without a RoundManager instance or an AudioSource, the result is false in both
			// modes.
			if (RoundManager.Instance != null && audio != null)
			{
				// Single-clip mode uses only audioToPlay and ignores audioArray. For example,
				// PlayAudio1 passes audioClip; if that clip is unassigned, this returns false and
				// the handler returns without running its original code.
				if (!checkArray)
				{
					return audioToPlay != null;
				}

				// Array mode uses only audioArray. A null array or a zero-length array both give
				// false, so a random-clip handler never runs with nothing to pick from. For
				// example, randomClips of length 0 gives 0 > 0, which is false, so the handler
				// returns early.
				return audioArray != null && audioArray.Length > 0;
			}
			
			// Reached when RoundManager.Instance or the AudioSource is null. The patched handler
			// then returns without doing anything.
			return false;
		}

		/// <summary>
		/// Guards PlayAudio1 with audioToPlay as the source and audioClip as the clip. The pattern
		/// set here is repeated in every transpiler below: copy the IL, define a label, attach it
		/// to the old first instruction, then insert the prologue ahead of it.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PlayAudio1))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PlayAudio1(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			// Copying into a List allows insertion at index 0. Harmony uses the returned sequence
			// as the new method body.
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PlayAudio1' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlay = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlay)
			);

			var fInfoAudioClip = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioClip)
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			// The label has to come from this method's ILGenerator so that it is valid in the
			// rewritten method body.
			Label continueLabel = generator.DefineLabel();
			// The label is attached before the insert. After InsertRange moves the original first
			// instruction to index 9 (nine prologue instructions), the label is still on that
			// instruction, so Brtrue lands on the untouched original code. This step assumes the
			// body has at least one instruction.
			codes[0].labels.Add(continueLabel);
			// Stack trace of the prologue: the this-pointer and Ldfld load the AudioSource, then
			// the clip, then 0 and null. Call consumes those four values and pushes one bool, and
			// Brtrue pops it. The bare Ret leaves the stack empty, which is valid only while the
			// patched method returns void.
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioClip),
				new CodeInstruction(OpCodes.Ldc_I4_0),	// checkArray = false
				new CodeInstruction(OpCodes.Ldnull),	// audioArray = null
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			// The returned list now begins with the guard and continues with the original IL
			// unchanged.
			return codes;
		}

		/// <summary>
		/// Guards PlayAudio1RandomClip in array mode: audioToPlay is the source and the randomClips
		/// array is the candidate set. The clip argument is pushed as null because array mode
		/// ignores it.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PlayAudio1RandomClip))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PlayAudio1RandomClip(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PlayAudio1RandomClip' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlay = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlay)
			);

			var fInfoAudioClipArray = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.randomClips)
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			// The push order here differs from the single-clip prologues: null and the true flag
			// (Ldc_I4_1) go in before the array load, so the array ends up as the fourth argument.
			// Swapping these pushes would pass the wrong types to ShouldPlayAudio.
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Ldnull),			// audioToPlay = null
				new CodeInstruction(OpCodes.Ldc_I4_1),			// checkArray = true
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioClipArray),
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			return codes;
		}

		/// <summary>
		/// Same array-mode guard as PlayAudio1RandomClip, but it reads the second set of fields:
		/// audioToPlayB as the source and randomClips2 as the array. An empty randomClips2 makes
		/// PlayAudio2RandomClip return at once, even if audioToPlay has clips.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PlayAudio2RandomClip))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PlayAudio2RandomClip(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PlayAudio2RandomClip' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlayB = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlayB)
			);

			var fInfoAudioClipArray = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.randomClips2)
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			// This prologue has nine instructions, so the original first instruction moves to
			// index 9 and keeps continueLabel.
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlayB),
				new CodeInstruction(OpCodes.Ldnull),			// audioToPlay = null
				new CodeInstruction(OpCodes.Ldc_I4_1),			// checkArray = true
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioClipArray),
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			return codes;
		}

		/// <summary>
		/// Guards PlayAudioB1 with the B source (audioToPlayB) and the first clip field
		/// (audioClip). The check passes only when both that source and audioClip are non-null and
		/// a RoundManager exists.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PlayAudioB1))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PlayAudioB1(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PlayAudioB1' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlayB = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlayB)
			);

			var fInfoAudioClip = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioClip)
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlayB),
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioClip),
				new CodeInstruction(OpCodes.Ldc_I4_0),	// checkArray = false
				new CodeInstruction(OpCodes.Ldnull),	// audioArray = null
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			return codes;
		}

		/// <summary>
		/// Guards PlayAudio1Oneshot with the same pair as PlayAudio1, audioToPlay and audioClip, so
		/// both handlers skip under the same conditions.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PlayAudio1Oneshot))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PlayAudio1Oneshot(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PlayAudio1Oneshot' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlay = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlay)
			);

			var fInfoAudioClip = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioClip)
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioClip),
				new CodeInstruction(OpCodes.Ldc_I4_0),	// checkArray = false
				new CodeInstruction(OpCodes.Ldnull),	// audioArray = null
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			return codes;
		}

		/// <summary>
		/// Guards PlayAudio2 with audioToPlay as the source and audioClip2 as the clip. An assigned
		/// audioClip with an unassigned audioClip2 still makes this handler return early.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PlayAudio2))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PlayAudio2(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PlayAudio2' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlay = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlay)
			);

			var fInfoAudioClip2 = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioClip2)
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioClip2),
				new CodeInstruction(OpCodes.Ldc_I4_0),	// checkArray = false
				new CodeInstruction(OpCodes.Ldnull),	// audioArray = null
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			return codes;
		}

		/// <summary>
		/// Guards PlayAudioB2 with audioToPlayB as the source and audioClip2 as the clip, so it
		/// uses the second clip field on the B source.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PlayAudioB2))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PlayAudioB2(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PlayAudioB2' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlayB = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlayB)
			);

			var fInfoAudioClip2 = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioClip2)
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlayB),
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioClip2),
				new CodeInstruction(OpCodes.Ldc_I4_0),	// checkArray = false
				new CodeInstruction(OpCodes.Ldnull),	// audioArray = null
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			return codes;
		}

		/// <summary>
		/// Guards PlayAudio2Oneshot with audioToPlay as the source and the audioClip2 field as the
		/// clip.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PlayAudio2Oneshot))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PlayAudio2Oneshot(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PlayAudio2Oneshot' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlay = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlay)
			);

			// Although the local is named fInfoAudioClip, the field looked up here is audioClip2.
			// That field value is what the prologue below pushes as the clip argument.
			var fInfoAudioClip = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioClip2)
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioClip),
				new CodeInstruction(OpCodes.Ldc_I4_0),	// checkArray = false
				new CodeInstruction(OpCodes.Ldnull),	// audioArray = null
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			return codes;
		}

		/// <summary>
		/// Guards PlayAudio3Oneshot with audioToPlay as the source and the audioClip3 field as the
		/// clip. The local name fInfoAudioClip again refers to a different field than its name
		/// suggests.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PlayAudio3Oneshot))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PlayAudio3Oneshot(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PlayAudio3Oneshot' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlay = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlay)
			);

			var fInfoAudioClip = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioClip3)
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioClip),
				new CodeInstruction(OpCodes.Ldc_I4_0),	// checkArray = false
				new CodeInstruction(OpCodes.Ldnull),	// audioArray = null
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			return codes;
		}

		/// <summary>
		/// Guards StopAudio. No separate clip field is involved; instead the prologue asks the
		/// AudioSource for its currently assigned clip. Stopping a source that has no clip assigned
		/// is therefore skipped.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.StopAudio))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_StopAudio(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'StopAudio' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlay = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlay)
			);

			// get_clip is the compiled getter of the AudioSource.clip property, looked up by name
			// because properties are called as methods in IL.
			var mInfoAudioClip = PatchUtils.Method(
				typeof(AudioSource),
				"get_clip"
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			// audioToPlay is loaded twice: the first copy stays on the stack as ShouldPlayAudio's
			// source argument, and Callvirt consumes the second copy to push its clip as the
			// second argument. This prologue has ten instructions, so the original first
			// instruction moves to index 10. The clip read happens before ShouldPlayAudio checks
			// the source.
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Callvirt, mInfoAudioClip), // audioToPlay = audioToPlay.clip
				new CodeInstruction(OpCodes.Ldc_I4_0),	// checkArray = false
				new CodeInstruction(OpCodes.Ldnull),	// audioArray = null
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			return codes;
		}

		/// <summary>
		/// Guards PauseAudio with the same prologue as StopAudio. It passes only when
		/// RoundManager.Instance exists and audioToPlay currently has a clip assigned.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PauseAudio))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PauseAudio(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PauseAudio' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlay = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlay)
			);

			var mInfoAudioClip = PatchUtils.Method(
				typeof(AudioSource),
				"get_clip"
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Callvirt, mInfoAudioClip), // audioToPlay = audioToPlay.clip
				new CodeInstruction(OpCodes.Ldc_I4_0),	// checkArray = false
				new CodeInstruction(OpCodes.Ldnull),	// audioArray = null
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			return codes;
		}

		/// <summary>
		/// Guards PlayAudio1DefaultClip using the clip already assigned to audioToPlay, as in
		/// StopAudio, because the handler plays whatever clip the source holds rather than a
		/// separate field.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PlayAudio1DefaultClip))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PlayAudio1DefaultClip(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PlayAudio1DefaultClip' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlay = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlay)
			);

			var mInfoAudioClip = PatchUtils.Method(
				typeof(AudioSource),
				"get_clip"
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Callvirt, mInfoAudioClip), // audioToPlay = audioToPlay.clip
				new CodeInstruction(OpCodes.Ldc_I4_0),	// checkArray = false
				new CodeInstruction(OpCodes.Ldnull),	// audioArray = null
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			return codes;
		}

		/// <summary>
		/// Guards PlayAudio1DefaultClipIfNotPlaying with the same assigned-clip check as
		/// PlayAudio1DefaultClip. Any playing-state test in the original body runs only after this
		/// guard passes.
		/// </summary>
		[HarmonyPatch(typeof(PlayAudioAnimationEvent), nameof(PlayAudioAnimationEvent.PlayAudio1DefaultClipIfNotPlaying))]
		[HarmonyTranspiler]
		public static IEnumerable<CodeInstruction> PlayAudioAnimationEvent_Trans_PlayAudio1DefaultClipIfNotPlaying(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> codes = new List<CodeInstruction>(instructions);
			Plugin.LogDebug("Attempting to transpile 'PlayAudio1DefaultClipIfNotPlaying' for 'PlayAudioAnimationEvent'");

			var fInfoAudioToPlay = PatchUtils.Field(
				typeof(PlayAudioAnimationEvent),
				nameof(PlayAudioAnimationEvent.audioToPlay)
			);

			var mInfoAudioClip = PatchUtils.Method(
				typeof(AudioSource),
				"get_clip"
			);

			var mInfoShouldPlayAudio = PatchUtils.Method(
				typeof(PlayAudioAnimationEventPatches),
				nameof(PlayAudioAnimationEventPatches.ShouldPlayAudio)
			);

			Label continueLabel = generator.DefineLabel();
			codes[0].labels.Add(continueLabel);
			codes.InsertRange(0, new[]
			{
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Ldarg_0),
				new CodeInstruction(OpCodes.Ldfld, fInfoAudioToPlay),
				new CodeInstruction(OpCodes.Callvirt, mInfoAudioClip), // audioToPlay = audioToPlay.clip
				new CodeInstruction(OpCodes.Ldc_I4_0),	// checkArray = false
				new CodeInstruction(OpCodes.Ldnull),	// audioArray = null
				new CodeInstruction(OpCodes.Call, mInfoShouldPlayAudio),

				new CodeInstruction(OpCodes.Brtrue, continueLabel),
				new CodeInstruction(OpCodes.Ret),
			});

			// As with every transpiler here, the result is the ten-instruction guard followed by
			// the unchanged original body.
			return codes;
		}
	}
}

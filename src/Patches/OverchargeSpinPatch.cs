/*
 * Finds PlayerGolfer's compiled swing coroutine by reflection and patches its MoveNext with a
 * transpiler. The transpiler swaps the Random.Range(-1f, 1f) call for OverchargeRoll.Range. If the
 * routine is missing, Apply only logs a warning. The transpiler logs whether exactly one call was
 * replaced and returns the instructions either way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;

namespace MatchSeed.Patches {
	// The overcharge lateral roll: 'UnityEngine.Random.Range(-1f, 1f)' in PlayerGolfer's swing routine, read as
	// sidespin by the overcharged swing. It is routed through OverchargeRoll.Range so it can follow the seed.
	internal static class OverchargeSpinPatch {
		// PlayerGolfer.<SwingRoutine>d__<N>: matched on the name part, so a change of the number still matches.
		private const string STATE_MACHINE_NAME_PART = "<SwingRoutine>d__";
		private const string STATE_MACHINE_METHOD = "MoveNext";

		internal static void Apply(Harmony harmony) {
			// Both visibilities are searched, and the first nested type with a declared MoveNext
			// wins, so a second matching type would be ignored.
			var stateMachineMethod = typeof(PlayerGolfer).GetNestedTypes(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
				.Where(type => type.Name.Contains(STATE_MACHINE_NAME_PART))
				.Select(type => AccessTools.DeclaredMethod(type, STATE_MACHINE_METHOD))
				.FirstOrDefault(method => method != null);

			if (stateMachineMethod == null) {
				Plugin.Log.LogWarning("Overcharge sidespin is not seeded: PlayerGolfer's swing routine was not found, so sidespin follows no seed and searches that ask for it (/) will not hold.");
				return;
			}

			var transpiler = new HarmonyMethod(typeof(OverchargeSpinPatch).GetMethod(nameof(Transpiler), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
			harmony.Patch(stateMachineMethod, transpiler: transpiler);
		}

		private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) {
			var code = instructions.ToList();
			// The float overload only; the int overload of Range is a different method and never
			// matches.
			var target = AccessTools.Method(typeof(UnityEngine.Random), nameof(UnityEngine.Random.Range), new[] { typeof(float), typeof(float) });
			var replacement = AccessTools.Method(typeof(OverchargeRoll), nameof(OverchargeRoll.Range));
			int replaced = 0;

			// Exactly the sequence 'Random.Range(-1f, 1f)': the range constants are what tell it apart from
			// other Random.Range calls in the routine.
			for (int i = 2; i < code.Count; i++) {
				bool isRangeCall = code[i].Calls(target)
					&& code[i - 2].opcode == OpCodes.Ldc_R4 && code[i - 2].OperandIs(-1f)
					&& code[i - 1].opcode == OpCodes.Ldc_R4 && code[i - 1].OperandIs(1f);
				if (!isRangeCall) continue;

				// Only the operand changes: the two constants stay on the stack as
				// OverchargeRoll.Range's arguments, so it must take two floats and return a float
				// like the call it replaces.
				code[i].operand = replacement;
				replaced++;
			}

			// Any count other than one is logged as a failure, yet whatever replacements were made
			// are still returned and kept.
			if (replaced == 1) {
				Plugin.Log.LogInfo("Overcharge sidespin roll routed through the seeded stream.");
			} else {
				Plugin.Log.LogWarning($"Overcharge sidespin: expected to replace 1 Random.Range(-1, 1) in the swing routine, replaced {replaced}, so sidespin will not follow the seed.");
			}
			return code;
		}
	}
}

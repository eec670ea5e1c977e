/*
 * A prefix on the Networkseed setter that replaces each non-zero layout seed during a seeded match
 * outside the lobby. The replacement is derived from the match seed and the current hole.
 */
using HarmonyLib;

namespace MatchSeed.Patches {
	// ObjectRandomizationManager.Networkseed is the network-synced source of the item box / pond
	// layout roll. Overriding it at the setter seeds the layout from the match seed.
	[HarmonyPatch(typeof(ObjectRandomizationManager), "Networkseed", MethodType.Setter)]
	internal static class LayoutSeedPatch {
		// Returning false skips the patch and leaves the layout to the game, so it says so.
		[HarmonyPrepare]
		private static bool Prepare(System.Reflection.MethodBase original) {
			// With a resolved original the target is known, so only the call without one looks the
			// setter up.
			if (original != null) return true;
			bool foundSetter = AccessTools.PropertySetter(typeof(ObjectRandomizationManager), nameof(ObjectRandomizationManager.Networkseed)) != null;
			if (!foundSetter) {
				Plugin.Log.LogWarning("Layout seeding skipped: ObjectRandomizationManager.Networkseed not found, so item box and pond layout are not seeded.");
			}
			return foundSetter;
		}

		[HarmonyPrefix]
		private static void Prefix(ref uint value) {
			// Outside a seeded match, or back in the lobby, the game's value is kept.
			if (value == 0u || !SeedSession.IsSeeding || SeedSession.IsInLobby) return;
			int hole = CourseManager.CurrentHoleCourseIndex;
			// A zero value is passed through unchanged; any other is replaced with one derived from the match seed.
			value = StreamKey.DeriveNonZero(SeedSession.ActiveSeed.Value, StreamId.Layout, hole, 0);
			// The layout stream is keyed by hole with a zero second index, so each hole of a match
			// gets its own value.
			if (Plugin.Settings.LogRolls.Value) Plugin.Log.LogInfo($"layout seed hole={hole} -> {value}");
		}
	}
}

/*
 * Harmony postfixes that watch rolls without changing them. Wind and item results are logged when
 * LogRolls is on, item rolls and tee spawn picks go to SeedVerify, and every active-platform
 * update schedules a HoleRecorder dump.
 */
using HarmonyLib;
using Mirror;

namespace MatchSeed.Patches {
	// Logs the wind the server rolled for the hole. Runs last so the values logged are the ones the game applies.
	[HarmonyPatch(typeof(WindManager), nameof(WindManager.RandomizeWind))]
	internal static class WindRollLogPatch {
		[HarmonyPostfix, HarmonyPriority(Priority.Last)]
		private static void Postfix(WindManager __instance) {
			if (!Plugin.Settings.LogRolls.Value || !NetworkServer.active) return;

			Plugin.Log.LogInfo($"wind hole={CourseManager.CurrentHoleCourseIndex} " +
					$"speed={__instance.currentWindSpeed} angle={__instance.currentWindAngle}");
		}
	}

	[HarmonyPatch(typeof(ItemSpawnerSettings), nameof(ItemSpawnerSettings.GetRandomItemFor))]
	internal static class ItemRollLogPatch {
		[HarmonyPostfix]
		private static void Postfix(PlayerInfo player, ItemType __result) {
			string item = $"{__result}";
			// Called before the LogRolls check, so verification works whether or not roll logging
			// is on; SeedVerify makes its own server and seed checks.
			SeedVerify.OnItemRolled(player, item);

			if (!Plugin.Settings.LogRolls.Value) return;

			Plugin.Log.LogInfo($"item hole={CourseManager.CurrentHoleCourseIndex} " +
					$"player={ScopePatcher.GetPlayerSlot(player)} item={__result}");
		}
	}

	[HarmonyPatch(typeof(GolfTeeManager), nameof(GolfTeeManager.GetAvailableTeeingSpotInternal))]
	internal static class SpawnVerifyPatch {
		[HarmonyPostfix]
		private static void Postfix(TeeingSpot __result) {
			// The picked spot is passed on as is, possibly null, and SeedVerify ignores null.
			SeedVerify.OnSpawnPicked(__result);
		}
	}

	[HarmonyPatch(typeof(GolfTeeManager), nameof(GolfTeeManager.UpdateActivePlatformsInternal))]
	internal static class AutoDumpHolePatch {
		[HarmonyPostfix]
		private static void Postfix() {
			HoleRecorder.ScheduleAutoDump();
		}
	}
}

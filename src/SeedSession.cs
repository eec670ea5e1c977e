/*
 * Keeps the per-match seed and the state around it. BeginMatch picks the seed and resets SeedScope
 * streams and SeedVerify counts. Tick is polled, notices when the match has left the lobby, and
 * calls EndMatch, which clears what BeginMatch set. PendingSeed takes precedence over the
 * configured seed only through GetNextSeed. IsSeedChosen separates a given seed from a random one.
 */
using Mirror;
using UnityEngine;

namespace MatchSeed {
	// Owns the per-match seed. The server locks it in the lobby and holds it while the match runs.
	// It is released when the server stops, when the lobby is reached again after the match has left it,
	// or when the match never starts within the timeout.
	internal static class SeedSession {
		// How long a locked seed is good for, if the match it belongs to never starts.
		private const float START_TIMEOUT_SECONDS = 60f;

		private const string HUD_NEXT_PREFIX = "Next match seed: ";
		private const string HUD_ACTIVE_PREFIX = "SEED: ";

		private static float lockedAtTime;
		/// <summary>
		/// Set by Tick on any poll outside the lobby; back in the lobby it ends the lock at once,
		/// without waiting for the timeout.
		/// </summary>
		private static bool hasLeftLobby;

		internal static uint? PendingSeed { get; private set; }
		internal static uint? ActiveSeed { get; private set; }
		internal static bool IsSeedChosen { get; private set; }

		internal static bool IsInLobby => DrivingRangeManager.HasInstance;

		/// <summary>
		/// Clients never seed: this is true only on a running server with a locked seed.
		/// </summary>
		internal static bool IsSeeding => ActiveSeed.HasValue && NetworkServer.active;

		internal static void SetPending(uint seed) => PendingSeed = seed;

		internal static void ClearPending() => PendingSeed = null;

		internal static uint? GetNextSeed() {
			if (PendingSeed.HasValue) return PendingSeed;
			// A setting SeedCodec cannot parse gives null, so BeginMatch falls back to a random
			// seed.
			return SeedCodec.TryParse(Plugin.Settings.Seed.Value, out uint value) ? value : null;
		}

		internal static void BeginMatch() {
			// Only the server in the lobby locks a seed, and the first lock wins until it is released.
			if (!(NetworkServer.active && IsInLobby) || ActiveSeed.HasValue) return;

			uint? next = GetNextSeed();
			// A random seed is still locked and used, but IsSeedChosen stays false, so Tick never
			// announces it and the HUD never shows it.
			uint seed = next ?? SeedCodec.CreateRandom();
			IsSeedChosen = next.HasValue;
			ActiveSeed = seed;
			lockedAtTime = Time.unscaledTime;
			hasLeftLobby = false;
			SeedScope.ResetStreams();
			SeedVerify.OnMatchStart();

			Plugin.Log.LogInfo($"Match seed locked: {SeedCodec.Format(seed)}");
			SeedAnnouncer.Reset();
		}

		internal static void EndMatch() {
			if (!ActiveSeed.HasValue) return;
			Plugin.Log.LogInfo($"Match seed released: {SeedCodec.Format(ActiveSeed.Value)}");
			ActiveSeed = null;
			IsSeedChosen = false;
			hasLeftLobby = false;
			SeedAnnouncer.Reset();
			SeedScope.ResetStreams();
		}

		// Releases the lock when the server is gone, and expires a lock whose match is over or never ran.
		internal static void Tick() {
			if (!ActiveSeed.HasValue) return;

			if (!NetworkServer.active) {
				EndMatch();
				return;
			}

			if (!IsInLobby) {
				hasLeftLobby = true;
				if (IsSeedChosen) SeedAnnouncer.Tick(ActiveSeed.Value);
				return;
			}

			// Example: locked at 10.0 s and still in the lobby at 70.5 s gives 60.5 > 60, so the
			// lock is released; unscaledTime keeps counting under pause or time scaling.
			bool matchAbandoned = hasLeftLobby || Time.unscaledTime - lockedAtTime > START_TIMEOUT_SECONDS;
			if (matchAbandoned) EndMatch();
		}

		internal static string GetHudText() {
			if (!NetworkServer.active) return null;

			if (IsInLobby) {
				uint? next = GetNextSeed();
				// In the lobby the HUD shows the seed the next match would take, not a locked one.
				return next.HasValue ? HUD_NEXT_PREFIX + SeedCodec.Format(next.Value) : null;
			}
			if (IsSeeding && IsSeedChosen) return HUD_ACTIVE_PREFIX + SeedCodec.Format(ActiveSeed.Value);
			return null;
		}
	}
}

/*
 * Keeps rolls apart per situation by swapping the shared UnityEngine.Random state. SeedScope.Enter
 * saves the global state, then loads the stream state for (stream, hole, sub-key) or derives a new
 * one from the active seed. It returns a ScopeToken that carries everything Exit needs. Exit
 * stores the advanced stream state and puts the global state back. Enter and Exit must be paired
 * in last-in, first-out order, because the global state is swapped rather than kept per caller. A
 * nesting counter lets callers skip scopes that open inside another scope.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MatchSeed
{
    // A handle for an open seeding scope; see SeedScope.Enter.
    internal readonly struct ScopeToken
    {
        // The inactive token: returned when seeding is off or the scope is skipped (nested).
        internal static readonly ScopeToken Inactive = default;

        /// <summary>
        /// Only Enter builds active tokens; a default token has IsActive false, which is what makes
        /// Inactive a no-op.
        /// </summary>
        internal ScopeToken(
            Random.State savedGlobalState, Random.State enteredStreamState, StreamId stream, int holeIndex, int subKey)
        {
            IsActive = true;
            SavedGlobalState = savedGlobalState;
            EnteredStreamState = enteredStreamState;
            Stream = stream;
            HoleIndex = holeIndex;
            SubKey = subKey;
        }

        // False for Inactive tokens; exiting one is a no-op.
        internal bool IsActive { get; }

        // Global generator state when the scope opened; Exit restores it.
        internal Random.State SavedGlobalState { get; }

        // The stream's continuing state when the scope opened (first rolls, or the saved state).
        // Only used to decide whether anything was drawn when logging.
        internal Random.State EnteredStreamState { get; }

        internal StreamId Stream { get; }
        internal int HoleIndex { get; }
        internal int SubKey { get; }
    }

    // Routes the game's own Random.* calls through per-situation streams: Enter points the global
    // generator at a stream (continuing its previous draws, or starting at
    // StreamKey.Derive(seed, stream, currentHoleIndex, subKey)) and Exit saves it back, so a roll's
    // value depends only on the seed and which roll it is for that stream and hole - not on
    // unrelated earlier draws.
    internal static class SeedScope
    {
        // Live stream states, keyed by (stream, hole index, sub-key). In-memory only: cleared when
        // seeding toggles, see ResetStreams.
        private static readonly Dictionary<(StreamId, int, int), Random.State> StreamStates =
            new Dictionary<(StreamId, int, int), Random.State>();

        /// <summary>
        /// Counts open active scopes; inactive tokens neither raise nor lower it.
        /// </summary>
        private static int nestingDepth;

        // Drops all stream states. Called when seeding toggles, so a re-enabled seed starts fresh
        // at the first roll.
        internal static void ResetStreams()
        {
            StreamStates.Clear();
            // Zeroing the depth as well means a scope left open when seeding toggles cannot make
            // later skipIfNested scopes skip.
            nestingDepth = 0;
        }

        // Opens a seeding scope over the following random rolls. Returns the inactive token - a
        // no-op for the matching Exit - when seeding is off, when skipIfNested is set and another
        // scope is already open, or when allowInLobby is false and the game is in the lobby.
        internal static ScopeToken Enter(StreamId stream, int subKey, bool allowInLobby, bool skipIfNested)
        {
            if (!SeedSession.IsSeeding || (!allowInLobby && SeedSession.IsInLobby))
            {
                return ScopeToken.Inactive;
            }

            // Nested: another scope is already open lower in the stack.
            if (skipIfNested && nestingDepth > 0)
            {
                return ScopeToken.Inactive;
            }

            // The hole index is read at Enter and kept in the token, so Exit writes back to the
            // same key even if the hole changes while the scope is open.
            int holeIndex = CourseManager.CurrentHoleCourseIndex;
            Random.State savedGlobalState = Random.state;

            // The continuing state for the stream, or a fresh one derived from the active seed on
            // first use.
            if (!StreamStates.TryGetValue((stream, holeIndex, subKey), out Random.State enteredStreamState))
            {
                // InitState overwrites the global generator, which is why savedGlobalState is
                // taken first; the derived state becomes the stream's starting point.
                Random.InitState(StreamKey.Derive(SeedSession.ActiveSeed.Value, stream, holeIndex, subKey));
                enteredStreamState = Random.state;
            }

            Random.state = enteredStreamState;
            nestingDepth++;
            return new ScopeToken(savedGlobalState, enteredStreamState, stream, holeIndex, subKey);
        }

        // Closes a scope: saves the stream's advanced state and restores the global generator.
        internal static void Exit(in ScopeToken token)
        {
            if (!token.IsActive)
            {
                return;
            }

            // Clamped at zero, so an unmatched Exit cannot push the depth below zero.
            nestingDepth = Mathf.Max(0, nestingDepth - 1);

            Random.State advancedState = Random.state;
            // The next Enter with the same key continues from here, e.g. a stream that drew three
            // numbers in one scope gives its fourth number in the next scope.
            StreamStates[(token.Stream, token.HoleIndex, token.SubKey)] = advancedState;
            Random.state = token.SavedGlobalState;

            if (Plugin.Settings.LogRolls.Value)
            {
                LogIfDrew(in token, advancedState);
            }
        }

        // Log-rolls only: records scopes that actually drew numbers (start state vs advanced state).
        private static void LogIfDrew(in ScopeToken token, Random.State advancedState)
        {
            // The states are compared through their JsonUtility text; equal text means the scope
            // drew nothing, so nothing is logged.
            string entered = JsonUtility.ToJson(token.EnteredStreamState);
            string advanced = JsonUtility.ToJson(advancedState);
            if (entered == advanced)
            {
                return;
            }

            Plugin.Log.LogInfo(
                $"scope {token.Stream} hole={token.HoleIndex} sub={token.SubKey} -> {advanced}");
        }
    }
}

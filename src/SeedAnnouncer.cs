/*
 * Announces the seed in chat at most once per hole index. Tick returns early before any hole has
 * started (index below zero) or when the hole was already announced, and waits while the chat
 * manager or local player is missing. A frame that is not ready leaves the hole pending. Reset
 * lets the next match's first hole be announced again.
 */
namespace MatchSeed
{
    // Posts the active seed in the match's text chat once per hole, so players can confirm the
    // seed is in effect. Ticked every frame.
    internal static class SeedAnnouncer
    {
        private const int NO_HOLE = -1;

        // The last hole index we announced for; -1 before the first announcement.
        private static int lastAnnouncedHole = NO_HOLE;

        // Call every frame with the seed in effect. Posts once when a new hole starts, and
        // retries quietly on the next frame if the chat is not ready yet.
        internal static void Tick(uint seed)
        {
            int holeIndex = CourseManager.CurrentHoleCourseIndex;
            if (holeIndex < 0 || holeIndex == lastAnnouncedHole)
            {
                return;
            }

            bool chatReady = SingletonNetworkBehaviour<TextChatManager>.HasInstance
                && GameManager.LocalPlayerId != null
                && GameManager.LocalPlayerInfo != null;
            if (!chatReady)
            {
                return;
            }

            // Recorded before sending, so if the send or the log call throws, the message is not
            // repeated every frame.
            lastAnnouncedHole = holeIndex;

            TextChatManager.SendChatMessage("This match is seeded using seed " + SeedCodec.Format(seed));

            Plugin.Log.LogInfo($"Announced seed {SeedCodec.Format(seed)} in chat for hole index {holeIndex}.");
        }

        internal static void Reset()
        {
            lastAnnouncedHole = NO_HOLE;
        }
    }
}

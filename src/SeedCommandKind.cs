/*
 * The three forms a seed command takes: show, random, or a given value.
 */
namespace MatchSeed {
	internal enum SeedCommandKind {
		Show = 0,
		SetRandom = 1,
		SetValue = 2,
	}
}

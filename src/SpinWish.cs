/*
 * A sidespin direction; SeedVerify labels actual rolls with it.
 */
namespace MatchSeed {
	internal enum SpinWish {
		Any = 0,
		Zero = 1,
		Left = 2,
		Right = 3,
	}
}

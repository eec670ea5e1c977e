/*
 * Common surface of the game's generator and the mod's copy, used interchangeably.
 */
namespace MatchSeed {
	internal interface IRandomSource {
		void InitState(int seed);
		float Value();
		int RangeInt(int minInclusive, int maxExclusive);
		float RangeFloat(float minInclusive, float maxInclusive);
	}
}

/*
 * Contract for testing whether a seed meets a hole wish with a given generator.
 */
namespace MatchSeed {
	internal interface IHoleModel {
		bool Satisfies(uint seed, HoleWish wish, IRandomSource random);
	}
}

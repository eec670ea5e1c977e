/*
 * Stream identifiers passed to StreamKey derivation, as the tee and layout keys do.
 */
namespace MatchSeed {
	internal enum StreamId {
		MatchHoles = 1,
		Wind = 2,
		Layout = 3,
		ItemRolls = 4,
		ItemContest = 5,
		Tees = 6,
		Teams = 7,
		Respawn = 8,
		Hazards = 9,
		Traffic = 10,
		Overcharge = 11,
	}
}

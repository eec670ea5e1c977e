/*
 * Sub-key kinds, with None as the zero default.
 */
namespace MatchSeed {
	internal enum SubKeyKind {
		None = 0,
		InstancePosition = 1,
		PlayerArgument = 2,
	}
}

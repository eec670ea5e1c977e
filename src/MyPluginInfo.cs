/*
 * Plugin identity constants; the GUID also prefixes the self test's log lines.
 */
namespace MatchSeed {
	public static class MyPluginInfo {
		public const string PLUGIN_GUID = "MatchSeed";
		public const string PLUGIN_NAME = "Match Seed";
		public const string PLUGIN_VERSION = "1.4.0";
	}
}

/*
 * Entry point of the mod. On load it publishes the logger, the settings and the instance through
 * static properties, installs every Harmony patch, and creates one persistent object that carries
 * the HUD and the search pump. RealUnityRandom forwards the random interface to Unity's global
 * generator, so code written against IRandomSource can drive live draws or the offline generator
 * alike.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using MatchSeed.Patches;
using UnityEngine;

namespace MatchSeed
{
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PLUGIN_GUID = "com.sbg.matchseed";
        public const string PLUGIN_NAME = "MatchSeed";
        public const string PLUGIN_VERSION = "1.4.0";
        internal const string CONSOLE_PREFIX = "[MatchSeed] ";

        internal static ManualLogSource Log
        {
            get;
            private set;
        }

        internal static MatchSeedConfig Settings
        {
            get;
            private set;
        }

        internal static Plugin Instance
        {
            get;
            private set;
        }

        private void Awake()
        {
            // Log and Settings are set before patching, because ScopePatcher.Apply logs through
            // Plugin.Log.
            Instance = this;
            Log = Logger;
            Settings = new MatchSeedConfig(Config);

            var harmony = new Harmony(PLUGIN_GUID);
            harmony.PatchAll();
            ScopePatcher.Apply(harmony, ScopeTable.Specs);
            OverchargeSpinPatch.Apply(harmony);

            CreatePersistentComponents();

            Log.LogInfo(PLUGIN_NAME + " " + PLUGIN_VERSION + " loaded.");
        }

        private void CreatePersistentComponents()
        {
            var root = new GameObject(PLUGIN_NAME);
            // DontDestroyOnLoad keeps the HUD and the pump alive across scene loads.
            Object.DontDestroyOnLoad(root);
            root.AddComponent<SeedHud>();
            root.AddComponent<SearchPump>();
        }
    }

    internal sealed class RealUnityRandom : IRandomSource
    {
        public void InitState(int seed)
        {
            // This reseeds Unity's shared generator, which changes every later Random call in the
            // game.
            Random.InitState(seed);
        }

        public float Value()
        {
            return Random.value;
        }

        public int RangeInt(int minInclusive, int maxExclusive)
        {
            return Random.Range(minInclusive, maxExclusive);
        }

        public float RangeFloat(float minInclusive, float maxInclusive)
        {
            return Random.Range(minInclusive, maxInclusive);
        }
    }
}

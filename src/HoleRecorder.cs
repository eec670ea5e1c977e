/*
 * Saves the loaded hole's tee platforms as JSON under the BepInEx config folder, one file per
 * scene, and reads them back for seed searches. The seedDumpHole console command writes a dump at
 * once. ScheduleAutoDump works only on the active server outside the lobby. It starts a coroutine
 * that writes after a one-second wait, and it remembers the last scene and hole index so the same
 * hole is not written twice in a row. Collect takes a snapshot of GolfTeeManager's platforms, and
 * WriteDump creates the folder and overwrites the scene's file.
 */
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MatchSeed
{
    [System.Serializable]
    internal sealed class DumpTeePlatform
    {
        public string name;
        /// <summary>
        /// Position of the platform in allTeeingPlaforms, counted from 0, so the manager's order is
        /// kept in the file.
        /// </summary>
        public int registrationIndex;
        public int minPlayerCount;
        public bool isActive;
        public int spotCount;
        /// <summary>
        /// Both position and right hold x, y and z taken from the platform transform.
        /// </summary>
        public float[] position;
        public float[] right;
    }

    [System.Serializable]
    internal sealed class HoleDump
    {
        public int dumpVersion;
        public string scene;
        public int holeCourseIndex;
        public string gameVersion;
        public List<DumpTeePlatform> teePlatforms = new List<DumpTeePlatform>();
    }

    internal static class HoleRecorder
    {
        internal const int CURRENT_DUMP_VERSION = 2;
        private const float AUTO_DUMP_DELAY_SECONDS = 1f;
        /// <summary>
        /// Scene name, a hash sign and the hole index of the last automatic dump. A request with
        /// the same key is ignored until another hole is scheduled.
        /// </summary>
        private static string lastAutoDumpKey;

        [CCommand("seedDumpHole", "Save the loaded hole's tee platforms to BepInEx/config/MatchSeed/holes so seed searches can use its spawn side", false, false)]
        private static void SeedDumpHole()
        {
            try
            {
                // Any failure while collecting or writing is caught: the console gets a short hint
                // and the log gets the full exception.
                Debug.Log(Plugin.CONSOLE_PREFIX + "Hole saved: " + WriteDump(Collect()));
            }
            catch (System.Exception exception)
            {
                Debug.Log(Plugin.CONSOLE_PREFIX + "Could not save the hole (" + exception.Message +
                    "). Run this while a hole is loaded, not in the main menu.");
                Plugin.Log.LogError("seedDumpHole failed: " + exception);
            }
        }

        internal static bool TryRead(string sceneName, out HoleDump dump)
        {
            // dump is null whenever this returns false.
            dump = null;
            var path = GetPath(sceneName);
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                dump = JsonConvert.DeserializeObject<HoleDump>(File.ReadAllText(path));
                // A file that holds JSON null deserializes to null and counts as not read.
                return dump != null;
            }
            catch (System.Exception exception)
            {
                Plugin.Log.LogWarning("Could not read " + path + " (" + exception.Message +
                    "). Delete it; it is rewritten the next time the hole loads.");
                return false;
            }
        }

        internal static void ScheduleAutoDump()
        {
            var isServer = Mirror.NetworkServer.active && !SeedSession.IsInLobby;
            if (!Plugin.Settings.AutoDumpHoles.Value || !isServer)
            {
                return;
            }

            var holeKey = SceneManager.GetActiveScene().name + "#" +
                CourseManager.CurrentHoleCourseIndex;
            if (holeKey == lastAutoDumpKey)
            {
                return;
            }

            // The key is stored before the wait, so a second request for the same hole during the
            // wait does not queue another dump.
            lastAutoDumpKey = holeKey;
            Plugin.Instance.StartCoroutine(AutoDumpAfterDelay());
        }

        private static System.Collections.IEnumerator AutoDumpAfterDelay()
        {
            yield return new WaitForSeconds(AUTO_DUMP_DELAY_SECONDS);

            try
            {
                Plugin.Log.LogInfo("Hole saved for seed searches: " + WriteDump(Collect()));
            }
            catch (System.Exception exception)
            {
                // Automatic failures only log a warning with a hint; nothing is shown on the
                // console.
                Plugin.Log.LogWarning("Could not save the hole automatically (" + exception.Message +
                    "). Run seedDumpHole on it, or turn AutoDumpHoles off.");
            }
        }

        private static HoleDump Collect()
        {
            var dump = new HoleDump
            {
                dumpVersion = CURRENT_DUMP_VERSION,
                scene = SceneManager.GetActiveScene().name,
                holeCourseIndex = CourseManager.CurrentHoleCourseIndex,
                gameVersion = Application.version
            };

            var registrationIndex = 0;
            foreach (var tee in SingletonBehaviour<GolfTeeManager>.Instance.allTeeingPlaforms)
            {
                dump.teePlatforms.Add(new DumpTeePlatform
                {
                    name = tee.name,
                    registrationIndex = registrationIndex++,
                    minPlayerCount = tee.MinPlayerCount,
                    isActive = tee.IsActive,
                    spotCount = tee.teeingSpots != null ? tee.teeingSpots.Length : 0,
                    position = ToArray(tee.transform.position),
                    right = ToArray(tee.transform.right)
                });
            }

            return dump;
        }

        private static float[] ToArray(Vector3 value)
        {
            return new[] { value.x, value.y, value.z };
        }

        private static string GetPath(string sceneName)
        {
            // The path is made from the scene name alone. holeCourseIndex is stored inside the
            // file but not in its name, so the latest dump of a scene replaces the earlier one.
            return Path.Combine(Paths.ConfigPath, "MatchSeed", "holes", sceneName + ".json");
        }

        private static string WriteDump(HoleDump dump)
        {
            var path = GetPath(dump.scene);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(dump, Formatting.Indented));
            return path;
        }
    }
}

/*
 * The start: plays the game's part for the plugin. It boots the stand-in game hosting in the
 * driving range, loads the plugin through the stand-in chainloader, then reads lines from
 * standard input until "quit" or the end of input. A line is a game action (start, next, pickup,
 * swing, lobby, stop, host, wait <seconds>), an "api <Method> [args]" call into MatchSeedApi as
 * another plugin makes it, or else a console command. A frame runs after every line.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using MatchSeed;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        Boot();
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Execute(line);
        }
    }

    public static void Boot()
    {
        StandInGame.HoleLoaded += PrintHole;
        StandInGame.Host();
        Chainloader.LoadPlugin(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MatchSeed.dll")));
        StandInEngine.RunFrame();
    }

    // Runs one typed line, then a frame.
    public static void Execute(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "start":
                if (MatchSetupMenu.HasInstance) MatchSetupMenu.Instance.StartOrCancelMatch();
                else Debug.Log("Not hosting: type host first.");
                break;
            case "next": StandInGame.NextHole(); break;
            case "lobby": StandInGame.ReturnToDrivingRange(); break;
            case "stop": StandInGame.StopHosting(); break;
            case "host": StandInGame.Host(); break;
            case "pickup":
                ItemType? item = StandInGame.Pickup();
                if (item.HasValue) Console.WriteLine($"[host] Item box gave {item}");
                break;
            case "swing":
                float? roll = StandInGame.Swing();
                if (roll.HasValue) Console.WriteLine($"[host] Overcharged swing: sidespin roll {roll:+0.0000;-0.0000}");
                break;
            case "wait":
                if (words.Length > 1 && float.TryParse(words[1], out float seconds)) StandInGame.Wait(seconds);
                else Debug.Log("Use: wait <seconds>");
                break;
            case "api": CallApi(words.Skip(1).ToArray()); break;
            default: GameConsole.Execute(line); break;
        }

        StandInEngine.RunFrame();
    }

    // The example caller of MatchSeedApi: calls the named method with the words as arguments and
    // prints what it returns, an array one item a line.
    private static void CallApi(string[] words)
    {
        MethodInfo[] methods = typeof(MatchSeedApi).GetMethods(BindingFlags.Public | BindingFlags.Static);
        MethodInfo method = methods.FirstOrDefault(candidate => candidate.Name == words.FirstOrDefault());
        if (method == null)
        {
            Console.WriteLine("[api] Use: api <" + string.Join("|", methods.Select(m => m.Name)) + "> [args]");
            return;
        }

        if (!GameConsole.TryConvertArguments(method.GetParameters(), words.Skip(1).ToArray(), out object[] arguments))
        {
            return;
        }

        object result = method.Invoke(null, arguments);
        if (method.ReturnType == typeof(void))
        {
            Console.WriteLine("[api] done");
        }
        else if (result is string[] lines)
        {
            Console.WriteLine($"[api] {lines.Length} item(s)");
            foreach (string entry in lines) Console.WriteLine("[api] " + entry);
        }
        else
        {
            Console.WriteLine("[api] " + (result ?? "null"));
        }
    }

    private static void PrintHole()
    {
        GolfTeeingPlatform spawn = GolfTeeManager.Instance.allTeeingPlaforms
            .First(platform => platform.teeingSpots.Any(spot => spot.occupant == GameManager.LocalPlayerInfo));
        WindManager wind = WindManager.Instance;
        Console.WriteLine($"[host] Hole {CourseManager.CurrentHoleCourseIndex + 1} ({SceneManager.GetActiveScene().name}): " +
            $"spawn {spawn.name}, wind {wind.currentWindSpeed} at {wind.currentWindAngle:0.00} deg, " +
            $"layout seed {ObjectRandomizationManager.Instance.Networkseed}");
    }
}

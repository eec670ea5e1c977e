/*
 * Stand-in for the game's shared pieces, in the global namespace as the game has them: console
 * commands and the console that runs them, singleton behaviours, the local player, the golfer's
 * swing and the text chat. Console.Execute runs a typed line whose first word names a [CCommand]
 * method in any loaded assembly; the other words fill its parameters in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public sealed class CCommandAttribute : Attribute
{
    public CCommandAttribute(string name, string description, bool isCheat = false, bool serverOnly = false)
    {
        Name = name;
        Description = description;
    }

    public string Name { get; }

    public string Description { get; }
}

public static class GameConsole
{
    public static void Execute(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        MethodInfo command = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(LoadableTypes)
            .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .FirstOrDefault(method => string.Equals(method.GetCustomAttribute<CCommandAttribute>()?.Name, words[0],
                StringComparison.OrdinalIgnoreCase));
        if (command == null)
        {
            Debug.Log($"Unknown command '{words[0]}'.");
            return;
        }

        if (TryConvertArguments(command.GetParameters(), words.Skip(1).ToArray(), out object[] arguments))
        {
            command.Invoke(null, arguments);
        }
    }

    // Fills parameters in order from the words; missing ones take their defaults. A word that does
    // not convert is answered on the console and gives false.
    public static bool TryConvertArguments(ParameterInfo[] parameters, string[] words, out object[] arguments)
    {
        arguments = new object[parameters.Length];
        for (int index = 0; index < parameters.Length; index++)
        {
            ParameterInfo parameter = parameters[index];
            if (index >= words.Length)
            {
                arguments[index] = parameter.HasDefaultValue ? parameter.DefaultValue : null;
                continue;
            }

            try
            {
                arguments[index] = Convert.ChangeType(words[index], parameter.ParameterType, CultureInfo.InvariantCulture);
            }
            catch (Exception exception) when (exception is FormatException || exception is OverflowException)
            {
                Debug.Log($"'{words[index]}' is not a valid {parameter.ParameterType.Name} for {parameter.Name}.");
                return false;
            }
        }

        return true;
    }

    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException exception)
        {
            return exception.Types.Where(type => type != null);
        }
    }
}

public abstract class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
    public static T Instance { get; private set; }

    public static bool HasInstance => Instance != null;

    protected virtual void Awake() => Instance = (T)this;

    protected virtual void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}

// In the stand-in a networked singleton is a plain one: nothing is sent over a network.
public abstract class SingletonNetworkBehaviour<T> : SingletonBehaviour<T> where T : SingletonNetworkBehaviour<T>
{
}

public static class GameManager
{
    public static ulong? LocalPlayerId { get; internal set; }

    public static PlayerInfo LocalPlayerInfo { get; internal set; }
}

public class PlayerInfo : NetworkBehaviour
{
    public List<ItemType> HeldItems { get; } = new List<ItemType>();
}

public class PlayerGolfer : MonoBehaviour
{
    public float LastSidespin { get; private set; }

    public void OverchargedSwing()
    {
        StartCoroutine(SwingRoutine());
    }

    // An overcharged swing sends the ball off with a random sidespin, then waits for the shot.
    private IEnumerator SwingRoutine()
    {
        LastSidespin = UnityEngine.Random.Range(-1f, 1f);
        yield return new WaitForSeconds(1f);
    }
}

public class TextChatManager : SingletonNetworkBehaviour<TextChatManager>
{
    public static void SendChatMessage(string message)
    {
        Console.WriteLine("[chat] " + message);
    }
}

public class DrivingRangeManager : SingletonBehaviour<DrivingRangeManager>
{
}

/*
 * Wraps chosen game methods so that the random draws inside them come from a seeded stream. Apply
 * resolves each ScopeSpec's method, stores the spec under the method's type and name, and patches
 * it with one shared prefix and finalizer. At call time the prefix finds the spec again by that
 * key, works out a sub-key from the instance position or the player argument, and enters a
 * SeedScope. The finalizer then exits the scope with the token the prefix handed over. A spec
 * whose method cannot be found or patched is skipped with a warning, and the others still apply.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace MatchSeed
{
    /// <summary>
    /// One table row: the method to wrap, the stream that seeds it, how its sub-key is derived, and
    /// two flags. AllowInLobby also starts the next match; both flags are passed on to
    /// SeedScope.Enter.
    /// </summary>
    internal sealed class ScopeSpec
    {
        internal ScopeSpec(
            Type targetType,
            string methodName,
            StreamId stream,
            SubKeyKind subKey = SubKeyKind.None,
            bool allowInLobby = false,
            bool skipIfNested = false)
        {
            TargetType = targetType;
            MethodName = methodName;
            Stream = stream;
            SubKey = subKey;
            AllowInLobby = allowInLobby;
            SkipIfNested = skipIfNested;
        }

        internal Type TargetType
        {
            get;
        }

        internal string MethodName
        {
            get;
        }

        internal StreamId Stream
        {
            get;
        }

        internal SubKeyKind SubKey
        {
            get;
        }

        internal bool AllowInLobby
        {
            get;
        }

        internal bool SkipIfNested
        {
            get;
        }
    }

    internal static class ScopePatcher
    {
        /// <summary>
        /// Positions are rounded to tenths of a unit before hashing: x = 1.23 and x = 1.21 both
        /// give 12, so the two share a sub-key.
        /// </summary>
        private const float POSITION_QUANTISATION_PER_UNIT = 10f;
        /// <summary>
        /// Sub-key used when there is no player, or the player has no client connection.
        /// </summary>
        private const int NO_PLAYER_SUB_KEY = -1;
        private const string LOCAL_FUNCTION_MARKER = "g__";
        private const string LOCAL_FUNCTION_TERMINATOR = "|";

        /// <summary>
        /// Filled by Apply and read on every prefix call. One prefix serves every patched method,
        /// and this map is how it tells them apart.
        /// </summary>
        private static readonly Dictionary<string, ScopeSpec> SpecsByMethod =
            new Dictionary<string, ScopeSpec>();

        internal static void Apply(Harmony harmony, IReadOnlyList<ScopeSpec> specs)
        {
            // VeryHigh puts this prefix ahead of other prefixes and Last puts the finalizer after
            // other finalizers, so the scope spans as much of the call as possible.
            var prefix = new HarmonyMethod(typeof(ScopePatcher), nameof(ScopePrefix))
            {
                priority = Priority.VeryHigh
            };
            var finalizer = new HarmonyMethod(typeof(ScopePatcher), nameof(ScopeFinalizer))
            {
                priority = Priority.Last
            };

            var applied = 0;
            foreach (var spec in specs)
            {
                if (TryApplyOne(harmony, spec, prefix, finalizer))
                {
                    applied++;
                }
            }

            Plugin.Log.LogInfo(string.Format("Seed scopes applied: {0} of {1}.", applied, specs.Count));
        }

        private static bool TryApplyOne(
            Harmony harmony,
            ScopeSpec spec,
            HarmonyMethod prefix,
            HarmonyMethod finalizer)
        {
            try
            {
                var method = ResolveMethod(spec.TargetType, spec.MethodName);
                if (method == null)
                {
                    Plugin.Log.LogWarning(string.Format(
                        "Seed scope skipped: {0}.{1} not found, so {2} is not seeded.",
                        spec.TargetType.Name, spec.MethodName, spec.Stream));
                    return false;
                }

                // The spec is registered before patching, so it is already in place when the first
                // patched call arrives.
                SpecsByMethod[KeyOf(method)] = spec;
                harmony.Patch(method, prefix: prefix, finalizer: finalizer);
                return true;
            }
            catch (Exception exception)
            {
                Plugin.Log.LogWarning(
                    "Seed scope skipped: " + spec.TargetType.Name + "." + spec.MethodName + " failed to patch " +
                    string.Format("({0}: {1}), so {2} is not seeded.",
                        exception.GetType().Name, exception.Message, spec.Stream));
                return false;
            }
        }

        // Runs before the original so its Random draws execute inside the
        // seeded scope. AllowInLobby specs begin the next match before the
        // scope is entered.
        private static void ScopePrefix(
            MethodBase __originalMethod,
            object __instance,
            object[] __args,
            out ScopeToken __state)
        {
            // Inactive is set first, so the finalizer has a token to exit even when no spec
            // matches.
            __state = ScopeToken.Inactive;
            ScopeSpec spec;
            if (!SpecsByMethod.TryGetValue(KeyOf(__originalMethod), out spec))
            {
                return;
            }

            if (spec.AllowInLobby)
            {
                SeedSession.BeginMatch();
            }

            var subKey = ResolveSubKey(spec.SubKey, __instance, __args);
            __state = SeedScope.Enter(spec.Stream, subKey, spec.AllowInLobby, spec.SkipIfNested);
        }

        // Runs after the original even when it threw, so the scope is
        // always exited.
        private static void ScopeFinalizer(ScopeToken __state)
        {
            SeedScope.Exit(in __state);
        }

        private static int ResolveSubKey(SubKeyKind kind, object instance, object[] args)
        {
            switch (kind)
            {
                case SubKeyKind.InstancePosition:
                    var component = instance as Component;
                    // An instance that is not a Component, including the null instance of a static
                    // method, gets sub-key 0.
                    return component != null ? HashPosition(component.transform.position) : 0;

                case SubKeyKind.PlayerArgument:
                    // Only the first argument is checked. If it is missing or is not a PlayerInfo,
                    // the slot is -1.
                    var player = args.Length > 0 ? args[0] as PlayerInfo : null;
                    return GetPlayerSlot(player);

                default:
                    return 0;
            }
        }

        private static int HashPosition(Vector3 position)
        {
            return StreamKey.CombineHash(
                Mathf.RoundToInt(position.x * POSITION_QUANTISATION_PER_UNIT),
                Mathf.RoundToInt(position.y * POSITION_QUANTISATION_PER_UNIT),
                Mathf.RoundToInt(position.z * POSITION_QUANTISATION_PER_UNIT));
        }

        internal static int GetPlayerSlot(PlayerInfo player)
        {
            // The sub-key is the player's Mirror connection id.
            return player != null && player.connectionToClient != null
                ? player.connectionToClient.connectionId
                : NO_PLAYER_SUB_KEY;
        }

        private static string KeyOf(MethodBase method)
        {
            // Overloads share a key, since only the type and the name go into it. A local function
            // is keyed by its mangled name.
            return method.DeclaringType.FullName + "::" + method.Name;
        }

        /// <summary>
        /// Resolves an own-class method by declared name. When that name is not
        /// declared, falls back to a C# local function of that name: the
        /// compiler mangles those to "g__name|0_1" inside the declaring
        /// method, which neither GetDeclaredMethod nor the other lookups
        /// find. Picks the first match by metadata order.
        /// </summary>
        private static MethodBase ResolveMethod(Type type, string name)
        {
            // The lookup covers declared methods only, so a method inherited from a base type is
            // not matched.
            var method = AccessTools.DeclaredMethod(type, name);
            if (method != null)
            {
                return method;
            }

            var localFunctionMarker = LOCAL_FUNCTION_MARKER + name + LOCAL_FUNCTION_TERMINATOR;
            foreach (var candidate in AccessTools.GetDeclaredMethods(type))
            {
                if (candidate.Name.Contains(localFunctionMarker))
                {
                    return candidate;
                }
            }

            return null;
        }
    }
}

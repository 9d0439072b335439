/*
 * Holds the host's world override, a fixed hour and a weather key, and the patches that apply it
 * to the environment. A UI action enters Request. On the host, Apply validates "action value" and
 * Publish sends the pair as one "hour\nweather" text before Set stores it locally. Clients forward
 * the action and take the host's text in Receive. Each environment update, a prefix swaps in the
 * debug time and clears the forced environment, and a finalizer puts the saved values back. The
 * sleep checks read the real clock, a sleep skip releases the hour, and listed world keys are
 * refused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HarmonyLib;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats;

/// <summary>Clock, weather, world keys, and random events as one host-applied command.</summary>
internal static class WorldCheats
{
    internal static Setting<bool> Controls { get; private set; }
    private static Setting<string> _blockedKeys;
    /// <summary>
    /// -1 means natural time, and 0 through 23 fixes the clock at that hour.
    /// </summary>
    private static int _hour = WorldCheatRules.NaturalTime;
    /// <summary>
    /// Empty means no override. Otherwise it is "native:" or "world:" followed by a weather name.
    /// </summary>
    private static string _weather = "";
    /// <summary>
    /// Holds the last value of AppliesWeather, so moving between indoors and outdoors triggers
    /// exactly one environment switch.
    /// </summary>
    private static bool _outdoorWeather;

    private static bool AppliesWeather
    {
        get
        {
            var player = Player.m_localPlayer;
            // Applies only with a weather chosen and the local player outdoors. With no local
            // player, the weather still applies.
            return _weather.Length != 0 && (player == null || !player.InInterior());
        }
    }

    internal static int Hour => _hour;
    internal static string Weather => _weather;

    internal static void Init(SettingsPage page)
    {
        Controls = page.Toggle("world_controls", "World controls", false, SettingPolicy.Server);
        _blockedKeys = page.Text("blocked_world_keys", "Blocked world keys", "",
            SettingPolicy.Locked);
        // Yields the name after "world:", an empty string for a native choice, and null when no
        // weather is chosen.
        CheatWorld.WeatherOverride = () =>
            _weather.StartsWith(WorldCheatRules.WorldPrefix, StringComparison.Ordinal) ?
                _weather.Substring(WorldCheatRules.WorldPrefix.Length) :
                _weather.Length != 0 ? "" : null;
        var harmony = new Harmony("miteren.cyribex.cheats.world-controls");
        harmony.PatchAll(typeof(Patches));
        LedgerTrack.Patch(harmony, "cheats world controls");
        // Cleanup goes through Set to return to natural time with no weather, so a changed weather
        // still switches the environment. It then drops the delegate and settings.
        Ledger.Add("cheats world state", () =>
        {
            Set(WorldCheatRules.NaturalTime, "");
            CheatWorld.WeatherOverride = null;
            _outdoorWeather = false;
            Controls = null;
            _blockedKeys = null;
        });
        CheatWorld.Connect(Controls, Apply, Receive, Reply);
    }

    /// <summary>True only where the host applies the command, with a game server behind it.</summary>
    internal static bool CanUse =>
        CheatsActions.Ready && Controls?.Value == true &&
        (ZNet.instance?.IsServer() == true ||
        ModuleSetParity.ServerModule("cheats") == ModulePresence.Required);

    /// <summary>Native and registered weathers, keyed by their source prefix, with display labels.</summary>
    internal static (string Key, string Label)[] WeatherOptions()
    {
        var options = new List<(string, string)>();
        var env = EnvMan.instance;
        if (env != null)
        {
            foreach (var setup in env.m_environments)
            {
                // Environments named with the "CyriBex_" prefix are left out. Labels are
                // localized when a localizer exists and otherwise use the raw name.
                if (setup != null && !string.IsNullOrEmpty(setup.m_name) &&
                    !setup.m_name.StartsWith("CyriBex_", StringComparison.Ordinal))
                    options.Add((WorldCheatRules.NativePrefix + setup.m_name,
                        Localization.instance?.Localize(setup.m_name) ?? setup.m_name));
            }
        }
        var registered = CheatWorld.WeatherCatalog?.Invoke();
        if (registered != null)
        {
            foreach (var option in registered)
                options.Add((WorldCheatRules.WorldPrefix + option.Item1, option.Item2));
        }
        // Distinct drops only identical key/label pairs. Options are sorted by label, ignoring
        // case in the current culture.
        return options.Distinct().OrderBy(option => option.Item2,
            StringComparer.CurrentCultureIgnoreCase).ToArray();
    }

    internal static RandomEvent[] Events()
    {
        // Returns only enabled events that are not disabled for development, or an empty array
        // when the event system is absent.
        return RandEventSystem.instance == null ? Array.Empty<RandomEvent>() :
            RandEventSystem.instance.m_events.Where(e => e != null && e.m_enabled && !e.m_devDisabled).ToArray();
    }

    /// <summary>Every UI action lands here; clients relay, hosts apply and publish.</summary>
    internal static void Request(string action)
    {
        // When the controls are off or unavailable, the user sees the failure message at once.
        if (!CanUse)
        {
            Reply(false);
            return;
        }
        // The host applies directly, using the local player's position as the event origin. A
        // client reports failure only if sending the request fails.
        if (ZNet.instance.IsServer()) Reply(Apply(action, Player.m_localPlayer.transform.position));
        else if (!CheatWorld.Request(action)) Reply(false);
    }

    private static bool Apply(string request, Vector3 origin)
    {
        // Requests are "action value" of at most 96 characters. "time 5" splits into "time" and
        // "5", and "weather " keeps an empty value that clears the weather.
        if (ZNet.instance?.IsServer() != true || !WorldCheatRules.ValidRequest(request)) return false;
        var split = request.IndexOf(' ');
        if (split < 0) return false;
        var action = request.Substring(0, split);
        var value = request.Substring(split + 1);
        switch (action)
        {
            case "time":
                if (!WorldCheatRules.TryHour(value, out var hour)) break;
                // A fixed hour is refused while the clock is skipping to morning, but a return to
                // natural time, or a missing clock, still publishes.
                if (hour == WorldCheatRules.NaturalTime || EnvMan.instance is not { } clock ||
                    !clock.IsTimeSkipping())
                    return Publish(hour, _weather);
                break;
            case "weather":
                // An empty value clears the weather. Any other value must equal the key of a
                // current option, prefix included.
                return value.Length == 0 || WeatherOptions().Any(option => option.Key == value) ?
                    Publish(_hour, value) : false;
            case "event":
                var events = RandEventSystem.instance;
                if (events == null) return false;
                // An empty value resets the current random event instead of starting one.
                if (value.Length == 0) events.ResetRandomEvent();
                else
                {
                    if (!Events().Any(e => e.m_name == value))
                        return false;
                    // A non-finite origin is refused before an event is placed there.
                    if (float.IsNaN(origin.sqrMagnitude) || float.IsInfinity(origin.sqrMagnitude))
                        return false;
                    events.SetRandomEventByName(value, origin);
                }
                // Events are not part of the hour and weather text, so nothing is published for
                // them.
                return true;
        }
        return false;
    }

    private static bool Publish(int hour, string weather)
    {
        // Hour 14 with "native:Clear" sends "14\nnative:Clear". Local state changes only after the
        // publish succeeds.
        if (!CheatWorld.Publish(hour.ToString(CultureInfo.InvariantCulture) + "\n" + weather)) return false;
        Set(hour, weather);
        return true;
    }

    private static void Receive(string snapshot)
    {
        // A text with no newline or an invalid hour clears both overrides. "7\n" gives hour 7 with
        // no weather.
        var split = snapshot.IndexOf('\n');
        if (split >= 0 && WorldCheatRules.TryHour(snapshot.Substring(0, split), out var hour))
            Set(hour, snapshot.Substring(split + 1));
        else Set(WorldCheatRules.NaturalTime, "");
    }

    private static void Set(int hour, string weather)
    {
        // Nothing happens when both values are unchanged.
        if (_hour == hour && _weather == weather) return;
        var changed = _weather != weather;
        _hour = hour;
        _weather = weather;
        // Only a weather change forces an instant environment switch, because a new hour takes
        // effect through the frame prefix.
        if (changed)
        {
            var environment = EnvMan.instance;
            if (environment != null)
            {
                environment.m_environmentPeriod = -1;
                environment.ForceInstantEnvironmentSwitch();
            }
            CheatWorld.WeatherChanged();
        }
    }

    private static void Reply(bool applied)
    {
        Player.m_localPlayer?.Message(MessageHud.MessageType.Center, applied ?
            Lang.T("cheats.world_applied", "World change applied.") :
            Lang.T("cheats.world_unavailable", "World change unavailable."));
    }

    /// <summary>Day fraction of the natural clock while an hour is set; null at natural time.</summary>
    private static float? NaturalSleepFraction()
    {
        // While an hour is fixed, the sleep checks use the real clock. With a 1800 s day at 2700
        // s, the fraction is 900 / 1800 = 0.5 before rescaling.
        if (_hour == WorldCheatRules.NaturalTime) return null;
        var clock = EnvMan.instance;
        var net = ZNet.instance;
        if (clock == null || clock.m_dayLengthSec <= 0 || net == null) return null;
        var dayLength = clock.m_dayLengthSec;
        return clock.RescaleDayFraction((float) (net.GetTimeSeconds() % dayLength / dayLength));
    }

    private static bool SleepAfternoon()
    {
        var fraction = NaturalSleepFraction();
        // At natural time, the native check runs unchanged.
        return fraction.HasValue ? WorldCheatRules.IsAfternoon(fraction.Value) : EnvMan.IsAfternoon();
    }

    private static bool SleepNight()
    {
        var fraction = NaturalSleepFraction();
        return fraction.HasValue ? WorldCheatRules.IsNight(fraction.Value) : EnvMan.IsNight();
    }

    /// <summary>Points the native afternoon and night checks at the natural clock, so a fixed
    /// hour does not decide when sleeping is allowed.</summary>
    private static IEnumerable<HarmonyLib.CodeInstruction> SleepClock(
        IEnumerable<HarmonyLib.CodeInstruction> instructions)
    {
        // Every call to the two native checks in the patched method is retargeted. The
        // replacements are also parameterless and return bool, so only the operand changes.
        var afternoon = AccessTools.Method(typeof(EnvMan), nameof(EnvMan.IsAfternoon));
        var night = AccessTools.Method(typeof(EnvMan), nameof(EnvMan.IsNight));
        var sleepAfternoon = AccessTools.Method(typeof(WorldCheats), nameof(SleepAfternoon));
        var sleepNight = AccessTools.Method(typeof(WorldCheats), nameof(SleepNight));
        foreach (var code in instructions)
        {
            if (code.Calls(afternoon)) code.operand = sleepAfternoon;
            else if (code.Calls(night)) code.operand = sleepNight;
            yield return code;
        }
    }

    private static class Patches
    {
        [HarmonyPatch(typeof(ZoneSystem), "RPC_SetGlobalKey")]
        [HarmonyPrefix]
        private static bool BlockedKey(string name, bool __runOriginal = true)
        {
            // If an earlier prefix has already skipped the original, it stays skipped.
            if (!__runOriginal) return false;
            // Returning false drops the key set for a blocked key. A null setting blocks nothing.
            return !WorldCheatRules.Blocked(_blockedKeys?.Value, name);
        }

        [HarmonyPatch(typeof(EnvMan), nameof(EnvMan.CalculateCanSleep))]
        [HarmonyTranspiler]
        private static IEnumerable<HarmonyLib.CodeInstruction> BedSleepClock(
            IEnumerable<HarmonyLib.CodeInstruction> instructions)
        {
            foreach (var code in SleepClock(instructions)) yield return code;
        }

        [HarmonyPatch(typeof(Game), nameof(Game.UpdateSleeping))]
        [HarmonyTranspiler]
        private static IEnumerable<HarmonyLib.CodeInstruction> WorldSleepClock(
            IEnumerable<HarmonyLib.CodeInstruction> instructions)
        {
            foreach (var code in SleepClock(instructions)) yield return code;
        }

        /// <summary>A sleep skip on the host returns the clock to natural time.</summary>
        [HarmonyPatch(typeof(EnvMan), nameof(EnvMan.SkipToMorning))]
        [HarmonyPostfix]
        private static void ReleaseOnSleep(EnvMan __instance)
        {
            // Runs only on the host, during a skip, with a fixed hour. The chosen weather is
            // republished unchanged.
            if (ZNet.instance?.IsServer() == true && __instance.IsTimeSkipping() &&
                _hour != WorldCheatRules.NaturalTime)
                Publish(WorldCheatRules.NaturalTime, _weather);
        }

        /// <summary>The fixed hour and chosen weather hold for this frame only; the finalizer
        /// restores the native values.</summary>
        [HarmonyPatch(typeof(EnvMan), nameof(EnvMan.FixedUpdate))]
        [HarmonyPrefix]
        private static void OverrideFrame(EnvMan __instance, out (bool timeOfDay, float time, string forced)? __state)
        {
            __state = null;
            // Entering or leaving an interior flips this value and forces one instant switch, so
            // the weather appears or disappears at once.
            var outdoor = AppliesWeather;
            if (_outdoorWeather != outdoor)
            {
                _outdoorWeather = outdoor;
                __instance.m_environmentPeriod = -1;
                __instance.ForceInstantEnvironmentSwitch();
            }
            // With no fixed hour and no outdoor weather, the state stays null and RestoreFrame
            // does nothing.
            if (_hour == WorldCheatRules.NaturalTime && !outdoor) return;
            // The native values are saved before any write, so RestoreFrame can put back exactly
            // these.
            __state = (__instance.m_debugTimeOfDay, __instance.m_debugTime, __instance.m_forceEnv);
            if (_hour != WorldCheatRules.NaturalTime)
            {
                __instance.m_debugTimeOfDay = true;
                // The hour becomes a day fraction, so 18 gives 0.75.
                __instance.m_debugTime = _hour / 24f;
            }
            // Clearing the forced environment lets the chosen weather win over a zone's fixed one
            // for this update.
            if (outdoor) __instance.m_forceEnv = "";
        }

        [HarmonyPatch(typeof(EnvMan), nameof(EnvMan.FixedUpdate))]
        [HarmonyFinalizer]
        private static void RestoreFrame(EnvMan __instance, (bool timeOfDay, float time, string forced)? __state)
        {
            // As a finalizer, this restore also runs when FixedUpdate throws.
            if (!__state.HasValue) return;
            __instance.m_debugTimeOfDay = __state.Value.timeOfDay;
            __instance.m_debugTime = __state.Value.time;
            __instance.m_forceEnv = __state.Value.forced;
        }

        /// <summary>Where a forced environment is set, the chosen weather still reports as current.</summary>
        [HarmonyPatch(typeof(EnvMan), nameof(EnvMan.GetCurrentEnvironment))]
        [HarmonyPostfix]
        private static void WeatherInForceZone(EnvMan __instance, ref EnvSetup __result)
        {
            // While the chosen weather applies, the current environment is reported instead of the
            // forced one.
            if (AppliesWeather && !string.IsNullOrEmpty(__instance.m_forceEnv))
                __result = __instance.m_currentEnv;
        }

        [HarmonyPatch(typeof(EnvMan), nameof(EnvMan.GetEnvironmentOverride))]
        [HarmonyPrefix]
        private static bool NativeWeather(EnvMan __instance, ref string __result,
            bool __runOriginal = true)
        {
            // If an earlier prefix has already skipped the original, it stays skipped.
            if (!__runOriginal) return false;
            const string native = WorldCheatRules.NativePrefix;
            // Indoors, or with no weather chosen, the native lookup runs.
            if (!AppliesWeather) return true;
            if (_weather.StartsWith(WorldCheatRules.WorldPrefix, StringComparison.Ordinal))
            {
                // No native name exists for it; the weather override delegate supplies it.
                __result = null;
                return false;
            }
            // Values without either known prefix fall through to the native method.
            if (!_weather.StartsWith(native, StringComparison.Ordinal)) return true;
            var name = _weather.Substring(native.Length);
            // A native name this environment never registered is left to the original check.
            if (__instance.GetEnv(name) == null) return true;
            // A registered native name is returned directly and the original is skipped.
            __result = name;
            return false;
        }
    }
}

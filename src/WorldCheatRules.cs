/*
 * Holds the stateless checks behind the world controls. They bound and parse user input, match
 * world keys against the blocked list, and classify day fractions and spawn moves, so the stateful
 * code can call them without side effects.
 */
using System;
using System.Globalization;

namespace CyriBex.Cheats;

/// <summary>Pure rules for the world controls.</summary>
public static class WorldCheatRules
{
    public const float EventsOffRate = 10_000f;
    public const float EventsOffKey = 1_000_000f;
    public const int MaxBlockedKeys = 64;
    public const int NaturalTime = -1;
    public const int MaxHour = 23;
    public const string NativePrefix = "native:";
    public const string WorldPrefix = "world:";

    /// <summary>
    /// Only rates above zero and below 5000, half the off rate, count as on, so a rate set to
    /// EventsOffRate reads as off.
    /// </summary>
    public static bool EventsOn(float rate) { return rate > 0 && rate < EventsOffRate / 2; }

    /// <summary>True when the key's first word is in the comma-separated list.</summary>
    public static bool Blocked(string list, string key)
    {
        // An empty list or key blocks nothing.
        if (string.IsNullOrWhiteSpace(list) || string.IsNullOrWhiteSpace(key)) return false;
        var name = key.Trim();
        var space = name.IndexOf(' ');
        // Only the key's first word is compared. "alpha 5" is checked as "alpha", and after Trim a
        // space can only sit after the first word.
        if (space > 0) name = name.Substring(0, space);
        var entries = list.Split(',');
        // At most the first 64 entries are examined, and later ones never block.
        for (var i = 0; i < entries.Length && i < MaxBlockedKeys; i++)
        {
            if (string.Equals(entries[i].Trim(), name, StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    public enum SpawnMove
    {
        Move,
        Taken,
        StartNotBuilt
    }

    public static SpawnMove MoveSpawn(bool sameZone, bool targetHoldsLocation, bool startBuilt, bool targetMade)
    {
        // The same zone always moves. Otherwise an occupied target refuses the move, and
        // StartNotBuilt applies only when the start is unbuilt but the target exists.
        if (sameZone) return SpawnMove.Move;
        if (targetHoldsLocation) return SpawnMove.Taken;
        return !startBuilt && targetMade ? SpawnMove.StartNotBuilt : SpawnMove.Move;
    }

    public static bool TryHour(string value, out int hour)
    {
        // Accepts -1, meaning natural time, through 23 in the invariant culture. "24", "1.5" and
        // "-2" all fail.
        return int.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out hour) &&
            hour >= NaturalTime && hour <= MaxHour;
    }

    public static bool IsAfternoon(float dayFraction)
    {
        // The afternoon is 0.5 to 0.75 inclusive, and the night wraps midnight, so 0.75 counts as
        // both.
        return dayFraction >= 0.5f && dayFraction <= 0.75f;
    }

    public static bool IsNight(float dayFraction)
    {
        return dayFraction <= 0.25f || dayFraction >= 0.75f;
    }

    public static bool ValidRequest(string value)
    {
        // A request must be non-empty and at most 96 characters.
        return !string.IsNullOrEmpty(value) && value.Length <= 96;
    }
}

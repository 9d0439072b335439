/*
 * Decides which creatures appear in the spawn list, how their labels are built and how a spawn
 * request is bounded. Labels adds the prefab in brackets to any name shared by more than one
 * creature. TryRequest clamps the count to 1..10 and turns a star count into a level.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriBex.Cheats
{
  public static class CreatureSpawnRules
  {
    public static bool Visible(string name, bool character, bool player, string query)
    {
      if (!character || player || string.IsNullOrWhiteSpace(name)) return false;
      string trimmed = name.Trim();
      if (trimmed.StartsWith("$", StringComparison.Ordinal) ||
          (trimmed.StartsWith("[", StringComparison.Ordinal) && trimmed.EndsWith("]", StringComparison.Ordinal))) return false;
      string needle = (query ?? "").Trim();
      return name.IndexOf(needle, StringComparison.CurrentCultureIgnoreCase) >= 0;
    }

    public static string[] Labels(IReadOnlyList<(string Name, string Prefab)> creatures)
    {
      var duplicateNames = new HashSet<string>(creatures.GroupBy(creature => creature.Name, StringComparer.CurrentCultureIgnoreCase)
        .Where(group => group.Count() > 1).Select(group => group.Key), StringComparer.CurrentCultureIgnoreCase);
      // Two creatures both named "Boar" would be labeled "Boar (prefabA)" and "Boar (prefabB)".
      return creatures.Select(creature => duplicateNames.Contains(creature.Name)
        ? creature.Name + " (" + creature.Prefab + ")" : creature.Name).ToArray();
    }

    /// <summary>
    /// Without elites the limit is 2 stars; with elites eliteMax is clamped to 2..8.
    /// </summary>
    public static int MaxStars(bool elites, int eliteMax) => elites ? Math.Max(2, Math.Min(8, eliteMax)) : 2;

    public static bool TryRequest(bool allowed, bool eligible, int count, int stars, bool elites,
      int eliteMax, out int amount, out int level)
    {
      amount = level = 0;
      if (!allowed || !eligible) return false;
      amount = Math.Max(1, Math.Min(10, count));
      // Level is stars plus one: 5 stars without elites is clamped to 2, giving level 3.
      level = Math.Max(0, Math.Min(MaxStars(elites, eliteMax), stars)) + 1;
      return true;
    }
  }
}

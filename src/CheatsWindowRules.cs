/*
 * Holds the item-cheat window rules: amount input and stepping bounded to 1..1000, per-item
 * quality limits, removal of duplicate prefabs and shared labels, and catalog visibility
 * filtering. Deliver splits an accepted amount into chunks no larger than a stack, hands each
 * chunk to the give callback and drops whatever did not fit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyriBex.Cheats
{
  public static class CheatsWindowRules
  {
    public const int MaxAmount = 1000;
    public const int PageSize = 40;

    public static IReadOnlyList<int> AmountPresets { get; } = Array.AsReadOnly(new[] { 1, 10, 100 });

    public static int ClampAmount(int value) => UI.StepperMath.Clamp(value, 1, MaxAmount);

    public static int EditedAmount(string text, int previous)
    {
      // Text that cannot be parsed keeps the previous amount, and the result is then clamped to
      // the 1..1000 range, so "-5" becomes 1.
      return ClampAmount(int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture,
        out int parsed) ? parsed : previous);
    }

    public static int StepAmount(int value, int direction, bool shift)
    {
      int sign = Math.Sign(direction);
      // Only the sign of direction counts, so one step moves by 1, or by 10 while shift is held.
      return UI.StepperMath.Step(value, sign * (shift ? 10 : 1), 1, MaxAmount);
    }

    public static int AmountForSelection(int value, int maxStack) =>
      Math.Min(ClampAmount(value), Math.Max(1, maxStack));

    /// <summary>
    /// Items that do not stack get 0; otherwise the stack size is clamped to 1..1000.
    /// </summary>
    public static int StackAmount(int maxStack) => maxStack <= 1 ? 0 : ClampAmount(maxStack);

    public static bool TryAmount(string text, out int amount)
    {
      // NumberStyles.None rejects signs and whitespace, so only plain digits in 1..1000 are
      // accepted.
      return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out amount) && amount >= 1 && amount <= MaxAmount;
    }

    public static IEnumerable<T> UniquePrefabs<T>(IEnumerable<T> prefabs, Func<T, string> prefabName) =>
      prefabs.GroupBy(prefabName, StringComparer.Ordinal).Select(group => group.First());

    public static HashSet<string> SharedNames(IEnumerable<string> labels) =>
      new HashSet<string>(labels.GroupBy(label => label, StringComparer.CurrentCultureIgnoreCase)
        .Where(group => group.Skip(1).Any())
        .Select(group => group.Key), StringComparer.CurrentCultureIgnoreCase);

    public static int Quality(int value, int nativeMax) =>
      Math.Max(1, Math.Min(value, Math.Max(1, nativeMax)));

    public static bool Visible(string prefab, string name, bool trophy, bool quest, bool normal, bool showBoss, string query)
    {
      if (!normal || string.IsNullOrWhiteSpace(name)) return false;
      string trimmed = name.Trim();
      // Names wrapped in brackets, or starting with $, are hidden.
      if (trimmed.StartsWith("[", StringComparison.Ordinal) && trimmed.EndsWith("]", StringComparison.Ordinal)) return false;
      if (trimmed.StartsWith("$", StringComparison.Ordinal)) return false;
      foreach (string debug in RoundRules.DebugItems)
        if (string.Equals(debug, prefab, StringComparison.OrdinalIgnoreCase)) return false;
      // Quest items and bosses are shown only when showBoss is set.
      if (!showBoss && (quest || LootRules.IsBoss(prefab, trophy))) return false;
      string needle = (query ?? "").Trim();
      // An empty query matches every name, because IndexOf of an empty string returns 0.
      return name.IndexOf(needle, StringComparison.CurrentCultureIgnoreCase) >= 0;
    }

    /// <summary>Gives all accepted units.  The callback returns the amount
    /// that did not fit in the inventory; that amount is handed to drop.</summary>
    public static int Deliver(int amount, int maxStack, Func<int, int> giveRemaining, Action<int> drop)
    {
      if (amount < 1 || amount > MaxAmount || maxStack < 1) return 0;
      int delivered = 0;
      foreach (int chunk in LootRules.Chunks(amount, maxStack))
      {
        // With no callback the whole chunk counts as not fitted and is dropped; a chunk of 50 with
        // 20 left over adds 30 to delivered and drops 20.
        int remaining = giveRemaining == null ? chunk : giveRemaining(chunk);
        delivered += chunk - remaining;
        if (remaining > 0) drop(remaining);
      }
      return delivered;
    }
  }
}

/*
 * Decides whether a picked-up item may be multiplied and by how much, with no game objects
 * involved. NeverMultiply combines the boss, fish, rune/gem and configured-list checks. Taken
 * measures the units a pickup really moved, Extra turns them into the added amount, and Chunks
 * splits that amount into stacks.
 */
using System;
using System.Collections.Generic;

namespace CyriBex.Cheats
{
    // Pure rule functions: testable without the game.
    public static class LootRules
    {
        // Bosses and their trophies do not multiply, no matter what the user configures.
        public static readonly string[] BossDrops =
        {
            "HardAntler", "CryptKey", "Wishbone", "DragonTear", "YagluthDrop",
            "QueenDrop", "FaderDrop", "FrozenKingDrop", "CrownJewel"
        };

        public static readonly string[] BossTrophies =
        {
            "TrophyEikthyr", "TrophyTheElder", "TrophyBonemass", "TrophyDragonQueen",
            "TrophyGoblinKing", "TrophySeekerQueen", "TrophyFader"
        };

        public static HashSet<string> ParseNever(string text)
        {
            return CyriBex.Core.PrefabListRules.Parse(text);
        }

        public static bool IsBoss(string prefab, bool isTrophy)
        {
            foreach (string b in BossDrops)
            {
                if (string.Equals(b, prefab, StringComparison.OrdinalIgnoreCase)) return true;
            }
            // Boss drops are excluded for any item, but trophy names only count when the caller
            // flags the item as a trophy. Both loops ignore case.
            if (isTrophy)
            {
                foreach (string t in BossTrophies)
                {
                    if (string.Equals(t, prefab, StringComparison.OrdinalIgnoreCase)) return true;
                }
            }
            return false;
        }

        // A fish is "Fish" plus exactly its number. "Fishing..." structures are not fish.
        public static bool IsFish(string prefab)
        {
            // Requiring a length above 4 forces at least one digit after the prefix. "Fish" alone
            // is rejected, "Fish12" passes, and "FishingRod" fails at its first letter after the
            // prefix.
            if (string.IsNullOrEmpty(prefab) || prefab.Length <= 4
                || !prefab.StartsWith("Fish", StringComparison.OrdinalIgnoreCase)) return false;
            for (int i = 4; i < prefab.Length; i++)
            {
                if (!char.IsDigit(prefab[i])) return false;
            }
            return true;
        }

        public static bool IsRuneOrGem(string prefab)
        {
            return !string.IsNullOrEmpty(prefab)
                && (prefab.StartsWith("MW_Rune_", StringComparison.OrdinalIgnoreCase)
                    || prefab.StartsWith("MW_Gem_", StringComparison.OrdinalIgnoreCase));
        }

        public static bool NeverMultiply(string prefab, bool isTrophy, HashSet<string> never)
        {
            // Any single check rejects the item. The set must not be null, and whether it matches
            // case depends on how it was built.
            return string.IsNullOrEmpty(prefab)
                || IsBoss(prefab, isTrophy)
                || IsFish(prefab)
                || IsRuneOrGem(prefab)
                || never.Contains(prefab);
        }

        // How many units actually changed hands:
        // a single item goes entirely (picked → before); otherwise the diff, clamped. If the game does
        // something unexpected, better to neutralize 0 extras than multiply by a wrong figure.
        public static int Taken(int before, int remaining, bool picked)
        {
            if (before <= 0) return 0;
            if (picked) return before;
            // Example: before 10 and remaining 3 give 7. A remaining above before gives 0, and a
            // negative remaining is capped at before.
            return Math.Max(0, Math.Min(before, before - remaining));
        }

        // Logic of the extras generated on pickup. multiplier ≥ 2 normally; <2 = neutral.
        public static int Extra(int pickedUp, int multiplier)
        {
            if (pickedUp <= 0 || multiplier < 2) return 0;
            // The picked-up units already count once, so only multiplier minus one copies are
            // added: 5 units at ×3 give 10 extra.
            return pickedUp * (multiplier - 1);
        }

        // Splits an amount into stacks of at most maxStack.
        public static List<int> Chunks(int amount, int maxStack)
        {
            var result = new List<int>();
            // A maxStack of zero or less becomes 1 so the loop always progresses. For example, 250
            // with 100 gives 100, 100, 50, and an amount of zero or less gives an empty list.
            int per = Math.Max(1, maxStack);
            while (amount > 0)
            {
                int c = Math.Min(amount, per);
                result.Add(c);
                amount -= c;
            }
            return result;
        }
    }
}

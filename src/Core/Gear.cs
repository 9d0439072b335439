/*
 * Items for the cheats window: the default icon of an item, and gear spawns. A gear provider
 * offers rarity tiers with inscription slots for the items it serves; Prepare rolls the chosen
 * (or random) inscriptions once and returns what writes them into each spawned stack. The
 * program's own provider keeps the roll in the item's custom data under "cyribex.gear".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyriBex.Core
{
    public static class ItemIcons
    {
        public static Sprite Default(ItemDrop drop) => Default(drop?.m_itemData?.m_shared);

        /// <summary>The first icon (the default variant), or null.</summary>
        public static Sprite Default(ItemDrop.ItemData.SharedData shared)
            => shared?.m_icons != null && shared.m_icons.Length > 0 ? shared.m_icons[0] : null;
    }

    /// <summary>A choice shown in a searchable book: an id with its name and detail.</summary>
    public sealed class BookEntry
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Detail { get; set; }
    }

    public static class CompendiumBookRules
    {
        /// <summary>Every word of the query is in the name, detail or id, ignoring case; an
        /// empty query matches all.</summary>
        public static bool Matches(BookEntry entry, string query)
        {
            if (entry == null) return false;
            foreach (string word in (query ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Has(entry.Name, word) && !Has(entry.Detail, word) && !Has(entry.Id, word)) return false;
            }
            return true;
        }

        private static bool Has(string text, string word) => text != null && text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public interface IGearSpawnProvider
    {
        bool Serves(ItemDrop.ItemData item);
        IEnumerable<string> TierLabels();
        int SlotCount(ItemDrop.ItemData item, int tier);
        /// <summary>The inscriptions slot may take, given those chosen for the other slots.</summary>
        IEnumerable<BookEntry> Choices(ItemDrop.ItemData item, int tier, int slot, string[] chosen);
        /// <summary>Null when tier or inscriptions are not valid for the item.</summary>
        Action<ItemDrop.ItemData> Prepare(ItemDrop.ItemData item, Player player, int tier, string[] inscriptions, bool maxRoll);
    }

    public static class GearSpawn
    {
        /// <summary>The provider in use; another module may put its own here.</summary>
        public static IGearSpawnProvider Provider { get; set; } = new GearInscriptions();

        /// <summary>The provider when it serves the item, else null.</summary>
        public static IGearSpawnProvider For(ItemDrop.ItemData item)
            => item != null && Provider != null && Provider.Serves(item) ? Provider : null;
    }

    public static class GearRules
    {
        /// <summary>"tier:id=value,..." for the slots, or null when the count is wrong or an id is
        /// unknown or repeated. A null slot takes a random unused id; values roll within min..max,
        /// or are max with maxRoll.</summary>
        public static string Roll(int tier, int slots, string[] chosen, bool maxRoll, IList<(string Id, int Min, int Max)> known, System.Random random)
        {
            if (slots <= 0 || chosen == null || chosen.Length != slots) return null;
            string[] ids = (string[])chosen.Clone();
            foreach (string id in ids.Where(id => id != null))
            {
                if (!known.Any(k => k.Id == id) || ids.Count(other => other == id) > 1) return null;
            }
            List<string> unused = known.Select(k => k.Id).Where(id => Array.IndexOf(ids, id) < 0).ToList();
            List<string> parts = new List<string>();
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] == null)
                {
                    if (unused.Count == 0) return null;
                    ids[i] = unused[random.Next(unused.Count)];
                    unused.Remove(ids[i]);
                }
                var k = known.First(entry => entry.Id == ids[i]);
                parts.Add(ids[i] + "=" + (maxRoll ? k.Max : random.Next(k.Min, k.Max + 1)));
            }
            return tier + ":" + string.Join(",", parts);
        }
    }

    /// <summary>The program's own gear: tier i (Magic, Rare, Epic, Legendary) has i + 1 slots, for
    /// items that wear (m_useDurability).</summary>
    internal sealed class GearInscriptions : IGearSpawnProvider
    {
        internal const string DataKey = "cyribex.gear";
        private static readonly string[] Tiers = { "Magic", "Rare", "Epic", "Legendary" };
        private static readonly (string Id, string Name, string Detail, int Min, int Max)[] Inscriptions =
        {
            ("damage", "Keen", "+{0}-{1}% damage", 5, 15),
            ("durability", "Sturdy", "+{0}-{1}% durability", 10, 30),
            ("weight", "Light", "-{0}-{1}% weight", 10, 40),
            ("stamina", "Tireless", "-{0}-{1}% stamina use", 5, 20),
            ("block", "Guarding", "+{0}-{1}% block power", 5, 20),
        };
        private readonly System.Random _random = new System.Random();

        public bool Serves(ItemDrop.ItemData item) => item.m_shared != null && item.m_shared.m_useDurability;

        public IEnumerable<string> TierLabels() => Tiers.Select(tier => Lang.T("core.gear_" + tier.ToLowerInvariant(), tier));

        public int SlotCount(ItemDrop.ItemData item, int tier) => tier >= 0 && tier < Tiers.Length ? tier + 1 : 0;

        public IEnumerable<BookEntry> Choices(ItemDrop.ItemData item, int tier, int slot, string[] chosen)
            => Inscriptions.Where(i => chosen == null || Array.IndexOf(chosen, i.Id) < 0 || Array.IndexOf(chosen, i.Id) == slot)
                .Select(i => new BookEntry
                {
                    Id = i.Id,
                    Name = Lang.T("core.gear_" + i.Id, i.Name),
                    Detail = Lang.T("core.gear_" + i.Id + "_detail", i.Detail, i.Min, i.Max)
                });

        public Action<ItemDrop.ItemData> Prepare(ItemDrop.ItemData item, Player player, int tier, string[] inscriptions, bool maxRoll)
        {
            string roll = GearRules.Roll(tier, SlotCount(item, tier), inscriptions, maxRoll,
                Inscriptions.Select(i => (i.Id, i.Min, i.Max)).ToList(), _random);
            if (roll == null) return null;
            return stack => stack.m_customData[DataKey] = roll;
        }
    }
}

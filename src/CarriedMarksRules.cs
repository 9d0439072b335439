/*
 * Decides whether clearing item cheat marks is allowed, then counts marked items and clears their
 * marks unless only reporting. An optional callback is told about each cleared item.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using CyriBex.Core;

namespace CyriBex.Cheats
{
    public static class CarriedMarksRules
    {
        /// <summary>Whether clearing marks is allowed for the current network and server state.</summary>
        public static bool Applies(bool hasNet, bool server, ServerPresence presence, bool hasClear, bool hasReport)
            => !hasNet || server || presence == ServerPresence.Yes
               || presence == ServerPresence.None && hasClear && hasReport;

        /// <summary>Counts marked items and clears their marks unless only reporting.</summary>
        public static int Process(IEnumerable<ItemDrop.ItemData> items, bool enabled, bool local, bool reportOnly,
            Action<ItemDrop.ItemData> cleaned = null)
        {
            // A disabled setting, a non-local caller or a null list reports 0 and changes nothing.
            if (!enabled || !local || items == null) return 0;
            int reported = 0;
            foreach (var item in items)
            {
                // Null entries are skipped. Marked items are counted even in report-only mode, so
                // the return value is the same in both modes.
                if (item == null || !item.m_cheated) continue;
                reported++;
                if (reportOnly) continue;
                item.m_cheated = false;
                // The callback runs after the mark is cleared, so it sees the unmarked item.
                cleaned?.Invoke(item);
            }
            return reported;
        }
    }
}

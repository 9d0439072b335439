/*
 * Cheat marks: spawned items lose the cheated mark while the profile bypasses cheat checks, and
 * the marks page lists every setting registered on the "unmarked" settings page.
 */
using System.Collections.Generic;
using System.Linq;
using CyriBex.Core;

namespace CyriBex.Cheats
{
    internal static class Unmarked
    {
        internal static IEnumerable<Setting> Rows
            => Settings.Pages.FirstOrDefault(page => page.Id == "unmarked")?.Rows ?? Enumerable.Empty<Setting>();

        internal static void PrepareSpawned(ItemDrop.ItemData item)
        {
            if (PlayerProfile.s_bypassCheatChecks) item.m_cheated = false;
        }
    }
}

/*
 * Cheat marks: the "unmarked" settings page that the marks page of the cheats window lists, and
 * the pass its settings run. Turning a setting on counts the cheat marks on the local player's
 * carried items and, with world objects on, on the objects this client owns, and clears them
 * unless only counting. Spawned items lose the mark while the profile bypasses cheat checks.
 */
using System.Collections.Generic;
using System.Linq;
using CyriBex.Core;

namespace CyriBex.Cheats
{
    internal static class Unmarked
    {
        private static SettingsPage _page;
        private static Setting<bool> _carried, _world, _reportOnly;

        internal static IEnumerable<Setting> Rows => _page != null ? _page.Rows : Enumerable.Empty<Setting>();

        internal static void Init()
        {
            _page = Settings.Page("unmarked", "Cheat marks");
            _carried = _page.Toggle("carried", "Clear marks on carried items", false, SettingPolicy.Host);
            _world = _page.Toggle("world", "Clear marks on world objects", false, SettingPolicy.Host);
            _reportOnly = _page.Toggle("report_only", "Only count marks", false, SettingPolicy.Host, true);
            foreach (Setting setting in _page.Rows) { setting.Changed -= Pass; setting.Changed += Pass; }
        }

        internal static void PrepareSpawned(ItemDrop.ItemData item)
        {
            if (PlayerProfile.s_bypassCheatChecks) item.m_cheated = false;
        }

        private static void Pass()
        {
            Player player = Player.m_localPlayer;
            if (player == null || !_carried.Value && !_world.Value) return;
            Tally found = default(Tally);
            found.Items = CarriedMarksRules.Process(player.GetInventory()?.GetAllItems(), _carried.Value, true, _reportOnly.Value);
            if (_world.Value && ZDOMan.instance != null)
                foreach (ZDO zdo in ZDOMan.instance.m_objectsByID.Values.Where(zdo => zdo.IsOwner()).ToList())
                    found.Add(MarkZdo.Process(zdo, !_reportOnly.Value, true));
            player.Message(MessageHud.MessageType.Center, UnmarkedRules.Counts(_world.Value, found.Items, found.Pieces)
                ? Lang.T("cheats.unmarked_found", "Cheat marks: {0} items, {1} objects.", found.Items, found.Pieces)
                : Lang.T("cheats.unmarked_none", "No cheat marks found."));
        }
    }
}

/*
 * Builds and runs a tabbed cheats panel. The Items tab lists item prefabs from ObjectDB to give or
 * drop. The Creatures tab lists character prefabs from ZNetScene to spawn. The Player tab has
 * heal, repair, ground-clearing and return buttons. Open creates at most one window, held in the
 * static _open, and Build lays out every tab once. A search box or toggle calls a Filter method
 * that rebuilds a match list, a Fill method pages that list into rows, and row clicks go through a
 * Select method that decides which actions are enabled. Every action reports to one shared result
 * label, and Update closes the window when the local player changes or permission is lost.
 */
using System.Collections.Generic;
using System.Linq;
using CyriBex.Core;
using CyriBex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CyriBex.Cheats
{
    /// <summary>
    /// Added by Open to the panel's own GameObject, so destroying that object through Close ends
    /// both the panel and this component.
    /// </summary>
    internal sealed class CheatsWindow : MonoBehaviour
    {
        private KitPanel _panel;
        private RectTransform _items, _creatures, _recovery;
        private KitTab _itemsTab, _creaturesTab, _playerTab;
        private KitList _list;
        private KitSearch _search;
        private KitTextField _amount;
        private KitStepper _quality;
        private KitButton _previous, _next, _give, _drop, _return;
        private TMP_Text _selection, _pageLabel, _result;
        /// <summary>
        /// _catalog holds every eligible item prefab, boss and key items included, sorted by
        /// localized name; _matches is the subset that passes the current toggle and query, and is
        /// what Fill pages through.
        /// </summary>
        private readonly List<GameObject> _catalog = new List<GameObject>();
        private List<GameObject> _matches = new List<GameObject>();
        private GameObject _selected;
        private KitRow _selectedRow;
        private bool _showBoss;
        /// <summary>
        /// Zero-based page index; the pager buttons change it freely and Fill clamps it back into
        /// range before use.
        /// </summary>
        private int _page;
        private readonly List<GameObject> _creatureCatalog = new List<GameObject>();
        private List<GameObject> _creatureMatches = new List<GameObject>();
        private GameObject _creatureSelected;
        private KitSearch _creatureSearch;
        private KitList _creatureList;
        private KitStepper _creatureCount, _creatureStars;
        private KitButton _creaturePrevious, _creatureNext, _creatureSpawn;
        private TMP_Text _creatureSelection, _creaturePageLabel;
        private KitRow _creatureSelectedRow;
        private int _creaturePage;
        /// <summary>
        /// The window that is currently open, or null; Open returns early while it is set, and
        /// Close and OnDestroy clear it only if it still points at this instance.
        /// </summary>
        private static CheatsWindow _open;

        /// <summary>
        /// Registers a callback with Ledger under the name "cheats window" that closes whichever
        /// window is open at the time it runs.
        /// </summary>
        internal static void Init()
            => Ledger.Add("cheats window", () => { if (_open != null) _open.Close(); });

        internal static void Open()
        {
            if (_open != null)
                return;
            // Permission is checked before anything is built, so a player without it only sees a
            // centered message and no panel is created.
            if (!CheatsActions.Allowed)
            {
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, Lang.T("cheats.only_a_solo_player_host_or_admin_can_use_cheats", "Only a solo player, host or admin can use cheats."));
                return;
            }
            SettingsWindow.Close();
            var panel = Kit.Window(Lang.T("cheats.cheats", "Cheats"), 800f, 1f);
            _open = panel.gameObject.AddComponent<CheatsWindow>();
            _open._panel = panel;
            // The player captured here is compared against Player.m_localPlayer every frame in
            // Update, so any change of local player closes the window.
            _open._player = Player.m_localPlayer;
            _open.Build();
        }

        private void Build()
        {
            _panel.AddClose(new System.Action(Close));
            // The fitter is set to Unconstrained on both axes so that Fit can set the panel size
            // directly without it being recomputed from the content.
            var fit = _panel.GetComponent<ContentSizeFitter>();
            fit.horizontalFit = fit.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            var strip = Kit.TabStrip(_panel.Content);
            _itemsTab = strip.Tab(Lang.T("cheats.items", "Items"), () => Show(0));
            _creaturesTab = strip.Tab(Lang.T("cheats.creatures", "Creatures"), () => Show(1));
            _playerTab = strip.Tab(Lang.T("cheats.player", "Player"), () => Show(2));
            _items = Page("Items");
            _creatures = Page("Creatures");
            _recovery = Page("Player");
            // One result label is created after the three pages and shared by all tabs; it stays
            // hidden until Result shows a message, and Show or a new selection hides it again.
            _result = Kit.Label(_panel.Content, "Result", "");
            Kit.WrapText(_result);
            _result.gameObject.SetActive(false);
            BuildItems();
            BuildCreatures();
            Kit.Button(_recovery, Lang.T("cheats.heal", "Heal"), () => Result(CheatsActions.Heal()));
            Kit.Button(_recovery, Lang.T("cheats.repair", "Repair"), () => Result(CheatsActions.Repair()));
            Kit.Button(_recovery, Lang.T("cheats.clear_ground_items", "Clear ground items"), () => Result(DestroyTools.ClearGround()));
            _return = Kit.Button(_recovery, Lang.T("cheats.return", "Return"), () => Result(PinTravel.Return()));
            // Return starts enabled only if PinTravel.CanReturn is true, and Update refreshes this
            // every 0.25 seconds.
            _return.interactable = PinTravel.CanReturn;
            Show(0);
            Fit();
        }

        private RectTransform Page(string name)
        {
            // Each page is a vertical stack with 8 spacing; zero minimum and preferred sizes plus
            // flexibleHeight 1 let the one active page take whatever height the panel has left.
            var page = TipParts.Stack(_panel.Content, name, false, 8f);
            var layout = page.gameObject.AddComponent<LayoutElement>();
            layout.minHeight = layout.preferredHeight = layout.minWidth = 0f;
            layout.flexibleHeight = 1f;
            return page;
        }

        private void Show(int page)
        {
            _items.gameObject.SetActive(page == 0);
            _creatures.gameObject.SetActive(page == 1);
            _recovery.gameObject.SetActive(page == 2);
            _itemsTab.Open = page == 0;
            _creaturesTab.Open = page == 1;
            _playerTab.Open = page == 2;
            // Switching tabs hides the last result so that a message from one tab is never shown
            // under another.
            _result.gameObject.SetActive(false);
        }

        private void BuildItems()
        {
            // Every change to the query refilters the list and sends it back to page 1.
            _search = Kit.Search(_items, Lang.T("cheats.search_items", "Search items"), _ => Filter());
            // The toggle starts off, so boss and key items are hidden until it is switched on.
            Kit.Toggle(TipParts.Stack(_items, "BossItems", true, 8f), Lang.T("cheats.show_boss_and_key_items", "Show boss and key items"), false, value => { _showBoss = value; Filter(); });
            _list = Kit.List(_items);
            _list.GetComponent<LayoutElement>().flexibleHeight = 1f;
            var pager = TipParts.Stack(_items, "Pages", true, 8f);
            _previous = Kit.Button(pager, Lang.T("cheats.previous", "Previous"), () => { _page--; Fill(); });
            _pageLabel = Kit.Label(pager, "Page", "");
            _next = Kit.Button(pager, Lang.T("cheats.next", "Next"), () => { _page++; Fill(); });
            _selection = Kit.Label(_items, "Selected", Lang.T("cheats.choose_an_item_2", "Choose an item"));
            Kit.WrapText(_selection);
            var values = TipParts.Stack(_items, "Values", true, 12f);
            var amounts = TipParts.Stack(values, "Amount", false, 4f);
            amounts.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            Kit.Label(amounts, "Label", "Amount");
            // Live makes each keystroke call RefreshActions, and MaxLength 4 together with
            // TryAmount's range limits valid input to 1 through 1000.
            _amount = Kit.TextField(amounts, "1", _ => RefreshActions());
            _amount.Live = true;
            _amount.MaxLength = 4;
            Kit.HoverName(_amount, Lang.T("cheats.amount_1_1000", "Amount (1–1000)"));
            var field = _amount.GetComponent<LayoutElement>();
            field.minWidth = field.preferredWidth = 0f;
            field.flexibleWidth = 1f;
            var qualities = TipParts.Stack(values, "Quality", false, 4f);
            Kit.Label(qualities, "Label", "Quality");
            // The quality stepper starts at 1..1; Select widens it to the selected item's
            // maxQuality.
            _quality = Kit.Stepper(qualities, 1, 1, 1, _ => { });
            var actions = TipParts.Stack(_items, "Actions", true, 8f);
            _give = Kit.Button(actions, Lang.T("cheats.give", "Give"), () => Spawn(true), true);
            _drop = Kit.Button(actions, Lang.T("cheats.drop", "Drop"), () => Spawn(false));
            // The catalog is gathered with showBoss true and an empty query, so it holds every
            // candidate; the toggle and search are applied later by Filter. Without an ObjectDB
            // the catalog stays empty and the list only shows the no-match row.
            if (ObjectDB.instance != null)
                foreach (var prefab in ObjectDB.instance.m_items)
                    if (CatalogItem(prefab != null ? prefab.GetComponent<ItemDrop>() : null, true, "") && !_catalog.Contains(prefab))
                        _catalog.Add(prefab);
            _catalog.Sort((a, b) => string.Compare(Name(a), Name(b), System.StringComparison.CurrentCultureIgnoreCase));
            Filter();
        }

        internal static bool CatalogItem(ItemDrop item, bool showBoss, string query)
        {
            // Returns false for a null item or missing shared data. The normal flag is true only
            // for items whose type is neither None nor Customization, whose max stack and max
            // quality are positive, and which have a default icon.
            var shared = item?.m_itemData?.m_shared;
            return shared != null && CheatsWindowRules.Visible(item.gameObject.name, Name(item.gameObject), shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy, shared.m_questItem, shared.m_itemType != ItemDrop.ItemData.ItemType.None && shared.m_itemType != ItemDrop.ItemData.ItemType.Customization && shared.m_maxStackSize > 0 && shared.m_maxQuality > 0 && ItemIcons.Default(shared) != null, showBoss, query);
        }

        private static string Name(GameObject prefab)
        {
            var name = prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
            // Uses the localized display name when Localization is available and the raw name
            // otherwise; both sorting and searching go through this value.
            return Localization.instance != null ? Localization.instance.Localize(name) : name;
        }

        private void Filter()
        {
            // Returns early on any call made before BuildItems has created both the list and the
            // Give button.
            if (_list == null || _give == null)
                return;
            // A new query always resets to page 1, and a selection that no longer matches is
            // cleared so that Give and Drop can't act on a hidden item.
            _matches = _catalog.Where(p => p != null && CatalogItem(p.GetComponent<ItemDrop>(), _showBoss, _search.Query)).ToList();
            _page = 0;
            if (_selected != null && !_matches.Contains(_selected))
                Select(null, null);
            Fill();
        }

        private void Fill()
        {
            _list.Clear();
            _selectedRow = null;
            // Ceiling division with at least one page. Example with PageSize 40: 85 matches give
            // (85+39)/40 = 3 pages, and 0 matches give 0, raised to 1.
            int pages = System.Math.Max(1, (_matches.Count + CheatsWindowRules.PageSize - 1) / CheatsWindowRules.PageSize);
            // Clamping here keeps the page in range after Previous or Next, or after the match
            // list shrinks; with 3 pages, a value of 3 becomes 2.
            _page = System.Math.Max(0, System.Math.Min(_page, pages - 1));
            foreach (var prefab in _matches.Skip(_page * CheatsWindowRules.PageSize).Take(CheatsWindowRules.PageSize))
            {
                var row = _list.AddRow(Name(prefab));
                Kit.Slot(row.Lead, SlotSize.Row).Icon = ItemIcons.Default(prefab.GetComponent<ItemDrop>());
                // The assignment marks the row that holds the current selection and also keeps it,
                // so that the next Select can clear its highlight.
                if (row.Selected = prefab == _selected)
                    _selectedRow = row;
                // Each pass of the foreach has its own prefab and row, so every row's click
                // selects its own item.
                row.OnClick = () => Select(prefab, row);
            }
            if (_matches.Count == 0)
                _list.AddRow(Lang.T("cheats.no_matching_items", "No matching items"));
            // Shown one-based; page index 2 of 3 reads "3 / 3" and disables Next.
            _pageLabel.text = _page + 1 + " / " + pages;
            _previous.interactable = _page > 0;
            _next.interactable = _page + 1 < pages;
            RefreshActions();
        }

        private void Select(GameObject prefab, KitRow row)
        {
            if (_selectedRow != null)
                _selectedRow.Selected = false;
            _selected = prefab;
            _selectedRow = row;
            if (row != null)
                row.Selected = true;
            // Clearing the selection resets the stepper range to 1..1.
            int max = prefab != null ? prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality : 1;
            _quality.SetRange(1, max);
            _selection.text = prefab != null ? Name(prefab) : Lang.T("cheats.choose_an_item_2", "Choose an item");
            _result.gameObject.SetActive(false);
            RefreshActions();
        }

        private void RefreshActions()
        {
            // Give and Drop need both a selection and an amount that TryAmount accepts; Quality
            // needs only a selection.
            bool ready = _selected != null && CheatsWindowRules.TryAmount(_amount.Value, out _);
            _drop.interactable = ready;
            _give.interactable = ready;
            _quality.Interactable = _selected != null;
        }

        private void Spawn(bool give)
            => Result(CheatsActions.Spawn(_selected, _amount.Value, _quality.Value, give, _showBoss));

        private void Result(string message)
        {
            _result.text = message;
            _result.gameObject.SetActive(true);
        }

        private void Fit()
        {
            // Does nothing until Root.Transform is a RectTransform, and after that only acts when
            // its size changes, so calling it every frame is cheap.
            var rect = Root.Transform as RectTransform;
            if (rect == null)
                return;
            var size = rect.rect.size;
            if (_screen == size)
                return;
            _screen = size;
            var panel = (RectTransform)transform;
            // Leaves a 32-unit margin on each axis and caps the panel at 800 by 720. Example: a
            // 1280 by 600 root gives a panel of 800 by 568.
            panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Min(800f, size.x - 32f));
            panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Min(720f, size.y - 32f));
        }

        private Player _player;
        private Vector2 _screen;
        private float _nextAuthorityCheck;

        private void Update()
        {
            if (_player != Player.m_localPlayer)
            {
                Close();
                return;
            }
            // Uses unscaled time, so the 0.25-second permission check keeps running while the
            // game's time scale is changed or set to zero.
            if (Time.unscaledTime >= _nextAuthorityCheck)
            {
                _nextAuthorityCheck = Time.unscaledTime + 0.25f;
                if (!CheatsActions.Allowed)
                {
                    Close();
                    return;
                }
                // Both the Return button and the creature spawn state follow conditions that can
                // change while the window is open, so they are refreshed on the same timer.
                _return.interactable = PinTravel.CanReturn;
                RefreshCreatureActions();
            }
            Fit();
        }

        private void Close()
        {
            // The check prevents a stale window from clearing the reference to a newer one.
            if (_open == this)
                _open = null;
            Destroy(gameObject);
        }

        /// <summary>
        /// Clears _open when the panel is destroyed by some route other than Close, so that Open
        /// can create a new window afterwards.
        /// </summary>
        private void OnDestroy()
        {
            if (_open == this)
                _open = null;
        }

        internal static bool CatalogCreature(GameObject prefab, string query)
        {
            var character = prefab != null ? prefab.GetComponent<Character>() : null;
            // The character flag is always true here because a null Character has already returned
            // false; a prefab counts as a player if IsPlayer is true or it has a Player component.
            return character != null && CreatureSpawnRules.Visible(CreatureName(prefab), true, character.IsPlayer() || prefab.GetComponent<Player>() != null, query);
        }

        private static string CreatureName(GameObject prefab)
        {
            var name = prefab.GetComponent<Character>().m_name;
            return Localization.instance != null ? Localization.instance.Localize(name) : name;
        }

        private void BuildCreatures()
        {
            _creatureSearch = Kit.Search(_creatures, Lang.T("cheats.search_creatures", "Search creatures"), _ => FilterCreatures());
            _creatureList = Kit.List(_creatures);
            _creatureList.GetComponent<LayoutElement>().flexibleHeight = 1f;
            var pager = TipParts.Stack(_creatures, "Pages", true, 8f);
            _creaturePrevious = Kit.Button(pager, Lang.T("cheats.previous", "Previous"), () => { _creaturePage--; FillCreatures(); });
            _creaturePageLabel = Kit.Label(pager, "Page", "");
            _creatureNext = Kit.Button(pager, Lang.T("cheats.next", "Next"), () => { _creaturePage++; FillCreatures(); });
            _creatureSelection = Kit.Label(_creatures, "Selected", Lang.T("cheats.choose_a_creature_2", "Choose a creature"));
            Kit.WrapText(_creatureSelection);
            var values = TipParts.Stack(_creatures, "Values", true, 12f);
            var counts = TipParts.Stack(values, "Count", false, 4f);
            Kit.Label(counts, "Label", "Count");
            // Count runs from 1 to 10, which is the same range TryRequest clamps to.
            _creatureCount = Kit.Stepper(counts, 1, 1, 10, _ => { });
            var stars = TipParts.Stack(values, "Stars", false, 4f);
            Kit.Label(stars, "Label", "Stars");
            // Stars start at 0, and RefreshCreatureActions resets the range whenever
            // CheatsActions.CreatureMaxStars changes.
            _creatureStars = Kit.Stepper(stars, 0, 0, CheatsActions.CreatureMaxStars, _ => { });
            // The spawn button passes the stepper values directly; the label shows whatever
            // message CheatsActions.SpawnCreature returns.
            _creatureSpawn = Kit.Button(_creatures, Lang.T("cheats.spawn", "Spawn"), () => Result(CheatsActions.SpawnCreature(_creatureSelected, _creatureCount.Value, _creatureStars.Value)), true);
            // As with items, the catalog is built once with an empty query and skips duplicate
            // prefabs; without a ZNetScene it stays empty.
            if (ZNetScene.instance != null)
                foreach (var prefab in ZNetScene.instance.m_prefabs)
                    if (CatalogCreature(prefab, "") && !_creatureCatalog.Contains(prefab))
                        _creatureCatalog.Add(prefab);
            _creatureCatalog.Sort((a, b) => string.Compare(CreatureName(a), CreatureName(b), System.StringComparison.CurrentCultureIgnoreCase));
            FilterCreatures();
        }

        private void FilterCreatures()
        {
            // The spawn button is created last in BuildCreatures, so this guard ignores search
            // callbacks made before the creature tab is fully built.
            if (_creatureSpawn == null)
                return;
            _creatureMatches = _creatureCatalog.Where(p => CatalogCreature(p, _creatureSearch.Query)).ToList();
            _creaturePage = 0;
            if (_creatureSelected != null && !_creatureMatches.Contains(_creatureSelected))
                SelectCreature(null, null);
            FillCreatures();
        }

        private void FillCreatures()
        {
            _creatureList.Clear();
            _creatureSelectedRow = null;
            // Uses the same ceiling-division paging as Fill; creature rows have no icons.
            int pages = System.Math.Max(1, (_creatureMatches.Count + CheatsWindowRules.PageSize - 1) / CheatsWindowRules.PageSize);
            _creaturePage = System.Math.Max(0, System.Math.Min(_creaturePage, pages - 1));
            foreach (var prefab in _creatureMatches.Skip(_creaturePage * CheatsWindowRules.PageSize).Take(CheatsWindowRules.PageSize))
            {
                var row = _creatureList.AddRow(CreatureName(prefab));
                if (row.Selected = prefab == _creatureSelected)
                    _creatureSelectedRow = row;
                row.OnClick = () => SelectCreature(prefab, row);
            }
            if (_creatureMatches.Count == 0)
                _creatureList.AddRow(Lang.T("cheats.no_matching_creatures", "No matching creatures"));
            _creaturePageLabel.text = _creaturePage + 1 + " / " + pages;
            _creaturePrevious.interactable = _creaturePage > 0;
            _creatureNext.interactable = _creaturePage + 1 < pages;
            RefreshCreatureActions();
        }

        private void SelectCreature(GameObject prefab, KitRow row)
        {
            if (_creatureSelectedRow != null)
                _creatureSelectedRow.Selected = false;
            _creatureSelected = prefab;
            _creatureSelectedRow = row;
            if (row != null)
                row.Selected = true;
            _creatureSelection.text = prefab != null ? CreatureName(prefab) : Lang.T("cheats.choose_a_creature_2", "Choose a creature");
            _result.gameObject.SetActive(false);
            RefreshCreatureActions();
        }

        private void RefreshCreatureActions()
        {
            if (_creatureSpawn == null)
                return;
            // Called every 0.25 seconds from Update, so the stars stepper follows changes to the
            // allowed maximum while the window is open.
            _creatureStars.SetRange(0, CheatsActions.CreatureMaxStars);
            // Spawning needs a selected creature and current permission; the stars stepper needs
            // only a selection.
            _creatureSpawn.interactable = _creatureSelected != null && CheatsActions.Allowed;
            _creatureStars.Interactable = _creatureSelected != null;
        }

    }

    /// <summary>
    /// Pure helpers with no Unity state: creature list filtering, the star cap and clamping of a
    /// spawn request.
    /// </summary>
    public static class CreatureSpawnRules
    {
        public static bool Visible(string name, bool character, bool player, string query)
        {
            if (!character || player || string.IsNullOrWhiteSpace(name))
                return false;
            var trimmed = name.Trim();
            // Names that start with "$" or are wrapped in square brackets are hidden, after
            // surrounding whitespace is trimmed.
            if (trimmed.StartsWith("$", System.StringComparison.Ordinal) || (trimmed.StartsWith("[", System.StringComparison.Ordinal) && trimmed.EndsWith("]", System.StringComparison.Ordinal)))
                return false;
            // The query is trimmed but the name is not; a blank or null query becomes an empty
            // string, which every name contains, so it matches all.
            return name.IndexOf((query ?? "").Trim(), System.StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        public static int MaxStars(bool elites, int eliteMax)
            => elites ? System.Math.Max(2, System.Math.Min(8, eliteMax)) : 2;

        public static bool TryRequest(bool allowed, bool eligible, int count, int stars, bool elites, int eliteMax, out int amount, out int level)
        {
            amount = level = 0;
            if (!allowed || !eligible)
                return false;
            amount = System.Math.Max(1, System.Math.Min(10, count));
            // Level is the clamped star count plus one. Example: stars 5 with a cap of 2 gives
            // level 3, and stars -1 gives level 1. Both outputs stay 0 when the request is
            // refused.
            level = System.Math.Max(0, System.Math.Min(MaxStars(elites, eliteMax), stars)) + 1;
            return true;
        }
    }

    public static class CheatsWindowRules
    {
        /// <summary>
        /// MaxAmount is the upper bound for both TryAmount and Deliver; PageSize is the number of
        /// rows per list page on both tabs.
        /// </summary>
        public const int MaxAmount = 1000, PageSize = 40;

        /// <summary>
        /// NumberStyles.None rejects signs, spaces and separators, so "-3", " 5" and "1,000" all
        /// fail; "1000" passes and "1001" fails the range check.
        /// </summary>
        public static bool TryAmount(string text, out int amount)
            => int.TryParse(text, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out amount) && amount >= 1 && amount <= MaxAmount;

        /// <summary>
        /// Clamps the value into 1..nativeMax and treats a nativeMax below 1 as 1. Example: value 5
        /// with max 4 gives 4, and any value with max 0 gives 1.
        /// </summary>
        public static int Quality(int value, int nativeMax)
            => System.Math.Max(1, System.Math.Min(value, System.Math.Max(1, nativeMax)));

        public static bool Visible(string prefab, string name, bool trophy, bool quest, bool normal, bool showBoss, string query)
        {
            if (!normal || string.IsNullOrWhiteSpace(name))
                return false;
            var trimmed = name.Trim();
            if (trimmed.StartsWith("[", System.StringComparison.Ordinal) && trimmed.EndsWith("]", System.StringComparison.Ordinal))
                return false;
            if (trimmed.StartsWith("$", System.StringComparison.Ordinal))
                return false;
            // Entries in RoundRules.DebugItems are compared with the prefab name, not the display
            // name, ignoring case.
            foreach (var excluded in RoundRules.DebugItems)
                if (string.Equals(excluded, prefab, System.StringComparison.OrdinalIgnoreCase))
                    return false;
            // Quest items, and whatever LootRules.IsBoss flags from the prefab name and trophy
            // flag, appear only when showBoss is true.
            if (!showBoss && (quest || LootRules.IsBoss(prefab, trophy)))
                return false;
            return name.IndexOf((query ?? "").Trim(), System.StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns how many items giveRemaining accepted; anything it returns as left over is
        /// passed to drop. Out-of-range input returns 0 and calls neither.
        /// </summary>
        public static int Deliver(int amount, int maxStack, System.Func<int, int> giveRemaining, System.Action<int> drop)
        {
            if (amount < 1 || amount > MaxAmount || maxStack < 1)
                return 0;
            int delivered = 0;
            foreach (int want in LootRules.Chunks(amount, maxStack))
            {
                // With no giveRemaining, each chunk is left over in full, so everything is dropped
                // and the return value is 0.
                int left = giveRemaining != null ? giveRemaining(want) : want;
                delivered += want - left;
                if (left > 0)
                    drop(left);
            }
            return delivered;
        }
    }
}

/*
 * Builds and runs a tabbed sandbox panel. A static Open creates one instance on a new Kit window,
 * and Build assembles seven pages (items, creatures, player, world, map and building, admin,
 * marks); Show makes exactly one page and its tab active. Each builder subscribes its controls to
 * setting or registry events and appends the matching removal to the shared _unsubscribe delegate,
 * which OnDestroy invokes, so those subscriptions end with the window. The item and creature pages
 * share one pattern: a catalog read once from the game's prefab lists, a filtered match list, and
 * 40-row pages whose selection decides which actions are enabled. Availability and Update close
 * the window when permission, the local player or readiness goes away, and Init registers a Ledger
 * entry that closes any open window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriBex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyriBex.Cheats;

/// <summary>One assembled panel. Deleted rather than hidden when its world or player leaves.</summary>
internal sealed class CheatsWindow : MonoBehaviour
{
    KitTab _adminTab;
    RectTransform _admin;
    KitList _adminList;
    KitSearch _adminSearch;
    KitTextField _adminValues;
    KitButton _adminRun;
    KitButton _adminChoose;
    TMP_Text _adminCommand;
    /// <summary>
    /// The command whose row is highlighted and whose full name starts every Run; FillAdmin clears
    /// it when a refilled command list no longer contains it.
    /// </summary>
    Core.AdminCommand _adminPicked;
    /// <summary>
    /// While non-null, the admin list shows the picked command's options instead of the command
    /// list; FillAdmin picks its mode from this field.
    /// </summary>
    List<string> _adminMenu;
    RectTransform _creatures;
    KitTab _creaturesTab;
    KitList _creatureList;
    KitSearch _creatureSearch;
    KitStepper _creatureCount;
    KitStepper _creatureStars;
    KitToggle _tameSpawn;
    KitButton _creaturePrevious;
    KitButton _creatureNext;
    KitButton _creatureSpawn;
    TMP_Text _creaturePageLabel;
    /// <summary>
    /// The chosen creature prefab and its row on the current page; the row is null when the chosen
    /// prefab sits on another page.
    /// </summary>
    GameObject _creatureSelected;
    KitRow _creatureSelectedRow;
    /// <summary>
    /// Zero-based page of _creatureMatches; buttons may push it out of range, and FillCreatures
    /// clamps it back.
    /// </summary>
    int _creaturePage;

    /// <summary>The window on screen. Null outside an open player world.</summary>
    static CheatsWindow _open;
    /// <summary>
    /// The local player when the window opened; Update closes the window once Player.m_localPlayer
    /// is a different object.
    /// </summary>
    Player _player;
    /// <summary>
    /// Cleanup delegate that every builder appends to, so each static event subscription made here
    /// is removed in OnDestroy.
    /// </summary>
    Action _unsubscribe;
    KitPanel _panel;
    RectTransform _items;
    RectTransform _recovery;
    KitTab _itemsTab;
    KitTab _playerTab;
    KitList _list;
    KitSearch _search;
    KitTextField _amount;
    KitStepper _quality;
    KitButton _previous;
    KitButton _next;
    KitButton _give;
    KitButton _drop;
    KitButton _return;
    KitButton _amountStack;
    /// <summary>
    /// Item prefabs read once in BuildItems, deduplicated by prefab name and sorted; Filter derives
    /// _matches from it.
    /// </summary>
    readonly List<GameObject> _catalog = [];
    readonly List<GameObject> _creatureCatalog = [];
    /// <summary>
    /// Display label for each creature catalog prefab; the sort and the filter both index it, so
    /// every catalog entry needs a key here.
    /// </summary>
    readonly Dictionary<GameObject, string> _creatureLabels = new();
    List<GameObject> _matches = [];
    List<GameObject> _creatureMatches = [];
    TMP_Text _selection;
    TMP_Text _pageLabel;
    TMP_Text _result;
    GameObject _selected;
    KitRow _selectedRow;
    /// <summary>
    /// Value of the boss and key items toggle, passed to CatalogItem on every filter and to
    /// CheatsActions.Spawn.
    /// </summary>
    bool _showBoss;
    /// <summary>
    /// Last committed amount; SetAmount always stores it through ClampAmount, while the text field
    /// can hold uncommitted typing until CommitAmount runs.
    /// </summary>
    int _itemAmount = 1;
    int _page;
    /// <summary>
    /// Screen size at the last resize; it starts at zero, so the first Fit with a non-zero screen
    /// always resizes.
    /// </summary>
    Vector2 _screen;
    /// <summary>
    /// Active page index, 0 to 6, in the order Build passes to Show; RefreshTabs reads it to tell
    /// whether the shown page was hidden.
    /// </summary>
    int _visibleTab;
    KitTab _mapTab;
    RectTransform _map;
    /// <summary>
    /// Set by BuildMap; Show invokes it so a drop count made on one visit cannot be removed after
    /// switching tabs.
    /// </summary>
    Action _cancelDropPreview;
    KitTab _marksTab;
    RectTransform _marks;
    RectTransform _rarityControls;
    RectTransform _inscriptionSlots;
    KitDropdown _rarity;
    KitToggle _maxRoll;
    /// <summary>
    /// One entry per inscription slot of the chosen tier; a null entry is what the Random
    /// inscription button stores.
    /// </summary>
    string[] _inscriptions = [];
    KitDialog _inscriptionPicker;
    /// <summary>
    /// Provider serving the current item; RefreshSpawnGear compares it with a fresh lookup to
    /// decide between keeping the tier and rebuilding the controls.
    /// </summary>
    Core.IGearSpawnProvider _spawnGear;
    /// <summary>
    /// Global provider seen at the last refresh; Update compares it each frame to catch a provider
    /// swap.
    /// </summary>
    Core.IGearSpawnProvider _seenGearProvider;
    /// <summary>
    /// Clone of the selected item's data with m_dropPrefab set to the selected prefab, rebuilt only
    /// when the selection changes; every provider query in this window receives it.
    /// </summary>
    ItemDrop.ItemData _spawnGearItem;
    KitTab _worldTab;
    RectTransform _world;
    RectTransform _worldActions;

    void BuildAdmin()
    {
        _adminSearch = Kit.Search(_admin, Core.Lang.T("cheats.search_commands", "Search commands"),
            _ => FillAdmin());
        _adminList = Kit.List(_admin);
        // The list takes the page's leftover height, leaving the search field, command label and
        // run bar at their own sizes.
        _adminList.GetComponent<LayoutElement>().flexibleHeight = 1;
        _adminCommand = Kit.Label(_admin, "Command");
        Kit.WrapText(_adminCommand);

        // One bordered box holds the values together with Choose and Run, so they read as a pair.
        RectTransform bar = TipParts.Stack(_admin, "Run", true, 8);
        RectTransform entry = TipParts.Stack(bar, "Values", false, 0);
        TipParts.Size(entry, 1, 400, ButtonMath.Height(ButtonSize.Small));
        _adminValues = Kit.TextField(entry, "", _ => { });
        _adminValues.Fill = true;
        // Room for a long argument string; the text is appended after the command name on Run.
        _adminValues.MaxLength = 512;

        _adminChoose = Kit.Button(bar, Core.Lang.T("cheats.choose", "Choose"), OpenAdminMenu);
        _adminRun = Kit.Button(bar, Core.Lang.T("cheats.run", "Run"), RunAdmin, true);

        // Installing or removing a mod changes the list in step with its effect.
        Core.AdminCommands.Changed += Refill;
        // Paired removal, so the static event stops calling Refill on this window once it is
        // destroyed.
        _unsubscribe += () => Core.AdminCommands.Changed -= Refill;
        // First fill shows every command, with none picked.
        FillAdmin();
    }

    void Refill()
    {
        // Unity's overloaded equality makes this false for a destroyed window, so a late Changed
        // event does not touch destroyed controls.
        if (this != null && _adminList != null) FillAdmin();
    }

    /// <summary>Opens the command's settled options as a replaceable argument menu.</summary>
    void OpenAdminMenu()
    {
        // Commands without an options source keep the Choose button disabled, so this only guards
        // direct calls.
        if (_adminPicked?.Options == null) return;
        // A null options result becomes an empty menu, which still shows the Back row.
        _adminMenu = _adminPicked.Options() ?? [];
        // Case-insensitive ordinal order, so "alpha" and "Beta" sort as a before b.
        _adminMenu.Sort(StringComparer.OrdinalIgnoreCase);
        FillAdmin();
    }

    /// <summary>
    /// Renders one of two modes: the option menu of the picked command, or the grouped command
    /// list; it ends by syncing the usage label and button states.
    /// </summary>
    void FillAdmin()
    {
        _adminList.Clear();
        // A null query counts as empty and surrounding spaces are ignored.
        string query = (_adminSearch.Query ?? "").Trim();
        if (_adminMenu != null && _adminPicked != null)
        {
            // The Back row leaves menu mode without changing the typed values.
            _adminList.AddRow(Core.Lang.T("cheats.back_to_commands", "Back to commands")).OnClick = () => { _adminMenu = null; FillAdmin(); };
            foreach (string value in AdminWindowRules.Menu(_adminMenu, query))
            {
                string picked = value;
                _adminList.AddRow(picked).OnClick = () =>
                {
                    // The option is combined with the typed values through
                    // AdminWindowRules.WithFirstValue, then the view returns to the command list.
                    _adminValues.Value = AdminWindowRules.WithFirstValue(_adminValues.Value, picked);
                    _adminMenu = null;
                    FillAdmin();
                };
            }
        }
        else
        {
            // Also clears a menu left open when the picked command is gone, so the next fill
            // cannot reach menu mode without a command.
            _adminMenu = null;
            List<Core.AdminCommand> commands = [.. Core.AdminCommands.All];
            // Sorted by group, then by name, both ordinal, so commands of one group stay together
            // under their group label.
            commands.Sort((a, b) => a.Group != b.Group ? string.CompareOrdinal(a.Group, b.Group)
                                                       : string.CompareOrdinal(a.Name, b.Name));
            bool picked = false;
            foreach (Core.AdminCommand command in commands)
            {
                // Tracks whether the picked command was among all commands, not only the visible
                // ones, so a search that hides it does not unpick it.
                picked |= command == _adminPicked;
                // A query keeps commands whose name or group contains it, ignoring case; an empty
                // query keeps all.
                if (query.Length != 0 && command.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0
                    && command.Group.IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0) continue;
                KitRow row = _adminList.AddRow(command.Full);
                row.SetSub(AdminTable.GroupLabel(command.Group));
                row.Selected = command == _adminPicked;
                Core.AdminCommand chosen = command;
                // Picking a command clears the values, since arguments typed for the previous
                // command would not fit its usage.
                row.OnClick = () => { _adminPicked = chosen; _adminValues.Value = ""; FillAdmin(); };
            }
            if (!picked) _adminPicked = null; // The picked command left the list with its mod.
        }
        _adminCommand.text = _adminPicked == null
            ? Core.Lang.T("cheats.choose_a_command", "Choose a command")
            : _adminPicked.Full + " " + _adminPicked.Usage;
        // Run needs a command; Choose also needs that command to offer options.
        _adminRun.Interactable = _adminPicked != null;
        _adminChoose.Interactable = _adminPicked?.Options != null;
    }

    void RunAdmin()
    {
        if (_adminPicked == null) return;
        // Output lines collect across callbacks, and each new line re-renders the whole shown text
        // through AdminWindowRules.Shown.
        List<string> lines = [];
        // The check on this stops output arriving after the window is destroyed from writing to a
        // destroyed label.
        Core.AdminCommands.Run(_adminPicked.Full + " " + _adminValues.Value,
            line => { lines.Add(line); if (this != null) Result(AdminWindowRules.Shown(lines)); });
    }

    void BuildCreatures()
    {
        _creatureSearch = Kit.Search(_creatures, Core.Lang.T("cheats.search_creatures", "Search creatures"),
            _ => FilterCreatures());
        _creatureList = Kit.List(_creatures);
        _creatureList.GetComponent<LayoutElement>().flexibleHeight = 1;

        RectTransform pages = TipParts.Stack(_creatures, "Pages", true);
        // Paging only moves the index; FillCreatures clamps it and updates the button states.
        _creaturePrevious = Kit.Button(pages, Core.Lang.T("cheats.previous", "Previous"), () => { _creaturePage--; FillCreatures(); });
        _creaturePageLabel = Kit.Label(pages, "Page", "");
        _creatureNext = Kit.Button(pages, Core.Lang.T("cheats.next", "Next"), () => { _creaturePage++; FillCreatures(); });

        RectTransform controls = TipParts.Stack(_creatures, "Values", true, 12);
        RectTransform countBlock = TipParts.Stack(controls, "Count", false, 4);
        Kit.Label(countBlock, "Label", "Count");
        // Count runs from 1 to 10, starting at 1.
        _creatureCount = Kit.Stepper(countBlock, 1, 1, 10, _ => { });
        RectTransform starsBlock = TipParts.Stack(controls, "Stars", false, 4);
        Kit.Label(starsBlock, "Label", "Stars");
        // Stars start at 0; RefreshCreatureActions re-applies this range, because CreatureMaxStars
        // is read again on each refresh.
        _creatureStars = Kit.Stepper(starsBlock, 0, 0, CheatsActions.CreatureMaxStars, _ => { });
        _tameSpawn = Kit.Toggle(controls, Core.Lang.T("cheats.tame", "Tame"), false, _ => { });
        RectTransform creatureActions = TipParts.Stack(_creatures, "CreatureActions", true);
        _creatureSpawn = Kit.Button(creatureActions, Core.Lang.T("cheats.spawn", "Spawn"), () =>
            Result(CheatsActions.SpawnCreature(_creatureSelected, _creatureCount.Value, _creatureStars.Value,
                                               _tameSpawn.Value)), true);
        // The Spawn button is marked primary and also gets QuietPrimary set.
        _creatureSpawn.QuietPrimary = true;
        var tameNearby = Kit.Button(creatureActions, Core.Lang.T("cheats.tame_nearby", "Tame nearby"),
            () => CreatureCheats.Nearby(true, Result), false);
        var killNearby = Kit.Button(creatureActions, Core.Lang.T("cheats.kill_enemies", "Kill enemies"),
            () => CreatureCheats.Nearby(false, Result), false);
        var controlsSetting = CreatureCheats.Controls;
        // The toggle only requests the change; the setting's Changed event runs Refresh, which
        // writes back whatever value actually holds.
        var enable = Kit.Toggle(_creatures, controlsSetting.ShownLabel, controlsSetting.Value, value =>
        {
            controlsSetting.TrySetLocal(value, out _);
        });
        controlsSetting.Changed += Refresh;
        _unsubscribe += () => controlsSetting.Changed -= Refresh;
        Refresh();

        // Syncs the toggle without raising its callback, then re-enables the nearby actions and
        // spawn controls from the current permissions.
        void Refresh()
        {
            enable.SetValueWithoutNotify(controlsSetting.Value);
            enable.Interactable = controlsSetting.Editable;
            tameNearby.Interactable = killNearby.Interactable = CreatureCheats.Enabled;
            RefreshCreatureActions();
        }

        // The creature catalog is read from the network scene's prefabs only when that scene
        // exists; Contains stops a prefab listed twice from appearing twice.
        if (ZNetScene.instance != null)
        {
            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                // An empty query applies only the visibility rules, so the catalog holds every
                // creature that could ever match.
                if (CatalogCreature(prefab, "") && !_creatureCatalog.Contains(prefab)) _creatureCatalog.Add(prefab);
            }
        }
        // Labels are made for the whole list at once and come back in the same order, so labels[i]
        // belongs to the catalog entry at i before sorting.
        string[] labels = CreatureSpawnRules.Labels(_creatureCatalog
            .Select(prefab => (CreatureName(prefab), prefab.name))
            .ToArray());
        for (int i = 0; i < _creatureCatalog.Count; i++) _creatureLabels[_creatureCatalog[i]] = labels[i];
        // Sorting happens after the labels are stored, because the comparer looks each prefab up
        // in _creatureLabels.
        _creatureCatalog.Sort((a, b) =>
            string.Compare(_creatureLabels[a], _creatureLabels[b], StringComparison.CurrentCultureIgnoreCase));
        FilterCreatures();
    }

    internal static bool CatalogCreature(GameObject prefab, string query)
    {
        // Prefabs without a Character component are never creatures here; the player flag is true
        // when the character reports IsPlayer or the prefab carries a Player component.
        if (prefab != null && prefab.GetComponent<Character>() is Character creature)
            return CreatureSpawnRules.Visible(CreatureName(prefab), true,
                creature.IsPlayer() || prefab.GetComponent<Player>() != null, query);
        return false;
    }

    static string CreatureName(GameObject prefab)
    {
        // The raw name token is returned when no Localization instance exists yet.
        string name = prefab.GetComponent<Character>().m_name;
        return Localization.instance == null ? name : Localization.instance.Localize(name);
    }

    void FilterCreatures()
    {
        // Returns until BuildCreatures has made the spawn button, so a search callback during
        // building cannot fill a half-made page.
        if (_creatureSpawn == null) return;
        // Filtering uses the stored labels with the player flag false, since CatalogCreature
        // already applied the player rule.
        _creatureMatches = [.. _creatureCatalog.Where(prefab =>
            CreatureSpawnRules.Visible(_creatureLabels[prefab], true, false, _creatureSearch.Query))];
        // A new filter starts at the first page, and a selection the filter hides is dropped so
        // Spawn cannot act on a creature the list does not show.
        _creaturePage = 0;
        if (_creatureSelected != null && !_creatureMatches.Contains(_creatureSelected)) SelectCreature(null, null);
        FillCreatures();
    }
    void FillCreatures()
    {
        _creatureList.Clear();
        _creatureSelectedRow = null;
        // Pages hold 40 rows and round up, with at least one: 81 matches give (81 + 39) / 40 = 3
        // pages, and 0 matches give 1.
        int pages = Math.Max(1, (_creatureMatches.Count + CheatsWindowRules.PageSize - 1) / CheatsWindowRules.PageSize);
        // Clamps to 0 through pages - 1, so Previous from page 0 or Next from the last page does
        // not leave the range.
        _creaturePage = Math.Max(0, Math.Min(_creaturePage, pages - 1));
        foreach (GameObject prefab in _creatureMatches.Skip(_creaturePage * CheatsWindowRules.PageSize).Take(CheatsWindowRules.PageSize))
        {
            KitRow row = _creatureList.AddRow(_creatureLabels[prefab]);
            row.Selected = prefab == _creatureSelected;
            // The selected row is found again on each fill, since Clear discarded the old row
            // objects.
            if (row.Selected) _creatureSelectedRow = row;
            row.OnClick = () => SelectCreature(prefab, row);
        }
        // The placeholder row has no click handler, so it cannot become a selection.
        if (_creatureMatches.Count == 0) _creatureList.AddRow(Core.Lang.T("cheats.no_matching_creatures", "No matching creatures"));
        _creaturePageLabel.text = (_creaturePage + 1).ToString() + " / " + pages;
        _creaturePrevious.Interactable = _creaturePage > 0;
        _creatureNext.Interactable = _creaturePage + 1 < pages;
        RefreshCreatureActions();
    }
    void SelectCreature(GameObject prefab, KitRow row)
    {
        // Only the previous row loses its highlight, so the other rows keep their styling.
        if (_creatureSelectedRow != null) _creatureSelectedRow.Selected = false;
        _creatureSelected = prefab;
        _creatureSelectedRow = row;
        if (row != null) row.Selected = true;
        // A new selection hides the message left by the previous action.
        _result.gameObject.SetActive(false);
        RefreshCreatureActions();
    }
    /// <summary>Refreshes only the spawn controls, leaving choosing, paging, and row styling untouched.</summary>
    void RefreshCreatureActions()
    {
        if (_creatureSpawn == null) return;
        _creatureStars.SetRange(0, CheatsActions.CreatureMaxStars);
        // Spawning needs both a chosen creature and CheatsActions.Allowed; count and stars follow
        // the same state.
        _creatureSpawn.Interactable = _creatureSelected != null && CheatsActions.Allowed;
        _creatureCount.Interactable = _creatureStars.Interactable = _creatureSpawn.Interactable;
        // The spawn state comes first, so GetComponent is never reached while no creature is
        // chosen.
        _tameSpawn.Interactable = _creatureSpawn.Interactable && CreatureCheats.Enabled
                                  && _creatureSelected.GetComponent<Tameable>() != null;
    }

    internal static void Init()
    {
        Core.Ledger.Add("cheats window", () =>
        {
            // The registered entry closes the open window, if there is one.
            if (_open != null) _open.Close();
        });
    }

    /// <summary>Opens the window, or does nothing when one is already open.</summary>
    internal static void Open()
    {
        if (_open != null) return;
        // A refused opening shows a centered message to the local player, when one exists, and
        // builds nothing.
        if (!CheatsActions.CanOpen)
        {
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center,
                Core.Lang.T("cheats.action_unavailable", "Action unavailable."));
            return;
        }
        // Open closes the settings window before creating this panel.
        Core.SettingsWindow.Close();
        KitPanel panel = Kit.Window(Core.Lang.T("cheats.cheats", "Cheats"), 800, 1);
        // The component lives on the panel's own object, so Destroy in Close removes the whole
        // panel.
        _open = panel.gameObject.AddComponent<CheatsWindow>();
        _open._panel = panel;
        _open._player = Player.m_localPlayer;
        _open.Build();
    }

    void Build()
    {
        _panel.AddClose(Close);

        // Don't flex vertically: the one flexible child keeps the panel clamped to the screen.
        var fitter = _panel.GetComponent<ContentSizeFitter>();
        fitter.horizontalFit = fitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

        // Each tab's index passed to Show matches the page order that Show switches on, marks
        // included.
        KitTabStrip tabs = Kit.TabStrip(_panel.Content);
        _itemsTab = tabs.Tab(Core.Lang.T("cheats.items", "Items"), () => Show(0));
        _creaturesTab = tabs.Tab(Core.Lang.T("cheats.creatures", "Creatures"), () => Show(1));
        _playerTab = tabs.Tab(Core.Lang.T("cheats.player", "Player"), () => Show(2));
        _worldTab = tabs.Tab(Core.Lang.T("cheats.world", "World"), () => Show(3));
        _mapTab = tabs.Tab(Core.Lang.T("cheats.map_and_building", "Map & Building"), () => Show(4));
        _adminTab = tabs.Tab(Core.Lang.T("cheats.admin", "Admin"), () => Show(5));
        _items = Page("Items");
        _creatures = Page("Creatures");
        _recovery = Page("Player");
        _world = Page("World");
        _map = Page("MapBuilding");
        _admin = Page("Admin");
        _marksTab = tabs.Tab(Core.Lang.T("cheats.cheat_marks", "Cheat marks"), () => Show(6));
        _marks = Page("CheatMarks");

        // One result label is shared by every page; Show and new selections hide it, and Result
        // shows it.
        _result = Kit.Label(_panel.Content, "Result");
        Kit.WrapText(_result);
        _result.gameObject.SetActive(false);

        // The builders run after the result label exists, and Availability runs after all of them,
        // because it reaches into the recovery, creature and item controls.
        BuildItems();
        BuildCreatures();

        RectTransform recovery = TipParts.Stack(_recovery, "Recovery", true);
        Kit.Button(recovery, Core.Lang.T("cheats.heal", "Heal"), () => Result(CheatsActions.Heal()));
        Kit.Button(recovery, Core.Lang.T("cheats.repair", "Repair"), () => Result(CheatsActions.Repair()));
        Kit.Button(recovery, Core.Lang.T("cheats.clear_ground_items", "Clear ground items"), () => Result(DestroyTools.ClearGround()));
        _return = Kit.Button(recovery, Core.Lang.T("cheats.return", "Return"), () => Result(PinTravel.Return()));
        BuildPlayerHelpers();
        BuildWorld();
        BuildMap();
        BuildAdmin();
        BuildMarks();

        // Availability can change under an open window, so it re-checks all three live.
        Action<Core.ServerPresence> presenceChanged = _ => Availability();
        Core.Settings.AnyChanged += Availability;
        Core.ModuleSetParity.PresenceChanged += presenceChanged;
        PinTravel.Changed += ReturnChanged;
        _unsubscribe += () =>
        {
            Core.Settings.AnyChanged -= Availability;
            Core.ModuleSetParity.PresenceChanged -= presenceChanged;
            PinTravel.Changed -= ReturnChanged;
        };

        // The first pass applies the current permissions before anything is shown.
        Availability();
        ReturnChanged();
        // Shows page 0, unless RefreshTabs already moved away from a hidden page, in which case
        // the same page is shown again.
        Show(_visibleTab);
        Fit();

        void Availability()
        {
            // Losing the right to open closes the window outright instead of emptying it.
            if (!CheatsActions.CanOpen)
            {
                Close();
                return;
            }
            // Heal, Repair and Return appear only with full cheat permission.
            recovery.gameObject.SetActive(CheatsActions.Allowed);
            ReturnChanged();
            RefreshTabs();
            RefreshCreatureActions();
            RefreshSpawnGear();
        }

        // Return is clickable only while a return point exists.
        void ReturnChanged() => _return.Interactable = PinTravel.HasReturnPoint;
    }

    /// <summary>A content page, stretched to fill the panel in both directions.</summary>
    RectTransform Page(string name)
    {
        RectTransform page = TipParts.Stack(_panel.Content, name);
        // Collapsed until a tab shows it; otherwise each hidden page adds a spacing gap above the visible one.
        var size = page.gameObject.AddComponent<LayoutElement>();
        size.minHeight = size.preferredHeight = size.minWidth = 0;
        // Each page may take the remaining height, but only the active page is laid out, because
        // the rest are inactive.
        size.flexibleHeight = 1;
        return page;
    }

    /// <summary>Hides a whole section and, when it was showing, moves to one that remains visible.</summary>
    void RefreshTabs()
    {
        KitTab[] tabs = [_itemsTab, _creaturesTab, _playerTab, _worldTab, _mapTab, _adminTab, _marksTab];
        bool allowed = CheatsActions.Allowed;
        // Indices match the tabs array: items, creatures, player, world, map and building, admin,
        // marks; some pages also open when only their own setting is editable.
        bool[] visible =
        [
            allowed, allowed || CreatureCheats.Controls.Editable,
            allowed || CheatsActions.PlayerControls, WorldCheats.Controls.Editable,
            allowed || CheatsActions.MapControls, allowed, allowed,
        ];
        for (int i = 0; i < tabs.Length; i++) tabs[i].gameObject.SetActive(visible[i]);
        // When the open page becomes hidden, the first visible one is shown instead.
        if (!visible[_visibleTab]) Show(Array.IndexOf(visible, true));
    }

    void Show(int page)
    {
        _visibleTab = page;
        // Leaving or re-entering a page drops any counted drops and closes an open inscription
        // picker.
        _cancelDropPreview?.Invoke();
        CloseInscriptionPicker();
        _items.gameObject.SetActive(page == 0);
        _creatures.gameObject.SetActive(page == 1);
        _recovery.gameObject.SetActive(page == 2);
        _itemsTab.Open = page == 0;
        _creaturesTab.Open = page == 1;
        _playerTab.Open = page == 2;
        _worldTab.Open = page == 3;
        _world.gameObject.SetActive(page == 3);
        _map.gameObject.SetActive(page == 4);
        _mapTab.Open = page == 4;
        _admin.gameObject.SetActive(page == 5);
        _adminTab.Open = page == 5;
        _marks.gameObject.SetActive(page == 6);
        _marksTab.Open = page == 6;
        // Messages belong to the action that produced them, so a page change hides them.
        _result.gameObject.SetActive(false);
    }

    void BuildItems()
    {
        _search = Kit.Search(_items, Core.Lang.T("cheats.search_items", "Search items"), _ => Filter());
        RectTransform bossOption = TipParts.Stack(_items, "BossItems", true);
        // Toggling boss items re-filters from the first page.
        Kit.Toggle(bossOption, Core.Lang.T("cheats.show_boss_and_key_items", "Show boss and key items"), false, value =>
        {
            _showBoss = value;
            Filter();
        });
        _list = Kit.List(_items);
        _list.GetComponent<LayoutElement>().flexibleHeight = 1;

        // Paging controls share one row.
        RectTransform pages = TipParts.Stack(_items, "Pages", true);
        _previous = Kit.Button(pages, Core.Lang.T("cheats.previous", "Previous"), () => { _page--; Fill(); });
        _pageLabel = Kit.Label(pages, "Page", "");
        _next = Kit.Button(pages, Core.Lang.T("cheats.next", "Next"), () => { _page++; Fill(); });
        _selection = Kit.Label(_items, "Selected", Core.Lang.T("cheats.choose_an_item_2", "Choose an item"));
        Kit.WrapText(_selection);

        RectTransform actions = TipParts.Stack(_items, "Values", true, 12);
        // Top alignment keeps the amount and quality blocks level despite their different heights.
        actions.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.UpperLeft;

        RectTransform amountBlock = TipParts.Stack(actions, "Amount", false, 4);
        Kit.Label(amountBlock, "Label", "Amount");
        RectTransform stepper = TipParts.Stack(amountBlock, "AmountStepper", true, 6);
        Kit.StepButton(stepper, false, () => StepAmount(-1));
        RectTransform fieldFrame = TipParts.Stack(stepper, "AmountField", false, 0);
        TipParts.Size(fieldFrame, 1, 84, ButtonMath.Height(ButtonSize.Small));
        // Typing commits through CommitAmount, which parses and clamps the text.
        _amount = Kit.TextField(fieldFrame, "1", CommitAmount);
        _amount.Fill = true;
        // Four characters fit the largest amount shown in the hover text, 1000.
        _amount.MaxLength = 4;
        Kit.HoverName(_amount, Core.Lang.T("cheats.amount_1_1000", "Amount (1–1000)"));
        Kit.StepButton(stepper, true, () => StepAmount(1));

        RectTransform presets = TipParts.Stack(amountBlock, "AmountPresets", true, 6);
        // Each preset sets its amount directly; the labels use the invariant culture.
        foreach (int preset in CheatsWindowRules.AmountPresets)
        {
            Kit.Button(presets, preset.ToString(System.Globalization.CultureInfo.InvariantCulture),
                () => SetAmount(preset)).Fit = true;
        }
        // Stack reads StackAmount when clicked, so it follows the item selected at that moment.
        _amountStack = Kit.Button(presets, Core.Lang.T("cheats.stack", "Stack"),
            () => SetAmount(StackAmount));
        _amountStack.Fit = true;

        RectTransform qualityBlock = TipParts.Stack(actions, "Quality", false, 4);
        Kit.Label(qualityBlock, "Label", "Quality");
        // Quality starts at a 1 to 1 range; Select widens it to the chosen item's maximum quality.
        _quality = Kit.Stepper(qualityBlock, 1, 1, 1, _ => { });
        // The rarity and inscription rows are added here, so they sit between the values row and
        // the Give and Drop row.
        BuildSpawnGear();
        RectTransform spawn = TipParts.Stack(_items, "Actions", true);
        _give = Kit.Button(spawn, Core.Lang.T("cheats.give", "Give"), () => Spawn(true), true);
        _drop = Kit.Button(spawn, Core.Lang.T("cheats.drop", "Drop"), () => Spawn(false));

        // A read-only view of the game's item list, taken once it has been built.
        if (ObjectDB.instance != null)
        {
            // The catalog uses showBoss true and an empty query so it holds every item that could
            // ever be shown; Filter narrows it.
            IEnumerable<GameObject> items = ObjectDB.instance.m_items.Where(prefab =>
                prefab != null && CatalogItem(prefab.GetComponent<ItemDrop>(), true, ""));
            // Duplicates by prefab name keep one entry; entries with the same shown name are
            // ordered by prefab name, so tiers keep a fixed order.
            _catalog.AddRange(CheatsWindowRules.UniquePrefabs(items, prefab => prefab.name)
                .OrderBy(Name, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(prefab => prefab.name, StringComparer.Ordinal));
        }
        Filter();
    }

    /// <summary>Whether an item belongs in the catalog under the given filter.</summary>
    internal static bool CatalogItem(ItemDrop item, bool showBoss, string query)
    {
        // A missing item, item data or shared data excludes the prefab instead of throwing.
        if (item?.m_itemData?.m_shared is not ItemDrop.ItemData.SharedData shared) return false;
        // Alongside the trophy and quest flags, an item counts as spawnable only with a real type
        // other than customization, positive stack size and max quality, and a default icon.
        return CheatsWindowRules.Visible(item.gameObject.name, Name(item.gameObject),
            shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy,
            shared.m_questItem,
            shared.m_itemType != ItemDrop.ItemData.ItemType.None
            && shared.m_itemType != ItemDrop.ItemData.ItemType.Customization && shared.m_maxStackSize > 0
            && shared.m_maxQuality > 0 && Core.ItemIcons.Default(shared) != null,
            showBoss, query);
    }

    static string Name(GameObject prefab)
    {
        // The raw name token is returned when no Localization instance exists yet.
        string name = prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
        return Localization.instance == null ? name : Localization.instance.Localize(name);
    }

    void Filter()
    {
        // Returns until both the list and the Give button exist, since the search and boss toggles
        // are made earlier in BuildItems.
        if (_list == null || _give == null) return;
        // Null entries, including prefabs Unity has destroyed since the catalog was read, are
        // skipped.
        _matches = [.. _catalog.Where(p => p != null && CatalogItem(p.GetComponent<ItemDrop>(),
                                                                    _showBoss, _search.Query))];
        _page = 0;
        // A selection the new filter hides is dropped so Give and Drop cannot act on an invisible
        // item.
        if (_selected != null && !_matches.Contains(_selected)) Select(null, null);
        Fill();
    }
    void Fill()
    {
        _list.Clear();
        _selectedRow = null;
        // Same paging as the creature list: 40 rows a page, rounded up, at least one.
        int pages = Math.Max(1, (_matches.Count + CheatsWindowRules.PageSize - 1) / CheatsWindowRules.PageSize);
        _page = Math.Max(0, Math.Min(_page, pages - 1));
        // Tiers of one item share a name, so the catalog id only appears to tell those rows apart.
        HashSet<string> shared = CheatsWindowRules.SharedNames(_matches.Select(Name));
        foreach (GameObject prefab in _matches.Skip(_page * CheatsWindowRules.PageSize).Take(CheatsWindowRules.PageSize))
        {
            string name = Name(prefab);
            KitRow row = _list.AddRow(name);
            if (shared.Contains(name)) row.SetSub(prefab.name);
            // Each row leads with a small slot showing the item's default icon.
            Kit.Slot(row.Lead, SlotSize.Small).Icon = Core.ItemIcons.Default(prefab.GetComponent<ItemDrop>());
            row.Selected = prefab == _selected;
            if (row.Selected) _selectedRow = row;
            row.OnClick = () => Select(prefab, row);
        }
        if (_matches.Count == 0) _list.AddRow(Core.Lang.T("cheats.no_matching_items", "No matching items"));
        _pageLabel.text = (_page + 1).ToString() + " / " + pages;
        _previous.Interactable = _page > 0;
        _next.Interactable = _page + 1 < pages;
        RefreshActions();
    }
    void Select(GameObject prefab, KitRow row)
    {
        // Computed before the field changes, so re-clicking the selected row counts as unchanged.
        bool changed = prefab != _selected;
        if (_selectedRow != null) _selectedRow.Selected = false;
        _selected = prefab;
        _selectedRow = row;
        if (row != null) row.Selected = true;
        ItemDrop.ItemData.SharedData shared = prefab != null
            ? prefab.GetComponent<ItemDrop>().m_itemData.m_shared : null;
        // Quality runs up to the item's maximum quality, or 1 when nothing is selected.
        _quality.SetRange(1, shared?.m_maxQuality ?? 1);
        _selection.text = prefab != null ? Name(prefab) : Core.Lang.T("cheats.choose_an_item_2", "Choose an item");
        if (changed) RefreshSpawnGear(true);
        _result.gameObject.SetActive(false);
        // A re-click or a deselection keeps the current amount and only refreshes the buttons.
        if (!changed || shared == null) { RefreshActions(); return; }
        // Chosen once per selection, starting from the last edited amount.
        int editedAmount = CheatsWindowRules.EditedAmount(_amount.Value, _itemAmount);
        SetAmount(CheatsWindowRules.AmountForSelection(editedAmount, shared.m_maxStackSize));
    }

    /// <summary>
    /// Shift is read from both shift keys and passed to StepAmount along with the direction.
    /// </summary>
    void StepAmount(int direction)
    {
        bool shift = ZInput.GetKey(KeyCode.LeftShift) || ZInput.GetKey(KeyCode.RightShift);
        SetAmount(CheatsWindowRules.StepAmount(_itemAmount, direction, shift));
    }

    /// <summary>
    /// Zero when nothing is selected, which disables the Stack button in RefreshActions.
    /// </summary>
    int StackAmount => CheatsWindowRules.StackAmount(
        _selected != null ? _selected.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize : 0);

    /// <summary>
    /// Parses the text through EditedAmount, which receives the current amount to fall back on.
    /// </summary>
    void CommitAmount(string value) => SetAmount(CheatsWindowRules.EditedAmount(value, _itemAmount));

    void SetAmount(int value)
    {
        _itemAmount = CheatsWindowRules.ClampAmount(value);
        // The field is rewritten with the clamped number in the invariant culture.
        _amount.Value = _itemAmount.ToString(System.Globalization.CultureInfo.InvariantCulture);
        RefreshActions();
    }

    /// <summary>Nothing is selected means nothing can be spawned, so the buttons follow the selection.</summary>
    void RefreshActions()
    {
        _give.Interactable = _drop.Interactable = _selected != null;
        _quality.Interactable = _selected != null;
        // Stack is enabled only when the selection yields a positive stack amount.
        _amountStack.Interactable = StackAmount > 0;
    }

    void Spawn(bool give)
    {
        CommitAmount(_amount.Value); // A typed value wins even if nothing has committed it yet.
        // The committed text is passed as the amount, together with quality, boss setting, tier,
        // inscriptions and the max roll toggle.
        Result(CheatsActions.Spawn(_selected, _amount.Value, _quality.Value, give, _showBoss, SpawnTier,
                                   _inscriptions, _maxRoll.Value));
    }

    /// <summary>Shows a message beneath the actions.</summary>
    void Result(string message)
    {
        // Returns quietly when called before Build has created the label.
        if (_result == null) return;
        _result.text = message;
        _result.gameObject.SetActive(true);
    }

    /// <summary>Keeps the window inside the screen, resizing only when the screen size changes.</summary>
    void Fit()
    {
        // Nothing is resized when the UI root is not a RectTransform.
        if (Core.Root.Transform is not RectTransform screen) return;
        Vector2 size = screen.rect.size;
        if (_screen == size) return;
        _screen = size;
        RectTransform rect = (RectTransform)transform;
        // Each axis keeps a 32-unit margin: on a 1280 by 600 screen the window becomes 800 wide
        // and 568 tall, since 600 - 32 is below 720.
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Min(800, size.x - 32));
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Min(720, size.y - 32));
    }

    void Update()
    {
        // Checked each frame: a changed local player or lost readiness closes the window.
        if (_player != Player.m_localPlayer || !CheatsActions.Ready)
        {
            Close();
            return;
        }
        // A swapped global gear provider rebuilds the rarity controls without waiting for a new
        // selection.
        if (_seenGearProvider != Core.GearSpawn.Provider) RefreshSpawnGear();
        Fit();
    }
    void Close()
    {
        // The static slot is cleared right away so Open can create a new window in the same frame,
        // before the deferred Destroy runs.
        if (_open == this) _open = null;
        Destroy(gameObject);
    }
    void OnDestroy()
    {
        // Repeats the clear for destruction that does not go through Close, then closes the picker
        // and removes every subscription.
        if (_open == this) _open = null;
        CloseInscriptionPicker();
        _unsubscribe?.Invoke();
    }

    void BuildMap()
    {
        SettingToggle(_map, MapReveal.Setting);
        SettingToggle(_map, BuildCheats.Anywhere);
        SettingToggle(_map, BuildCheats.WardOverride);
        SettingToggle(_map, BuildCheats.NoLimits);
        SettingToggle(_map, BuildCheats.Unbreakable);

        // The range is invisible without a number, so the value is part of its own row.
        var range = BuildCheats.Range;
        RectTransform rangeRow = TipParts.Stack(_map, "BuildRange", true);
        Kit.Label(rangeRow, "Label", range.ShownLabel);
        // Build range is shown in whole meters from 5 to 50; the stepper only requests the value,
        // and Display shows what the setting holds.
        KitStepper meters = Kit.Stepper(rangeRow, Mathf.RoundToInt(range.Value), 5, 50,
            value => range.TrySetLocal(value, out _));
        range.Changed += Display;
        _unsubscribe += () => range.Changed -= Display;
        Display();
        void Display()
        {
            meters.Value = Mathf.RoundToInt(range.Value);
            meters.Interactable = range.Editable;
        }

        SettingToggle(_map, DestroyTools.DropRemoval);

        // Preview counts before anything is removed.
        RectTransform dropActions = TipParts.Stack(_map, "DropActions", true);
        // The counted targets are shared by the Count and Remove closures, so Remove acts on
        // exactly what was counted.
        List<DestroyTools.DropTarget> preview = null;
        // Both buttons are declared first because each closure refers to the other button.
        KitButton check = null;
        KitButton remove = null;
        check = Kit.Button(dropActions, Core.Lang.T("cheats.preview_drops", "Count nearby drops"),
            () =>
            {
                preview = DestroyTools.PreviewDrops();
                int count = preview.Count;
                // Remove shows the counted number and is enabled only when there is something to
                // remove.
                remove.Label = Core.Lang.T("cheats.remove_drop_count", "Remove drops ({0})", count);
                remove.Interactable = count != 0;
                Result(Core.Lang.T("cheats.drop_count", "Nearby drops: {0}.", count));
            });
        remove = Kit.Button(dropActions, Core.Lang.T("cheats.remove_drops", "Remove drops"),
            () =>
            {
                // RemoveDrops receives the counted list and reports through Result; the preview is
                // then reset so a second Remove needs a new count.
                DestroyTools.RemoveDrops(preview, Result);
                _cancelDropPreview();
            });
        var enabled = DestroyTools.DropRemoval;
        // Reset state: no counted list, Remove disabled with its plain label, and Count enabled
        // only while drop removal is on.
        _cancelDropPreview = () =>
        {
            preview = null;
            remove.Label = Core.Lang.T("cheats.remove_drops", "Remove drops");
            remove.Interactable = false;
            check.Interactable = enabled.Value;
        };
        // Switching drop removal on or off resets the preview as well.
        enabled.Changed += _cancelDropPreview;
        _unsubscribe += () => enabled.Changed -= _cancelDropPreview;
        _cancelDropPreview();
    }

    /// <summary>Derived from the registry, so every registered row appears here.</summary>
    void BuildMarks()
    {
        KitList rows = Kit.List(_marks);
        rows.GetComponent<LayoutElement>().flexibleHeight = 1;
        // SettingsPanel.Fill returns its own cleanup, which joins the window's cleanup.
        _unsubscribe += Core.SettingsPanel.Fill(_panel, rows, Unmarked.Rows);
    }

    void BuildPlayerHelpers()
    {
        RectTransform resources = TipParts.Stack(_recovery, "Resources", true);
        SettingToggle(resources, SafeStamina.UnlimitedStamina);
        var veins = VeinMining.Setting;
        // Vein mining is optional; without its setting neither the toggle nor its tip is added.
        if (veins != null)
        {
            KitToggle veinMining = SettingToggle(resources, veins);
            KitTips.For(_panel, _recovery).Add(veinMining.gameObject,
                Core.SettingTips.Shown(veins.Id), veins.ShownLabel);
        }
        SettingToggle(resources, SafeStamina.UnlimitedEitr);
        SettingToggle(resources, SafeStamina.UnlimitedAmmo);

        var movement = PlayerHelpers.Movement;
        RectTransform movementBlock = TipParts.Stack(_recovery, "Movement", true);
        Kit.Label(movementBlock, "Label", movement.ShownLabel);
        // The stepper counts in tenths of the stored multiplier, so 1.2 shows as step 12;
        // PlayerHelperRules.Speed turns a step back into the value written.
        KitStepper multiplierStepper = Kit.Stepper(movementBlock, Mathf.RoundToInt(movement.Value * 10),
            5, 15, step => movement.TrySetLocal(PlayerHelperRules.Speed(step), out _));
        multiplierStepper.Format = step => PlayerHelperRules.Speed(step).ToString("0.0",
            System.Globalization.CultureInfo.CurrentCulture) + "×";
        movement.Changed += MovementChanged;
        _unsubscribe += () => movement.Changed -= MovementChanged;
        MovementChanged();

        void MovementChanged()
        {
            multiplierStepper.Value = Mathf.RoundToInt(movement.Value * 10);
            multiplierStepper.Interactable = movement.Editable;
        }

        // The value and the action it serves stay together rather than spreading across the wide row.
        Skills skills = _player.GetSkills();
        Skills.SkillType[] types = PlayerHelpers.Available(skills);
        // With no available skills the skill toggle and editor are not built at all.
        if (types.Length == 0) return;
        Core.Setting<bool> skillSetting = PlayerHelpers.SkillsEnabled;
        SettingToggle(_recovery, skillSetting);
        RectTransform editor = TipParts.Stack(_recovery, "Skills", true);
        // The dropdown callback and the Set skill button share this index, so the button sets the
        // skill chosen last.
        int index = 0;
        // Declared first because the dropdown callback assigns to it.
        KitStepper level = null;
        // Skill names are localized from the token "$skill_" plus the lowercase enum name.
        Kit.Dropdown(editor, [.. types.Select(type =>
            Localization.instance.Localize("$skill_" + type.ToString().ToLowerInvariant()))], index, next =>
        {
            index = next;
            level.Value = ReadLevel(types[index]);
        });
        level = Kit.Stepper(editor, ReadLevel(types[index]), 0, 100, _ => { },
                            Core.Lang.T("cheats.max", "Max"));
        Kit.Button(editor, Core.Lang.T("cheats.set_skill", "Set skill"), () =>
        {
            Result(PlayerHelpers.SetSkill(types[index], level.Value));
            // The level is read back after setting, so the stepper shows the level the game holds.
            level.Value = ReadLevel(types[index]);
        });
        skillSetting.Changed += SkillEdits;
        _unsubscribe += () => skillSetting.Changed -= SkillEdits;
        SkillEdits();

        int ReadLevel(Skills.SkillType type) => PlayerHelperRules.SkillDisplayLevel(PlayerHelpers.ReadSkillLevel(skills, type));
        // The editor shows only while the skill setting is on.
        void SkillEdits() => editor.gameObject.SetActive(skillSetting.Value);
    }

    KitToggle SettingToggle(Transform parent, Core.Setting<bool> setting)
    {
        // Clicks only request the change; Display resyncs without notifying, so writing the value
        // back does not call TrySetLocal again.
        KitToggle toggle = Kit.Toggle(parent, setting.ShownLabel, setting.Value,
                                      value => setting.TrySetLocal(value, out _));
        setting.Changed += Display;
        _unsubscribe += () => setting.Changed -= Display;
        Display();
        return toggle;

        void Display()
        {
            toggle.SetValueWithoutNotify(setting.Value);
            toggle.Interactable = setting.Editable;
        }
    }

    /// <summary>-1 is no rarity; otherwise the provider's tier index.</summary>
    int SpawnTier => _rarity != null ? _rarity.Index - 1 : -1;

    void BuildSpawnGear()
    {
        _rarityControls = TipParts.Stack(_items, "Rarity", true);
        _maxRoll = Kit.Toggle(_rarityControls, Core.Lang.T("cheats.max_roll", "Max roll"), false);
        // Fixed width for the Max roll toggle beside the rarity dropdown.
        TipParts.Size(_maxRoll, 0, 160);
        _inscriptionSlots = TipParts.Stack(_items, "Inscriptions", true);
        _inscriptionSlots.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = true;
        // The first pass treats the selection as changed, so the data clone and provider lookup
        // start from the current selection.
        RefreshSpawnGear(true);
    }

    /// <summary>A changed provider or selection rebuilds the rarity controls.</summary>
    void RefreshSpawnGear(bool selectionChanged = false)
    {
        // Recorded first, so Update stops seeing a change once this refresh has run.
        _seenGearProvider = Core.GearSpawn.Provider;
        if (selectionChanged)
        {
            _spawnGearItem = _selected != null ? _selected.GetComponent<ItemDrop>().m_itemData.Clone() : null;
            if (_spawnGearItem != null) _spawnGearItem.m_dropPrefab = _selected;
        }
        // The provider may be null for the current item, and then the rarity row is hidden.
        Core.IGearSpawnProvider provider = Core.GearSpawn.For(_spawnGearItem);
        // An unchanged provider keeps the chosen tier.
        if (!selectionChanged && provider == _spawnGear)
        {
            // The slot count can change under the same tier, so the slots follow it.
            if (SpawnTier >= 0 && provider.SlotCount(_spawnGearItem, SpawnTier) != _inscriptions.Length)
                SelectSpawnTier(SpawnTier);
            // Same provider and same selection: the dropdown, chosen tier and inscriptions are
            // left as they were.
            return;
        }
        CloseInscriptionPicker();
        if (_rarity != null)
        {
            // Deactivated before Destroy, since Destroy takes effect at the end of the frame and
            // the old dropdown would stay in the layout until then.
            _rarity.gameObject.SetActive(false);
            Destroy(_rarity.gameObject);
            _rarity = null;
        }
        _spawnGear = provider;
        _rarityControls.gameObject.SetActive(provider != null); // No provider means no extra item behaviour.
        if (provider != null)
        {
            // Index 0 is No rarity, so dropdown index i maps to tier i - 1: index 2 selects tier
            // 1.
            string[] tiers = [Core.Lang.T("cheats.no_rarity", "No rarity"), .. provider.TierLabels()];
            _rarity = Kit.Dropdown(_rarityControls, tiers, 0, index => SelectSpawnTier(index - 1));
            // The dropdown goes before Max roll.
            _rarity.transform.SetAsFirstSibling();
        }
        // A rebuilt dropdown starts at No rarity with Max roll off.
        _maxRoll.SetValueWithoutNotify(false);
        SelectSpawnTier(-1);
    }

    void SelectSpawnTier(int tier)
    {
        CloseInscriptionPicker();
        _maxRoll.gameObject.SetActive(tier >= 0);
        // One inscription per slot of the tier, or none without a tier; SlotCount is only called
        // when a tier is chosen, so a null provider is never queried here.
        _inscriptions = new string[tier >= 0 ? _spawnGear.SlotCount(_spawnGearItem, tier) : 0];
        // Old slot buttons are deactivated first so they leave the layout before their deferred
        // destruction.
        foreach (Transform child in _inscriptionSlots)
        {
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }
        _inscriptionSlots.gameObject.SetActive(_inscriptions.Length != 0);
        for (int slot = 0; slot < _inscriptions.Length; slot++)
        {
            int index = slot;
            // Slot titles count from 1, so slot 0 is titled Inscription 1.
            string title = Core.Lang.T("cheats.inscription_slot", "Inscription {0}", slot + 1);
            KitButton button = Kit.Button(_inscriptionSlots, title);
            button.OnClick = () => OpenInscriptionPicker(index, title, button);
        }
    }

    /// <summary>Requests the host’s settled choices directly, keeping a null as this window’s unset state.</summary>
    void OpenInscriptionPicker(int slot, string title, KitButton button)
    {
        CloseInscriptionPicker();
        // Choices are sorted by name, ignoring case, and copied into new BookEntry objects with
        // only Id, Name and Detail.
        Core.BookEntry[] choices = _spawnGear.Choices(_spawnGearItem, SpawnTier, slot, _inscriptions)
            .OrderBy(choice => choice.Name, StringComparer.CurrentCultureIgnoreCase)
            .Select(choice => new Core.BookEntry { Id = choice.Id, Name = choice.Name, Detail = choice.Detail })
            .ToArray();
        KitDialog dialog = _inscriptionPicker = Kit.Dialog(title, 420);
        dialog.Panel.AddClose(CloseInscriptionPicker);
        // To the side, so the detail is clear of the list.
        KitTips tips = KitTips.For(dialog.Panel, TipArea(dialog.Panel.transform));
        // Null until created below; the search callback checks it because it may fire before the
        // list exists.
        KitList list = null;
        void Fill(string query)
        {
            list.Clear();
            Core.BookEntry[] visible = [.. choices.Where(choice => Core.CompendiumBookRules.Matches(choice, query))];
            foreach (Core.BookEntry choice in visible)
            {
                KitRow row = list.AddRow(choice.Name);
                // Highlights the choice already stored in this slot.
                row.Selected = choice.Id == _inscriptions[slot];
                row.OnClick = () => Apply(choice.Id, choice.Name);
                tips.Add(row.gameObject, choice.Detail);
            }
            if (visible.Length == 0)
                list.AddRow(Core.Lang.T("cheats.no_matching_inscriptions", "No matching inscriptions"));
        }
        Kit.Search(dialog.Body, Core.Lang.T("cheats.search_inscriptions", "Search inscriptions"), query =>
        {
            if (list != null) Fill(query);
        });
        list = Kit.List(dialog.Body, 320);
        // Random stores null in the slot and resets the button label to the slot title.
        dialog.AddButton(Core.Lang.T("cheats.random_inscription", "Random inscription"), () => Apply(null, title));
        Fill("");

        void Apply(string id, string label)
        {
            // Stores the choice, relabels the slot button and closes the dialog.
            _inscriptions[slot] = id;
            button.Label = label;
            CloseInscriptionPicker();
        }
    }

    static RectTransform TipArea(Transform picker)
    {
        // A full-height column 360 wide attached just past the right edge of the picker, ignored
        // by the picker's layout so the list keeps its own width.
        RectTransform area = new GameObject("Tips", typeof(RectTransform)).GetComponent<RectTransform>();
        area.SetParent(picker, false);
        area.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        area.anchorMin = Vector2.right;
        area.anchorMax = Vector2.one;
        area.offsetMin = Vector2.zero;
        area.offsetMax = new Vector2(360, 0);
        return area;
    }

    void CloseInscriptionPicker()
    {
        if (_inscriptionPicker != null) _inscriptionPicker.Close();
        // Cleared even when no dialog is open, so the field never refers to a closed dialog.
        _inscriptionPicker = null;
    }

    void BuildWorld()
    {
        var controls = WorldCheats.Controls;
        var toggle = Kit.Toggle(_world, controls.ShownLabel, controls.Value, value =>
        {
            controls.TrySetLocal(value, out _);
        });
        // The time, weather and event rows live in this container, which Refresh shows only while
        // WorldCheats.CanUse allows it.
        _worldActions = TipParts.Stack(_world, "WorldActions");
        controls.Changed += Refresh;
        _unsubscribe += () => controls.Changed -= Refresh;
        Refresh();

        void Refresh()
        {
            toggle.SetValueWithoutNotify(controls.Value);
            toggle.Interactable = controls.Editable;
            _worldActions.gameObject.SetActive(WorldCheats.CanUse);
        }

        RectTransform time = TipParts.Stack(_worldActions, "Time", true);
        Kit.Label(time, "Label", Core.Lang.T("cheats.hour", "Hour of day"));
        // The hour starts at the current set hour, or at 12 when the hour is negative.
        KitStepper hour = Kit.Stepper(time, WorldCheats.Hour < 0 ? 12 : WorldCheats.Hour, 0, WorldCheatRules.MaxHour, _ => { });
        Kit.Button(time, Core.Lang.T("cheats.apply_now", "Apply now"),
            () => WorldCheats.Request("time " + hour.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        // Back to natural sends hour -1.
        Kit.Button(time, Core.Lang.T("cheats.back_to_natural", "Back to natural"), () => WorldCheats.Request("time -1"));

        RectTransform weather = TipParts.Stack(_worldActions, "Weather", true);
        var weathers = WorldCheats.WeatherOptions();
        // Starts at the current weather, or at the first entry when it is not listed.
        int weatherIndex = Mathf.Max(0, Array.FindIndex(weathers, entry => entry.Item1 == WorldCheats.Weather));
        Kit.Label(weather, "Label", Core.Lang.T("cheats.weather", "Weather"));
        // A modded weather the game cannot start still returns to natural generation through the clear option.
        if (weathers.Length != 0)
        {
            Kit.Dropdown(weather, [.. weathers.Select(entry => entry.Item2)], weatherIndex, value => weatherIndex = value);
            Kit.Button(weather, Core.Lang.T("cheats.apply_now", "Apply now"), () => WorldCheats.Request("weather " + weathers[weatherIndex].Item1));
        }
        // An empty weather name is sent for the return to natural weather.
        Kit.Button(weather, Core.Lang.T("cheats.back_to_natural", "Back to natural"), () => WorldCheats.Request("weather "));

        RectTransform events = TipParts.Stack(_worldActions, "Events", true);
        var choices = WorldCheats.Events();
        int eventIndex = 0;
        if (choices.Length != 0)
        {
            // Each event is labelled by its localized start message, or by its name when that
            // message is empty.
            Kit.Dropdown(events, [.. choices.Select(e => Localization.instance.Localize(
                e.m_startMessage == "" ? e.m_name : e.m_startMessage))], eventIndex,
                value => eventIndex = value).MenuMinWidth = 420;
            Kit.Button(events, Core.Lang.T("cheats.start_event", "Start event"), () => WorldCheats.Request("event " + choices[eventIndex].m_name));
        }
        // An empty event name is sent to stop the event.
        Kit.Button(events, Core.Lang.T("cheats.stop_event", "Stop event"), () => WorldCheats.Request("event "));
    }
}

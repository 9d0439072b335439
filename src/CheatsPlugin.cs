/*
 * The plug-in start: the mod loader creates this component, and Awake binds the settings to the
 * plug-in's config file, creates the cheats settings page, runs every module's Init, registers
 * the key that opens the cheats window and moves the old stamina action defaults.
 */
using BepInEx;
using CyriBex.Core;

namespace CyriBex.Cheats
{
    [BepInPlugin("miteren.cyribex.cheats", "CyriBex Cheats", "1.0.0")]
    public sealed class CheatsPlugin : BaseUnityPlugin
    {
        private const string WindowKey = "cheats.window";

        private bool _again;

        private void Awake()
        {
            Settings.Bind(Config);
            Begin();
            // The action switches are bound by SafeStamina.Init, so the move runs after it.
            SafeStamina.MoveActionDefaults(Config);
        }

        // Every module's Init; the ledger undoes them when the world goes away, and they run again
        // in the next world.
        private void Begin()
        {
            SettingsPage page = Settings.Page("cheats", "Cheats");
            AdminTable.Init();
            CheatsWindow.Init();
            BoatWind.Init(page);
            BuildCheats.Init(page);
            CreatureCheats.Init(page);
            DestroyTools.Init(page);
            FlagsTab.Init(page);
            LootMultiplier.Init(page);
            MapReveal.Init(page);
            PlayerHelpers.Init(page);
            SafeStamina.Init(page);
            Unmarked.Init();
            VeinMining.Init(page);
            WorldCheats.Init(page);
            Keys.Register(WindowKey, "F6", CheatsWindow.Open, KeyScope.Game);
            page.Key("window_key", WindowKey, "Open the cheats window", false);
            Ledger.Add("cheats start", () => _again = true);
        }

        // The network calls are registered once a world's network exists, and the modules start again in a new world.
        private void Update()
        {
            if (_again && ZNet.instance != null) { _again = false; Begin(); }
            NearbyCheats.Attach();
            CheatWorld.Attach();
            BuildCheats.Tick();
        }
    }
}

/*
 * Drives the F6 cheats window through Host.Run scripts of key presses, typed text and clicks, then
 * checks the captured screen text against the game state each page should have changed. Scenarios
 * that need a setting turn it on through Set and switch it back off afterwards. Those that add
 * objects remove them through Tidy, which destroys only what lies past counts taken before the
 * script ran. The rule tests call the static CheatsWindowRules and CreatureSpawnRules helpers
 * directly with chosen inputs and expected results.
 */
using System.Linq;
using CyriBex.Cheats;
using CyriBex.Core;
using UnityEngine;
using Xunit;

namespace CyriBex.Tests
{
    /// <summary>The cheats window (F6): one test a page's main job, then its rules.</summary>
    public class WindowTests
    {
        /// <summary>
        /// Sums stack sizes over every inventory entry with the given shared name, so an amount
        /// split over several stacks counts fully; the sum is 0 when none is carried.
        /// </summary>
        private static int Stacked(string name) => Player.m_localPlayer.GetInventory().GetAllItems()
            .Where(item => item.m_shared.m_name == name).Sum(item => item.m_stack);

        /// <summary>Removes what a test added: the drops and characters past the counts taken before it, and all Wood carried.</summary>
        private static void Tidy(int drops, int characters)
        {
            // Skip drops only the instances past the earlier count, which assumes new drops are
            // appended; ToList takes a copy so the loop does not walk the live collection while
            // objects are destroyed.
            foreach (ItemDrop drop in ItemDrop.s_instances.Skip(drops).ToList()) ZNetScene.instance.Destroy(drop.gameObject);
            foreach (Character added in Character.GetAllCharacters().Skip(characters).ToList()) ZNetScene.instance.Destroy(added.gameObject);
            // All carried Wood is removed, including any held before the test, not just what the
            // test gave.
            Player.m_localPlayer.GetInventory().RemoveItem("$item_wood", Stacked("$item_wood"));
        }

        /// <summary>
        /// The result of TrySetLocal is discarded, so a refused change passes silently and only the
        /// later assertions reveal it.
        /// </summary>
        private static void Set(string id, bool value) => ((Setting<bool>)Settings.Find(id)).TrySetLocal(value, out _);

        [Fact]
        public void ItemsPageGivesAndDropsTheTypedAmount()
        {
            // Counted before the script so the given amount can be checked as a difference.
            int given = Stacked("$item_wood");
            int drops = ItemDrop.s_instances.Count;
            // Clicking the field shown as <1> and typing 12 sets the amount; the screen is
            // captured once after Give and once after Drop.
            string shown = Host.Run("key F6", "type Wo", "click Wood", "click <1>", "type 12", "click Give", "screen", "click Drop", "screen", "click Close");
            // The first capture reports nothing dropped, as all 12 fit in the inventory.
            Assert.Contains("Given: 12. Dropped: 0.", shown);
            Assert.Contains("Dropped: 12.", shown);
            Assert.Equal(given + 12, Stacked("$item_wood"));
            // Single also asserts that Drop made exactly one new drop, holding all 12.
            Assert.Equal(12, ItemDrop.s_instances.Skip(drops).Single().m_itemData.m_stack);
            // The character count is taken now, so only the new drop is removed.
            Tidy(drops, Character.GetAllCharacters().Count);
        }

        [Fact]
        public void CreaturesPageSpawnsTamedCreaturesWithStars()
        {
            // The setting is on only for the script and is turned off again before the assertions.
            Set("cheats.creature_controls", true);
            int before = Character.GetAllCharacters().Count;
            // The first + and the second + button (#2) each raise one value by a step; the result
            // is two boars stored at level 2.
            string shown = Host.Run("key F6", "click Creatures", "click Boar", "click +", "click + #2", "click Tame", "click Spawn", "screen", "click Close");
            Set("cheats.creature_controls", false);
            Assert.Contains("Spawned: 2.", shown);
            var boars = Character.GetAllCharacters().Skip(before).ToList();
            Assert.Equal(2, boars.Count);
            Assert.All(boars, boar =>
            {
                Assert.Equal("$enemy_boar", boar.m_name);
                Assert.True(boar.IsTamed());
                // The level is read from the object's networked data, so the value actually
                // written is checked.
                Assert.Equal(2, boar.GetComponent<ZNetView>().GetZDO().GetInt(ZDOVars.s_level));
            });
            // The drop count is taken now, so only the spawned boars are removed.
            Tidy(ItemDrop.s_instances.Count, before);
        }

        [Fact]
        public void PlayerPageHeals()
        {
            // Health is lowered first so that full health afterwards shows the Heal button acted.
            Player.m_localPlayer.SetHealth(5f);
            string shown = Host.Run("key F6", "click Player", "click Heal", "screen", "click Close");
            Assert.Contains("Health, stamina and eitr restored.", shown);
            Assert.Equal(Player.m_localPlayer.GetMaxHealth(), Player.m_localPlayer.GetHealth());
        }

        [Fact]
        public void PlayerPageSetsASkill()
        {
            Set("cheats.skill_editing", true);
            // finally turns skill_editing back off even when an assertion fails.
            try
            {
                // No skill is clicked, yet the result names Swords, so the page starts on that
                // skill; Max sets the level the button applies to 100.
                string shown = Host.Run("key F6", "click Player", "click Max", "click Set skill", "screen", "click Close");
                Assert.Contains("Swords set to 100.", shown);
                Assert.Equal(100f, Player.m_localPlayer.GetSkills().GetSkillLevel(Skills.SkillType.Swords));
            }
            finally { Set("cheats.skill_editing", false); }
        }

        [Fact]
        public void AdminPageRunsAChosenCommandWithAnOptionAndShowsTheResult()
        {
            int drops = ItemDrop.s_instances.Count;
            // Between the two captures the command is picked, Wood is chosen for its option, and
            // the option text is replaced with Wood amount=2 before Run.
            string shown = Host.Run("key F6", "click Admin", "type spawn", "screen", "click spawn_object", "click Choose",
                "click <spawn>", "type Wo", "click Wood", "click <Wood>", "type Wood amount=2", "click Run", "screen", "click Close");
            // Listed with its group; the search that hides the picked command keeps it picked.
            Assert.Contains("[spawn_object] Objects", shown);
            // The typed search spawn hides commands whose names do not match, such as playerlist.
            Assert.DoesNotContain("[playerlist]", shown);
            Assert.DoesNotContain("no button", shown);
            Assert.Contains("<Wood amount=2>", shown);
            Assert.Contains("Spawned objects: 2.", shown);
            // The amount option yields exactly two new drops in the world.
            Assert.Equal(2, ItemDrop.s_instances.Count - drops);
            Tidy(drops, Character.GetAllCharacters().Count);
        }

        [Fact]
        public void CheatMarksPageClearsTheMarksOfGivenItems()
        {
            // With all three unmarked settings off, the given Wood keeps its cheat mark for the
            // check below.
            Set("unmarked.carried", false);
            Set("unmarked.world", false);
            Set("unmarked.report_only", false);
            Host.Run("key F6", "click Wood", "click Give");
            Assert.Contains(Player.m_localPlayer.GetInventory().GetAllItems(), item => item.m_cheated);
            // Clicking the toggle after the capture turns unmarked.carried on and clears the
            // marks, so the captured screen still shows the box empty.
            string shown = Host.Run("click Cheat marks", "screen", "click Clear marks on carried items", "click Close");
            Set("unmarked.carried", false);
            Assert.Contains("[ ] Clear marks on carried items", shown);
            // Any positive item count passes, since other carried items may be marked too, while
            // no world objects may be.
            Assert.Matches(@"Cheat marks: [1-9]\d* items, 0 objects\.", shown);
            Assert.DoesNotContain(Player.m_localPlayer.GetInventory().GetAllItems(), item => item.m_cheated);
            Tidy(ItemDrop.s_instances.Count, Character.GetAllCharacters().Count);
        }

        [Fact]
        public void APlainClientIsRefusedAndAChangedPlayerClosesTheWindow()
        {
            // The window is opened first so the player change below happens while it is showing.
            Host.Run("key F6");
            Player ann = Player.m_localPlayer;
            GameObject bob = new GameObject("Bob");
            // Replacing the local player with a new one must close the window on the next empty
            // run.
            Player.m_localPlayer = bob.AddComponent<Player>();
            string closed;
            // finally restores the original player and destroys the temporary object even if Run
            // throws.
            try { closed = Host.Run("", "screen"); }
            finally { Player.m_localPlayer = ann; Object.Destroy(bob); }
            Assert.DoesNotContain("[Cheat marks]", closed);
            // A client that is neither host nor admin edits none of the window's settings.
            ZNet.instance.m_server = false;
            string refused;
            try { refused = Host.Run("key F6", "screen"); }
            finally { ZNet.instance.m_server = true; }
            Assert.Contains("Action unavailable.", refused);
            Assert.DoesNotContain("[Cheat marks]", refused);
        }

        [Fact]
        public void ItemAmountRules()
        {
            // EditedAmount clamps to 1..1000 and keeps the previous amount, 7 here, when the text
            // does not parse.
            Assert.Equal(1, CheatsWindowRules.EditedAmount("-5", 7));
            Assert.Equal(7, CheatsWindowRules.EditedAmount("x", 7));
            Assert.Equal(1000, CheatsWindowRules.EditedAmount("5000", 7));
            // A step from 1 with these inputs gives 11, while a step of -1 from 1 stays at the
            // floor of 1.
            Assert.Equal(11, CheatsWindowRules.StepAmount(1, 3, true));
            Assert.Equal(1, CheatsWindowRules.StepAmount(1, -1, false));
            // TryAmount refuses an explicit sign and anything above 1000, while 1000 itself
            // passes.
            Assert.False(CheatsWindowRules.TryAmount("+5", out _));
            Assert.False(CheatsWindowRules.TryAmount("1001", out _));
            Assert.True(CheatsWindowRules.TryAmount("1000", out int amount) && amount == 1000);
            // A new selection keeps the amount but not more than one stack.
            Assert.Equal(20, CheatsWindowRules.AmountForSelection(100, 20));
            // A stack size of 0 still allows an amount of 1.
            Assert.Equal(1, CheatsWindowRules.AmountForSelection(100, 0));
            // StackAmount maps 1 to 0 and caps 5000 at 1000.
            Assert.Equal(0, CheatsWindowRules.StackAmount(1));
            Assert.Equal(1000, CheatsWindowRules.StackAmount(5000));
            // The second value caps the first, and a cap of 0 gives 1.
            Assert.Equal(3, CheatsWindowRules.Quality(9, 3));
            Assert.Equal(1, CheatsWindowRules.Quality(9, 0));
        }

        [Fact]
        public void ItemCatalogAndDeliveryRules()
        {
            // The search text is trimmed and matched without case, so " wo " finds Wood.
            Assert.True(CheatsWindowRules.Visible("Wood", "Wood", false, false, true, false, " wo "));
            // With the fifth argument false the item stays hidden even when the boss toggle is on.
            Assert.False(CheatsWindowRules.Visible("Wood", "Wood", false, false, false, true, ""));
            // Display names still holding a $ key or wrapped in brackets are hidden, as is a
            // prefab named with cheat.
            Assert.False(CheatsWindowRules.Visible("Wood", "$item_wood", false, false, true, true, ""));
            Assert.False(CheatsWindowRules.Visible("Wood", "[Wood]", false, false, true, true, ""));
            Assert.False(CheatsWindowRules.Visible("swordcheat", "Sword", false, false, true, true, ""));
            // Boss drops, boss trophies and quest items only with the boss toggle on.
            Assert.False(CheatsWindowRules.Visible("CryptKey", "Key", false, false, true, false, ""));
            Assert.True(CheatsWindowRules.Visible("CryptKey", "Key", false, false, true, true, ""));
            // For the trophy the third argument alone decides here: true hides it, false shows it.
            Assert.False(CheatsWindowRules.Visible("TrophyEikthyr", "Trophy", true, false, true, false, ""));
            Assert.True(CheatsWindowRules.Visible("TrophyEikthyr", "Trophy", false, false, true, false, ""));
            // A true fourth argument hides Map.
            Assert.False(CheatsWindowRules.Visible("Map", "Map", false, true, true, false, ""));
            // UniquePrefabs keeps one entry per key from the selector.
            Assert.Equal(new[] { "a" }, CheatsWindowRules.UniquePrefabs(new[] { "a", "a" }, name => name));
            // SharedNames drops names that repeat without case, keeping the first spelling.
            Assert.Equal(new[] { "Wood" }, CheatsWindowRules.SharedNames(new[] { "Wood", "wood", "Stone" }).ToArray());

            var gave = new System.Collections.Generic.List<int>();
            var dropped = new System.Collections.Generic.List<int>();
            // 120 in stacks of 50; the last stack leaves 5 that do not fit.
            Assert.Equal(115, CheatsWindowRules.Deliver(120, 50, chunk => { gave.Add(chunk); return chunk == 20 ? 5 : 0; }, dropped.Add));
            // Chunks never exceed the stack size: 50, 50, then the remaining 20.
            Assert.Equal(new[] { 50, 50, 20 }, gave);
            Assert.Equal(new[] { 5 }, dropped);
            // With no give callback all 120 go to drop in the same chunks, and 0 is reported as
            // given.
            Assert.Equal(0, CheatsWindowRules.Deliver(120, 50, null, dropped.Add));
            Assert.Equal(new[] { 5, 50, 50, 20 }, dropped);
            // An amount above 1000 gives nothing and returns 0.
            Assert.Equal(0, CheatsWindowRules.Deliver(1001, 50, _ => 0, dropped.Add));
        }

        [Fact]
        public void CreatureSpawnRulesBoundListAndRequest()
        {
            // The search is trimmed and case-insensitive, so " bo" finds Boar.
            Assert.True(CreatureSpawnRules.Visible("Boar", true, false, " bo"));
            // A true third argument hides the creature whatever the search.
            Assert.False(CreatureSpawnRules.Visible("Boar", true, true, ""));
            Assert.False(CreatureSpawnRules.Visible("$enemy_boar", true, false, ""));
            Assert.False(CreatureSpawnRules.Visible("[Boar]", true, false, ""));
            // The prefab is added in brackets when its display name repeats without case (Boar,
            // boar), and a unique name such as Neck stands alone.
            Assert.Equal(new[] { "Boar (Boar)", "boar (Boar2)", "Neck" },
                CreatureSpawnRules.Labels(new[] { ("Boar", "Boar"), ("boar", "Boar2"), ("Neck", "Neck") }));
            // MaxStars is 2 when the first flag is off and at least 2 when it is on, capped at 8.
            Assert.Equal(2, CreatureSpawnRules.MaxStars(false, 6));
            Assert.Equal(2, CreatureSpawnRules.MaxStars(true, 1));
            Assert.Equal(8, CreatureSpawnRules.MaxStars(true, 20));

            // With the second flag off no request is made.
            Assert.False(CreatureSpawnRules.TryRequest(true, false, 1, 0, false, 0, out _, out _));
            // The amount 50 is capped at 10, and 5 stars become level 3, matching MaxStars(false,
            // 8) = 2 stars plus one.
            Assert.True(CreatureSpawnRules.TryRequest(true, true, 50, 5, false, 8, out int amount, out int level));
            Assert.Equal((10, 3), (amount, level));
            // A zero amount and negative stars fall back to amount 1 and level 1.
            Assert.True(CreatureSpawnRules.TryRequest(true, true, 0, -2, true, 5, out amount, out level));
            Assert.Equal((1, 1), (amount, level));
            // With the flag on and a limit of 5, 4 stars give level 5.
            Assert.True(CreatureSpawnRules.TryRequest(true, true, 3, 4, true, 5, out amount, out level));
            Assert.Equal((3, 5), (amount, level));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using CyriBex.Core;
using Xunit;

// The framework and the stand-ins keep their state in statics (settings, keys, ledger, input).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyriBex.Tests
{
    public class CoreTests
    {
        [Fact]
        public void ToggleChangesIsSavedAndReadBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "cyribex-core-" + Guid.NewGuid().ToString("N") + ".cfg");
            Settings.Bind(new ConfigFile(path, true));
            Setting<bool> toggle = Settings.Page("coretest", "Core test").Toggle("core_toggle", "Test toggle", false, SettingPolicy.Host);
            int changed = 0, any = 0;
            toggle.Changed += () => changed++;
            Action counted = () => any++;
            Settings.AnyChanged += counted;
            Assert.True(toggle.TrySetLocal(true, out _));
            Settings.AnyChanged -= counted;
            Assert.True(toggle.Value);
            Assert.Equal(1, changed);
            Assert.Equal(1, any);
            Assert.Same(toggle, Settings.Find("coretest.core_toggle"));
            Assert.True(new ConfigFile(path, true).Bind("Settings", "core_toggle", false, "").Value);
            File.Delete(path);
        }

        [Fact]
        public void LockedSettingRefusesChange()
        {
            Setting<string> text = Settings.Page("coretest", "Core test").Text("core_locked", "Locked", "a", SettingPolicy.Locked);
            Assert.False(text.TrySetLocal("b", out string reason));
            Assert.NotNull(reason);
            Assert.Equal("a", text.Value);
        }

        [Fact]
        public void SliderKeepsToRangeAndStep()
        {
            Setting<float> slider = Settings.Page("coretest", "Core test").Slider("core_slider", "Slider", 10f, 5f, 50f, 5f, SettingPolicy.Host);
            Assert.True(slider.TrySetLocal(23f, out _));
            Assert.Equal(25f, slider.Value);
            Assert.True(slider.TrySetLocal(80f, out _));
            Assert.Equal(50f, slider.Value);
        }

        [Fact]
        public void LedgerResetRunsEachEntryOnce()
        {
            int ran = 0;
            Ledger.Add("core test", () => ran++);
            Ledger.Add("core test failing", () => throw new InvalidOperationException());
            Ledger.Add("core test after", () => ran += 10);
            Ledger.Reset();
            Assert.Equal(11, ran);
            Ledger.Reset();
            Assert.Equal(11, ran);
            // The reset also ended the example host's modules, if it runs; its next frame starts them again.
            Host.Run("");
        }

        [Theory]
        [InlineData(SettingPolicy.Locked, true, true, false)]
        [InlineData(SettingPolicy.Local, false, false, true)]
        [InlineData(SettingPolicy.Host, false, true, false)]
        [InlineData(SettingPolicy.Host, true, false, true)]
        [InlineData(SettingPolicy.Server, false, true, false)]
        [InlineData(SettingPolicy.RestartRequired | SettingPolicy.ServerAuthoritative, false, true, false)]
        [InlineData(SettingPolicy.Admin, false, true, true)]
        [InlineData(SettingPolicy.Admin, false, false, false)]
        [InlineData(SettingPolicy.ServerOverride, true, false, true)]
        [InlineData(SettingPolicy.Fresh, false, true, true)]
        [InlineData(SettingPolicy.Fresh, false, false, false)]
        public void PolicyDecidesWhoEdits(SettingPolicy policy, bool host, bool admin, bool editable)
        {
            Assert.Equal(editable, SettingRules.Editable(policy, host, admin));
        }

        [Fact]
        public void TipsFollowPolicy()
        {
            Assert.Equal("Only the host can change this.\nThe server's value applies.\nTakes effect after a restart.",
                SettingTips.For(SettingPolicy.RestartRequired | SettingPolicy.ServerAuthoritative));
            Assert.Equal("Only the host or an admin can change this.\nBack to its default in every new game.",
                SettingTips.For(SettingPolicy.Fresh));
            Assert.Equal("", SettingTips.For(SettingPolicy.Local));
        }

        [Fact]
        public void PrefabListSplitsAndIgnoresCase()
        {
            HashSet<string> names = PrefabListRules.Parse(" Wood, stone;Resin\tWood ");
            Assert.Equal(3, names.Count);
            Assert.Contains("wood", names);
            Assert.Contains("STONE", names);
            Assert.Contains("resin", names);
            Assert.Empty(PrefabListRules.Parse(null));
            Assert.Empty(PrefabListRules.Parse(" ,; "));
        }

        [Fact]
        public void BookSearchNeedsEveryWord()
        {
            BookEntry entry = new BookEntry { Id = "damage", Name = "Keen", Detail = "+5-15% damage" };
            Assert.True(CompendiumBookRules.Matches(entry, ""));
            Assert.True(CompendiumBookRules.Matches(entry, "KEEN"));
            Assert.True(CompendiumBookRules.Matches(entry, "keen damage"));
            Assert.False(CompendiumBookRules.Matches(entry, "keen block"));
            Assert.False(CompendiumBookRules.Matches(null, ""));
        }

        [Fact]
        public void GearRollChecksAndFillsSlots()
        {
            var known = new List<(string Id, int Min, int Max)> { ("a", 1, 3), ("b", 5, 9), ("c", 2, 2) };
            Random random = new Random(1);
            Assert.Null(GearRules.Roll(0, 2, new string[1], false, known, random));
            Assert.Null(GearRules.Roll(1, 2, new[] { "a", "x" }, false, known, random));
            Assert.Null(GearRules.Roll(1, 2, new[] { "a", "a" }, false, known, random));
            Assert.Equal("1:b=9,a=3", GearRules.Roll(1, 2, new[] { "b", "a" }, true, known, random));
            string filled = GearRules.Roll(2, 3, new[] { null, "c", null }, true, known, random);
            Assert.Equal(new[] { "a=3", "b=9", "c=2" }, filled.Substring(2).Split(',').OrderBy(part => part));
            Assert.Null(GearRules.Roll(3, 4, new string[4], false, known, random));
        }
    }
}

/*
 * Checks two pure rules: which setting policy lets a player edit, and how the book search matches
 * an entry. Both are static and need no host.
 */
using CyriBex.Core;
using Xunit;

// The framework and the stand-ins keep their state in statics (settings, keys, ledger, input).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyriBex.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Locked blocks even a host admin; Local lets anyone edit; Host refuses a non-host admin;
        /// Admin accepts a non-host admin.
        /// </summary>
        [Theory]
        [InlineData(SettingPolicy.Locked, true, true, false)]
        [InlineData(SettingPolicy.Local, false, false, true)]
        [InlineData(SettingPolicy.Host, false, true, false)]
        [InlineData(SettingPolicy.Admin, false, true, true)]
        public void PolicyDecidesWhoEdits(SettingPolicy policy, bool host, bool admin, bool editable)
        {
            Assert.Equal(editable, SettingRules.Editable(policy, host, admin));
        }

        [Fact]
        public void BookSearchNeedsEveryWord()
        {
            // Every word of the query must appear in some field, ignoring case; an empty query
            // matches any entry, and a null entry never matches.
            BookEntry entry = new BookEntry { Id = "damage", Name = "Keen", Detail = "+5-15% damage" };
            Assert.True(CompendiumBookRules.Matches(entry, ""));
            Assert.True(CompendiumBookRules.Matches(entry, "KEEN"));
            Assert.True(CompendiumBookRules.Matches(entry, "keen damage"));
            Assert.False(CompendiumBookRules.Matches(entry, "keen block"));
            Assert.False(CompendiumBookRules.Matches(null, ""));
        }
    }
}

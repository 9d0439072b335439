/*
 * Checks the static parsing rules behind admin commands: on/off words, x,z[,y] positions, player
 * name patterns, and the AdminArgs readers for numbers, lists and ranges. Each test passes literal
 * strings straight to the rules and asserts the parsed values, so the example host is never
 * started.
 */
using CyriBex.Cheats;
using CyriBex.Core;
using Xunit;

namespace CyriBex.Tests
{
    public class AdminTests
    {
        /// <summary>
        /// Splits on single spaces only, so "amount=x scale=7.5" gives two tokens; bareKeys goes to
        /// AdminArgs unchanged.
        /// </summary>
        private static AdminArgs Args(string line, params string[] bareKeys)
            => new AdminArgs(line.Split(' '), bareKeys);

        [Fact]
        public void SwitchWords()
        {
            // Word case does not matter, "0" reads as off, and an empty word also succeeds as off;
            // in these cases the second argument does not decide the result.
            Assert.True(AdminRules.TrySwitch("ON", false, out bool value) && value);
            Assert.True(AdminRules.TrySwitch("0", true, out value) && !value);
            Assert.True(AdminRules.TrySwitch("", true, out value) && !value);
            // An unknown word fails rather than falling back to the second argument.
            Assert.False(AdminRules.TrySwitch("maybe", false, out _));
        }

        [Fact]
        public void PositionsAreXZThenHeight()
        {
            // The first two numbers are x and z, and an optional third is the height; hasY reports
            // whether it was given.
            Assert.True(AdminRules.TryPoint("100,-200", out float x, out float z, out _, out bool hasY));
            Assert.Equal((100f, -200f, false), (x, z, hasY));
            Assert.True(AdminRules.TryPoint("1,2,3", out x, out z, out float y, out hasY));
            Assert.Equal((1f, 2f, 3f, true), (x, z, y, hasY));
            // One number, four numbers or a non-number all fail.
            Assert.False(AdminRules.TryPoint("5", out _, out _, out _, out _));
            Assert.False(AdminRules.TryPoint("1,2,3,4", out _, out _, out _, out _));
            Assert.False(AdminRules.TryPoint("1,north", out _, out _, out _, out _));
        }

        [Fact]
        public void PlayerNamePatterns()
        {
            string[] names = { "Ann", "Annika", "Bob" };
            // "ann" returns only the exact name even though Annika contains it, while "nik" has no
            // exact match and finds Annika by containment; matching ignores case.
            Assert.Equal(new[] { 0 }, AdminRules.Find(names, "ann"));
            Assert.Equal(new[] { 0, 1 }, AdminRules.Find(names, "Ann*"));
            Assert.Equal(new[] { 1 }, AdminRules.Find(names, "nik"));
            // A leading star anchors at the end of the name, and no name ends in "nik".
            Assert.Empty(AdminRules.Find(names, "*nik"));
            Assert.Equal(new[] { 0, 1, 2 }, AdminRules.Find(names, "*"));
        }

        [Fact]
        public void NumbersListsAndRanges()
        {
            // A comma list is not a single number.
            Assert.False(AdminArgs.TryNumber("1,5", out _));
            AdminArgs bad = Args("amount=x scale=7.5");
            // When a value does not parse, Float returns the given fallback, while TryFloat
            // reports the failure.
            Assert.Equal((1f, 7.5f), (bad.Float("amount", 1f), bad.Float("scale", 1f)));
            Assert.False(Args("amount=x").TryFloat("amount", out _));

            float[] values = { 2f, 0f, float.NaN };
            // The array's length of three caps the list, so four items fail.
            Assert.True(AdminArgs.TryNumbers("5,,1", values));
            Assert.Equal(new[] { 5f, 0f, 1f }, values);
            Assert.False(AdminArgs.TryNumbers("1,2,3,4", values));
            Assert.False(AdminArgs.TryNumbers("1,x", values));
            Assert.False(AdminArgs.TryNumbers(null, values));

            Assert.True(AdminArgs.TryRange("2-5", out float low, out float high));
            Assert.Equal((2f, 5f), (low, high));
            // A dash after a number separates the ends, so "-5--2" reads as -5 to -2; a comma also
            // separates, and a single number gives equal ends.
            Assert.True(AdminArgs.TryRange("-5--2", out low, out high));
            Assert.Equal((-5f, -2f), (low, high));
            Assert.True(AdminArgs.TryRange("1,3", out low, out high));
            Assert.Equal((1f, 3f), (low, high));
            Assert.True(AdminArgs.TryRange("4", out low, out high));
            Assert.Equal((4f, 4f), (low, high));
            Assert.False(AdminArgs.TryRange("a-b", out _, out _));
        }
    }
}

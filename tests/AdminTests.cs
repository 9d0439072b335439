using System.Collections.Generic;
using CyriBex.Cheats;
using CyriBex.Core;
using Xunit;

namespace CyriBex.Tests
{
    public class AdminTests
    {
        private static AdminArgs Args(string line, params string[] bareKeys)
            => new AdminArgs(line.Split(' '), bareKeys);

        [Fact]
        public void ConsoleLineIsParsedAndRunInSequence()
        {
            AdminCommands.Add("test_words", "Test", "[words]", AdminSide.ClientLocal,
                call => string.Join("|", call.Args.Words) + " n=" + call.Args.Get("n") + " flag=" + call.Args.Has("flag"), null, new[] { "flag" });
            List<string> shown = new List<string>();
            AdminCommands.Run("test_words a flag n=2 b; test_words c", shown.Add);
            Assert.Equal(new[] { "a|b n=2 flag=True", "c n= flag=False" }, shown);
            Assert.True(Terminal.commands.ContainsKey("test_words"));
        }

        [Fact]
        public void SwitchWords()
        {
            Assert.True(AdminRules.TrySwitch("ON", false, out bool value) && value);
            Assert.True(AdminRules.TrySwitch("0", true, out value) && !value);
            Assert.True(AdminRules.TrySwitch("", true, out value) && !value);
            Assert.False(AdminRules.TrySwitch("maybe", false, out _));
        }

        [Fact]
        public void PositionsAreXZThenHeight()
        {
            Assert.True(AdminRules.TryPoint("100,-200", out float x, out float z, out _, out bool hasY));
            Assert.Equal((100f, -200f, false), (x, z, hasY));
            Assert.True(AdminRules.TryPoint("1,2,3", out x, out z, out float y, out hasY));
            Assert.Equal((1f, 2f, 3f, true), (x, z, y, hasY));
            Assert.False(AdminRules.TryPoint("5", out _, out _, out _, out _));
            Assert.False(AdminRules.TryPoint("1,2,3,4", out _, out _, out _, out _));
            Assert.False(AdminRules.TryPoint("1,north", out _, out _, out _, out _));
        }

        [Fact]
        public void PlayerNamePatterns()
        {
            string[] names = { "Ann", "Annika", "Bob" };
            Assert.Equal(new[] { 0 }, AdminRules.Find(names, "ann"));
            Assert.Equal(new[] { 0, 1 }, AdminRules.Find(names, "Ann*"));
            Assert.Equal(new[] { 1 }, AdminRules.Find(names, "nik"));
            Assert.Empty(AdminRules.Find(names, "*nik"));
            Assert.Equal(new[] { 0, 1, 2 }, AdminRules.Find(names, "*"));
        }

        [Fact]
        public void WordsOptionsAndBareKeys()
        {
            AdminArgs args = Args("Boar baby amount=3 level set=a set=b =5", "baby");
            Assert.Equal(new[] { "Boar", "level", "=5" }, args.Words);
            Assert.True(args.Has("BABY"));
            Assert.Equal("", args.Get("baby"));
            Assert.Equal("3", args.Get("amount"));
            Assert.Equal(new[] { "a", "b" }, args.All("set"));
            Assert.Equal("b", args.Get("set"));
            Assert.False(args.Has("level"));
            Assert.Null(args.Get("radius"));
            Assert.Equal("x", args.Get("radius", "x"));
            Assert.Null(args.Word(3));
            Assert.Empty(args.All("none"));
        }

        [Fact]
        public void NumbersListsAndRanges()
        {
            Assert.False(AdminArgs.TryNumber("1,5", out _));
            Assert.False(AdminArgs.TryNumber("ten", out _));
            Assert.False(AdminArgs.TryNumber(null, out _));
            AdminArgs bad = Args("amount=x scale=7.5");
            Assert.Equal((1f, 7.5f), (bad.Float("amount", 1f), bad.Float("scale", 1f)));
            Assert.False(Args("amount=x").TryFloat("amount", out _));

            float[] values = { 2f, 0f, float.NaN };
            Assert.True(AdminArgs.TryNumbers("5,,1", values));
            Assert.Equal(new[] { 5f, 0f, 1f }, values);
            Assert.False(AdminArgs.TryNumbers("1,2,3,4", values));
            Assert.False(AdminArgs.TryNumbers("1,x", values));
            Assert.False(AdminArgs.TryNumbers(null, values));

            Assert.True(AdminArgs.TryRange("2-5", out float low, out float high));
            Assert.Equal((2f, 5f), (low, high));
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

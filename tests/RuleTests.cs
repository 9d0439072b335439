using CyriBex.Cheats;
using Xunit;

namespace CyriBex.Tests
{
    public class RuleTests
    {
        [Fact]
        public void GodModeOnlyLimitsDrops()
        {
            Assert.Equal(50f, GodRules.Health(true, 80f, 30f, 50f));
            Assert.Equal(90f, GodRules.Health(true, 80f, 90f, 50f));
            Assert.Equal(30f, GodRules.Health(true, 80f, 30f, 50f, loading: true));
            Assert.Equal(30f, GodRules.Health(false, 80f, 30f));
        }

        [Fact]
        public void HeldItemLosesOnlyItsCheatMark()
        {
            var package = new ZPackage();
            package.Write("Wood".GetStableHashCode()); package.Write(7); package.Write(100f); package.Write(1); package.Write(0); package.Write("Ann");
            byte[] blob = package.GetArray();
            byte[] marked = new byte[blob.Length + 1];
            blob.CopyTo(marked, 0);
            marked[blob.Length] = 3;
            byte[] cleared = MarkZdo.HeldUnmarked(marked);
            Assert.True(MarkZdo.ReadHeld(cleared, out int prefab, out ItemDrop.ItemData item));
            Assert.False(item.m_cheated);
            Assert.Equal(2, cleared[^1]);
            Assert.Equal(7, item.m_stack);
            Assert.Null(MarkZdo.HeldUnmarked(cleared));
            // A blob with bytes after the item is refused.
            Assert.False(MarkZdo.ReadHeld([.. marked, 0], out _, out _));
        }
    }
}

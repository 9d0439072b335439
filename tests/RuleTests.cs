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
    }
}

using Xunit;

namespace CyriBex.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginStartsWithItsCommandsAndSettingsPage()
        {
            string help = Host.Run("help");
            Assert.Contains("spawn_object", help);
            Assert.Contains("playerlist", help);
            Assert.NotNull(CyriBex.Core.Settings.Find("cheats.safe_stamina"));
        }
    }
}

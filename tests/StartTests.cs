/*
 * Presses F7, clicks the Safe stamina toggle and expects the screen to show Safe radius and the
 * bound boolean setting to flip; a second click restores it before closing.
 */
using CyriBex.Core;
using Xunit;

namespace CyriBex.Tests
{
    public class StartTests
    {
        [Fact]
        public void SettingsKeyOpensTheWindowWhereAToggleChangesItsSetting()
        {
            Host.Run();
            var setting = (Setting<bool>)Settings.Find("cheats.safe_stamina");
            bool before = setting.Value;
            string screen = Host.Run("key F7", "click Safe stamina", "screen");
            Assert.Contains("Safe radius", screen);
            Assert.Equal(!before, setting.Value);
            Host.Run("click Safe stamina", "click Close");
        }
    }
}

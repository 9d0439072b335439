/*
 * Drives the cheat host through text commands and simulated keys and clicks, then checks game
 * state and the text each run returns. Each test moves the local player to its own distant spot,
 * so objects it spawns stay apart from other tests, and goes back to the origin at the end. Tests
 * that change wind, the boat or creatures restore or remove them before leaving.
 */
using System.Linq;
using CyriBex.Cheats;
using UnityEngine;
using Xunit;

namespace CyriBex.Tests
{
    /// <summary>The stand-in world: the boat and the wind, creatures that take notice, Bob's host id, saved positions, a second weather, the settings fields.</summary>
    public class WorldFlowTests
    {
        private static Player Ann => Player.m_localPlayer;

        /// <summary>Puts Ann at the spot facing north.</summary>
        private static void At(float x, float z)
        {
            // The goto command takes only x and z; resetting the rotation afterwards makes later
            // forward movement point along +z.
            Host.Run($"goto {x},{z}");
            Ann.transform.rotation = Quaternion.identity;
        }

        [Fact]
        public void BoatWindDrivesTheSteeredBoatForwardIntoAHeadwind()
        {
            string wind = Host.Run("wind");
            // Running 30 empty steps before reading the wind again must give a different value, so
            // the wind is known to change as steps pass.
            Assert.NotEqual(wind, Host.Run(Enumerable.Repeat("", 30).Append("wind").ToArray()));

            Ship boat = Object.FindObjectsOfType<Ship>().First(ship => ship.name == "Boat");
            Vector3 home = boat.transform.position;
            At(0f, 3000f);
            // Wind toward -z blows against a boat moving to +z.
            EnvMan.instance.m_windDir = new Vector3(0f, 0f, -1f);
            Host.Run("key E", "");
            Assert.Same(boat, Ann.GetControlledShip());
            // Compared to two decimal places, this shows that boarding alone leaves the boat in
            // place.
            Assert.Equal(home.z, boat.transform.position.z, 2);
            // With the wind option switched on and two empty steps run, the boat must gain more
            // than 0.5 units of z despite the headwind.
            Host.Run("key F7", "click Wind behind the boat", "click Close", "", "");
            Assert.True(boat.transform.position.z > home.z + 0.5f);
            // The same clicks switch the option back off, and E leaves the boat.
            Host.Run("key F7", "click Wind behind the boat", "click Close", "key E");
            Assert.Null(Ann.GetControlledShip());
            boat.transform.position = home;
            EnvMan.instance.m_windDir = Vector3.forward;
            At(0f, 0f);
        }

        [Fact]
        public void CalmSettlesNearCreaturesAndLeavesFarOnes()
        {
            At(5000f, 0f);
            Host.Run("spawn_object Boar", "spawn_object Greydwarf hunt=1 pos=40,0");
            // Filtering on x 5000 keeps only the creatures spawned here, and the assertions rely
            // on the boar being at index 0 and the hunting greydwarf at index 1.
            BaseAI[] ais = BaseAI.GetAllInstances().Where(ai => ai.transform.position.x == 5000f).OrderBy(ai => ai.transform.position.z).ToArray();
            Assert.True(ais[0].IsAlerted() && ais[1].IsAggravated() && ais[1].HuntPlayer());
            Assert.Contains("Calmed creatures: 1.", Host.Run("calm"));
            Assert.False(ais[0].IsAlerted() || ais[0].IsAggravated());
            // The greydwarf, spawned further out, must keep both aggravation and hunting after
            // calm.
            Assert.True(ais[1].IsAggravated() && ais[1].HuntPlayer());
            Host.Run("object remove radius=50");
            At(0f, 0f);
        }

        [Fact]
        public void BobIsNamedByHisHostId()
        {
            // Every command names the other player by the numeric host id, and the output must
            // show his name and report exactly one target for each command.
            string shown = Host.Run("playerlist", "pos 76561190000000002", "message Ann, hi", "dmg 76561190000000002 5", "tp 76561190000000002 40,-40,30");
            Assert.Contains("Bob / 76561190000000002 (x 40, z -40, y 30)", shown);
            Assert.Contains("Bob: x 40, z -40, y 30", shown);
            Assert.Contains("Message sent to 1.", shown);
            Assert.Contains("Damaged 1 players.", shown);
            Assert.Contains("Teleported 1 players", shown);
        }

        [Fact]
        public void FindReportsWherePullPutTheItem()
        {
            At(6000f, 0f);
            // The coins are spawned 10 units out and pull 15 must bring them within 2 units of the
            // player, and find must then report that exact point.
            Host.Run("spawn_object Coins pos=10,0", "pull 15");
            Vector3 at = ItemDrop.s_instances.First(drop => Vector3.Distance(drop.transform.position, Ann.transform.position) < 2f).transform.position;
            Assert.Contains("Coins: " + AdminRules.Point(at.x, at.y, at.z), Host.Run("find Coins 1"));
            Host.Run("object remove radius=5");
            At(0f, 0f);
        }

        [Fact]
        public void AWeatherChosenOnTheWorldPageIsTheCurrentOne()
        {
            string shown = Host.Run("key F7", "click World controls", "click Close", "key F6", "click World", "click Clear", "click Rain",
                "click Apply now #2", "env", "click Back to natural #2", "env", "click Close", "key F7", "click World controls", "click Close");
            Assert.Contains("Weather: Rain\nWorld change applied.\nWeather: Clear", shown);
        }

        [Fact]
        public void SettingsFieldsShowTheHeldValueAndLockWithTheirSetting()
        {
            // Typing abc into the field showing 5 must be rejected while the field still shows 5,
            // and an empty field shows (off) like its setting.
            string shown = Host.Run("key F7", "click <5>", "type abc", "screen", "click Close");
            Assert.Contains("[Build range] (off) Not a valid value.\n            <5>\n", shown);
            Assert.Contains("[Blocked world keys] (off)\n            <> (off)\n", shown);
        }
    }
}

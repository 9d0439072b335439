/*
 * Plays the player's keys frame by frame through the example host, first with the module setting
 * off and then on, and compares stamina, eitr, ammo, distance or rock health. Away wraps each
 * test: it moves Ann to an empty spot with full stamina and the given items, then restores her and
 * clears the spot, even when an assertion fails. Settings go through ModuleTests.Set, which
 * prefixes "cheats.".
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CyriBex.Tests
{
    /// <summary>The player's keys in the host's frames, with the settings that change what they cost or do.</summary>
    public class PlayerFrameTests
    {
        /// <summary>
        /// A spot far from the host's fixtures, so only what a test spawns is near it.
        /// </summary>
        private static readonly Vector3 Spot = new Vector3(-700f, 0f, 700f);

        /// <summary>Ann at a spot with nothing near, given the items; afterwards back home, rested, and with what she
        /// was given and what the spot gained taken away.</summary>
        private static void Away(Action<Player> body, params string[] items)
        {
            Host.Run();
            Player ann = Player.m_localPlayer;
            Vector3 home = ann.transform.position;
            ann.transform.position = Spot;
            // Full stamina at the start makes each cost measurable against the maximum.
            ann.m_stamina = ann.m_maxStamina;
            // Each listed item is added as a stack of 5, which is how the arrows reach 4 after one
            // shot.
            foreach (string item in items) ann.GetInventory().AddItem(ZNetScene.instance.GetPrefab(item), 5);
            try { body(ann); }
            finally
            {
                ann.transform.position = home;
                ann.m_stamina = ann.m_maxStamina;
                ann.m_eitr = ann.m_maxEitr;
                // The copy lets items be removed while looping; unequipping first stops equipped
                // gear from staying in use.
                foreach (ItemDrop.ItemData item in ann.GetInventory().GetAllItems().ToArray()) { ann.UnequipItem(item); ann.GetInventory().RemoveItem(item); }
                // Removes everything the test created within 20 units of the spot, such as spawned
                // creatures and dropped items.
                foreach (ZNetView near in UnityEngine.Object.FindObjectsOfType<ZNetView>().Where(view => Vector3.Distance(view.transform.position, Spot) < 20f))
                    ZNetScene.instance.Destroy(near.gameObject);
            }
        }

        [Fact]
        public void SafeStaminaFreesTheKeysWithNoHostileNear()
        {
            Away(ann =>
            {
                Host.Run("key LeftShift", "key Space", "key LeftControl");
                float paid = ann.m_stamina;
                // Sprint, jump and crouch with nothing hostile near cost more than 10 stamina in
                // total.
                Assert.True(paid < 90f);
                ModuleTests.Set("safe_stamina", true);
                try
                {
                    Host.Run("key LeftShift", "key Space", "key LeftControl");
                    Assert.True(ann.m_stamina >= paid);
                    // One spawn line, 13 empty frames for the greydwarf to come near, then the
                    // jump, all in a single 15-line run.
                    Host.Run(new[] { "spawn_object Greydwarf" }.Concat(Enumerable.Repeat("", 13)).Append("key Space").ToArray());
                }
                finally { ModuleTests.Set("safe_stamina", false); }
                // With a hostile near, the jump costs stamina again even with safe stamina still
                // on.
                Assert.True(ann.m_stamina < paid - 5f);
            });
        }

        [Fact]
        public void UnlimitedStaminaEitrAndAmmoKeepTheValues()
        {
            Away(ann =>
            {
                // Alpha1 and Mouse0 shoot the bow and Alpha3 and Mouse0 cast the staff, each
                // followed by five frames to finish.
                string[] shots = { "key Alpha1", "key Mouse0", "", "", "", "", "", "key Alpha3", "key Mouse0", "", "", "", "", "" };
                ItemDrop.ItemData arrows = ann.GetInventory().GetAmmoItem("$ammo_arrows");
                Host.Run(shots);
                // Plain shots leave 95 stamina, 4 of 5 arrows and 30 eitr, the values the
                // unlimited run must keep.
                Assert.Equal((95f, 4, 30f), (ann.m_stamina, arrows.m_stack, ann.m_eitr));
                ModuleTests.Set("unlimited_stamina", true); ModuleTests.Set("unlimited_eitr", true); ModuleTests.Set("unlimited_ammo", true);
                try { Host.Run(shots); }
                finally { ModuleTests.Set("unlimited_stamina", false); ModuleTests.Set("unlimited_eitr", false); ModuleTests.Set("unlimited_ammo", false); }
                Assert.Contains("Health 100  Stamina 95  Eitr 30", Host.Run("screen"));
                // The arrows object was taken before shooting, so it is the same stack that must
                // still hold 4.
                Assert.Equal(4, arrows.m_stack);
            }, "Bow", "Arrow", "Staff");
        }

        [Fact]
        public void MovementSpeedMovesFurtherPerRunFrame()
        {
            Away(ann =>
            {
                // One sprint frame from the spot gives the plain distance along z.
                Host.Run("key LeftShift");
                float plain = ann.transform.position.z - Spot.z;
                ModuleTests.Set("movement_speed", 1.5f);
                try { Host.Run("key LeftShift"); }
                finally { ModuleTests.Set("movement_speed", 1f); }
                // The second frame starts where the first ended, so its own gain is measured past
                // plain; with plain 2, Ann ends at 2 + 3 = 5.
                Assert.Equal(plain * 1.5f, ann.transform.position.z - Spot.z - plain, 3);
            });
        }

        [Fact]
        public void VeinMiningBreaksTheConnectedPartsInOneHit()
        {
            Away(ann =>
            {
                GameObject vein = ZNetScene.instance.GetPrefab("CopperVein");
                // Negative area health is clamped to 0 so overkill still compares equal.
                float[] Health(GameObject hit) => hit.GetComponent<MineRock5>().m_hitAreas.Select(area => Math.Max(0f, area.m_health)).ToArray();
                GameObject first = UnityEngine.Object.Instantiate(vein, Spot + new Vector3(0f, 0f, 1.5f), Quaternion.identity);
                Host.Run("key Alpha1", "key Mouse0", "", "", "");
                // A plain hit breaks only the struck part and leaves the other two at 40.
                Assert.Equal(new[] { 0f, 40f, 40f }, Health(first));
                ZNetScene.instance.Destroy(first);
                GameObject second = UnityEngine.Object.Instantiate(vein, Spot + new Vector3(0f, 0f, 1.5f), Quaternion.identity);
                ModuleTests.Set("vein_mining", true);
                try { Host.Run("", "", "", "key Mouse0", "", "", ""); }
                finally { ModuleTests.Set("vein_mining", false); }
                // With vein mining on, one hit leaves no part standing.
                Assert.Equal(new[] { 0f, 0f, 0f }, Health(second));
            }, "Pickaxe");
        }
    }
}

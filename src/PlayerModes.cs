/* The local player's carry weight and durability modes, as the flags strip shows them. */
namespace CyriBex.Cheats
{
    internal static class PlayerModes
    {
        internal static bool NoCarry => Player.m_localPlayer != null && Player.m_localPlayer.NoCarryWeightCheat();

        internal static bool NoDurability => Player.m_localPlayer != null && Player.m_localPlayer.NoDurabilityCheat();
    }
}

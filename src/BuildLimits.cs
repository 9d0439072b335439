/*
 * The meeting point of the build-limit code: BuildCheats sets Lifted (are limits off for this
 * player), and code that decides a piece's placement status itself registers in Decides, so
 * lifting the limits leaves that piece's status alone. BuildLimitRules says which statuses the
 * no-build-limits cheat lifts.
 */
using System;

namespace CyriBex.Cheats
{
    public static class BuildLimits
    {
        /// <summary>Whether build limits are lifted for a player; null when no one lifts them.</summary>
        public static Func<Player, bool> Lifted;

        /// <summary>Each registered check claims the pieces whose status it decides.</summary>
        public static event Func<Piece, bool> Decides;

        public static bool Decided(Piece piece)
        {
            if (piece == null || Decides == null) return false;
            foreach (Func<Piece, bool> decides in Decides.GetInvocationList())
                if (decides(piece)) return true;
            return false;
        }
    }

    public static class BuildLimitRules
    {
        /// <summary>
        /// Placement statuses that are limits of the piece itself: Invalid (1), MoreSpace (5),
        /// NoTeleportArea (6), ExtensionMissingStation (7), NeedCultivated (9) and NeedDirt (10).
        /// Valid, a ghost with no ray hit, a player in the way, wards and the location statuses
        /// (BuildCheatRules, build anywhere) are never lifted here.
        /// </summary>
        internal static readonly int[] LiftedStatus = { 1, 5, 6, 7, 9, 10 };

        public static bool Lifts(bool lifted, int status)
            => lifted && Array.IndexOf(LiftedStatus, status) >= 0;
    }
}

/*
 * The way back after a travel: Return takes the local player to the return point, which it then
 * drops, and Changed tells the window when a return point comes or goes.
 */
using System;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    internal static class PinTravel
    {
        private static Vector3? _returnPoint;

        internal static event Action Changed;

        internal static bool HasReturnPoint => _returnPoint.HasValue;

        internal static string Return()
        {
            Player player = Player.m_localPlayer;
            if (!_returnPoint.HasValue || !CheatsActions.Allowed)
                return Lang.T("cheats.no_return_point", "No return point.");
            player.TeleportTo(_returnPoint.Value, player.transform.rotation, true);
            _returnPoint = null;
            Changed?.Invoke();
            return Lang.T("cheats.returned", "Returned.");
        }
    }
}

/*
 * One admin command's change to the world, undone and redone as a whole: the objects it created,
 * removed or edited (each a step with its state before and after), the terrain patches it changed,
 * and the building materials it took. Kept in the cheats namespace beside the snapshots and
 * terrain steps it holds.
 */
using System.Collections.Generic;

namespace CyriBex.Cheats
{
    internal sealed class WorldChange
    {
        /// <summary>One object: its state before (null when it was created) and after (null when it
        /// was removed, taken from the live object at undo), and the id of the object that stands now.</summary>
        internal sealed class Step
        {
            internal ObjectSnap Before;
            internal ObjectSnap After;
            internal ZDOID Live;
        }

        internal readonly List<Step> Steps = new List<Step>();
        internal readonly List<AdminTerrain.Step> Terrain = new List<AdminTerrain.Step>();
        /// <summary>Materials taken from the player, by item prefab name.</summary>
        internal readonly Dictionary<string, int> Paid = new Dictionary<string, int>();

        internal void Created(ZNetView view) => Created(view.GetZDO());

        internal void Created(ZDO zdo) => Steps.Add(new Step { Live = zdo.m_uid });

        internal void Removed(ObjectSnap before) => Steps.Add(new Step { Before = before });

        /// <summary>The object as it was, and the object that now stands for it (null when none does).</summary>
        internal void Edited(ObjectSnap before, ZNetView after)
            => Steps.Add(new Step { Before = before, Live = after != null ? after.GetZDO().m_uid : default(ZDOID) });
    }
}

/*
 * The undo and redo commands and what the admin commands record for them. Record keeps each
 * command's WorldChange in a bounded history. Undo puts back every object's state before the
 * change (newest step first), writes back the terrain patches' earlier state and returns the
 * materials taken; redo does it all again the other way, taking the materials again. Own and
 * Destroy claim an object for this client first, as the server keeps what it does not give.
 */
using UnityEngine;

namespace CyriBex.Cheats
{
    internal static class AdminUndo
    {
        private static readonly UndoStack<WorldChange> History = new UndoStack<WorldChange>(AdminRules.MaxUndo);

        /// <summary>Keeps a change that did something; an empty one is dropped.</summary>
        internal static void Record(WorldChange change)
        {
            if (change.Steps.Count > 0 || change.Terrain.Count > 0) History.Push(change);
        }

        internal static void Reset() => History.Clear();

        /// <summary>Whether this client owns the object, after claiming it.</summary>
        internal static bool Own(ZNetView view)
        {
            if (view == null || !view.IsValid()) return false;
            view.ClaimOwnership();
            return view.IsOwner();
        }

        /// <summary>Removes the loaded object with the id, when this client may own it.</summary>
        internal static bool Destroy(ZDOID id)
        {
            GameObject instance = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(id) : null;
            if (instance == null || !Own(instance.GetComponent<ZNetView>())) return false;
            ZNetScene.instance.Destroy(instance);
            return true;
        }

        internal static string Undo(CyriBex.Core.AdminCall call)
        {
            if (!History.TryUndo(out WorldChange change)) return CyriBex.Core.Lang.T("cheats.admin_nothing_to_undo", "Nothing to undo.");
            string done = Apply(change, true);
            AdminObjects.Refund(change.Paid);
            return CyriBex.Core.Lang.T("cheats.admin_undone", "Undone: {0}", done);
        }

        internal static string Redo(CyriBex.Core.AdminCall call)
        {
            if (!History.TryRedo(out WorldChange change)) return CyriBex.Core.Lang.T("cheats.admin_nothing_to_redo", "Nothing to redo.");
            string missing = AdminObjects.CannotPay(change.Paid);
            if (missing != null)
            {
                // Back where it was, so it can be redone once the materials are there.
                History.TryUndo(out change);
                return missing;
            }
            string done = Apply(change, false);
            AdminObjects.Pay(change.Paid);
            return CyriBex.Core.Lang.T("cheats.admin_redone", "Redone: {0}", done);
        }

        /// <summary>Turns every step to its state before (undo) or after; returns the counts.</summary>
        private static string Apply(WorldChange change, bool undo)
        {
            int objects = 0, patches = 0;
            for (int i = 0; i < change.Steps.Count; i++)
                if (Swap(change.Steps[undo ? change.Steps.Count - 1 - i : i], undo)) objects++;
            foreach (AdminTerrain.Step step in change.Terrain)
                if (AdminTerrain.Restore(step, undo)) patches++;
            return CyriBex.Core.Lang.T("cheats.admin_change_counts", "objects {0} of {1}, terrain patches {2} of {3}.",
                objects, change.Steps.Count, patches, change.Terrain.Count);
        }

        /// <summary>Takes the standing object away, keeping its state for the other direction, and
        /// makes the state of this direction; false when the standing object cannot be removed.</summary>
        private static bool Swap(WorldChange.Step step, bool undo)
        {
            ZDO live = step.Live.IsNone() || ZDOMan.instance == null ? null : ZDOMan.instance.GetZDO(step.Live);
            if (live != null)
            {
                ObjectSnap now = ObjectSnap.Of(live);
                if (!Destroy(step.Live)) return false;
                if (undo) step.After = now; else step.Before = now;
            }
            ObjectSnap wanted = undo ? step.Before : step.After;
            ZNetView made = wanted != null ? wanted.Create() : null;
            step.Live = made != null ? made.GetZDO().m_uid : default(ZDOID);
            return true;
        }
    }
}

/*
 * The ledger of resets: each module adds what undoes its state, and the ledger runs them all once
 * when the world goes away (ZNet.OnDestroy; not the local player's, which the game also destroys
 * on death), so a module's Init starts clean in the next world. LedgerTrack puts a module's
 * Harmony patches in the ledger, so they are removed too.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace CyriBex.Core
{
    public static class Ledger
    {
        private static readonly List<KeyValuePair<string, Action>> Entries = new List<KeyValuePair<string, Action>>();
        private static Harmony _harmony;

        /// <summary>Adds a reset, run once at the next Reset; the name shows in a failure's log.</summary>
        public static void Add(string name, Action reset)
        {
            Entries.Add(new KeyValuePair<string, Action>(name, reset));
            if (_harmony != null) return;
            // The world's teardown runs the ledger; a game without the method leaves it to Reset.
            var teardown = AccessTools.Method(typeof(ZNet), "OnDestroy");
            _harmony = new Harmony("miteren.cyribex.core.ledger");
            if (teardown != null) _harmony.Patch(teardown, postfix: new HarmonyMethod(typeof(Ledger), nameof(Reset)));
        }

        /// <summary>Runs every reset added so far, in order, and forgets them; one that throws
        /// is logged and the rest still run.</summary>
        public static void Reset()
        {
            KeyValuePair<string, Action>[] entries = Entries.ToArray();
            Entries.Clear();
            foreach (KeyValuePair<string, Action> entry in entries)
            {
                try { entry.Value(); }
                catch (Exception exception) { MwLog.Warn("ledger entry " + entry.Key + " failed: " + exception); }
            }
        }
    }

    public static class LedgerTrack
    {
        /// <summary>Removes every patch of harmony when the ledger runs.</summary>
        public static void Patch(Harmony harmony, string name) => Ledger.Add(name, harmony.UnpatchSelf);
    }
}

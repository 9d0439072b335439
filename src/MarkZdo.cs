/*
 * Counts and fixes cheat-flagged, debug and impossible items saved on one ZDO: its inventory blob,
 * a single held item, ten numbered item slots, two extra page arrays reached through
 * InventoryPersistence, and the object's own cheat flags, all summed into a Tally. Process is the
 * entry point; with a MarkPass that neither clears nor takes it only counts, otherwise it clears
 * the cheat bit and removes items whose prefab is in the unwanted set. When the object is live in
 * the scene and the pass edits, the Container's in-memory inventory is edited (Memory); otherwise
 * the saved byte blobs are rewritten. All state is static, so a pass with a Deadline can stop
 * between slots (Pause) or between inventory items (Scan) and a later call with the same object,
 * array, unwanted set and flags carries on. Callers read Unfinished, StoppedWith, Deferred and
 * Retry after every call.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using CyriBex.Core;

namespace CyriBex.Cheats
{
    /// <summary>Finds cheated and debug items saved on world objects and fixes them.</summary>
    /// <remarks>Items are saved as ZDO values, not as world objects. This looks in every
    /// item slot a ZDO has and in the pages a container holds. It also looks at the flags
    /// that mark cheated objects. It removes unwanted items and clears the mark from
    /// anything that is kept. When a pass has a deadline, long scans pause between chunks.</remarks>
    public static class MarkZdo
    {
        /// <summary>The numbered item slots a ZDO can have.</summary>
        private const int Slots = 10;
        /// <summary>
        /// An inventory blob opens with a 4-byte version int and a 2-byte item count, so the header
        /// is 6 bytes and the count sits at byte 4; RoundRules.WithoutItems gets both to rebuild a
        /// blob.
        /// </summary>
        private const int InventoryHeader = 6;
        private const int InventoryCountAt = 4;
        /// <summary>
        /// ReadHeld reads no version from a page record and loads it with this fixed one.
        /// </summary>
        private const int HeldItemVersion = 110;

        /// <summary>The hashes of the numbered item slots, built once.</summary>
        private static int[] _slotHashes;
        /// <summary>
        /// Hashes of the "N_item" keys, which hold the prefab number of the item in slot N; filled
        /// lazily by SlotItemHash.
        /// </summary>
        private static int[] _slotItemHashes;

        /// <summary>The unwanted set of the pass, read by a delegate that cannot carry it.</summary>
        private static HashSet<int> _heldUnwanted;

        /// <summary>The two held page slots, hashed once.</summary>
        private static int _pageHash;
        /// <summary>
        /// Both stay zero until PageHashes runs; a zero _pageHash is how PageHashes knows to hash
        /// them.
        /// </summary>
        private static int _recoveryPageHash;

        /// <summary>What the scan is counting between chunks.</summary>
        private static byte[] _scanData;
        private static HashSet<int> _scanUnwanted;
        /// <summary>
        /// Compared against each new call; the array is matched by reference, so an equal but
        /// separate array starts a fresh scan.
        /// </summary>
        private static bool _scanFlag;
        /// <summary>
        /// Set only once Scan has read every item; Stored then hands that same array to Apply
        /// instead of reading it again.
        /// </summary>
        private static bool _scanDone;
        /// <summary>
        /// Index and byte offset of the next item to read; Scan resumes only when the index is
        /// above zero.
        /// </summary>
        private static int _scanIndex;
        private static int _scanPos;
        private static Tally _scanFound;

        /// <summary>The object the chunked slot pass last stopped on, so a later chunk can resume it.</summary>
        private static ZDO _slotZdo;
        /// <summary>
        /// The id and data revision stop a pause from resuming on an object that was replaced or
        /// has changed since.
        /// </summary>
        private static ZDOID _slotId;
        private static uint _slotRevision;
        private static MarkPass _slotPass;
        /// <summary>
        /// Slot to resume from; -1 means the pass stopped before the single held item.
        /// </summary>
        private static int _nextSlot;
        private static Tally _slotFound;

        /// <summary>What the object had already been counted as when the last chunk stopped.</summary>
        private static Tally _carried;

        /// <summary>The object an inventory pass writes back to.</summary>
        private static ZDO _storeZdo;

        /// <summary>
        /// The ObjectDB the Known cache was filled from; Lookup empties the cache when
        /// ObjectDB.instance is a different object.
        /// </summary>
        private static ObjectDB _knownFrom;

        /// <summary>Set when a chunk stopped early, with what that chunk had seen.</summary>
        public static bool Unfinished { get; private set; }
        /// <summary>
        /// Only the counts found since the current call began: the running total minus what was
        /// carried in when resuming.
        /// </summary>
        public static Tally StoppedWith { get; private set; }

        /// <summary>Set when a stack had to wait for its current contents to load.</summary>
        public static bool Deferred { get; private set; }

        /// <summary>Whether the stack that had to wait is worth trying again later.</summary>
        public static bool Retry { get; private set; }

        /// <summary>The ZDO value that holds an item, one per slot.</summary>
        /// <remarks>The keys are strings built at run time, not named
        /// fields, so they have to be hashed the way ZDO hashes them.</remarks>
        public static int SlotHash(int slot)
        {
            // Built on first use; the array is stored only once all ten hashes are in it. A slot
            // outside 0 to 9 throws an index error.
            if (_slotHashes is null)
            {
                int[] fresh = new int[Slots];
                for (int i = 0; i < Slots; i += 1)
                {
                    // For slot 3 the key is "3_itemData".
                    fresh[i] = (i + "_itemData").GetStableHashCode();
                }

                _slotHashes = fresh;
            }

            return _slotHashes[slot];
        }

        /// <summary>The number of the item in a slot, which is also cached.</summary>
        private static int SlotItemHash(int slot)
        {
            if (_slotItemHashes is null)
            {
                int[] fresh = new int[Slots];
                for (int i = 0; i < Slots; i += 1)
                {
                    // For slot 3 the key is "3_item", whose int value is the prefab number of that
                    // slot's item.
                    fresh[i] = (i + "_item").GetStableHashCode();
                }

                _slotItemHashes = fresh;
            }

            return _slotItemHashes[slot];
        }

        /// <summary>Drop what this knew about names from a content pass.</summary>
        public static void Forget()
        {
            // Unlike ForgetPause, this also drops the cached item limits.
            Known.Clear();
            _knownFrom = null;
            ForgetScan();
            ForgetSlots();
        }

        private static void ForgetSlots()
        {
            // With _slotZdo null the resume test in Process cannot match, so the next deadline
            // pass starts at the first step.
            _slotZdo = null;
            _nextSlot = 0;
            _slotFound = default(Tally);
            SlotNotes.Clear();
        }

        private static bool Oversized(byte[] bytes, MarkPass pass)
        {
            // A null blob counts as zero bytes.
            if (!RoundRules.TooLargeForRound(pass.Bounded, bytes is null ? 0 : bytes.Length))
            {
                return false;
            }

            MwLog.WarnOnce("cheats round item size", "unmarked: an item blob above "
                + RoundRules.MaxRoundBytes + " bytes is left to the world load sweep");

            return true;
        }

        /// <summary>
        /// Saves the object, its id and data revision, the pass and the slot to resume at, with the
        /// notes gathered so far, which a resumed call adds back to its own notes list.
        /// </summary>
        private static Tally Pause(ZDO zdo, MarkPass pass, int slot, Tally found, List<string> notes)
        {
            _slotZdo = zdo;
            _slotId = zdo.m_uid;
            _slotRevision = zdo.DataRevision;
            _slotPass = pass;
            _nextSlot = slot;
            _slotFound = found;
            SlotNotes.Clear();
            if (notes is not null)
            {
                SlotNotes.AddRange(notes);
            }

            Unfinished = true;
            // Reports only this chunk: resumed carrying Items 2 and stopped with a running total
            // of Items 5, StoppedWith.Items is 3.
            StoppedWith = new Tally
            {
                Items = found.Items - _carried.Items,
                Pieces = found.Pieces - _carried.Pieces,
                Removed = found.Removed - _carried.Removed,
                Impossible = found.Impossible - _carried.Impossible
            };

            // Nothing is counted yet. The running total stays in _slotFound and comes back as the
            // start of total when the object resumes.
            return default(Tally);
        }

        /// <summary>Forget a paused pass that will not continue, so a new pass starts fresh.</summary>
        public static void ForgetPause()
        {
            // Keeps the Known cache, which stays valid while the same ObjectDB is live.
            ForgetScan();
            ForgetSlots();
        }

        private static void ForgetScan()
        {
            _scanData = null;
            _scanUnwanted = null;
            _scanDone = false;
            _scanFlag = false;
            _scanIndex = 0;
            _scanPos = 0;
            _scanFound = default(Tally);
            // Also empties the per-item offset lists Stored shares with Scan and Apply.
            Starts.Clear();
            Ends.Clear();
            Marked.Clear();
            Listed.Clear();
            Noted.Clear();
            ScanNotes.Clear();
            // Dropping a scan also drops the early-stop mark it set.
            Unfinished = false;
        }
        private static void Defer(bool retry)
        {
            // Process returns an empty Tally after this; Retry tells the caller whether a later
            // try may succeed.
            Deferred = true;
            Retry = retry;
        }

        /// <summary>Whether a ZDO is a container or anything else this looks in.</summary>
        public static bool IsContainer(ZDO zdo)
        {
            if (zdo is null)
            {
                return false;
            }

            PageHashes();
            // Page hashes are lazy, so they are made before use. Any one of the three arrays is
            // enough.
            return zdo.GetByteArray(ZDOVars.s_items, null) is not null
                || zdo.GetByteArray(_recoveryPageHash, null) is not null
                || zdo.GetByteArray(_pageHash, null) is not null;
        }

        private static void PageHashes()
        {
            if (_pageHash != 0)
            {
                return;
            }

            // Hashed the same stable way as the slot keys so they match the ZDO's stored keys.
            _pageHash = "miteren.cyribex.overflow.v1".GetStableHashCode();
            _recoveryPageHash = "miteren.cyribex.overflow.v1.recovery:".GetStableHashCode();
        }
        /// <summary>
        /// Overload with no unwanted set, no notes and no deadline; every other MarkPass field
        /// keeps its default.
        /// </summary>
        public static Tally Process(ZDO zdo, bool clear, bool objects = true)
        {
            return Process(zdo, new MarkPass { Clear = clear, Objects = objects }, null);
        }

        public static Tally Process(ZDO zdo, MarkPass pass, List<string> notes)
        {
            // The result flags are reset on every call so flags from the previous object do not
            // carry over.
            Tally total = default(Tally);
            Unfinished = false;
            Deferred = false;
            Retry = false;
            StoppedWith = default(Tally);
            _carried = default(Tally);

            if (zdo is null)
            {
                return total;
            }

            // Resumes only a deadline pass on the very same ZDO instance, with the same id and
            // unchanged data revision, the same flags and the same unwanted set instance; any
            // difference starts the object over.
            bool resume = pass.Deadline != 0
                && object.ReferenceEquals(zdo, _slotZdo)
                && zdo.m_uid == _slotId
                && zdo.DataRevision == _slotRevision
                && pass.Clear == _slotPass.Clear
                && pass.Take == _slotPass.Take
                && pass.Flag == _slotPass.Flag
                && pass.Objects == _slotPass.Objects
                && pass.Bounded == _slotPass.Bounded
                && object.ReferenceEquals(pass.Unwanted, _slotPass.Unwanted);

            if (resume)
            {
                // The saved running total is the start of this call's total; _carried keeps it so
                // StoppedWith can subtract it.
                total = _slotFound;
                _carried = total;
                if (notes is not null)
                {
                    notes.AddRange(SlotNotes);
                }
            }
            else if (pass.Deadline != 0)
            {
                // A deadline pass on another object drops the earlier object's pause.
                ForgetSlots();
            }

            byte[] data = zdo.GetByteArray(ZDOVars.s_items, null);
            // Process pauses only after the inventory step, so a resumed call skips it. An
            // inventory Scan that stopped early returns without a pause and is carried on through
            // Scan's own state when Process runs from the top again.
            if (!resume && !Oversized(data, pass))
            {
                bool loaded = false;
                // Only edit passes try the live inventory; a counting pass reads the saved blobs.
                bool edits = pass.Clear || pass.Take;
                bool handled = edits && Memory(zdo, pass, ref total, notes, out loaded);
                // Memory deferred: the live container has not caught up yet, or its pages could
                // not be edited.
                if (Deferred)
                {
                    return default(Tally);
                }

                if (!handled)
                {
                    // When a live inventory was found, Memory already flushed the taken lists.
                    if (!loaded)
                    {
                        TakenNames.Clear();
                        TakenCounts.Clear();
                    }

                    bool changed;
                    // For an object not live in the scene, the pages are edited before the
                    // inventory blob; if that is refused, nothing is counted and no retry is asked
                    // for.
                    if (edits && !loaded && !Custody(zdo, pass, ref total, false, out changed))
                    {
                        TakenNames.Clear();
                        TakenCounts.Clear();
                        Defer(false);
                        return default(Tally);
                    }

                    // Read again so the inventory step sees the ZDO's array as it stands after the
                    // page step.
                    data = zdo.GetByteArray(ZDOVars.s_items, null);
                    if (data is not null)
                    {
                        Inventory(zdo, data, pass, ref total, notes);
                    }

                    // Scan stopped early; the held item, slots and flags wait for a later call
                    // that runs the whole sequence again.
                    if (Unfinished)
                    {
                        return total;
                    }

                    // Counting passes read the pages after the inventory, adding their counts and
                    // taken names.
                    if (!edits && !loaded)
                    {
                        Custody(zdo, pass, ref total, false, out changed);
                    }

                    // Turns the gathered names and counts into notes and empties the lists.
                    if (!loaded)
                    {
                        FlushTaken(notes);
                    }
                }
            }

            // A single item in an equipment slot, if a save ever wrote one.
            data = zdo.GetByteArray(ZDOVars.s_itemData, null);
            // Runs on a fresh start, or on a resume whose pause was before the held item.
            if (!resume || _nextSlot < 0)
            {
                if (data is not null && !Oversized(data, pass))
                {
                    // Only a fresh start may pause here, so a resumed call always gets past the
                    // held item.
                    if (!resume && pass.Deadline != 0 && Stopwatch.GetTimestamp() >= pass.Deadline)
                    {
                        return Pause(zdo, pass, -1, total, notes);
                    }

                    int held = zdo.GetInt(ZDOVars.s_item, 0);
                    // With no s_item number, the ZDO's own prefab is used when it is a known item.
                    // Then a take destroys the whole object rather than just zeroing the number.
                    bool destroyed = held == 0 && Lookup(zdo.GetPrefab()).Found;
                    int holderItem = held != 0 ? held : (destroyed ? zdo.GetPrefab() : 0);
                    if (Single(zdo, ZDOVars.s_itemData, data, holderItem, pass, ref total,
                        notes))
                    {
                        if (destroyed)
                        {
                            Destroy(zdo);
                            return total;
                        }

                        // The held item is taken by zeroing its prefab number.
                        zdo.Set(ZDOVars.s_item, 0);
                    }
                }
            }

            // A pause at -1 resumes at slot 0.
            for (int slot = resume ? System.Math.Max(0, _nextSlot) : 0; slot < Slots; slot += 1)
            {
                if (pass.Deadline != 0 && Stopwatch.GetTimestamp() >= pass.Deadline)
                {
                    // A resumed call always works the slot it stopped at before it may pause
                    // again, so each chunk makes progress: paused at slot 4 and already past the
                    // deadline, it does slot 4 and pauses at 5.
                    if (!resume || slot > _nextSlot)
                    {
                        return Pause(zdo, pass, slot, total, notes);
                    }
                }

                int hash = SlotHash(slot);
                data = zdo.GetByteArray(hash, null);
                // A zero "N_item" number still lets Single count and clear the flag, but never
                // take.
                if (data is not null && Single(zdo, hash, data, zdo.GetInt(SlotItemHash(slot), 0),
                    pass, ref total, notes))
                {
                    zdo.Set(SlotItemHash(slot), 0);
                }
            }

            // Every slot is done, so the pause is dropped.
            if (pass.Deadline != 0)
            {
                ForgetSlots();
            }

            if (!pass.Objects)
            {
                return total;
            }

            bool flagged = false;
            // The object's own flag and ten queued flags at consecutive hashes after
            // s_cheatedQueued; any one set marks the object.
            if (zdo.GetInt(ZDOVars.s_cheated, 0) != 0)
            {
                flagged = true;
                if (pass.Clear)
                {
                    Clear(zdo, ZDOVars.s_cheated);
                }
            }

            for (int index = 0; index < Slots; index += 1)
            {
                int hash = ZDOVars.s_cheatedQueued + index;
                if (zdo.GetInt(hash, 0) != 0)
                {
                    flagged = true;
                    if (pass.Clear)
                    {
                        Clear(zdo, hash);
                    }
                }
            }

            if (flagged)
            {
                // The object counts once in Pieces however many of its flags were set.
                total.Pieces += 1;
            }

            return total;
        }

        private static void Clear(ZDO zdo, int hash)
        {
            zdo.Set(hash, 0);
        }

        /// <summary>
        /// Edits the Container inventory of a ZDO live in the scene. loaded becomes true whenever
        /// one exists, even if nothing is changed; a true return tells Process the blob path is not
        /// needed.
        /// </summary>
        private static bool Memory(ZDO zdo, MarkPass pass, ref Tally total, List<string> notes, out bool loaded)
        {
            loaded = false;
            ZNetView view = ZNetScene.instance == null ? null : ZNetScene.instance.FindInstance(zdo);
            Container stack = view == null ? null : view.GetComponent<Container>();
            Inventory inventory = stack == null ? null : stack.GetInventory();

            if (inventory is null)
            {
                return false;
            }

            loaded = true;
            // The owner reloads the inventory from the ZDO first, so the edit works on the saved
            // contents.
            if (zdo.IsOwner())
            {
                stack.Load();
            }

            // UnmarkedRules.LoadedWaits compares the revision the container last loaded with the
            // ZDO's current one; if it says wait, defer and ask for a retry, since a later pass
            // may find it caught up.
            if (UnmarkedRules.LoadedWaits(zdo.IsOwner(), stack.m_lastRevision, zdo.DataRevision))
            {
                Defer(true);
                return false;
            }

            TakenNames.Clear();
            TakenCounts.Clear();
            bool changed;
            // The pages are edited before the inventory; a refusal defers without retry.
            if (!Custody(zdo, pass, ref total, true, out changed))
            {
                TakenNames.Clear();
                TakenCounts.Clear();
                Defer(false);
                return false;
            }

            // Unwanted items are gathered first and removed after the loop, so the list being
            // walked is not changed inside it.
            Doomed.Clear();
            int cleared = 0;
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                if (item is null)
                {
                    continue;
                }

                // Every item has its flag dropped; only the ones that had it are counted.
                if (pass.Clear && item.m_cheated)
                {
                    cleared += 1;
                }

                if (pass.Clear)
                {
                    item.m_cheated = false;
                }

                // The unwanted set holds stable hashes of prefab names, so each drop prefab's name
                // is hashed to match.
                if (pass.Take && pass.Unwanted is not null && item.m_dropPrefab != null
                    && pass.Unwanted.Contains(item.m_dropPrefab.name.GetStableHashCode()))
                {
                    Doomed.Add(item);
                }
            }

            // Page changes from Custody count as a change too.
            bool took = Doomed.Count > 0 || changed;
            for (int index = 0; index < Doomed.Count; index += 1)
            {
                // Names and counts are taken before removal, merging stacks of the same name.
                Took(Doomed[index].m_dropPrefab.name, Doomed[index].m_stack);
            }

            for (int index = 0; index < Doomed.Count; index += 1)
            {
                inventory.m_inventory.Remove(Doomed[index]);
            }

            if (took)
            {
                total.Items += cleared;
                total.Removed += Doomed.Count;
            }

            Doomed.Clear();
            FlushTaken(notes);
            if (took)
            {
                inventory.Changed(false, false);
            }

            return took;
        }

        /// <summary>
        /// Keeps TakenNames and TakenCounts in step: stacks of 10 and 5 of one name become a single
        /// entry of 15.
        /// </summary>
        private static void Took(string name, int count)
        {
            int index = TakenNames.IndexOf(name);
            if (index < 0)
            {
                TakenNames.Add(name);
                TakenCounts.Add(count);
                return;
            }

            TakenCounts[index] += count;
        }

        private static void FlushTaken(List<string> notes)
        {
            // The lists are emptied even when there is no notes list to fill.
            if (notes is not null)
            {
                RoundRules.TakenNotes(TakenNames, TakenCounts, notes);
            }

            TakenNames.Clear();
            TakenCounts.Clear();
        }

        /// <summary>Reads a held item blob, with the number of the item it holds.</summary>
        public static bool ReadHeld(byte[] data, out int prefab, out ItemDrop.ItemData item)
        {
            // Reads one page record with the fixed version. It succeeds only if the record is read
            // to its exact end; trailing bytes or a throw give false.
            prefab = 0;
            item = null;
            if (data is null || data.Length == 0)
            {
                return false;
            }

            try
            {
                ZPackage package = new ZPackage(data);
                System.ValueTuple<int, ItemDrop.ItemData> loaded = ItemDrop.ItemData.Load(package,
                    (Version.Item)HeldItemVersion);
                if (package.GetPos() != data.Length)
                {
                    return false;
                }

                prefab = loaded.Item1;
                item = loaded.Item2;
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>Whether a held item blob is one this round takes out: named in the unwanted set.</summary>
        public static bool HeldUnwanted(byte[] data, HashSet<int> unwanted)
        {
            int prefab;
            ItemDrop.ItemData item;
            // A record whose prefab number is zero is never unwanted.
            return unwanted is not null && ReadHeld(data, out prefab, out item)
                && prefab != 0 && unwanted.Contains(prefab);
        }

        /// <summary>The same blob with the cheat flag cleared, for an item that is kept, or null.</summary>
        public static byte[] HeldUnmarked(byte[] data)
        {
            int prefab;
            ItemDrop.ItemData item;
            // Null means leave the record unchanged: unreadable, or not flagged.
            if (!ReadHeld(data, out prefab, out item) || !item.m_cheated)
            {
                return null;
            }

            byte[] copy = (byte[])data.Clone();
            // The copy gets the low bit of its last byte cleared, the byte the code treats as
            // holding the cheat flag: 0x01 becomes 0x00 and 0x03 becomes 0x02.
            copy[copy.Length - 1] = (byte)(copy[copy.Length - 1] & ~(byte)1);
            return copy;
        }

        /// <summary>
        /// Counts or edits the held page arrays. Returns false only when the edit is refused;
        /// changed reports whether any record was removed or rewritten.
        /// </summary>
        private static bool Custody(ZDO zdo, MarkPass pass, ref Tally total, bool loaded, out bool changed)
        {
            changed = false;
            PageHashes();
            byte[] recovery = zdo.GetByteArray(_recoveryPageHash, null);
            byte[] page = zdo.GetByteArray(_pageHash, null);
            // An object not live in the scene whose pages hold nothing needs no work. A live one
            // always goes through.
            if (!loaded && !ContainerCustodyRules.MayHold(recovery, page))
            {
                return true;
            }

            // Bounded passes limit records to the round size; others pass 0.
            int maxBytes = pass.Bounded ? RoundRules.MaxRoundBytes : 0;
            if (!pass.Clear && !pass.Take)
            {
                // Counting only: each flagged record adds to Items, and each unwanted one adds to
                // Removed and is listed as taken, reporting what a take would remove.
                foreach (OverflowRules.Record record in InventoryPersistence.ContainerCustody(zdo, maxBytes))
                {
                    int prefab;
                    ItemDrop.ItemData held;
                    if (ReadHeld(record.Data, out prefab, out held))
                    {
                        if (held.m_cheated)
                        {
                            total.Items += 1;
                        }

                        if (prefab != 0 && pass.Unwanted is not null && pass.Unwanted.Contains(prefab))
                        {
                            total.Removed += 1;
                            Took(Name(prefab), record.Count);
                        }
                    }
                }

                return true;
            }

            // The delegates are static and cannot carry the set, so it goes through this field and
            // is cleared in finally so it cannot outlast the call.
            _heldUnwanted = pass.Take ? pass.Unwanted : null;
            ContainerCustodyRules.EditStatus status;
            ContainerCustodyRules.Edit edit;
            try
            {
                // A delegate is null when its action is off for this pass.
                status = InventoryPersistence.EditContainerCustody(zdo, _heldUnwanted is null
                    ? (System.Func<OverflowRules.Record, bool>)null : HeldDoomed,
                    pass.Clear ? HeldCleared : (System.Func<OverflowRules.Record, byte[]>)null,
                    maxBytes, out edit);
            }
            finally
            {
                _heldUnwanted = null;
            }
            if (status == ContainerCustodyRules.EditStatus.Unsafe)
            {
                MwLog.WarnOnce("cheats custody refused", "unmarked: a container whose held items"
                    + " cannot be worked on is left as it is");
                return false;
            }

            // No edit object means nothing was changed.
            if (edit is null)
            {
                return true;
            }

            total.Items += edit.Rewritten;
            total.Removed += edit.Removed.Count;
            for (int index = 0; index < edit.Removed.Count; index += 1)
            {
                int prefab;
                ItemDrop.ItemData held;
                // Names of removed records are read back from their data for the taken notes.
                if (ReadHeld(edit.Removed[index].Data, out prefab, out held))
                {
                    Took(Name(prefab), edit.Removed[index].Count);
                }
            }

            changed = edit.Removed.Count > 0 || edit.Rewritten > 0;
            return true;
        }
        /// <summary>
        /// Takes ownership first if needed, then destroys through the scene when the object is
        /// live, or through ZDOMan when it is not.
        /// </summary>
        private static void Destroy(ZDO zdo)
        {
            if (ZDOMan.instance is null)
            {
                return;
            }

            if (!zdo.IsOwner())
            {
                zdo.SetOwner(ZDOMan.GetSessionID());
            }

            ZNetView view = ZNetScene.instance == null ? null : ZNetScene.instance.FindInstance(zdo);
            if (view != null)
            {
                ZNetScene.instance.Destroy(view.gameObject);
                return;
            }

            ZDOMan.instance.DestroyZDO(zdo);
        }
        /// <summary>
        /// Caches limits by prefab hash, including misses with Found false, so an unknown hash is
        /// looked up once per ObjectDB.
        /// </summary>
        private static Limits Lookup(int hash)
        {
            if (hash == 0)
            {
                return default(Limits);
            }

            ObjectDB db = ObjectDB.instance;
            if (!object.ReferenceEquals(db, _knownFrom))
            {
                Known.Clear();
                _knownFrom = db;
            }

            Limits cached;
            if (Known.TryGetValue(hash, out cached))
            {
                return cached;
            }

            cached = default(Limits);
            GameObject prefab = !Alive(db) || hash == 0 ? null : db.GetItemPrefab(hash);
            ItemDrop drop = Alive(prefab) ? prefab.GetComponent<ItemDrop>() : null;
            if (Alive(drop) && drop.m_itemData is not null && drop.m_itemData.m_shared is not null)
            {
                cached.Found = true;
                cached.Name = prefab.name;
                cached.MaxStack = drop.m_itemData.m_shared.m_maxStackSize;
                cached.MaxQuality = drop.m_itemData.m_shared.m_maxQuality;
            }

            Known[hash] = cached;
            return cached;
        }

        private static bool Alive(Object thing)
        {
            // The plain null test, then Unity's overloaded test, which is also true for a
            // destroyed object.
            return thing is not null && thing != null;
        }

        private static string Name(int hash)
        {
            Limits found = Lookup(hash);
            // An unknown prefab is named by its number, as "item 12345".
            return found.Found ? found.Name : "item " + hash;
        }

        /// <summary>
        /// With Flag set, items over their stack or quality limit are counted as impossible and
        /// noted. Returns true for an unwanted prefab, counting Removed and adding a note that
        /// starts "debug item "; Stored and Scan rely on that prefix and on the note being added
        /// last.
        /// </summary>
        private static bool Judge(ItemDrop.ItemData item, int prefab, MarkPass pass, ref Tally total, List<string> notes)
        {
            if (prefab == 0)
            {
                return false;
            }

            if (pass.Flag)
            {
                Limits limit = Lookup(prefab);
                string reason = RoundRules.Impossible(limit.Found, item.m_stack, limit.MaxStack,
                    item.m_quality, limit.MaxQuality);
                if (reason is not null)
                {
                    total.Impossible += 1;
                    if (notes is not null)
                    {
                        notes.Add("impossible " + Name(prefab) + " (" + reason + ")");
                    }
                }
            }

            if (pass.Unwanted is null || !pass.Unwanted.Contains(prefab))
            {
                return false;
            }

            total.Removed += 1;
            if (notes is not null)
            {
                notes.Add("debug item " + Name(prefab) + " x" + item.m_stack);
            }

            return true;
        }

        /// <summary>
        /// Checks one slot blob, which starts with a one-byte version. Clearing writes a copy back
        /// under the same hash. Returns true only when the pass takes and the item is unwanted, so
        /// the caller zeroes the slot's prefab number.
        /// </summary>
        private static bool Single(ZDO zdo, int hash, byte[] data, int holderItem, MarkPass pass, ref Tally total,
            List<string> notes)
        {
            if (Oversized(data, pass))
            {
                return false;
            }

            try
            {
                // Blobs of two bytes or fewer, or older than version 108, are skipped without
                // counting.
                if (data.Length <= 2)
                {
                    return false;
                }

                ZPackage package = new ZPackage(data);
                int version = package.ReadByte();
                if (version < 108)
                {
                    return false;
                }

                var loaded = ItemDrop.ItemData.Load(package, (Version.Item)version);
                ItemDrop.ItemData item = loaded.Item2;
                if (item.m_cheated)
                {
                    total.Items += 1;
                    if (pass.Clear)
                    {
                        byte[] cleaned = (byte[])data.Clone();
                        // Reading stops at the end of the item record, so the byte before the
                        // position is the one whose low bit is the flag.
                        cleaned[package.GetPos() - 1] &= (byte)0xFE;
                        zdo.Set(hash, cleaned);
                    }
                }

                if (holderItem == 0)
                {
                    return false;
                }

                // The prefab stored in the blob wins; the slot's own number is used only when it
                // is zero.
                return Judge(item, loaded.Item1 != 0 ? loaded.Item1 : holderItem, pass, ref total, notes) && pass.Take;
            }
            catch (System.Exception exception)
            {
                MwLog.Warn("unmarked skipped a damaged item blob: " + exception.Message);
                return false;
            }
        }

        private static void Inventory(ZDO zdo, byte[] data, MarkPass pass, ref Tally total, List<string> notes)
        {
            // StoreItems cannot carry the ZDO, so it is held here for the call and cleared in
            // finally.
            _storeZdo = zdo;
            try
            {
                Stored(data, pass, ref total, notes, StoreItems);
            }
            finally
            {
                _storeZdo = null;
            }
        }

        /// <summary>Works on a saved inventory blob, handing any rewritten blob to the store.</summary>
        public static void Stored(byte[] data, MarkPass pass, ref Tally total, List<string> notes, System.Action<byte[]> store)
        {
            if (Oversized(data, pass))
            {
                return;
            }

            if (!pass.Clear && !pass.Take)
            {
                Scan(data, pass, ref total, notes);
                return;
            }

            if (_scanDone && data == _scanData && object.ReferenceEquals(pass.Unwanted, _scanUnwanted)
                && pass.Flag == _scanFlag)
            {
                Apply(data, pass, ref total, notes, store);
                return;
            }

            ForgetScan();
            Tally found = default(Tally);
            byte[] cleaned = null;
            bool dropAny = false;
            // Notes added from here on are rolled back if the blob turns out damaged.
            int firstNote = notes is null ? 0 : notes.Count;
            Starts.Clear();
            Ends.Clear();
            Drop.Clear();
            try
            {
                ZPackage package = new ZPackage(data);
                // Unlike a slot blob, an inventory blob's version is a full int.
                int version = package.ReadInt();
                if (version < 108)
                {
                    return;
                }

                int count = package.ReadUShort();
                for (int index = 0; index < count; index += 1)
                {
                    int start = package.GetPos();
                    System.ValueTuple<int, ItemDrop.ItemData> loaded = ItemDrop.ItemData.Load(package,
                        (Version.Item)version);
                    int end = package.GetPos();
                    ItemDrop.ItemData item = loaded.Item2;
                    if (item.m_cheated)
                    {
                        found.Items += 1;
                        if (pass.Clear)
                        {
                            if (cleaned is null)
                            {
                                cleaned = (byte[])data.Clone();
                            }

                            // Flags are cleared in one copy made on the first flagged item.
                            cleaned[end - 1] = (byte)(cleaned[end - 1] & ~(byte)1);
                        }
                    }

                    // Judge counts Removed even when the pass does not take; that count is undone
                    // below unless a rewrite happens.
                    bool doomed = Judge(item, loaded.Item1, pass, ref found, notes) && pass.Take;
                    dropAny |= doomed;
                    Starts.Add(start);
                    Ends.Add(end);
                    Drop.Add(doomed);
                }
            }
            catch (System.Exception exception)
            {
                MwLog.Warn("unmarked skipped a damaged item blob: " + exception.Message);
                if (notes is not null)
                {
                    notes.RemoveRange(firstNote, notes.Count - firstNote);
                }

                return;
            }

            // Rebuilds the blob without the dropped records, starting from the flag-cleared copy
            // if there is one; null means the rebuild failed.
            byte[] rewritten = dropAny
                ? RoundRules.WithoutItems(cleaned ?? data, InventoryHeader, InventoryCountAt, Starts, Ends, Drop)
                : null;
            if (rewritten is not null)
            {
                cleaned = rewritten;
            }

            if (dropAny && rewritten is null)
            {
                MwLog.Warn("unmarked left a container it could not rewrite");
            }

            // Written even when the rebuild failed, so cleared flags are still saved.
            if (cleaned is not null)
            {
                store(cleaned);
            }

            // Nothing was removed, so Removed is reset and the "debug item" notes from this blob
            // are stripped; impossible notes stay. A clear-only pass therefore reports no
            // removals.
            if (rewritten is null)
            {
                found.Removed = 0;
                if (notes is not null)
                {
                    for (int index = notes.Count - 1; index >= firstNote; index -= 1)
                    {
                        if (notes[index].StartsWith("debug item ", System.StringComparison.Ordinal))
                        {
                            notes.RemoveAt(index);
                        }
                    }
                }
            }

            total.Add(found);
        }

        /// <summary>
        /// Reads the inventory without changing it, in chunks when there is a deadline, keeping
        /// per-item offsets, flags and notes for Apply. Totals and notes go to the caller only once
        /// every item has been read.
        /// </summary>
        private static void Scan(byte[] data, MarkPass pass, ref Tally total, List<string> notes)
        {
            bool resume = pass.Deadline != 0 && !_scanDone && _scanIndex > 0 && data == _scanData
                && object.ReferenceEquals(pass.Unwanted, _scanUnwanted) && pass.Flag == _scanFlag;
            if (!resume)
            {
                ForgetScan();
                _scanData = data;
                _scanUnwanted = pass.Unwanted;
                _scanFlag = pass.Flag;
            }

            try
            {
                ZPackage package = new ZPackage(data);
                int version = package.ReadInt();
                if (version < 108)
                {
                    ForgetScan();
                    return;
                }

                int count = package.ReadUShort();
                // The header is read again on every chunk, then the position jumps to the saved
                // offset.
                if (resume)
                {
                    package.SetPos(_scanPos);
                }

                for (int index = _scanIndex; index < count; index += 1)
                {
                    int start = package.GetPos();
                    System.ValueTuple<int, ItemDrop.ItemData> loaded = ItemDrop.ItemData.Load(package,
                        (Version.Item)version);
                    int end = package.GetPos();
                    if (loaded.Item2.m_cheated)
                    {
                        _scanFound.Items += 1;
                        // The item's end offset, so Apply can clear the flag byte just before it.
                        Marked.Add(end);
                    }

                    bool unwanted = Judge(loaded.Item2, loaded.Item1, pass, ref _scanFound, ScanNotes);
                    Listed.Add(unwanted);
                    // When unwanted, Judge's last note is the "debug item" one for this item.
                    Noted.Add(unwanted ? ScanNotes[ScanNotes.Count - 1] : null);
                    Starts.Add(start);
                    Ends.Add(end);
                    // Checked after each item; the saved index and offset are where the next chunk
                    // starts.
                    if (RoundRules.LookPauses(pass.Deadline, Stopwatch.GetTimestamp(), index + 1, count))
                    {
                        _scanIndex = index + 1;
                        _scanPos = end;
                        Unfinished = true;
                        return;
                    }
                }
            }
            catch (System.Exception exception)
            {
                MwLog.Warn("unmarked skipped a damaged item blob: " + exception.Message);
                ForgetScan();
                return;
            }

            // Only now may Stored reuse the scan through Apply.
            _scanDone = true;
            total.Add(_scanFound);
            if (notes is not null)
            {
                notes.AddRange(ScanNotes);
            }
        }

        /// <summary>
        /// Finishes an edit from a completed Scan without reading the blob again.
        /// </summary>
        private static void Apply(byte[] data, MarkPass pass, ref Tally total, List<string> notes, System.Action<byte[]> store)
        {
            byte[] cleaned = null;
            if (pass.Clear && Marked.Count > 0)
            {
                cleaned = (byte[])data.Clone();
                for (int index = 0; index < Marked.Count; index += 1)
                {
                    // Each saved end offset marks the record's last byte; its low bit is cleared.
                    cleaned[Marked[index] - 1] = (byte)(cleaned[Marked[index] - 1] & ~(byte)1);
                }
            }

            bool dropAny = false;
            Drop.Clear();
            for (int index = 0; index < Listed.Count; index += 1)
            {
                // A scanned unwanted item is dropped only if this pass takes.
                bool doomed = pass.Take && Listed[index];
                Drop.Add(doomed);
                dropAny |= doomed;
            }

            byte[] rewritten = dropAny
                ? RoundRules.WithoutItems(cleaned ?? data, InventoryHeader, InventoryCountAt, Starts, Ends, Drop)
                : null;
            if (rewritten is not null)
            {
                cleaned = rewritten;
            }

            if (dropAny && rewritten is null)
            {
                MwLog.Warn("unmarked left a container it could not rewrite");
            }

            if (cleaned is not null)
            {
                store(cleaned);
            }

            // Removed from the scan is not added, because Judge counted it before anything was
            // removed; removals are counted below from what was actually dropped.
            total.Items += _scanFound.Items;
            total.Pieces += _scanFound.Pieces;
            total.Impossible += _scanFound.Impossible;
            if (rewritten is not null)
            {
                // Only the unwanted-item notes are added here; the rest were handed over when the
                // scan finished.
                for (int index = 0; index < Drop.Count; index += 1)
                {
                    if (Drop[index])
                    {
                        total.Removed += 1;
                        if (notes is not null && Noted[index] is not null)
                        {
                            notes.Add(Noted[index]);
                        }
                    }
                }
            }

            // The scan is used for one edit only.
            ForgetScan();
        }

        /// <summary>
        /// Scratch lists shared by every call: the start and end byte offsets of each inventory
        /// record and whether it is dropped.
        /// </summary>
        private static readonly List<int> Starts = new List<int>();
        private static readonly List<int> Ends = new List<int>();
        private static readonly List<bool> Drop = new List<bool>();
        /// <summary>
        /// Used only inside Memory, to remove items after walking the inventory.
        /// </summary>
        private static readonly List<ItemDrop.ItemData> Doomed = new List<ItemDrop.ItemData>();
        /// <summary>
        /// Parallel lists: entry i is a taken item's name and its summed count.
        /// </summary>
        private static readonly List<string> TakenNames = new List<string>();
        private static readonly List<int> TakenCounts = new List<int>();

        /// <summary>Picks the unwanted copies out of held recovery and overflow pages.</summary>
        private static readonly System.Func<OverflowRules.Record, bool> HeldDoomed = delegate (OverflowRules.Record record)
        {
            // Reads the set Custody placed in _heldUnwanted for the call.
            return HeldUnwanted(record.Data, _heldUnwanted);
        };

        /// <summary>Clears the leftover cheat flag out of held pages, for an item that is kept.</summary>
        private static readonly System.Func<OverflowRules.Record, byte[]> HeldCleared =
            delegate (OverflowRules.Record record) { return HeldUnmarked(record.Data); };

        /// <summary>Where each cheated item of a scan ends, so its flag can be cleared.</summary>
        private static readonly List<int> Marked = new List<int>();

        /// <summary>Whether each scanned item is an unwanted one, with its note.</summary>
        private static readonly List<bool> Listed = new List<bool>();
        /// <summary>
        /// Parallel to Listed: the note for an unwanted item, null otherwise.
        /// </summary>
        private static readonly List<string> Noted = new List<string>();
        /// <summary>
        /// Notes gathered across scan chunks, handed over only when the scan finishes.
        /// </summary>
        private static readonly List<string> ScanNotes = new List<string>();
        /// <summary>
        /// Notes carried over a slot pause.
        /// </summary>
        private static readonly List<string> SlotNotes = new List<string>();

        /// <summary>
        /// Writes a rewritten inventory blob to the ZDO Inventory set.
        /// </summary>
        private static readonly System.Action<byte[]> StoreItems = delegate (byte[] bytes)
        {
            _storeZdo.Set(ZDOVars.s_items, bytes);
        };

        /// <summary>Item limits by prefab number, kept while the same object database is live.</summary>
        private static readonly Dictionary<int, Limits> Known = new Dictionary<int, Limits>();

        /// <summary>
        /// The default value has Found false, no name and zero limits; Lookup caches it for unknown
        /// prefabs.
        /// </summary>
        private struct Limits
        {
            public bool Found;
            public string Name;
            public int MaxStack;
            public int MaxQuality;
        }
    }
}

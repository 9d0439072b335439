/*
 * Reads and edits the held pages a container's ZDO keeps (see OverflowRules): the overflow page
 * and the recovery page. Edits are all or nothing: if any page cannot be worked on, none is
 * written.
 */
using System;
using System.Collections.Generic;

namespace CyriBex.Cheats
{
    public static class InventoryPersistence
    {
        private static readonly int[] Pages =
        {
            "miteren.cyribex.overflow.v1.recovery:".GetStableHashCode(),
            "miteren.cyribex.overflow.v1".GetStableHashCode(),
        };

        /// <summary>Every held record of the workable pages; a damaged or oversized page adds none.</summary>
        public static IEnumerable<OverflowRules.Record> ContainerCustody(ZDO zdo, int maxBytes)
        {
            foreach (int hash in Pages)
            {
                byte[] page = zdo.GetByteArray(hash, null);
                if (page == null || !ContainerCustodyRules.Workable(page, maxBytes)) continue;
                List<OverflowRules.Record> records = OverflowRules.Parse(page);
                if (records == null) continue;
                foreach (OverflowRules.Record record in records) yield return record;
            }
        }

        /// <summary>
        /// Takes out the records doomed picks and replaces the blob of those cleared returns one
        /// for. edit is null when the object holds no page.
        /// </summary>
        public static ContainerCustodyRules.EditStatus EditContainerCustody(ZDO zdo,
            Func<OverflowRules.Record, bool> doomed, Func<OverflowRules.Record, byte[]> cleared, int maxBytes,
            out ContainerCustodyRules.Edit edit)
        {
            edit = null;
            var writes = new List<KeyValuePair<int, byte[]>>();
            foreach (int hash in Pages)
            {
                byte[] page = zdo.GetByteArray(hash, null);
                if (page == null) continue;
                edit ??= new ContainerCustodyRules.Edit();
                List<OverflowRules.Record> records = ContainerCustodyRules.Workable(page, maxBytes) ? OverflowRules.Parse(page) : null;
                if (records == null)
                {
                    edit = null;
                    return ContainerCustodyRules.EditStatus.Unsafe;
                }
                var kept = new List<OverflowRules.Record>();
                bool changed = false;
                foreach (OverflowRules.Record record in records)
                {
                    if (doomed != null && doomed(record))
                    {
                        edit.Removed.Add(record);
                        changed = true;
                        continue;
                    }
                    byte[] clean = cleared?.Invoke(record);
                    if (clean != null)
                    {
                        record.Data = clean;
                        edit.Rewritten++;
                        changed = true;
                    }
                    kept.Add(record);
                }
                if (changed) writes.Add(new KeyValuePair<int, byte[]>(hash, OverflowRules.Write(kept)));
            }
            foreach (KeyValuePair<int, byte[]> write in writes) zdo.Set(write.Key, write.Value);
            return writes.Count > 0 ? ContainerCustodyRules.EditStatus.Edited : ContainerCustodyRules.EditStatus.Unchanged;
        }
    }
}

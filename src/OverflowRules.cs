/*
 * The held pages a container keeps beside its inventory (overflow and recovery): each page is
 * an int32 record count, then per record an int32 stack count, an int32 length and that many
 * bytes of one held item blob. OverflowRules reads and writes a page; ContainerCustodyRules
 * says what an edit of the held pages came to.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CyriBex.Cheats
{
    public static class OverflowRules
    {
        /// <summary>One held item: its blob and its stack count.</summary>
        public sealed class Record
        {
            public byte[] Data;
            public int Count;
        }

        /// <summary>The records of a page, or null for a damaged one (bad lengths, bytes left over).</summary>
        public static List<Record> Parse(byte[] page)
        {
            if (page == null) return null;
            try
            {
                using var reader = new BinaryReader(new MemoryStream(page));
                int count = reader.ReadInt32();
                if (count < 0) return null;
                var records = new List<Record>();
                for (int i = 0; i < count; i++)
                {
                    int stack = reader.ReadInt32();
                    int length = reader.ReadInt32();
                    if (length < 0 || length > page.Length - reader.BaseStream.Position) return null;
                    records.Add(new Record { Count = stack, Data = reader.ReadBytes(length) });
                }
                return reader.BaseStream.Position == page.Length ? records : null;
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }

        public static byte[] Write(List<Record> records)
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            writer.Write(records.Count);
            foreach (Record record in records)
            {
                writer.Write(record.Count);
                writer.Write(record.Data.Length);
                writer.Write(record.Data);
            }
            writer.Flush();
            return stream.ToArray();
        }
    }

    public static class ContainerCustodyRules
    {
        public enum EditStatus
        {
            /// <summary>Nothing needed writing.</summary>
            Unchanged,
            /// <summary>A page was written back.</summary>
            Edited,
            /// <summary>A page is damaged or too large to work on: nothing was changed.</summary>
            Unsafe,
        }

        /// <summary>What an edit changed: flags cleared on kept items, and the records taken out.</summary>
        public sealed class Edit
        {
            public int Rewritten;
            public readonly List<OverflowRules.Record> Removed = new List<OverflowRules.Record>();
        }

        /// <summary>Only a non-empty page can hold items.</summary>
        public static bool MayHold(byte[] recovery, byte[] page)
            => recovery != null && recovery.Length > 0 || page != null && page.Length > 0;

        /// <summary>A page over the byte limit (0: none) cannot be worked on.</summary>
        public static bool Workable(byte[] page, int maxBytes) => maxBytes <= 0 || page.Length <= maxBytes;
    }
}

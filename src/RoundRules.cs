/*
 * Pure rules of a marks round: the game's debug items, which blobs a bounded round leaves alone,
 * when a long scan pauses, which stacks are impossible, the notes of taken items, and cutting
 * items out of a saved inventory blob.
 */
using System;
using System.Collections.Generic;

namespace CyriBex.Cheats
{
    public static class RoundRules
    {
        /// <summary>Largest item blob a bounded round works on.</summary>
        public const int MaxRoundBytes = 262144;

        /// <summary>The game's developer items: hidden in the catalog and taken out by a round.</summary>
        public static readonly string[] DebugItems = { "SwordCheat", "SledgeCheat" };

        public static bool TooLargeForRound(bool bounded, int length) => bounded && length > MaxRoundBytes;

        /// <summary>A scan pauses once the deadline has passed, but never after its last item.</summary>
        public static bool LookPauses(long deadline, long now, int next, int count)
            => deadline != 0 && next < count && now >= deadline;

        /// <summary>Why a stack cannot exist, or null; an item the game does not know is not judged.</summary>
        public static string Impossible(bool found, int stack, int maxStack, int quality, int maxQuality)
        {
            if (!found) return null;
            if (stack < 1 || stack > Math.Max(1, maxStack)) return "stack " + stack + " of " + maxStack;
            if (quality < 1 || quality > Math.Max(1, maxQuality)) return "quality " + quality + " of " + maxQuality;
            return null;
        }

        /// <summary>One "debug item NAME xCOUNT" note per taken name, in the order taken.</summary>
        public static void TakenNotes(List<string> names, List<int> counts, List<string> notes)
        {
            for (int i = 0; i < names.Count && i < counts.Count; i++)
                notes.Add("debug item " + names[i] + " x" + counts[i]);
        }

        /// <summary>
        /// The blob without the items marked in drop: the header is copied with its item count
        /// (a little-endian ushort at countAt) lowered, then the kept items, then any bytes after
        /// the last item. Null when the offsets do not describe the blob.
        /// </summary>
        public static byte[] WithoutItems(byte[] data, int header, int countAt, List<int> starts, List<int> ends, List<bool> drop)
        {
            int count = starts.Count;
            if (data == null || ends.Count != count || drop.Count != count || countAt < 0 || countAt + 2 > header
                || header > data.Length || (data[countAt] | data[countAt + 1] << 8) != count) return null;
            var result = new List<byte>(data.Length);
            for (int i = 0; i < header; i++) result.Add(data[i]);
            int at = header, kept = 0;
            for (int i = 0; i < count; i++)
            {
                // Items must follow each other with no gap and lie inside the blob.
                if (starts[i] != at || ends[i] < starts[i] || ends[i] > data.Length) return null;
                if (!drop[i])
                {
                    for (int b = starts[i]; b < ends[i]; b++) result.Add(data[b]);
                    kept++;
                }
                at = ends[i];
            }
            for (int b = at; b < data.Length; b++) result.Add(data[b]);
            result[countAt] = (byte)kept;
            result[countAt + 1] = (byte)(kept >> 8);
            return result.ToArray();
        }
    }
}

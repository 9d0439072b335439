/*
 * Holds spawning arithmetic that needs no running game: clamping a point inside a zone, sharing a
 * density over several passes, varying the noise seed between passes, appending a room to a saved
 * room list, and bounding amounts, line positions and levels. Passes rounds density up and caps it
 * at MaxDensity, and Kept compares a roll with density divided by passes: density 2.3 gives 3
 * passes, each keeping a roll below about 0.767, and density 0 gives 1 pass that keeps only a roll
 * below 0. Amount truncates, so 2.7 asks for 2 and infinity for 1000; Along places index 2 of 5 at
 * 0.5; Level with stars turns 2 into 3, and a bare 0 becomes 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriBex.Core;
using UnityEngine;

namespace CyriBex.Cheats
{
    // The arithmetic of spawning, kept apart from the game so it can be checked
    // on its own.
    public static class SpawnRules
    {
        public const float DefaultRadius = 0.5f;

        public const float DefaultVegetationRadius = 10f;

        // The most passes one point gets.
        public const float MaxDensity = 10f;

        // A zone is 64 metres across.
        public const float ZoneHalf = 32f;

        // One room entry: a 4-byte index, then position and rotation as six
        // floats.
        public const int RoomEntryBytes = 28;

        /// <summary>
        /// A reach this large leaves InsideZone no margin, so a value passed with it becomes the
        /// zone centre.
        /// </summary>
        public const float DungeonReach = 150f;

        // Keeps a value inside the zone, far enough in from its edge for the
        // reach.
        public static float InsideZone(float value, float zoneCenter, float reach)
        {
            // Example: reach 10 leaves a margin of 22, so with zone centre 64 a value of 100
            // becomes 86 and a value of 30 becomes 42.
            var margin = Math.Max(0f, ZoneHalf - reach);
            return Math.Max(zoneCenter - margin, Math.Min(zoneCenter + margin, value));
        }

        // The number of passes a point gets is the density rounded up.
        public static int Passes(float density) => Math.Max(1, (int)Math.Ceiling(Math.Min(density, MaxDensity)));

        // Each pass keeps an instance with the density shared out over the passes.
        public static bool Kept(float density, int passes, double roll) => roll < density / Math.Max(1, passes);

        // One object's next pass, nudged in X and in Z, so the passes draw
        // different noise.
        public static void Roll(int seed, int pass, ref short x, ref short y)
        {
            // The arithmetic wraps in 16 bits instead of throwing, and the x and y steps use
            // different multipliers so the two coordinates move apart.
            x = unchecked((short)(x + seed * 31 + pass * 7919 + 1));
            y = unchecked((short)(y + seed * 17 + pass * 104729 + 1));
        }

        // Appends one room to a saved room list, or returns null when the list is
        // malformed.
        public static byte[] WithRoom(byte[] saved, int room, float x, float y, float z, float pitch, float yaw, float roll)
        {
            // Fewer than four bytes cannot hold the leading entry count.
            if (saved == null || saved.Length < 4) return null;

            var amount = BitConverter.ToInt32(saved, 0);
            // The length must equal four count bytes plus whole entries: a count of 2 needs
            // exactly 60 bytes.
            if (amount < 0 || saved.Length != 4 + amount * RoomEntryBytes) return null;

            // The input array is not changed; the result is a new array one entry longer, so 60
            // bytes become 88.
            var added = new byte[saved.Length + RoomEntryBytes];
            Buffer.BlockCopy(saved, 0, added, 0, saved.Length);
            // BitConverter writes in the machine's byte order, the same order in which the count
            // was read above.
            BitConverter.GetBytes(amount + 1).CopyTo(added, 0);

            // The new entry starts where the old data ended, at offset 60 in the example.
            var begin = saved.Length;
            BitConverter.GetBytes(room).CopyTo(added, begin);
            var floats = new[] { x, y, z, pitch, yaw, roll };
            // The six floats follow the 4-byte room index at 4-byte steps, filling the remaining
            // 24 of the entry's 28 bytes.
            for (var i = 0; i < floats.Length; i++) BitConverter.GetBytes(floats[i]).CopyTo(added, begin + 4 + i * 4);

            return added;
        }

        // How many objects one spawn may create, between one and a thousand.
        // NaN is one.
        public static int Amount(float asked)
            => float.IsNaN(asked) ? 1 : (int)Math.Max(1f, Math.Min(asked, AdminRules.MaxSpawn));

        // Where, along a line of that many objects, object number index is, from
        // 0 to 1. A line of one sits at its start.
        public static float Along(int index, int amount)
            => amount > 1 ? (float)index / (amount - 1) : 0f;

        // Stars count one below the level they stand for; a bare number is the
        // level itself.
        public static int Level(bool stars, float value)
            => Math.Max(1, (int)Math.Round(value) + (stars ? 1 : 0));
    }
}

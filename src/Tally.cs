using System.Collections.Generic;

namespace CyriBex.Cheats
{
    /// <summary>What a marks pass found on one object or a whole round.</summary>
    public struct Tally
    {
        /// <summary>Items that carried the cheat mark.</summary>
        public int Items;
        /// <summary>Objects whose own cheat flags were set.</summary>
        public int Pieces;
        /// <summary>Unwanted items taken out.</summary>
        public int Removed;
        /// <summary>Items with a stack or quality the game cannot make.</summary>
        public int Impossible;

        public void Add(Tally other)
        {
            Items += other.Items;
            Pieces += other.Pieces;
            Removed += other.Removed;
            Impossible += other.Impossible;
        }
    }

    /// <summary>How MarkZdo.Process works on an object.</summary>
    public struct MarkPass
    {
        /// <summary>Clear the marks of what is kept.</summary>
        public bool Clear;
        /// <summary>Take out items named in Unwanted.</summary>
        public bool Take;
        /// <summary>Count impossible stacks and qualities.</summary>
        public bool Flag;
        /// <summary>Also look at the object's own cheat flags.</summary>
        public bool Objects;
        /// <summary>A round: blobs too large for one are left to the world load sweep.</summary>
        public bool Bounded;
        /// <summary>Stopwatch timestamp at which a long pass pauses; 0 never pauses.</summary>
        public long Deadline;
        /// <summary>Prefab hashes of the items to take out.</summary>
        public HashSet<int> Unwanted;
    }
}

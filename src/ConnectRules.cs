namespace CyriBex.Cheats
{
    /// <summary>How structures within reach of each other are joined.</summary>
    public static class ConnectRules
    {
        /// <summary>The distance within which two things count as touching.</summary>
        public const float Reach = 0.05f;

        /// <summary>Whether one more joint is made given how many were already found in the reach of one thing.</summary>
        public static bool Joins(bool included, int found, int limit) { return included && found < limit; }
    }
}

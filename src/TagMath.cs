/*
 * Sizes of the flag chips: a chip is its text plus the icon's 27 px on the left and 9 px on the
 * right, and chips wrap into rows no wider than a cap, 4 px apart both ways.
 */
using System;

namespace CyriBex.Cheats
{
    public static class TagMath
    {
        public const float ChipHeight = 26f;
        public const float Gap = 4f;

        public struct ChipSize
        {
            public float Width;
            public float Height;
        }

        public static float ChipWidth(float textWidth) => textWidth + 36f;

        /// <summary>
        /// Places chips left to right, starting a row when the next chip would pass cap; a chip
        /// wider than cap gets a row to itself. x and y are each chip's top-left offset; centre
        /// centres each row in the widest one.
        /// </summary>
        public static ChipSize ChipRows(float[] widths, float cap, out float[] x, out float[] y, bool centre)
        {
            int n = widths.Length;
            x = new float[n];
            y = new float[n];
            int[] row = new int[n];
            float[] rowWidths = new float[n];
            int rows = 0;
            float width = 0f;
            for (int i = 0; i < n; i++)
            {
                float at = i == 0 ? 0f : rowWidths[rows - 1] + Gap;
                if (i == 0 || at + widths[i] > cap && rowWidths[rows - 1] > 0f)
                {
                    rows++;
                    at = 0f;
                }
                row[i] = rows - 1;
                x[i] = at;
                y[i] = (rows - 1) * (ChipHeight + Gap);
                rowWidths[rows - 1] = at + widths[i];
                width = Math.Max(width, rowWidths[rows - 1]);
            }
            if (centre)
                for (int i = 0; i < n; i++) x[i] += (width - rowWidths[row[i]]) * 0.5f;
            return new ChipSize { Width = width, Height = rows == 0 ? 0f : rows * ChipHeight + (rows - 1) * Gap };
        }
    }
}

using System;
using System.Collections;

namespace Barcodes
{
    /// <summary>
    /// A QR finder pattern candidate: the crossing of a row and a column 1:1:3:1:1 line group.
    /// </summary>
    internal class ScanPair
    {
        internal double X;

        internal double Y;

        /// <summary>
        /// Finder width in pixels, seven modules.
        /// </summary>
        internal double Size;

        private bool used;

        internal ScanPair(LineCandidate rowLine, LineCandidate columnLine)
        {
            // The row runs span the finder from side to side, the column runs from top to bottom.
            BarElement row = rowLine.GetMergedRun();
            BarElement column = columnLine.GetMergedRun();
            X = row.X + row.Width / 2.0;
            Y = column.Y + column.Height / 2.0;
            Size = (rowLine.GetSize() + columnLine.GetSize()) / 2.0;
        }

        internal bool IsUsed()
        {
            return used;
        }

        internal void MarkUsed()
        {
            used = true;
        }

        /// <summary>
        /// True when the other finder has a like size and lies at least two finder widths away.
        /// </summary>
        internal bool CanPairWith(ScanPair other, ArrayList all)
        {
            return Math.Abs(other.Size - Size) < Size / 3 && Distance(other) >= Size * 1.5;
        }

        /// <summary>
        /// Returns 1 when this finder is the top-left corner of a QR triangle whose top-right is
        /// second and bottom-left is third: like sizes, legs of like length meeting at a right
        /// angle, turning clockwise in image coordinates. Otherwise 0.
        /// </summary>
        internal int MatchesCorner(ScanPair second, ScanPair third)
        {
            if (!CanPairWith(second, null) || !CanPairWith(third, null))
            {
                return 0;
            }
            double ax = second.X - X;
            double ay = second.Y - Y;
            double bx = third.X - X;
            double by = third.Y - Y;
            double a = Distance(second);
            double b = Distance(third);
            if (a > b * 1.25 || b > a * 1.25 || Math.Abs(ax * bx + ay * by) > a * b * 0.2 || ax * by - ay * bx <= 0)
            {
                return 0;
            }
            return 1;
        }

        internal double Distance(ScanPair other)
        {
            return Math.Sqrt((other.X - X) * (other.X - X) + (other.Y - Y) * (other.Y - Y));
        }
    }
}

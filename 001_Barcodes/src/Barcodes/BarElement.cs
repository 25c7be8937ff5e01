/*
 * Models an axis-aligned integer rectangle, stored as a top-left corner plus width and height. It
 * provides the geometry needed to compare and combine such regions: bounding union, overlap test,
 * overlap area, point containment, exact equality and a text form. The right and bottom edges
 * count as inside in every test except Intersect. So rectangles that only share an edge overlap
 * for IntersectsWith, yet Intersect gives them an empty rectangle.
 */
namespace Barcodes
{
    /// <summary>
    /// A more rectangle class;
    /// </summary>
    internal class BarElement : IRegionShape
    {
        #region Member Variables

        internal int X;

        internal int Y;

        internal int Width;

        internal int Height;

        #endregion

        /// <summary>
        /// Constructor;
        /// </summary>
        public BarElement()
        {
            X = 0;
            Y = 0;
            Width = 0;
            Height = 0;
        }

        /// <summary>
        /// Constructor with position and size;
        /// </summary>
        public BarElement(int xPos, int yPos, int width, int height)
        {
            X = xPos;
            Y = yPos;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Combination of this rect and the supplied rect;
        /// </summary>
        internal BarElement Union(BarElement other)
        {
            // Takes the smallest left and top edges and the largest right and bottom edges, so the
            // result is the bounding box of both; for (0,0,10,10) and (5,5,10,10) it gives
            // (0,0,15,15).
            int left = X < other.X ? X : other.X;
            int right = X + Width > other.X + other.Width ? X + Width : other.X + other.Width;
            int top = Y < other.Y ? Y : other.Y;
            int bottom = Y + Height > other.Y + other.Height ? Y + Height : other.Y + other.Height;
            return new BarElement(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Checks intersection of two rects;
        /// </summary>
        /// <returns>
        /// <c>true</c> if the specified rect intersects; otherwise, <c>false</c>.
        /// </returns>
        internal bool IntersectsWith(BarElement other)
        {
            // Each check rejects only a strict gap on one side, so rectangles that merely touch
            // count as intersecting: (0,0,10,10) and (10,0,5,5) return true.
            if (other.X > X + Width)
            {
                return false;
            }
            if (X > other.X + other.Width)
            {
                return false;
            }
            if (other.Y > Y + Height)
            {
                return false;
            }
            if (Y > other.Y + other.Height)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Intersection of this rect with the supplied rect;
        /// </summary>
        internal BarElement Intersect(BarElement other)
        {
            int left = X > other.X ? X : other.X;
            int right = X + Width < other.X + other.Width ? X + Width : other.X + other.Width;
            int top = Y > other.Y ? Y : other.Y;
            int bottom = Y + Height < other.Y + other.Height ? Y + Height : other.Y + other.Height;
            // The strict comparisons mean a disjoint or edge-only overlap yields a zero rectangle
            // at the origin rather than a negative size; the touching pair (0,0,10,10) and
            // (10,0,5,5) gives left = right = 10 and so (0,0,0,0).
            if (left < right && top < bottom)
            {
                return new BarElement(left, top, right - left, bottom - top);
            }
            return new BarElement(0, 0, 0, 0);
        }

        /// <summary>
        /// Checks if this point is within this rect;
        /// </summary>
        internal bool ContainsPoint(PointPair pointPair)
        {
            // Tests the pair's image point, not its anchor.
            return Contains(pointPair.GetPoint().X, pointPair.GetPoint().Y);
        }

        /// <summary>
        /// Checks if this point is within this rect;
        /// </summary>
        internal bool Contains(int x, int y)
        {
            // Bounds are inclusive on all four sides, so a rectangle 10 wide at X = 0 contains
            // every x from 0 to 10.
            if (x < X)
            {
                return false;
            }
            if (x > X + Width)
            {
                return false;
            }
            if (y < Y)
            {
                return false;
            }
            if (y > Y + Height)
            {
                return false;
            }
            return true;
        }

        internal bool SameAs(BarElement other)
        {
            if (X != other.X)
            {
                return false;
            }
            if (Y != other.Y)
            {
                return false;
            }
            if (Width != other.Width)
            {
                return false;
            }
            if (Height != other.Height)
            {
                return false;
            }
            return true;
        }


        internal string Describe()
        {
            return "[x=" + X + ",y=" + Y + ",w=" + Width + ",h=" + Height + "]";
        }
    }
}

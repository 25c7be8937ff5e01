/*
 * Pairs an image point with an anchor Point2D, both starting at the same coordinates; the point
 * stays fixed while SetAnchor can replace the anchor.
 */
namespace Barcodes
{
    /// <summary>
    /// More stuff on points;
    /// </summary>
    internal class PointPair
    {
        #region Member Variables

        private ImagePoint point;

        private Point2D anchor;

        #endregion

        /// <summary>
        /// Constructor with point (x, y);
        /// </summary>
        public PointPair(ImagePoint pt)
        {
            // Builds its own ImagePoint from the coordinates of pt instead of storing pt itself.
            point = new ImagePoint(pt.X, pt.Y);
            anchor = new Point2D(pt.X, pt.Y);
        }

        /// <summary>
        /// Constructor;
        /// </summary>
        public PointPair(int x, int y)
        {
            point = new ImagePoint(x, y);
            anchor = new Point2D(x, y);
        }

        internal void SetAnchor(Point2D newAnchor)
        {
            anchor = newAnchor;
        }


        internal ImagePoint GetPoint()
        {
            return point;
        }

        internal Point2D GetAnchor()
        {
            return anchor;
        }
    }
}

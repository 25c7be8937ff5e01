/*
 * Polygon over integer point arrays that tests single points and boxes for overlap through the
 * inherited Accepts test.
 */
namespace Barcodes
{
    internal class PolygonRegion : PointSet
    {
        public PolygonRegion(int[] xPts, int[] yPts, int n)
            : base(xPts, yPts, n)
        {
        }

        /// <summary>
        /// Coordinates are cast to int, so fractional parts are dropped before the test.
        /// </summary>
        internal bool ContainsPoint(Point2D point)
        {
            return Accepts((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// True when the polygon's bounding box lies wholly inside the element, or when an element
        /// corner falls inside the bounding box and passes Accepts; corners are tried top-left,
        /// top-right, bottom-left, bottom-right.
        /// </summary>
        internal bool IntersectsBox(BarElement element)
        {
            BarElement bounds = GetBoundingBox();
            if (!bounds.IntersectsWith(element))
            {
                return false;
            }
            if (bounds.Intersect(element).Equals(bounds))
            {
                return true;
            }
            if (bounds.Contains(element.X, element.Y) && Accepts(element.X, element.Y))
            {
                return true;
            }
            if (bounds.Contains(element.X + element.Width, element.Y) && Accepts(element.X + element.Width, element.Y))
            {
                return true;
            }
            if (bounds.Contains(element.X, element.Y + element.Height) && Accepts(element.X, element.Y + element.Height))
            {
                return true;
            }
            int right = element.X + element.Width;
            int bottom = element.Y + element.Height;
            return bounds.Contains(right, bottom) && Accepts(right, bottom);
        }
    }
}

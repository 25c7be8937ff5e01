namespace Barcodes
{
    internal class PolygonRegion : PointSet
    {
        public PolygonRegion(int[] xPts, int[] yPts, int n)
            : base(xPts, yPts, n)
        {
        }

        internal bool IsInside(int x, int y) => Accepts(x, y);

        internal BarElement GetBounds() => GetBoundingBox();

        internal bool ContainsPoint(Point2D point)
        {
            return Accepts((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// True when the box lies inside the bounds, or when one of its four corners falls in the
        /// bounding box and the polygon accepts it.
        /// </summary>
        internal bool IntersectsBox(BarElement element)
        {
            BarElement bounds = GetBoundingBox();
            if (!bounds.method_1(element))
            {
                return false;
            }
            // If the intersection with the box equals the bounds, the polygon's bounds lie fully
            // inside the box.
            if (bounds.method_2(element).Equals(bounds))
            {
                return true;
            }
            if (bounds.method_4(element.int_0, element.int_1) && Accepts(element.int_0, element.int_1))
            {
                return true;
            }
            if (bounds.method_4(element.int_0 + element.int_2, element.int_1) && Accepts(element.int_0 + element.int_2, element.int_1))
            {
                return true;
            }
            if (bounds.method_4(element.int_0, element.int_1 + element.int_3) && Accepts(element.int_0, element.int_1 + element.int_3))
            {
                return true;
            }
            int right = element.int_0 + element.int_2;
            int bottom = element.int_1 + element.int_3;
            return bounds.method_4(right, bottom) && Accepts(right, bottom);
        }
    }
}

/*
 * Holds one decoded barcode: a format code, its text and four corner points. SetCorners trims a
 * region's two side edges to an element box grown by one pixel, rounds them and stores the corners
 * with a consistent winding. Rotation then derives an angle from those stored corners. A new
 * result starts as CODE128 with empty text until the setters run.
 */
using Barcodes;
using Drawing.Shapes;

namespace Barcode
{
    internal class BarcodeResult
    {
        private int format;

        private string text;

        private float x1;

        private float y1;

        private float x2;

        private float y2;

        private float x3;

        private float y3;

        private float x4;

        private float y4;

        /// <summary>
        /// Angle in degrees, truncated toward zero, of the line from the midpoint of corners 1 and
        /// 4 to the midpoint of corners 2 and 3; the halving cancels in the ratio. Corners
        /// (0,0),(10,0),(10,10),(0,10) give atan(0/20), which is 0.
        /// </summary>
        internal int Rotation
        {
            get
            {
                double d = System.Math.Atan((y2 + y3 - y1 - y4) / (x2 + x3 - x1 - x4));
                return (int)(d * 180.0 / 3.1415926);
            }
        }

        internal float X1 => x1;

        internal float Y1 => y1;

        internal float X2 => x2;

        internal float Y2 => y2;

        internal float X3 => x3;

        internal float Y3 => y3;

        internal float X4 => x4;

        internal float Y4 => y4;

        public BarcodeResult()
        {
            format = MultiTypeBarcodeReader.CODE128;
            text = "";
        }

        /// <summary>
        /// Corners 0 to 3 and 1 to 2 form the two side edges. Each edge is clipped to the element
        /// box and written back into the region's coordinate arrays, adding 0.5 before the int cast
        /// to round non-negative values to nearest.
        /// </summary>
        internal void SetCorners(PolygonRegion region, BarElement element)
        {
            int[] xs = region.XCoords;
            int[] ys = region.YCoords;
            ScanLine first = new ScanLine(xs[0], ys[0], xs[3], ys[3]);
            ScanLine second = new ScanLine(xs[1], ys[1], xs[2], ys[2]);
            BarElement bounds = new BarElement(element.X - 1, element.Y - 1, element.Width + 2, element.Height + 2);
            first.ClipTo(bounds);
            second.ClipTo(bounds);
            xs[0] = (int)(first.GetStartX() + 0.5);
            xs[1] = (int)(second.GetStartX() + 0.5);
            xs[2] = (int)(second.GetEndX() + 0.5);
            xs[3] = (int)(first.GetEndX() + 0.5);
            ys[0] = (int)(first.GetStartY() + 0.5);
            ys[1] = (int)(second.GetStartY() + 0.5);
            ys[2] = (int)(second.GetEndY() + 0.5);
            ys[3] = (int)(first.GetEndY() + 0.5);
            // Cross product of corner 1 and corner 2 taken from corner 0; a negative sign means
            // the opposite winding, so the order is reversed and the stored corners always share
            // one orientation.
            if ((xs[1] - xs[0]) * (ys[2] - ys[0]) - (xs[2] - xs[0]) * (ys[1] - ys[0]) >= 0)
            {
                x1 = xs[0];
                y1 = ys[0];
                x2 = xs[1];
                y2 = ys[1];
                x3 = xs[2];
                y3 = ys[2];
                x4 = xs[3];
                y4 = ys[3];
            }
            else
            {
                x1 = xs[3];
                y1 = ys[3];
                x2 = xs[2];
                y2 = ys[2];
                x3 = xs[1];
                y3 = ys[1];
                x4 = xs[0];
                y4 = ys[0];
            }
        }

        internal int GetFormat()
        {
            return format;
        }

        internal void SetFormat(int value)
        {
            format = value;
        }

        internal string GetText()
        {
            return text;
        }

        internal void SetText(string value)
        {
            text = value;
        }
    }
}

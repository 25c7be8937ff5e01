/*
 * Stores a rectangular area by its top-left and bottom-right points, and decides once, when it is
 * built, whether the corners are in order. IsValid reports that result.
 */
using System.Drawing;

namespace BarcodeLib.BarcodeReader
{
    public class ScanArea
    {
        private PointF topLeftPoint;
        private PointF bottomRightPoint;
        /// <summary>
        /// Set only by the constructors, and false when the corners are reversed on either axis.
        /// </summary>
        private bool validSettings;

        /// <summary>
        /// Empty points give a zero-size area at the origin, which counts as valid.
        /// </summary>
        public ScanArea()
        {
            this.topLeftPoint = PointF.Empty;
            this.bottomRightPoint = PointF.Empty;
            this.validSettings = true;
        }
        /// <summary>
        /// This class represents the scan area of the bitmap that is being deoded.
        /// </summary>
        public ScanArea(PointF topLeftPoint, PointF bottomRightPoint)
        {
            this.topLeftPoint = topLeftPoint;
            this.bottomRightPoint = bottomRightPoint;
            // Equal coordinates pass, so a zero-width or zero-height area is valid; for example
            // (5,5)-(5,9) is valid but (5,5)-(4,9) is not.
            if (bottomRightPoint.X < topLeftPoint.X)
            {
                this.validSettings = false;
                return;
            }
            if (bottomRightPoint.Y < topLeftPoint.Y)
            {
                this.validSettings = false;
                return;
            }
            this.validSettings = true;
        }

        public PointF getBottomRightPoint()
        {
            return this.bottomRightPoint;
        }

        public PointF getTopLeftPoint()
        {
            return this.topLeftPoint;
        }

        public bool IsValid()
        {
            return this.validSettings;
        }
    }
}

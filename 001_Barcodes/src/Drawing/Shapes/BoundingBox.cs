using System.Drawing;

namespace Drawing.Shapes
{
	internal class BoundingBox
	{
		/// <summary>
		/// Whether the rectangle is valid.
		/// </summary>
		private bool isValid;
		
		// ReSharper disable NotAccessedField.Local
		/// <summary>
		/// The top left point of a rectangle.
		/// </summary>
		private PointF topLeftPoint;
		
		/// <summary>
		/// The bottom right point of a rectangle.
		/// </summary>
		private PointF bottomRightPoint;
		// ReSharper restore NotAccessedField.Local
		
		/// <summary>
		/// Initializes a rectangle covering the whole area.
		/// </summary>
		public BoundingBox()
		{
            // The default box covers the full 0..100 range and is marked valid without calling
            // Validate.
            topLeftPoint = new PointF(0, 0);
            bottomRightPoint = new PointF(100, 100);
            isValid = true;
		}
		
		/// <summary>
		/// Initialize a new instance of BoundingBox class.
		/// </summary>
		/// <param name="topLeftPoint">The top left point of a rectangle.</param>
		/// <param name="bottomRightPoint">The bottom right point of a rectangle.</param>
		public BoundingBox(PointF topLeftPoint, PointF bottomRightPoint)
		{
            this.topLeftPoint = topLeftPoint;
            this.bottomRightPoint = bottomRightPoint;
			// Points that fail validation are still stored, so callers must check IsValid() before
			// using them.
			Validate();
		}
		
		/// <summary>
		/// validates a rectangle.
		/// </summary>
		private void Validate()
		{		
			// Each coordinate must lie in 0..100 inclusive, the same range the default box treats
			// as the whole area.
			if (topLeftPoint.X < 0 || topLeftPoint.X > 100 || topLeftPoint.Y < 0 || !(topLeftPoint.Y <= 100))
			{
				this.isValid = false;
				return;
			}
			
			if (bottomRightPoint.X < 0 || bottomRightPoint.X > 100 || bottomRightPoint.Y < 0 || !(bottomRightPoint.Y <= 100))
			{
				this.isValid = false;
				return;
			}
			
			// Top-left must be strictly left of and above bottom-right, so a zero-width box such
			// as (10,10)-(10,50) is invalid.
			if (topLeftPoint.X >= bottomRightPoint.X || !(topLeftPoint.Y < bottomRightPoint.Y))
			{
				this.isValid = false;
			}
			else
			{
				this.isValid = true;
			}
		}
		
		/// <summary>
		/// Returns whether a rectangle is valid or not.
		/// </summary>
		/// <returns> TRUE if the rectangle is valid, FALSE otherwise.</returns>
		public bool IsValid()
		{
			return isValid;
			
		}
		
		/// <summary>
		/// Returns topLeftPoint.
		/// </summary>
		/// <returns>Top left point of a rectangle.</returns>
		public PointF getTopLeftPoint()
		{
			return topLeftPoint;
		}
		
		/// <summary>
		/// Returns bottomRightPoint.
		/// </summary>
		/// <returns>Bottom right point of a rectangle.</returns>
		public PointF getBottomRightPoint()
		{
			return bottomRightPoint;
		}
	}
}

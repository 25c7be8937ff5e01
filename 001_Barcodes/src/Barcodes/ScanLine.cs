using System;

namespace Barcodes
{
	/// <summary>
	/// A line segment from a start to an end point, fitted through the edges of a bar pattern.
	/// </summary>
	internal class ScanLine
	{
		private Point2D start;

		private Point2D end;

		public ScanLine(double x1, double y1, double x2, double y2)
		{
			start = new Point2D(x1, y1);
			end = new Point2D(x2, y2);
		}

		/// <summary>
		/// A new box on every call; callers widen it in place.
		/// </summary>
		internal BarElement GetBounds()
		{
			int left = (int)Math.Min(start.X, end.X);
			int top = (int)Math.Min(start.Y, end.Y);
			return new BarElement(left, top, (int)Math.Max(start.X, end.X) - left, (int)Math.Max(start.Y, end.Y) - top);
		}

		/// <summary>
		/// Distance from the point to the line through start and end.
		/// </summary>
		internal double DistanceTo(Point2D point)
		{
			double dx = end.X - start.X;
			double dy = end.Y - start.Y;
			double length = Math.Sqrt(dx * dx + dy * dy);
			if (length == 0d)
			{
				return start.DistanceTo(point);
			}
			return Math.Abs(dx * (point.Y - start.Y) - dy * (point.X - start.X)) / length;
		}

		/// <summary>
		/// Moves both ends onto the edges of the box along the line, keeping their order.
		/// </summary>
		internal void ClipTo(BarElement box)
		{
			double dx = end.X - start.X;
			double dy = end.Y - start.Y;
			double low = double.NegativeInfinity;
			double high = double.PositiveInfinity;
			if (!Clip(start.X, dx, box.X, box.X + box.Width, ref low, ref high) || !Clip(start.Y, dy, box.Y, box.Y + box.Height, ref low, ref high) || double.IsInfinity(low) || double.IsInfinity(high))
			{
				return;
			}
			double x1 = start.X, y1 = start.Y;
			start = new Point2D(x1 + dx * low, y1 + dy * low);
			end = new Point2D(x1 + dx * high, y1 + dy * high);
		}

		private static bool Clip(double origin, double delta, double min, double max, ref double low, ref double high)
		{
			if (delta == 0d)
			{
				return origin >= min && origin <= max;
			}
			double t1 = (min - origin) / delta;
			double t2 = (max - origin) / delta;
			low = Math.Max(low, Math.Min(t1, t2));
			high = Math.Min(high, Math.Max(t1, t2));
			return low <= high;
		}

		internal Point2D GetStart() { return start; }

		internal double GetStartX() { return start.X; }

		internal void SetStartX(double x) { start.X = x; }

		internal double GetStartY() { return start.Y; }

		internal void SetStartY(double y) { start.Y = y; }

		internal Point2D GetEnd() { return end; }

		internal double GetEndX() { return end.X; }

		internal void SetEndX(double x) { end.X = x; }

		internal double GetEndY() { return end.Y; }

		internal void SetEndY(double y) { end.Y = y; }
	}
}

/*
 * Holds a point with double coordinates and gives its Euclidean distance to another point or to
 * given coordinates, plus a text form.
 */
using System;
namespace Barcodes
{
	internal class Point2D
	{
		internal double X;
		internal double Y;
		public Point2D(double x, double y)
			{
				X = x;
				Y = y;
			}
		internal double DistanceTo(Point2D other)
		{
			return Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
		}
		internal double DistanceTo(double x, double y)
		{
			return Math.Sqrt((X - x) * (X - x) + (Y - y) * (Y - y));
		}
		internal string FormatText()
		{
			return "PointD: x = " + X + "  y = " + Y;
		}
	}
}

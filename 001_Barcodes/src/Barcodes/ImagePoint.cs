namespace Barcodes
{
	/// <summary>
	/// A pixel or module position; a class, so QrVersion can pass null and move it in place.
	/// </summary>
	internal class ImagePoint
	{
		internal int X;

		internal int Y;

		public ImagePoint(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}

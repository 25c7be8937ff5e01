/*
 * Holds polygon corner points as parallel x and y arrays copied from the first n input entries,
 * and computes their axis-aligned bounding box. MatrixDecoder reads indexes 0-3 as corners and
 * indexes pixels relative to the box.
 */
namespace Barcodes
{
	internal class PointSet : IRegionShape
	{
		internal int Count;

		internal int[] XCoords;

		internal int[] YCoords;

		public PointSet(int[] xPts, int[] yPts, int n)
		{
			this.Count = n;
			this.XCoords = new int[this.Count];
			this.YCoords = new int[this.Count];
			for (int i = 0; i < this.Count; i++)
			{
				this.XCoords[i] = xPts[i];
				this.YCoords[i] = yPts[i];
			}
		}

		internal bool Accepts(int x, int y)
		{
			return true;
		}

		/// <summary>
		/// Width and height are max minus min, so points from x 3 to 10 give X 3 and Width 7.
		/// </summary>
		internal BarElement GetBoundingBox()
		{
			int minX = 32767;
			int maxX = -1;
			int minY = 32767;
			int maxY = -1;
			for (int i = 0; i < this.Count; i++)
			{
				minX = ((this.XCoords[i] < minX) ? this.XCoords[i] : minX);
				maxX = ((this.XCoords[i] > maxX) ? this.XCoords[i] : maxX);
				minY = ((this.YCoords[i] < minY) ? this.YCoords[i] : minY);
				maxY = ((this.YCoords[i] > maxY) ? this.YCoords[i] : maxY);
			}
			BarElement result;
			// Points on one row or column give a box of zero height or width; only an empty set
			// yields null.
			bool hasPoints = minX <= maxX && minY <= maxY;
			if (hasPoints)
			{
				result = new BarElement(minX, minY, maxX - minX, maxY - minY);
			}
			else
			{
				result = null;
			}
			return result;
		}
	}
}

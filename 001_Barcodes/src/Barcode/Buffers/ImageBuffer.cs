/*
 * Plain holder for an image's pixel bytes, width, height and depth, plus byte arrays for each row
 * and each column.
 */
using System;

namespace Barcode.Buffers
{
	internal class ImageBuffer
	{
		internal int Version;
		internal int Width;
		internal int Height;
		internal byte[] Data;
		internal int Depth;
		internal byte[][] Rows;
		internal byte[][] Columns;
		internal ImageBuffer()
		{
		}
	}
}

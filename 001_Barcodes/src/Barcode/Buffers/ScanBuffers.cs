/*
 * Groups a byte pixel array and four integer arrays as plain fields.
 */
namespace Barcode.Buffers
{
	internal class ScanBuffers
	{
		internal ScanBuffers()
		{
		}

		internal byte[] Pixels;

		internal int[] Prefixes;

		internal int[] Suffixes;

		internal int[] Lengths;

		internal int[] Codes;
	}
}

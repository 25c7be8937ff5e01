/*
 * Plain container for one decode's working values: version, data bytes, codewords and
 * error-correction words with their counts, scan buffers, row and column segments, and placement.
 */
namespace Barcode.Buffers
{
	internal class DecodeState
	{
		internal int version;

		internal byte[] data;

		internal short[] codewords;

		internal short[] ecc;

		internal short codeCount;

		internal short eccCount;

		internal int mode;

		internal ScanBuffers start;

		internal ScanBuffers end;

		internal Segment[] rowSegments;

		internal Segment[] columnSegments;

		internal int width;

		internal int height;

		internal int left;

		internal int top;

		internal int margin;

		internal DecodeState()
		{
		}
	}
}

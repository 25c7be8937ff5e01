/*
 * Holds TIFF header fields and tests the byte-order code against the big- and little-endian
 * markers.
 */
namespace Imaging.Tiff
{
	internal class TiffHeader
	{
		internal const int FirstIfdOffset = 8;
		internal const short LittleEndianMarker = 18761;
		internal const short BigEndianMarker = 19789;
		internal short ByteOrder;
		internal short Magic;
		internal int IfdOffset;
		internal TiffHeader()
		{
		}
		internal bool IsBigEndian()
		{
			// Also false for invalid codes, so pair this with IsValidByteOrder.
			return this.ByteOrder == BigEndianMarker;
		}
		internal bool IsValidByteOrder()
		{
			return this.ByteOrder == BigEndianMarker || this.ByteOrder == LittleEndianMarker;
		}
	}
}

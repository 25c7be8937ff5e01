/*
 * Plain data holder: a byte array plus position, length, count, flag, mode and status fields.
 */
namespace Barcode.Buffers
{
	internal class FrameBuffer
	{
		internal static ushort ClearMask = 65504;
		internal byte[] Data;
		internal short Position;
		internal byte Flags;
		internal short Length;
		internal short Count;
		internal byte Mode;
		internal byte Status;
	}
}

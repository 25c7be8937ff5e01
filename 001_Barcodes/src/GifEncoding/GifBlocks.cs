namespace GifEncoding
{
	/// <summary>
	/// The GIF logical screen descriptor.
	/// </summary>
	internal class GifHeader
	{
		internal byte[] Signature;
		internal short ScreenWidth;
		internal short ScreenHeight;
		internal byte Flags;
		internal byte BackgroundIndex;
		internal byte AspectRatio;
	}

	internal class GifGraphicControl
	{
		internal byte BlockSize;
		internal byte Flags;
		internal short Delay;
		internal byte TransparentIndex;
	}

	/// <summary>
	/// Bit position and code width of the LZW coders.
	/// </summary>
	internal class BitReader
	{
		internal int BitsAvailable;
		internal int CodeMask;
		internal int BitPosition;
		internal int ByteIndex;
		internal short CodeSize;
	}
}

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
		internal byte[] byte_0 { get => Signature; set => Signature = value; }
		internal short short_0 { get => ScreenWidth; set => ScreenWidth = value; }
		internal short short_1 { get => ScreenHeight; set => ScreenHeight = value; }
		internal byte byte_1 { get => Flags; set => Flags = value; }
		internal byte byte_2 { get => BackgroundIndex; set => BackgroundIndex = value; }
		internal byte byte_3 { get => AspectRatio; set => AspectRatio = value; }
	}

	internal class GifGraphicControl
	{
		internal byte BlockSize;
		internal byte Flags;
		internal short Delay;
		internal byte TransparentIndex;
		internal byte byte_0 { get => BlockSize; set => BlockSize = value; }
		internal byte byte_1 { get => Flags; set => Flags = value; }
		internal short short_0 { get => Delay; set => Delay = value; }
		internal byte byte_2 { get => TransparentIndex; set => TransparentIndex = value; }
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
		internal int BitOffset { get => BitPosition; set => BitPosition = value; }
		internal int int_0 { get => BitsAvailable; set => BitsAvailable = value; }
		internal int int_1 { get => CodeMask; set => CodeMask = value; }
		internal int int_2 { get => BitPosition; set => BitPosition = value; }
		internal int int_4 { get => ByteIndex; set => ByteIndex = value; }
		internal short short_0 { get => CodeSize; set => CodeSize = value; }
	}
}

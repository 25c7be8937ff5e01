namespace Gif
{
	/// <summary>
	/// The frame's info header, laid out as a 40-byte BITMAPINFOHEADER.
	/// </summary>
	internal class GifHeader
	{
		internal uint Size;
		internal uint Width;
		internal uint Height;
		internal ushort Planes;
		internal ushort BitsPerPixel;
		internal uint Compression;
		internal uint ImageSize;
		internal uint XResolution;
		internal uint YResolution;
		internal uint ColorsUsed;
		internal uint ColorsImportant;

		internal GifHeader Clone()
		{
			return (GifHeader)MemberwiseClone();
		}
	}

	internal class RowMath
	{
		/// <summary>
		/// Bytes in one row, padded to a multiple of four.
		/// </summary>
		internal static int GetStride(int width, int bitsPerPixel)
		{
			return (width * bitsPerPixel + 31) / 32 * 4;
		}

		/// <summary>
		/// Fills the palette with an even gray ramp from black to white.
		/// </summary>
		internal static void SetDefaultPalette(GifImage image)
		{
			int last = image.ColorTable.Length - 1;
			for (int i = 0; i <= last; i++)
			{
				byte gray = (byte)(last == 0 ? 0 : i * 255 / last);
				image.ColorTable[i] = new PaletteEntry { Red = gray, Green = gray, Blue = gray };
			}
		}

		/// <summary>
		/// The 16 colors of one-bit CMYK: bit 0 cyan, 1 magenta, 2 yellow, 3 black.
		/// </summary>
		internal static void SetCmykPalette(GifImage image)
		{
			image.ColorTable = new PaletteEntry[16];
			for (int i = 0; i < 16; i++)
			{
				bool black = (i & 8) != 0;
				image.ColorTable[i] = new PaletteEntry
				{
					Red = (byte)(black || (i & 1) != 0 ? 0 : 255),
					Green = (byte)(black || (i & 2) != 0 ? 0 : 255),
					Blue = (byte)(black || (i & 4) != 0 ? 0 : 255)
				};
			}
		}
	}
}

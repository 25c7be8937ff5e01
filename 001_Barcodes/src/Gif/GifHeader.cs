namespace Gif
{
	/// <summary>
	/// The frame's info header, laid out as a 40-byte BITMAPINFOHEADER.
	/// </summary>
	internal class GifHeader
	{
		internal uint l;
		internal uint L;
		internal uint m;
		internal ushort ushort_0;
		internal ushort ushort_1;
		internal uint M;
		internal uint n;
		internal uint N;
		internal uint o;
		internal uint O;
		internal uint p;

		internal uint Size { get => l; set => l = value; }
		internal uint Width { get => L; set => L = value; }
		internal uint Height { get => m; set => m = value; }
		internal ushort Planes { get => ushort_0; set => ushort_0 = value; }
		internal ushort BitCount { get => ushort_1; set => ushort_1 = value; }
		internal ushort BitsPerPixel { get => ushort_1; set => ushort_1 = value; }
		internal uint Compression { get => M; set => M = value; }
		internal uint ColorMode { get => M; set => M = value; }
		internal uint ImageSize { get => n; set => n = value; }
		internal uint XPelsPerMeter { get => N; set => N = value; }
		internal uint XResolution { get => N; set => N = value; }
		internal uint YPelsPerMeter { get => o; set => o = value; }
		internal uint YResolution { get => o; set => o = value; }
		internal uint ColorsUsed { get => O; set => O = value; }
		internal uint ColorsImportant { get => p; set => p = value; }

		internal GifHeader method_0()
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

		internal static int smethod_0(int width, int bitsPerPixel) => GetStride(width, bitsPerPixel);

		/// <summary>
		/// Fills the palette with an even gray ramp from black to white.
		/// </summary>
		internal static void smethod_1(GifImage image)
		{
			int last = image.ColorTable.Length - 1;
			for (int i = 0; i <= last; i++)
			{
				byte gray = (byte)(last == 0 ? 0 : i * 255 / last);
				image.ColorTable[i] = new PaletteEntry { Red = gray, Green = gray, Blue = gray };
			}
		}

		internal static void SetDefaultPalette(GifImage image) => smethod_1(image);

		/// <summary>
		/// The 16 colors of one-bit CMYK: bit 0 cyan, 1 magenta, 2 yellow, 3 black.
		/// </summary>
		internal static void smethod_2(GifImage image)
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

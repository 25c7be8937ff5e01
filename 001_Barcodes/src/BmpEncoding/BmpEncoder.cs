using Imaging;
using Gif;
namespace BmpEncoding
{
	internal class BmpEncoder
	{
		/// <summary>
		/// Writes the frame as a BMP file: the 14-byte file header, the 40-byte info header, the
		/// palette, then the rows bottom-up. Always returns 0.
		/// </summary>
		internal static int WriteBmp(GifFrame frame, ByteStream output)
		{
			Gif.GifHeader header = frame.GetHeader();
			int rowSize = RowMath.smethod_0((int)header.L, header.ushort_1);
			BmpFileHeader fileHeader = new BmpFileHeader();
			// 16973 is 0x424D, so written little-endian it puts the two signature bytes 'B','M'
			// first.
			fileHeader.ushort_0 = 16973;
			fileHeader.ushort_1 = 0;
			fileHeader.ushort_2 = 0;
			// The pixel data starts after the 14 + 40 = 54 header bytes plus the palette, so this
			// offset must track the palette size.
			fileHeader.uint_1 = (uint)(54L + frame.GetColorTableSize());
			// The file size is the pixel-data offset plus padded row size times row count. For
			// example, with a 1078 offset, 100-byte rows and 50 rows it is 6078.
			fileHeader.uint_0 = (uint)((long)((ulong)fileHeader.uint_1) + (long)((ulong)rowSize * (ulong)header.m));
			output.method_13(fileHeader.ushort_0);
			output.method_18(fileHeader.uint_0, false);
			output.method_14(fileHeader.ushort_1, false);
			output.method_14(fileHeader.ushort_2, false);
			output.method_18(fileHeader.uint_1, false);
			output.method_18(header.l, false);
			output.method_18(header.L, false);
			output.method_18(header.m, false);
			output.method_14(header.ushort_0, false);
			output.method_14(header.ushort_1, false);
			output.method_18(header.M, false);
			output.method_18(header.n, false);
			output.method_18(header.N, false);
			output.method_18(header.o, false);
			output.method_18(header.O, false);
			output.method_18(header.p, false);
			PaletteEntry[] palette = frame.GetColorTable();
			if (palette != null && palette.Length > 0)
			{
				// Each palette entry takes four bytes in BMP order: blue, green, red, reserved.
				byte[] paletteBytes = new byte[palette.Length << 2];
				int index = 0;
				for (int i = 0; i < palette.Length; i++)
				{
					paletteBytes[index++] = palette[i].Blue;
					paletteBytes[index++] = palette[i].Green;
					paletteBytes[index++] = palette[i].Red;
					paletteBytes[index++] = palette[i].Reserved;
				}
				output.method_21(paletteBytes, 0, paletteBytes.Length);
			}
			byte[] rowData = new byte[rowSize];
			// BMP stores rows bottom-up, so pass j reads source row m - 1 - j. For example, with m
			// = 4 the order is 3, 2, 1, 0.
			for (int j = 0; j < (int)header.m; j++)
			{
				frame.ReadRow(rowData, (int)((long)((ulong)header.m) - (long)j - 1L), rowData.Length);
				output.method_21(rowData, 0, rowData.Length);
			}
			return 0;
		}

		/// <summary>
		/// Builds the same BMP layout as WriteBmp in a buffer sized to the computed file size. This
		/// must stay byte-for-byte in step with WriteBmp.
		/// </summary>
		internal static Class50 BuildBmpBuffer(GifFrame frame)
		{
			Gif.GifHeader header = frame.GetHeader();
			int rowSize = RowMath.smethod_0((int)header.L, header.ushort_1);
			BmpFileHeader fileHeader = new BmpFileHeader();
			fileHeader.ushort_0 = 16973;
			fileHeader.ushort_1 = 0;
			fileHeader.ushort_2 = 0;
			fileHeader.uint_1 = (uint)(54L + frame.GetColorTableSize());
			fileHeader.uint_0 = (uint)((long)((ulong)fileHeader.uint_1) + (long)((ulong)rowSize * (ulong)header.m));
			Class50 buffer = new Class50((int)fileHeader.uint_0);
			buffer.method_4(fileHeader.ushort_0);
			buffer.method_9(fileHeader.uint_0, false);
			buffer.method_5(fileHeader.ushort_1, false);
			buffer.method_5(fileHeader.ushort_2, false);
			buffer.method_9(fileHeader.uint_1, false);
			buffer.method_9(header.l, false);
			buffer.method_9(header.L, false);
			buffer.method_9(header.m, false);
			buffer.method_5(header.ushort_0, false);
			buffer.method_5(header.ushort_1, false);
			buffer.method_9(header.M, false);
			buffer.method_9(header.n, false);
			buffer.method_9(header.N, false);
			buffer.method_9(header.o, false);
			buffer.method_9(header.O, false);
			buffer.method_9(header.p, false);
			PaletteEntry[] palette = frame.GetColorTable();
			if (palette != null && palette.Length > 0)
			{
				byte[] paletteBytes = new byte[palette.Length << 2];
				int index = 0;
				for (int i = 0; i < palette.Length; i++)
				{
					paletteBytes[index++] = palette[i].Blue;
					paletteBytes[index++] = palette[i].Green;
					paletteBytes[index++] = palette[i].Red;
					paletteBytes[index++] = palette[i].Reserved;
				}
				buffer.method_12(paletteBytes, 0, paletteBytes.Length);
			}
			byte[] rowData = new byte[rowSize];
			for (int j = 0; j < (int)header.m; j++)
			{
				frame.ReadRow(rowData, (int)((long)((ulong)header.m) - (long)j - 1L), rowData.Length);
				buffer.method_12(rowData, 0, rowData.Length);
			}
			return buffer;
		}
	}
}

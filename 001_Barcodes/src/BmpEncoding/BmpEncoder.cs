/*
 * Writes an image frame out as a BMP file. The output is a 14-byte file header, then the frame
 * header's 40 bytes of info fields, then any colour table as four-byte blue, green, red, reserved
 * entries, then the pixel rows from bottom to top. WriteBmp streams this to a given ByteStream and
 * returns 0. BuildBmpBuffer writes the same bytes into a new MemoryByteStream sized to the
 * computed file size and returns that stream. Both take the row length from RowMath.GetStride and
 * read rows through the frame's ReadRow.
 */
using Imaging;
using Gif;
namespace BmpEncoding
{
	internal class BmpEncoder
	{
		internal static int WriteBmp(GifFrame frame, ByteStream output)
		{
			Gif.GifHeader header = frame.GetHeader();
			// rowSize is the byte length of one stored row, and also the length passed to each
			// ReadRow call.
			int rowSize = RowMath.GetStride((int)header.Width, header.BitsPerPixel);
			BmpFileHeader fileHeader = new BmpFileHeader();
			// 16973 is 0x424D, so written big-endian it puts the two signature bytes 'B','M'
			// first.
			fileHeader.Type = 16973;
			fileHeader.Reserved1 = 0;
			fileHeader.Reserved2 = 0;
			// 54 covers the 14 bytes of file header plus the 40 bytes of info header written
			// below. The colour table size is added as bytes; for example, 1024 gives a pixel data
			// offset of 1078.
			fileHeader.DataOffset = (uint)(54L + frame.GetColorTableSize());
			// File size is the data offset plus one rowSize per row, computed in 64 bits before it
			// is narrowed to uint. For example, offset 1078 with rowSize 100 and Height 50 gives
			// 6078.
			fileHeader.FileSize = (uint)((long)((ulong)fileHeader.DataOffset) + (long)((ulong)rowSize * (ulong)header.Height));
			output.WriteUInt16(fileHeader.Type);
			output.WriteUInt32(fileHeader.FileSize, false);
			output.WriteUInt16(fileHeader.Reserved1, false);
			output.WriteUInt16(fileHeader.Reserved2, false);
			output.WriteUInt32(fileHeader.DataOffset, false);
			output.WriteUInt32(header.Size, false);
			output.WriteUInt32(header.Width, false);
			output.WriteUInt32(header.Height, false);
			output.WriteUInt16(header.Planes, false);
			output.WriteUInt16(header.BitsPerPixel, false);
			output.WriteUInt32(header.Compression, false);
			output.WriteUInt32(header.ImageSize, false);
			output.WriteUInt32(header.XResolution, false);
			output.WriteUInt32(header.YResolution, false);
			output.WriteUInt32(header.ColorsUsed, false);
			output.WriteUInt32(header.ColorsImportant, false);
			PaletteEntry[] palette = frame.GetColorTable();
			// DataOffset counts GetColorTableSize bytes for this table, at four bytes per entry;
			// for example, 256 entries take 1024 bytes.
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
				output.Write(paletteBytes, 0, paletteBytes.Length);
			}
			byte[] rowData = new byte[rowSize];
			// BMP stores rows bottom-up, so pass j reads source row Height - 1 - j. For example,
			// with Height = 4 the order is 3, 2, 1, 0.
			for (int j = 0; j < (int)header.Height; j++)
			{
				frame.ReadRow(rowData, (int)(header.Height - j - 1L), rowData.Length);
				output.Write(rowData, 0, rowData.Length);
			}
			return 0;
		}

		internal static MemoryByteStream BuildBmpBuffer(GifFrame frame)
		{
			Gif.GifHeader header = frame.GetHeader();
			int rowSize = RowMath.GetStride((int)header.Width, header.BitsPerPixel);
			BmpFileHeader fileHeader = new BmpFileHeader();
			fileHeader.Type = 16973;
			fileHeader.Reserved1 = 0;
			fileHeader.Reserved2 = 0;
			fileHeader.DataOffset = (uint)(54L + frame.GetColorTableSize());
			fileHeader.FileSize = (uint)((long)((ulong)fileHeader.DataOffset) + (long)((ulong)rowSize * (ulong)header.Height));
			// The stream is created with room for FileSize bytes, which the header, colour table
			// and rows below are meant to fill.
			MemoryByteStream buffer = new MemoryByteStream((int)fileHeader.FileSize);
			buffer.WriteUInt16(fileHeader.Type);
			buffer.WriteUInt32(fileHeader.FileSize, false);
			buffer.WriteUInt16(fileHeader.Reserved1, false);
			buffer.WriteUInt16(fileHeader.Reserved2, false);
			buffer.WriteUInt32(fileHeader.DataOffset, false);
			buffer.WriteUInt32(header.Size, false);
			buffer.WriteUInt32(header.Width, false);
			buffer.WriteUInt32(header.Height, false);
			buffer.WriteUInt16(header.Planes, false);
			buffer.WriteUInt16(header.BitsPerPixel, false);
			buffer.WriteUInt32(header.Compression, false);
			buffer.WriteUInt32(header.ImageSize, false);
			buffer.WriteUInt32(header.XResolution, false);
			buffer.WriteUInt32(header.YResolution, false);
			buffer.WriteUInt32(header.ColorsUsed, false);
			buffer.WriteUInt32(header.ColorsImportant, false);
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
				buffer.Write(paletteBytes, 0, paletteBytes.Length);
			}
			byte[] rowData = new byte[rowSize];
			// Rows are appended from bottom to top, as in WriteBmp.
			for (int j = 0; j < (int)header.Height; j++)
			{
				frame.ReadRow(rowData, (int)(header.Height - j - 1L), rowData.Length);
				buffer.Write(rowData, 0, rowData.Length);
			}
			return buffer;
		}
	}
}

/*
 * Parses a BMP file from a ByteStream into a GifImage header and palette, then streams its pixel
 * rows into a GifFrame. ReadBmp seeks to the start and reads the 14-byte file header and the info
 * header. It widens a 12-byte core header into the 40-byte layout, builds the palette and seeks to
 * the pixel data. The frame receives the image through CopyFrom before ReadRows writes rows into
 * it. The sign of the stored height decides the row order.
 */
using Imaging;
using Gif;
namespace BmpEncoding
{
	internal class BmpReader
	{
		private const uint BmpSignature = 16973u;
		internal static int ReadBmp(GifFrame frame, ByteStream stream)
		{
			bool topDown = false;
			stream.Seek(0L);
			BmpFileHeader fileHeader = new BmpFileHeader();
			fileHeader.Type = stream.ReadUInt16();
			fileHeader.FileSize = stream.ReadUInt32(false);
			fileHeader.Reserved1 = stream.ReadUInt16(false);
			fileHeader.Reserved2 = stream.ReadUInt16(false);
			fileHeader.DataOffset = stream.ReadUInt32(false);
			GifImage image = new GifImage();
			image.Header = new GifHeader();
			image.Header.Size = stream.ReadUInt32(false);
			int headerSize = (int)image.Header.Size;
			// A 12-byte core header has 16-bit width and height and no compression or size fields.
			// It is widened to the 40-byte form, with ImageSize set to stride times height.
			// headerSize keeps the original 12 for the palette step.
			if (image.Header.Size == 12u)
			{
				image.Header.Width = stream.ReadUInt16(false);
				image.Header.Height = stream.ReadUInt16(false);
				image.Header.Planes = stream.ReadUInt16(false);
				image.Header.BitsPerPixel = stream.ReadUInt16(false);
				image.Header.Size = 40u;
				image.Header.Compression = 0u;
				image.Header.ImageSize = (uint)(RowMath.GetStride((int)image.Header.Width, image.Header.BitsPerPixel) * (long)image.Header.Height);
				image.Header.XResolution = 0u;
				image.Header.YResolution = 0u;
				image.Header.ColorsUsed = 0u;
				image.Header.ColorsImportant = 0u;
			}
			else
			{
				image.Header.Width = stream.ReadUInt32(false);
				int height = stream.ReadInt32(false);
				// A negative height marks rows stored top to bottom; for example, -100 gives
				// Height 100 and topDown true.
				if (height < 0)
				{
					image.Header.Height = (uint)(-height);
					topDown = true;
				}
				else
				{
					image.Header.Height = (uint)height;
				}
				image.Header.Planes = stream.ReadUInt16(false);
				image.Header.BitsPerPixel = stream.ReadUInt16(false);
				image.Header.Compression = stream.ReadUInt32(false);
				image.Header.ImageSize = stream.ReadUInt32(false);
				image.Header.XResolution = stream.ReadUInt32(false);
				image.Header.YResolution = stream.ReadUInt32(false);
				image.Header.ColorsUsed = stream.ReadUInt32(false);
				image.Header.ColorsImportant = stream.ReadUInt32(false);
			}
			// The palette starts right after the 14-byte file header plus the declared info-header
			// length.
			stream.Seek(14 + headerSize);
			if (image.Header.BitsPerPixel <= 8)
			{
				// A depth of up to 8 bits always gets a full palette of 1 << bpp entries (8 bits
				// gives 256), whatever ColorsUsed says. Core-header entries take 3 bytes (blue,
				// green, red); others take 4, including a reserved byte.
				image.ColorTable = new PaletteEntry[1 << image.Header.BitsPerPixel];
				for (int i = 0; i < image.ColorTable.Length; i++)
				{
					image.ColorTable[i] = new PaletteEntry();
				}
				if (headerSize == 12)
				{
					for (int j = 0; j < image.ColorTable.Length; j++)
					{
						image.ColorTable[j].Blue = stream.ReadByte();
						image.ColorTable[j].Green = stream.ReadByte();
						image.ColorTable[j].Red = stream.ReadByte();
					}
				}
				else
				{
					for (int k = 0; k < image.ColorTable.Length; k++)
					{
						image.ColorTable[k].Blue = stream.ReadByte();
						image.ColorTable[k].Green = stream.ReadByte();
						image.ColorTable[k].Red = stream.ReadByte();
						image.ColorTable[k].Reserved = stream.ReadByte();
					}
				}
			}
			else
			{
				// 16-bit images get a 256-entry default palette from RowMath; deeper depths leave
				// ColorTable null.
				if (image.Header.BitsPerPixel == 16)
				{
					image.ColorTable = new PaletteEntry[256];
					for (int l = 0; l < image.ColorTable.Length; l++)
					{
						image.ColorTable[l] = new PaletteEntry();
					}
					RowMath.SetDefaultPalette(image);
				}
			}
			// Pixel data is read from the offset stated in the file header, not from where the
			// palette ended.
			stream.Seek(fileHeader.DataOffset);
			frame.CopyFrom(image);
			BmpReader.ReadRows(image, stream, frame, topDown);
			return 0;
		}
		private static int ReadRows(GifImage image, ByteStream stream, GifFrame frame, bool topDown)
		{
			// Each stored row is read in full at the RowMath stride, and that many bytes are
			// passed to WriteRow.
			int stride = RowMath.GetStride((int)image.Header.Width, image.Header.BitsPerPixel);
			// A stride of zero or less returns -1 before any row is read.
			if (stride <= 0)
			{
				return -1;
			}
			byte[] line = new byte[stride];
			if (topDown)
			{
				for (int i = 0; i < image.Header.Height; i++)
				{
					stream.Read(line, 0, line.Length);
					frame.WriteRow(line, i, line.Length);
				}
			}
			else
			{
				// Bottom-up files store the last image row first, so rows are filled from Height -
				// 1 down to 0; a 3-row image writes rows 2, 1, 0.
				for (int j = (int)image.Header.Height - 1; j >= 0; j--)
				{
					stream.Read(line, 0, line.Length);
					frame.WriteRow(line, j, line.Length);
				}
			}
			return 0;
		}
	}
}

/*
 * Decodes the first image of a GIF stream into a GifFrame. ReadGif parses the screen header and a
 * global color table laid over a gray default palette. It skips extension blocks while keeping
 * graphic control fields, reads the image descriptor and any local table, and copies the built
 * GifImage header and palette into the frame. DecodeImage then runs LZW over the data sub-blocks.
 * ReadCode pulls little-endian codes from a shared buffer, and PackPixels packs low-depth rows
 * before each WriteRow. Interlaced images are placed in the four GIF pass orders.
 */
using Imaging;
using Gif;
using System;
namespace GifEncoding
{
	internal class GifReader
	{
		internal static int ReadGif(GifFrame frame, ByteStream stream)
		{
			stream.Seek(0L);
			GifHeader header = new GifHeader();
			header.Signature = new byte[6];
			stream.Read(header.Signature, 0, 6);
			header.ScreenWidth = stream.ReadInt16(false);
			header.ScreenHeight = stream.ReadInt16(false);
			header.Flags = stream.ReadByte();
			header.BackgroundIndex = stream.ReadByte();
			header.AspectRatio = stream.ReadByte();
			// Default palette is a gray ramp: entry n holds (n, n, n) for n from 0 to 255, 768
			// bytes in all. Any color table read later overwrites it from the start.
			byte[] palette = new byte[768];
			int index = 0;
			int offset = 0;
			while (offset < 768)
			{
				palette[offset] = (byte)index;
				palette[offset + 1] = (byte)index;
				palette[offset + 2] = (byte)index;
				offset += 3;
				index++;
			}
			// Bit 7 of the screen flags signals a global color table; the low 3 bits give its
			// size.
			if ((header.Flags & 128) != 0)
			{
				GifReader.ReadColorTable(header.Flags & 7, palette, stream);
			}
			// The next byte is 33 for an extension introducer or 44 for an image separator.
			byte marker = stream.ReadByte();
			GifGraphicControl control = new GifGraphicControl();
			control.Flags = 0;
			control.TransparentIndex = 0;
			if (marker == 33)
			{
				while (marker == 33)
				{
					marker = stream.ReadByte();
					// For the graphic control label 249, its fields are read first. The sub-block
					// loop below then consumes only its zero terminator. For any other extension,
					// the loop skips each length-prefixed sub-block until a zero length.
					if (marker == 249)
					{
						control.BlockSize = stream.ReadByte();
						control.Flags = stream.ReadByte();
						control.Delay = stream.ReadInt16();
						control.TransparentIndex = stream.ReadByte();
					}
					do
					{
						marker = stream.ReadByte();
						stream.SeekRelative(marker & 255);
					}
					while (marker != 0);
					// Reads the next introducer; extensions keep being skipped while it is 33.
					marker = stream.ReadByte();
				}
			}
			else
			{
				// Without an extension, bytes are scanned until an image separator 44 appears.
				if (marker != 44)
				{
					while (marker != 44)
					{
						marker = stream.ReadByte();
					}
				}
			}
			GifImageDescriptor descriptor = new GifImageDescriptor();
			descriptor.Left = stream.ReadInt16(false);
			descriptor.Top = stream.ReadInt16(false);
			descriptor.Width = stream.ReadInt16(false);
			descriptor.Height = stream.ReadInt16(false);
			descriptor.Flags = (short)(stream.ReadByte() & 255);
			GifImage image = new GifImage();
			image.Header = new Gif.GifHeader();
			if ((control.Flags & 1) != 0)
			{
				image.Header.ColorsUsed = 0u;
			}
			else
			{
				image.Header.ColorsUsed = 0u;
			}
			if ((descriptor.Flags & 128) != 0)
			{
				GifReader.ReadColorTable(descriptor.Flags & 7, palette, stream);
			}
			// This byte is the LZW minimum code size. It is stored in the high byte of
			// descriptor.Flags, so DecodeImage receives the flags and the root size in one int.
			marker = stream.ReadByte();
			descriptor.Flags |= (short)((marker & 255) << 8);
			GifReader.SetImageHeader(descriptor, image);
			// Palette size follows the chosen depth (256 entries for 8 bits, 16 for 4), filled
			// from the palette buffer in red, green, blue order.
			int colorCount = 1 << image.Header.BitsPerPixel;
			image.ColorTable = new PaletteEntry[colorCount];
			for (int entry = 0; entry < colorCount; entry++)
			{
				image.ColorTable[entry] = new PaletteEntry();
			}
			index = 0;
			for (int entry = 0; entry != colorCount; entry++)
			{
				image.ColorTable[entry].Red = palette[index++];
				image.ColorTable[entry].Green = palette[index++];
				image.ColorTable[entry].Blue = palette[index++];
			}
			int result = frame.CopyFrom(image);
			if (result < 0)
			{
				return result;
			}
			// ReadCode appends up to 30 sub-blocks of at most 255 bytes, plus a few carried bytes,
			// into this buffer.
			byte[] buffer = new byte[30300];
			return GifReader.DecodeImage(stream, buffer, image, descriptor.Flags, frame);
		}
		private static int ReadColorTable(int sizeBits, byte[] palette, ByteStream stream)
		{
			// Addition binds before the shift, so a size field n reads 2^(n+1) entries of 3 bytes
			// each; n = 7 reads 256 entries, 768 bytes, into the start of the palette.
			int count = 1 << (sizeBits & 7) + 1;
			stream.Read(palette, 0, count * 3);
			return 0;
		}
		private static void SetImageHeader(GifImageDescriptor descriptor, GifImage image)
		{
			// Depth comes from the descriptor's table-size bits. 32 to 256 colors give 8 bits,
			// exactly 2 colors also give 8, and 4 to 16 colors give 4. For example, size bits 0
			// mean 2 colors and 8 bits.
			int colorCount = 1 << (descriptor.Flags & 7) + 1;
			byte bitCount;
			if (colorCount <= 256 && colorCount > 16)
			{
				bitCount = 8;
			}
			else
			{
				if (colorCount == 2)
				{
					bitCount = 8;
				}
				else
				{
					bitCount = 4;
				}
			}
			// Width and height are cast to ushort, so stored values above 32767 are read as
			// positive.
			int stride = (ushort)descriptor.Width;
			int height = (ushort)descriptor.Height;
			stride = RowMath.GetStride(stride, bitCount);
			long imageSize = (long)stride * height;
			image.Header.Size = 40u;
			image.Header.Width = (uint)(ushort)descriptor.Width;
			image.Header.Height = (uint)(ushort)descriptor.Height;
			image.Header.Planes = 1;
			image.Header.BitsPerPixel = bitCount;
			image.Header.Compression = 0u;
			image.Header.ImageSize = (uint)imageSize;
			image.Header.XResolution = 0u;
			image.Header.YResolution = 0u;
			image.Header.ColorsImportant = 0u;
		}
		private static int DecodeImage(ByteStream stream, byte[] buffer, GifImage image, int flags, GifFrame frame)
		{
			int previousCode = 0;
			int nextLimit = 0;
			DictEntry[] table = new DictEntry[4097];
			for (int entry = 0; entry < 4097; entry++)
			{
				table[entry] = new DictEntry();
			}
			// A zero high byte (minimum code size) is replaced by the table-size bits plus one;
			// size bits 7 give root size 8.
			if (flags >> 8 == 0)
			{
				flags = (flags & 7) + 1 << 8;
			}
			int rootSize = flags >> 8;
			// Clear code is 2^root and end code one more; root 8 gives 256 and 257, and new
			// entries start at 258.
			int clearCode = 1 << (flags >> 8);
			int endCode = clearCode + 1;
			// Root sizes above 8 are replaced by the table-size bits plus one.
			if (rootSize > 8)
			{
				flags = (flags & 7) + 1 << 8;
				rootSize = flags >> 8;
				clearCode = 1 << (flags >> 8);
				endCode = clearCode + 1;
			}
			bool interlaced = false;
			// Bit 6 of the descriptor flags marks an interlaced image.
			if ((flags & 64) != 0)
			{
				interlaced = true;
			}
			if (image.Header.Width == 0u)
			{
				return 0;
			}
			// Holds ten rows of unpacked pixels plus 500 bytes. A decoded string that would
			// overrun it ends decoding with 0.
			byte[] pixels = new byte[image.Header.Width * 10u + 500u];
			int stride = RowMath.GetStride((int)image.Header.Width, image.Header.BitsPerPixel);
			int pass = 0;
			int row = 0;
			int rowsWritten = 0;
			int pixelCount = 0;
			BitReader reader = new BitReader();
			reader.BitPosition = 0;
			reader.BitsAvailable = 0;
			// Codes start one bit wider than the root size: 9 bits with mask 511 for root 8.
			reader.CodeSize = (short)(rootSize + 1);
			reader.CodeMask = (1 << reader.CodeSize) - 1;
			int nextCode = clearCode + 2;
			int code = GifReader.ReadCode(stream, reader, buffer);
			// The data must open with a clear code; otherwise -3 is returned and no row is
			// written.
			if (code == clearCode)
			{
				// Only the first 256 entries are reset to single-byte strings, whatever the root
				// size.
				for (nextCode = 0; nextCode < 256; nextCode++)
				{
					table[nextCode].Suffix = (byte)nextCode;
					table[nextCode].Length = 1;
					table[nextCode].Prefix = -1;
				}
				nextCode = clearCode + 2;
				nextLimit = 1 << reader.CodeSize;
				int firstCode = GifReader.ReadCode(stream, reader, buffer);
				// A first code at or above the clear code cannot be a literal, so decoding stops
				// with 0.
				if (firstCode >= clearCode)
				{
					return 0;
				}
				pixels[pixelCount++] = (byte)firstCode;
				previousCode = firstCode;
				while ((code = GifReader.ReadCode(stream, reader, buffer)) != endCode)
				{
					// Codes arriving after the last row end decoding with 0.
					if (rowsWritten >= image.Header.Height)
					{
						return 0;
					}
					if (code == clearCode)
					{
						for (nextCode = 0; nextCode < 256; nextCode++)
						{
							table[nextCode].Suffix = (byte)nextCode;
							table[nextCode].Length = 1;
							table[nextCode].Prefix = -1;
						}
						reader.CodeSize = (short)(rootSize + 1);
						reader.CodeMask = (1 << reader.CodeSize) - 1;
						nextCode = clearCode + 2;
						nextLimit = 1 << reader.CodeSize;
						code = GifReader.ReadCode(stream, reader, buffer);
						if (code >= clearCode)
						{
							return 0;
						}
						pixels[pixelCount++] = (byte)code;
						previousCode = code;
					}
					else
					{
						// Known code: its string is written backwards from its end position by
						// following Prefix links. The new entry is the previous string plus this
						// string's first byte.
						if (code < nextCode)
						{
							if (pixelCount + table[code].Length > pixels.Length)
							{
								return 0;
							}
							// Once 4096 entries exist, the table stops growing and the code size
							// stays at 12.
							if (nextCode < 4096)
							{
								table[nextCode].Length = table[previousCode].Length + 1;
							}
							int walk = code;
							pixelCount += table[code].Length;
							int position = pixelCount - 1;
							while (walk >= 0)
							{
								pixels[position--] = table[walk].Suffix;
								walk = table[walk].Prefix;
							}
							position++;
							if (nextCode < 4096)
							{
								table[nextCode].Suffix = pixels[position];
								table[nextCode].Prefix = previousCode;
							}
							previousCode = code;
							// Reaching nextLimit widens codes: for root 8, codes grow from 9 to 10
							// bits right after entry 511 is assigned.
							if (nextCode < 4096 && ++nextCode == nextLimit)
							{
								if (reader.CodeSize != 12)
								{
									reader.CodeSize++;
								}
								reader.CodeMask = (1 << reader.CodeSize) - 1;
								nextLimit <<= 1;
							}
						}
						else
						{
							// The code names the entry being defined, so its string is the
							// previous string plus that string's first byte, which is also copied
							// into the last slot.
							if (code == nextCode)
							{
								if (pixelCount + table[previousCode].Length + 1 > pixels.Length)
								{
									return 0;
								}
								table[nextCode].Length = table[previousCode].Length + 1;
								int walk = previousCode;
								pixelCount += table[nextCode].Length;
								int position = pixelCount - 2;
								while (walk >= 0)
								{
									pixels[position--] = table[walk].Suffix;
									walk = table[walk].Prefix;
								}
								position++;
								table[nextCode].Suffix = pixels[position];
								table[nextCode].Prefix = previousCode;
								pixels[pixelCount - 1] = pixels[position];
								previousCode = code;
								if (++nextCode == nextLimit)
								{
									if (reader.CodeSize != 12)
									{
										reader.CodeSize++;
									}
									reader.CodeMask = (1 << reader.CodeSize) - 1;
									nextLimit <<= 1;
								}
							}
							else
							{
								return 0;
							}
						}
					}
					// Each full width of decoded pixels becomes one row; leftover bytes are
					// shifted to the front for the next row.
					while (pixelCount >= image.Header.Width)
					{
						// At depths of 4 bits or less, pixels are packed in place first, so
						// WriteRow gets the stride computed for that depth.
						if (image.Header.BitsPerPixel <= 4)
						{
							GifReader.PackPixels(pixels, (int)image.Header.Width, image.Header.BitsPerPixel);
						}
						// Non-interlaced images, and interlaced ones under 8 rows, are written in
						// decode order.
						if (!interlaced || image.Header.Height < 8u)
						{
							row = rowsWritten;
						}
						int result = frame.WriteRow(pixels, row, stride);
						if (result < 0)
						{
							return result;
						}
						if (pixelCount > image.Header.Width)
						{
							Array.Copy(pixels, image.Header.Width, pixels, 0L, pixelCount - image.Header.Width);
						}
						pixelCount -= (int)image.Header.Width;
						rowsWritten++;
						// Pass 0 writes rows 0, 8, 16, and so on; pass 1 starts at 4 in steps of
						// 8; pass 2 starts at 2 in steps of 4; pass 3 starts at 1 in steps of 2. A
						// 10-row image decodes into rows 0, 8, 4, 2, 6, 1, 3, 5, 7, 9.
						if (interlaced)
						{
							if (pass == 0)
							{
								if ((row += 8) >= image.Header.Height)
								{
									row = 4;
									pass++;
								}
							}
							else
							{
								if (pass == 1)
								{
									if ((row += 8) >= image.Header.Height)
									{
										row = 2;
										pass++;
									}
								}
								else
								{
									if (pass == 2)
									{
										if ((row += 4) >= image.Header.Height)
										{
											row = 1;
											pass++;
										}
									}
									else
									{
										if (pass == 3)
										{
											row += 2;
										}
									}
								}
							}
						}
					}
				}
				return 0;
			}
			return -3;
		}
		private static int ReadCode(ByteStream stream, BitReader reader, byte[] buffer)
		{
			// When fewer bits remain than a code needs, the unread tail bytes move to the buffer
			// front and up to 30 sub-blocks are appended. A short read returns 32767.
			if (reader.BitsAvailable < (reader.CodeSize & 65535))
			{
				int length;
				if (reader.BitsAvailable != 0)
				{
					int source = reader.BitPosition >> 3;
					length = reader.BitsAvailable / 8;
					if (reader.BitsAvailable % 8 != 0)
					{
						length++;
					}
					for (int index = 0; index != (length & 255); index++)
					{
						buffer[index] = buffer[source++];
					}
					reader.BitPosition &= 7;
				}
				else
				{
					length = 0;
					reader.BitPosition = 0;
				}
				int blocks = 0;
				int blockSize = 1;
				while (blocks != 30 && blockSize != 0)
				{
					blockSize = stream.ReadByte() & 255;
					if (blockSize != 0)
					{
						int read = stream.Read(buffer, length, blockSize);
						if (read != blockSize)
						{
							return 32767;
						}
						length += blockSize;
						reader.BitsAvailable += blockSize * 8;
						blocks++;
					}
				}
			}
			// Codes are least-significant-bit first: three bytes are joined little-endian and
			// shifted by the bit offset. A 12-bit code at offset 7 still fits within 24 bits.
			int offset = reader.BitPosition >> 3;
			int bits = buffer[offset + 2] & 255;
			bits <<= 8;
			bits |= buffer[offset + 1] & 255;
			bits <<= 8;
			bits |= buffer[offset] & 255;
			int code = bits >> (reader.BitPosition & 7) & reader.CodeMask;
			reader.BitPosition += reader.CodeSize;
			reader.BitsAvailable -= reader.CodeSize;
			return code;
		}
		private static void PackPixels(byte[] buffer, int count, int bitCount)
		{
			// At 1 bit, each pixel's low bit is set most-significant first, eight per byte, and a
			// final partial byte is stored too. At 4 bits, pixel pairs become the high and low
			// nibbles of one byte. Packing works in place because the write index never passes the
			// read index.
			if (bitCount == 1)
			{
				int packed = 0;
				int target = 0;
				int mask = 128;
				for (int index = 0; index < count; index++)
				{
					if ((buffer[index] & 1) != 0)
					{
						packed |= mask;
					}
					mask >>= 1;
					if (mask == 0)
					{
						mask = 128;
						buffer[target] = (byte)packed;
						packed = 0;
						target++;
					}
				}
				buffer[target] = (byte)packed;
			}
			else
			{
				if (bitCount == 4)
				{
					int target = 0;
					for (int index = 0; index < count; index += 2)
					{
						buffer[target] = (byte)(buffer[index] << 4);
						buffer[target] |= (byte)(buffer[index + 1] & 15);
						target++;
					}
				}
			}
		}
	}
}

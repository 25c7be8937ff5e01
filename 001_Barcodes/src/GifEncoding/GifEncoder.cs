using System;
using Imaging;
using Gif;

namespace GifEncoding
{
	internal class GifEncoder
	{
		/// <summary>
		/// Writes the frame as a single-image GIF. Returns -1 when more than 8 bits per pixel are
		/// requested, and -9 when writing image data fails.
		/// </summary>
		internal static int WriteGif(GifFrame frame, ByteStream output)
		{
			if (frame.GetHeader().ushort_1 > 8)
			{
				return -1;
			}
			Gif.GifHeader header = frame.GetHeader();
			GifHeader screen = new GifHeader();
			screen.byte_0 = new byte[8];
			screen.byte_0[0] = 71;
			screen.byte_0[1] = 73;
			screen.byte_0[2] = 70;
			screen.byte_0[3] = 56;
			// Writes version "89a" when bit 0x1000 of O is set, otherwise "87a". The same bit adds
			// the graphic control block.
			screen.byte_0[4] = (byte)(((header.O & 4096u) == 0u) ? 55 : 57);
			screen.byte_0[5] = 97;
			screen.short_0 = (short)header.L;
			screen.short_1 = (short)header.m;
			if (header.ushort_1 == 1)
			{
				// 1-bit images still get a full 256-entry global table (size code 7), which is why
				// the 135 flag is used.
				screen.byte_1 = 135;
			}
			else
			{
				screen.byte_1 = (byte)(128 | header.ushort_1 - 1);
			}
			screen.byte_2 = 0;
			screen.byte_3 = 0;
			output.Write(screen.byte_0, 0, 6);
			output.WriteInt16(screen.short_0, false);
			output.WriteInt16(screen.short_1, false);
			output.WriteByte(screen.byte_1);
			output.WriteByte(screen.byte_2);
			output.WriteByte(screen.byte_3);
			PaletteEntry[] palette = frame.GetColorTable();
			byte[] colorTable = new byte[768];
			int colorCount;
			if (header.ushort_1 == 1)
			{
				// Only entries 0 and 1 are set, to black and white. The rest of the 768-byte table
				// stays zero.
				colorCount = 256;
				colorTable[0] = 0;
				colorTable[1] = 0;
				colorTable[2] = 0;
				colorTable[3] = 255;
				colorTable[4] = 255;
				colorTable[5] = 255;
			}
			else
			{
				colorCount = 1 << (int)header.ushort_1;
				int index = 0;
				for (int i = 0; i != colorCount; i++)
				{
					colorTable[index++] = palette[i].Red;
					colorTable[index++] = palette[i].Green;
					colorTable[index++] = palette[i].Blue;
				}
			}
			output.Write(colorTable, 0, colorCount * 3);
			if ((header.O & 4096u) != 0u)
			{
				output.WriteByte(33);
				output.WriteByte(249);
				GifGraphicControl control = new GifGraphicControl();
				control.byte_1 = 0;
				control.byte_2 = 0;
				control.byte_0 = 4;
				control.byte_1 = 1;
				control.short_0 = 0;
				// The low byte of O is written as the transparent colour index.
				control.byte_2 = (byte)(header.O & 255u);
				output.WriteByte(control.byte_0);
				output.WriteByte(control.byte_1);
				output.WriteInt16(control.short_0);
				output.WriteByte(control.byte_2);
				output.WriteByte(0);
			}
			output.WriteByte(44);
			GifImageDescriptor descriptor = new GifImageDescriptor();
			descriptor.short_0 = 0;
			descriptor.short_1 = 0;
			descriptor.short_2 = (short)header.L;
			descriptor.short_3 = (short)header.m;
			if (header.ushort_1 == 1)
			{
				descriptor.short_4 = 2055;
			}
			else
			{
				// The low three bits hold depth - 1, which WriteImageData turns into the LZW
				// minimum code size. The high byte holds the depth.
				descriptor.short_4 = (short)(header.ushort_1 - 1 | header.ushort_1 << 8);
			}
			short flags = descriptor.short_4;
			output.WriteInt16(descriptor.short_0, false);
			output.WriteInt16(descriptor.short_1, false);
			output.WriteInt16(descriptor.short_2, false);
			output.WriteInt16(descriptor.short_3, false);
			output.WriteInt16(descriptor.short_4, false);
			int result = GifEncoder.WriteImageData(frame, output, (int)header.L, (int)header.m, (int)flags);
			if (result < 0)
			{
				return -9;
			}
			return 0;
		}

		/// <summary>
		/// LZW-encodes the pixels row by row into data sub-blocks of at most 255 bytes, then writes
		/// the terminator and the trailer byte 59.
		/// </summary>
		private static int WriteImageData(GifFrame frame, ByteStream output, int width, int height, int flags)
		{
			short code = 0;
			CodeEntry[] table = new CodeEntry[4096];
			Gif.GifHeader header = frame.GetHeader();
			for (int i = 0; i < 4096; i++)
			{
				table[i] = new CodeEntry();
				table[i].FirstChild = -1;
				table[i].NextSibling = -1;
				table[i].Suffix = byte.MaxValue;
			}
			byte[] reverseBits = new byte[256];
			for (int j = 0; j != 256; j++)
			{
				reverseBits[j] = GifEncoder.ReverseBits(j);
			}
			// For example, a depth of 8 gives a minimum code size of 8, clear code 256, end code
			// 257, first free code 258, and 9-bit codes at first.
			int clearCode = 1 << (int)((ushort)(flags & 7) + 1);
			int endCode = clearCode + 1;
			int codeSize = (int)((ushort)(flags & 7) + 1);
			int index = width;
			int rowSize = RowMath.smethod_0((int)header.L, header.ushort_1);
			int pixelsPerRow = (int)header.L;
			int rowCount = height;
			int nextCode = clearCode + 2;
			BitReader bits = new BitReader();
			bits.int_2 = 0;
			bits.short_0 = (short)((ushort)codeSize + 1);
			int codeLimit = 1 << (int)bits.short_0;
			byte[] pixels = new byte[rowSize * 4 + (long)((ulong)header.L)];
			byte[] rowData = new byte[rowSize * 4];
			byte[] block = new byte[300];
			for (int k = 0; k < 300; k++)
			{
				block[k] = 0;
			}
			int row = 0;
			int position = 0;
			int status = frame.ReadRow(rowData, 0, rowSize);
			if (status < 0)
			{
				return status;
			}
			if (header.ushort_1 == 4)
			{
				int nibbleOffset = 0;
				index = 0;
				while (index != pixelsPerRow)
				{
					if ((index & 1) != 0)
					{
						pixels[index] = (byte)((int)rowData[index + nibbleOffset >> 1] & 15);
					}
					else
					{
						pixels[index] = (byte)((int)rowData[index + nibbleOffset >> 1] >> 4);
					}
					index++;
				}
			}
			else if (header.ushort_1 == 1)
			{
				byte mask = 128;
				int byteIndex = 0;
				index = 0;
				while (index != pixelsPerRow)
				{
					if ((rowData[byteIndex] & mask) != 0)
					{
						pixels[index] = 1;
					}
					else
					{
						pixels[index] = 0;
					}
					mask >>= 1;
					if (mask == 0)
					{
						mask = 128;
						byteIndex++;
					}
					index++;
				}
			}
			else
			{
				Array.Copy(rowData, 0, pixels, 0, pixelsPerRow);
			}
			status = GifEncoder.WriteCode(block, clearCode, bits, output, reverseBits);
			if (status < 0)
			{
				return -9;
			}
			short prefix = (short)(pixels[position++] & 255);
			while (row < rowCount)
			{
				short pixel = (short)(pixels[position++] & 255);
				if (position == pixelsPerRow)
				{
					if (++row < rowCount)
					{
						status = frame.ReadRow(rowData, row, rowSize);
						if (status < 0)
						{
							return status;
						}
					}
					else
					{
						row++;
					}
					if (header.ushort_1 == 4)
					{
						int nibbleOffset = 0;
						index = 0;
						while (index != pixelsPerRow)
						{
							if ((index & 1) != 0)
							{
								pixels[index] = (byte)((int)rowData[index + nibbleOffset >> 1] & 15);
							}
							else
							{
								pixels[index] = (byte)((int)rowData[index + nibbleOffset >> 1] >> 4);
							}
							index++;
						}
					}
					else if (header.ushort_1 == 1)
					{
						byte mask = 128;
						int byteIndex = 0;
						index = 0;
						while (index != pixelsPerRow)
						{
							if ((rowData[byteIndex] & mask) != 0)
							{
								pixels[index] = 1;
							}
							else
							{
								pixels[index] = 0;
							}
							mask >>= 1;
							if (mask == 0)
							{
								mask = 128;
								byteIndex++;
							}
							index++;
						}
					}
					else
					{
						Array.Copy(rowData, 0, pixels, 0, pixelsPerRow);
					}
					position = 0;
				}
				code = GifEncoder.FindCode(prefix, pixel, table);
				if (code >= 0)
				{
					prefix = code;
				}
				else
				{
					status = GifEncoder.WriteCode(block, prefix, bits, output, reverseBits);
					if (status < 0)
					{
						return -9;
					}
					nextCode = GifEncoder.AddCode(code, prefix, pixel, (short)nextCode, table);
					// When the next code passes the current width limit, the width grows by one
					// bit. At 12 bits a clear code is sent and the table is reset instead.
					if (nextCode == codeLimit + 1)
					{
						if (bits.short_0 == 12)
						{
							status = GifEncoder.WriteCode(block, clearCode, bits, output, reverseBits);
							if (status < 0)
							{
								return -9;
							}
							bits.short_0 = (short)((ushort)codeSize + 1);
							nextCode = (short)(clearCode + 2);
							index = 0;
							while (index < 4096)
							{
								table[index].FirstChild = -1;
								table[index].NextSibling = -1;
								table[index].Suffix = byte.MaxValue;
								index++;
							}
						}
						else
						{
							bits.short_0++;
						}
						codeLimit = 1 << (int)bits.short_0;
						if (codeLimit == 4096)
						{
							// The limit is capped at 4080 so the reset happens before codes run
							// past the 4096-entry table.
							codeLimit = 4080;
						}
					}
					prefix = pixel;
				}
			}
			{
				status = GifEncoder.WriteCode(block, prefix, bits, output, reverseBits);
				if (status < 0)
				{
					return -9;
				}
			}
			status = GifEncoder.WriteCode(block, endCode, bits, output, reverseBits);
			if (status < 0)
			{
				return -9;
			}
			index = bits.int_2 >> 3;
			if ((bits.int_2 & 7) != 0)
			{
				index++;
			}
			for (int l = 0; l != index; l++)
			{
				block[l] = reverseBits[block[l] & 255];
			}
			byte length = (byte)index;
			output.WriteByte(length);
			output.Write(block, 0, index);
			output.WriteByte(0);
			output.WriteByte(59);
			return 0;
		}

		/// <summary>
		/// Packs codes into the buffer bit-reversed so that the final byte reversal yields GIF's
		/// LSB-first order. At 253 or more full bytes, it flushes them as one sub-block and carries
		/// the partial byte over.
		/// </summary>
		private static int WriteCode(byte[] buffer, int code, BitReader bits, ByteStream output, byte[] reverseBits)
		{
			if (bits.int_2 >> 3 >= 253)
			{
				int count = bits.int_2 >> 3;
				for (int i = 0; i != count; i++)
				{
					buffer[i] = reverseBits[buffer[i] & 255];
				}
				byte length = (byte)count;
				output.WriteByte(length);
				output.Write(buffer, 0, count);
				for (int j = 0; j < count; j++)
				{
					buffer[j] = 0;
				}
				buffer[0] = (byte)((int)buffer[count] & 65280 >> (bits.int_2 & 7));
				bits.int_2 &= 7;
			}
			int index = bits.int_2 >> 3;
			code = GifEncoder.ReverseCode((short)code, (int)bits.short_0, reverseBits);
			int shift = bits.int_2 & 7;
			buffer[index] |= (byte)(code << 16 - (int)bits.short_0 >> shift + 8);
			index++;
			shift = 8 - (bits.int_2 & 7);
			buffer[index] = (byte)(code << 16 - (int)bits.short_0 + shift >> 8);
			shift += 8;
			if (shift < (int)bits.short_0)
			{
				index++;
				buffer[index] = (byte)(code << 16 - (int)bits.short_0 + shift >> 8);
			}
			bits.int_2 = (short)(bits.int_2 + (int)bits.short_0);
			return 0;
		}

		private static short ReverseCode(short code, int width, byte[] reverseBits)
		{
			short num = code;
			if (width == 4)
			{
				num = (short)(((int)num << 3 & 8) | ((int)num << 1 & 4) | (num >> 3 & 1) | (num >> 1 & 2));
			}
			else if (width == 5)
			{
				num = (short)(((int)num << 4 & 16) | ((int)num << 2 & 8) | (num >> 4 & 1) | (num >> 2 & 2) | (num & 4));
			}
			else if (width == 6)
			{
				num = (short)(((int)num << 5 & 32) | ((int)num << 3 & 16) | ((int)num << 1 & 8) | (num >> 5 & 1) | (num >> 3 & 2) | (num >> 1 & 4));
			}
			else if (width == 7)
			{
				num = (short)(((int)num << 6 & 64) | ((int)num << 4 & 32) | ((int)num << 2 & 16) | (num >> 6 & 1) | (num >> 4 & 2) | (num >> 2 & 4) | (num & 8));
			}
			else if (width == 8)
			{
				num = reverseBits[(int)num & 255];
			}
			else if (width == 9)
			{
				num = (short)(((int)num << 8 & 256) | ((int)num << 6 & 128) | ((int)num << 4 & 64) | ((int)num << 2 & 32) | (num >> 8 & 1) | (num >> 6 & 2) | (num >> 4 & 4) | (num >> 2 & 8) | (num & 16));
			}
			else if (width == 10)
			{
				num = (short)(((int)num << 9 & 512) | ((int)num << 7 & 256) | ((int)num << 5 & 128) | ((int)num << 3 & 64) | ((int)num << 1 & 32) | (num >> 9 & 1) | (num >> 7 & 2) | (num >> 5 & 4) | (num >> 3 & 8) | (num >> 1 & 16));
			}
			else if (width == 11)
			{
				num = (short)(((int)num << 10 & 1024) | ((int)num << 8 & 512) | ((int)num << 6 & 256) | ((int)num << 4 & 128) | ((int)num << 2 & 64) | (num >> 10 & 1) | (num >> 8 & 2) | (num >> 6 & 4) | (num >> 4 & 8) | (num >> 2 & 16) | (num & 32));
			}
			else if (width == 12)
			{
				num = (short)(((int)num << 11 & 2048) | ((int)num << 9 & 1024) | ((int)num << 7 & 512) | ((int)num << 5 & 256) | ((int)num << 3 & 128) | ((int)num << 1 & 64) | (num >> 11 & 1) | (num >> 9 & 2) | (num >> 7 & 4) | (num >> 5 & 8) | (num >> 3 & 16) | (num >> 1 & 32));
			}
			return num;
		}

		private static byte ReverseBits(int value)
		{
			value = (value << 7 & 128) | (value << 5 & 64) | (value << 3 & 32) | (value << 1 & 16) | (value >> 7 & 1) | (value >> 5 & 2) | (value >> 3 & 4) | (value >> 1 & 8);
			return (byte)value;
		}

		/// <summary>
		/// Links the new code as the first child of the prefix or the next sibling of -parent.
		/// parent is FindCode's negated last sibling, or -1 when there are no children.
		/// </summary>
		private static short AddCode(short parent, short prefix, short pixel, short nextCode, CodeEntry[] table)
		{
			if (parent == -1)
			{
				table[(int)prefix].FirstChild = nextCode;
			}
			else
			{
				table[(int)(-(int)parent)].NextSibling = nextCode;
			}
			if (nextCode < 4096)
			{
				table[(int)nextCode].Suffix = (byte)pixel;
			}
			nextCode += 1;
			return nextCode;
		}

		/// <summary>
		/// Walks the prefix's child-and-sibling chain for the pixel. Returns the code, or -1 if
		/// there is no child, or minus the last sibling for AddCode to link from.
		/// </summary>
		private static short FindCode(short prefix, short pixel, CodeEntry[] table)
		{
			short code = table[(int)prefix].FirstChild;
			if (code < 0)
			{
				return -1;
			}
			while (table[(int)code].Suffix != (byte)pixel)
			{
				short previous = code;
				code = table[(int)code].NextSibling;
				if (code < 0)
				{
					return (short)(-(int)previous);
				}
			}
			return code;
		}
	}
}

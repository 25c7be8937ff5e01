/*
 * Encodes an image frame of at most 8 bits per pixel as a single-image GIF. WriteGif writes the
 * signature, the screen descriptor, the global colour table, an optional graphic control block and
 * the image descriptor, then calls WriteImageData for the LZW-compressed pixels. WriteImageData
 * unpacks each row to one byte per pixel and grows a code trie through FindCode and AddCode. It
 * emits codes through WriteCode, which packs them into a 300-byte block and flushes it as
 * length-prefixed sub-blocks. WriteGif returns 0, -1 when the depth exceeds 8, or -9 when
 * WriteImageData fails.
 */
using System;
using Imaging;
using Gif;

namespace GifEncoding
{
	internal class GifEncoder
	{
		internal static int WriteGif(GifFrame frame, ByteStream output)
		{
			if (frame.GetHeader().BitsPerPixel > 8)
			{
				return -1;
			}
			Gif.GifHeader header = frame.GetHeader();
			GifHeader screen = new GifHeader();
			screen.Signature = new byte[8];
			// Only the first six bytes are written: the signature GIF8, a version digit and 'a'.
			screen.Signature[0] = 71;
			screen.Signature[1] = 73;
			screen.Signature[2] = 70;
			screen.Signature[3] = 56;
			// Writes version "89a" when bit 0x1000 of ColorsUsed is set, otherwise "87a". The same bit adds
			// the graphic control block.
			screen.Signature[4] = (byte)(((header.ColorsUsed & 4096u) == 0u) ? 55 : 57);
			screen.Signature[5] = 97;
			screen.ScreenWidth = (short)header.Width;
			screen.ScreenHeight = (short)header.Height;
			// The screen flags set the global-table bit (128) plus size bits bpp - 1, which gives
			// 2^bpp entries. 1-bit frames use 135, so the table holds 256 entries, matching the
			// colour table written below.
			if (header.BitsPerPixel == 1)
			{
				screen.Flags = 135;
			}
			else
			{
				screen.Flags = (byte)(128 | header.BitsPerPixel - 1);
			}
			screen.BackgroundIndex = 0;
			screen.AspectRatio = 0;
			output.Write(screen.Signature, 0, 6);
			output.WriteInt16(screen.ScreenWidth, false);
			output.WriteInt16(screen.ScreenHeight, false);
			output.WriteByte(screen.Flags);
			output.WriteByte(screen.BackgroundIndex);
			output.WriteByte(screen.AspectRatio);
			PaletteEntry[] palette = frame.GetColorTable();
			byte[] colorTable = new byte[768];
			int colorCount;
			// For 1 bit per pixel the frame palette is not read: entry 0 is black, entry 1 is
			// white and the other 254 stay zero. Otherwise 2^bpp palette entries are copied as
			// red, green, blue; for example, 4 bpp writes 16 entries, or 48 bytes.
			if (header.BitsPerPixel == 1)
			{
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
				colorCount = 1 << header.BitsPerPixel;
				int index = 0;
				for (int i = 0; i != colorCount; i++)
				{
					colorTable[index++] = palette[i].Red;
					colorTable[index++] = palette[i].Green;
					colorTable[index++] = palette[i].Blue;
				}
			}
			output.Write(colorTable, 0, colorCount * 3);
			if ((header.ColorsUsed & 4096u) != 0u)
			{
				// 33 then 249 open a graphic control extension. Flags 1 turns on the transparent
				// index, and the trailing 0 ends the block.
				output.WriteByte(33);
				output.WriteByte(249);
				GifGraphicControl control = new GifGraphicControl();
				control.Flags = 0;
				control.TransparentIndex = 0;
				control.BlockSize = 4;
				control.Flags = 1;
				control.Delay = 0;
				// The low byte of ColorsUsed is written as the transparent colour index.
				control.TransparentIndex = (byte)(header.ColorsUsed & 255u);
				output.WriteByte(control.BlockSize);
				output.WriteByte(control.Flags);
				output.WriteInt16(control.Delay);
				output.WriteByte(control.TransparentIndex);
				output.WriteByte(0);
			}
			// 44 is the image separator that starts the image descriptor.
			output.WriteByte(44);
			GifImageDescriptor descriptor = new GifImageDescriptor();
			descriptor.Left = 0;
			descriptor.Top = 0;
			descriptor.Width = (short)header.Width;
			descriptor.Height = (short)header.Height;
			// Flags packs two values: the low three bits (bpp - 1, or 7 for 1 bpp) set the code
			// size in WriteImageData, and the high byte repeats that size as bpp, or 8. For
			// example, 4 bpp gives 3 | 4 << 8 = 1027.
			if (header.BitsPerPixel == 1)
			{
				descriptor.Flags = 2055;
			}
			else
			{
				descriptor.Flags = (short)(header.BitsPerPixel - 1 | header.BitsPerPixel << 8);
			}
			output.WriteInt16(descriptor.Left, false);
			output.WriteInt16(descriptor.Top, false);
			output.WriteInt16(descriptor.Width, false);
			output.WriteInt16(descriptor.Height, false);
			output.WriteInt16(descriptor.Flags, false);
			int result = GifEncoder.WriteImageData(frame, output, (int)header.Width, (int)header.Height, descriptor.Flags);
			if (result < 0)
			{
				return -9;
			}
			return 0;
		}

		/// <summary>
		/// Runs LZW over the frame's pixels, row by row. Root codes come from (flags &amp; 7) + 1;
		/// clearCode is 2 to that power, endCode is one more, and new codes start two past
		/// clearCode at width codeSize + 1. For example, 8 bpp gives clear 256, end 257, first free
		/// code 258 and width 9. Output opens with a clear code and ends with the last prefix, the
		/// end code, a final sub-block, a zero terminator and the trailer byte.
		/// </summary>
		private static int WriteImageData(GifFrame frame, ByteStream output, int width, int height, int flags)
		{
			short code = 0;
			// Code trie: FirstChild and NextSibling link the extensions of a prefix, and Suffix
			// holds the pixel that extends it; -1 marks no link.
			CodeEntry[] table = new CodeEntry[4096];
			Gif.GifHeader header = frame.GetHeader();
			for (int i = 0; i < 4096; i++)
			{
				table[i] = new CodeEntry();
				table[i].FirstChild = -1;
				table[i].NextSibling = -1;
				table[i].Suffix = byte.MaxValue;
			}
			// Byte bit-reversal table, used by ReverseCode for 8-bit widths and to flip each
			// finished byte before output.
			byte[] reverseBits = new byte[256];
			for (int j = 0; j != 256; j++)
			{
				reverseBits[j] = GifEncoder.ReverseBits(j);
			}
			int clearCode = 1 << (flags & 7) + 1;
			int endCode = clearCode + 1;
			int codeSize = (flags & 7) + 1;
			int index = width;
			int rowSize = RowMath.GetStride((int)header.Width, header.BitsPerPixel);
			int pixelsPerRow = (int)header.Width;
			int nextCode = clearCode + 2;
			BitReader bits = new BitReader();
			bits.BitPosition = 0;
			bits.CodeSize = (short)(codeSize + 1);
			// The width grows when nextCode reaches codeLimit + 1.
			int codeLimit = 1 << bits.CodeSize;
			// pixels holds one byte per pixel of the current row, unpacked from rowData.
			byte[] pixels = new byte[rowSize * 4 + header.Width];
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
			// In 4-bit rows the even pixel sits in the high nibble and the odd pixel in the low
			// nibble. 1-bit rows are read from the most significant bit, and other depths are
			// copied as they are.
			if (header.BitsPerPixel == 4)
			{
				index = 0;
				while (index != pixelsPerRow)
				{
					if ((index & 1) != 0)
					{
						pixels[index] = (byte)(rowData[index >> 1] & 15);
					}
					else
					{
						pixels[index] = (byte)(rowData[index >> 1] >> 4);
					}
					index++;
				}
			}
			else if (header.BitsPerPixel == 1)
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
			// prefix is the code for the longest pixel string matched so far, and it starts as the
			// first pixel's root code.
			short prefix = (short)(pixels[position++] & 255);
			while (row < height)
			{
				short pixel = (short)(pixels[position++] & 255);
				// At the end of a row the next row is loaded before the pixel just read is
				// matched. After the last row, row passes height, so the loop ends once that final
				// pixel has been handled.
				if (position == pixelsPerRow)
				{
					if (++row < height)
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
					if (header.BitsPerPixel == 4)
					{
						index = 0;
						while (index != pixelsPerRow)
						{
							if ((index & 1) != 0)
							{
								pixels[index] = (byte)(rowData[index >> 1] & 15);
							}
							else
							{
								pixels[index] = (byte)(rowData[index >> 1] >> 4);
							}
							index++;
						}
					}
					else if (header.BitsPerPixel == 1)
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
				// If prefix plus pixel is already in the trie, that code becomes the new prefix.
				// Otherwise prefix is emitted and the string is added as nextCode, and FindCode's
				// negative result tells AddCode where to link it.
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
					// The width grows after code codeLimit is assigned; for example, it goes from
					// 9 to 10 bits when nextCode reaches 513. At width 12 a clear code is sent and
					// the width, next code and trie are reset. Because codeLimit 4096 is capped to
					// 4080, the reset happens when nextCode reaches 4081.
					if (nextCode == codeLimit + 1)
					{
						if (bits.CodeSize == 12)
						{
							status = GifEncoder.WriteCode(block, clearCode, bits, output, reverseBits);
							if (status < 0)
							{
								return -9;
							}
							bits.CodeSize = (short)(codeSize + 1);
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
							bits.CodeSize++;
						}
						codeLimit = 1 << bits.CodeSize;
						if (codeLimit == 4096)
						{
							codeLimit = 4080;
						}
					}
					// The new string starts with the pixel that did not match.
					prefix = pixel;
				}
			}
			status = GifEncoder.WriteCode(block, prefix, bits, output, reverseBits);
			if (status < 0)
			{
				return -9;
			}
			status = GifEncoder.WriteCode(block, endCode, bits, output, reverseBits);
			if (status < 0)
			{
				return -9;
			}
			// The bytes in use round up a partial byte, so 20 bits need 3 bytes; they are then
			// bit-reversed and written as the final sub-block.
			index = bits.BitPosition >> 3;
			if ((bits.BitPosition & 7) != 0)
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
			// 0 ends the image-data sub-blocks, and 59 is the GIF trailer.
			output.WriteByte(0);
			output.WriteByte(59);
			return 0;
		}

		/// <summary>
		/// Reverses the code within its width, then appends it to buffer, filling each byte from
		/// its high bit. Reversing each byte again before output leaves the codes packed low bit
		/// first. For example, at BitPosition 5 with width 9, three bits go into byte 0 and the
		/// rest into byte 1, and BitPosition becomes 14. Always returns 0.
		/// </summary>
		private static int WriteCode(byte[] buffer, int code, BitReader bits, ByteStream output, byte[] reverseBits)
		{
			// Once 253 full bytes are in use, they are reversed and written as one length-prefixed
			// sub-block. The partly filled next byte keeps its top BitPosition & 7 bits and moves
			// to buffer[0].
			if (bits.BitPosition >> 3 >= 253)
			{
				int count = bits.BitPosition >> 3;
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
				buffer[0] = (byte)(buffer[count] & 65280 >> (bits.BitPosition & 7));
				bits.BitPosition &= 7;
			}
			int index = bits.BitPosition >> 3;
			code = GifEncoder.ReverseCode((short)code, bits.CodeSize, reverseBits);
			int shift = bits.BitPosition & 7;
			// The first byte is ORed because its top bits may already hold earlier code bits; the
			// following bytes are assigned outright.
			buffer[index] |= (byte)(code << 16 - bits.CodeSize >> shift + 8);
			index++;
			shift = 8 - (bits.BitPosition & 7);
			buffer[index] = (byte)(code << 16 - bits.CodeSize + shift >> 8);
			shift += 8;
			// A third byte is needed only when the code spills past two bytes; for example, width
			// 12 starting at bit 6 uses 2 + 8 + 2 bits.
			if (shift < bits.CodeSize)
			{
				index++;
				buffer[index] = (byte)(code << 16 - bits.CodeSize + shift >> 8);
			}
			bits.BitPosition = (short)(bits.BitPosition + bits.CodeSize);
			return 0;
		}

		/// <summary>
		/// Reverses the low width bits of code for widths 4 to 12; for example, width 4 turns 3
		/// (0011) into 12 (1100). Width 8 uses the lookup table.
		/// </summary>
		private static short ReverseCode(short code, int width, byte[] reverseBits)
		{
			if (width == 4)
			{
				code = (short)((code << 3 & 8) | (code << 1 & 4) | (code >> 3 & 1) | (code >> 1 & 2));
			}
			else if (width == 5)
			{
				code = (short)((code << 4 & 16) | (code << 2 & 8) | (code >> 4 & 1) | (code >> 2 & 2) | (code & 4));
			}
			else if (width == 6)
			{
				code = (short)((code << 5 & 32) | (code << 3 & 16) | (code << 1 & 8) | (code >> 5 & 1) | (code >> 3 & 2) | (code >> 1 & 4));
			}
			else if (width == 7)
			{
				code = (short)((code << 6 & 64) | (code << 4 & 32) | (code << 2 & 16) | (code >> 6 & 1) | (code >> 4 & 2) | (code >> 2 & 4) | (code & 8));
			}
			else if (width == 8)
			{
				code = reverseBits[code & 255];
			}
			else if (width == 9)
			{
				code = (short)((code << 8 & 256) | (code << 6 & 128) | (code << 4 & 64) | (code << 2 & 32) | (code >> 8 & 1) | (code >> 6 & 2) | (code >> 4 & 4) | (code >> 2 & 8) | (code & 16));
			}
			else if (width == 10)
			{
				code = (short)((code << 9 & 512) | (code << 7 & 256) | (code << 5 & 128) | (code << 3 & 64) | (code << 1 & 32) | (code >> 9 & 1) | (code >> 7 & 2) | (code >> 5 & 4) | (code >> 3 & 8) | (code >> 1 & 16));
			}
			else if (width == 11)
			{
				code = (short)((code << 10 & 1024) | (code << 8 & 512) | (code << 6 & 256) | (code << 4 & 128) | (code << 2 & 64) | (code >> 10 & 1) | (code >> 8 & 2) | (code >> 6 & 4) | (code >> 4 & 8) | (code >> 2 & 16) | (code & 32));
			}
			else if (width == 12)
			{
				code = (short)((code << 11 & 2048) | (code << 9 & 1024) | (code << 7 & 512) | (code << 5 & 256) | (code << 3 & 128) | (code << 1 & 64) | (code >> 11 & 1) | (code >> 9 & 2) | (code >> 7 & 4) | (code >> 5 & 8) | (code >> 3 & 16) | (code >> 1 & 32));
			}
			return code;
		}

		/// <summary>
		/// Mirrors the eight low bits, so 1 becomes 128 and 6 becomes 96.
		/// </summary>
		private static byte ReverseBits(int value)
		{
			value = (value << 7 & 128) | (value << 5 & 64) | (value << 3 & 32) | (value << 1 & 16) | (value >> 7 & 1) | (value >> 5 & 2) | (value >> 3 & 4) | (value >> 1 & 8);
			return (byte)value;
		}

		/// <summary>
		/// parent is FindCode's result: -1 makes the new code the prefix's first child, and any
		/// other value is a negated last sibling that receives it as NextSibling. Suffix is stored
		/// only while nextCode is below 4096, and the incremented next code is returned.
		/// </summary>
		private static short AddCode(short parent, short prefix, short pixel, short nextCode, CodeEntry[] table)
		{
			if (parent == -1)
			{
				table[prefix].FirstChild = nextCode;
			}
			else
			{
				table[-parent].NextSibling = nextCode;
			}
			if (nextCode < 4096)
			{
				table[nextCode].Suffix = (byte)pixel;
			}
			nextCode += 1;
			return nextCode;
		}

		/// <summary>
		/// Returns the code for prefix followed by pixel, -1 when prefix has no extensions, or the
		/// negated last sibling when none matches. Child codes start at clearCode + 2, which is at
		/// least 4, so that negated value never equals -1.
		/// </summary>
		private static short FindCode(short prefix, short pixel, CodeEntry[] table)
		{
			short code = table[prefix].FirstChild;
			if (code < 0)
			{
				return -1;
			}
			while (table[code].Suffix != (byte)pixel)
			{
				short previous = code;
				code = table[code].NextSibling;
				if (code < 0)
				{
					return (short)-previous;
				}
			}
			return code;
		}
	}
}

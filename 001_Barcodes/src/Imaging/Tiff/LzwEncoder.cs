/*
 * Compresses a run of image rows from a GifFrame with LZW into a ByteStream, using clear code 256,
 * end code 257 and codes of 9 to 12 bits packed most significant bit first. Compress reads each
 * row through frame.ReadRow and treats the rows as one continuous byte string. The dictionary
 * lives in the caller's CodeEntry table as a tree of first-child and next-sibling links, searched
 * by FindEntry and grown by AddEntry. WriteCode packs the codes into a local buffer and empties it
 * into the stream once 1000 whole bytes are full. The table must come from CreateTable, and it is
 * reset at the start of each call.
 */
using Gif;
using System;
namespace Imaging.Tiff
{
	internal class LzwEncoder
	{
		private static int ClearCode = 256;
		private static int EndCode = 257;
		private static int MinCodeSize = 8;
		private static int FlushThreshold = 1000;
		/// <summary>
		/// Compresses rowCount rows starting at firstRow, taking rowBytes bytes from offset in each
		/// row. Returns 0, a negative ReadRow result, or -9 when a write fails.
		/// </summary>
		internal static int Compress(ByteStream stream, int offset, int column, int rowCount, int firstRow, GifFrame frame, CodeEntry[] table)
		{
			GifHeader header = frame.GetHeader();
			GifEncoding.BitReader writer = new GifEncoding.BitReader();
			LzwEncoder.ResetTable(table);
			int stride = RowMath.GetStride((int)header.Width, header.BitsPerPixel);
			int index = column;
			int rowBytes = 0;
			if (header.BitsPerPixel == 1)
			{
				// rowBytes leaves out the row padding: width 10 at 1 bit gives (10+7)/8 = 2 bytes,
				// while the stride is (10+31)/32*4 = 4 bytes.
				rowBytes = (int)(header.Width + 7u) / 8;
			}
			else
			{
				if (header.BitsPerPixel == 4)
				{
					rowBytes = (int)(header.Width + 1u) / 2;
				}
				else
				{
					if (header.BitsPerPixel == 8)
					{
						rowBytes = (int)header.Width;
					}
					else
					{
						if (header.BitsPerPixel == 16)
						{
							rowBytes = (int)header.Width * 2;
						}
						else
						{
							if (header.BitsPerPixel == 24)
							{
								rowBytes = (int)header.Width * 3;
							}
							else
							{
								if (header.BitsPerPixel == 32)
								{
									rowBytes = (int)header.Width * 4;
								}
							}
						}
					}
				}
			}
			int nextCode = 258;
			writer.BitPosition = 0;
			writer.CodeSize = 9;
			int limit = 1 << writer.CodeSize;
			byte[] row = new byte[stride * 6];
			byte[] line = new byte[stride * 6];
			byte[] output = new byte[2100];
			// WriteCode ORs into the byte at the current bit position, so the buffer must start as
			// zeros.
			ByteSwap.Clear(output, 0, 2000);
			int rowIndex = firstRow;
			int position = 0;
			int result = frame.ReadRow(line, rowIndex, stride);
			if (result < 0)
			{
				return result;
			}
			if (header.BitsPerPixel == 24)
			{
				for (index = 0; index < stride; index += 3)
				{
					byte swap = line[index + 2];
					line[index + 2] = line[index];
					line[index] = swap;
				}
			}
			if (header.Compression == 200u && header.BitsPerPixel == 32)
			{
				for (index = 0; index < stride; index += 4)
				{
					byte swap = line[index + 2];
					line[index + 2] = line[index];
					line[index] = swap;
				}
			}
			Array.Copy(line, offset, row, 0, rowBytes);
			result = LzwEncoder.WriteCode(output, 256, writer, stream);
			if (result < 0)
			{
				return -9;
			}
			// current is the code of the longest string matched so far; a single byte's code
			// equals its value.
			short current = (short)(row[position++] & 255);
			while (rowIndex < rowCount + firstRow)
			{
				short next = (short)(row[position++] & 255);
				// The rows are joined: when the byte just taken was the last in its row, the next
				// row is loaded. After the final row, rowIndex passes the end and the loop stops.
				if (position >= rowBytes)
				{
					if (++rowIndex < rowCount + firstRow)
					{
						result = frame.ReadRow(line, rowIndex, stride);
						if (result < 0)
						{
							return result;
						}
						if (header.BitsPerPixel == 24)
						{
							for (index = 0; index < stride; index += 3)
							{
								byte swap = line[index + 2];
								line[index + 2] = line[index];
								line[index] = swap;
							}
						}
						if (header.Compression == 200u && header.BitsPerPixel == 32)
						{
							for (index = 0; index < stride; index += 4)
							{
								byte swap = line[index + 2];
								line[index + 2] = line[index];
								line[index] = swap;
							}
						}
					}
					Array.Copy(line, offset, row, 0, rowBytes);
					position = 0;
				}
				// A hit gives the child code. A miss gives -1 when current has no children, or
				// minus the last sibling's code, so that AddEntry can link the new entry after it.
				short found = LzwEncoder.FindEntry(current, next, table);
				if (found < 0)
				{
					result = LzwEncoder.WriteCode(output, current, writer, stream);
					if (result < 0)
					{
						return -9;
					}
					nextCode = LzwEncoder.AddEntry(found, current, next, (short)nextCode, table);
					// The code width grows when the next free code reaches 2^width: once code 511
					// is added, nextCode is 512, so 9 bits become 10.
					if (nextCode >= limit)
					{
						if (writer.CodeSize != 12)
						{
							writer.CodeSize++;
						}
						else
						{
							// At 12 bits, a clear code is sent, and coding restarts at 9 bits and
							// code 258 with an empty table.
							result = LzwEncoder.WriteCode(output, 256, writer, stream);
							if (result < 0)
							{
								return -9;
							}
							writer.CodeSize = 9;
							nextCode = 258;
							LzwEncoder.ResetTable(table);
						}
						limit = 1 << writer.CodeSize;
						// At 12 bits the limit is 4080, so the clear code comes once nextCode
						// reaches 4080 rather than 4096.
						if (limit == 4096)
						{
							limit = 4080;
						}
					}
					current = next;
				}
				else
				{
					current = found;
				}
			}
			result = LzwEncoder.WriteCode(output, current, writer, stream);
			if (result < 0)
			{
				return -9;
			}
			if (++nextCode == limit && writer.CodeSize != 12)
			{
				writer.CodeSize++;
			}
			result = LzwEncoder.WriteCode(output, 257, writer, stream);
			if (result < 0)
			{
				return -9;
			}
			int byteCount = writer.BitPosition >> 3;
			if ((writer.BitPosition & 7) != 0)
			{
				byteCount++;
			}
			if (stream.Write(output, 0, byteCount) != byteCount)
			{
				return -9;
			}
			return 0;
		}
		/// <summary>
		/// Example: code 256 at 9 bits from bit 0 sets byte 0 to 0x80 and byte 1 to 0x00. A third
		/// byte is written only when the code reaches past the second byte, as with 12 bits
		/// starting at bit 7.
		/// </summary>
		private static int WriteCode(byte[] buffer, short code, GifEncoding.BitReader writer, ByteStream stream)
		{
			if (writer.BitPosition >> 3 >= 1000)
			{
				int count = writer.BitPosition >> 3;
				int written = stream.Write(buffer, 0, count);
				if (written != count)
				{
					return -9;
				}
				writer.BitPosition &= 7;
				if (writer.BitPosition != 0)
				{
					buffer[0] = buffer[count];
					// The partly filled byte moves to the front and keeps only its used high bits:
					// with 3 bits used, 0xFF00 >> 3 gives the mask 0xE0.
					buffer[0] &= (byte)(65280 >> writer.BitPosition);
				}
				else
				{
					buffer[0] = 0;
				}
				for (int i = 1; i < 1001; i++)
				{
					buffer[i] = 0;
				}
			}
			int target = writer.BitPosition >> 3;
			int shift = writer.BitPosition & 7;
			buffer[target] |= (byte)(code << 16 - writer.CodeSize >> shift + 8);
			target++;
			shift = 8 - (writer.BitPosition & 7);
			buffer[target] = (byte)(code << 16 - writer.CodeSize + shift >> 8);
			if ((shift += 8) < writer.CodeSize)
			{
				target++;
				buffer[target] = (byte)(code << 16 - writer.CodeSize + shift >> 8);
			}
			writer.BitPosition = (short)(writer.BitPosition + writer.CodeSize);
			return 0;
		}
		internal static CodeEntry[] CreateTable()
		{
			CodeEntry[] result = new CodeEntry[4197];
			for (int i = 0; i < 4097; i++)
			{
				result[i] = new CodeEntry();
			}
			return result;
		}
		internal static void ReleaseTable(CodeEntry[] table)
		{
			table = null;
		}
		private static short AddEntry(short previous, short parent, short suffix, short code, CodeEntry[] table)
		{
			// Child codes are 258 or more, so -1 can only mean that parent has no child yet.
			// Otherwise -previous names the last sibling: -300 links the new code after code 300.
			if (previous == -1)
			{
				table[(int)parent].FirstChild = code;
			}
			else
			{
				table[-previous].NextSibling = code;
			}
			if (code < 4096)
			{
				table[(int)code].Suffix = (byte)suffix;
			}
			code++;
			return code;
		}
		private static short FindEntry(short parent, short suffix, CodeEntry[] table)
		{
			short entry = table[(int)parent].FirstChild;
			if (entry < 0)
			{
				return -1;
			}
			while (true)
			{
				if (table[(int)entry].Suffix == (byte)suffix)
				{
					return entry;
				}
				short last = entry;
				entry = table[(int)entry].NextSibling;
				if (entry < 0)
				{
					return (short)(-last);
				}
			}
		}
		private static void ResetTable(CodeEntry[] table)
		{
			for (int i = 0; i < 4097; i++)
			{
				table[i].FirstChild = -1;
				table[i].NextSibling = -1;
				table[i].Suffix = 255;
			}
		}
	}
}

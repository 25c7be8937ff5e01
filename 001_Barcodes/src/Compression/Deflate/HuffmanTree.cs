/*
 * Builds Deflate Huffman decode tables from per-symbol code lengths and reads symbols from a
 * BitReader with them. Codes up to 9 bits resolve in one lookup in a 512-entry table, and longer
 * codes go through subtables placed after it. A leaf entry packs symbol << 4 | length; a negative
 * entry holds a subtable offset and that subtable's bit count. The static constructor builds the
 * fixed literal/length and distance trees once.
 */
using System;

namespace Compression.Deflate
{
	internal class HuffmanTree
	{
		static HuffmanTree()
		{
			try
			{
				// Fixed Deflate lengths: symbols 0-143 use 8 bits, 144-255 use 9, 256-279 use 7
				// and 280-287 use 8; all 32 distance codes use 5.
				byte[] codeLengths = new byte[288];
				int index = 0;
				while (index < 144)
				{
					codeLengths[index++] = 8;
				}
				while (index < 256)
				{
					codeLengths[index++] = 9;
				}
				while (index < 280)
				{
					codeLengths[index++] = 7;
				}
				while (index < 288)
				{
					codeLengths[index++] = 8;
				}
				HuffmanTree.FixedLiteralTree = new HuffmanTree(codeLengths);
				codeLengths = new byte[32];
				index = 0;
				while (index < 32)
				{
					codeLengths[index++] = 5;
				}
				HuffmanTree.FixedDistanceTree = new HuffmanTree(codeLengths);
			}
			catch (Exception)
			{
				throw new Exception();
			}
		}

		public HuffmanTree(byte[] codeLengths)
		{
			this.BuildTable(codeLengths);
		}

		private void BuildTable(byte[] codeLengths)
		{
			int[] lengthCounts = new int[16];
			int[] nextCodes = new int[16];
			for (int i = 0; i < codeLengths.Length; i++)
			{
				int length = codeLengths[i];
				if (length > 0)
				{
					lengthCounts[length]++;
				}
			}
			int code = 0;
			int tableSize = 512;
			// Canonical codes are kept left-aligned in 16 bits, and each length's first code is
			// the running total, which grows by count << (16 − length). Lengths of 10 and more
			// also add subtable space, per distinct 9-bit prefix, to the table size.
			for (int bits = 1; bits <= MaxBits; bits++)
			{
				nextCodes[bits] = code;
				code += lengthCounts[bits] << 16 - bits;
				if (bits >= 10)
				{
					int start = nextCodes[bits] & 130944;
					int end = code & 130944;
					tableSize += (end - start >> 16 - bits);
				}
			}
			this.table = new short[tableSize];
			int treePointer = 512;
			// Walks the lengths downward, undoing the sums, and gives each prefix a subtable of 1
			// << (length − 9) entries after the first 512.
			for (int bits = MaxBits; bits >= 10; bits--)
			{
				int end = code & 130944;
				code -= lengthCounts[bits] << 16 - bits;
				int start = code & 130944;
				for (int i = start; i < end; i += 128)
				{
					this.table[BitUtil.Reverse16(i)] = (short)(-treePointer << 4 | bits);
					treePointer += 1 << bits - 9;
				}
			}
			for (int symbol = 0; symbol < codeLengths.Length; symbol++)
			{
				int length = codeLengths[symbol];
				if (length != 0)
				{
					code = nextCodes[length];
					// Deflate sends codes most-significant bit first while the reader takes low
					// bits first, so codes are bit-reversed before indexing.
					int reversed = BitUtil.Reverse16(code);
					if (length <= 9)
					{
						// A short code fills every slot whose low bits equal it, with stride 1 <<
						// length up to 512; for example, a 7-bit code fills 4 slots.
						do
						{
							this.table[reversed] = (short)(symbol << 4 | length);
							reversed += 1 << length;
						}
						while (reversed < 512);
					}
					else
					{
						int subTree = this.table[reversed & 511];
						int subTreeEnd = 1 << (subTree & MaxBits);
						subTree = -(subTree >> 4);
						do
						{
							this.table[subTree | reversed >> 9] = (short)(symbol << 4 | length);
							reversed += 1 << length;
						}
						while (reversed < subTreeEnd);
					}
					// Advances to the next canonical code of this length.
					nextCodes[length] = code + (1 << 16 - length);
				}
			}
		}

		/// <summary>
		/// Returns the symbol and drops its bits, or returns -1 without consuming input when the
		/// remaining bits cannot hold a full code.
		/// </summary>
		internal int ReadSymbol(BitReader input)
		{
			int lookahead;
			// PeekBits returns a negative value when fewer than 9 bits remain. Then only the bits
			// left are used, and the symbol counts only if its length fits in them.
			if ((lookahead = input.PeekBits(9)) >= 0)
			{
				int entry = this.table[lookahead];
				int subTree;
				int result;
				if (entry >= 0)
				{
					input.DropBits(entry & MaxBits);
					result = entry >> 4;
				}
				else
				{
					subTree = -(entry >> 4);
					int bitLength = entry & MaxBits;
					if ((lookahead = input.PeekBits(bitLength)) >= 0)
					{
						// The subtable index uses the bits beyond the first 9.
						entry = this.table[subTree | lookahead >> 9];
						input.DropBits(entry & MaxBits);
						result = entry >> 4;
					}
					else
					{
						int availableBits = input.AvailableBits;
						lookahead = input.PeekBits(availableBits);
						entry = this.table[subTree | lookahead >> 9];
						if ((entry & MaxBits) <= availableBits)
						{
							input.DropBits(entry & MaxBits);
							result = entry >> 4;
						}
						else
						{
							result = -1;
						}
					}
				}
				return result;
			}
			int remainingBits = input.AvailableBits;
			lookahead = input.PeekBits(remainingBits);
			int shortEntry = this.table[lookahead];
			if (shortEntry >= 0 && (shortEntry & MaxBits) <= remainingBits)
			{
				input.DropBits(shortEntry & MaxBits);
				return shortEntry >> 4;
			}
			return -1;
		}

		/// <summary>
		/// Longest code length, also used as the 4-bit mask that reads an entry's length field.
		/// </summary>
		private const int MaxBits = 15;

		private short[] table;

		internal static HuffmanTree FixedLiteralTree;

		internal static HuffmanTree FixedDistanceTree;
	}
}

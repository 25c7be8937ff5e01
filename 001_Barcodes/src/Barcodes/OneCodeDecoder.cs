using System;
using System.Numerics;

namespace Barcodes
{
	/// <summary>
	/// Decodes USPS OneCode (Intelligent Mail) symbols: 65 four-state bars, read like Australia
	/// Post bars, carry ten 13-bit characters whose codewords give the 20-digit tracking code, the
	/// 0, 5, 9 or 11-digit routing code and an 11-bit CRC.
	/// </summary>
	internal class OneCodeDecoder : AustraliaPostDecoder
	{
		/// <summary>
		/// The 1287 five-of-13 characters followed by the 78 two-of-13 ones, indexed by codeword.
		/// </summary>
		private static readonly int[] characters = BuildCharacters();

		/// <summary>
		/// For bit b of character c, entry c * 13 + b: bar 1..65 whose descender carries it, or 65
		/// plus the bar whose ascender does.
		/// </summary>
		private static readonly int[] barOfBit = new int[]
		{
			67, 6, 78, 16, 86, 95, 34, 40, 45, 113, 117, 121, 62, 87, 18, 104, 41, 76, 57, 119, 115, 72, 97, 2, 127, 26,
			105, 35, 122, 52, 114, 7, 24, 82, 68, 63, 94, 44, 77, 112, 70, 100, 39, 30, 107, 15, 125, 85, 10, 65, 54, 88,
			20, 106, 46, 66, 8, 116, 29, 61, 99, 80, 90, 37, 123, 51, 25, 84, 129, 56, 4, 109, 96, 28, 36, 47, 11, 71,
			33, 102, 21, 9, 17, 49, 124, 79, 64, 91, 42, 69, 53, 60, 14, 1, 27, 103, 126, 75, 89, 50, 120, 19, 32, 110,
			92, 111, 130, 59, 31, 12, 81, 43, 55, 5, 74, 22, 101, 128, 58, 118, 48, 108, 38, 98, 93, 23, 83, 13, 73, 3
		};

		internal OneCodeDecoder(Tracer tracer) : base(tracer, 'N')
		{
			this.Symbology = 17;
		}

		/// <summary>
		/// Each table lists a value and its 13-bit mirror side by side from the front, and values
		/// equal to their mirror from its end backwards.
		/// </summary>
		private static int[] BuildCharacters()
		{
			int[] table = new int[1365];
			int low = 0;
			int high = 1286;
			foreach (int ones in new int[] { 5, 2 })
			{
				for (int value = 0; value < 8192; value++)
				{
					int count = 0;
					int mirror = 0;
					for (int bit = 0; bit < 13; bit++)
					{
						count += value >> bit & 1;
						mirror |= (value >> bit & 1) << (12 - bit);
					}
					if (count != ones || mirror < value)
					{
						continue;
					}
					if (mirror == value)
					{
						table[high--] = value;
					}
					else
					{
						table[low++] = value;
						table[low++] = mirror;
					}
				}
				low = 1287;
				high = 1364;
			}
			return table;
		}

		internal override int ComputeIndex(int barCount)
		{
			// 65 bars and their 64 gaps.
			return barCount == 129 ? 10 : -1;
		}

		/// <summary>
		/// Two bar heights can be the same at the ends, so the level lies midway between the
		/// shortest and the tallest bar.
		/// </summary>
		protected override int GetLevel(int[] peaks, int first, int count)
		{
			int low = peaks[0];
			int high = peaks[0];
			for (int i = 1; i < count; i++)
			{
				low = Math.Min(low, peaks[i]);
				high = Math.Max(high, peaks[i]);
			}
			return (low + high) / 2;
		}

		/// <summary>
		/// Bar values are 0 full, 1 ascender, 2 descender and 3 tracker. Gives tracking code then
		/// routing code, or null when a character or the CRC does not fit.
		/// </summary>
		protected override string decode(int[] values)
		{
			int[] codewords = new int[10];
			for (int i = 0; i < 130; i++)
			{
				int bar = barOfBit[i] - 1;
				if ((values[bar % 65] & (bar < 65 ? 1 : 2)) == 0)
				{
					codewords[i / 13] |= 1 << (i % 13);
				}
			}
			// A character stored inverted sets its bit of the CRC's low ten bits.
			int crc = 0;
			for (int i = 0; i < 10; i++)
			{
				int index = Array.IndexOf(characters, codewords[i]);
				if (index < 0)
				{
					index = Array.IndexOf(characters, codewords[i] ^ 0x1FFF);
					crc |= 1 << i;
				}
				if (index < 0)
				{
					return null;
				}
				codewords[i] = index;
			}
			if (codewords[0] >= 659)
			{
				codewords[0] -= 659;
				crc |= 1 << 10;
			}
			if (codewords[9] % 2 != 0)
			{
				return null;
			}
			BigInteger binary = codewords[0];
			for (int i = 1; i < 9; i++)
			{
				binary = binary * 1365 + codewords[i];
			}
			binary = binary * 636 + codewords[9] / 2;
			byte[] bytes = binary.ToByteArray();
			Array.Resize(ref bytes, 14);
			Array.Reverse(bytes);
			if (Crc(bytes) != crc)
			{
				return null;
			}
			string text = "";
			for (int i = 0; i < 18; i++)
			{
				text = (int)(binary % 10) + text;
				binary /= 10;
			}
			text = (int)(binary / 5 % 10) + "" + (int)(binary % 5) + text;
			long routing = (long)(binary / 50);
			// Routing codes of 5, 9 and 11 digits follow each other in one range after 0 (none).
			if (routing > 1000100000)
			{
				return text + (routing - 1000100001).ToString("D11");
			}
			if (routing > 100000)
			{
				return text + (routing - 100001).ToString("D9");
			}
			return routing > 0 ? text + (routing - 1).ToString("D5") : text;
		}

		/// <summary>
		/// CRC-11 (polynomial 0xF35, start 0x7FF) over the 102 bits, big-endian from bit 5 of
		/// bytes[1]; bytes[0] is the unused top byte.
		/// </summary>
		private static int Crc(byte[] bytes)
		{
			int crc = 0x7FF;
			for (int i = 1; i < 14; i++)
			{
				for (int bit = (i == 1) ? 2 : 0; bit < 8; bit++)
				{
					bool top = ((crc ^ bytes[i] << 3 + bit) & 0x400) != 0;
					crc = (top ? (crc << 1 ^ 0xF35) : (crc << 1)) & 0x7FF;
				}
			}
			return crc;
		}
	}
}

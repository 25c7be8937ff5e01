using System;
using System.Collections;

namespace Barcodes
{
	/// <summary>
	/// UPC-E reader: a 3-run start guard, six digits of 4 runs over 7 modules and a 6-run end
	/// guard, 33 runs in all. Digit values are 0-9 for odd parity and 10-19 for even; the parity
	/// pattern carries the number system and the check digit. The text is the 8 digits number
	/// system, six digits, check digit.
	/// </summary>
	internal class UpcEReader : BarcodeDecoder
	{
		private const int RunCount = 33;

		/// <summary>
		/// Odd-parity digit widths, space first; the even-parity widths are these reversed.
		/// </summary>
		private static int[] OddPatterns = new int[] { 3211, 2221, 2122, 1411, 1132, 1231, 1114, 1312, 1213, 3112 };

		/// <summary>
		/// Parity of the six digits for number system 0, one bit per digit from the first, set for
		/// even; the index is the check digit. Number system 1 uses the complement.
		/// </summary>
		private static int[] ParityPatterns = new int[] { 0x38, 0x34, 0x32, 0x31, 0x2C, 0x26, 0x23, 0x2A, 0x29, 0x25 };

		private ArrayList digits;

		private Hashtable rowVotes;

		private long[] digitPatterns;

		private long[] leadingPatterns;

		private long[] trailingPatterns;

		/// <summary>
		/// Index 0-9 holds the odd digits, 10-19 the even ones; leading patterns put the three
		/// start guard runs before the digit, trailing ones the six end guard runs after it.
		/// </summary>
		public UpcEReader()
		{
			this.digits = new ArrayList();
			this.rowVotes = new Hashtable();
			this.digitPatterns = new long[20];
			this.leadingPatterns = new long[20];
			this.trailingPatterns = new long[20];
			for (int i = 0; i < 20; i++)
			{
				long pattern = OddPatterns[i % 10];
				if (i >= 10)
				{
					pattern = pattern % 10 * 1000 + pattern / 10 % 10 * 100 + pattern / 100 % 10 * 10 + pattern / 1000;
				}
				this.digitPatterns[i] = pattern;
				this.leadingPatterns[i] = 1110000 + pattern;
				this.trailingPatterns[i] = pattern * 1000000 + 111111;
			}
			this.Symbology = 3;
		}

		internal override int ComputeIndex(int runCount)
		{
			if (runCount != RunCount)
			{
				return -1;
			}
			return RunCount;
		}

		internal override bool UsesChecksum()
		{
			return true;
		}

		/// <summary>
		/// The symbol is 51 modules: 5.1 start windows of 10 modules, 3.9 end windows of 13.
		/// </summary>
		internal override double GetPrimaryGapRatio()
		{
			return 5.1;
		}

		internal override double GetSecondaryGapRatio()
		{
			return 3.9;
		}

		/// <summary>
		/// Looks for the start guard with the first digit (7 runs, 10 modules) after a quiet zone,
		/// and the last digit with the end guard (10 runs, 13 modules) before one. Returns the
		/// narrowest matched width, or 32767.
		/// </summary>
		internal override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group)
		{
			int best = 32767;
			for (int start = (runs[0] == 0) ? 3 : 1; start + 7 <= runCount; start += 2)
			{
				int width = 0;
				for (int i = 0; i < 7; i++)
				{
					width += runs[start + i];
				}
				int limit = width * 7 / 10;
				if ((start == 1 || runs[start - 1] > limit) && runs[start + 7] < limit)
				{
					int digit = this.MatchDigit(runs, start, true);
					if (digit != -1)
					{
						this.FindOrAddBlock(x, y, runs, start, 7, angle, digit, true, group);
						if (width < best)
						{
							best = width;
						}
					}
				}
				// The last digit starts on a space, so the end window begins one run later.
				int end = start + 1;
				if (end + 10 <= runCount)
				{
					width = 0;
					for (int i = 0; i < 10; i++)
					{
						width += runs[end + i];
					}
					if (runs[start] < width / 2 && (end + 11 == runCount || runs[end + 10] > width * 5 / 13))
					{
						int digit = this.MatchDigit(runs, end, false);
						if (digit != -1)
						{
							this.FindOrAddBlock(x, y, runs, end, 10, angle, digit + 20, false, group);
							if (width < best)
							{
								best = width;
							}
						}
					}
				}
			}
			return best;
		}

		/// <summary>
		/// Reads the six digits of a row that starts on the first guard bar. Each digit must take
		/// its 7 of the 51 modules within a fifth, and the first and last digits must be the ones
		/// the start and end lines were found with.
		/// </summary>
		internal override void DecodeRow(int runCount, int[] runs, LineCandidate first, LineCandidate second)
		{
			if (runs == null || runCount != RunCount)
			{
				return;
			}
			int total = 0;
			for (int i = 0; i < RunCount; i++)
			{
				total += runs[i];
			}
			for (int position = 3; position < 27; position += 4)
			{
				int width = runs[position] + runs[position + 1] + runs[position + 2] + runs[position + 3];
				if (Math.Abs(width * 51 - 7 * total) > 7 * total / 5)
				{
					return;
				}
			}
			this.digits.Clear();
			int digit = this.MatchDigit(runs, 0, true);
			if (digit != first.GetIndex())
			{
				return;
			}
			this.digits.Add(digit);
			for (int position = 7; position < 23; position += 4)
			{
				digit = this.MatchWidths(runs, position);
				if (digit == -1)
				{
					return;
				}
				this.digits.Add(digit);
			}
			digit = this.MatchDigit(runs, 23, false);
			if (digit == -1 || digit + 20 != second.GetIndex())
			{
				return;
			}
			this.digits.Add(digit);
			// A reading counts from the second row that gives it on this line pair; the first is
			// then added too, so the path starts with both votes.
			string key = first.GetHashCode() + "/" + second.GetHashCode() + "/";
			foreach (object value in this.digits)
			{
				key += (char)(int)value;
			}
			int count = (this.rowVotes[key] == null) ? 1 : (int)this.rowVotes[key] + 1;
			this.rowVotes[key] = count;
			if (count == 2)
			{
				this.FindOrAddPath(this.digits, first, second);
			}
			if (count >= 2)
			{
				this.FindOrAddPath(this.digits, first, second);
			}
		}

		/// <summary>
		/// A digit with the start guard before it (7 runs) or the end guard after it (10 runs).
		/// </summary>
		private int MatchDigit(int[] runs, int offset, bool leading)
		{
			return leading ? Code128Reader.MatchPattern(runs, offset, 7, this.leadingPatterns, 0, 19, 6.0, 0.8) : Code128Reader.MatchPattern(runs, offset, 10, this.trailingPatterns, 0, 19, 6.0, 0.8);
		}

		private int MatchWidths(int[] runs, int offset)
		{
			return Code128Reader.MatchPattern(runs, offset, 4, this.digitPatterns, 0, 19, 6.0, 0.8);
		}

		/// <summary>
		/// Takes the number system and check digit from the parity of the six digits, expands the
		/// number to UPC-A and checks it there. Null when the parity fits no pattern or the check
		/// digit does not agree.
		/// </summary>
		internal override string Transform(string text)
		{
			if (text.Length != 6)
			{
				return null;
			}
			int parity = 0;
			for (int i = 0; i < 6; i++)
			{
				parity = (parity << 1) | ((text[i] >= 10) ? 1 : 0);
			}
			int system = -1;
			int check = -1;
			for (int i = 0; i < 10; i++)
			{
				if (ParityPatterns[i] == parity)
				{
					system = 0;
					check = i;
				}
				else if ((ParityPatterns[i] ^ 0x3F) == parity)
				{
					system = 1;
					check = i;
				}
			}
			if (system == -1)
			{
				return null;
			}
			string number = "";
			for (int i = 0; i < 6; i++)
			{
				number += (char)('0' + text[i] % 10);
			}
			string upcA;
			char last = number[5];
			if (last <= '2')
			{
				upcA = number.Substring(0, 2) + last + "0000" + number.Substring(2, 3);
			}
			else if (last == '3')
			{
				upcA = number.Substring(0, 3) + "00000" + number.Substring(3, 2);
			}
			else if (last == '4')
			{
				upcA = number.Substring(0, 4) + "00000" + number[4];
			}
			else
			{
				upcA = number.Substring(0, 5) + "0000" + last;
			}
			upcA = system + upcA;
			int sum = 0;
			for (int i = 0; i < 11; i++)
			{
				sum += (upcA[i] - '0') * ((i % 2 == 0) ? 3 : 1);
			}
			if ((10 - sum % 10) % 10 != check)
			{
				return null;
			}
			return system + number + check;
		}
	}
}

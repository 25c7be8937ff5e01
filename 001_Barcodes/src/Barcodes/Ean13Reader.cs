/*
 * Decodes EAN-13 symbols from run-length scan rows in two stages. ScanRow slides a seven-run
 * window along a row and records start or end guard hits through FindOrAddBlock. DecodeRow sums
 * rows of equal length; a final call with a null row decodes each sum. Decoding reads, in order,
 * the start guard with the first digit, five left digits, the center guard, five right digits, and
 * the last digit with the end guard. It then recovers the leading digit from the odd/even parity
 * of the left half, and Transform checks the check digit before producing text.
 */
using System;
using System.Collections;

namespace Barcodes
{
	internal class Ean13Reader : DigitReader
	{
		public Ean13Reader()
		{
			this.BuildTables();
			this.collectedRows = null;
			this.digits = new ArrayList();
			this.Symbology = 4;
		}

		/// <summary>
		/// Each pattern code writes its run widths in modules as decimal digits, so all six sets
		/// share one table and are told apart by range. Codes 0-9 are odd digits and 10-19 even
		/// digits. Codes 20-29 and 30-39 are the start guard with an odd or even first digit. Codes
		/// 40-49 are a digit with the end guard, and 50 is the center guard.
		/// </summary>
		private void BuildTables()
		{
			this.patterns = new Hashtable();
			for (int i = 0; i < 10; i++)
			{
				this.patterns[this.oddPatterns[i]] = i;
			}
			for (int j = 0; j < 10; j++)
			{
				this.patterns[this.evenPatterns[j]] = j + 10;
			}
			for (int k = 0; k < 10; k++)
			{
				this.patterns[this.startOddPatterns[k]] = k + 20;
			}
			for (int l = 0; l < 10; l++)
			{
				this.patterns[this.startEvenPatterns[l]] = l + 30;
			}
			for (int m = 0; m < 10; m++)
			{
				this.patterns[this.endPatterns[m]] = m + 40;
			}
			this.patterns[CenterGuardPattern] = 50;
			this.parityTable = new Hashtable();
			// Maps the A/B parity string of the six left-hand digits to the implied leading digit.
			for (int n = 0; n < 10; n++)
			{
				this.parityTable[this.parityPatterns[n]] = n;
			}
		}

		/// <summary>
		/// Only a full symbol is accepted: 7 start runs, 5×4 left-digit runs, 5 center runs, 5×4
		/// right-digit runs and 7 end runs make 59.
		/// </summary>
		internal override int ComputeIndex(int elementCount)
		{
			if (elementCount != 59)
			{
				return -1;
			}
			return 59;
		}

		internal override bool UsesChecksum()
		{
			return true;
		}

		internal override double GetPrimaryGapRatio()
		{
			return 9.5;
		}

		internal override double GetSecondaryGapRatio()
		{
			return 9.5;
		}

		internal override int ScanRow(int x, int y, int count, int[] runs, int rotation, int group)
		{
			// A zero-length first run moves the first pattern to index 3. Either way start is odd,
			// and it stays odd because the window always moves by two runs.
			int start = (runs[0] == 0) ? 3 : 1;
			int width = runs[start];
			for (int i = 1; i < 7; i++)
			{
				width += runs[start + i];
			}
			// Smallest width among matched windows; stays 32767 when nothing matches.
			int minWidth = 32767;
			int factor = 1;
			while (start + 7 <= count)
			{
				// A guard must be set off from its neighbours at 70% of the window width. Example:
				// window 20 gives threshold 14. A 20-wide run before the window and a 3-wide run
				// after it make a start-guard candidate, matched against codes 20-39.
				int threshold = width * 7 / 10;
				if ((start == 1 || threshold < runs[start - 1] * factor) && runs[start + 7] < threshold)
				{
					int digit = this.MatchPattern(runs, start, 7, 10, 20, 39, false);
					if (digit >= 0)
					{
						this.FindOrAddBlock(x, y, runs, start, 7, rotation, digit, true, group);
						if (width < minWidth)
						{
							minWidth = width;
						}
					}
				}
				else if (runs[start - 1] < threshold && (start == count - 8 || threshold < runs[start + 7] * factor))
				{
					// The end-guard test mirrors the start test: a narrow run comes before and a
					// wide run (or the row's end) after, and the match is limited to codes 40-49.
					int digit = this.MatchPattern(runs, start, 7, 10, 40, 49, false);
					if (digit >= 0)
					{
						this.FindOrAddBlock(x, y, runs, start, 7, rotation, digit, false, group);
						if (width < minWidth)
						{
							minWidth = width;
						}
					}
				}
				// Slides by two runs: drop the two leading runs and add the two after the old
				// window, so width stays the sum of seven runs.
				width -= runs[start] + runs[start + 1];
				start += 2;
				width += runs[start + 5] + runs[start + 6];
			}
			return minWidth;
		}

		/// <summary>
		/// Called with rows to accumulate, then once with a null row to decode. Rows of equal
		/// length are summed element-wise into one array, and rowCounts records how many rows went
		/// into each sum. That count becomes the vote count of any decoded result.
		/// </summary>
		internal override void DecodeRow(int length, int[] row, LineCandidate first, LineCandidate last)
		{
			if (this.collectedRows == null)
			{
				this.collectedRows = new ArrayList();
			}
			if (this.rowCounts == null)
			{
				this.rowCounts = new Hashtable();
			}
			if (row != null)
			{
				int[] sums = null;
				foreach (object item in this.collectedRows)
				{
					sums = (int[])item;
					if (sums.Length == length)
					{
						break;
					}
				}
				// After the loop, sums holds the last array seen even when none matched, so its
				// length is checked again before reuse.
				if (sums == null || sums.Length != length)
				{
					sums = new int[length];
					this.collectedRows.Add(sums);
					this.rowCounts[sums] = 0;
				}
				for (int i = 0; i < length; i++)
				{
					sums[i] += row[i];
				}
				this.rowCounts[sums] = (int)this.rowCounts[sums] + 1;
				return;
			}
			foreach (object item in this.collectedRows)
			{
				int[] sums = (int[])item;
				int rowCount = (int)this.rowCounts[sums];
				this.DecodeAccumulated(sums, first, last, rowCount);
			}
			// Clearing after the flush makes the next batch start empty.
			this.collectedRows.Clear();
			this.rowCounts.Clear();
		}

		/// <summary>
		/// Reads the 59 summed runs at fixed offsets: 0-6 start guard and first digit, 7-26 left
		/// digits, 27-31 center guard, 32-51 right digits, 52-58 last digit and end guard. Returns
		/// false at the first mismatch, leaving digits partly filled.
		/// </summary>
		private bool DecodeAccumulated(int[] row, LineCandidate first, LineCandidate last, int rowCount)
		{
			int value = this.MatchPattern(row, 0, 7, 10, 20, 39, false);
			if (value >= 20 && value < 40)
			{
				this.digits.Clear();
				// Subtracting 20 keeps 0-9 for odd and 10-19 for even parity, so the parity
				// survives for the leading-digit lookup.
				this.digits.Add(value - 20);
				if (first.GetGroup() == last.GetGroup())
				{
					try
					{
						// The skew is applied to every run pair from 7 to 58: the first run of a
						// pair gains it and the second loses it, so each pair's sum stays the
						// same. Any exception is swallowed and decoding goes on.
						int skew = this.ComputeSkew(row);
						if (skew != 0)
						{
							for (int i = 7; i < 58; i += 2)
							{
								row[i] += skew;
								row[i + 1] -= skew;
							}
						}
					}
					catch (Exception)
					{
					}
				}
				int offset = 7;
				int position = 1;
				while (position < 12)
				{
					if (position < 6)
					{
						// Left digits accept odd or even codes (0-19); right digits below accept
						// only odd codes (0-9).
						value = this.MatchPattern(row, offset, 4, 7, 0, 19, false);
						if (value < 0 || value >= 20)
						{
							return false;
						}
						this.digits.Add(value);
						offset += 4;
						position++;
					}
					else if (position == 6)
					{
						value = this.MatchPattern(row, offset, 5, 5, 50, 50, false);
						if (value != 50)
						{
							return false;
						}
						offset += 5;
						position = 7;
					}
					else
					{
						value = this.MatchPattern(row, offset, 4, 7, 0, 9, false);
						if (value < 0 || value >= 10)
						{
							return false;
						}
						this.digits.Add(value);
						offset += 4;
						position++;
					}
				}
				value = this.MatchPattern(row, offset, 7, 10, 40, 49, false);
				if (value >= 40)
				{
					this.digits.Add(value - 40);
					if (this.digits.Count >= 6)
					{
						string text = "";
						// Builds the parity string from the six left-hand entries, where >= 10
						// means B. Example: entries 1, 12, 3, 14, 15, 6 give ABABBA, which the
						// table maps to 8.
						for (int k = 0; k < 6; k++)
						{
							if ((int)this.digits[k] >= 10)
							{
								text += "B";
							}
							else
							{
								text += "A";
							}
						}
						if (this.parityTable[text] != null)
						{
							this.digits.Add(this.parityTable[text]);
							// Shifts every entry right by one and puts the leading digit at index
							// 0, giving 13 entries.
							for (int l = this.digits.Count - 1; l > 0; l--)
							{
								this.digits[l] = this.digits[l - 1];
							}
							this.digits[0] = this.parityTable[text];
							Candidate result = this.FindOrAddPath(this.digits, first, last);
							result.SetVotes(rowCount);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Half the difference between the mean of runs 0 and 2 and run 1, in integer division.
		/// Example: runs 12, 8, 10 give (11 − 8) / 2 = 1.
		/// </summary>
		private int ComputeSkew(int[] row)
		{
			return ((row[0] + row[2]) / 2 - row[1]) / 2;
		}

		/// <summary>
		/// Weights character codes mod 10 by 3 at every second position counting back from the
		/// next-to-last, and by 1 at the rest. It then adds the last character's code and passes
		/// when the total is a multiple of 10. Example: digits 1234567890128 give 3×22 + 26 + 8 =
		/// 100.
		/// </summary>
		private bool VerifyChecksum(string value)
		{
			int sum = 0;
			for (int i = value.Length - 2; i >= 0; i -= 2)
			{
				sum += value[i] % 10 * 3;
			}
			for (int j = value.Length - 3; j >= 0; j -= 2)
			{
				sum += value[j] % 10;
			}
			return (sum + value[value.Length - 1]) % 10 == 0;
		}

		/// <summary>
		/// Returns null when the check fails. Otherwise it maps each character code mod 10 to its
		/// ASCII digit, since 48 is '0'.
		/// </summary>
		internal override string Transform(string value)
		{
			if (!this.VerifyChecksum(value))
			{
				return null;
			}
			string text = "";
			for (int i = 0; i < value.Length; i++)
			{
				text += (char)(value[i] % 10 + 48);
			}
			return text;
		}

		/// <summary>
		/// Five one-module runs; maps to code 50.
		/// </summary>
		private const int CenterGuardPattern = 11111;

		private Hashtable parityTable;

		/// <summary>
		/// Working list reused by each decode; holds 13 entries when a decode succeeds.
		/// </summary>
		private ArrayList digits;

		/// <summary>
		/// Sum arrays serve as keys in rowCounts; int arrays hash by reference, so each sum keeps
		/// its own count.
		/// </summary>
		private ArrayList collectedRows;

		private Hashtable rowCounts;

		private int[] oddPatterns = new int[]
		{
			3211,
			2221,
			2122,
			1411,
			1132,
			1231,
			1114,
			1312,
			1213,
			3112
		};

		private int[] startOddPatterns = new int[]
		{
			1113211,
			1112221,
			1112122,
			1111411,
			1111132,
			1111231,
			1111114,
			1111312,
			1111213,
			1113112
		};

		private int[] endPatterns = new int[]
		{
			3211111,
			2221111,
			2122111,
			1411111,
			1132111,
			1231111,
			1114111,
			1312111,
			1213111,
			3112111
		};

		private int[] evenPatterns = new int[]
		{
			1123,
			1222,
			2212,
			1141,
			2311,
			1321,
			4111,
			2131,
			3121,
			2113
		};

		private int[] startEvenPatterns = new int[]
		{
			1111123,
			1111222,
			1112212,
			1111141,
			1112311,
			1111321,
			1114111,
			1112131,
			1113121,
			1112113
		};

		private string[] parityPatterns = new string[]
		{
			"AAAAAA",
			"AABABB",
			"AABBAB",
			"AABBBA",
			"ABAABB",
			"ABBAAB",
			"ABBBAA",
			"ABABAB",
			"ABABBA",
			"ABBABA"
		};
	}
}

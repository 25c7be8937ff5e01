/*
 * Reads EAN-8 symbols from rows of bar and space widths, using DigitReader's patterns table and
 * MatchPattern. The table holds four-run digit patterns as codes 0 to 9, seven-run start blocks as
 * 10 to 19, seven-run end blocks as 20 to 29 and the five-run separator as 30. ScanRow finds start
 * and end blocks in a sliding window for FindOrAddBlock. DecodeRow reads a 43-run row into eight
 * digit values for FindOrAddPath, and Transform checks the check digit and turns the values into
 * text.
 */
namespace Barcodes
{
	using System.Collections;

	internal class Ean8Reader : DigitReader
	{
		private const int SeparatorPattern = 11111;

		/// <summary>
		/// Reused for each row by DecodeRow: it is cleared and filled with eight digit values from
		/// 0 to 9.
		/// </summary>
		private ArrayList values;

		private int[] digitPatterns = new int[]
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

		/// <summary>
		/// Each entry is the digit entry of the same index with 111 in front, and endPatterns puts
		/// 111 after it. One match therefore yields a digit together with its three flanking runs.
		/// </summary>
		private int[] startPatterns = new int[]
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

		public Ean8Reader()
		{
			this.BuildPatternTable();
			this.values = new ArrayList();
			this.Symbology = 5;
		}

		private void BuildPatternTable()
		{
			this.patterns = new System.Collections.Hashtable();
			for (int i = 0; i < 10; i++)
			{
				this.patterns[this.digitPatterns[i]] = i;
			}
			for (int j = 0; j < 10; j++)
			{
				this.patterns[this.startPatterns[j]] = j + 10;
			}
			for (int k = 0; k < 10; k++)
			{
				this.patterns[this.endPatterns[k]] = k + 20;
			}
			this.patterns[SeparatorPattern] = 30;
		}

		/// <summary>
		/// Seven-run blocks at each end, six digits of four runs and the five-run separator give 7
		/// + 12 + 5 + 12 + 7 = 43 runs for 8 digits.
		/// </summary>
		internal override int ComputeIndex(int length)
		{
			if (length == 43)
			{
				return 8;
			}
			return -1;
		}

		internal override bool UsesChecksum()
		{
			return true;
		}

		internal override double GetPrimaryGapRatio()
		{
			return 6.7;
		}

		internal override double GetSecondaryGapRatio()
		{
			return 6.7;
		}

		internal override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group)
		{
			int i = (runs[0] == 0) ? 3 : 1;
			int width = runs[i];
			for (int j = 1; j < 7; j++)
			{
				width += runs[i + j];
			}
			int best = 32767;
			int ratio = 1;
			for (; i + 7 <= runCount; width -= runs[i] + runs[i + 1], i += 2, width += runs[i + 5] + runs[i + 6])
			{
				// threshold is 70% of the seven-run window. For a width of 70 it is 49, so a start
				// needs a leading run above 49, or the first offset, and a following run under 49.
				int threshold = width * 7 / 10;
				if ((i == 1 || threshold < runs[i - 1] * ratio) && runs[i + 7] < threshold)
				{
					int startCode = this.MatchPattern(runs, i, 7, 10, 10, 19, false);
					if (startCode >= 0)
					{
						this.FindOrAddBlock(x, y, runs, i, 7, angle, startCode, true, group);
						if (width < best)
						{
							best = width;
						}
					}
				}
				else
				{
					if (runs[i - 1] < threshold && (i == runCount - 8 || threshold < runs[i + 7] * ratio))
					{
						int endCode = this.MatchPattern(runs, i, 7, 10, 20, 29, false);
						if (endCode >= 0)
						{
							this.FindOrAddBlock(x, y, runs, i, 7, angle, endCode, false, group);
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

		internal override void DecodeRow(int runCount, int[] runs, LineCandidate start, LineCandidate end)
		{
			int code = this.MatchPattern(runs, 0, 7, 10, 10, 19, false);
			if (code >= 10 && code < 20)
			{
				this.values.Clear();
				this.values.Add(code - 10);
				int position = 7;
				int index = 1;
				// position walks 7, 11, 15, then 19 for the five-run separator, then 24, 28, 32,
				// and ends at 36, where the seven-run end block closes at run 43.
				while (index < 8)
				{
					if (index == 4)
					{
						code = this.MatchPattern(runs, position, 5, 5, 30, 30, false);
						if (code != 30)
						{
							break;
						}
						position += 5;
						index = 5;
						continue;
					}
					code = this.MatchPattern(runs, position, 4, 7, 0, 9, false);
					if (code < 0 || code >= 10)
					{
						// A bad digit after the separator drops the row. One before it only stops
						// the loop, and the row is dropped below, as index stays under 8.
						if (index > 4)
						{
							return;
						}
						break;
					}
					this.values.Add(code);
					position += 4;
					index++;
				}
				code = this.MatchPattern(runs, position, 7, 10, 20, 29, false);
				// The end block adds the last digit only after all seven middle slots were read.
				if (code >= 20 && index == 8)
				{
					this.values.Add(code - 20);
					this.FindOrAddPath(this.values, start, end);
				}
			}
		}

		/// <summary>
		/// Digits are numeric values 0-9, not characters. Counting back from the
		/// check digit, positions take weights 3,1,3,1. Example 1,2,3,4,5,6,7,0: 3*(7+5+3+1) +
		/// (6+4+2) = 60, plus 0 gives 60, which is valid.
		/// </summary>
		private bool HasValidChecksum(string digits)
		{
			int sum = 0;
			for (int i = digits.Length - 2; i >= 0; i -= 2)
			{
				sum += digits[i] % 10 * 3;
			}
			for (int j = digits.Length - 3; j >= 0; j -= 2)
			{
				sum += digits[j] % 10;
			}
			return (sum + digits[digits.Length - 1]) % 10 == 0;
		}

		internal override string Transform(string digits)
		{
			if (!this.HasValidChecksum(digits))
			{
				return null;
			}
			string text = "";
			for (int i = 0; i < digits.Length; i++)
			{
				// Adding '0' turns digit values 0 to 9 into the characters '0' to '9'.
				text = text + (char)(digits[i] + '0');
			}
			return text;
		}
	}
}

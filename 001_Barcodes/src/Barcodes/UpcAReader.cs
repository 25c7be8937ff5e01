/*
 * Reads 12-digit product barcodes from run-length scans. A lookup table maps width patterns to
 * values: 0–9 for digits, 10–19 for leading guard plus digit, 20–29 for digit plus trailing guard,
 * and 30 for the center guard. ScanRow finds guard blocks along a scan line, DecodeRow turns a
 * full row of 59 run widths into digit values, and Transform checks the checksum and turns those
 * values into text.
 */
namespace Barcodes
{
	/// <summary>
	/// Reads product barcodes. Digits are kept as raw values 0–9 until Transform turns them
	/// into text.
	/// </summary>
	internal class UpcAReader : DigitReader
	{
		public UpcAReader()
		{
			this.BuildPatternTable();
			this.digits = new System.Collections.ArrayList();
			this.Symbology = 2;
		}

		/// <summary>
		/// Each leading key is 111 followed by a digit's four-figure pattern, and each trailing key
		/// is that pattern followed by 111; for example, 1113211 and 3211111 both carry digit 0.
		/// </summary>
		private void BuildPatternTable()
		{
			this.patterns = new System.Collections.Hashtable();
			for (int i = 0; i < 10; i++)
			{
				this.patterns[this.digitPatterns[i]] = i;
			}
			for (int j = 0; j < 10; j++)
			{
				this.patterns[this.leadingGuardPatterns[j]] = j + 10;
			}
			for (int k = 0; k < 10; k++)
			{
				this.patterns[this.trailingGuardPatterns[k]] = k + 20;
			}
			this.patterns[CenterGuardPattern] = 30;
		}

		/// <summary>
		/// 59 runs make a full row: 7 leading, 5 digits of 4, 5 center, 5 digits of 4, and 7
		/// trailing.
		/// </summary>
		internal override int ComputeIndex(int count)
		{
			if (count == 59)
			{
				return 59;
			}
			return -1;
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

		/// <summary>
		/// Slides a 7-run window two runs at a time, so it always starts on the same run parity. A
		/// window counts as a leading block when the run before it exceeds 70% of its width, or it
		/// is first, and the run after is below that; trailing blocks mirror this. Width 100 needs
		/// a quiet run above 70. Returns the narrowest matched width, or 32767 if none.
		/// </summary>
		internal sealed override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group)
		{
			int start = (runs[0] == 0) ? 3 : 1;
			int width = runs[start];
			for (int i = 1; i < 7; i++)
			{
				width += runs[start + i];
			}
			int result = 32767;
			int factor = 1;
			while (start + 7 <= runCount)
			{
				int limit = width * 7 / 10;
				if ((start == 1 || limit < runs[start - 1] * factor) && runs[start + 7] < limit)
				{
					int leading = MatchPattern(runs, start, 7, 10, 10, 19, false);
					if (leading >= 0)
					{
						FindOrAddBlock(x, y, runs, start, 7, angle, leading, true, group);
						if (width < result)
						{
							result = width;
						}
					}
				}
				else if (runs[start - 1] < limit && (start == runCount - 8 || limit < runs[start + 7] * factor))
				{
					int trailing = MatchPattern(runs, start, 7, 10, 20, 29, false);
					if (trailing >= 0)
					{
						FindOrAddBlock(x, y, runs, start, 7, angle, trailing, false, group);
						if (width < result)
						{
							result = width;
						}
					}
				}
				// Drops the first bar and space and adds the next two, so width stays the sum of
				// runs[start..start+6].
				width -= runs[start] + runs[start + 1];
				start += 2;
				width += runs[start + 5] + runs[start + 6];
			}
			return result;
		}

		/// <summary>
		/// Digit index 6 reads the center guard and adds no value, so the row yields 1 leading, 10
		/// inner and 1 trailing value, 12 in all. The figures passed to MatchPattern match each
		/// key's run count and figure sum: 7 and 10, 4 and 7, 5 and 5.
		/// </summary>
		internal override void DecodeRow(int count, int[] widths, LineCandidate first, LineCandidate second)
		{
			int value = MatchPattern(widths, 0, 7, 10, 10, 19, false);
			if (value >= 10 && value < 20)
			{
				this.digits.Clear();
				this.digits.Add(value - 10);
				int position = 7;
				for (int digit = 1; digit < 12; digit++)
				{
					if (digit == 6)
					{
						value = MatchPattern(widths, position, 5, 5, 30, 30, false);
						if (value != 30)
						{
							return;
						}
						position += 5;
						continue;
					}
					value = MatchPattern(widths, position, 4, 7, 0, 9, false);
					if (value < 0 || value >= 10)
					{
						return;
					}
					this.digits.Add(value);
					position += 4;
				}
				value = MatchPattern(widths, position, 7, 10, 20, 29, false);
				if (value >= 20)
				{
					this.digits.Add(value - 20);
					FindOrAddPath(this.digits, first, second);
				}
			}
		}

		/// <summary>
		/// value holds raw digits 0–9. Going back from the second-to-last digit, alternate digits
		/// weigh 3 and the rest 1, plus the check digit, and the total must end in 0. For
		/// 0,3,6,0,0,0,2,9,1,4,5,2: 3·14 + 16 + 2 = 60, so it passes.
		/// </summary>
		private bool IsChecksumValid(string value)
		{
			int sum = 0;
			for (int i = value.Length - 2; i >= 0; i -= 2)
			{
				sum += value[i] * 3;
			}
			for (int j = value.Length - 3; j >= 0; j -= 2)
			{
				sum += value[j];
			}
			return (sum + value[value.Length - 1]) % 10 == 0;
		}

		internal override string Transform(string result)
		{
			if (!this.IsChecksumValid(result))
			{
				return null;
			}
			string text = "";
			for (int i = 0; i < result.Length; i++)
			{
				// Adding 48 turns each raw value 0–9 into the character '0'–'9'.
				text += (char)(result[i] + 48);
			}
			return text;
		}

		private const int CenterGuardPattern = 11111;

		private System.Collections.ArrayList digits;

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

		private int[] leadingGuardPatterns = new int[]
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

		private int[] trailingGuardPatterns = new int[]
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
	}
}

/*
 * Reads a bar code whose data symbols are six runs spanning nine modules, framed by a six-run
 * start symbol and a seven-run, ten-module stop symbol. ScanRow finds start and stop blocks along
 * a row and reports them through FindOrAddBlock. DecodeRow walks the runs between a matched pair
 * six at a time and hands the symbol list to FindOrAddPath. Transform later checks the two check
 * symbols when useChecksum is set and maps symbol values, including shifts, to characters.
 * matchSymbol rounds runs to module widths and looks them up in patternIndex.
 */
using System;
using System.Collections;
namespace Barcodes
{
	internal class Code93Reader : BarcodeDecoder
	{
		/// <summary>
		/// Indices into Patterns for the start and stop patterns; the stop pattern is the only
		/// seven-digit entry.
		/// </summary>
		private static int StartSymbol = 47;
		private static int StopSymbol = 48;
		/// <summary>
		/// Module widths of each symbol, written as decimal digits in run order; a symbol's value
		/// is its index in this array.
		/// </summary>
		private static int[] Patterns = new int[] { 131112, 111213, 111312, 111411, 121113, 121212, 121311, 111114, 131211, 141111, 211113, 211212, 211311, 221112, 221211, 231111, 112113, 112212, 112311, 122112, 132111, 111123, 111222, 111321, 121122, 131121, 212112, 212211, 211122, 211221, 221121, 222111, 112122, 112221, 122121, 123111, 121131, 311112, 311211, 321111, 112131, 113121, 211131, 121221, 312111, 311121, 122211, 111141, 1111411 };
		/// <summary>
		/// Maps each Patterns key back to its index; the constructor builds it for each instance.
		/// </summary>
		private Hashtable patternIndex;
		/// <summary>
		/// Reused by every DecodeRow call and cleared at the start of each one.
		/// </summary>
		private ArrayList symbols;
		private bool useChecksum;
		public Code93Reader(bool checkSumFlag)
			{
				this.buildPatternIndex();
				symbols = new ArrayList();
				useChecksum = checkSumFlag;
				Symbology = 8;
			}
		private void buildPatternIndex()
			{
				patternIndex = new Hashtable();
				for (int i = 0; i < Patterns.Length; i++)
					{
						patternIndex[Patterns[i]] = i;
					}
			}
		/// <summary>
		/// Accepts counts of the form 6k + 1 from 19 up and returns the symbol count including
		/// start and stop: 19 = 6 + 6 + 7 gives 3.
		/// </summary>
		internal override int ComputeIndex(int barCount)
			{
				if (barCount >= 19 && barCount % 6 == 1)
					{
						return barCount / 6;
					}
				return -1;
			}
		internal override bool UsesChecksum()
			{
				return useChecksum;
			}
		internal override double GetPrimaryGapRatio()
			{
				return 0.0;
			}
		internal override double GetSecondaryGapRatio()
			{
				return 0.0;
			}
		/// <summary>
		/// Moves a six-run window along the row two runs at a time. Returns the smallest window
		/// total of any start or stop match, or 32767 when there is none.
		/// </summary>
		internal override int ScanRow(int x, int y, int count, int[] runs, int angle, int group)
		{
			int start = ((runs[0] != 0)?(1):(3));
			int total = runs[start];
			for (int i = 1; i < 6; i++)
			{
				total += runs[start + i];
			}
			int result = 32767;
			int ratio = 2;
			while (start + 6 <= count)
			{
				// Start: the run before the window is more than half the total, or the window
				// opens the row, and the run after the window is under half the total.
				if ((start == 1 || runs[start - 1] > total / ratio) && runs[start + 6] < total / 2)
				{
					int symbol = this.matchSymbol(runs, start, 6, 9, StartSymbol, StartSymbol);
					if (symbol == StartSymbol)
					{
						this.FindOrAddBlock(x, y, runs, start, 6, angle, symbol, true, group);
						if (total < result)
						{
							result = total;
						}
					}
				}
				else if ((runs[start - 1] < total / 2 && (start == count - 8 || runs[start + 7] > total / ratio)))
				{
					// Stop is tried only when the start test fails. The window is treated as seven
					// runs, and the run after it must exceed half the six-run total unless start
					// is count - 8.
					int symbol = this.matchSymbol(runs, start, 7, 10, StopSymbol, StopSymbol);
					if (symbol == StopSymbol)
					{
						this.FindOrAddBlock(x, y, runs, start, 7, angle, symbol, false, group);
						if (total < result)
						{
							result = total;
						}
					}
				}
				// Drops the two leading runs and adds the two new ones, so total stays the sum of
				// the six runs from start.
				total -= runs[start] + runs[start + 1];
				start += 2;
				total += runs[start + 6 - 2] + runs[start + 6 - 1];
			}
			return result;
		}
		/// <summary>
		/// Requires a start symbol at run 0, then reads data symbols six runs at a time while more
		/// than seven runs remain; a symbol outside 0 to 46 aborts. The path is added only when the
		/// stop symbol matches and ends exactly at barCount.
		/// </summary>
		internal override void DecodeRow(int barCount, int[] runs, LineCandidate first, LineCandidate last)
			{
				int symbol = this.matchSymbol(runs, 0, 6, 9, StartSymbol, StartSymbol);
				if (symbol != StartSymbol)
					{
						return;
					}
				symbols.Clear();
				symbols.Add(symbol);
				int position = 6;
				while (barCount - position > 7)
				{
					symbol = this.matchSymbol(runs, position, 6, 9, 0, 46);
					if (symbol < 0 || symbol > 46)
					{
						return;
					}
					symbols.Add(symbol);
					position += 6;
				}
				symbol = this.matchSymbol(runs, position, 7, 10, StopSymbol, StopSymbol);
				if (symbol == StopSymbol)
					{
						symbols.Add(symbol);
						if (position == barCount - 7)
							{
								this.FindOrAddPath(symbols, first, last);
							}
					}
			}
		/// <summary>
		/// Each char of values is a symbol value, and index 0 (the start symbol) is left out of
		/// both sums. The first check multiplies the data symbols by weights 1 to 20, repeating
		/// from the last data symbol backward, takes the sum modulo 47 and compares it with the
		/// symbol at Length - 3. The second check includes that symbol, uses weights up to 15, and
		/// compares with the symbol at Length - 2.
		/// </summary>
		private bool verifyChecksum(string values)
			{
				int weight = 1;
				int sum = 0;
				for (int i = values.Length - 4; i > 0; i--)
					{
						sum += values[i] * weight;
						if (++weight > 20)
							{
								weight = 1;
							}
					}
				if (sum % 47 != values[values.Length - 3])
					{
						return false;
					}
				weight = 1;
				sum = 0;
				for (int i = values.Length - 3; i > 0; i--)
					{
						sum += values[i] * weight;
						if (++weight > 15)
							{
								weight = 1;
							}
					}
				return sum % 47 == values[values.Length - 2];
			}
		/// <summary>
		/// Scales each run by the module count and divides by the run total, carrying each rounding
		/// remainder into the next run so errors do not build up. For runs 3, 9, 3, 3, 3, 6 (total
		/// 27) at scale 9 the widths are 1, 3, 1, 1, 1, 2, which is key 131112 and symbol 0.
		/// Returns -1 when none of the four tries gives a key in range.
		/// </summary>
		private int matchSymbol(int[] runs, int start, int length, int scale, int minSymbol, int maxSymbol)
		{
			int[] scaled = new int[7];
			int total = 0;
			for (int i = 0; i < length; i++)
			{
				scaled[i] = runs[start + i] * scale;
				total += runs[start + i];
			}
			int[] widths = new int[7];
			int[] remainders = new int[7];
			Array.Copy(scaled, 0, widths, 0, length);
			for (int j = 0; j < length; j++)
			{
				int width = widths[j] / total;
				int remainder = widths[j] % total;
				// A width never rounds to zero; forcing it to 1 leaves a negative remainder that
				// is taken from the next run.
				if (width == 0 || remainder > total / 2)
				{
					width++;
					remainder -= total;
				}
				widths[j] = width;
				if (j < length - 1)
				{
					widths[j + 1] += remainder;
				}
				remainders[j] = remainder;
			}
			int key = 0;
			for (int k = 0; k < length; k++)
			{
				key = key * 10 + widths[k];
			}
			int symbol;
			if (patternIndex.Contains(key))
			{
				symbol = (int)patternIndex[key];
				if (symbol >= minSymbol && symbol <= maxSymbol)
				{
					return symbol;
				}
			}
			// Second try: rounds forward again, but rounds the run with the largest remainder
			// among the first five the other way.
			int worst = 0;
			int worstError = Math.Abs(remainders[0]);
			for (int l = 1; l < 5; l++)
			{
				if (Math.Abs(remainders[l]) > worstError)
				{
					worstError = Math.Abs(remainders[l]);
					worst = l;
				}
			}
			Array.Copy(scaled, 0, widths, 0, length);
			for (int m = 0; m < length; m++)
			{
				int width = widths[m] / total;
				int remainder = widths[m] % total;
				if (width == 0)
				{
					width++;
					remainder -= total;
				}
				else if (m == worst)
				{
					if (remainder <= total / 2)
					{
						width++;
						remainder -= total;
					}
				}
				else if (remainder > total / 2)
				{
					width++;
					remainder -= total;
				}
				if (m < length - 1)
				{
					widths[m + 1] += remainder;
				}
				widths[m] = width;
			}
			key = 0;
			for (int n = 0; n < length; n++)
			{
				key = key * 10 + widths[n];
			}
			if (patternIndex.Contains(key))
			{
				symbol = (int)patternIndex[key];
				if (symbol >= minSymbol && symbol <= maxSymbol)
				{
					return symbol;
				}
			}
			// Third try: rounds from the last run backward, carrying remainders toward the first.
			Array.Copy(scaled, 0, widths, 0, length);
			for (int back = length - 1; back >= 0; back--)
			{
				int width = widths[back] / total;
				int remainder = widths[back] % total;
				if (width == 0 || remainder > total / 2)
				{
					width++;
					remainder -= total;
				}
				widths[back] = width;
				if (back > 0)
				{
					widths[back - 1] += remainder;
				}
				remainders[back] = remainder;
			}
			key = 0;
			for (int o = 0; o < length; o++)
			{
				key = key * 10 + widths[o];
			}
			if (patternIndex.Contains(key))
			{
				symbol = (int)patternIndex[key];
				if (symbol >= minSymbol && symbol <= maxSymbol)
				{
					return symbol;
				}
			}
			// Fourth try: rounds backward again, flipping the run with the largest remainder among
			// indices 1 to 5.
			worst = 5;
			worstError = Math.Abs(remainders[5]);
			for (int s = 5; s > 0; s--)
			{
				if (Math.Abs(remainders[s]) > worstError)
				{
					worstError = Math.Abs(remainders[s]);
					worst = s;
				}
			}
			Array.Copy(scaled, 0, widths, 0, length);
			for (int back = length - 1; back >= 0; back--)
			{
				int width = widths[back] / total;
				int remainder = widths[back] % total;
				if (width == 0)
				{
					width++;
					remainder -= total;
				}
				else if (back == worst)
				{
					if (remainder <= total / 2)
					{
						width++;
						remainder -= total;
					}
				}
				else if (remainder > total / 2)
				{
					width++;
					remainder -= total;
				}
				widths[back] = width;
				if (back > 0)
				{
					widths[back - 1] += remainder;
				}
			}
			key = 0;
			for (int t = 0; t < length; t++)
			{
				key = key * 10 + widths[t];
			}
			if (patternIndex.Contains(key))
			{
				symbol = (int)patternIndex[key];
				if (symbol >= minSymbol && symbol <= maxSymbol)
				{
					return symbol;
				}
			}
			return -1;
		}
			/// <summary>
			/// Maps values 0 to 9 to digits, 10 to 35 to 'A' to 'Z' (10 + 55 = 65), and 36 to 42 to
			/// punctuation. Values 43 to 46 set a shift that changes how the next symbol is read.
			/// </summary>
			internal override string Transform(string values)
			{
				if (useChecksum && !this.verifyChecksum(values))
					{
						return null;
					}
				string text = "";
				bool shifted = false;
				int shift = 0;
				// Skips the start symbol and stops before the two check symbols, which every symbol
				// has whether or not they are verified, and the stop symbol.
				int end = values.Length - 3;
				for (int j = 1; j < end; j++)
				{
					int value = values[j];
					if (!shifted)
					{
						if (value < 10)
							{
								text += (char)(value + 48);
							}
						else if (value < 36)
							{
								text += (char)(value + 55);
							}
						else if (value == 36)
							{
								text += '-';
							}
						else if (value == 37)
							{
								text += '.';
							}
						else if (value == 38)
							{
								text += ' ';
							}
						else if (value == 39)
							{
								text += '$';
							}
						else if (value == 40)
							{
								text += '/';
							}
						else if (value == 41)
							{
								text += '+';
							}
						else if (value == 42)
							{
								text += '%';
							}
						else if (value >= 43 && value <= 46)
								{
										shift = value;
										shifted = true;
								}
					}
					else
					{
						// A shifted symbol is used only if it is in 10 to 35; any other value is
						// dropped, and the shift always ends after one symbol. For value 10, shift
						// 43 gives char 1, shift 45 gives 33 ('!') and shift 46 gives 97 ('a').
						if (value >= 10 && value < 36)
							{
								if (shift == 43)
									{
										text += (char)(value - 9);
									}
								else if (shift == 44)
									{
										// Groups of five map to 27 to 31, 59 to 63, 91 to 95 and
										// 123 to 127.
										if (value >= 10 && value <= 14)
											{
												text += (char)(value + 17);
											}
										else if (value >= 15 && value <= 19)
											{
												text += (char)(value + 44);
											}
										else if (value >= 20 && value <= 24)
											{
												text += (char)(value + 71);
											}
										else if (value >= 25 && value <= 29)
											{
												text += (char)(value + 98);
											}
										else if (value == 30)
											{
												text += '\0';
											}
										else if (value == 31)
											{
												text += '@';
											}
										else if (value == 32)
											{
												text += '`';
											}
										else if (value >= 33 && value <= 35)
											{
												text += '\u007f';
											}
									}
								else if (shift == 45)
									{
										text += (char)(value + 23);
									}
								else if (shift == 46)
									{
										text += (char)(value + 87);
									}
							}
						shifted = false;
					}
				}
				return text;
			}
	}
}

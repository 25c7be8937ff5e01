using System;
using System.Collections;

namespace Barcodes
{
	/// <summary>
	/// Code 128 reader. Each symbol is six runs over eleven modules; the stop is seven runs over
	/// thirteen. Values 103-105 start code sets A, B and C, 106 is the stop. Rows traced between a
	/// start and a stop line are gathered and decided on when the pair is closed.
	/// </summary>
	internal class Code128Reader : BarcodeDecoder
	{
		private const int StartA = 103;

		private const int StartC = 105;

		private const int StopSymbol = 106;

		private const int Fnc1 = 102;

		/// <summary>
		/// Module widths as decimal digits, bar first; the index is the symbol value.
		/// </summary>
		private static long[] Patterns = new long[]
		{
			212222, 222122, 222221, 121223, 121322, 131222, 122213, 122312, 132212, 221213,
			221312, 231212, 112232, 122132, 122231, 113222, 123122, 123221, 223211, 221132,
			221231, 213212, 223112, 312131, 311222, 321122, 321221, 312212, 322112, 322211,
			212123, 212321, 232121, 111323, 131123, 131321, 112313, 132113, 132311, 211313,
			231113, 231311, 112133, 112331, 132131, 113123, 113321, 133121, 313121, 211331,
			231131, 213113, 213311, 213131, 311123, 311321, 331121, 312113, 312311, 332111,
			314111, 221411, 431111, 111224, 111422, 121124, 121421, 141122, 141221, 112214,
			112412, 122114, 122411, 142112, 142211, 241211, 221114, 413111, 241112, 134111,
			111242, 121142, 121241, 114212, 124112, 124211, 411212, 421112, 421211, 212141,
			214121, 412121, 111143, 111341, 131141, 114113, 114311, 411113, 411311, 113141,
			114131, 311141, 411131, 211412, 211214, 211232, 2331112
		};

		private ArrayList symbols;

		private ArrayList collectedRows;

		private Hashtable rowCounts;

		private Hashtable rowVotes;

		public Code128Reader()
		{
			this.symbols = new ArrayList();
			this.collectedRows = new ArrayList();
			this.rowCounts = new Hashtable();
			this.rowVotes = new Hashtable();
			this.Symbology = 0;
		}

		internal override int ComputeIndex(int runCount)
		{
			// Start, data, check and stop give 6n + 1 runs; 25 holds one data symbol.
			if (runCount >= 25 && runCount % 6 == 1)
			{
				return runCount / 6;
			}
			return -1;
		}

		internal override bool UsesChecksum()
		{
			return true;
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
		/// Slides over the bars of a scan line. A start symbol needs a quiet zone of half its
		/// width before it, a stop one after it. Returns the narrowest matched width, or 32767.
		/// </summary>
		internal override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group)
		{
			int best = 32767;
			for (int start = (runs[0] == 0) ? 3 : 1; start + 7 <= runCount; start += 2)
			{
				int width = 0;
				for (int i = 0; i < 6; i++)
				{
					width += runs[start + i];
				}
				if (start == 1 || runs[start - 1] > width / 2)
				{
					int symbol = this.MatchSymbol(runs, start, 6, StartA, StartC);
					if (symbol != -1)
					{
						this.FindOrAddBlock(x, y, runs, start, 6, angle, symbol, true, group);
						if (width < best)
						{
							best = width;
						}
					}
				}
				width += runs[start + 6];
				if (runs[start - 1] < width / 2 && (start + 8 == runCount || runs[start + 7] > width * 5 / 13))
				{
					if (this.MatchSymbol(runs, start, 7, StopSymbol, StopSymbol) == StopSymbol)
					{
						this.FindOrAddBlock(x, y, runs, start, 7, angle, StopSymbol, false, group);
						if (width < best)
						{
							best = width;
						}
					}
				}
			}
			return best;
		}

		/// <summary>
		/// Each row is read and also summed with the rows of the same run count; a null row
		/// closes the line pair. The reading most rows (at least two) gave is kept; without one,
		/// each sum of two or more rows that reads is.
		/// </summary>
		internal override void DecodeRow(int runCount, int[] runs, LineCandidate first, LineCandidate second)
		{
			if (runs != null)
			{
				int[] sums = null;
				foreach (object item in this.collectedRows)
				{
					if (((int[])item).Length == runCount)
					{
						sums = (int[])item;
						break;
					}
				}
				if (sums == null)
				{
					sums = new int[runCount];
					this.collectedRows.Add(sums);
					this.rowCounts[sums] = 0;
				}
				for (int i = 0; i < runCount; i++)
				{
					sums[i] += runs[i];
				}
				this.rowCounts[sums] = (int)this.rowCounts[sums] + 1;
				if (this.DecodeSymbols(runs, runCount))
				{
					string key = "";
					foreach (object value in this.symbols)
					{
						key += Convert.ToChar(value);
					}
					this.rowVotes[key] = (this.rowVotes[key] == null) ? 1 : (int)this.rowVotes[key] + 1;
				}
				return;
			}
			string best = null;
			foreach (DictionaryEntry vote in this.rowVotes)
			{
				if ((int)vote.Value > 1 && (best == null || (int)vote.Value > (int)this.rowVotes[best]))
				{
					best = (string)vote.Key;
				}
			}
			if (best != null)
			{
				this.symbols.Clear();
				foreach (char value in best)
				{
					this.symbols.Add((int)value);
				}
				this.FindOrAddPath(this.symbols, first, second).SetVotes((int)this.rowVotes[best]);
			}
			else
			{
				foreach (object item in this.collectedRows)
				{
					int[] sums = (int[])item;
					if ((int)this.rowCounts[sums] > 1 && this.DecodeSymbols(sums, sums.Length))
					{
						this.FindOrAddPath(this.symbols, first, second).SetVotes((int)this.rowCounts[sums]);
					}
				}
			}
			this.collectedRows.Clear();
			this.rowCounts.Clear();
			this.rowVotes.Clear();
		}

		/// <summary>
		/// Reads start, data, check and stop from a row (or a sum of rows) that begins on the
		/// start's first bar into symbols; true only when the check symbol agrees.
		/// </summary>
		private bool DecodeSymbols(int[] runs, int runCount)
		{
			this.symbols.Clear();
			// Every symbol must be within a fifth of its share of the row, so a row whose runs
			// were split or merged somewhere does not read as shifted symbols.
			long total = 0;
			for (int i = 0; i < runCount; i++)
			{
				total += runs[i];
			}
			int modules = (runCount - 7) / 6 * 11 + 13;
			for (int position = 0; position < runCount; position += 6)
			{
				int count = (runCount - position == 7) ? 7 : 6;
				long width = 0;
				for (int i = 0; i < count; i++)
				{
					width += runs[position + i];
				}
				int share = (count == 7) ? 13 : 11;
				if (Math.Abs(width * modules - share * total) > share * total / 5)
				{
					return false;
				}
				int symbol = (position == 0) ? this.MatchSymbol(runs, 0, 6, StartA, StartC) : (count == 7) ? this.MatchSymbol(runs, position, 7, StopSymbol, StopSymbol) : this.MatchSymbol(runs, position, 6, 0, Fnc1);
				if (symbol == -1)
				{
					return false;
				}
				this.symbols.Add(symbol);
				if (count == 7)
				{
					break;
				}
			}
			int[] values = new int[this.symbols.Count];
			this.symbols.CopyTo(values);
			return values[values.Length - 1] == StopSymbol && IsChecksumValid(values);
		}

		private int MatchSymbol(int[] runs, int offset, int count, int minSymbol, int maxSymbol)
		{
			return MatchPattern(runs, offset, count, Patterns, minSymbol, maxSymbol, 5.0, 0.9);
		}

		/// <summary>
		/// Index of the pattern in first..last (module widths as decimal digits, all of count
		/// runs and one width in modules) nearest the runs. Sums of neighbouring runs, edge to
		/// like edge, are compared first: bars printed too wide or too narrow leave them as they
		/// are. Single widths only decide between patterns with the same sums. -1 when the sums of
		/// even the nearest are off by more than modules / share in all or most in one.
		/// </summary>
		internal static int MatchPattern(int[] runs, int offset, int count, long[] patterns, int first, int last, double share, double most)
		{
			int modules = 0;
			for (long pattern = patterns[first]; pattern > 0; pattern /= 10)
			{
				modules += (int)(pattern % 10);
			}
			int total = 0;
			for (int i = 0; i < count; i++)
			{
				if (runs[offset + i] <= 0)
				{
					return -1;
				}
				total += runs[offset + i];
			}
			double scale = modules / (double)total;
			int result = -1;
			double bestScore = double.MaxValue;
			for (int index = first; index <= last; index++)
			{
				double edges = 0.0;
				double widths = 0.0;
				double worst = 0.0;
				long pattern = patterns[index];
				int next = 0;
				for (int i = count - 1; i >= 0; i--)
				{
					int expected = (int)(pattern % 10);
					pattern /= 10;
					widths += Math.Abs(runs[offset + i] * scale - expected);
					if (i < count - 1)
					{
						double difference = Math.Abs((runs[offset + i] + runs[offset + i + 1]) * scale - expected - next);
						edges += difference;
						worst = Math.Max(worst, difference);
					}
					next = expected;
				}
				double score = edges + widths / 4.0;
				if (edges < modules / share && worst < most && score < bestScore)
				{
					bestScore = score;
					result = index;
				}
			}
			return result;
		}

		/// <summary>
		/// The check symbol is the start value plus each data value times its position, mod 103.
		/// </summary>
		private static bool IsChecksumValid(int[] values)
		{
			if (values.Length < 4)
			{
				return false;
			}
			int sum = values[0];
			for (int i = 1; i < values.Length - 2; i++)
			{
				sum += values[i] * i;
			}
			return sum % 103 == values[values.Length - 2];
		}

		/// <summary>
		/// Drops start, check and stop and reads the data through the code sets: A holds control
		/// characters and upper case, B upper and lower case, C digit pairs. SHIFT reads one value
		/// in the other of A and B; FNC4 adds 128 to the next character, twice in a row it
		/// latches that. FNC1 is dropped in first place and gives GS (29) later; FNC2 and FNC3
		/// carry no data. Null when the check symbol does not agree.
		/// </summary>
		internal override string Transform(string text)
		{
			int[] values = new int[text.Length];
			for (int i = 0; i < text.Length; i++)
			{
				values[i] = text[i];
			}
			if (!IsChecksumValid(values) || values[0] < StartA || values[0] > StartC || values[values.Length - 1] != StopSymbol)
			{
				return null;
			}
			string result = "";
			int codeSet = values[0] - StartA;
			bool shifted = false;
			bool upperLatched = false;
			bool upperNext = false;
			for (int i = 1; i < values.Length - 2; i++)
			{
				int value = values[i];
				if (value > Fnc1)
				{
					return null;
				}
				int current = shifted ? (1 - codeSet) : codeSet;
				shifted = false;
				if (value == Fnc1)
				{
					if (i > 1)
					{
						result += '\u001d';
					}
				}
				else if (current == 2)
				{
					if (value < 100)
					{
						result += value.ToString("00");
					}
					else
					{
						codeSet = (value == 100) ? 1 : 0;
					}
				}
				else if (value < 96)
				{
					int character = (current == 0 && value >= 64) ? value - 64 : value + 32;
					if (upperNext != upperLatched)
					{
						character += 128;
					}
					upperNext = false;
					result += (char)character;
				}
				else if (value == 98)
				{
					shifted = true;
				}
				else if (value == 99)
				{
					codeSet = 2;
				}
				else if (value == ((current == 0) ? 101 : 100))
				{
					// FNC4 of this set: a second one straight after the first toggles the latch.
					if (upperNext)
					{
						upperLatched = !upperLatched;
						upperNext = false;
					}
					else
					{
						upperNext = true;
					}
				}
				else if (value == 100 || value == 101)
				{
					codeSet = (value == 100) ? 1 : 0;
				}
			}
			return result;
		}
	}
}

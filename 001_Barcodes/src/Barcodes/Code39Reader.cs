/*
 * Reads Code 39 symbols from rows of alternating bar and space widths. ScanRow slides a nine-run
 * window along a row and reports start or end characters to FindOrAddBlock. DecodeRow checks that
 * a row holds evenly wide characters framed by the start/stop character, then passes the list of
 * character values to FindOrAddPath. Both rely on MatchCharacter, which reduces nine widths to a
 * narrow/wide pattern and looks it up in patternTable, which the constructor builds. Transform
 * turns a string of those values into text and expands shift pairs when extended mode is set.
 */
namespace Barcodes
{
	using System.Collections;

	internal class Code39Reader : BarcodeDecoder
	{
		/// <summary>
		/// Table index of the pattern that both opens and closes a symbol. Transform renders it as
		/// '*'.
		/// </summary>
		protected const int StartStopCode = 39;

		private Hashtable patternTable;

		/// <summary>
		/// Reused by DecodeRow for each row: it is cleared, filled with the start, data and stop
		/// values, then handed to FindOrAddPath.
		/// </summary>
		private ArrayList values;

		private bool useChecksum;

		/// <summary>
		/// When set, Transform passes its text through ExpandExtended, which turns shift pairs into
		/// single characters.
		/// </summary>
		private bool extendedMode;

		/// <summary>
		/// Each entry lists the nine element widths of one character as digits, 1 narrow and 2
		/// wide. Its index is the character value that Transform maps to text.
		/// </summary>
		private int[] characterPatterns = new int[]
		{
			111221211,
			211211112,
			112211112,
			212211111,
			111221112,
			211221111,
			112221111,
			111211212,
			211211211,
			112211211,
			211112112,
			112112112,
			212112111,
			111122112,
			211122111,
			112122111,
			111112212,
			211112211,
			112112211,
			111122211,
			211111122,
			112111122,
			212111121,
			111121122,
			211121121,
			112121121,
			111111222,
			211111221,
			112111221,
			111121221,
			221111112,
			122111112,
			222111111,
			121121112,
			221121111,
			122121111,
			121111212,
			221111211,
			122111211,
			121121211,
			121212111,
			121211121,
			121112121,
			111212121
		};

		public Code39Reader(bool checkSumFlag, bool code39Ex)
		{
			this.BuildPatternTable();
			this.values = new ArrayList();
			this.useChecksum = checkSumFlag;
			this.extendedMode = code39Ex;
			this.Symbology = 1;
		}

		/// <summary>
		/// Inverts characterPatterns so MatchCharacter can turn a nine-digit width pattern back
		/// into its index with one lookup. It must run before any matching.
		/// </summary>
		private void BuildPatternTable()
		{
			this.patternTable = new System.Collections.Hashtable();
			for (int i = 0; i < this.characterPatterns.Length; i++)
			{
				this.patternTable[this.characterPatterns[i]] = i;
			}
		}

		/// <summary>
		/// Each character is nine runs plus a one-run gap, with no gap after the last, so n
		/// characters give 10n-1 runs. For 29 runs, 29 % 10 is 9 and 29 / 10 + 1 gives 3
		/// characters. Lengths of 20 or less, and lengths that don't end in 9, give -1.
		/// </summary>
		internal override int ComputeIndex(int length)
		{
			if (length > 20 && length % 10 == 9)
			{
				return length / 10 + 1;
			}
			return -1;
		}

		internal override bool UsesChecksum()
		{
			return this.useChecksum;
		}

		internal override double GetPrimaryGapRatio()
		{
			return 0.0;
		}

		internal override double GetSecondaryGapRatio()
		{
			return 0.0;
		}

		internal override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group)
		{
			// A zero first run moves the window start from run 1 to run 3. Offsets stay odd as the
			// window steps two runs at a time, so it always begins on the same kind of element.
			int i = (runs[0] == 0) ? 3 : 1;
			int width = runs[i];
			for (int j = 1; j < 9; j++)
			{
				width += runs[i + j];
			}
			int best = 32767;
			int ratio = 2;
			int divisor = 3;
			// The update drops the two runs leaving the front and adds the two entering at the
			// back, so width stays the sum of runs i to i+8 without re-adding all nine.
			for (; i + 9 <= runCount; width -= runs[i] + runs[i + 1], i += 2, width += runs[i + 7] + runs[i + 8])
			{
				// A start candidate needs a leading run wider than half the window, or the first
				// offset, and a following gap under a third of it. For a 150-wide window,
				// runs[i-1] must exceed 75 and runs[i+9] must be under 50.
				if ((i == 1 || width < runs[i - 1] * ratio) && runs[i + 9] < width / divisor)
				{
					int startCode = this.MatchCharacter(runs, i, true);
					if (startCode != -1)
					{
						this.FindOrAddBlock(x, y, runs, i, 9, angle, startCode, true, group);
						if (width < best)
						{
							best = width;
						}
					}
				}
				else
				{
					// The mirror test looks for an end character: a narrow gap before it, and
					// either a window followed only by the row's last run or a trailing run wider
					// than half the window.
					if (runs[i - 1] < width / divisor && (i == runCount - 10 || width < runs[i + 9] * ratio))
					{
						int endCode = this.MatchCharacter(runs, i, true);
						if (endCode != -1)
						{
							this.FindOrAddBlock(x, y, runs, i, 9, angle, endCode, false, group);
							if (width < best)
							{
								best = width;
							}
						}
					}
				}
			}
			// The narrowest window width matched at either end, or 32767 when nothing matched.
			return best;
		}

		internal override void DecodeRow(int runCount, int[] runs, LineCandidate start, LineCandidate end)
		{
			int segmentCount = this.ComputeIndex(runCount);
			int total = 0;
			for (int i = 0; i < runCount; i++)
			{
				total += runs[i];
			}
			// average is each character's share of the whole row, gaps included, and every
			// character's nine runs must lie within a fifth of it. With an average of 150,
			// characters 120 to 180 wide pass.
			int average = total / segmentCount;
			for (int j = 0; j < segmentCount; j++)
			{
				int segmentWidth = 0;
				for (int k = 0; k < 9; k++)
				{
					segmentWidth += runs[10 * j + k];
				}
				if (System.Math.Abs(segmentWidth - average) > average / 5)
				{
					return;
				}
			}
			// Strict matching, unlike ScanRow, so a tie for the widest space rejects the
			// character.
			int code = this.MatchCharacter(runs, 0, false);
			if (code != StartStopCode)
			{
				return;
			}
			this.values.Clear();
			this.values.Add(code);
			int position = 10;
			// Data characters are read ten runs apart, nine runs plus a gap, until only the final
			// nine-run character is left.
			while (runCount - position > 9)
			{
				code = this.MatchCharacter(runs, position, false);
				if ((code < 0 || code > 43) && code != 65535)
				{
					return;
				}
				this.values.Add(code);
				position += 10;
			}
			code = this.MatchCharacter(runs, position, false);
			if (code != StartStopCode)
			{
				return;
			}
			this.values.Add(code);
			// Confirms that the stop character ends exactly at the last run before the row becomes
			// a path.
			if (runCount - position != 9)
			{
				return;
			}
			this.FindOrAddPath(this.values, start, end);
		}

		/// <summary>
		/// Turns the nine widths at offset into a pattern of 1s and 2s with exactly three 2s and
		/// returns its table index, or -1. lenient lets a tie for the widest space pass; a tie for
		/// the second-widest bar fails in both modes.
		/// </summary>
		protected int MatchCharacter(int[] runs, int offset, bool lenient)
		{
			int[] widths = new int[9];
			int total = 0;
			int narrowest = 32767;
			int widest = -1;
			for (int i = 0; i < 9; i++)
			{
				widths[i] = runs[offset + i];
				total += runs[offset + i];
				if (widths[i] < narrowest)
				{
					narrowest = widths[i];
				}
				if (widths[i] > widest)
				{
					widest = widths[i];
				}
			}
			// Rejects windows where one run takes more than 4/9 of the total or falls below a
			// quarter of the mean run. For a total of 150, the widest may be up to 66 and the
			// narrowest must be at least 4 (150 / 9 = 16, then / 4 = 4).
			if (widest > total * 4 / 9 || narrowest < total / 9 / 4)
			{
				return -1;
			}
			int narrowestSpace = 2147483647;
			int narrowestSpaceIndex = -1;
			for (int j = 1; j < 9; j += 2)
			{
				if (widths[j] < narrowestSpace)
				{
					narrowestSpace = widths[j];
					narrowestSpaceIndex = j;
				}
			}
			int space;
			// Stops at the first space, other than the narrowest, that some bar is at least as
			// wide as. If there is none, every such space beats every bar, and the
			// three-wide-spaces case below applies.
			for (space = 1; space < 9; space += 2)
			{
				if (space != narrowestSpaceIndex)
				{
					int bar;
					for (bar = 0; bar < 9; bar += 2)
					{
						if (widths[bar] >= widths[space])
						{
							break;
						}
					}
					if (bar < 9)
					{
						break;
					}
				}
			}
			// Example widths 10,10,10,30,30,10,10,10,30: the space at index 3 meets the bar at
			// index 4, so this branch marks the widest space (3) and the two widest bars (4 and 8)
			// as wide, giving 111221112.
			if (space < 9)
			{
				int widestSpace = -1;
				int widestSpaceIndex = -1;
				bool uniqueSpace = false;
				for (int m = 1; m < 9; m += 2)
				{
					if (widths[m] > widestSpace)
					{
						widestSpace = widths[m];
						widestSpaceIndex = m;
						uniqueSpace = true;
					}
					else
					{
						if (widths[m] == widestSpace)
						{
							uniqueSpace = false;
						}
					}
				}
				// Only strict matching rejects a tie for the widest space. Lenient matching keeps
				// the first of the tied spaces.
				if (!uniqueSpace && !lenient)
				{
					return -1;
				}
				int widestBar = -1;
				int widestBarIndex = -1;
				for (int n = 0; n < 9; n += 2)
				{
					if (widths[n] > widestBar)
					{
						widestBar = widths[n];
						widestBarIndex = n;
					}
				}
				// The widest bar is blanked to -1 so the next scan finds the second widest.
				widths[widestBarIndex] = -1;
				int secondBar = -1;
				int secondBarIndex = -1;
				bool uniqueBar = false;
				for (int p = 0; p < 9; p += 2)
				{
					if (widths[p] > secondBar)
					{
						secondBar = widths[p];
						secondBarIndex = p;
						uniqueBar = true;
					}
					else
					{
						if (widths[p] == secondBar)
						{
							uniqueBar = false;
						}
					}
				}
				if (!uniqueBar)
				{
					return -1;
				}
				for (int q = 0; q < 9; q++)
				{
					widths[q] = 1;
				}
				widths[widestSpaceIndex] = 2;
				widths[secondBarIndex] = 2;
				widths[widestBarIndex] = 2;
			}
			else
			{
				// All bars are narrow and every space but the narrowest is wide. A space equal to
				// the narrowest fails, since it can't be told narrow or wide.
				for (int r = 0; r < 9; r += 2)
				{
					widths[r] = 1;
				}
				for (int s = 1; s < 9; s += 2)
				{
					if (s == narrowestSpaceIndex)
					{
						widths[s] = 1;
					}
					else
					{
						if (widths[s] == narrowestSpace)
						{
							return -1;
						}
						widths[s] = 2;
					}
				}
			}
			// Reads the 1s and 2s as decimal digits in run order, forming the key that
			// BuildPatternTable stored.
			int pattern = 0;
			for (int t = 0; t < 9; t++)
			{
				pattern = pattern * 10 + widths[t];
			}
			if (this.patternTable.Contains(pattern))
			{
				return (int)this.patternTable[pattern];
			}
			return -1;
		}

		/// <summary>
		/// codes holds one character value per char. Values 0 to 9 become digits, 10 to 35 become
		/// letters A to Z, and 36 to 43 become fixed symbols; larger values add nothing. For value
		/// 12, 65 + 12 - 10 gives 'C'.
		/// </summary>
		internal override string Transform(string codes)
		{
			string text = "";
			// The first and last values are the start and stop characters and give no text.
			for (int i = 1; i < codes.Length - 1; i++)
			{
				int value = codes[i];
				if (value < 10)
				{
					text = text + (char)(48 + value);
				}
				else
				{
					if (value < 36)
					{
						text = text + (char)(65 + value - 10);
					}
					else
					{
						if (value == 36)
						{
							text += "-";
						}
						else
						{
							if (value == 37)
							{
								text += ".";
							}
							else
							{
								if (value == 38)
								{
									text += " ";
								}
								else
								{
									if (value == StartStopCode)
									{
										text += "*";
									}
									else
									{
										if (value == 40)
										{
											text += "$";
										}
										else
										{
											if (value == 41)
											{
												text += "/";
											}
											else
											{
												if (value == 42)
												{
													text += "+";
												}
												else
												{
													if (value == 43)
													{
														text += "%";
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// ExpandExtended may return null for a bad shift pair, so callers of Transform can get
			// null in extended mode.
			if (!this.extendedMode)
			{
				return text;
			}
			return this.ExpandExtended(text);
		}

		/// <summary>
		/// Walks the text with a one-character shift state. $, %, + or / is held and combined with
		/// the next character. Any other character must come from the basic set, or the whole
		/// result is null. A shift at the very end is dropped.
		/// </summary>
		private string ExpandExtended(string input)
		{
			string text = "";
			bool shifted = false;
			char shift = ' ';
			for (int i = 0; i < input.Length; i++)
			{
				char current = input[i];
				if (!shifted)
				{
					if (current != '$' && current != '%' && current != '+' && current != '/')
					{
						bool valid = (current >= 'A' && current <= 'Z')
							|| (current >= '0' && current <= '9')
							|| current == ' '
							|| current == '-'
							|| current == '.';
						if (!valid)
						{
							return null;
						}
						text += current;
						continue;
					}
					shifted = true;
					shift = current;
					continue;
				}
				if (shift == '$')
				{
					// For example, $A gives 'A' - '@' = 1. Only $A to $Z are valid.
					if (current < 'A' || current > 'Z')
					{
						return null;
					}
					text += (char)(current - '@');
				}
				else
				{
					if (shift == '%')
					{
						// % pairs map letter groups: %A is 65 - 38 = 27, %F is 70 - 11 = 59, %K is
						// 75 + 16 = 91 and %P is 80 + 43 = 123. A character after % outside A to Z
						// adds nothing but still ends the shift.
						if (current >= 'A' && current <= 'E')
						{
							text += (char)(current - 38);
						}
						else
						{
							if (current >= 'F' && current <= 'J')
							{
								text += (char)(current - 11);
							}
							else
							{
								if (current >= 'K' && current <= 'O')
								{
									text += (char)(current + 16);
								}
								else
								{
									if (current >= 'P' && current <= 'T')
									{
										text += (char)(current + 43);
									}
									else
									{
										if (current == 'U')
										{
											text += '\0';
										}
										else
										{
											if (current == 'V')
											{
												text += '@';
											}
											else
											{
												if (current == 'W')
												{
													text += '`';
												}
												else
												{
													if (current >= 'X' && current <= 'Z')
													{
														text += '\u007f';
													}
												}
											}
										}
									}
								}
							}
						}
					}
					else
					{
						if (shift == '/')
						{
							// /A gives 65 - 32 = 33 and +A gives 65 + 32 = 97. Neither pair checks
							// the following character.
							text += (char)(current - 32);
						}
						else
						{
							if (shift != '+')
							{
								return null;
							}
							text += (char)(current + 32);
						}
					}
				}
				// Reached after every shift pair, so the next character is read unshifted.
				shifted = false;
			}
			return text;
		}
	}
}

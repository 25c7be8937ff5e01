/*
 * Reads a 2- or 5-digit supplement next to a candidate that has already been found. DecodeBarcode
 * walks along the candidate's second line, traces a short scan line from each point and matches
 * guard, digit and separator runs with MatchDigit. MatchDigit rounds run widths to modules and
 * retries with altered rounding. Each read that passes the parity check becomes a block, and the
 * block with the most segments is extended, padded by Transform and attached as the supplement.
 * The generic row-scan overrides do nothing, so this reader is driven only through DecodeBarcode.
 */
using System;
using System.Collections;

namespace Barcodes
{
	internal class UpcEanSupplementReader : BarcodeDecoder
	{
		/// <summary>
		/// Digit codes are 0-9 for odd parity and 10-19 for even; DecodeBarcode reads the parity
		/// back as code &gt;= 10.
		/// </summary>
		public UpcEanSupplementReader(int supplementalCodeLen)
		{
			patternTable = new Hashtable();
			for (int i = 0; i < 10; i++)
			{
				patternTable[oddPatterns[i]] = i;
			}
			for (int j = 0; j < 10; j++)
			{
				patternTable[evenPatterns[j]] = j + 10;
			}
			supplementalLength = supplementalCodeLen;
			SkipLeadingRun = true;
			// The 2-digit form uses 13 runs and the 5-digit form 31. Those are the counts
			// ComputeIndex accepts.
			Symbology = (supplementalCodeLen == 2) ? 11 : 12;
		}

		/// <summary>
		/// Returns the digit count only when the run count fits the configured length.
		/// </summary>
		internal override int ComputeIndex(int elementCount)
		{
			if (supplementalLength == 2 && elementCount == 13)
			{
				return 2;
			}
			if (supplementalLength == 5 && elementCount == 31)
			{
				return 5;
			}
			return -1;
		}

		internal override bool UsesChecksum()
		{
			return false;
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
		/// Returns -1, and DecodeRow does nothing, so this reader takes no part in row scanning.
		/// </summary>
		internal override int ScanRow(int x, int y, int count, int[] runs, int rotation, int group)
		{
			return -1;
		}

		internal override void DecodeRow(int length, int[] row, LineCandidate first, LineCandidate last)
		{
		}

		/// <summary>
		/// runs is a scratch buffer that TraceLine refills at every point along the line.
		/// </summary>
		internal void DecodeBarcode(Candidate candidate, Tracer tracer, int[] runs)
		{
			char[] parity = new char[supplementalLength];
			int degrees = candidate.GetAngle();
			Point2D topLeft = candidate.GetSecondLine().GetStartPoint();
			Point2D bottomLeft = candidate.GetSecondLine().GetEndPoint();
			double slope = candidate.GetSecondLine().GetSlope();
			double intercept = candidate.GetSecondLine().GetIntercept();
			int size = candidate.GetSecondLine().GetSize();
			BarElement bounds = candidate.GetBounds();
			int extent = Math.Max(bounds.Width, bounds.Height);
			// Gets the line's direction from slope m: cosine = 1/√(1+m²) and sine = m/√(1+m²). The
			// step is the longer bounds side projected with them, and size is shortened by the
			// cosine. Example: m = 0 with extent 100 gives the step (100, 0).
			double norm = Math.Sqrt(slope * slope + 1.0);
			double sine = slope / norm;
			double cosine = 1.0 / norm;
			int stepX = (int)(extent * cosine * cosine);
			int stepY = (int)(extent * cosine * sine);
			size = (int)(size * cosine);
			int height = candidate.GetSecondLine().GetGroup();
			bool vertical = degrees == 90 || degrees == 270;
			// Rotation sets the step direction: 90 flips Y and 270 flips X. 180 turns (x, y) into
			// (−y, x) and 360 into (y, −x); any other angle leaves the step unchanged.
			switch (degrees)
			{
			case 90:
				stepY = -stepY;
				break;
			case 180:
			{
				int previousX = stepX;
				stepX = -stepY;
				stepY = previousX;
				break;
			}
			case 270:
				stepX = -stepX;
				break;
			case 360:
			{
				int previousX = stepX;
				stepX = stepY;
				stepY = -previousX;
				break;
			}
			}
			// Only the X component is lengthened by half, after rotation.
			stepX += stepX / 2;
			int first = (int)(vertical ? topLeft.Y : topLeft.X);
			int last = (int)(vertical ? bottomLeft.Y : bottomLeft.X);
			// Walks the line one pixel at a time, along Y for 90/270 and along X otherwise, taking
			// the other coordinate from slope and intercept.
			for (int i = first; i <= last; i++)
			{
				int startX = (int)(vertical ? (slope * i + intercept) : i);
				int startY = (int)(vertical ? i : (slope * i + intercept));
				int runCount = tracer.TraceLine(startX, startY, startX + stepX, startY + stepY, runs, height, height);
				int patternLength = (supplementalLength == 2) ? 13 : 31;
				if (runCount >= patternLength + 1)
				{
					// Skips runs until their total reaches half of size. start then points at the
					// run that crosses that mark, and distance is where that run ends along the
					// trace.
					int distance = 0;
					int start;
					for (start = 0; start < runCount; start++)
					{
						distance += runs[start];
						if (distance >= size / 2)
						{
							break;
						}
					}
					// The crossing run must be odd-indexed and at least a third of size wide.
					// There must be room for the pattern plus a following run at least a quarter
					// of size, and every pattern run must be at most size wide.
					if (start != runCount && start % 2 != 0 && runs[start] >= size / 3 && start + patternLength + 2 <= runCount && runs[start + patternLength + 1] >= size / 4)
					{
						int element = 1;
						while (element < patternLength + 1 && runs[start + element] <= size)
						{
							element++;
						}
						// Runs from start+1 hold a 3-run guard, then 4-run digits and 2-run
						// separators alternating. Digits sit at +4, +10, +16, +22, +28 and
						// separators at +8, +14, +20, +26. runs[start] caps every pattern's total
						// width.
						if (element >= patternLength + 1 && MatchDigit(0, runs[start], runs, start + 1) == GuardPattern)
						{
							int digit = MatchDigit(1, runs[start], runs, start + 4);
							if (digit >= 0)
							{
								// number builds the decimal value, and parity records O for codes
								// below 10 and E otherwise.
								int number = (digit >= 10) ? (digit - 10) : digit;
								parity[0] = ((digit >= 10) ? 'E' : 'O');
								if (MatchDigit(2, runs[start], runs, start + 8) == SeparatorPattern)
								{
									digit = MatchDigit(3, runs[start], runs, start + 10);
									if (digit >= 0)
									{
										number = number * 10 + ((digit >= 10) ? (digit - 10) : digit);
										parity[1] = ((digit >= 10) ? 'E' : 'O');
										if (supplementalLength == 5)
										{
											if (MatchDigit(4, runs[start], runs, start + 14) != SeparatorPattern)
											{
												// A failed separator or digit moves on to the next
												// point on the line.
												continue;
											}
											digit = MatchDigit(5, runs[start], runs, start + 16);
											if (digit < 0)
											{
												continue;
											}
											number = number * 10 + ((digit >= 10) ? (digit - 10) : digit);
											parity[2] = ((digit >= 10) ? 'E' : 'O');
											if (MatchDigit(6, runs[start], runs, start + 20) != SeparatorPattern)
											{
												continue;
											}
											digit = MatchDigit(7, runs[start], runs, start + 22);
											if (digit < 0)
											{
												continue;
											}
											number = number * 10 + ((digit >= 10) ? (digit - 10) : digit);
											parity[3] = ((digit >= 10) ? 'E' : 'O');
											if (MatchDigit(8, runs[start], runs, start + 26) != SeparatorPattern)
											{
												continue;
											}
											digit = MatchDigit(9, runs[start], runs, start + 28);
											if (digit < 0)
											{
												continue;
											}
											number = number * 10 + ((digit >= 10) ? (digit - 10) : digit);
											parity[4] = ((digit >= 10) ? 'E' : 'O');
										}
										bool valid = false;
										if (supplementalLength == 2)
										{
											// For two digits, the parity pair must match the value
											// mod 4: 0 OO, 1 OE, 2 EO, 3 EE. Example: 34 gives 2,
											// which needs E then O.
											int remainder = number % 4;
											if ((remainder == 0 && parity[0] == 'O' && parity[1] == 'O') || (remainder == 1 && parity[0] == 'O' && parity[1] == 'E') || (remainder == 2 && parity[0] == 'E' && parity[1] == 'O') || (remainder == 3 && parity[0] == 'E' && parity[1] == 'E'))
											{
												valid = true;
											}
										}
										else
										{
											// For five digits, j counts from the last digit, so
											// evenSum adds the 1st, 3rd and 5th digits from the
											// right and oddSum the other two. (3·evenSum +
											// 9·oddSum) mod 10 selects the required parity string.
											// Example: 52495 gives evenSum 14 and oddSum 11, so
											// 141 selects entry 1, EOEOO.
											int value = number;
											int evenSum = 0;
											int oddSum = 0;
											for (int j = 0; j < 5; j++)
											{
												if (j % 2 == 0)
												{
													evenSum += value % 10;
												}
												else
												{
													oddSum += value % 10;
												}
												value /= 10;
											}
											if (parityPatterns[(evenSum * 3 + oddSum * 9) % 10].Equals(new string(parity)))
											{
												valid = true;
											}
										}
										if (valid)
										{
											int offsetX = 0;
											int offsetY = 0;
											// Splits the skipped distance by slope: the share
											// 1/(1+|slope|) goes to X for vertical lines and to Y
											// otherwise, and the rest goes to the other axis. The
											// signs follow the step direction.
											if (vertical)
											{
												offsetX = (int)(distance / (1.0 + Math.Abs(slope)));
												offsetY = distance - offsetX;
											}
											else
											{
												offsetY = (int)(distance / (1.0 + Math.Abs(slope)));
												offsetX = distance - offsetY;
											}
											if (stepX < 0)
											{
												offsetX = -offsetX;
											}
											if (stepY < 0)
											{
												offsetY = -offsetY;
											}
											// The whole decoded number is passed in the digit
											// argument.
											FindOrAddBlock(startX + offsetX, startY + offsetY, runs, start + 1, 7, degrees, number, true, height);
										}
									}
								}
							}
						}
					}
				}
			}
			// Keeps only the block with the most segments, the first one on ties, and uses its
			// segment count as the result's votes. With no blocks left, the candidate is
			// unchanged.
			RemoveDeadBlocks();
			if (GetPrimaryBlocks().Count == 0)
			{
				return;
			}
			int bestCount = 0;
			int index = 0;
			for (int k = 0; k < GetPrimaryBlocks().Count; k++)
			{
				int count = ((LineCandidate)GetPrimaryBlocks()[k]).GetSegments().Count;
				if (count > bestCount)
				{
					bestCount = count;
					index = k;
				}
			}
			LineCandidate line = (LineCandidate)GetPrimaryBlocks()[index];
			GetPrimaryBlocks().Clear();
			GetPrimaryBlocks().Add(line);
			line.FreezeSize();
			line.ExtendLine(tracer, runs);
			LineCandidate endLine = new LineCandidate(supplementalLength, line);
			// GetIndex is turned into text and zero-padded; for example, 7 with a 2-digit
			// supplement becomes 07.
			string text = Transform("" + line.GetIndex());
			Candidate result = new Candidate(text, line, endLine, Symbology);
			result.SetText(text);
			result.SetVotes(bestCount);
			result.Complete();
			// An existing supplement is replaced when it has no more votes than the new one, so
			// the latest read wins a tie.
			if (candidate.GetSupplement() == null || candidate.GetSupplement().GetVotes() <= result.GetVotes())
			{
				candidate.SetSupplement(result);
			}
		}

		/// <summary>
		/// Position 0 is the guard (3 runs, 4 modules), even positions are separators (2 runs, 2
		/// modules) and odd positions are digits (4 runs, 7 modules). Returns -1 as soon as the
		/// running total of runs exceeds maxWidth.
		/// </summary>
		private int MatchDigit(int position, int maxWidth, int[] runs, int offset)
		{
			int count;
			int multiplier;
			if (position == 0)
			{
				count = 3;
				multiplier = 4;
			}
			else if (position % 2 == 0)
			{
				count = 2;
				multiplier = 2;
			}
			else
			{
				count = 4;
				multiplier = 7;
			}
			int total = 0;
			int[] scaled = new int[count];
			for (int i = 0; i < count; i++)
			{
				// scaled holds run × module count, so scaled / total is the run's width in
				// modules.
				scaled[i] = runs[offset + i] * multiplier;
				total += runs[offset + i];
				if (total > maxWidth)
				{
					return -1;
				}
			}
			int[] modules = new int[count];
			int[] remainders = new int[count];
			Array.Copy(scaled, 0, modules, 0, count);
			// Rounds each element to whole modules, never below 1, and carries the signed rounding
			// error into the next one. Example: runs 6, 4, 2, 2 (total 14) scale to 42, 28, 14,
			// 14, which round to 3, 2, 1, 1, key 3211, digit 0.
			for (int j = 0; j < count; j++)
			{
				int width = modules[j] / total;
				int remainder = modules[j] % total;
				if (width == 0 || remainder > total / 2)
				{
					width++;
					remainder -= total;
				}
				modules[j] = width;
				if (j < count - 1)
				{
					modules[j + 1] += remainder;
				}
				remainders[j] = remainder;
			}
			int key = 0;
			if (position == 0)
			{
				// The guard must round to 1, 1, 2; runs 3, 3, 6 round to exactly that.
				key = modules[0] * 100 + modules[1] * 10 + modules[2];
				if (key != GuardPattern)
				{
					return -1;
				}
				return GuardPattern;
			}
			else if (position % 2 == 0)
			{
				key = modules[0] * 10 + modules[1];
				if (key != 11)
				{
					return -1;
				}
				// A separator returns SeparatorPattern instead of its key; that value lies outside
				// every digit code.
				return SeparatorPattern;
			}
			else
			{
				key = modules[0] * 1000 + modules[1] * 100 + modules[2] * 10 + modules[3];
				if (patternTable.Contains(key))
				{
					return (int)patternTable[key];
				}
				// First retry: flips the rounding of the element with the largest error among all
				// but the last, so it rounds up if it rounded down and down if it rounded up. A
				// width of 0 still always rounds up.
				int worstIndex = 0;
				int worstError = Math.Abs(remainders[0]);
				for (int k = 1; k < count - 1; k++)
				{
					if (Math.Abs(remainders[k]) > worstError)
					{
						worstError = Math.Abs(remainders[k]);
						worstIndex = k;
					}
				}
				Array.Copy(scaled, 0, modules, 0, count);
				for (int l = 0; l < count; l++)
				{
					int width = modules[l] / total;
					int remainder = modules[l] % total;
					if (width == 0)
					{
						width++;
						remainder -= total;
					}
					else if (l == worstIndex)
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
					if (l < count - 1)
					{
						modules[l + 1] += remainder;
					}
					modules[l] = width;
				}
				key = modules[0] * 1000 + modules[1] * 100 + modules[2] * 10 + modules[3];
				if (patternTable.Contains(key))
				{
					return (int)patternTable[key];
				}
				// Second retry: the same rounding run right to left, carrying errors leftwards.
				Array.Copy(scaled, 0, modules, 0, count);
				for (int m = count - 1; m >= 0; m--)
				{
					int width = modules[m] / total;
					int remainder = modules[m] % total;
					if (width == 0 || remainder > total / 2)
					{
						width++;
						remainder -= total;
					}
					remainders[m] = remainder;
					if (m > 0)
					{
						modules[m - 1] += remainder;
					}
					modules[m] = width;
				}
				key = modules[0] * 1000 + modules[1] * 100 + modules[2] * 10 + modules[3];
				if (patternTable.Contains(key))
				{
					return (int)patternTable[key];
				}
				// Last retry flips the worst element of the right-to-left pass, searching all but
				// the first; -1 means every attempt missed the table.
				worstIndex = count - 1;
				worstError = Math.Abs(remainders[count - 1]);
				for (int n = count - 1; n > 0; n--)
				{
					if (Math.Abs(remainders[n]) > worstError)
					{
						worstError = Math.Abs(remainders[n]);
						worstIndex = n;
					}
				}
				Array.Copy(scaled, 0, modules, 0, count);
				for (int p = count - 1; p >= 0; p--)
				{
					int width = modules[p] / total;
					int remainder = modules[p] % total;
					if (width == 0)
					{
						width++;
						remainder -= total;
					}
					else if (p == worstIndex)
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
					if (p > 0)
					{
						modules[p - 1] += remainder;
					}
					modules[p] = width;
				}
				key = modules[0] * 1000 + modules[1] * 100 + modules[2] * 10 + modules[3];
				if (patternTable.Contains(key))
				{
					return (int)patternTable[key];
				}
				return -1;
			}
		}

		/// <summary>
		/// Left-pads with zeros up to supplementalLength; longer strings pass unchanged.
		/// </summary>
		internal override string Transform(string value)
		{
			if (value.Length < supplementalLength)
			{
				do
				{
					value = "0" + value;
				}
				while (value.Length < supplementalLength);
			}
			return value;
		}

		/// <summary>
		/// Guard widths 1, 1, 2 in modules.
		/// </summary>
		private const int GuardPattern = 112;

		/// <summary>
		/// Value returned for a matched separator; it is not a width key.
		/// </summary>
		private const int SeparatorPattern = 1100;

		private Hashtable patternTable;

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

		private int supplementalLength;

		/// <summary>
		/// Indexed by the five-digit checksum; each entry is the required O/E parity of the five
		/// digits.
		/// </summary>
		private string[] parityPatterns = new string[]
		{
			"EEOOO",
			"EOEOO",
			"EOOEO",
			"EOOOE",
			"OEEOO",
			"OOEEO",
			"OOOEE",
			"OEOEO",
			"OEOOE",
			"OOEOE"
		};
	}
}

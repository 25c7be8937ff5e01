/*
 * Reads four-state bar symbols. ScanRow slides an eight-run window over a row of run lengths and
 * reports start and end blocks through FindOrAddBlock when matchPattern sees evenly pitched bars.
 * DecodeRow later takes the first and last line candidates of a block pair and samples the image
 * through the tracer between them. It builds separate dark-pixel profiles for the two halves of
 * the symbol and pairs their peaks into one state from 0 to 3 per bar. decode packs those states
 * into symbols, corrects them with a Reed-Solomon decoder, and formats digits, characters or raw
 * states according to the mode field.
 */
using System;
using System.Collections;
namespace Barcodes
{
	internal class AustraliaPostDecoder : BarcodeDecoder
	{
		/// <summary>
		/// Pixel source that DecodeRow samples; a GetPixel value below the threshold counts as
		/// dark.
		/// </summary>
		private Tracer tracer;
		/// <summary>
		/// Selects how decode renders the extra field of 52- and 67-bar symbols: 'N' reads digits,
		/// 'C' reads characterTable entries, and any other value appends raw bar states.
		/// </summary>
		private char mode;
		/// <summary>
		/// Sixty-four entries, one for each value of a three-bar group (each bar 0 to 3, so 0 to
		/// 63); it is read only in 'C' mode.
		/// </summary>
		private char[] characterTable = new char[] { 'A', 'B', 'C', ' ', 'D', 'E', 'F', '#', 'G', 'H', 'I', 'a', 'b', 'c', 'd', 'e', 'J', 'K', 'L', 'f', 'M', 'N', 'O', 'g', 'P', 'Q', 'R', 'h', 'i', 'j', 'k', 'l', 'S', 'T', 'U', 'm', 'V', 'W', 'X', 'n', 'Y', 'Z', '0', 'o', 'p', 'q', 'r', 's', '1', '2', '3', 't', '4', '5', '6', 'u', '7', '8', '9', 'v', 'w', 'x', 'y', 'z' };
		internal AustraliaPostDecoder(Tracer tracer, char mode)
			{
				this.tracer = tracer;
				this.mode = mode;
				Symbology = 16;
			}
		/// <summary>
		/// Accepts only 73, 103 or 133 runs, which are 37, 52 or 67 bars with a gap between each
		/// pair, and maps them to 8, 9 and 10; for 103, 8 + 30 / 30 = 9. Every other count gives
		/// -1.
		/// </summary>
		internal override int ComputeIndex(int barCount)
			{
				if (barCount == 73 || barCount == 103 || barCount == 133)
					{
						return 8 + (barCount - 73) / 30;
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
		/// Moves an eight-run window along the row two runs at a time, with total kept as the
		/// window sum. Returns the smallest per-run average among start matches, or 32767 when
		/// there is no start match.
		/// </summary>
		internal override int ScanRow(int x, int y, int count, int[] runs, int angle, int group)
			{
				// Starts on index 1 or 3 depending on whether the first run is zero, so start - 1
				// is a valid index.
				int start = ((runs[0] != 0)?(1):(3));
				int total = runs[start];
				int i = 1;
				for (; i < 8; i++)
					{
						total += runs[start + i];
					}
				int result = 32767;
				int ratio = 2;
				while (start + 8 <= count)
				{
					int quarter = total / 4;
					// Start block: the run before the window is more than half the window total,
					// or the window opens the row, and the run after the window is under a quarter
					// of the total.
					if ((start == 1 || total < runs[start - 1] * ratio) && runs[start + 8] < quarter)
					{
						int match = this.matchPattern(runs, start);
						if (match > 0)
						{
							this.FindOrAddBlock(x, y, runs, start, 8, angle, match, true, group);
							if (total / 8 < result)
							{
								// The stored value is the per-run average (total / 8).
								result = total / 8;
							}
						}
					}
					// End block: the run before the window is under a quarter of the total, and
					// either the window sits at count - 10 or the run two past the window is more
					// than half of the window plus the run after it. The block covers nine runs.
					if (runs[start - 1] < quarter && (start == count - 10 || total + runs[start + 8] < runs[start + 9] * ratio))
					{
						int match = this.matchPattern(runs, start);
						if (match > 0)
						{
							this.FindOrAddBlock(x, y, runs, start, 9, angle, match, false, group);
						}
					}
					// Drops the two leading runs and adds the two that now close the window, so
					// total stays the sum of the eight runs from start.
					total -= runs[start] + runs[start + 1];
					start += 2;
					total += runs[start + 8 - 2] + runs[start + 8 - 1];
				}
				return result;
			}
		/// <summary>
		/// Works on boxes that ExpandBounds grows first. On success it adds one Candidate to
		/// GetPaths; on any failed check it returns without output.
		/// </summary>
		internal override void DecodeRow(int barCount, int[] runs, LineCandidate first, LineCandidate last)
			{
				int firstThreshold = first.GetGroup();
				int lastThreshold = last.GetGroup();
				int threshold = firstThreshold;
				bool sameThreshold = firstThreshold == lastThreshold;
				int angle = first.GetAngle();
				// At 90 and 270 the steps move along X and each step counts pixels over a Y range;
				// at other angles they move along Y over an X range.
				bool vertical = angle == 90 || angle == 270;
				BarElement firstBox = first.GetBounds();
				BarElement lastBox = last.GetBounds();
				this.ExpandBounds(firstBox, lastBox, angle);
				int[] upperCounts;
				int[] lowerCounts;

				if (vertical)
				{
					int startX;
					if (angle == 90)
					{
						startX = firstBox.X;
					}
					else
					{
						startX = firstBox.X + firstBox.Width;
					}
					// Two steps beyond the span between the boxes, plus one spare cell in each
					// count array, so the peak scan below can read position + 1.
					int length = Math.Abs(lastBox.X + lastBox.Width - firstBox.X) + 2;
					upperCounts = new int[length + 1];
					lowerCounts = new int[length + 1];
					for (int step = 0; step < length; step++)
					{
						if (!sameThreshold)
						{
							// Linear blend of the two candidates' groups, used as the dark
							// threshold. With length 100, first 120, last 80 and step 25 it gives
							// 80 + 40 * 75 / 100 = 110.
							threshold = lastThreshold + (firstThreshold - lastThreshold) * (length - step) / length;
						}
						// Top and bottom are blended the same way, so the sampled band follows a
						// tilted symbol from the first box to the last.
						int top = lastBox.Y + (firstBox.Y - lastBox.Y) * (length - step) / length;
						int bottom = lastBox.Y + lastBox.Height + (firstBox.Y + firstBox.Height - lastBox.Y - lastBox.Height) * (length - step) / length;
						// Pixels above the band's midpoint go to one profile and the rest to the
						// other; which profile gets which half is mirrored between 90 and 270.
						for (int y = top; y < (top + bottom) / 2; y++)
						{
							int x;
							if (angle == 90)
							{
								x = startX + step;
							}
							else
							{
								x = startX - step;
							}
							if (tracer.GetPixel(x, y) < threshold)
							{
								if (angle == 90)
								{
									upperCounts[step]++;
								}
								else
								{
									lowerCounts[step]++;
								}
							}
						}
						for (int y = (top + bottom) / 2; y < bottom; y++)
						{
							int x;
							if (angle == 90)
							{
								x = startX + step;
							}
							else
							{
								x = startX - step;
							}
							if (tracer.GetPixel(x, y) < threshold)
							{
								if (angle == 90)
								{
									lowerCounts[step]++;
								}
								else
								{
									upperCounts[step]++;
								}
							}
						}
					}
				}
				else
				{
					int startY;
					if (angle == 180)
					{
						startY = firstBox.Y;
					}
					else
					{
						startY = firstBox.Y + firstBox.Height;
					}
					int length = Math.Abs(lastBox.Y + lastBox.Height - firstBox.Y) + 2;
					upperCounts = new int[length + 1];
					lowerCounts = new int[length + 1];
					for (int step = 0; step < length; step++)
					{
						if (!sameThreshold)
						{
							threshold = lastThreshold + (firstThreshold - lastThreshold) * (length - step) / length;
						}
						int left = lastBox.X + (firstBox.X - lastBox.X) * (length - step) / length;
						int right = lastBox.X + lastBox.Width + (firstBox.X + firstBox.Width - lastBox.X - lastBox.Width) * (length - step) / length;
						// Each X range is scanned right to left. The half nearer the right edge
						// goes to upper at 180 and to lower at other angles.
						for (int x = right; x > (left + right) / 2; x--)
						{
							int y;
							if (angle == 180)
							{
								y = startY + step;
							}
							else
							{
								y = startY - step;
							}
							if (tracer.GetPixel(x, y) < threshold)
							{
								if (angle == 180)
								{
									upperCounts[step]++;
								}
								else
								{
									lowerCounts[step]++;
								}
							}
						}
						for (int x = (left + right) / 2; x > left; x--)
						{
							int y;
							if (angle == 180)
							{
								y = startY + step;
							}
							else
							{
								y = startY - step;
							}
							if (tracer.GetPixel(x, y) < threshold)
							{
								if (angle == 180)
								{
									lowerCounts[step]++;
								}
								else
								{
									upperCounts[step]++;
								}
							}
						}
					}
				}
				// Peak and mean of the upper profile; the mean also includes the spare trailing
				// cell.
				int upperPeak = upperCounts[0];
				int upperAverage = upperCounts[0];
				int upperIndex = 1;
				while (upperIndex < upperCounts.Length)
				{
					if (upperCounts[upperIndex] > upperPeak)
					{
						upperPeak = upperCounts[upperIndex];
					}
					upperAverage += upperCounts[upperIndex];
					upperIndex++;
				}
				upperAverage /= upperCounts.Length;
				// Rejects the profile when its highest column is more than twenty times the
				// average, for example an average of 3 with a peak of 61.
				if (upperAverage * 20 >= upperPeak)
				{
					int[] upperPositions = new int[68];
					int[] upperPeaks = new int[68];
					int upperCount = 0;
					int runStart = -1;
					int position = 0;
					// Each stretch of columns at or above half the average is one bar, and its
					// highest column gives that bar's position and height. A stretch still open at
					// the second-to-last position is closed there.
					while (position < upperCounts.Length - 1)
					{
						if ((position == 0 || upperCounts[position - 1] < upperAverage / 2) && upperCounts[position] >= upperAverage / 2)
						{
							runStart = position;
						}
						bool runEnds = (upperCounts[position] >= upperAverage / 2 && upperCounts[position + 1] < upperAverage / 2) || (position == upperCounts.Length - 2 && upperCounts[position + 1] >= upperAverage / 2);
						if (runStart != -1 && runEnds)
						{
							int peakValue = upperCounts[runStart];
							int peakPosition = runStart;
							for (int k = runStart; k <= position; k++)
							{
								if (upperCounts[k] > peakValue)
								{
									peakValue = upperCounts[k];
									peakPosition = k;
								}
							}
							upperPositions[upperCount] = peakPosition;
							upperPeaks[upperCount] = peakValue;
							upperCount++;
							// At most 68 bars are kept.
							if (upperCount >= upperPositions.Length)
							{
								break;
							}
						}
						position++;
					}
					// Bars plus the gaps between them must make 73, 103 or 133 runs, which means
					// 37, 52 or 67 bars.
					if (this.ComputeIndex(upperCount * 2 - 1) != -1)
					{
						int lowerCount = 0;
						int lowerPeak = lowerCounts[0];
						int lowerAverage = lowerCounts[0];
						int lowerIndex = 1;
						while (lowerIndex < upperCounts.Length)
						{
							if (lowerCounts[lowerIndex] > lowerPeak)
							{
								lowerPeak = lowerCounts[lowerIndex];
							}
							lowerAverage += lowerCounts[lowerIndex];
							lowerIndex++;
						}
						lowerAverage /= upperCounts.Length;
						if (lowerAverage * 20 >= lowerPeak)
						{
							int[] lowerPositions = new int[68];
							int[] lowerPeaks = new int[68];
							int lowerRunStart = -1;
							int lowerPosition = 0;
							while (lowerPosition < upperCounts.Length - 1)
							{
								if ((lowerPosition == 0 || lowerCounts[lowerPosition - 1] < lowerAverage / 2) && lowerCounts[lowerPosition] >= lowerAverage / 2)
								{
									lowerRunStart = lowerPosition;
								}
								bool lowerRunEnds = (lowerCounts[lowerPosition] >= lowerAverage / 2 && lowerCounts[lowerPosition + 1] < lowerAverage / 2) || (lowerPosition == upperCounts.Length - 2 && lowerCounts[lowerPosition + 1] >= lowerAverage / 2);
								if (lowerRunStart != -1 && lowerRunEnds)
								{
									int peakValue = lowerCounts[lowerRunStart];
									int peakPosition = lowerRunStart;
									for (int k = lowerRunStart; k <= lowerPosition; k++)
									{
										if (lowerCounts[k] > peakValue)
										{
											peakValue = lowerCounts[k];
											peakPosition = k;
										}
									}
									lowerPositions[lowerCount] = peakPosition;
									lowerPeaks[lowerCount] = peakValue;
									lowerCount++;
									if (lowerCount >= lowerPositions.Length)
									{
										break;
									}
								}
								lowerPosition++;
							}
							if (this.ComputeIndex(lowerCount * 2 - 1) != -1)
							{
								// Both halves must show the same number of bars so that peaks can
								// be paired by index.
								if (lowerCount != upperCount)
								{
									return;
								}
								// Levels from the first two and the last two upper peaks are
								// blended by bar index, so each bar is judged against a level that
								// drifts along the symbol.
								int startLevel = this.GetLevel(upperPeaks, 0, upperCount);
								int endLevel = this.GetLevel(upperPeaks, upperCount - 2, upperCount);
								int[] values = new int[upperCount];
								int bar = 0;
								while (bar < upperCount)
								{
									int level = (startLevel * (upperCount - bar) + endLevel * bar) / upperCount;
									// Bar state: 3 when neither half is above the level, 2 when
									// only the lower half is, 1 when only the upper half is, and 0
									// when both are.
									int value = 3;
									if (upperPeaks[bar] > level)
									{
										value -= 2;
									}
									if (lowerPeaks[bar] > level)
									{
										value--;
									}
									values[bar] = value;
									bar++;
								}
								// decode returns null when correction fails, the format is unknown
								// or the bar count disagrees.
								string text = this.decode(values);
								if (text != null)
								{
									ArrayList ret = this.GetPaths();
									ret.Add(new Candidate(text, first, last, this.GetSymbology()));
								}
							}
						}
					}
				}
			}
		/// <summary>
		/// Grows both boxes in place to five times their size across the direction DecodeRow steps
		/// in. At 90 and 270 the height grows and Y moves back by twice the old height (height 10
		/// gives Y - 20 and height 50). At other angles the width grows, and X moves back by twice
		/// the width only at 180 or 360.
		/// </summary>
		private void ExpandBounds(BarElement firstBox, BarElement lastBox, int angle)
			{
				if (angle != 90)
					{
						if (angle != 270)
							{
								int firstGrow = 2 * firstBox.Width;
								int lastGrow = 2 * lastBox.Width;
								if (angle == 360)
									{
										firstBox.X -= firstGrow;
										lastBox.X -= lastGrow;
									}
								firstBox.Width += firstGrow;
								lastBox.Width += lastGrow;
								if (angle == 180)
									{
										firstBox.X -= firstGrow;
										lastBox.X -= lastGrow;
									}
								firstBox.Width += firstGrow;
								lastBox.Width += lastGrow;
								return;
							}
					}
				int firstRise = 2 * firstBox.Height;
				int lastRise = 2 * lastBox.Height;
				if (angle == 90)
					{
						firstBox.Y -= firstRise;
						lastBox.Y -= lastRise;
					}
				firstBox.Height += firstRise;
				lastBox.Height += lastRise;
				if (angle == 270)
					{
						firstBox.Y -= firstRise;
						lastBox.Y -= lastRise;
					}
				firstBox.Height += firstRise;
				lastBox.Height += lastRise;
			}
		/// <summary>
		/// Australia Post starts and ends with a tall and a short bar: the level is their mean.
		/// </summary>
		protected virtual int GetLevel(int[] peaks, int first, int count)
			{
				return (peaks[first] + peaks[first + 1]) / 2;
			}
		protected virtual string decode(int[] values)
			{
				// Skips the first two and last two bars and packs each following group of three
				// bar states into one base-4 symbol. For example, 37 bars give (37 - 4) / 3 = 11
				// symbols, and states 1, 2, 3 give 16 + 8 + 3 = 27.
				int count = (values.Length - 4) / 3;
				int[] symbols = new int[count];
				for (int i = 0; i < count; i++)
					{
						symbols[i] = values[i * 3 + 2] * 16 + values[i * 3 + 3] * 4 + values[i * 3 + 4];
					}
				ReedSolomonDecoder corrector = new ReedSolomonDecoder();
				// The last four symbols serve as parity. A negative result rejects the read; a
				// positive result means symbols changed, so they are unpacked back into values and
				// every later read sees the corrected states.
				int corrected = corrector.DecodeRow(symbols, count - 4, 4);
				if (corrected < 0)
					{
						return null;
					}
				if (corrected > 0)
					{
						for (int j = 0; j < count; j++)
							{
								values[j * 3 + 2] = symbols[j] >> 4;
								values[j * 3 + 3] = (symbols[j] >> 2 & 3);
								values[j * 3 + 4] = (symbols[j] & 3);
							}
					}
				int length = -1;
				int checkStart = -1;
				string text = "";
				// Two pairs of bars, each read as a base-3 digit, give a two-digit format. The
				// format sets the required bar count and the index where the four check symbols
				// begin.
				int high = values[2] * 3 + values[3];
				int low = values[4] * 3 + values[5];
				text += (char)(high + 48);
				text += (char)(low + 48);
				int format = high * 10 + low;
				if (format != 11 && format != 87 && format != 45 && format != 92 && format != 44)
					{
						if (format != 59)
							{
								if (format != 62)
									{
										return null;
									}
								length = 67;
								checkStart = 53;
							}
						else
							{
								length = 52;
								checkStart = 38;
							}
					}
				else
					{
						length = 37;
						checkStart = 23;
					}
				// The format must agree with the measured bar count.
				if (values.Length != length)
					{
						return null;
					}
				// Eight more digits, read from the bar pairs at indices 6 to 21.
				for (int k = 0; k < 8; k++)
					{
						int digit = values[k * 2 + 6] * 3 + values[k * 2 + 7];
						text += (char)(digit + 48);
					}
				if (length == 52 || length == 67)
					{
						// The extra field from index 22 exists only for 52 and 67 bars. In 'N'
						// mode it is read as pairs and stops at the first pair above 9.
						if (this.mode == 'N')
							{
								int digitCount;
								if (length == 52)
									{
										digitCount = 8;
									}
								else
									{
										digitCount = 15;
									}
								for (int l = 0; l < digitCount; l++)
									{
										int digit = values[l * 2 + 22] * 3 + values[l * 2 + 1 + 22];
										if (digit > 9)
											{
												break;
											}
										text += (char)(digit + 48);
									}
							}
						else
							{
								if (this.mode == 'C')
									{
										int charCount;
										if (length == 52)
											{
												charCount = 5;
											}
										else
											{
												charCount = 10;
											}
										// Each group of three bars gives a base-4 index from 0 to
										// 63 into characterTable.
										for (int m = 0; m < charCount; m++)
											{
												int index = values[m * 3 + 22] * 16 + values[m * 3 + 23] * 4 + values[m * 3 + 24];
												text += this.characterTable[index];
											}
									}
								else
									{
										int barCount;
										if (length == 52)
											{
												barCount = 16;
											}
										else
											{
												barCount = 31;
											}
										// Any other mode appends each raw state as a digit.
										for (int m = 0; m < barCount; m++)
											{
												text += values[m + 22];
											}
									}
							}
					}
				// Appends the four check symbols as two-digit numbers, so 7 becomes 07 and 42
				// stays 42.
				for (int n = 0; n < 4; n++)
					{
						int check = values[checkStart + n * 3] * 16 + values[checkStart + n * 3 + 1] * 4 + values[checkStart + n * 3 + 2];
						if (check < 10)
							{
								text += '0';
							}
						text += check;
					}
				return text;
			}
		/// <summary>
		/// Returns 1 when the eight runs are evenly pitched: no run reaches a quarter of the total,
		/// and each adjacent pair lies strictly between 7/32 and 11/32 of the total. With a total
		/// of 32, each pair must sum to 8, 9 or 10.
		/// </summary>
		private int matchPattern(int[] runs, int start)
		{
			int total = runs[start];
			for (int i = 1; i < 8; i++)
			{
				total += runs[start + i];
			}
			for (int i = 0; i < 8; i++)
			{
				if (runs[start + i] >= total / 4)
				{
					return 0;
				}
			}
			int low = total * 7 / 32;
			int high = total * 11 / 32;
			for (int i = 0; i < 7; i++)
			{
				int pair = runs[start + i] + runs[start + i + 1];
				if (pair >= high || pair <= low)
				{
					return 0;
				}
			}
			return 1;
		}
		/// <summary>
		/// Returns the text from decode unchanged.
		/// </summary>
		internal override string Transform(string text)
		{
			return text;
		}
	}
}

/*
 * Finds and decodes barcodes whose bars differ in how far they reach up and down, accepting
 * element counts of 67, 75 or 83. ScanRow slides an eight-run window along a row of run widths,
 * tests it with CheckCharacterWidths and reports hits through FindOrAddBlock. DecodeRow takes two
 * line candidates and widens their bounds with ExpandBounds. It then samples dark pixels through
 * the tracer to build upper and lower height profiles across the barcode, and finds one peak per
 * bar in each profile. DecodeCharacters turns the peak heights, four bars at a time, into
 * characters and checks the trailing check character before a Candidate is added.
 */
using System;

namespace Barcodes
{
	internal class Rm4sccDecoder : BarcodeDecoder
	{
		/// <summary>
		/// Pixel source sampled by DecodeRow; a GetPixel value below the current threshold counts
		/// as dark.
		/// </summary>
		private Tracer tracer;

		internal Rm4sccDecoder(Tracer tracer)
		{
			this.tracer = tracer;
			this.Symbology = 15;
		}

		/// <summary>
		/// Maps an element count to (count - 3) / 8, so 67 gives 8, 75 gives 9 and 83 gives 10; any
		/// other count gives -1, which DecodeRow treats as a rejection.
		/// </summary>
		internal override int ComputeIndex(int count)
		{
            switch (count)
            {
                case 67:
                case 75:
                case 83:
                    return (count - 3) / 8;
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
		/// Returns the smallest windowWidth / 8 among forward matches, or 32767 when none is found.
		/// The window always covers eight consecutive runs from start, and start moves two runs at
		/// a time.
		/// </summary>
		internal override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group)
		{
			// A zero first run moves the first window from index 1 to index 3, keeping the same
			// odd alignment.
			int start = (runs[0] == 0) ? 3 : 1;
			int windowWidth = runs[start];
			for (int i = 1; i < 8; i++)
			{
				windowWidth = windowWidth + runs[start + i];
			}
			int result = 32767;
			// A neighbouring run counts as a margin only when the window is less than twice its
			// width.
			int ratio = 2;
			while (start + 8 <= runCount)
			{
				int quarter = windowWidth / 4;
				// Forward start: the run before the window is wide enough to be a margin (or this
				// is the first window), and the run just after it is under a quarter of the
				// window. For example, a window of 64 needs runs[start - 1] above 32 and
				// runs[start + 8] below 16.
				if ((start == 1 || windowWidth < runs[start - 1] * ratio) && runs[start + 8] < quarter)
				{
					int match = this.CheckCharacterWidths(runs, start);
					if (match > 0)
					{
						// Length 8 with true marks a forward match; result keeps the smallest
						// average run width, for example 64 / 8 = 8.
						this.FindOrAddBlock(x, y, runs, start, 8, angle, match, true, group);
						if (windowWidth / 8 < result)
						{
							result = windowWidth / 8;
						}
					}
				}
				// Reverse end: the run before the window is narrow, and either the run two past
				// the window is a wide margin or start is at runCount - 10. Hits are reported with
				// length 9 and false.
				if (runs[start - 1] < windowWidth / 4 && (start == runCount - 10 || windowWidth + runs[start + 8] < runs[start + 9] * ratio))
				{
					int reverseMatch = this.CheckCharacterWidths(runs, start);
					if (reverseMatch > 0)
					{
						this.FindOrAddBlock(x, y, runs, start, 9, angle, reverseMatch, false, group);
					}
				}
				// Slide by one pair of runs: drop runs[start] and runs[start + 1], then add the
				// two runs that now end the window. For example, moving from runs[1..8] to
				// runs[3..10] adds runs[9] and runs[10].
				windowWidth -= runs[start] + runs[start + 1];
				start += 2;
				windowWidth += runs[start + 8 - 2] + runs[start + 8 - 1];
			}
			return result;
		}

		internal override void DecodeRow(int count, int[] runs, LineCandidate first, LineCandidate second)
		{
			int firstThreshold = first.GetGroup();
			int secondThreshold = second.GetGroup();
			// When the two candidates have different thresholds, the threshold moves linearly from
			// first's at step 0 towards second's. For example, first 100, second 60, length 40 and
			// step 10 give 60 + 40 * 30 / 40 = 90.
			int threshold = firstThreshold;
			bool sameThreshold = firstThreshold == secondThreshold;
			int angle = first.GetAngle();
			bool vertical = angle == 90 || angle == 270;
			BarElement firstBounds = first.GetBounds();
			BarElement secondBounds = second.GetBounds();
			// ExpandBounds changes firstBounds and secondBounds, and those widened values set the
			// sampling span below.
			this.ExpandBounds(firstBounds, secondBounds, angle);
			int[] upperCounts;
			int[] lowerCounts = null;
			if (vertical)
			{
				// For angle 90 the steps walk towards larger x from the left edge of the first
				// bounds; for 270 they walk towards smaller x from its right edge.
				int origin = (angle == 90) ? firstBounds.X : (firstBounds.X + firstBounds.Width);
				// The +2 and the extra array slot give a margin past the far edge. The slot at
				// index length is never written, so it stays zero and normally closes a bar run
				// that reaches the end.
				int length = Math.Abs(secondBounds.X + secondBounds.Width - firstBounds.X) + 2;
				upperCounts = new int[length + 1];
				lowerCounts = new int[length + 1];
				for (int step = 0; step < length; step++)
				{
					if (!sameThreshold)
					{
						threshold = secondThreshold + (firstThreshold - secondThreshold) * (length - step) / length;
					}
					// from and to blend the cross-span from the first bounds at step 0 towards the
					// second bounds as step nears length.
					int from = secondBounds.Y + (firstBounds.Y - secondBounds.Y) * (length - step) / length;
					int to = secondBounds.Y + secondBounds.Height + (firstBounds.Y + firstBounds.Height - secondBounds.Y - secondBounds.Height) * (length - step) / length;
					int y = from;
					// Dark pixels in the first half of the span count as upper for angle 90 and as
					// lower for 270, since the two angles face opposite ways. The second half is
					// assigned the other way round.
					while (y < (from + to) / 2)
					{
						int x = (angle == 90) ? (origin + step) : (origin - step);
						if (this.tracer.GetPixel(x, y) < threshold)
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
						y++;
					}
					for (int lowerY = (from + to) / 2; lowerY < to; lowerY++)
					{
						int x = (angle == 90) ? (origin + step) : (origin - step);
						if (this.tracer.GetPixel(x, lowerY) < threshold)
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
				// For angle 180, y increases from firstBounds.Y; for other horizontal angles, y
				// decreases from its bottom edge.
				int origin = (angle == 180) ? firstBounds.Y : (firstBounds.Y + firstBounds.Height);
				int length = Math.Abs(secondBounds.Y + secondBounds.Height - firstBounds.Y) + 2;
				upperCounts = new int[length + 1];
				lowerCounts = new int[length + 1];
				for (int step = 0; step < length; step++)
				{
					if (!sameThreshold)
					{
						threshold = secondThreshold + (firstThreshold - secondThreshold) * (length - step) / length;
					}
					int from = secondBounds.X + (firstBounds.X - secondBounds.X) * (length - step) / length;
					int to = secondBounds.X + secondBounds.Width + (firstBounds.X + firstBounds.Width - secondBounds.X - secondBounds.Width) * (length - step) / length;
					int x = to;
					// Here x goes from to down to the midpoint, and that half counts as upper only
					// for angle 180.
					while (x > (from + to) / 2)
					{
						int y = (angle == 180) ? (origin + step) : (origin - step);
						if (this.tracer.GetPixel(x, y) < threshold)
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
						x--;
					}
					for (int lowerX = (from + to) / 2; lowerX > from; lowerX--)
					{
						int y = (angle == 180) ? (origin + step) : (origin - step);
						if (this.tracer.GetPixel(lowerX, y) < threshold)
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
			// Peak and integer mean of the upper profile decide whether it looks like a barcode at
			// all.
			int upperPeak = upperCounts[0];
			int upperAverage = upperCounts[0];
			for (int i = 1; i < upperCounts.Length; i++)
			{
				if (upperCounts[i] > upperPeak)
				{
					upperPeak = upperCounts[i];
				}
				upperAverage += upperCounts[i];
			}
			upperAverage /= upperCounts.Length;
			// A profile whose peak exceeds 20 times its mean is mostly empty with isolated spikes,
			// and it is rejected. For example, a mean of 3 with a peak of 70 fails, because 60 <
			// 70.
			if (upperAverage * 20 < upperPeak)
			{
				return;
			}
			// Up to 43 bar peaks are kept, and the scan stops once the arrays are full.
			int[] upperPositions = new int[43];
			int[] upperHeights = new int[43];
			int upperCount = 0;
			int upperStart = -1;
			// A bar is a run of steps at or above half the mean. It opens on a rising edge and
			// closes where the next step drops below half, or at the second-to-last step if it is
			// still high. Its height is the run's maximum, taken at the first step that reaches
			// it.
			for (int i = 0; i < upperCounts.Length - 1; i++)
			{
				if ((i == 0 || upperCounts[i - 1] < upperAverage / 2) && upperCounts[i] >= upperAverage / 2)
				{
					upperStart = i;
				}
				if ((upperCounts[i] >= upperAverage / 2 && upperCounts[i + 1] < upperAverage / 2) || (i == upperCounts.Length - 2 && upperCounts[i + 1] >= upperAverage / 2))
				{
					int height = upperCounts[upperStart];
					int position = upperStart;
					for (int k = upperStart; k <= i; k++)
					{
						if (upperCounts[k] > height)
						{
							height = upperCounts[k];
							position = k;
						}
					}
					upperPositions[upperCount] = position;
					upperHeights[upperCount] = height;
					upperCount++;
					if (upperCount >= upperPositions.Length)
					{
						break;
					}
				}
			}
			// Bars and gaps give 2n - 1 elements, which must be a length that ComputeIndex
			// accepts.
			if (this.ComputeIndex(upperCount * 2 - 1) == -1)
			{
				return;
			}
			// The lower profile is summarised the same way; lowerCounts has the same length as
			// upperCounts, so upperCounts.Length bounds these loops.
			int lowerCount = 0;
			int lowerPeak = lowerCounts[0];
			int lowerAverage = lowerCounts[0];
			for (int i = 1; i < upperCounts.Length; i++)
			{
				if (lowerCounts[i] > lowerPeak)
				{
					lowerPeak = lowerCounts[i];
				}
				lowerAverage += lowerCounts[i];
			}
			lowerAverage /= upperCounts.Length;
			if (lowerAverage * 20 < lowerPeak)
			{
				return;
			}
			int[] lowerPositions = new int[43];
			int[] lowerHeights = new int[43];
			int lowerStart = -1;
			for (int i = 0; i < upperCounts.Length - 1; i++)
			{
				if ((i == 0 || lowerCounts[i - 1] < lowerAverage / 2) && lowerCounts[i] >= lowerAverage / 2)
				{
					lowerStart = i;
				}
				if ((lowerCounts[i] >= lowerAverage / 2 && lowerCounts[i + 1] < lowerAverage / 2) || (i == upperCounts.Length - 2 && lowerCounts[i + 1] >= lowerAverage / 2))
				{
					int height = lowerCounts[lowerStart];
					int position = lowerStart;
					for (int k = lowerStart; k <= i; k++)
					{
						if (lowerCounts[k] > height)
						{
							height = lowerCounts[k];
							position = k;
						}
					}
					lowerPositions[lowerCount] = position;
					lowerHeights[lowerCount] = height;
					lowerCount++;
					if (lowerCount >= lowerPositions.Length)
					{
						break;
					}
				}
			}
			// Both halves must give an accepted bar count and the same count, so the upper and
			// lower heights line up bar for bar.
			if (this.ComputeIndex(lowerCount * 2 - 1) == -1 || lowerCount != upperCount)
			{
				return;
			}
			string text = this.DecodeCharacters(upperHeights, lowerHeights, upperCount);
			if (text == null)
			{
				return;
			}
			// A decoded result is appended to the list that GetPaths returns.
			System.Collections.ArrayList candidates = this.GetPaths();
			candidates.Add(new Candidate(text, first, second, this.GetSymbology()));
		}

		/// <summary>
		/// Grows both bounds across the barcode, in place. For 90 and 270 each height H becomes 5H
		/// and Y drops by 2H; for example, Y 10 and H 4 become Y 2 and H 20. For 180 and 360, X and
		/// Width change the same way, and any other angle makes Width 5 times larger without moving
		/// X.
		/// </summary>
		private void ExpandBounds(BarElement first, BarElement second, int angle)
		{
			if (angle == 90 || angle == 270)
			{
				int firstGrowth = 2 * first.Height;
				int secondGrowth = 2 * second.Height;
				if (angle == 90)
				{
					first.Y -= firstGrowth;
					second.Y -= secondGrowth;
				}
				first.Height += firstGrowth;
				second.Height += secondGrowth;
				if (angle == 270)
				{
					first.Y -= firstGrowth;
					second.Y -= secondGrowth;
				}
				first.Height += firstGrowth;
				second.Height += secondGrowth;
				return;
			}
			int firstSpread = 2 * first.Width;
			int secondSpread = 2 * second.Width;
			if (angle == 360)
			{
				first.X -= firstSpread;
				second.X -= secondSpread;
			}
			first.Width += firstSpread;
			second.Width += secondSpread;
			if (angle == 180)
			{
				first.X -= firstSpread;
				second.X -= secondSpread;
			}
			first.Width += firstSpread;
			second.Width += secondSpread;
		}

		/// <summary>
		/// Reads groups of four bars after the first bar. In each group, the two tallest upper
		/// heights give a row value of 1 to 6 and the two tallest lower heights give a column
		/// value. The last group is the check character: it is compared, not appended, and any
		/// failure returns null. With 34 bars, i runs 1, 5, ... 29, giving seven characters plus
		/// the check group, and bar 33 is not read.
		/// </summary>
		private string DecodeCharacters(int[] upperHeights, int[] lowerHeights, int count)
		{
			string text = "";
			int rowSum = 0;
			int columnSum = 0;
			for (int i = 1; i < count - 4; i += 4)
			{
				int tallest = 0;
				int secondTallest = 0;
				int tallestHeight = 0;
				int secondHeight = 0;
				for (int j = 0; j < 4; j++)
				{
					if (upperHeights[i + j] > tallestHeight)
					{
						tallestHeight = upperHeights[i + j];
						tallest = j;
					}
				}
				for (int k = 0; k < 4; k++)
				{
					if (k != tallest && upperHeights[i + k] > secondHeight)
					{
						secondHeight = upperHeights[i + k];
						secondTallest = k;
					}
				}
				for (int l = 0; l < 4; l++)
				{
					if (l != tallest && l != secondTallest)
					{
						// The other two bars must be clearly shorter: the second tallest must be
						// at least 1.5 times each. For example, 30 against 20 passes and 29
						// against 20 fails.
						if (upperHeights[i + secondTallest] < upperHeights[i + l] * 3 / 2)
						{
							return null;
						}
					}
				}
				// Position j maps to weight 3 - j, with 3 turned into 4, so positions 0 to 3 weigh
				// 4, 2, 1 and 0. The six possible pairs sum to 1 through 6; for example, positions
				// 0 and 2 give 4 + 1 = 5.
				tallest = 3 - tallest;
				secondTallest = 3 - secondTallest;
				if (tallest == 3)
				{
					tallest = 4;
				}
				if (secondTallest == 3)
				{
					secondTallest = 4;
				}
				int rowValue = tallest + secondTallest;
				rowSum += rowValue;
				tallest = 0;
				secondTallest = 0;
				tallestHeight = 0;
				secondHeight = 0;
				for (int m = 0; m < 4; m++)
				{
					if (lowerHeights[i + m] > tallestHeight)
					{
						tallestHeight = lowerHeights[i + m];
						tallest = m;
					}
				}
				for (int n = 0; n < 4; n++)
				{
					if (n != tallest && lowerHeights[i + n] > secondHeight)
					{
						secondHeight = lowerHeights[i + n];
						secondTallest = n;
					}
				}
				for (int p = 0; p < 4; p++)
				{
					if (p != tallest && p != secondTallest)
					{
						if (lowerHeights[i + secondTallest] < lowerHeights[i + p] * 3 / 2)
						{
							return null;
						}
					}
				}
				tallest = 3 - tallest;
				secondTallest = 3 - secondTallest;
				if (tallest == 3)
				{
					tallest = 4;
				}
				if (secondTallest == 3)
				{
					secondTallest = 4;
				}
				int columnValue = tallest + secondTallest;
				columnSum += columnValue;
				// Row and column form a value from 0 to 35, written as digits for 0 to 9 and then
				// letters. For example, row 2 and column 5 give 6 + 4 = 10, which becomes 'A'.
				int value = (rowValue - 1) * 6 + columnValue - 1;
				char c;
				if (value < 10)
				{
					c = (char)(value + 48);
				}
				else
				{
					c = (char)(value + 65 - 10);
				}
				// Every group with i < count - 5 is data; only the last group fails this test.
				if (i < count - 5)
				{
					text += c;
				}
				else
				{
					// Check group: remove its own values, which were already added, then reduce
					// each sum mod 6, with 0 read as 6. For example, data rows summing to 14 need
					// a check row of 2, and a sum of 12 needs 6.
					rowSum -= rowValue;
					columnSum -= columnValue;
					rowSum %= 6;
					if (rowSum == 0)
					{
						rowSum = 6;
					}
					columnSum %= 6;
					if (columnSum == 0)
					{
						columnSum = 6;
					}
					if (rowSum != rowValue)
					{
						return null;
					}
					if (columnSum != columnValue)
					{
						return null;
					}
				}
			}
			return text;
		}

        /// <summary>
        /// Returns 1 when eight runs look like evenly spaced bars and gaps: no run reaches a
        /// quarter of the total, and each adjacent pair lies strictly between 7/32 and 11/32 of it.
        /// With a total of 64, each run must be below 16 and each pair between 14 and 22 exclusive;
        /// otherwise it returns 0.
        /// </summary>
        private int CheckCharacterWidths(int[] runs, int start)
        {
            int total = runs[start];
            for (int i = 1; i < 8; i++)
            {
                total += runs[start + i];
            }
            for (int j = 0; j < 8; j++)
            {
                if (runs[start + j] >= total / 4)
                {
                    return 0;
                }
            }
            int minPair = total * 7 / 32;
            int maxPair = total * 11 / 32;
            for (int k = 0; k < 7; k++)
            {
                int pair = runs[start + k] + runs[start + k + 1];
                if (pair >= maxPair)
                {
                    return 0;
                }
                if (pair <= minPair)
                {
                    return 0;
                }
            }
            return 1;
        }

		internal override string Transform(string text)
		{
			return text;
		}
	}
}

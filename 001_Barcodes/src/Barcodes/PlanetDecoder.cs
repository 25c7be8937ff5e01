/*
 * Recognises bar-height postal symbols in two stages. ScanRow slides an eight-run window over a
 * row's bar and space lengths and registers candidate start and stop blocks through
 * FindOrAddBlock. DecodeRow takes a matched start line and end line and measures the height of
 * each bar in the band between them. TryDecode maps each five-bar group to a digit and reports the
 * digits through FindOrAddPath.
 */
using System;
using System.Collections;
namespace Barcodes
{
	/// <summary>
	/// Decodes PLANET symbols: finds start and stop patterns in run lengths, samples a dark-pixel
	/// profile between them, and decodes five-bar groups with a mod-10 digit sum check.
	/// </summary>
	internal class PlanetDecoder : BarcodeDecoder
	{
		private Hashtable patternTable;
		private Tracer tracer;
		private ArrayList digits;
		/// <summary>
		/// Set for POSTNET, where the two tall bars of five mark a digit: heights are inverted so
		/// the two tallest are picked and checked as the two shortest are.
		/// </summary>
		protected bool tallBars;
		/// <summary>
		/// A 1 marks a short bar and a 2 a tall bar, and the index is the digit. The entries cover
		/// all ten ways to place two short bars among five, so every group TryDecode builds has a
		/// table entry.
		/// </summary>
		private int[] patterns = new int[]
		{
			11222,
			22211,
			22121,
			22112,
			21221,
			21212,
			21122,
			12221,
			12212,
			12122
		};
		internal PlanetDecoder(Tracer tracer) : base()
		{
			this.BuildPatternTable();
			this.tracer = tracer;
			this.digits = new ArrayList();
			this.Symbology = 14;
		}
		private void BuildPatternTable()
		{
			this.patternTable = new Hashtable();
			for (int i = 0; i < 10; i++)
			{
				this.patternTable[this.patterns[i]] = i;
			}
		}
		internal override int ComputeIndex(int count)
		{
			// Takes a count of bars plus spaces: 62 bars give 123 runs and index 12, and 72 bars
			// give 143 runs and index 14. Any other count is rejected.
			if (count == 123 || count == 143)
			{
				return (count - 3) / 10;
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
		internal override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group)
		{
			// Windows start at odd indices, beginning at 3 when the first run is empty.
			int start = (runs[0] == 0) ? 3 : 1;
			int width = runs[start];
			for (int j = 1; j < 8; j++)
			{
				width += runs[start + j];
			}
			int minModule = 32767;
			int quietFactor = 2;
			// width holds the sum of runs[start..start+7]. Each step drops two runs and adds two,
			// moving the window one bar and space at a time.
			while (start + 8 <= runCount)
			{
				int quarter = width / 4;
				// Start block: the run before the window must exceed half its width, or the window
				// must begin the row, and the run after the window must be under a quarter of it.
				if ((start == 1 || width < runs[start - 1] * quietFactor) && runs[start + 8] < quarter)
				{
					int match = this.CheckPattern(runs, start);
					if (match > 0)
					{
						this.FindOrAddBlock(x, y, runs, start, 8, angle, match, true, group);
						if (width / 8 < minModule)
						{
							minModule = width / 8;
						}
					}
				}
				// Stop block: mirrors the start test over nine runs so the trailing bar is
				// included. minModule ends as the smallest width per run across all matches, or
				// 32767 when nothing matched.
				if (runs[start - 1] < quarter && (start == runCount - 10 || width + runs[start + 8] < runs[start + 9] * quietFactor))
				{
					int match = this.CheckPattern(runs, start);
					if (match > 0)
					{
						this.FindOrAddBlock(x, y, runs, start, 9, angle, match, false, group);
						if (width / 9 < minModule)
						{
							minModule = width / 9;
						}
					}
				}
				width -= runs[start] + runs[start + 1];
				start += 2;
				width += runs[start + 6] + runs[start + 7];
			}
			return minModule;
		}
		internal override void DecodeRow(int runCount, int[] runs, LineCandidate startLine, LineCandidate endLine)
		{
			// A pixel counts as dark when it is below the midpoint of the two lines' group values.
			int threshold = (startLine.GetGroup() + endLine.GetGroup()) / 2;
			int angle = startLine.GetAngle();
			bool vertical = angle == 90 || angle == 270;
			BarElement first = startLine.GetBounds();
			BarElement last = endLine.GetBounds();
			this.ExpandBounds(first, last, angle);
			int[] profile;
			if (vertical)
			{
				int origin = (angle == 90) ? first.X : (first.X + first.Width);
				int length = Math.Abs(last.X + last.Width - first.X) + 2;
				profile = new int[length + 1];
				for (int i = 0; i < length; i++)
				{
					// The span is interpolated between the two bounds: at i = 0 it equals the
					// first bound, and it approaches the last bound as i nears length.
					int from = last.Y + (first.Y - last.Y) * (length - i) / length;
					int to = last.Y + last.Height + (first.Y + first.Height - last.Y - last.Height) * (length - i) / length;
					for (int j = from; j < to; j++)
					{
						int x = (angle == 90) ? (origin + i) : (origin - i);
						if (this.tracer.GetPixel(x, j) < threshold)
						{
							profile[i]++;
						}
					}
				}
			}
			else
			{
				int origin = (angle == 180) ? first.Y : (first.Y + first.Height);
				int length = Math.Abs(last.Y + last.Height - first.Y) + 2;
				profile = new int[length + 1];
				for (int j = 0; j < length; j++)
				{
					int from = last.X + (first.X - last.X) * (length - j) / length;
					int to = last.X + last.Width + (first.X + first.Width - last.X - last.Width) * (length - j) / length;
					for (int k = to; k > from; k--)
					{
						int y = (angle == 180) ? (origin + j) : (origin - j);
						if (this.tracer.GetPixel(k, y) < threshold)
						{
							profile[j]++;
						}
					}
				}
			}
			int peak = profile[0];
			int average = profile[0];
			for (int l = 1; l < profile.Length; l++)
			{
				if (profile[l] > peak)
				{
					peak = profile[l];
				}
				average += profile[l];
			}
			average /= profile.Length;
			// The profile is used only when its mean is at least a twentieth of its peak. A bar is
			// any stretch at or above half the mean, and its value is the highest count inside it.
			if (average * 20 >= peak)
			{
				int[] widths = new int[73];
				int count = 0;
				int barStart = -1;
				for (int m = 0; m < profile.Length - 1; m++)
				{
					if ((m == 0 || profile[m - 1] < average / 2) && profile[m] >= average / 2)
					{
						barStart = m;
					}
					if ((profile[m] >= average / 2 && profile[m + 1] < average / 2) || (m == profile.Length - 2 && profile[m + 1] >= average / 2))
					{
						int barPeak = profile[barStart];
						for (int n = barStart; n <= m; n++)
						{
							if (profile[n] > barPeak)
							{
								barPeak = profile[n];
							}
						}
						// With tallBars, (1 << 20)/(peak + 1) turns a count of 9 into 104857 and
						// 39 into 26214, so taller bars rank as shorter.
						widths[count] = this.tallBars ? (1 << 20) / (barPeak + 1) : barPeak;
						count++;
						if (count >= 73)
						{
							break;
						}
					}
				}
				this.TryDecode(widths, count, startLine, endLine);
			}
		}
		private bool TryDecode(int[] widths, int count, LineCandidate startLine, LineCandidate endLine)
		{
			// count*2-1 converts bars to runs, so only 62 or 72 bars pass this check.
			if (this.ComputeIndex(count * 2 - 1) == -1)
			{
				return false;
			}
			this.digits.Clear();
			int sum = 0;
			// Skips the first frame bar. With 62 bars, pos takes the values 1, 6, ..., 56, giving
			// 12 groups, and the last bar is never read.
			for (int pos = 1; pos < count - 5; pos += 5)
			{
				int[] narrowWidths = new int[]
				{
					32767,
					32767
				};
				int[] narrowIndices = new int[2];
				for (int i = 0; i < 5; i++)
				{
					if (widths[pos + i] < narrowWidths[0])
					{
						narrowWidths[0] = widths[pos + i];
						narrowIndices[0] = i;
					}
				}
				for (int j = 0; j < 5; j++)
				{
					if (j != narrowIndices[0])
					{
						if (widths[pos + j] < narrowWidths[1])
						{
							narrowWidths[1] = widths[pos + j];
							narrowIndices[1] = j;
						}
					}
				}
				// Every other bar must reach three quarters of the two shortest combined: short
				// bars of 10 and 12 give a limit of 16, so a bar of 15 rejects the row.
				int limit = (narrowWidths[0] + narrowWidths[1]) * 3 / 4;
				for (int k = 0; k < 5; k++)
				{
					if (k != narrowIndices[0] && k != narrowIndices[1] && widths[pos + k] < limit)
					{
						return false;
					}
				}
				int pattern = 0;
				for (int l = 0; l < 5; l++)
				{
					pattern *= 10;
					if (l == narrowIndices[0] || l == narrowIndices[1])
					{
						pattern++;
					}
					else
					{
						pattern += 2;
					}
				}
				int digit = (int)this.patternTable[pattern];
				// The final group is the check digit: it is summed but not added to digits, which
				// holds ASCII digit codes.
				if (pos < count - 6)
				{
					this.digits.Add(digit + 48);
				}
				sum += digit;
			}
			if (sum % 10 != 0)
			{
				return false;
			}
			this.FindOrAddPath(this.digits, startLine, endLine);
			return true;
		}
		/// <summary>
		/// Widens both bounds by twice their thickness, using height for angles 90 and 270 and
		/// width otherwise. For angles 90 and 360 the added space goes before the original
		/// position, and otherwise after it.
		/// </summary>
		private void ExpandBounds(BarElement first, BarElement last, int angle)
		{
			int firstGrowth;
			int lastGrowth;
			if ((angle == 90 || angle == 270))
			{
				firstGrowth = 2 * first.Height;
				lastGrowth = 2 * last.Height;
				if (angle == 90)
				{
					first.Y -= firstGrowth;
					last.Y -= lastGrowth;
				}
				first.Height += firstGrowth;
				last.Height += lastGrowth;
				return;
			}
			int firstWidthGrowth = 2 * first.Width;
			int lastWidthGrowth = 2 * last.Width;
			if (angle == 360)
			{
				first.X -= firstWidthGrowth;
				last.X -= lastWidthGrowth;
			}
			first.Width += firstWidthGrowth;
			last.Width += lastWidthGrowth;
		}
		private int CheckPattern(int[] runs, int start)
		{
			int total = runs[start];
			for (int i = 1; i < 8; i++)
			{
				total += runs[start + i];
			}
			// Rejects the window if any run reaches a quarter of the total. Each adjacent
			// bar-and-space pair must lie strictly between 7/32 and 11/32 of the total; with a
			// total of 64, each run must be under 16 and each pair between 14 and 22.
			for (int i = 0; i < 8; i++)
			{
				if (runs[start + i] >= total / 4)
				{
					return 0;
				}
			}
			int lowerPair = total * 7 / 32;
			int upperPair = total * 11 / 32;
			for (int i = 0; i < 7; i++)
			{
				int pair = runs[start + i] + runs[start + i + 1];
				if (pair >= upperPair)
				{
					return 0;
				}
				if (pair <= lowerPair)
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

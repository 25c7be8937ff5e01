/*
 * Holds a 256-bin count of gray levels, filled through the histogram field, and derives thresholds
 * from it. ComputeStatistics runs once and caches the number of non-empty levels, the first two of
 * them, the largest count and the mean; later changes to histogram are not picked up. GetMean and
 * GetCandidateThresholds compute the statistics on first use.
 */
using System.Collections;
namespace Barcodes
{
	internal class GrayHistogram
	{
		private bool computed;
		internal long[] histogram;
		private long maxCount;
		private int levelCount;
		private int firstLevel;
		private int secondLevel;
		private int mean;
		public GrayHistogram()
			{
				computed = false;
				histogram = new long[256];
				levelCount = 0;
				firstLevel = 0;
				secondLevel = 0;
				mean = 128;
			}
		internal bool IsComputed()
			{
				return computed;
			}
		/// <summary>
		/// True only when exactly two gray levels occur.
		/// </summary>
		internal bool IsBimodal()
			{
				return computed && levelCount == 2;
			}
		/// <summary>
		/// Levels strictly between the two occurring levels pass unchanged; any other level becomes
		/// their midpoint, so levels 0 and 255 give 127.
		/// </summary>
		internal int ClampToValley(int level)
			{
				if (!this.IsBimodal())
					{
						return level;
					}
				if (level > firstLevel && level < secondLevel)
					{
						return level;
					}
				return (firstLevel + secondLevel) / 2;
			}
		internal void ComputeStatistics()
			{
				if (!computed)
					{
						levelCount = 0;
						maxCount = -1L;
						long weightedSum = 0L;
						long totalCount = 0L;
						for (int i = 0; i < 256; i++)
							{
								if (histogram[i] != 0L)
									{
										levelCount++;
										if (levelCount == 1)
											{
												firstLevel = i;
											}
										if (levelCount == 2)
											{
												secondLevel = i;
											}
										if (histogram[i] > maxCount)
											{
												maxCount = histogram[i];
											}
										weightedSum += i * histogram[i];
										totalCount += histogram[i];
									}
							}
						if (totalCount > 0L)
							{
								mean = (int)(weightedSum / totalCount);
							}
						computed = true;
					}
			}
		internal int GetMean()
			{
				if (!computed)
					{
						this.ComputeStatistics();
					}
				return mean;
			}
		/// <summary>
		/// Candidates are the mean and steps 16 apart moving away from 128. Each is kept only if
		/// some bin in the 16-level band between it and the previous step holds more than 1/1024 of
		/// the largest count. With a mean of 128 that band is empty, so the mean is not added.
		/// </summary>
		internal int[] GetCandidateThresholds()
			{
				if (!computed)
					{
						this.ComputeStatistics();
					}
				ArrayList candidates = new ArrayList();
				long minCount = maxCount / 1024L;
				if (this.HasCountAbove(mean, 128, minCount))
					{
						candidates.Add(mean);
					}
				for (int i = 1; i < 8; i++)
					{
						if (this.HasCountAbove(128 + i * 16, 128 + (i - 1) * 16, minCount))
							{
								candidates.Add(128 + i * 16);
							}
						if (this.HasCountAbove(128 - i * 16, 128 - (i - 1) * 16, minCount))
							{
								candidates.Add(128 - i * 16);
							}
					}
				int[] result = new int[candidates.Count];
				int index = 0;
				foreach (int candidate in candidates)
					{
						result[index++] = candidate;
					}
				return result;
			}
		/// <summary>
		/// Scans the bins after from, up to and including to, in either direction; the from bin
		/// itself is excluded.
		/// </summary>
		private bool HasCountAbove(int to, int from, long limit)
		{
			if (to > from)
			{
				for (int i = from + 1; i <= to; i++)
				{
					if (histogram[i] > limit)
					{
						return true;
					}
				}
			}
			else
			{
				for (int i = from - 1; i >= to; i--)
				{
					if (histogram[i] > limit)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}

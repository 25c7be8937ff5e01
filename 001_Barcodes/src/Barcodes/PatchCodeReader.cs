using System.Collections;

namespace Barcodes
{
	/// <summary>
	/// Decodes Patch codes, the page separators: four bars, two wide and two narrow, with quiet
	/// zones around them. The bar order gives Patch 1, 2, 3, 4, 6 or T.
	/// </summary>
	internal class PatchCodeReader : BarcodeDecoder
	{
		/// <summary>
		/// Bar widths, 1 narrow and 2 wide, in the order of the names "12346T".
		/// </summary>
		private static readonly int[] patterns = new int[] { 2112, 2121, 2211, 1221, 1122, 1212 };

		private ArrayList values = new ArrayList();

		internal PatchCodeReader()
		{
			this.Symbology = 12;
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

		internal override int ComputeIndex(int count)
		{
			return count == 7 ? 1 : -1;
		}

		/// <summary>
		/// A patch is a run of four bars with a quiet zone of at least half its width on each
		/// side. It is both the start and the end line, so the pair traced is its two edges.
		/// </summary>
		internal override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group)
		{
			int best = 32767;
			for (int i = (runs[0] == 0) ? 3 : 1; i + 7 < runCount; i += 2)
			{
				int width = 0;
				for (int j = 0; j < 7; j++)
				{
					width += runs[i + j];
				}
				if ((i == 1 || runs[i - 1] * 2 >= width) && runs[i + 7] * 2 >= width)
				{
					int code = this.MatchPatch(runs, i);
					if (code >= 0)
					{
						this.FindOrAddBlock(x, y, runs, i, 7, angle, code, true, group);
						this.FindOrAddBlock(x, y, runs, i, 7, angle, code, false, group);
						if (width / 7 < best)
						{
							best = width / 7;
						}
					}
				}
			}
			return best;
		}

		internal override void DecodeRow(int count, int[] runs, LineCandidate first, LineCandidate second)
		{
			int code = this.MatchPatch(runs, 0);
			if (code >= 0)
			{
				this.values.Clear();
				this.values.Add(code);
				this.FindOrAddPath(this.values, first, second);
			}
		}

		/// <summary>
		/// The two widest bars must be at least half as wide again as the two narrowest, and no
		/// space wider than the widest bar.
		/// </summary>
		private int MatchPatch(int[] runs, int start)
		{
			int[] sorted = new int[] { runs[start], runs[start + 2], runs[start + 4], runs[start + 6] };
			System.Array.Sort(sorted);
			if (sorted[2] * 2 < sorted[1] * 3)
			{
				return -1;
			}
			int pattern = 0;
			for (int i = 0; i < 7; i++)
			{
				if (i % 2 == 1)
				{
					if (runs[start + i] > sorted[3])
					{
						return -1;
					}
					continue;
				}
				pattern = pattern * 10 + (runs[start + i] >= sorted[2] ? 2 : 1);
			}
			return System.Array.IndexOf(patterns, pattern);
		}

		internal override string Transform(string text)
		{
			return "12346T"[text[0]].ToString();
		}
	}
}

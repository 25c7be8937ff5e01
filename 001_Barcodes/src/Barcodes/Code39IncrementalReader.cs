namespace Barcodes
{
	/// <summary>
	/// Code 39 with the incremental pattern search: walking the row bar by bar, a start or stop
	/// character is found by its own pattern and the character beside it rather than by its
	/// quiet zone, so a mark close to the symbol does not hide it.
	/// </summary>
	internal class Code39IncrementalReader : Code39Reader
	{
		internal Code39IncrementalReader(bool checkSumFlag, bool code39Ex) : base(checkSumFlag, code39Ex)
		{
		}

		internal override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group)
		{
			int best = 32767;
			for (int i = (runs[0] == 0) ? 3 : 1; i + 9 <= runCount; i += 2)
			{
				if (this.MatchCharacter(runs, i, true) != StartStopCode)
				{
					continue;
				}
				int width = 0;
				for (int j = 0; j < 9; j++)
				{
					width += runs[i + j];
				}
				// A start has a character after its gap, a stop one before it.
				bool start = i + 19 <= runCount && runs[i + 9] < width / 3 && this.MatchCharacter(runs, i + 10, true) != -1;
				bool stop = i >= 11 && runs[i - 1] < width / 3 && this.MatchCharacter(runs, i - 10, true) != -1;
				if (start)
				{
					this.FindOrAddBlock(x, y, runs, i, 9, angle, StartStopCode, true, group);
				}
				if (stop)
				{
					this.FindOrAddBlock(x, y, runs, i, 9, angle, StartStopCode, false, group);
				}
				if ((start || stop) && width < best)
				{
					best = width;
				}
			}
			return best;
		}
	}
}

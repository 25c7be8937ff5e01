/*
 * Finds square finder patterns whose five runs follow a 1:1:3:1:1 width pattern and groups them
 * into candidate symbols. ScanGrid drives the work: it scans every image row, then every column,
 * through ScanRow, which slides a five-run window over each run list and records matches as blocks
 * in the inherited block lists. Row and column blocks that overlap and agree in size become pairs,
 * and triples of pairs that form a corner go to TripleSolver. Each candidate it returns is added
 * to the caller's list unless it overlaps one already there. Both block lists are cleared before
 * ScanGrid ends.
 */
using System.Collections;

namespace Barcodes
{
    internal class QrFinderScanner : BarcodeDecoder
    {
        /// <summary>
        /// Image size in pixels; sets how many rows and columns ScanGrid visits and the size of its
        /// scratch arrays.
        /// </summary>
        private int width;

        private int height;

        public QrFinderScanner(int imageWidth, int imageHeight)
        {
            width = imageWidth;
            height = imageHeight;
            Symbology = 21;
        }

        /// <summary>
        /// The overrides below return fixed values and DecodeRow does nothing; detection is done by
        /// ScanRow and ScanGrid.
        /// </summary>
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

        internal override int ComputeIndex(int index)
        {
            return -1;
        }

        internal override string Transform(string text)
        {
            return "";
        }

        /// <summary>
        /// Runs alternate in colour, so the window starts at index 1, or at 3 when the first run is
        /// empty, and moves by two so its first run keeps the same colour. Returns the smallest
        /// total width of any matching window, or 32767 when none matches.
        /// </summary>
        internal override int ScanRow(int x, int y, int count, int[] runs, int angle, int threshold)
        {
            int start = ((runs[0] == 0) ? 3 : 1);
            int sum = runs[start];
            // sum holds the total width of the five runs beginning at start.
            for (int i = 1; i < 5; i++)
            {
                sum += runs[start + i];
            }
            int result = 32767;
            while (start + 5 <= count)
            {
                int limit = sum * 2 / 7;
                // A window is tested only at the first window, at start equal to count - 6, or
                // when a neighbouring run is at least two module widths, which is 2/7 of a
                // seven-module total.
                if (start == 1 || runs[start - 1] >= limit || start == count - 6 || runs[start + 5] >= limit)
                {
                    int match = MatchRatios(runs, start, 5, 7);
                    if (match == 1)
                    {
                        FindOrAddBlock(x, y, runs, start, 5, angle, match, angle == 90, threshold);
                        if (sum < result)
                        {
                            result = sum;
                        }
                    }
                }
                // Drop the two leftmost runs and add the two that enter, so sum keeps covering
                // runs start to start + 4.
                sum -= runs[start] + runs[start + 1];
                start += 2;
                sum += runs[start + 3] + runs[start + 4];
            }
            return result;
        }

        internal override void DecodeRow(int value, int[] values, LineCandidate first, LineCandidate second)
        {
        }

        /// <summary>
        /// Steps run in this order: rows, an optional re-scan with an adjusted threshold, the row
        /// filter, columns, column filter and matching, then the triple search. The column pass
        /// depends on the row index that the row filter builds.
        /// </summary>
        internal void ScanGrid(Tracer tracer, int threshold, ArrayList results, GrayHistogram histogram)
        {
            // The run buffer holds at least 100 entries and grows to width + height for larger
            // images; the pixel buffer fits the longer side.
            int[] runs = new int[(width + height > 100) ? (width + height) : 100];
            int[] buffer = new int[System.Math.Max(width, height)];
            for (int i = 0; i < height; i++)
            {
                int length = tracer.BuildRuns(0, i, runs, threshold, 90, buffer);
                ScanRow(0, i, length, runs, 90, threshold);
                RemoveStaleCandidates(i, true);
                // Above 100000 row blocks the scan gives up, clearing both lists and adding
                // nothing to results.
                if (GetPrimaryBlocks().Count > 100000)
                {
                    SecondaryBlocks.Clear();
                    PrimaryBlocks.Clear();
                    return;
                }
            }
            // Runs only when the histogram has not been computed yet. If it is bimodal and
            // ClampToValley moves the threshold, every row is scanned again with the new value,
            // adding to the blocks already found.
            if (!histogram.IsComputed())
            {
                histogram.ComputeStatistics();
                if (histogram.IsBimodal() && histogram.ClampToValley(threshold) != threshold)
                {
                    threshold = histogram.ClampToValley(threshold);
                    for (int j = 0; j < height; j++)
                    {
                        int length = tracer.BuildRuns(0, j, runs, threshold, 90, buffer);
                        ScanRow(0, j, length, runs, 90, threshold);
                        RemoveStaleCandidates(j, true);
                    }
                }
            }
            ArrayList[] rowLines = new ArrayList[height];
            ArrayList kept = new ArrayList();
            foreach (LineCandidate line in PrimaryBlocks)
            {
                ArrayList segments = line.GetSegments();
                int segmentCount = segments != null ? segments.Count : 0;
                int size = line.GetSize();
                // A block is kept when its segment count lies between size/7 and 5*size/7; for
                // size 70 that is 10 to 50 segments. Rejected blocks are cleared.
                if (segmentCount >= size / 7 && segmentCount <= size * 5 / 7)
                {
                    kept.Add(line);
                    BarElement run = line.GetMergedRun();
                    // rowLines maps each image row covered by the block's merged run to the blocks
                    // spanning it, so the column pass finds nearby row blocks without scanning
                    // them all.
                    for (int k = run.Y; k < run.Y + run.Height; k++)
                    {
                        if (rowLines[k] == null)
                        {
                            rowLines[k] = new ArrayList();
                        }
                        rowLines[k].Add(line);
                    }
                }
                else
                {
                    line.ClearAll();
                }
            }
            PrimaryBlocks = kept;
            // Each column is scanned from its top with angle 180.
            for (int l = 0; l < width; l++)
            {
                int length = tracer.BuildRuns(l, 0, runs, threshold, 180, buffer);
                ScanRow(l, 0, length, runs, 180, threshold);
                RemoveStaleCandidates(l, false);
            }
            kept = new ArrayList();
            foreach (LineCandidate column in GetSecondaryBlocks())
            {
                ArrayList columnSegments = column.GetSegments();
                int columnSegmentCount = columnSegments != null ? columnSegments.Count : 0;
                int columnSize = column.GetSize();
                if (columnSegmentCount >= columnSize / 7 && columnSegmentCount <= columnSize * 5 / 7)
                {
                    // seen keeps a row block that spans several rows of this column's run from
                    // being tested more than once.
                    ArrayList seen = new ArrayList();
                    BarElement columnRun = column.GetMergedRun();
                    for (int m = columnRun.Y; m < columnRun.Y + columnRun.Height; m++)
                    {
                        if (rowLines[m] == null)
                        {
                            continue;
                        }
                        foreach (LineCandidate rowLine in rowLines[m])
                        {
                            if (seen.Contains(rowLine))
                            {
                                continue;
                            }
                            seen.Add(rowLine);
                            BarElement rowRun = rowLine.GetMergedRun();
                            int rowSize = rowLine.GetSize();
                            // Sizes must differ by less than an eighth of their sum, and the
                            // merged runs must intersect. Sizes 70 and 77 differ by 7, which is
                            // below 147/8 = 18.
                            if (System.Math.Abs(rowSize - columnSize) >= (rowSize + columnSize) / 8 || !rowRun.IntersectsWith(columnRun))
                            {
                                continue;
                            }
                            BarElement overlap = rowRun.Intersect(columnRun);
                            // Each run's area must be under six times their overlap, so a thin or
                            // offset crossing is rejected.
                            int areaLimit = overlap.Width * overlap.Height * 6;
                            if (columnRun.Width * columnRun.Height >= areaLimit || rowRun.Width * rowRun.Height >= areaLimit)
                            {
                                continue;
                            }
                            column.AddChild(rowLine);
                            if (!kept.Contains(column))
                            {
                                kept.Add(column);
                            }
                        }
                    }
                }
                else
                {
                    column.ClearAll();
                }
            }
            SecondaryBlocks = kept;
            ArrayList pairs = new ArrayList();
            foreach (LineCandidate parent in SecondaryBlocks)
            {
                ArrayList children = parent.GetChildren();
                foreach (object child in children)
                {
                    // Each pair joins one row block with the column block it was attached to as a
                    // child.
                    pairs.Add(new ScanPair((LineCandidate)child, parent));
                }
            }
            int pairCount = pairs.Count;
            // Three pairs are needed to form a corner, so with fewer the scan ends and nothing is
            // added.
            if (pairCount < 3)
            {
                SecondaryBlocks.Clear();
                PrimaryBlocks.Clear();
                return;
            }
            for (int first = 0; first < pairCount; first++)
            {
                ScanPair pair1 = (ScanPair)pairs[first];
                if (pair1.IsUsed())
                {
                    continue;
                }
                for (int second = 0; second < pairCount; second++)
                {
                    if (second == first)
                    {
                        continue;
                    }
                    ScanPair pair2 = (ScanPair)pairs[second];
                    // Above 64 pairs, CanPairWith prunes the second pair before the cubic third
                    // loop runs.
                    if (pair2.IsUsed() || (pairCount > 64 && !pair1.CanPairWith(pair2, pairs)))
                    {
                        continue;
                    }
                    for (int third = 0; third < pairCount; third++)
                    {
                        if (third == first || third == second)
                        {
                            continue;
                        }
                        ScanPair pair3 = (ScanPair)pairs[third];
                        if (pair3.IsUsed() || pair1.MatchesCorner(pair2, pair3) != 1)
                        {
                            continue;
                        }
                        // Pairs are marked used only after Read returns. An exception from solving
                        // or reading skips this triple and leaves its pairs free for other
                        // combinations.
                        try
                        {
                            TripleSolver solver = new TripleSolver(tracer, threshold, pair1, pair2, pair3);
                            Candidate candidate = solver.Read();
                            BarElement area = candidate.GetBounds();
                            bool isNew = true;
                            pair1.MarkUsed();
                            pair2.MarkUsed();
                            pair3.MarkUsed();
                            // A candidate whose bounds intersect any result already in the
                            // caller's list is dropped, though its pairs stay used.
                            foreach (object existing in results)
                            {
                                BarElement existingArea = ((Candidate)existing).GetBounds();
                                if (existingArea.IntersectsWith(area))
                                {
                                    isNew = false;
                                    break;
                                }
                            }
                            if (isNew)
                            {
                                results.Add(candidate);
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
            // Clearing both lists leaves them empty for the next ScanGrid call.
            SecondaryBlocks.Clear();
            PrimaryBlocks.Clear();
        }

        /// <summary>
        /// Returns 1 when the five runs fit a 1:1:3:1:1 pattern, otherwise -1. The middle run must
        /// be strictly wider than the first two, no narrower than the last two, and between 2/7 and
        /// 4/7 of the total; the others must lie between 1/14 and 2/7. Example: runs 2,2,6,2,2
        /// total 14, so upper is 4 and lower is 1; 6 lies in 4 to 8 and each 2 lies in 1 to 4,
        /// giving 1.
        /// </summary>
        private int MatchRatios(int[] runs, int start, int count, int modules)
        {
            int total = 0;
            int[] widths = new int[9];
            for (int i = 0; i < 5; i++)
            {
                widths[i] = runs[start + i];
                total += runs[start + i];
            }
            // Entries past the fifth stay zero, so only the five runs can be widest.
            int widest = 0;
            for (int pass = 0; pass < 4; pass++)
            {
                for (int j = 1; j < 9; j++)
                {
                    if (widths[j] > widths[widest])
                    {
                        widest = j;
                    }
                }
            }
            if (widest != 2)
            {
                return -1;
            }
            int upper = total * 2 / 7;
            int lower = total / 14;
            if (widths[0] <= upper && widths[0] >= lower)
            {
                if (widths[1] <= upper && widths[1] >= lower)
                {
                    if (widths[2] >= upper && widths[2] <= upper * 2)
                    {
                        if (widths[3] <= upper && widths[3] >= lower)
                        {
                            if (widths[4] <= upper && widths[4] >= lower)
                            {
                                return 1;
                            }
                            return -1;
                        }
                        return -1;
                    }
                    return -1;
                }
                return -1;
            }
            return -1;
        }
    }
}

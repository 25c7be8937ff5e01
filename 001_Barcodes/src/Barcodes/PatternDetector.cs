/*
 * Finds and decodes two-dimensional symbols in a grayscale image by searching from coarse to fine.
 * The image is first sampled into a grid of cells, each holding the share of light samples at or
 * above the threshold. Cells are scored for mixed dark and light texture at several window sizes.
 * DetectPattern then repeatedly takes the highest-scoring cell and grows it into a block. It
 * estimates the block's orientation from edge histograms and measures its four extents from
 * rotated projections of dark pixels. From these it builds a quadrilateral, turns it into a bit
 * matrix, and passes that to MatrixDecoder. Decoded text is appended as a Candidate to the
 * caller's list. The constructor also writes MatrixDecoder's static trig tables, so it must run
 * before any decoder that reads them.
 */
using System;
using System.Collections;

namespace Barcodes
{
	internal class PatternDetector : BarcodeDecoder
	{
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

		internal override int ScanRow(int x, int y, int step, int[] values, int start, int end)
		{
			return -1;
		}

		internal override void DecodeRow(int count, int[] positions, LineCandidate first, LineCandidate second)
		{
		}

		/// <summary>
		/// Builds the shared trig tables and picks the grid cell size: twice scanInterval when that
		/// exceeds 10, otherwise 20 pixels, and 10 pixels when both image sides are under 300.
		/// </summary>
		public PatternDetector(int imageWidth, int imageHeight, int scanInterval)
		{
			this.sinTable = new double[200];
			this.cosTable = new double[200];
			this.tanTable = new double[200];
			for (int i = 0; i < 200; i++)
			{
				// Index i stands for i·π/100, so the 200 entries run from 0 to just under 2π.
				// Indices 0–99 cover a half turn, and adding 100 gives the opposite direction.
				// Adding 50 gives the perpendicular.
				double angle = Math.PI * i / AngleSteps;
				this.sinTable[i] = Math.Sin(angle);
				this.cosTable[i] = Math.Cos(angle);
				this.tanTable[i] = Math.Tan(angle);
			}
			// These static fields are overwritten by every new detector, so all MatrixDecoder code
			// sees the tables of the detector created most recently.
			MatrixDecoder.SinTable = this.sinTable;
			MatrixDecoder.CosTable = this.cosTable;
			MatrixDecoder.TanTable = this.tanTable;
			this.imageWidth = imageWidth;
			this.imageHeight = imageHeight;
			this.cellWidth = ((scanInterval > 10) ? (scanInterval * 2) : 20);
			this.cellHeight = this.cellWidth;
			if (imageWidth < 300 && imageHeight < 300)
			{
				this.cellWidth = 10;
				this.cellHeight = 10;
			}
			this.Symbology = 20;
		}

		/// <summary>
		/// Appends each decoded Candidate to results and returns nothing. It returns at once when
		/// the image is smaller than one cell in either direction.
		/// </summary>
		internal void DetectPattern(Tracer tracer, int threshold, ArrayList results, GrayHistogram histogram)
		{
			if (this.imageWidth < this.cellWidth || this.imageHeight < this.cellHeight)
			{
				return;
			}
			// The partial last row or column is kept only when at least 2 pixels remain.
			// SampleCells stops at imageHeight−1 and imageWidth−1, so a row starting on the last
			// pixel line would get zero samples and divide by zero. Example: height 305, cell 20
			// gives 15 rows plus one (remainder 5), so the last row starts at 300.
			int rows = this.imageHeight / this.cellHeight;
			if (this.imageHeight % this.cellHeight > 1)
			{
				rows++;
			}
			int columns = this.imageWidth / this.cellWidth;
			if (this.imageWidth % this.cellWidth > 1)
			{
				columns++;
			}
			int[][] cells = new int[rows][];
			for (int i = 0; i < rows; i++)
			{
				cells[i] = new int[columns];
			}
			// The threshold may come back changed when the grey histogram is bimodal. The changed
			// value is the one used for every later pixel test.
			threshold = this.SampleCellsWithThreshold(tracer, threshold, rows, columns, cells, histogram);
			int[][] contrast = new int[rows][];
			for (int i = 0; i < rows; i++)
			{
				contrast[i] = new int[columns];
			}
			// Windows from 1×1 up to 10×10 cells are scored, capped by the smaller grid side so
			// that every window fits in the grid.
			int maxWindow = Math.Min(columns, rows);
			if (maxWindow > 10)
			{
				maxWindow = 10;
			}
			for (int i = 1; i <= maxWindow; i++)
			{
				this.AccumulateContrast(cells, i, contrast);
			}
			BarElement imageBounds = new BarElement(0, 0, this.imageWidth, this.imageHeight);
			ArrayList foundRegions = new ArrayList();
			ArrayList visitedBlocks = new ArrayList();
			// Each pass zeroes contrast at the chosen peak (end of the loop), so the loop ends
			// once every scored cell has been consumed.
			while (true)
			{
				ImagePoint peak = this.FindMaximum(contrast);
				int column = peak.X;
				int row = peak.Y;
				// FindMaximum returns (0,0) when nothing is positive, so a zero value there means
				// no scored cell is left.
				if (contrast[row][column] == 0)
				{
					break;
				}
				// A null block is rejected but the search goes on. A 0×0 block means its level
				// fell below 64, and that ends the whole search.
				BarElement block = this.GrowBlock(column, row, cells, histogram);
				if (block != null)
				{
					if (block.Width == 0 && block.Height == 0)
					{
						break;
					}
					// Blocks already examined are skipped, so a peak that grows into the same
					// block twice is not decoded twice.
					bool visited = false;
					foreach (BarElement previous in visitedBlocks)
					{
						if (previous.SameAs(block))
						{
							visited = true;
							break;
						}
					}
					if (!visited)
					{
						visitedBlocks.Add(block);
						// Block coordinates are in cells and are converted to pixels here.
						// Clipping matters because the padded block can reach past the image's
						// right or bottom edge.
						BarElement area = new BarElement(block.X * this.cellWidth, block.Y * this.cellHeight, block.Width * this.cellWidth, block.Height * this.cellHeight);
						area = area.Intersect(imageBounds);
						ImagePoint center = new ImagePoint(area.X + area.Width / 2, area.Y + area.Height / 2);
						int angle = this.EstimateAngle(tracer, threshold, area, center);
						int[][] projection = this.BuildProjection(tracer, threshold, angle, area, center);
						MatrixDecoder decoder = null;
						PolygonRegion region = null;
						BarElement cell = null;
						// Tries edge cutoffs of mean/2 and then mean/3 in FindEdgeDistance. The
						// second, lower cutoff can place edges further out when the first attempt
						// fails to decode.
						for (int i = 2; i < 4; i++)
						{
							decoder = null;
							region = null;
							cell = null;
							int[] edges = new int[4];
							// Side k of the projection gives edges[k]: 0 and 2 lie along the angle
							// in the positive and negative directions, and 1 and 3 lie along the
							// perpendicular.
							for (int side = 0; side < 4; side++)
							{
								edges[side] = this.FindEdgeDistance(projection[side], i);
							}
							// cutOff is set when dark pixels exist beyond a found edge. The
							// projection is then redone using only the pixels inside the first
							// polygon, so clutter outside the rectangular area cannot drag the
							// edges outward.
							bool cutOff = false;
							for (int side = 0; side < 4; side++)
							{
								for (int k = edges[side]; k < projection[side].Length; k++)
								{
									int value = projection[side][k];
									if (value > 0)
									{
										cutOff = true;
										break;
									}
								}
								if (cutOff)
								{
									break;
								}
							}
							region = this.BuildRegion(center, angle, edges);
							if (cutOff)
							{
								int[][] refined = this.BuildProjection(tracer, threshold, angle, region, center);
								for (int side = 0; side < 4; side++)
								{
									edges[side] = this.FindEdgeDistance(refined[side], i);
								}
								region = this.BuildRegion(center, angle, edges);
							}
							// Cells touched by the polygon get no more peaks, whether or not
							// decoding succeeds.
							cell = new BarElement(0, 0, this.cellWidth, this.cellHeight);
							for (int gx = 0; gx < columns; gx++)
							{
								for (int gy = 0; gy < rows; gy++)
								{
									cell.X = gx * this.cellWidth;
									cell.Y = gy * this.cellHeight;
									if (region.IntersectsBox(cell))
									{
										contrast[gy][gx] = 0;
									}
								}
							}
							// These are the polygon's full extents along the angle and across it.
							// Both must be at least 10 pixels.
							int extentX = edges[0] + edges[2];
							int extentY = edges[1] + edges[3];
							if (extentX >= 10 && extentY >= 10)
							{
								// Accepts near-square shapes (ratio up to 1.3) and elongated ones
								// (ratio 1.7 to 4.8). Example: extents 40 and 100 give 2.5, which
								// is accepted, while 40 and 60 give 1.5, which is rejected.
								double ratio = (double)Math.Max(extentX, extentY) / Math.Min(extentX, extentY);
								if (ratio <= 1.3 || (ratio >= 1.7 && ratio <= 4.8))
								{
									// A polygon that overlaps an already decoded region is
									// dropped, so the same symbol is not decoded twice.
									foreach (PointSet found in foundRegions)
									{
										if (this.RegionsOverlap(found, region))
										{
											region = null;
											break;
										}
									}
									if (region != null)
									{
										region.GetBoundingBox();
										// A decoder is kept only when TryDecode succeeds and
										// yields non-empty text. Otherwise it is cleared and the
										// next cutoff is tried.
										decoder = this.CreateDecoder(tracer, threshold, region);
										if (decoder != null && (!decoder.TryDecode() || decoder.DecodedText.Length == 0))
										{
											decoder.Clear();
											decoder = null;
										}
									}
								}
							}
							if (decoder != null)
							{
								break;
							}
						}
						if (decoder != null)
						{
							// The candidate is added only if its bounds miss every existing
							// result, including results already in the list before this call.
							Candidate candidate = new Candidate(decoder.DecodedText, region, decoder.Rotation, 5, threshold);
							BarElement candidateBox = candidate.GetBounds();
							bool isNew = true;
							foreach (Candidate existing in results)
							{
								BarElement existingBox = existing.GetBounds();
								if (existingBox.IntersectsWith(candidateBox))
								{
									isNew = false;
									break;
								}
							}
							if (isNew)
							{
								results.Add(candidate);
								foundRegions.Add(region);
								// Zeroing the cells under the decoded polygon lowers their level,
								// so later GrowBlock calls see them as dark rather than as mixed
								// texture.
								for (int gx = 0; gx < columns; gx++)
								{
									for (int gy = 0; gy < rows; gy++)
									{
										cell.X = gx * this.cellWidth;
										cell.Y = gy * this.cellHeight;
										if (region.IntersectsBox(cell))
										{
											cells[gy][gx] = 0;
										}
									}
								}
								decoder.Clear();
								decoder = null;
							}
						}
					}
				}
				// Always consumes the peak cell, even when growth failed or the block was a
				// duplicate, so the loop is guaranteed to advance.
				contrast[row][column] = 0;
			}
		}

		/// <summary>
		/// Returns an angle index from 0 to 49, that is 0 up to just under 90 degrees. A quarter
		/// turn is enough because the four projection sides cover the other orientations.
		/// </summary>
		private int EstimateAngle(Tracer tracer, int threshold, BarElement area, ImagePoint center)
		{
			int[][][] histograms = this.BuildEdgeHistogram(tracer, threshold, area, center);
			return this.FindDominantAngle(histograms, area);
		}

		/// <summary>
		/// Scores each direction by the height of its tallest distance bin on each side. At the
		/// true orientation, edges that run in parallel line up at equal distances and form tall
		/// peaks.
		/// </summary>
		private int FindDominantAngle(int[][][] histograms, BarElement area)
		{
			int angleCount = histograms[0].Length;
			int[] peaks = new int[angleCount];
			for (int i = 0; i < angleCount; i++)
			{
				for (int side = 0; side < 4; side++)
				{
					int max = 0;
					for (int k = 0; k < histograms[side][0].Length; k++)
					{
						if (histograms[side][i][k] > max)
						{
							max = histograms[side][i][k];
						}
					}
					peaks[i] += max;
				}
			}
			int best = 0;
			int bestScore = 0;
			// Folds the 200 direction indices into 50 by adding the four directions 90 degrees
			// apart (offsets of 50, 100 and 150), since a rectangle's edges repeat every quarter
			// turn.
			int[] sums = new int[angleCount / 4];
			for (int i = 0; i < angleCount / 4; i++)
			{
				sums[i] = peaks[i] + peaks[i + angleCount / 4] + peaks[i + angleCount / 2] + peaks[i + 3 * angleCount / 4];
			}
			// The comparison is strict, so ties keep the smaller index. An all-zero histogram
			// returns 0.
			for (int i = 0; i < angleCount / 4; i++)
			{
				if (sums[i] > bestScore)
				{
					bestScore = sums[best = i];
				}
			}
			return best;
		}

		/// <summary>
		/// The bounding-box test gives a cheap rejection. After it, the regions count as
		/// overlapping when any vertex of either one lies inside the other.
		/// </summary>
		private bool RegionsOverlap(PointSet first, PointSet second)
		{
			if (!first.GetBoundingBox().IntersectsWith(second.GetBoundingBox()))
			{
				return false;
			}
			for (int i = 0; i < first.Count; i++)
			{
				if (second.Accepts(first.XCoords[i], first.YCoords[i]))
				{
					return true;
				}
			}
			for (int i = 0; i < second.Count; i++)
			{
				if (first.Accepts(second.XCoords[i], second.YCoords[i]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns how many distance bins from the center the dark-pixel profile keeps before it
		/// fades. Example: profile [10,10,10,10,0,0] with divisor 2 scans to the end (mean 40/5 =
		/// 8), then walks back past bins no higher than 4 and returns 4.
		/// </summary>
		private int FindEdgeDistance(int[] profile, int divisor)
		{
			int total = profile[0];
			int i;
			for (i = 1; i < profile.Length; i++)
			{
				int value = profile[i];
				// The scan stops at the first bin that is at most 1/25 of the running mean of the
				// bins before it, and the following bin must also be below that, unless this bin
				// is the last. This keeps a single-bin gap from ending the profile early.
				if (value <= total / i / 25 && (i >= profile.Length - 1 || profile[i + 1] < total / i / 25))
				{
					break;
				}
				total += value;
			}
			// Once divided, total is the mean of bins 0..i−1. When no break happens, i equals the
			// profile length.
			total /= i;
			// Walks inward from the stopping bin past every bin no higher than mean/divisor. The
			// result is one past the outermost bin above that cutoff.
			while (--i >= 0 && profile[i] <= total / divisor)
			{
			}
			return i + 1;
		}

		/// <summary>
		/// Each corner is the center plus one extent along the angle and one across it. Corner 0
		/// uses edges 0 and 1, corner 1 uses edges 1 and 2, corner 2 uses edges 2 and 3, and corner
		/// 3 uses edges 3 and 0, rotated by the table angle. The perpendicular is angle+50, so the
		/// angle must stay below 150.
		/// </summary>
		private PolygonRegion BuildRegion(ImagePoint center, int angle, int[] edges)
		{
			int[] xs = new int[4];
			int[] ys = new int[4];
			double cos = this.cosTable[angle];
			double sin = this.sinTable[angle];
			double offset = edges[0] * cos - edges[1] * sin;
			// Rounds away from zero so that corners never move inward of the measured extents.
			// Example: 3.2 becomes 4 and −3.2 becomes −4.
			int rounded = (offset < 0.0) ? ((int)Math.Floor(offset)) : ((int)Math.Ceiling(offset));
			xs[0] = center.X + rounded;
			offset = edges[0] * sin + edges[1] * cos;
			rounded = ((offset < 0.0) ? ((int)Math.Floor(offset)) : ((int)Math.Ceiling(offset)));
			ys[0] = center.Y + rounded;
			offset = -(double)edges[1] * sin - edges[2] * cos;
			rounded = ((offset < 0.0) ? ((int)Math.Floor(offset)) : ((int)Math.Ceiling(offset)));
			xs[1] = center.X + rounded;
			offset = edges[1] * cos - edges[2] * sin;
			rounded = ((offset < 0.0) ? ((int)Math.Floor(offset)) : ((int)Math.Ceiling(offset)));
			ys[1] = center.Y + rounded;
			offset = -(double)edges[2] * cos + edges[3] * sin;
			rounded = ((offset < 0.0) ? ((int)Math.Floor(offset)) : ((int)Math.Ceiling(offset)));
			xs[2] = center.X + rounded;
			offset = -(double)edges[2] * sin - edges[3] * cos;
			rounded = ((offset < 0.0) ? ((int)Math.Floor(offset)) : ((int)Math.Ceiling(offset)));
			ys[2] = center.Y + rounded;
			offset = edges[3] * sin + edges[0] * cos;
			rounded = ((offset < 0.0) ? ((int)Math.Floor(offset)) : ((int)Math.Ceiling(offset)));
			xs[3] = center.X + rounded;
			offset = -(double)edges[3] * cos + edges[0] * sin;
			rounded = ((offset < 0.0) ? ((int)Math.Floor(offset)) : ((int)Math.Ceiling(offset)));
			ys[3] = center.Y + rounded;
			return new PolygonRegion(xs, ys, 4);
		}

		/// <summary>
		/// When this pass fills the histogram and finds it bimodal with a different valley
		/// threshold, the cells are reset and sampled again with that threshold.
		/// </summary>
		private int SampleCellsWithThreshold(Tracer tracer, int threshold, int rows, int columns, int[][] cells, GrayHistogram histogram)
		{
			threshold = this.SampleCells(tracer, threshold, rows, columns, cells, histogram);
			if (!histogram.IsComputed())
			{
				histogram.ComputeStatistics();
				if (histogram.IsBimodal() && histogram.ClampToValley(threshold) != threshold)
				{
					threshold = histogram.ClampToValley(threshold);
					// SampleCells accumulates into cells with +=, so the grid must be zeroed
					// before it is sampled again.
					for (int i = 0; i < rows; i++)
					{
						for (int j = 0; j < columns; j++)
						{
							cells[i][j] = 0;
						}
					}
					threshold = this.SampleCells(tracer, threshold, rows, columns, cells, histogram);
				}
			}
			return threshold;
		}

		/// <summary>
		/// Fills each cell with the mean over samples of 255 for light and 0 for dark, giving
		/// 0..255. Example: a 20×20 cell sampled every 3 pixels has 7×7 = 49 samples, and 20 light
		/// samples give 20·255/49 = 104.
		/// </summary>
		private int SampleCells(Tracer tracer, int threshold, int rows, int columns, int[][] cells, GrayHistogram histogram)
		{
			int x = 0;
			bool computed = histogram.IsComputed();
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < columns; j++)
				{
					int samples = 0;
					int y = 0;
					for (int k = 0; k < this.cellHeight; k += SampleStep)
					{
						if (k == 0)
						{
							y = i * this.cellHeight;
						}
						else
						{
							y += SampleStep;
						}
						// The last pixel row and column are never sampled.
						if (y >= this.imageHeight - 1)
						{
							break;
						}
						for (int l = 0; l < this.cellWidth; l += SampleStep)
						{
							if (l == 0)
							{
								x = j * this.cellWidth;
							}
							else
							{
								x += SampleStep;
							}
							if (x >= this.imageWidth - 1)
							{
								break;
							}
							samples++;
							int pixel = tracer.GetPixel(x, y);
							// Each sampled pixel value is counted into the histogram only while
							// the histogram is not yet computed.
							if (!computed)
							{
								histogram.histogram[pixel]++;
							}
							if (pixel >= threshold)
							{
								cells[i][j] += 255;
							}
						}
					}
					cells[i][j] /= samples;
				}
			}
			return threshold;
		}

		/// <summary>
		/// Slides a window of windowSize×windowSize cells over the grid and splits it into four
		/// quadrants at windowSize/2. If any quadrant averages below 50 or above 205, the window
		/// adds nothing. Otherwise every cell in it gains a share of the window's folded level.
		/// </summary>
		private void AccumulateContrast(int[][] cells, int windowSize, int[][] contrast)
		{
			int rows = cells.Length;
			int columns = cells[0].Length;
			int[][] levels = new int[rows - windowSize + 1][];
			for (int i = 0; i < rows - windowSize + 1; i++)
			{
				levels[i] = new int[columns - windowSize + 1];
			}
			int[] sums = new int[4];
			int[] counts = new int[4];
			int area = windowSize * windowSize;
			int half = windowSize / 2;
			for (int i = 0; i <= rows - windowSize; i++)
			{
				for (int j = 0; j <= columns - windowSize; j++)
				{
					for (int k = 0; k < 4; k++)
					{
						sums[k] = (counts[k] = 0);
					}
					for (int l = 0; l < half; l++)
					{
						for (int k = 0; k < half; k++)
						{
							sums[0] += cells[i + l][j + k];
							counts[0]++;
						}
						for (int k = half; k < windowSize; k++)
						{
							sums[1] += cells[i + l][j + k];
							counts[1]++;
						}
					}
					for (int l = half; l < windowSize; l++)
					{
						for (int k = 0; k < windowSize / 2; k++)
						{
							sums[2] += cells[i + l][j + k];
							counts[2]++;
						}
						for (int k = half; k < windowSize; k++)
						{
							sums[3] += cells[i + l][j + k];
							counts[3]++;
						}
					}
					bool uniform = false;
					for (int l = 0; l < 4; l++)
					{
						// With windowSize 1, half is 0 and only quadrant 3 holds the cell. The
						// empty quadrants are skipped to avoid dividing by zero.
						if (windowSize != 1 || counts[l] != 0)
						{
							int average = sums[l] / counts[l];
							if (average < 50 || average > 205)
							{
								uniform = true;
								break;
							}
							levels[i][j] += sums[l];
						}
					}
					if (!uniform)
					{
						// The mean over the window is folded so that it peaks at 127 when dark and
						// light are balanced. Example: a 2×2 window of cells at 128 gives mean
						// 128, which folds to 127, and each of the 4 cells gains 127/4 = 31.
						levels[i][j] /= area;
						if (levels[i][j] > 127)
						{
							levels[i][j] = 255 - levels[i][j];
						}
						int share = levels[i][j] / area;
						for (int l = 0; l < windowSize; l++)
						{
							for (int k = 0; k < windowSize; k++)
							{
								contrast[i + l][j + k] += share;
							}
						}
					}
					else
					{
						levels[i][j] = 0;
					}
				}
			}
		}

		/// <summary>
		/// Scans in row-major order with a strict comparison, so the first maximum wins. When no
		/// value is positive it returns (0,0).
		/// </summary>
		private ImagePoint FindMaximum(int[][] values)
		{
			int columns = values[0].Length;
			int rows = values.Length;
			int max = 0;
			int bestColumn = 0;
			int bestRow = 0;
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < columns; j++)
				{
					if (values[i][j] > max)
					{
						bestRow = i;
						bestColumn = j;
						max = values[i][j];
					}
				}
			}
			return new ImagePoint(bestColumn, bestRow);
		}

		/// <summary>
		/// Grows a cell rectangle from the peak one cell at a time. Each step extends toward the
		/// side whose adjacent strip has the highest folded level, as long as that level is at
		/// least MinContrast. Returns the block padded by one cell where the grid allows, null when
		/// the block's level is too low for its size, or 0×0 when the level is below 64.
		/// </summary>
		private BarElement GrowBlock(int column, int row, int[][] cells, GrayHistogram histogram)
		{
			int rows = cells.Length;
			int columns = cells[0].Length;
			int width = 1;
			int height = 1;
			int level;
			while (true)
			{
				level = 0;
				for (int y = row; y < row + height; y++)
				{
					for (int x = column; x < column + width; x++)
					{
						level += cells[y][x];
					}
				}
				level /= height * width;
				if (level > 127)
				{
					level = 255 - level;
				}
				// Neighbour indices: 0 is the strip on the right, 1 below, 2 on the left, 3 above.
				// A strip outside the grid stays 0 and is never chosen.
				int[] neighbours = new int[4];
				for (int x = column; x < column + width; x++)
				{
					if (row > 0)
					{
						neighbours[3] += cells[row - 1][x];
					}
					if (row + height < rows)
					{
						neighbours[1] += cells[row + height][x];
					}
				}
				neighbours[3] /= width;
				neighbours[1] /= width;
				for (int y = row; y < row + height; y++)
				{
					if (column > 0)
					{
						neighbours[2] += cells[y][column - 1];
					}
					if (column + width < columns)
					{
						neighbours[0] += cells[y][column + width];
					}
				}
				neighbours[2] /= height;
				neighbours[0] /= height;
				for (int i = 0; i < 4; i++)
				{
					if (neighbours[i] > 127)
					{
						neighbours[i] = 255 - neighbours[i];
					}
				}
				// Ties go to the lower index. When every neighbour is 0, direction stays −1 and
				// growth stops.
				int best = 0;
				int direction = -1;
				for (int i = 0; i < 4; i++)
				{
					if (neighbours[i] > best)
					{
						best = neighbours[direction = i];
					}
				}
				if (direction == -1 || neighbours[direction] < MinContrast)
				{
					break;
				}
				switch (direction)
				{
				case 0:
					width++;
					break;
				case 1:
					height++;
					break;
				case 2:
					column--;
					width++;
					break;
				case 3:
					row--;
					height++;
					break;
				}
			}
			// level here belongs to the final block, because it is computed before the stop test
			// in each iteration.
			if (level < 64)
			{
				return new BarElement(0, 0, 0, 0);
			}
			// Larger blocks must show more balanced texture. Blocks over 10×10 need 100 with a
			// bimodal histogram and 90 without, blocks over 5×5 need 85, and smaller ones need 80.
			// Example: a 12×12 block at level 95 passes only when the histogram is not bimodal.
			if (width > 5 && height > 5)
			{
				if (width > 10 && height > 10)
				{
					if (histogram.IsBimodal())
					{
						if (level < 100)
						{
							return null;
						}
					}
					else if (level < 90)
					{
						return null;
					}
				}
				else if (level < 85)
				{
					return null;
				}
			}
			else if (level < 80)
			{
				return null;
			}
			if (column > 0)
			{
				column--;
				width++;
			}
			if (row > 0)
			{
				row--;
				height++;
			}
			if (column + width < columns)
			{
				width++;
			}
			if (row + height < rows)
			{
				height++;
			}
			return new BarElement(column, row, width, height);
		}

		/// <summary>
		/// For each corner, builds a small quadrilateral at that corner, scaled to 1/divisor of the
		/// way toward the other three corners. It splits this into two halves, each along one side
		/// meeting at the corner, and moves the corner by the sum of the edge offsets measured in
		/// the two halves.
		/// </summary>
		private PointSet RefineCorners(Tracer tracer, int threshold, PointSet corners, int size)
		{
			int[] xs = new int[4];
			int[] ys = new int[4];
			for (int i = 0; i < 4; i++)
			{
				// Example: a longest side of 500 gives divisor 5, so the patch reaches one fifth
				// of the way toward each neighbouring corner. Below 300 it reaches one third.
				int divisor;
				if (size < 300)
				{
					divisor = 3;
				}
				else
				{
					divisor = size / 100;
				}
				int[] sideX = new int[4];
				int[] firstX = new int[4];
				int[] secondX = new int[4];
				int[] sideY = new int[4];
				int[] firstY = new int[4];
				int[] secondY = new int[4];
				// next, opposite and previous step cyclically through corners 0..3 starting after
				// i.
				int next = (i != 3) ? (i + 1) : 0;
				int opposite = (next != 3) ? (next + 1) : 0;
				int previous = (opposite != 3) ? (opposite + 1) : 0;
				sideX[0] = corners.XCoords[i];
				sideX[1] = corners.XCoords[i] + (corners.XCoords[next] - corners.XCoords[i]) / divisor;
				sideX[2] = corners.XCoords[i] + (corners.XCoords[opposite] - corners.XCoords[i]) / divisor;
				sideX[3] = corners.XCoords[i] + (corners.XCoords[previous] - corners.XCoords[i]) / divisor;
				sideY[0] = corners.YCoords[i];
				sideY[1] = corners.YCoords[i] + (corners.YCoords[next] - corners.YCoords[i]) / divisor;
				sideY[2] = corners.YCoords[i] + (corners.YCoords[opposite] - corners.YCoords[i]) / divisor;
				sideY[3] = corners.YCoords[i] + (corners.YCoords[previous] - corners.YCoords[i]) / divisor;
				// Moves the patch back from the corner by a tenth of its diagonal, so that it
				// straddles the symbol's border instead of lying wholly inside.
				int shiftX = (sideX[2] - sideX[0]) / 10;
				int shiftY = (sideY[2] - sideY[0]) / 10;
				for (int j = 0; j < 4; j++)
				{
					sideX[j] -= shiftX;
					sideY[j] -= shiftY;
				}
				firstX[0] = sideX[0];
				firstX[3] = (sideX[0] + sideX[1]) / 2;
				firstX[2] = (sideX[3] + sideX[2]) / 2;
				firstX[1] = sideX[3];
				firstY[0] = sideY[0];
				firstY[3] = (sideY[0] + sideY[1]) / 2;
				firstY[2] = (sideY[3] + sideY[2]) / 2;
				firstY[1] = sideY[3];
				secondX[0] = sideX[0];
				secondX[1] = sideX[1];
				secondX[2] = (sideX[1] + sideX[2]) / 2;
				secondX[3] = (sideX[0] + sideX[3]) / 2;
				secondY[0] = sideY[0];
				secondY[1] = sideY[1];
				secondY[2] = (sideY[1] + sideY[2]) / 2;
				secondY[3] = (sideY[0] + sideY[3]) / 2;
				// Both halves measure from the same point, the middle of the first half's inner
				// edge, so their two offsets can simply be added.
				int midX = (firstX[2] + firstX[3]) / 2;
				int midY = (firstY[2] + firstY[3]) / 2;
				PolygonRegion firstPart = new PolygonRegion(firstX, firstY, 4);
				Point2D firstOffset = this.FindEdgeOffset(tracer, threshold, firstPart, midX, midY);
				PolygonRegion secondPart = new PolygonRegion(secondX, secondY, 4);
				Point2D secondOffset = this.FindEdgeOffset(tracer, threshold, secondPart, midX, midY);
				xs[i] = midX + (int)(firstOffset.X + secondOffset.X);
				ys[i] = midY + (int)(firstOffset.Y + secondOffset.Y);
			}
			return new PointSet(xs, ys, 4);
		}

		/// <summary>
		/// Returns null when the side ratio lies between 1.3 and 1.7 or above 4.8. Otherwise it
		/// builds a bit grid over the corners' bounding box and passes it to a new MatrixDecoder.
		/// </summary>
		private MatrixDecoder CreateDecoder(Tracer tracer, int threshold, PointSet corners)
		{
			Point2D first = new Point2D(corners.XCoords[0], corners.YCoords[0]);
			Point2D second = new Point2D(corners.XCoords[1], corners.YCoords[1]);
			Point2D third = new Point2D(corners.XCoords[2], corners.YCoords[2]);
			double sideA = first.DistanceTo(second);
			double sideB = second.DistanceTo(third);
			double ratio = Math.Max(sideA, sideB) / Math.Min(sideA, sideB);
			if (ratio >= 1.3)
			{
				if (ratio < 1.7 || ratio > 4.8)
				{
					return null;
				}
			}
			// Only ratios below 1.3 reach this line as square, because a ratio of exactly 1.3 was
			// already rejected above.
			bool isSquare = ratio <= 1.3;
			int longestSide = Math.Max((int)sideA, (int)sideB);
			// Corners are refined against the image only for symbols whose longest side exceeds
			// 100 pixels.
			if (longestSide > 100)
			{
				corners = this.RefineCorners(tracer, threshold, corners, longestSide);
			}
			BarElement bounds = corners.GetBoundingBox();
			// The bit grid is indexed [x][y], relative to the bounding box.
			byte[][] bits = new byte[bounds.Width][];
			for (int i = 0; i < bits.Length; i++)
			{
				bits[i] = new byte[bounds.Height];
			}
			for (int i = 0; i < bounds.Height; i++)
			{
				for (int j = 0; j < bounds.Width; j++)
				{
					// A bit is 0 only for a dark pixel inside the polygon. Light pixels and pixels
					// outside the polygon are both 1.
					if (tracer.GetPixel(bounds.X + j, bounds.Y + i) < threshold && corners.Accepts(bounds.X + j, bounds.Y + i))
					{
						bits[j][i] = 0;
					}
					else
					{
						bits[j][i] = 1;
					}
				}
			}
			return new MatrixDecoder(corners, bits, isSquare);
		}

		/// <summary>
		/// Builds one histogram per side for every direction index. It records the distance from
		/// the center at which each dark pixel with a light neighbour lies. The neighbour checked
		/// is the one farther from the center, horizontally or vertically, and which one decides
		/// the side.
		/// </summary>
		private int[][][] BuildEdgeHistogram(Tracer tracer, int threshold, BarElement area, ImagePoint center)
		{
			int left = area.X;
			int top = area.Y;
			int width = area.Width;
			int height = area.Height;
			int right = left + area.Width;
			int bottom = top + area.Height;
			int centerX = center.X;
			int centerY = center.Y;
			// The bin count is about half the diagonal plus a margin, enough for any pixel's
			// distance from a center inside the area.
			int maxDistance = ((int)Math.Sqrt(width * width + height * height) + 1) / 2 + 1;
			int[][][] histograms = new int[4][][];
			for (int i = 0; i < 4; i++)
			{
				histograms[i] = new int[200][];
				for (int j = 0; j < 200; j++)
				{
					histograms[i][j] = new int[maxDistance];
				}
			}
			// For areas over 100×100, rows outside a horizontal band around the center are scanned
			// only within a vertical band, giving a cross-shaped sample. Example: height 300 gives
			// a band half-height of 50+100/12 = 58.
			int bandHeight = 50 + (height / 2 - 50) / 12;
			int bandWidth = 50 + (width / 2 - 50) / 12;
			bool restrict = height > 100 && width > 100;
			int verticalStep = -1;
			int verticalSide = 3;
			for (int y = top; y < bottom; y++)
			{
				int offsetY = y - centerY;
				// From the center row onward the vertical neighbour is the one below and the side
				// is 1. Above the center it is the pixel above and the side is 3.
				if (offsetY == 0)
				{
					verticalStep = 1;
					verticalSide = 1;
				}
				int neighbourY = y + verticalStep;
				int horizontalStep = -1;
				int horizontalSide = 2;
				int startX;
				int endX;
				if (restrict && (y < centerY - bandHeight || y > centerY + bandHeight))
				{
					startX = centerX - bandWidth;
					endX = centerX + bandWidth;
				}
				else
				{
					startX = left;
					endX = right;
				}
				for (int x = startX; x < endX; x++)
				{
					int offsetX = x - centerX;
					// From the center column onward the horizontal neighbour is to the right and
					// the side is 0. Left of the center it is to the left and the side is 2.
					if (offsetX == 0)
					{
						horizontalStep = 1;
						horizontalSide = 0;
					}
					if (tracer.GetPixel(x, y) < threshold)
					{
						if (tracer.GetPixel(x + horizontalStep, y) >= threshold || tracer.GetPixel(x, neighbourY) >= threshold)
						{
							for (int angle = 0; angle < AngleSteps; angle++)
							{
								// A negative projected distance is folded to its absolute value
								// and stored at index+100, the opposite direction. This way the
								// 100 computed angles fill all 200 indices.
								double distance = offsetX * this.cosTable[angle] + offsetY * this.sinTable[angle];
								int index = angle;
								if (distance < 0.0)
								{
									distance = -distance;
									index += AngleSteps;
								}
								int bin = (int)distance;
								if (bin < maxDistance)
								{
									if (tracer.GetPixel(x + horizontalStep, y) >= threshold)
									{
										histograms[horizontalSide][index / AngleBinSize][bin]++;
									}
									if (tracer.GetPixel(x, neighbourY) >= threshold)
									{
										histograms[verticalSide][index / AngleBinSize][bin]++;
									}
								}
							}
						}
					}
				}
			}
			return histograms;
		}

		/// <summary>
		/// Finds how far the symbol's edge lies from (centerX, centerY) inside the patch,
		/// perpendicular to the patch edge running from vertex 0 to vertex 1. It returns that
		/// distance as a vector pointing outward.
		/// </summary>
		private Point2D FindEdgeOffset(Tracer tracer, int threshold, PolygonRegion region, int centerX, int centerY)
		{
			int dx = region.XCoords[0] - region.XCoords[1];
			int dy = region.YCoords[0] - region.YCoords[1];
			int side;
			// A mostly horizontal patch edge is searched along columns: side 3 scans downward from
			// the top and side 1 scans upward from the bottom. A vertical one is searched along
			// rows: side 2 scans rightward and side 0 scans leftward.
			if (Math.Abs(dy) < Math.Abs(dx))
			{
				if (region.YCoords[3] > region.YCoords[0])
				{
					side = 3;
				}
				else
				{
					side = 1;
				}
			}
			else if (region.XCoords[3] > region.XCoords[0])
			{
				side = 2;
			}
			else
			{
				side = 0;
			}
			BarElement bounds = region.GetBoundingBox();
			int[] distances = new int[Math.Max(bounds.Width, bounds.Height)];
			double cos = 0.0;
			double sin = 0.0;
			if (side != 2 && side != 0)
			{
				int startY = (side == 1) ? (bounds.Y + bounds.Height - 1) : bounds.Y;
				int endY = (side == 3) ? (bounds.Y + bounds.Height - 1) : bounds.Y;
				int stepY = (side == 1) ? -1 : 1;
				double slope = Math.Atan((double)dy / dx);
				cos = Math.Cos(slope);
				sin = Math.Sin(slope);
				for (int x = bounds.X; x < bounds.X + bounds.Width; x++)
				{
					// previous starts at 255, so a dark pixel at the very start of a scan counts
					// as the light-to-dark transition.
					int previous = 255;
					int y = startY;
					bool found = false;
					while (y != endY)
					{
						if (region.Accepts(x, y))
						{
							int pixel = tracer.GetPixel(x, y);
							if (pixel < threshold && previous >= threshold)
							{
								found = true;
								break;
							}
							previous = pixel;
						}
						y += stepY;
					}
					if (!found)
					{
						continue;
					}
					// This is the distance perpendicular to the patch edge, and one histogram bin
					// is counted per scanline that found an edge.
					double distance = -(x - centerX) * sin + (y - centerY) * cos;
					if (distance < 0.0)
					{
						distance = -distance;
					}
					if ((int)distance < distances.Length)
					{
						distances[(int)distance]++;
					}
				}
			}
			else
			{
				int startX = (side == 0) ? (bounds.X + bounds.Width - 1) : bounds.X;
				int endX = (side == 2) ? (bounds.X + bounds.Width - 1) : bounds.X;
				int stepX = (side == 0) ? -1 : 1;
				double slope = Math.Atan((double)dx / dy);
				cos = Math.Cos(slope);
				sin = Math.Sin(slope);
				for (int y = bounds.Y; y < bounds.Y + bounds.Height; y++)
				{
					int previous = 255;
					int x = startX;
					bool found = false;
					while (x != endX)
					{
						if (region.Accepts(x, y))
						{
							int pixel = tracer.GetPixel(x, y);
							if (pixel < threshold && previous >= threshold)
							{
								found = true;
								break;
							}
							previous = pixel;
						}
						x += stepX;
					}
					if (!found)
					{
						continue;
					}
					double distance = (x - centerX) * cos - (y - centerY) * sin;
					if (distance < 0.0)
					{
						distance = -distance;
					}
					if ((int)distance < distances.Length)
					{
						distances[(int)distance]++;
					}
				}
			}
			int peak = -1;
			int peakCount = -1;
			for (int i = 0; i < distances.Length; i++)
			{
				if (distances[i] > peakCount)
				{
					peakCount = distances[i];
					peak = i;
				}
			}
			int maxCount = distances[peak];
			// Beyond the most frequent distance, the result moves out to the farthest bin holding
			// more than 35% of the peak count. Example: a peak of 20 at bin 5 and 9 hits at bin 8
			// (more than 7) give 8.
			int limit = maxCount * 35 / 100;
			for (int i = peak + 1; i < distances.Length; i++)
			{
				if (distances[i] > limit)
				{
					peak = i;
				}
			}
			// The sign pattern per side turns the distance into a vector pointing away from the
			// center, in the scan's starting direction.
			Point2D result = null;
			if (side == 2)
			{
				result = new Point2D(-(double)peak * cos, peak * sin);
			}
			else if (side == 0)
			{
				result = new Point2D(peak * cos, -(double)peak * sin);
			}
			else if (side == 3)
			{
				result = new Point2D(peak * sin, -(double)peak * cos);
			}
			else if (side == 1)
			{
				result = new Point2D(-(double)peak * sin, peak * cos);
			}
			return result;
		}

		/// <summary>
		/// Counts dark pixels by distance from the center along the angle (sides 0 and 2) and along
		/// its perpendicular (sides 1 and 3), for FindEdgeDistance. A PointSet shape limits the
		/// count to pixels inside the polygon. Any other shape is treated as a BarElement
		/// rectangle.
		/// </summary>
		private int[][] BuildProjection(Tracer tracer, int threshold, int angle, IRegionShape shape, ImagePoint center)
		{
			bool usePolygon;
			BarElement bounds;
			if (shape is PointSet)
			{
				bounds = ((PointSet)shape).GetBoundingBox();
				usePolygon = true;
			}
			else
			{
				bounds = (BarElement)shape;
				usePolygon = false;
			}
			int left = bounds.X;
			int top = bounds.Y;
			int width = bounds.Width;
			int height = bounds.Height;
			int centerX = center.X;
			int centerY = center.Y;
			int maxDistance = (int)Math.Sqrt(width * width + height * height) + 1;
			maxDistance = maxDistance / 2 + 1;
			int[][] projection = new int[4][];
			for (int i = 0; i < 4; i++)
			{
				projection[i] = new int[maxDistance];
			}
			int startX = left;
			int endX = left + width;
			int startY = top;
			int endY = top + height;
			double cos = this.cosTable[angle];
			double sin = this.sinTable[angle];
			// Adding 50 to the index turns the direction by 90 degrees. The angle comes from
			// FindDominantAngle (at most 49), so the index stays within the 200-entry tables.
			int perpendicular = angle + 50;
			double perpendicularCos = this.cosTable[perpendicular];
			double perpendicularSin = this.sinTable[perpendicular];
			for (int y = startY; y < endY; y++)
			{
				int offsetY = y - centerY;
				double shiftedY = offsetY * sin;
				double perpendicularShiftedY = offsetY * perpendicularSin;
				for (int x = startX; x < endX; x++)
				{
					if (tracer.GetPixel(x, y) < threshold && (!usePolygon || ((PointSet)shape).Accepts(x, y)))
					{
						int side = 0;
						// A positive projection goes to side 0 and a negative one to side 2 after
						// folding. The perpendicular below does the same for sides 1 and 3.
						double distance = (x - centerX) * cos + shiftedY;
						if (distance < 0.0)
						{
							distance = -distance;
							side += 2;
						}
						int bin;
						if (Math.Abs(bin = (int)distance) < maxDistance)
						{
							projection[side][bin]++;
						}
						side = 1;
						distance = (x - centerX) * perpendicularCos + perpendicularShiftedY;
						if (distance < 0.0)
						{
							distance = -distance;
							side += 2;
						}
						if (Math.Abs(bin = (int)distance) < maxDistance)
						{
							projection[side][bin]++;
						}
					}
				}
			}
			return projection;
		}

		private int imageWidth;

		private int imageHeight;

		/// <summary>
		/// Grid cell size in pixels. The constructor sets it, and both detection and region masking
		/// depend on it.
		/// </summary>
		private int cellWidth;

		private int cellHeight;

		/// <summary>
		/// Indexed by angle step, with 200 entries covering a full turn.
		/// </summary>
		private double[] sinTable;

		private double[] cosTable;

		private double[] tanTable;

		/// <summary>
		/// Number of table steps per half turn, so each step is 1.8 degrees.
		/// </summary>
		private const int AngleSteps = 100;

		private const int AngleBinSize = 1;

		/// <summary>
		/// Minimum folded level of an adjacent strip for GrowBlock to keep growing.
		/// </summary>
		private const int MinContrast = 50;

		/// <summary>
		/// Pixel spacing between samples within a cell, in both directions.
		/// </summary>
		private const int SampleStep = 3;
	}
}

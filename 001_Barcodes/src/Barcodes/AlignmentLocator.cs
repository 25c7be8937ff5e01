/*
 * Fits a grid of modules to a quadrilateral given by four corner points and samples a binarized
 * image through it. Pixels come from the decoder as pixels[x][y] relative to its box, so image
 * coordinates have box.X and box.Y subtracted before indexing, and 0 counts as dark.
 * GetModulePosition places a module by intersecting lines between opposite edges, and SampleModule
 * and TraceEdge read pixels there. ScoreAlignment rates how well the corners fit an alternating
 * dark-light pattern, and RefinePoints shifts corners to raise that score.
 */
using System;

namespace Barcodes
{
	/// <summary>
	/// Corner order in Corners: 0 and 1 span the top edge, 3 and 2 the bottom, 0 and 3 the left, 1
	/// and 2 the right.
	/// </summary>
	internal class AlignmentLocator
	{
		public AlignmentLocator(MatrixDecoder cnvt, Point2D[] pts, int cols, int rows, int blkColId, int blkRowId)
		{
			this.decoder = cnvt;
			this.box = cnvt.Box;
			this.pixels = cnvt.Pixels;
			this.columns = cols;
			this.rows = rows;
			this.blockColumn = blkColId;
			this.blockRow = blkRowId;
			this.columnPoints = null;
			this.rowPoints = null;
			// Copies each corner into a new Point2D, so RefinePoints moves this locator's points
			// and not the caller's array.
			this.Corners = new Point2D[pts.Length];
			for (int i = 0; i < pts.Length; i++)
			{
				this.Corners[i] = new Point2D(pts[i].X, pts[i].Y);
			}
		}

		/// <summary>
		/// Clears the image and corner references that every other method reads, so call this only
		/// after sampling ends.
		/// </summary>
		internal void Release()
		{
			this.box = null;
			this.pixels = null;
			this.Corners = null;
		}

		/// <summary>
		/// Takes points at fraction (column+1)/(columnCount+2) along the top and bottom edges and
		/// (row+1)/(rowCount+2) along the left and right edges, then intersects the two connecting
		/// lines by the determinant formula. For columnCount 8, column 2 sits 3/10 of the way from
		/// corner 0 to corner 1; column −1 gives fraction 0, the left edge itself.
		/// </summary>
		private ImagePoint GetModulePosition(int column, int row, int rowCount, int columnCount)
		{
			double topX = this.Corners[0].X + (this.Corners[1].X - this.Corners[0].X) * (column + 1) / (columnCount + 2);
			double topY = this.Corners[0].Y + (this.Corners[1].Y - this.Corners[0].Y) * (column + 1) / (columnCount + 2);
			double bottomX = this.Corners[3].X + (this.Corners[2].X - this.Corners[3].X) * (column + 1) / (columnCount + 2);
			double bottomY = this.Corners[3].Y + (this.Corners[2].Y - this.Corners[3].Y) * (column + 1) / (columnCount + 2);
			double leftX = this.Corners[0].X + (this.Corners[3].X - this.Corners[0].X) * (row + 1) / (rowCount + 2);
			double leftY = this.Corners[0].Y + (this.Corners[3].Y - this.Corners[0].Y) * (row + 1) / (rowCount + 2);
			double rightX = this.Corners[1].X + (this.Corners[2].X - this.Corners[1].X) * (row + 1) / (rowCount + 2);
			double rightY = this.Corners[1].Y + (this.Corners[2].Y - this.Corners[1].Y) * (row + 1) / (rowCount + 2);
			double numeratorX = (bottomX - topX) * (leftX * rightY - rightX * leftY) - (rightX - leftX) * (topX * bottomY - bottomX * topY);
			double numeratorY = (leftY - rightY) * (topX * bottomY - bottomX * topY) - (topY - bottomY) * (leftX * rightY - rightX * leftY);
			double denominator = (topX - bottomX) * (leftY - rightY) - (topY - bottomY) * (leftX - rightX);
			return new ImagePoint((int)(numeratorX / denominator + 0.5) - this.box.X, (int)(numeratorY / denominator + 0.5) - this.box.Y);
		}

		/// <summary>
		/// Returns 1 for a dark pixel and 0 for a light one or for any position off the image.
		/// </summary>
		internal int SampleModule(int column, int row, int rowCount, int columnCount)
		{
			ImagePoint position = this.GetModulePosition(column, row, rowCount, columnCount);
			int x = position.X;
			int y = position.Y;
			if (x >= 0 && x < this.pixels.Length && y >= 0 && y < this.pixels[0].Length)
			{
				if (this.pixels[x][y] == 0)
				{
					return 1;
				}
				return 0;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Walks from corner 1, moved 1/(count+2) of the way along its diagonal, to corner 2 moved
		/// likewise, in columnCount steps, then on to corner 3 in rowCount steps, expecting light
		/// at even steps and dark at odd ones. Off-image samples add nothing. The match count is
		/// scaled by 100/(columnCount+rowCount), so it can exceed 100: both counts 10 and all 22
		/// samples matching give 2200/20 = 110.
		/// </summary>
		internal int ScoreAlignment(int columnCount, int rowCount)
		{
			double x0 = this.Corners[0].X;
			double y0 = this.Corners[0].Y;
			double x1 = this.Corners[1].X;
			double y1 = this.Corners[1].Y;
			double x2 = this.Corners[2].X;
			double y2 = this.Corners[2].Y;
			double x3 = this.Corners[3].X;
			double y3 = this.Corners[3].Y;
			double startX = x1 + (x3 - x1) / (columnCount + 2);
			double startY = y1 + (y3 - y1) / (rowCount + 2);
			double endX = x2 - (x2 - x0) / (columnCount + 2);
			double endY = y2 - (y2 - y0) / (rowCount + 2);
			int score = 0;
			for (int i = 0; i <= columnCount; i++)
			{
				double pointX = startX + (endX - startX) * i / columnCount;
				double pointY = startY + (endY - startY) * i / columnCount;
				int x = (int)(pointX + 0.5) - this.box.X;
				int y = (int)(pointY + 0.5) - this.box.Y;
				if (x >= 0 && x < this.pixels.Length && y >= 0 && y < this.pixels[0].Length)
				{
					bool dark = this.pixels[x][y] == 0;
					if (i % 2 == 0 && !dark)
					{
						score++;
					}
					else if (i % 2 != 0 && dark)
					{
						score++;
					}
				}
			}
			// The second walk starts where the first ended, so that shared point is scored twice.
			startX = endX;
			startY = endY;
			endX = x3 - (x3 - x1) / (columnCount + 2);
			endY = y3 - (y3 - y1) / (rowCount + 2);
			for (int j = 0; j <= rowCount; j++)
			{
				double pointX = startX + (endX - startX) * j / rowCount;
				double pointY = startY + (endY - startY) * j / rowCount;
				int x = (int)(pointX + 0.5) - this.box.X;
				int y = (int)(pointY + 0.5) - this.box.Y;
				if (x >= 0 && x < this.pixels.Length && y >= 0 && y < this.pixels[0].Length)
				{
					bool dark = this.pixels[x][y] == 0;
					if (j % 2 == 0 && !dark)
					{
						score++;
					}
					else if (j % 2 != 0 && dark)
					{
						score++;
					}
				}
			}
			score *= 100;
			return score /= columnCount + rowCount;
		}

		/// <summary>
		/// Tries every offset within ±radius for corner 2. Corner 1 moves with it only in block
		/// column 0 above the last row, and corner 3 only in block row 0 left of the last column.
		/// Among offsets tied at the best score it takes the midpoint of their range: ties from −1
		/// to 2 give (−1+2)/2 = 0. The result is written back into Corners.
		/// </summary>
		internal void RefinePoints(int columnCount, int rowCount, int radius)
		{
			this.ScoreAlignment(columnCount, rowCount);
			Point2D[] corners = this.Corners;
			double cornerX = corners[2].X;
			double cornerY = corners[2].Y;
			double rightX = 0.0;
			double rightY = 0.0;
			if (this.blockColumn == 0)
			{
				rightX = corners[1].X;
				rightY = corners[1].Y;
			}
			double bottomX = 0.0;
			double bottomY = 0.0;
			if (this.blockRow == 0)
			{
				bottomX = corners[3].X;
				bottomY = corners[3].Y;
			}
			// Starting at −1 lets the first offset tried always win, since scores are never
			// negative.
			int bestScore = -1;
			int minOffsetX = -1;
			int maxOffsetX = -1;
			int minOffsetY = -1;
			int maxOffsetY = -1;
			for (int i = -radius; i <= radius; i++)
			{
				for (int j = -radius; j <= radius; j++)
				{
					corners[2].X = cornerX + j;
					corners[2].Y = cornerY + i;
					if (this.blockColumn == 0 && this.blockRow < this.rows - 1)
					{
						corners[1].X = rightX + j;
						corners[1].Y = rightY + i;
					}
					if (this.blockRow == 0 && this.blockColumn < this.columns - 1)
					{
						corners[3].X = bottomX + j;
						corners[3].Y = bottomY + i;
					}
					int score = this.ScoreAlignment(columnCount, rowCount);
					if (score > bestScore)
					{
						bestScore = score;
						minOffsetX = j;
						maxOffsetX = j;
						minOffsetY = i;
						maxOffsetY = i;
					}
					else if (score == bestScore)
					{
						// Ties widen the X and Y ranges independently, so the chosen midpoint is
						// the center of the tied offsets' bounding box and need not itself be a
						// tied offset.
						if (j < minOffsetX)
						{
							minOffsetX = j;
						}
						else if (j > maxOffsetX)
						{
							maxOffsetX = j;
						}
						if (i < minOffsetY)
						{
							minOffsetY = i;
						}
						else if (i > maxOffsetY)
						{
							maxOffsetY = i;
						}
					}
				}
			}
			// Integer division truncates toward zero: a range from −3 to 0 gives −1, not −2.
			int offsetX = (minOffsetX + maxOffsetX) / 2;
			int offsetY = (minOffsetY + maxOffsetY) / 2;
			corners[2].X = cornerX + offsetX;
			corners[2].Y = cornerY + offsetY;
			if (this.blockColumn == 0 && this.blockRow < this.rows - 1)
			{
				corners[1].X = rightX + offsetX;
				corners[1].Y = rightY + offsetY;
			}
			if (this.blockRow == 0 && this.blockColumn < this.columns - 1)
			{
				corners[3].X = bottomX + offsetX;
				corners[3].Y = bottomY + offsetY;
			}
		}

		/// <summary>
		/// Samples a line just past the grid and, if it alternates as expected, keeps the centers
		/// of its runs in image coordinates. Horizontal runs along row rowCount from the left edge
		/// (column −1) to column columnCount; vertical runs down column columnCount from the top
		/// edge. On a mismatch rowPoints and columnPoints keep their previous value.
		/// </summary>
		internal void TraceEdge(bool horizontal, int rowCount, int columnCount)
		{
			ImagePoint start;
			ImagePoint end;
			if (horizontal)
			{
				start = this.GetModulePosition(-1, rowCount, rowCount, columnCount);
				end = this.GetModulePosition(columnCount, rowCount, rowCount, columnCount);
			}
			else
			{
				start = this.GetModulePosition(columnCount, -1, rowCount, columnCount);
				end = this.GetModulePosition(columnCount, rowCount, rowCount, columnCount);
			}
			int startX = start.X;
			int startY = start.Y;
			int endX = end.X;
			int endY = end.Y;
			int deltaX = Math.Abs(endX - startX);
			int deltaY = Math.Abs(endY - startY);
			bool xMajor;
			int major = (xMajor = (deltaX > deltaY)) ? deltaX : deltaY;
			int minor = xMajor ? deltaY : deltaX;
			// Bresenham stepping: error starts at half the major span and loses the minor span per
			// step, and when negative the minor axis steps and error regains the major span. For
			// spans 10 by 4, error reads 1, 7, 3, 9, 5, stepping minor on the second and fourth
			// steps.
			int error = major / 2;
			int length = Math.Max(deltaX, deltaY) + 1;
			int[] samples = new int[length];
			ImagePoint[] path = new ImagePoint[length];
			int x = startX;
			int y = startY;
			for (int i = 0; i < length; i++)
			{
				path[i] = new ImagePoint(x, y);
				if (x >= 0 && x < this.pixels.Length && y >= 0 && y < this.pixels[0].Length)
				{
					samples[i] = this.pixels[x][y];
				}
				else
				{
					// Off-image samples count as 1, which is not dark.
					samples[i] = 1;
				}
				error -= minor;
				bool stepMinor = false;
				if (error < 0)
				{
					stepMinor = true;
					error += major;
				}
				if (xMajor)
				{
					if (x == endX)
					{
						break;
					}
					x = ((endX > startX) ? (x + 1) : (x - 1));
					if (stepMinor)
					{
						y = ((endY > startY) ? (y + 1) : (y - 1));
					}
				}
				else
				{
					if (y == endY)
					{
						break;
					}
					y = ((endY > startY) ? (y + 1) : (y - 1));
					if (stepMinor)
					{
						x = ((endX > startX) ? (x + 1) : (x - 1));
					}
				}
			}
			// transitions counts runs, starting at 1 for the run at sample 0. Each finished run's
			// center goes to centers[transitions], the new run's index, so centers[k+3] holds run
			// k+2; the last run never ends in a change and gets no center.
			int transitions = 1;
			int current = samples[0];
			int lastEdge = 0;
			int[] centers = new int[Math.Max(columnCount, rowCount) + 3];
			for (int j = 1; j < length; j++)
			{
				if (samples[j] != current)
				{
					transitions++;
					current = samples[j];
					int center = (lastEdge + j) / 2;
					if (transitions < centers.Length)
					{
						centers[transitions] = center;
					}
					lastEdge = j;
				}
			}
			// With columnCount 3 this needs five runs starting dark (dark, light, dark, light,
			// dark) and keeps the centers of runs 2, 3 and 4.
			if (horizontal && transitions == columnCount + 2 && samples[0] == 0)
			{
				this.rowPoints = new ImagePoint[columnCount];
				for (int k = 0; k < columnCount; k++)
				{
					this.rowPoints[k] = new ImagePoint(path[centers[k + 3]].X + this.box.X, path[centers[k + 3]].Y + this.box.Y);
				}
				return;
			}
			if (!horizontal && transitions == rowCount + 2 && samples[0] == 0)
			{
				this.columnPoints = new ImagePoint[rowCount];
				for (int m = 0; m < rowCount; m++)
				{
					this.columnPoints[m] = new ImagePoint(path[centers[m + 3]].X + this.box.X, path[centers[m + 3]].Y + this.box.Y);
				}
			}
		}

		private MatrixDecoder decoder;

		/// <summary>
		/// Image origin of pixels: subtracted to index the array, added back to report image
		/// coordinates.
		/// </summary>
		private BarElement box;

		private byte[][] pixels;

		private int columns;

		private int rows;

		/// <summary>
		/// This block's place in a grid of columns by rows blocks; RefinePoints uses it to decide
		/// which corners shift together.
		/// </summary>
		private int blockColumn;

		private int blockRow;

		private ImagePoint[] columnPoints;

		private ImagePoint[] rowPoints;

		internal Point2D[] Corners;
	}
}

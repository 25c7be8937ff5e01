/*
 * Builds, for one QR version, a square grid of side 4 × version + 17 in which each cell is 0 for
 * data or marks a reserved, timing or alignment module, and walks that grid with NextModule in
 * zigzag order over two-column strips. The static table of alignment centres is filled once by the
 * static constructor and indexed by version. Both the grid construction and GetPositionPattern
 * read it. NextModule starts from null at the bottom-right cell and is fed the point it last
 * returned, with switch cases moving it off the non-data cells it lands on, until it yields null
 * past the left edge.
 */
namespace Barcodes
{
	internal class QrVersion
	{
		private const byte Reserved = 1;
		private const byte Timing = 2;
		private const byte Alignment = 3;

		private static int[][] alignmentPositions;
		private int version;
		private int size;
		/// <summary>
		/// Indexed [row][column], that is modules[y][x]. Unmarked cells stay 0, which no case in
		/// NextModule matches, so landing on one ends a step.
		/// </summary>
		private byte[][] modules;

		/// <summary>
		/// Reads the table for ver directly, so ver must be 0 to 40; versions 0 and 1 report a
		/// count of 1 because their row holds only -1.
		/// </summary>
		internal static int GetAlignmentCount(int ver)
		{
			return alignmentPositions[ver].Length;
		}

		internal static int[] GetAlignmentPositions(int ver)
		{
			return alignmentPositions[ver];
		}

		/// <summary>
		/// Maps a pair of table indices to module coordinates. The three finder corners get fixed
		/// centres 3 modules in from their edges; for example, version 2 gives 4 × 2 + 13 = 21,
		/// which is size 25 minus 4. Any other pair takes its x and y from the table.
		/// </summary>
		internal static ImagePoint GetPositionPattern(int ver, int xIndex, int yIndex)
		{
			if ((xIndex == 0) && (yIndex == 0))
			{
				return new ImagePoint(3, 3);
			}
			int[] positions = alignmentPositions[ver];
			if (yIndex == 0 && xIndex == (positions.Length - 1))
			{
				return new ImagePoint(((ver * 4) + 13), 3);
			}
			if ((xIndex == 0) && (yIndex == (positions.Length - 1)))
			{
				return new ImagePoint(3, ((ver * 4) + 13));
			}
			return new ImagePoint(positions[xIndex], positions[yIndex]);
		}

		public QrVersion(int ver)
		{
			this.version = ver;
			// Version 1 gives 21 × 21 modules and version 40 gives 177 × 177.
			this.size = ((this.version * 4) + 17);
			this.modules = new byte[this.size][];
			for (int i = 0; i < this.size; i++)
			{
				this.modules[i] = new byte[this.size];
			}
			// These three loops mark the 9 × 9 top-left corner, the 9-row by 8-column top-right
			// corner and the 8-row by 9-column bottom-left corner as Reserved.
			for (int j = 0; j <= 8; j++)
			{
				for (int k = 0; k <= 8; k++)
				{
					this.modules[k][j] = Reserved;
				}
			}
			for (int l = this.size - 8; l < this.size; l++)
			{
				for (int m = 0; m <= 8; m++)
				{
					this.modules[m][l] = Reserved;
				}
			}
			for (int n = 0; n <= 8; n++)
			{
				for (int row = this.size - 8; row < this.size; row++)
				{
					this.modules[row][n] = Reserved;
				}
			}
			// Timing runs along row 6 and column 6 only in the stretch between the reserved
			// corners.
			for (int col = 9; col < (this.size - 8); col++)
			{
				this.modules[6][col] = Timing;
			}
			for (int row = 9; row < (this.size - 8); row++)
			{
				this.modules[row][6] = Timing;
			}
			// Versions 0 and 1 skip this, since their table rows hold no usable centre.
			if (ver > 1)
			{
				int length = alignmentPositions[ver].Length;
				for (int i = 0; i < length; i++)
				{
					for (int j = 0; j < length; j++)
					{
						// Skips the three index pairs that fall on finder corners: (0,0), (0,last)
						// and (last,0). For example, version 2 has centres {6, 18}, so only (18,
						// 18) is marked, covering rows and columns 16 to 20.
						if (((i != 0) || (j != 0)) && ((i != 0) || (j != (length - 1))) && ((i != (length - 1)) || (j != 0)))
						{
							int centerX = alignmentPositions[ver][i];
							int centerY = alignmentPositions[ver][j];
							for (int k = -2; k <= 2; k++)
							{
								for (int l = -2; l <= 2; l++)
								{
									this.modules[centerY + l][centerX + k] = Alignment;
								}
							}
						}
					}
				}
			}
			// Marks rows 0 to 6 of columns size-11 to size-9, and the mirrored columns 0 to 6 of
			// rows size-11 to size-9, as Reserved; for version 7 (size 45) that is columns and
			// rows 34 to 36.
			if (ver > 6)
			{
				for (int i = this.size - 11; i <= (this.size - 9); i++)
				{
					for (int j = 0; j <= 6; j++)
					{
						this.modules[j][i] = Reserved;
					}
				}
				// The block above covers row 6, so its first cell on the timing row is set back to Timing.
				this.modules[6][this.size - 11] = Timing;
				for (int k = 0; k <= 6; k++)
				{
					for (int l = this.size - 11; l <= (this.size - 9); l++)
					{
						this.modules[l][k] = Reserved;
					}
				}
			}
		}

		/// <summary>
		/// Mutates and returns the point it is given, so a caller that keeps the old position must
		/// copy it first. Columns right of column 6 are shifted down by one so that strips pair up
		/// as if column 6 were absent.
		/// </summary>
		internal ImagePoint NextModule(ImagePoint point)
		{
			if (point == null)
			{
				return new ImagePoint(this.size - 1, this.size - 1);
			}
			int shiftedColumn = point.X;
			if (shiftedColumn > 6)
			{
				shiftedColumn--;
			}
			// An odd shifted column is the right cell of a strip, so the next module is its left
			// neighbour on the same row.
			if ((shiftedColumn % 2) != 0)
			{
				point.X--;
				return point;
			}
			// Pairs whose index (shiftedColumn / 2) is odd move upward; the others move down. Example: in
			// version 1, the start at x = 20 steps left to 19, and 19 adjusts to 18, giving 9, so
			// that pair moves up.
			if (((shiftedColumn / 2) % 2) == 1)
			{
				// At the top row the walk turns into the next strip to the left; otherwise it goes
				// up one row and back to the right cell.
				if (point.Y == 0)
				{
					point.X--;
				}
				else
				{
					point.Y--;
					point.X++;
				}
				switch (this.modules[point.Y][point.X])
				{
					case Timing:
						point.Y--;
						break;

					// On a reserved cell while moving up, the point steps back down one row and
					// two columns left, moving once more left if it lands on column 6. If the row
					// is then 7, it instead goes one further column left at row 0.
					case Reserved:
						point.Y++;
						point.X -= 2;
						if (point.X == 6)
						{
							point.X--;
						}
						if (point.Y == 7)
						{
							point.X--;
							point.Y = 0;
						}
						break;

					// Steps through an alignment or timing block cell by cell in the same zigzag
					// until it reaches a cell of another kind.
					case Alignment:
						do
						{
							if ((point.X % 2) != 0)
							{
								point.Y--;
								point.X++;
							}
							else
							{
								point.X--;
							}
						}
						while ((this.modules[point.Y][point.X] == Alignment) || (this.modules[point.Y][point.X] == Timing));
						break;
				}
				return point;
			}
			// Downward strips: at the bottom row the walk turns into the next strip; otherwise it
			// goes down one row and back to the right cell.
			if (point.Y == (this.size - 1))
			{
				point.X--;
			}
			else
			{
				point.Y++;
				point.X++;
			}
			switch (this.modules[point.Y][point.X])
			{
				case Timing:
				{
					point.Y++;
					break;
				}

				case Reserved:
				{
					// In column 8 the point jumps to row size - 9; above row 7 it moves one column
					// left; otherwise it steps back up and two columns left, and a column below 0
					// ends the walk with null.
					if (point.X == 8)
					{
						point.Y = this.size - 9;
					}
					else if (point.Y < 7)
					{
						point.X--;
					}
					else
					{
						point.Y--;
						point.X -= 2;
						if (point.X < 0)
						{
							point = null;
						}
					}
					break;
				}


				case Alignment:
				{
					do
					{
						// column is one more than the shifted column from the top of the method on
						// both sides of column 6, so an even value marks a strip's right cell,
						// which steps left, and an odd one moves down and right.
						int column = point.X;
						if (column < 6)
						{
							column++;
						}
						if ((column % 2) == 0)
						{
							point.X--;
						}
						else
						{
							point.Y++;
							point.X++;
						}
					}
					while ((this.modules[point.Y][point.X] == Alignment) || (this.modules[point.Y][point.X] == Timing));
					break;
				}
			}

			return point;
		}

		static QrVersion()
		{
			// Indexed by version; rows 0 and 1 hold only -1, and each later row lists the centre
			// coordinates used for both x and y of the alignment blocks.
			int[][] positions = new int[41][];
			positions[0] = new int[] { -1 };
			positions[1] = new int[] { -1 };
			positions[2] = new int[] { 6, 18 };
			positions[3] = new int[] { 6, 22 };
			positions[4] = new int[] { 6, 26 };
			positions[5] = new int[] { 6, 30 };
			positions[6] = new int[] { 6, 34 };
			positions[7] = new int[] { 6, 22, 38 };
			positions[8] = new int[] { 6, 24, 42 };
			positions[9] = new int[] { 6, 26, 46 };
			positions[10] = new int[] { 6, 28, 50 };
			positions[11] = new int[] { 6, 30, 54 };
			positions[12] = new int[] { 6, 32, 58 };
			positions[13] = new int[] { 6, 34, 62 };
			positions[14] = new int[] { 6, 26, 46, 66 };
			positions[15] = new int[] { 6, 26, 48, 70 };
			positions[16] = new int[] { 6, 26, 50, 74 };
			positions[17] = new int[] { 6, 30, 54, 78 };
			positions[18] = new int[] { 6, 30, 56, 82 };
			positions[19] = new int[] { 6, 30, 58, 86 };
			positions[20] = new int[] { 6, 34, 62, 90 };
			positions[21] = new int[] { 6, 28, 50, 72, 94 };
			positions[22] = new int[] { 6, 26, 50, 74, 98 };
			positions[23] = new int[] { 6, 30, 54, 78, 102 };
			positions[24] = new int[] { 6, 28, 54, 80, 106 };
			positions[25] = new int[] { 6, 32, 58, 84, 110 };
			positions[26] = new int[] { 6, 30, 58, 86, 114 };
			positions[27] = new int[] { 6, 34, 62, 90, 118 };
			positions[28] = new int[] { 6, 26, 50, 74, 98, 122 };
			positions[29] = new int[] { 6, 30, 54, 78, 102, 126 };
			positions[30] = new int[] { 6, 26, 52, 78, 104, 130 };
			positions[31] = new int[] { 6, 30, 56, 82, 108, 134 };
			positions[32] = new int[] { 6, 34, 60, 86, 112, 138 };
			positions[33] = new int[] { 6, 30, 58, 86, 114, 142 };
			positions[34] = new int[] { 6, 34, 62, 90, 118, 146 };
			positions[35] = new int[] { 6, 30, 54, 78, 102, 126, 150 };
			positions[36] = new int[] { 6, 24, 50, 76, 102, 128, 154 };
			positions[37] = new int[] { 6, 28, 54, 80, 106, 132, 158 };
			positions[38] = new int[] { 6, 32, 58, 84, 110, 136, 162 };
			positions[39] = new int[] { 6, 26, 54, 82, 110, 138, 166 };
			positions[40] = new int[] { 6, 30, 58, 86, 114, 142, 170 };
			alignmentPositions = positions;
		}
	}
}

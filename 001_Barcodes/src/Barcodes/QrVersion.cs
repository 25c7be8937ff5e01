namespace Barcodes
{
	/// <summary>
	/// Module layout for one QR version, used to walk modules in placement order. modules is
	/// indexed [row][column]; each cell holds 0 (free), Reserved, Timing or Alignment.
	/// </summary>
	internal class QrVersion
	{
		private const byte Reserved = 1;
		private const byte Timing = 2;
		private const byte Alignment = 3;

		/// <summary>
		/// Indexed by version, 0 to 40. Versions 0 and 1 hold a single -1 placeholder, so their
		/// count is 1 and that value is not a coordinate.
		/// </summary>
		private static int[][] alignmentPositions;
		private int version;
		private int size;
		private byte[][] modules;

		internal static int GetAlignmentCount(int ver)
		{
			return alignmentPositions[ver].Length;
		}

		internal static int[] GetAlignmentPositions(int ver)
		{
			return alignmentPositions[ver];
		}

		/// <summary>
		/// Gives the centre of the pattern at grid index (xIndex, yIndex). The three corners are
		/// answered directly: 3 near the origin, and 4*ver+13, which is size minus 4, on the far
		/// side. Example: version 2 has size 25, so the top-right centre is (21, 3).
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

		/// <summary>
		/// size = 4*ver+17, so version 1 is 21 modules wide and version 40 is 177.
		/// </summary>
		public QrVersion(int ver)
		{
			this.version = ver;
			this.size = ((this.version * 4) + 17);
			this.modules = new byte[this.size][];
			for (int i = 0; i < this.size; i++)
			{
				this.modules[i] = new byte[this.size];
			}
			// The 9 x 9 top-left block, the 9-row by 8-column top-right block and the 8-row by
			// 9-column bottom-left block are marked Reserved.
			for (int j = 0; j <= 8; j++)
			{
				for (int k = 0; k <= 8; k++)
				{
					this.modules[k][j] = 1;
				}
			}
			for (int l = this.size - 8; l < this.size; l++)
			{
				for (int m = 0; m <= 8; m++)
				{
					this.modules[m][l] = 1;
				}
			}
			for (int n = 0; n <= 8; n++)
			{
				for (int row = this.size - 8; row < this.size; row++)
				{
					this.modules[row][n] = 1;
				}
			}
			// Timing runs along row 6 and column 6, only between the reserved corner blocks.
			for (int col = 9; col < (this.size - 8); col++)
			{
				this.modules[6][col] = 2;
			}
			for (int row = 9; row < (this.size - 8); row++)
			{
				this.modules[row][6] = 2;
			}
			// Skipped for versions 0 and 1, whose table entry is the -1 placeholder and would
			// index outside the grid.
			if (ver > 1)
			{
				int length = alignmentPositions[ver].Length;
				for (int i = 0; i < length; i++)
				{
					for (int j = 0; j < length; j++)
					{
						// Grid positions on the top-left, top-right and bottom-left corners are
						// left out, since the reserved blocks already sit there. Each kept
						// position marks a 5 x 5 block around its centre.
						if (((i != 0) || (j != 0)) && ((i != 0) || (j != (length - 1))) && ((i != (length - 1)) || (j != 0)))
						{
							int centerX = alignmentPositions[ver][i];
							int centerY = alignmentPositions[ver][j];
							for (int k = -2; k <= 2; k++)
							{
								for (int l = -2; l <= 2; l++)
								{
									this.modules[centerY + l][centerX + k] = 3;
								}
							}
						}
					}
				}
			}
			// From version 7 on, a 3-column block by the top-right corner and a 3-row block by the
			// bottom-left corner are also reserved.
			if (ver > 6)
			{
				for (int i = this.size - 11; i <= (this.size - 9); i++)
				{
					for (int j = 0; j <= 6; j++)
					{
						this.modules[j][i] = 1;
					}
				}
				// The block above covers row 6, so its first cell on the timing row is set back to
				// 2.
				this.modules[6][this.size - 11] = 2;
				for (int k = 0; k <= 6; k++)
				{
					for (int l = this.size - 11; l <= (this.size - 9); l++)
					{
						this.modules[l][k] = 1;
					}
				}
			}
		}

		/// <summary>
		/// Steps to the next module in zigzag order. The point passed in is changed in place and
		/// returned, so a caller holding it sees it move. A null input starts at the bottom-right
		/// corner; a null result means the walk has left the grid on the left.
		/// </summary>
		internal ImagePoint NextModule(ImagePoint point)
		{
			if (point == null)
			{
				return new ImagePoint(this.size - 1, this.size - 1);
			}
			int num = point.X;
			// Columns right of 6 are shifted by one, so the column pairs line up around the timing
			// column.
			if (num > 6)
			{
				num--;
			}
			if ((num % 2) != 0)
			{
				point.X--;
				return point;
			}
			// Pairs whose index (num / 2) is odd move upward; the others move down. Example: in
			// version 1, the start at x = 20 steps left to 19, and 19 adjusts to 18, giving 9, so
			// that pair moves up.
			if (((num / 2) % 2) == 1)
			{
				if (point.Y == 0)
				{
					point.X--;
				}
				else
				{
					point.Y--;
					point.X++;
				}
				// Stepping onto Timing skips past it. Stepping onto Reserved turns into the next
				// pair to the left. Stepping onto Alignment keeps stepping until past it.
				switch (this.modules[point.Y][point.X])
				{
					case 2:
						point.Y--;
						break;

					case 1:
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

					case 3:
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
						while ((this.modules[point.Y][point.X] == 3) || (this.modules[point.Y][point.X] == 2));
						break;
				}
				return point;
			}
			// Downward pair: at the bottom row, move to the next pair; otherwise step down and
			// right.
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
				case 2:
				{
					point.Y++;
					break;
				}

				case 1:
				{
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


				case 3:
				{
					do
					{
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
					while ((this.modules[point.Y][point.X] == 3) || (this.modules[point.Y][point.X] == 2));
					break;
				}
			}

			return point;
		}

		static QrVersion()
		{
			int[][] numArrayArray = new int[0x29][];
			numArrayArray[0] = new int[] { -1 };
			numArrayArray[1] = new int[] { -1 };
			numArrayArray[2] = new int[] { 6, 18 };
			numArrayArray[3] = new int[] { 6, 22 };
			numArrayArray[4] = new int[] { 6, 0x1a };
			numArrayArray[5] = new int[] { 6, 30 };
			numArrayArray[6] = new int[] { 6, 0x22 };
			numArrayArray[7] = new int[] { 6, 0x16, 0x26 };
			numArrayArray[8] = new int[] { 6, 0x18, 0x2a };
			numArrayArray[9] = new int[] { 6, 0x1a, 0x2e };
			numArrayArray[10] = new int[] { 6, 0x1c, 50 };
			numArrayArray[11] = new int[] { 6, 30, 0x36 };
			numArrayArray[12] = new int[] { 6, 0x20, 0x3a };
			numArrayArray[13] = new int[] { 6, 0x22, 0x3e };
			numArrayArray[14] = new int[] { 6, 0x1a, 0x2e, 0x42 };
			numArrayArray[15] = new int[] { 6, 0x1a, 0x30, 70 };
			numArrayArray[0x10] = new int[] { 6, 0x1a, 50, 0x4a };
			numArrayArray[0x11] = new int[] { 6, 30, 0x36, 0x4e };
			numArrayArray[0x12] = new int[] { 6, 30, 0x38, 0x52 };
			numArrayArray[0x13] = new int[] { 6, 30, 0x3a, 0x56 };
			numArrayArray[20] = new int[] { 6, 0x22, 0x3e, 90 };
			numArrayArray[0x15] = new int[] { 6, 0x1c, 50, 0x48, 0x5e };
			numArrayArray[0x16] = new int[] { 6, 0x1a, 50, 0x4a, 0x62 };
			numArrayArray[0x17] = new int[] { 6, 30, 0x36, 0x4e, 0x66 };
			numArrayArray[0x18] = new int[] { 6, 0x1c, 0x36, 80, 0x6a };
			numArrayArray[0x19] = new int[] { 6, 0x20, 0x3a, 0x54, 110 };
			numArrayArray[0x1a] = new int[] { 6, 30, 0x3a, 0x56, 0x72 };
			numArrayArray[0x1b] = new int[] { 6, 0x22, 0x3e, 90, 0x76 };
			numArrayArray[0x1c] = new int[] { 6, 0x1a, 50, 0x4a, 0x62, 0x7a };
			numArrayArray[0x1d] = new int[] { 6, 30, 0x36, 0x4e, 0x66, 0x7e };
			numArrayArray[30] = new int[] { 6, 0x1a, 0x34, 0x4e, 0x68, 130 };
			numArrayArray[0x1f] = new int[] { 6, 30, 0x38, 0x52, 0x6c, 0x86 };
			numArrayArray[0x20] = new int[] { 6, 0x22, 60, 0x56, 0x70, 0x8a };
			numArrayArray[0x21] = new int[] { 6, 30, 0x3a, 0x56, 0x72, 0x8e };
			numArrayArray[0x22] = new int[] { 6, 0x22, 0x3e, 90, 0x76, 0x92 };
			numArrayArray[0x23] = new int[] { 6, 30, 0x36, 0x4e, 0x66, 0x7e, 0x96 };
			numArrayArray[0x24] = new int[] { 6, 0x18, 50, 0x4c, 0x66, 0x80, 0x9a };
			numArrayArray[0x25] = new int[] { 6, 0x1c, 0x36, 80, 0x6a, 0x84, 0x9e };
			numArrayArray[0x26] = new int[] { 6, 0x20, 0x3a, 0x54, 110, 0x88, 0xa2 };
			numArrayArray[0x27] = new int[] { 6, 0x1a, 0x36, 0x52, 110, 0x8a, 0xa6 };
			numArrayArray[40] = new int[] { 6, 30, 0x3a, 0x56, 0x72, 0x8e, 170 };
			alignmentPositions = numArrayArray;
		}
	}
}

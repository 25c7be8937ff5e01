/*
 * Turns a thresholded image of a Data Matrix symbol, given its four corner points, into text.
 * LocateGrid scores each side for an alternating timing pattern to choose the symbol size and
 * Rotation, then splits the quadrilateral into AlignmentLocator data regions. TryDecode refines
 * those regions and builds or reuses the cached module-to-bit placement map for that size. It then
 * samples codewords with ReadCodewords, runs them through the corrector's DecodeBlock and passes
 * the data codewords to DecodeCodewords, which fills DecodedText. All per-size tables share one
 * size index: 0-23 are square sizes and 24-29 are rectangular.
 */
using System;

namespace Barcodes
{
	internal class MatrixDecoder
	{
		/// <summary>
		/// Number of size indexes; every per-size table below and placementMaps has exactly this
		/// many entries.
		/// </summary>
		private const int SymbolSizeCount = 30;

		/// <summary>
		/// Values of the mode variable in DecodeCodewords; every mode other than ASCII returns to
		/// AsciiMode by its own rule.
		/// </summary>
		private const int AsciiMode = 0;

		private const int C40Mode = 1;

		private const int TextMode = 2;

		private const int X12Mode = 3;

		private const int EdifactMode = 4;

		private const int Base256Mode = 5;

		internal static double[] SinTable;

		internal static double[] CosTable;

		internal static double[] TanTable;

		/// <summary>
		/// Indexed [x][y] relative to Box; MeasureTiming treats 0 as dark.
		/// </summary>
		internal byte[][] Pixels;

		internal bool IsSquare;

		/// <summary>
		/// Data regions indexed [column][row], built by LocateGrid and refined in TryDecode.
		/// </summary>
		internal AlignmentLocator[][] Cells;

		/// <summary>
		/// Mapping matrix size for the current size index; BuildPlacement and ReadCodewords both
		/// read it, so TryDecode sets it first.
		/// </summary>
		private int columnCount;

		private int rowCount;

		internal PointSet Points;

		/// <summary>
		/// Corner offset 0-3: symbol corner k is Points[(Rotation+k) % 4].
		/// </summary>
		internal int Rotation;

		internal BarElement Box;

		internal string DecodedText;

		/// <summary>
		/// Created on the first TryDecode and reused until Clear.
		/// </summary>
		private ReedSolomonDecoder corrector;

		/// <summary>
		/// Rows and columns of the data area without the outer border and region borders, e.g. 8x8
		/// for the 10x10 symbol.
		/// </summary>
		private int[,] mappingSizes = new int[,]
		{
			{ 8, 8 },
			{ 10, 10 },
			{ 12, 12 },
			{ 14, 14 },
			{ 16, 16 },
			{ 18, 18 },
			{ 20, 20 },
			{ 22, 22 },
			{ 24, 24 },
			{ 28, 28 },
			{ 32, 32 },
			{ 36, 36 },
			{ 40, 40 },
			{ 44, 44 },
			{ 48, 48 },
			{ 56, 56 },
			{ 64, 64 },
			{ 72, 72 },
			{ 80, 80 },
			{ 88, 88 },
			{ 96, 96 },
			{ 108, 108 },
			{ 120, 120 },
			{ 132, 132 },
			{ 6, 16 },
			{ 6, 28 },
			{ 10, 24 },
			{ 10, 32 },
			{ 14, 32 },
			{ 14, 44 }
		};

		/// <summary>
		/// Rows and columns of one data region; mapping size divided by region size gives regions
		/// per side, e.g. index 10: 32/16 = 2.
		/// </summary>
		private int[,] regionSizes = new int[,]
		{
			{ 8, 8 },
			{ 10, 10 },
			{ 12, 12 },
			{ 14, 14 },
			{ 16, 16 },
			{ 18, 18 },
			{ 20, 20 },
			{ 22, 22 },
			{ 24, 24 },
			{ 14, 14 },
			{ 16, 16 },
			{ 18, 18 },
			{ 20, 20 },
			{ 22, 22 },
			{ 24, 24 },
			{ 14, 14 },
			{ 16, 16 },
			{ 18, 18 },
			{ 20, 20 },
			{ 22, 22 },
			{ 24, 24 },
			{ 18, 18 },
			{ 20, 20 },
			{ 22, 22 },
			{ 6, 16 },
			{ 6, 14 },
			{ 10, 24 },
			{ 10, 16 },
			{ 14, 16 },
			{ 14, 22 }
		};

		/// <summary>
		/// Full module counts per side for square sizes 0-23; used as candidates in MeasureTiming
		/// and as symbol dimensions in LocateGrid.
		/// </summary>
		private int[] squareSizes = new int[]
		{
			10,
			12,
			14,
			16,
			18,
			20,
			22,
			24,
			26,
			32,
			36,
			40,
			44,
			48,
			52,
			64,
			72,
			80,
			88,
			96,
			104,
			120,
			132,
			144
		};

		private int[] rectangleShortSides = new int[]
		{
			8,
			12,
			16
		};

		/// <summary>
		/// Order matters: LocateGrid maps positions in these lists to size indexes 24-29, so 32
		/// precedes 26 here.
		/// </summary>
		private int[] rectangleLongSides = new int[]
		{
			18,
			32,
			26,
			36,
			48
		};

		/// <summary>
		/// Data plus error codewords: index 0 is (3+5)*1 = 8. For index 23, (156+62)*10 = 2180
		/// exceeds 2178 by 2, which DecodeCodewords removes.
		/// </summary>
		private int[] codewordCounts = new int[]
		{
			8,
			12,
			18,
			24,
			32,
			40,
			50,
			60,
			72,
			98,
			128,
			162,
			200,
			242,
			288,
			392,
			512,
			648,
			800,
			968,
			1152,
			1458,
			1800,
			2178,
			12,
			21,
			30,
			40,
			56,
			77
		};

		private int[] dataPerBlock = new int[]
		{
			3,
			5,
			8,
			12,
			18,
			22,
			30,
			36,
			44,
			62,
			86,
			114,
			144,
			174,
			102,
			140,
			92,
			114,
			144,
			174,
			136,
			175,
			163,
			156,
			5,
			10,
			16,
			22,
			32,
			49
		};

		private int[] errorPerBlock = new int[]
		{
			5,
			7,
			10,
			12,
			14,
			18,
			20,
			24,
			28,
			36,
			42,
			48,
			56,
			68,
			42,
			56,
			36,
			48,
			56,
			68,
			56,
			68,
			62,
			62,
			7,
			11,
			14,
			18,
			24,
			28
		};

		private int[] blockCounts = new int[]
		{
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			2,
			2,
			4,
			4,
			4,
			4,
			6,
			6,
			8,
			10,
			1,
			1,
			1,
			1,
			1,
			1
		};

		/// <summary>
		/// Box is computed once from the corner set, and MeasureTiming indexes Pixels with
		/// coordinates relative to it.
		/// </summary>
		public MatrixDecoder(PointSet bound, byte[][] bwVals, bool isSquare)
		{
			this.Points = bound;
			this.Box = bound.GetBoundingBox();
			this.Pixels = bwVals;
			this.IsSquare = isSquare;
		}

		/// <summary>
		/// Releases every region and drops all references, including the corrector; the static
		/// placement maps remain for later decoders.
		/// </summary>
		internal void Clear()
		{
			this.Pixels = null;
			bool hasCells = this.Cells != null;
			if (hasCells)
			{
				for (int i = 0; i < this.Cells.Length; i++)
				{
					for (int j = 0; j < this.Cells[0].Length; j++)
					{
						this.Cells[i][j].Release();
						this.Cells[i][j] = null;
					}
				}
			}
			this.Cells = null;
			this.Points = null;
			this.Box = null;
			this.DecodedText = null;
			this.corrector = null;
		}

		/// <summary>
		/// Returns false when LocateGrid gives -1 or when error correction fails twice; on success
		/// DecodedText holds the text. The grid must exist before cells are refined, and shared
		/// corners must be copied before edges are traced.
		/// </summary>
		internal bool TryDecode()
		{
			int sizeIndex = this.LocateGrid();
			bool notFound = sizeIndex == -1;
			bool result;
			if (notFound)
			{
				result = false;
			}
			else
			{
				int regionWidth = this.regionSizes[sizeIndex, 1];
				int regionHeight = this.regionSizes[sizeIndex, 0];
				double spanX = Math.Abs(this.Cells[0][0].Corners[0].X - this.Cells[0][0].Corners[1].X);
				double spanY = Math.Abs(this.Cells[0][0].Corners[0].Y - this.Cells[0][0].Corners[1].Y);
				// The cast applies before the division, so the division is on integers: a span of
				// 160.4 pixels with 16-module regions gives 160 / 16 = 10.
				int moduleSize = (int)Math.Max(spanX, spanY) / regionWidth;
				// Cells are visited column by column, each row in turn. After a cell is refined,
				// its corners are copied into the neighbours that share them, so cells visited
				// later start RefinePoints from positions already refined and adjacent regions
				// meet at the same points.
				for (int i = 0; i < this.Cells.Length; i++)
				{
					for (int j = 0; j < this.Cells[i].Length; j++)
					{
						AlignmentLocator cell = this.Cells[i][j];
						cell.RefinePoints(regionWidth, regionHeight, moduleSize);
						bool hasDiagonal = i < this.Cells.Length - 1 && j < this.Cells[0].Length - 1;
						if (hasDiagonal)
						{
							// Corner 2 is the grid point at column i+1, row j+1. It is corner 0 of
							// the diagonal cell, corner 3 of the next-row cell and corner 1 of the
							// next-column cell.
							this.Cells[i + 1][j + 1].Corners[0].X = cell.Corners[2].X;
							this.Cells[i + 1][j + 1].Corners[0].Y = cell.Corners[2].Y;
							bool isFirstColumn = i == 0;
							if (isFirstColumn)
							{
								// The first column and first row have no diagonal predecessor, so
								// their corner 0 comes from this cell's corner 1 or corner 3.
								this.Cells[0][j + 1].Corners[0].X = cell.Corners[1].X;
								this.Cells[0][j + 1].Corners[0].Y = cell.Corners[1].Y;
							}
							bool isFirstRow = j == 0;
							if (isFirstRow)
							{
								this.Cells[i + 1][0].Corners[0].X = cell.Corners[3].X;
								this.Cells[i + 1][0].Corners[0].Y = cell.Corners[3].Y;
							}
						}
						bool hasNextRow = j < this.Cells[0].Length - 1;
						if (hasNextRow)
						{
							this.Cells[i][j + 1].Corners[3].X = cell.Corners[2].X;
							this.Cells[i][j + 1].Corners[3].Y = cell.Corners[2].Y;
						}
						bool hasNextColumn = i < this.Cells.Length - 1;
						if (hasNextColumn)
						{
							this.Cells[i + 1][j].Corners[1].X = cell.Corners[2].X;
							this.Cells[i + 1][j].Corners[1].Y = cell.Corners[2].Y;
						}
					}
				}
				this.columnCount = this.mappingSizes[sizeIndex, 1];
				this.rowCount = this.mappingSizes[sizeIndex, 0];
				for (int i = 0; i < this.Cells.Length; i++)
				{
					for (int j = 0; j < this.Cells[0].Length; j++)
					{
						AlignmentLocator cell = this.Cells[i][j];
						cell.TraceEdge(true, regionWidth, regionHeight);
						cell.TraceEdge(false, regionWidth, regionHeight);
					}
				}
				this.columnCount = this.mappingSizes[sizeIndex, 1];
				this.rowCount = this.mappingSizes[sizeIndex, 0];
				// The map is static and built once per size, shared by every decoder.
				bool missingMap = MatrixDecoder.placementMaps[sizeIndex] == null;
				if (missingMap)
				{
					this.BuildPlacement(sizeIndex);
				}
				bool missingCorrector = this.corrector == null;
				if (missingCorrector)
				{
					this.corrector = new ReedSolomonDecoder(true);
				}
				int[] codewords = this.ReadCodewords(sizeIndex, regionWidth, regionHeight);
				// DecodeBlock signals failure with a negative result. The codewords are then
				// sampled from the cells again and checked once more before giving up;
				// DecodeCodewords reads whatever DecodeBlock leaves in the array.
				bool failed = this.corrector.DecodeBlock(codewords, sizeIndex) < 0;
				if (failed)
				{
					codewords = this.ReadCodewords(sizeIndex, regionWidth, regionHeight);
					bool failedAgain = this.corrector.DecodeBlock(codewords, sizeIndex) < 0;
					if (failedAgain)
					{
						return false;
					}
				}
				this.DecodeCodewords(sizeIndex, codewords);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Walks every module of the mapping matrix, looks up the codeword and bit the placement
		/// map assigns to it, and ORs that bit in when the sampled module is 1. The array holds
		/// data plus error codewords, and any codeword with no assigned module stays 0.
		/// </summary>
		private int[] ReadCodewords(int sizeIndex, int regionWidth, int regionHeight)
		{
			int[] result = new int[this.codewordCounts[sizeIndex]];
			for (int row = 0; row < this.rowCount; row++)
			{
				for (int column = 0; column < this.columnCount; column++)
				{
					// The map is read upside down: in an 8-row mapping, sampled row 2 uses map row
					// 5.
					int position = MatrixDecoder.placementMaps[sizeIndex][this.rowCount - row - 1][column];
					bool isData = position != 0 && position != 1;
					if (isData)
					{
						// Entry 0 is unassigned and entry 1 is a marked filler; data entries are
						// codeword*10+bit with a 1-based codeword and bit 1-8. For example, 237 is
						// bit 7 of codeword 23, stored at index 22.
						int codewordIndex = position / 10;
						int bit = position % 10;
						// With 16x16 regions (index 10), column 20 and row 5 are read from
						// Cells[1][0] at local row 5, column 4.
						int module = this.Cells[column / regionWidth][row / regionHeight].SampleModule(row % regionHeight, column % regionWidth, regionWidth, regionHeight);
						bool isSet = module == 1;
						if (isSet)
						{
							// Bit 1 is the most significant: 256>>1 = 128, 256>>7 = 2, 256>>8 = 1.
							result[codewordIndex - 1] |= 256 >> bit;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Decodes the data codewords with a state machine over the encodation modes. Each mode
		/// branch advances i itself for the codewords it consumes, and its continue skips the ASCII
		/// handling; error codewords past count are never read.
		/// </summary>
		private void DecodeCodewords(int sizeIndex, int[] codewords)
		{
			// For index 23 the table gives 156 data codewords for all 10 blocks, 2 more than
			// exist: 1560 - 2 = 1558, and 1558 + 620 error codewords is 2178.
			int count = this.dataPerBlock[sizeIndex] * this.blockCounts[sizeIndex];
			bool isLargest = sizeIndex == 23;
			if (isLargest)
			{
				count -= 2;
			}
			string text = "";
			int mode = AsciiMode;
			int shiftSet = -1;
			int upperShift = 0;
			int macro = 0;
			for (int i = 0; i < count; i++)
			{
				int codeword = codewords[i];
				// In C40, Text or X12 a final lone codeword cannot form a pair, and in EDIFACT the
				// last two cannot form a triple, so these are read as ASCII.
				bool useAscii = mode == AsciiMode
					|| ((mode == C40Mode || mode == TextMode || mode == X12Mode) && i == count - 1)
					|| (mode == EdifactMode && i >= count - 2);
				if (!useAscii)
				{
					if (mode == C40Mode || mode == TextMode)
					{
						// Basic values 14-39 give letters starting at basicBase (uppercase for
						// C40, lowercase for Text); shift-set-2 values 1-26 start at shiftBase,
						// the other case.
						int basicBase = (mode == C40Mode) ? 65 : 97;
						int shiftBase = (mode == C40Mode) ? 97 : 65;
						if (codeword == 254)
						{
							mode = AsciiMode;
							continue;
						}
						int next = codewords[++i];
						// Two codewords carry three base-40 values as c1*256+c2-1 =
						// v0*1600+v1*40+v2. For example, 91 and 11 give 23306, which splits into
						// 14, 22, 26, read as "AIM" in C40.
						int packed = codeword * 256 + next - 1;
						int[] values = new int[3];
						values[2] = packed % 40;
						packed /= 40;
						values[1] = packed % 40;
						values[0] = packed / 40;
						for (int k = 0; k < 3; k++)
						{
							int value = values[k];
							// With no shift pending, 0-2 select the shift set for the next value,
							// 3 is a space, 4-13 are '0'-'9' and 14-39 are letters. upperShift
							// adds 128 to the next character and is then cleared.
							if (shiftSet == -1)
							{
								if (value <= 2)
								{
									shiftSet = value;
								}
								else if (value == 3)
								{
									text += (char)(32 + upperShift);
									upperShift = 0;
								}
								else if (value >= 4 && value <= 13)
								{
									text += (char)(value + 44 + upperShift);
									upperShift = 0;
								}
								else
								{
									text += (char)(value + basicBase - 14 + upperShift);
									upperShift = 0;
								}
							}
							else if (shiftSet == 0)
							{
								// Shift set 0 emits the value itself as the character code.
								text += (char)(value + upperShift);
								shiftSet = -1;
								upperShift = 0;
							}
							else if (shiftSet == 1)
							{
								// Values 0-14 give codes 33-47, 15-21 give 58-64 and 22-26 give
								// 91-95. Value 27 emits nothing and drops a pending upper shift,
								// 30 sets upperShift to 128, and other values emit nothing.
								if (value <= 14)
								{
									text += (char)(value + 33 + upperShift);
									upperShift = 0;
								}
								else if (value <= 21)
								{
									text += (char)(value + 43 + upperShift);
									upperShift = 0;
								}
								else if (value <= 26)
								{
									text += (char)(value + 69 + upperShift);
									upperShift = 0;
								}
								else if (value == 27)
								{
									upperShift = 0;
								}
								else if (value == 30)
								{
									upperShift = 128;
								}
								shiftSet = -1;
							}
							else if (shiftSet == 2)
							{
								// Value 0 gives code 96, 1-26 give letters from shiftBase, and 27
								// and above give value+96 (27 becomes 123).
								if (value == 0)
								{
									text += (char)(upperShift + 96);
								}
								else if (value <= 26)
								{
									text += (char)(value + shiftBase - 1 + upperShift);
								}
								else
								{
									text += (char)(value + 96 + upperShift);
								}
								upperShift = 0;
								shiftSet = -1;
							}
						}
					}
					else if (mode == X12Mode)
					{
						// X12 packs three values per pair like C40 but has no shifts: 0 is CR, 1
						// '*', 2 '>', 3 space, 4-13 digits, and 14-39 uppercase letters (14+51 =
						// 65, 'A').
						if (codeword == 254)
						{
							mode = AsciiMode;
							continue;
						}
						int next = codewords[++i];
						int packed = codeword * 256 + next - 1;
						int[] values = new int[3];
						values[0] = packed / 40 / 40;
						values[1] = packed / 40 % 40;
						values[2] = packed % 40;
						for (int k = 0; k < 3; k++)
						{
							if (values[k] == 0)
							{
								text += "\r";
							}
							else if (values[k] == 1)
							{
								text += "*";
							}
							else if (values[k] == 2)
							{
								text += ">";
							}
							else if (values[k] == 3)
							{
								text += " ";
							}
							else if (values[k] <= 13)
							{
								text += (char)(values[k] + 44);
							}
							else
							{
								text += (char)(values[k] + 51);
							}
						}
					}
					else if (mode == EdifactMode)
					{
						// Four 6-bit values come from three codewords: first bits 7-2; first bits
						// 1-0 with second bits 7-4; second bits 3-0 with third bits 7-6; third
						// bits 5-0. Value 31 returns to ASCII at once, even mid-group.
						int value = codeword >> 2;
						if (value == 31)
						{
							mode = AsciiMode;
							continue;
						}
						// Values 0-30 become codes 64-94 and 32-63 keep their own codes, e.g. 1
						// gives 'A' and 49 gives '1'.
						text += (char)((value <= 31) ? (value + 64) : value);
						int second = codewords[++i];
						value = (codeword & 3) * 16 + (second >> 4);
						if (value == 31)
						{
							mode = AsciiMode;
							continue;
						}
						text += (char)((value <= 31) ? (value + 64) : value);
						int third = codewords[++i];
						value = (second & 15) * 4 + (third >> 6);
						if (value == 31)
						{
							mode = AsciiMode;
							continue;
						}
						text += (char)((value <= 31) ? (value + 64) : value);
						value = third & 63;
						if (value == 31)
						{
							mode = AsciiMode;
							continue;
						}
						text += (char)((value <= 31) ? (value + 64) : value);
					}
					else if (mode == Base256Mode)
					{
						// Each byte is unscrambled by subtracting (149*p mod 255)+1 for its
						// 1-based position p, adding 256 if negative. At i = 4 (p = 5) that is 745
						// mod 255 + 1 = 236, so 241 gives length 5.
						int length = codeword;
						length -= 149 * (i + 1) % 255 + 1;
						if (length < 0)
						{
							length += 256;
						}
						// Length 0 runs to the end of the data. A first byte of 250 or more takes
						// a second byte, e.g. 251 then 10 gives 2*250+10 = 510 bytes. After the
						// field the mode returns to ASCII.
						if (length == 0)
						{
							length = count - i - 1;
						}
						else if (length >= 250)
						{
							int low = codewords[++i];
							low -= 149 * (i + 1) % 255 + 1;
							if (low < 0)
							{
								low += 256;
							}
							length = (length - 249) * 250 + low;
						}
						for (int k = 0; k < length; k++)
						{
							int value = codewords[++i];
							value -= 149 * (i + 1) % 255 + 1;
							if (value < 0)
							{
								value += 256;
							}
							text += (char)value;
						}
						mode = AsciiMode;
					}
					continue;
				}
				// ASCII: 1-128 are characters 0-127, and values matched by no branch below, such
				// as 242-255, emit nothing.
				if (codeword > 0 && codeword <= 128)
				{
					text += (char)(codeword - 1);
				}
				else if (codeword == 129)
				{
					// 129 is padding, so decoding stops at the first one.
					break;
				}
				else if (codeword >= 130 && codeword <= 229)
				{
					// For example, 142 gives 12, written as '1' then '2'.
					int digits = codeword - 130;
					text += (char)(digits / 10 + 48);
					text += (char)(digits % 10 + 48);
				}
				else if (codeword == 230)
				{
					mode = C40Mode;
					shiftSet = -1;
				}
				else if (codeword == 231)
				{
					mode = Base256Mode;
				}
				else if (codeword == 232)
				{
					// 232 and 234 stay in the text as raw characters of the same code.
					text += (char)codeword;
				}
				else if (codeword == 233)
				{
					// 233 and the three codewords after it are skipped.
					i += 3;
				}
				else if (codeword == 234)
				{
					text += (char)codeword;
				}
				else if (codeword == 235)
				{
					// 235 moves the next codeword into the upper half: 66 becomes 193.
					int shifted = codewords[++i];
					text += (char)(shifted + 127);
				}
				else if (codeword == 236)
				{
					// 236 and 237 act only as the first codeword, adding a header of "[)>", RS,
					// "05" or "06" and GS. macro then makes the end of decoding append RS and EOT.
					if (i == 0)
					{
						text += "[)>\u001E05\u001D";
						macro = 5;
					}
				}
				else if (codeword == 237)
				{
					if (i == 0)
					{
						text += "[)>\u001E06\u001D";
						macro = 6;
					}
				}
				else if (codeword == 238)
				{
					mode = X12Mode;
				}
				else if (codeword == 239)
				{
					mode = TextMode;
					shiftSet = -1;
				}
				else if (codeword == 240)
				{
					mode = EdifactMode;
				}
				else if (codeword == 241)
				{
					text += (char)codeword;
					// 241 is kept as a character followed by one raw codeword, a second when the
					// first is 128 or more, and a third when it is 192 or more.
					int first = codewords[++i];
					text += (char)first;
					if (first >= 128)
					{
						int second = codewords[++i];
						text += (char)second;
						if (first >= 192)
						{
							int third = codewords[++i];
							text += (char)third;
						}
					}
				}
			}
			if (macro != 0)
			{
				text += "\u001E\u0004";
			}
			this.DecodedText = text;
		}

		/// <summary>
		/// Fills this size's static map with codeword*10+bit per module, walking the mapping matrix
		/// in diagonal sweeps from row 4, column 0 and placing an eight-module shape at each free
		/// anchor. Four corner shapes are added where sweeps meet the edges. Codewords are numbered
		/// from 1 in placement order, matching ReadCodewords' 1-based entries.
		/// </summary>
		private void BuildPlacement(int sizeIndex)
		{
			MatrixDecoder.placementMaps[sizeIndex] = new short[this.rowCount][];
			for (int i = 0; i < this.rowCount; i++)
			{
				MatrixDecoder.placementMaps[sizeIndex][i] = new short[this.columnCount];
			}
			int codeword = 1;
			int column = 0;
			int row = 4;
			do
			{
				// Which corner shapes appear depends on rowCount and columnCount modulo 4 or 8;
				// for an 8x8 mapping only the first and fourth tests can hold.
				if (row == this.rowCount && column == 0)
				{
					this.PlaceCorner1(sizeIndex, codeword++);
				}
				if (row == this.rowCount - 2 && column == 0 && this.columnCount % 4 != 0)
				{
					this.PlaceCorner2(sizeIndex, codeword++);
				}
				if (row == this.rowCount - 2 && column == 0 && this.columnCount % 8 == 4)
				{
					this.PlaceCorner3(sizeIndex, codeword++);
				}
				if (row == this.rowCount + 4 && column == 2 && this.columnCount % 8 == 0)
				{
					this.PlaceCorner4(sizeIndex, codeword++);
				}
				// Up-right sweep: the anchor moves by (-2,+2) and is used only when inside the
				// matrix and not yet assigned.
				do
				{
					if (row < this.rowCount && column >= 0 && MatrixDecoder.placementMaps[sizeIndex][row][column] == 0)
					{
						this.PlaceUtah(sizeIndex, row, column, codeword++);
					}
					row -= 2;
					column += 2;
				}
				while (row >= 0 && column < this.columnCount);
				// The anchor steps by (+1,+3) before the down-left sweep and by (+3,+1) after it;
				// the walk ends once both row and column are past the matrix.
				row++;
				column += 3;
				do
				{
					if (row >= 0 && column < this.columnCount && MatrixDecoder.placementMaps[sizeIndex][row][column] == 0)
					{
						this.PlaceUtah(sizeIndex, row, column, codeword++);
					}
					row += 2;
					column -= 2;
				}
				while (row < this.rowCount && column >= 0);
				row += 3;
				column++;
			}
			while (row < this.rowCount || column < this.columnCount);
			// If the sweeps leave the last-row, last-column entry empty, it and the entry at
			// rowCount-2, columnCount-2 are marked 1, which ReadCodewords skips.
			bool cornerEmpty = MatrixDecoder.placementMaps[sizeIndex][this.rowCount - 1][this.columnCount - 1] == 0;
			if (cornerEmpty)
			{
				MatrixDecoder.placementMaps[sizeIndex][this.rowCount - 1][this.columnCount - 1] = 1;
				MatrixDecoder.placementMaps[sizeIndex][this.rowCount - 2][this.columnCount - 2] = 1;
			}
		}

		/// <summary>
		/// Positions off the top or left edge wrap to the opposite edge with a shift. A negative
		/// row moves the column by 4-((rowCount+4)%8), which is 0 for rowCount 8 and -2 for
		/// rowCount 10; a negative column shifts the row the same way. Positions past the far edges
		/// are not wrapped.
		/// </summary>
		private void PlaceModule(int sizeIndex, int row, int column, int codeword, int bit)
		{
			bool rowBefore = row < 0;
			if (rowBefore)
			{
				row += this.rowCount;
				column += 4 - (this.rowCount + 4) % 8;
			}
			bool columnBefore = column < 0;
			if (columnBefore)
			{
				column += this.columnCount;
				row += 4 - (this.columnCount + 4) % 8;
			}
			// The largest entry is 2178*10+8 = 21788, which fits in a short.
			MatrixDecoder.placementMaps[sizeIndex][row][column] = (short)(codeword * 10 + bit);
		}

		/// <summary>
		/// Bits 1-2 go in the row two above the anchor, 3-5 in the row above and 6-8 in the anchor
		/// row; bit 8, the least significant, sits on the anchor.
		/// </summary>
		private void PlaceUtah(int sizeIndex, int row, int column, int codeword)
		{
			this.PlaceModule(sizeIndex, row - 2, column - 2, codeword, 1);
			this.PlaceModule(sizeIndex, row - 2, column - 1, codeword, 2);
			this.PlaceModule(sizeIndex, row - 1, column - 2, codeword, 3);
			this.PlaceModule(sizeIndex, row - 1, column - 1, codeword, 4);
			this.PlaceModule(sizeIndex, row - 1, column, codeword, 5);
			this.PlaceModule(sizeIndex, row, column - 2, codeword, 6);
			this.PlaceModule(sizeIndex, row, column - 1, codeword, 7);
			this.PlaceModule(sizeIndex, row, column, codeword, 8);
		}

		/// <summary>
		/// Corner shapes use fixed positions rather than an anchor, splitting one codeword between
		/// the last row at the left and the first rows at the right.
		/// </summary>
		private void PlaceCorner1(int sizeIndex, int codeword)
		{
			this.PlaceModule(sizeIndex, this.rowCount - 1, 0, codeword, 1);
			this.PlaceModule(sizeIndex, this.rowCount - 1, 1, codeword, 2);
			this.PlaceModule(sizeIndex, this.rowCount - 1, 2, codeword, 3);
			this.PlaceModule(sizeIndex, 0, this.columnCount - 2, codeword, 4);
			this.PlaceModule(sizeIndex, 0, this.columnCount - 1, codeword, 5);
			this.PlaceModule(sizeIndex, 1, this.columnCount - 1, codeword, 6);
			this.PlaceModule(sizeIndex, 2, this.columnCount - 1, codeword, 7);
			this.PlaceModule(sizeIndex, 3, this.columnCount - 1, codeword, 8);
		}

		private void PlaceCorner2(int sizeIndex, int codeword)
		{
			this.PlaceModule(sizeIndex, this.rowCount - 3, 0, codeword, 1);
			this.PlaceModule(sizeIndex, this.rowCount - 2, 0, codeword, 2);
			this.PlaceModule(sizeIndex, this.rowCount - 1, 0, codeword, 3);
			this.PlaceModule(sizeIndex, 0, this.columnCount - 4, codeword, 4);
			this.PlaceModule(sizeIndex, 0, this.columnCount - 3, codeword, 5);
			this.PlaceModule(sizeIndex, 0, this.columnCount - 2, codeword, 6);
			this.PlaceModule(sizeIndex, 0, this.columnCount - 1, codeword, 7);
			this.PlaceModule(sizeIndex, 1, this.columnCount - 1, codeword, 8);
		}

		private void PlaceCorner3(int sizeIndex, int codeword)
		{
			this.PlaceModule(sizeIndex, this.rowCount - 3, 0, codeword, 1);
			this.PlaceModule(sizeIndex, this.rowCount - 2, 0, codeword, 2);
			this.PlaceModule(sizeIndex, this.rowCount - 1, 0, codeword, 3);
			this.PlaceModule(sizeIndex, 0, this.columnCount - 2, codeword, 4);
			this.PlaceModule(sizeIndex, 0, this.columnCount - 1, codeword, 5);
			this.PlaceModule(sizeIndex, 1, this.columnCount - 1, codeword, 6);
			this.PlaceModule(sizeIndex, 2, this.columnCount - 1, codeword, 7);
			this.PlaceModule(sizeIndex, 3, this.columnCount - 1, codeword, 8);
		}

		private void PlaceCorner4(int sizeIndex, int codeword)
		{
			this.PlaceModule(sizeIndex, this.rowCount - 1, 0, codeword, 1);
			this.PlaceModule(sizeIndex, this.rowCount - 1, this.columnCount - 1, codeword, 2);
			this.PlaceModule(sizeIndex, 0, this.columnCount - 3, codeword, 3);
			this.PlaceModule(sizeIndex, 0, this.columnCount - 2, codeword, 4);
			this.PlaceModule(sizeIndex, 0, this.columnCount - 1, codeword, 5);
			this.PlaceModule(sizeIndex, 1, this.columnCount - 3, codeword, 6);
			this.PlaceModule(sizeIndex, 1, this.columnCount - 2, codeword, 7);
			this.PlaceModule(sizeIndex, 1, this.columnCount - 1, codeword, 8);
		}

		/// <summary>
		/// Scores, for each candidate module count, how strongly the side from fromCorner to
		/// toCorner alternates dark and light. Points are spaced along the side and pushed off it,
		/// and dark hits at even and odd positions are counted: an alternating edge gives a large
		/// gap and a solid edge a gap near 0.
		/// </summary>
		private int[] MeasureTiming(int fromCorner, int toCorner, int[] moduleCounts)
		{
			int[] scores = new int[moduleCounts.Length];
			int oppositeFrom = fromCorner + 2;
			bool fromWraps = oppositeFrom >= 4;
			if (fromWraps)
			{
				oppositeFrom -= 4;
			}
			int oppositeTo = toCorner + 2;
			bool toWraps = oppositeTo >= 4;
			if (toWraps)
			{
				oppositeTo -= 4;
			}
			int fromOffsetX;
			int fromOffsetY;
			int toOffsetX;
			int toOffsetY;
			bool isSquare = this.IsSquare;
			// For squares, each end moves toward its opposite corner by half the diagonal divided
			// by the module count, about half a module along each axis.
			if (isSquare)
			{
				fromOffsetX = (this.Points.XCoords[oppositeFrom] - this.Points.XCoords[fromCorner]) / 2;
				fromOffsetY = (this.Points.YCoords[oppositeFrom] - this.Points.YCoords[fromCorner]) / 2;
				toOffsetX = (this.Points.XCoords[oppositeTo] - this.Points.XCoords[toCorner]) / 2;
				toOffsetY = (this.Points.YCoords[oppositeTo] - this.Points.YCoords[toCorner]) / 2;
			}
			else
			{
				// For rectangles the offsets use half the side vector h and its perpendicular
				// (h.y, -h.x), so each end moves half a module toward the other end and half a
				// module sideways.
				int halfX = (this.Points.XCoords[fromCorner] - this.Points.XCoords[toCorner]) / 2;
				int halfY = (this.Points.YCoords[fromCorner] - this.Points.YCoords[toCorner]) / 2;
				fromOffsetX = -halfX + halfY;
				fromOffsetY = -halfX - halfY;
				toOffsetX = halfX + halfY;
				toOffsetY = -halfX + halfY;
			}
			int sideLength = this.CornerDistance(fromCorner, toCorner);
			for (int i = 0; i < moduleCounts.Length; i++)
			{
				int modules = moduleCounts[i];
				// Candidates need at least two pixels per module; a count that needs more keeps
				// score 0. The rectangle counts do not ascend (32 comes before 26), so the loop
				// goes on.
				bool tooShort = sideLength < modules * 2;
				if (tooShort)
				{
					continue;
				}
				int startX = this.Points.XCoords[fromCorner] + fromOffsetX / modules;
				int startY = this.Points.YCoords[fromCorner] + fromOffsetY / modules;
				int endX = this.Points.XCoords[toCorner] + toOffsetX / modules;
				int endY = this.Points.YCoords[toCorner] + toOffsetY / modules;
				int evenHits = 0;
				int oddHits = 0;
				for (int j = 0; j < moduleCounts[i]; j++)
				{
					// Sample j goes from start (j = 0) to end (j = modules-1) in integer steps;
					// points outside Box count as light.
					int x = startX + (endX - startX) * j / (modules - 1) - this.Box.X;
					bool outsideX = x < 0 || x >= this.Box.Width;
					if (!outsideX)
					{
						int y = startY + (endY - startY) * j / (modules - 1) - this.Box.Y;
						bool isDark = y >= 0 && y < this.Box.Height && this.Pixels[x][y] == 0;
						if (isDark)
						{
							bool isEven = j % 2 == 0;
							if (isEven)
							{
								evenHits++;
							}
							else
							{
								oddHits++;
							}
						}
					}
				}
				// With 10 modules, every even point dark and every odd point light, the score is
				// |5-0|*200/10 = 100; an all-dark line gives 0.
				scores[i] = Math.Abs(evenHits - oddHits) * 200 / modules;
			}
			return scores;
		}

		/// <summary>
		/// Euclidean distance truncated to int; indexes from -4 to 7 wrap into 0-3 first.
		/// </summary>
		private int CornerDistance(int fromCorner, int toCorner)
		{
			bool fromBelow = fromCorner < 0;
			if (fromBelow)
			{
				fromCorner += 4;
			}
			else
			{
				bool fromAbove = fromCorner > 3;
				if (fromAbove)
				{
					fromCorner -= 4;
				}
			}
			bool toBelow = toCorner < 0;
			if (toBelow)
			{
				toCorner += 4;
			}
			else
			{
				bool toAbove = toCorner > 3;
				if (toAbove)
				{
					toCorner -= 4;
				}
			}
			int dx = this.Points.XCoords[fromCorner] - this.Points.XCoords[toCorner];
			int dy = this.Points.YCoords[fromCorner] - this.Points.YCoords[toCorner];
			return (int)Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// Chooses the size index and Rotation from the timing scores and builds Cells, one
		/// AlignmentLocator per data region, from the rotated corners. Returns the size index for
		/// the per-size tables.
		/// </summary>
		private int LocateGrid()
		{
			int sizeIndex = -1;
			int regionColumns = -1;
			int regionRows = -1;
			int[][] scores = new int[4][];
			bool isSquare = this.IsSquare;
			if (isSquare)
			{
				scores[0] = this.MeasureTiming(0, 1, this.squareSizes);
				scores[1] = this.MeasureTiming(1, 2, this.squareSizes);
				scores[2] = this.MeasureTiming(2, 3, this.squareSizes);
				scores[3] = this.MeasureTiming(3, 0, this.squareSizes);
				// Only a strictly higher score replaces the best, so ties keep the earlier side
				// and the smaller size.
				int bestScore = -1;
				int bestSide = -1;
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < scores[0].Length; j++)
					{
						bool isBetter = scores[i][j] > bestScore;
						if (isBetter)
						{
							bestScore = scores[i][j];
							bestSide = i;
							sizeIndex = j;
						}
					}
				}
				// The best side's neighbour with the higher score for the chosen size decides: the
				// next side if it is stronger, otherwise the best side itself, plus 2 modulo 4.
				// Best side 3 with side 0 stronger gives Rotation 2.
				int previousSide = (bestSide != 0) ? (bestSide - 1) : 3;
				int nextSide = (bestSide != 3) ? (bestSide + 1) : 0;
				bool nextIsStronger = scores[nextSide][sizeIndex] > scores[previousSide][sizeIndex];
				if (nextIsStronger)
				{
					this.Rotation = nextSide;
				}
				else
				{
					this.Rotation = bestSide;
				}
				this.Rotation += 2;
				bool rotationWraps = this.Rotation > 3;
				if (rotationWraps)
				{
					this.Rotation -= 4;
				}
				// Regions per side follow index ranges: 0-8 one, 9-14 two, 15-20 four, 21-23 six.
				// Index 10 (36 modules) has a 32x32 mapping in 2x2 regions of 16x16.
				bool singleRegion = sizeIndex < 9;
				if (singleRegion)
				{
					regionColumns = 1;
					regionRows = 1;
				}
				else
				{
					bool twoRegions = sizeIndex < 15;
					if (twoRegions)
					{
						regionColumns = 2;
						regionRows = 2;
					}
					else
					{
						bool fourRegions = sizeIndex < 21;
						if (fourRegions)
						{
							regionColumns = 4;
							regionRows = 4;
						}
						else
						{
							bool sixRegions = sizeIndex < 24;
							if (sixRegions)
							{
								regionColumns = 6;
								regionRows = 6;
							}
						}
					}
				}
			}
			else
			{
				int firstLength = this.CornerDistance(0, 1);
				int secondLength = this.CornerDistance(1, 2);
				// The longer pair of opposite sides gets the long candidates and the other pair
				// the short ones. Score arrays thus have 5 or 3 entries, and sizeIndex starts as a
				// position in one list, mapped to 24-29 below.
				scores[0] = this.MeasureTiming(0, 1, (firstLength >= secondLength) ? this.rectangleLongSides : this.rectangleShortSides);
				scores[1] = this.MeasureTiming(1, 2, (firstLength >= secondLength) ? this.rectangleShortSides : this.rectangleLongSides);
				scores[2] = this.MeasureTiming(2, 3, (firstLength >= secondLength) ? this.rectangleLongSides : this.rectangleShortSides);
				scores[3] = this.MeasureTiming(3, 0, (firstLength >= secondLength) ? this.rectangleShortSides : this.rectangleLongSides);
				int bestScore = -1;
				int bestSide = -1;
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < scores[i].Length; j++)
					{
						bool isBetter = scores[i][j] > bestScore;
						if (isBetter)
						{
							bestScore = scores[i][j];
							bestSide = i;
							sizeIndex = j;
						}
					}
				}
				bool isShortSide = scores[bestSide].Length == 3;
				if (isShortSide)
				{
					this.Rotation = bestSide + 2;
					bool rotationWraps = this.Rotation > 3;
					if (rotationWraps)
					{
						this.Rotation -= 4;
					}
					int previousSide = (bestSide != 0) ? (bestSide - 1) : 3;
					bool isFirst = sizeIndex == 0;
					if (isFirst)
					{
						// The previous side, a long one, chooses between sizes of the same height:
						// 8 becomes 24 (8x18) when 18 outscores 32 there, else 25 (8x32); 12
						// compares 26 with 36 and 16 compares 36 with 48.
						sizeIndex = ((scores[previousSide][0] > scores[previousSide][1]) ? 24 : 25);
					}
					else
					{
						bool isSecond = sizeIndex == 1;
						if (isSecond)
						{
							sizeIndex = ((scores[previousSide][2] > scores[previousSide][3]) ? 26 : 27);
						}
						else
						{
							bool isThird = sizeIndex == 2;
							if (isThird)
							{
								sizeIndex = ((scores[previousSide][3] > scores[previousSide][4]) ? 28 : 29);
							}
						}
					}
				}
				else
				{
					// Each long length fixes one size except 36, shared by 12x36 and 16x36, which
					// the next side decides by comparing its 12 and 16 scores.
					this.Rotation = bestSide + 3;
					bool rotationWraps = this.Rotation > 3;
					if (rotationWraps)
					{
						this.Rotation -= 4;
					}
					int nextSide = (bestSide != 3) ? (bestSide + 1) : 0;
					bool isFirst = sizeIndex == 0;
					if (isFirst)
					{
						sizeIndex = 24;
					}
					else
					{
						bool isSecond = sizeIndex == 1;
						if (isSecond)
						{
							sizeIndex = 25;
						}
						else
						{
							bool isThird = sizeIndex == 2;
							if (isThird)
							{
								sizeIndex = 26;
							}
							else
							{
								bool isFourth = sizeIndex == 3;
								if (isFourth)
								{
									sizeIndex = ((scores[nextSide][1] > scores[nextSide][2]) ? 27 : 28);
								}
								else
								{
									bool isFifth = sizeIndex == 4;
									if (isFifth)
									{
										sizeIndex = 29;
									}
								}
							}
						}
					}
				}
				// Rectangles have one region row; 8x18 and 12x26 have one region across, the
				// others two.
				switch (sizeIndex)
				{
				case 24:
				case 26:
					regionColumns = 1;
					break;
				default:
					regionColumns = 2;
					break;
				}
				regionRows = 1;
			}
			int columns;
			int rows;
			// Full symbol sizes including borders, e.g. 8 by 18 for index 24; squares use
			// squareSizes for both.
			switch (sizeIndex)
			{
			case 24:
				rows = 8;
				columns = 18;
				break;
			case 25:
				rows = 8;
				columns = 32;
				break;
			case 26:
				rows = 12;
				columns = 26;
				break;
			case 27:
				rows = 12;
				columns = 36;
				break;
			case 28:
				rows = 16;
				columns = 36;
				break;
			case 29:
				rows = 16;
				columns = 48;
				break;
			default:
				columns = this.squareSizes[sizeIndex];
				rows = this.squareSizes[sizeIndex];
				break;
			}
			double[] cornerX = new double[4];
			double[] cornerY = new double[4];
			// After this, corners 0-3 are indexed in the chosen rotation.
			for (int k = 0; k < 4; k++)
			{
				int corner = this.Rotation + k;
				bool cornerWraps = corner > 3;
				if (cornerWraps)
				{
					corner -= 4;
				}
				cornerX[k] = this.Points.XCoords[corner];
				cornerY[k] = this.Points.YCoords[corner];
			}
			Point2D[][] gridPoints = new Point2D[regionColumns + 1][];
			for (int c = 0; c < regionColumns + 1; c++)
			{
				gridPoints[c] = new Point2D[regionRows + 1];
			}
			// The same offset is added to every grid point: the mean of one module's x step along
			// edge 0→3 and along edge 3→2, and likewise for y along 0→1 and 1→2.
			double shiftX = ((cornerX[3] - cornerX[0]) / columns + (cornerX[2] - cornerX[3]) / rows) / 2.0;
			double shiftY = ((cornerY[1] - cornerY[0]) / rows + (cornerY[2] - cornerY[1]) / columns) / 2.0;
			for (int row = 0; row <= regionRows; row++)
			{
				// Each grid point is where the line joining matching points on edges 0→1 and 3→2
				// crosses the line joining matching points on edges 0→3 and 1→2, found by the
				// two-line determinant formula. With regionRows 2, row 1 uses the midpoints of
				// edges 0→1 and 3→2.
				double rowStartX = cornerX[0] + (cornerX[1] - cornerX[0]) * row / regionRows;
				double rowStartY = cornerY[0] + (cornerY[1] - cornerY[0]) * row / regionRows;
				double rowEndX = cornerX[3] + (cornerX[2] - cornerX[3]) * row / regionRows;
				double rowEndY = cornerY[3] + (cornerY[2] - cornerY[3]) * row / regionRows;
				for (int column = 0; column <= regionColumns; column++)
				{
					double columnStartX = cornerX[0] + (cornerX[3] - cornerX[0]) * column / regionColumns;
					double columnStartY = cornerY[0] + (cornerY[3] - cornerY[0]) * column / regionColumns;
					double columnEndX = cornerX[1] + (cornerX[2] - cornerX[1]) * column / regionColumns;
					double columnEndY = cornerY[1] + (cornerY[2] - cornerY[1]) * column / regionColumns;
					double numeratorX = (rowEndX - rowStartX) * (columnStartX * columnEndY - columnEndX * columnStartY) - (columnEndX - columnStartX) * (rowStartX * rowEndY - rowEndX * rowStartY);
					double numeratorY = (columnStartY - columnEndY) * (rowStartX * rowEndY - rowEndX * rowStartY) - (rowStartY - rowEndY) * (columnStartX * columnEndY - columnEndX * columnStartY);
					double denominator = (rowStartX - rowEndX) * (columnStartY - columnEndY) - (rowStartY - rowEndY) * (columnStartX - columnEndX);
					gridPoints[column][row] = new Point2D(numeratorX / denominator + shiftX, numeratorY / denominator + shiftY);
				}
			}
			this.Cells = new AlignmentLocator[regionColumns][];
			for (int c = 0; c < this.Cells.Length; c++)
			{
				this.Cells[c] = new AlignmentLocator[regionRows];
			}
			for (int row = 0; row < regionRows; row++)
			{
				for (int column = 0; column < regionColumns; column++)
				{
					Point2D[] corners = new Point2D[4];
					// TryDecode relies on this corner order when it copies corners between
					// neighbouring regions.
					corners[0] = gridPoints[column][row];
					corners[1] = gridPoints[column][row + 1];
					corners[2] = gridPoints[column + 1][row + 1];
					corners[3] = gridPoints[column + 1][row];
					this.Cells[column][row] = new AlignmentLocator(this, corners, regionColumns, regionRows, column, row);
				}
			}
			return sizeIndex;
		}

		/// <summary>
		/// Indexed [sizeIndex][row][column] and filled lazily by BuildPlacement; being static, each
		/// map is built once and then shared by all decoders.
		/// </summary>
		private static short[][][] placementMaps = new short[SymbolSizeCount][][];
	}
}

namespace Barcodes
{
	/// <summary>
	/// Reed-Solomon decoder over GF(256), or GF(64) for Australia Post, that solves its syndrome equations by Gaussian
	/// elimination.
	/// </summary>
	internal class ReedSolomonDecoder
	{
		/// <summary>
		/// Australia Post's 6-bit symbols: GF(64) over x^6+x+1, roots from α^1 as for DataMatrix.
		/// </summary>
		public ReedSolomonDecoder() : this(true, 6)
		{
		}

		public ReedSolomonDecoder(bool dmFlag, int bits = 8)
		{
			// 301 is x^8+x^5+x^3+x^2+1 and 285 is x^8+x^4+x^3+x^2+1. All tables below depend on
			// this choice.
			if (dmFlag)
			{
				this.primitivePolynomial = 301;
			}
			else
			{
				this.primitivePolynomial = 285;
			}
			// DataMatrix's generator roots start at α^1, QR's at α^0.
			this.firstRoot = dmFlag ? 1 : 0;
			this.maxErrors = 37;
			if (bits == 6)
			{
				this.primitivePolynomial = 67;
				this.fieldSize = 64;
				this.fieldMax = 63;
			}
			this.tableSize = this.fieldSize;
			this.expTable = new int[this.fieldMax];
			this.logTable = new int[this.fieldSize];
			for (int i = 0; i < this.fieldSize; i++)
			{
				this.logTable[i] = 0;
			}
			// Builds expTable[j] = α^j for j in 0..fieldMax-1 (254 in GF(256), 62 in GF(64)).
			// logTable[0] stays 0 and means nothing, so zero must be handled separately. With 285,
			// α^8 = 256 XOR 285 = 29.
			int value = 1;
			for (int j = 0; j < this.fieldMax; j++)
			{
				this.expTable[j] = value;
				this.logTable[value] = j;
				value <<= 1;
				if (value >= this.fieldSize)
				{
					value ^= this.primitivePolynomial;
				}
			}
			this.termLogs = new int[this.tableSize];
			this.syndromes = new int[this.tableSize];
			// Matrix rows are maxErrors ints apart. The same buffer holds the locator system first
			// and then the value system.
			this.matrix = new int[this.maxErrors * (this.maxErrors + 10)];
			this.errorValues = new int[this.maxErrors];
			this.errorPositions = new int[this.maxErrors];
		}

		/// <summary>
		/// Blocks are interleaved: block i's codeword n sits at i + n*blockCount. Returns the count
		/// corrected, 0 when clean, or -1 when a block fails. Blocks fixed before a failure stay
		/// changed.
		/// </summary>
		internal int DecodeBlock(int[] codewords, int sizeIndex)
		{
			int dataCount = this.dataCounts[sizeIndex];
			int eccCount = this.eccCounts[sizeIndex];
			int blockCount = this.blockCounts[sizeIndex];
			int blockData = dataCount;
			int corrected = 0;
			for (int i = 0; i < blockCount; i++)
			{
				// From the ninth block on, blocks hold one data codeword fewer. Size index 23 has 10
				// blocks of 156, two of them with 155.
				if (i == 8)
				{
					blockData--;
				}
				this.blockLength = blockData + eccCount;
				this.ComputeSyndromes(codewords, this.blockLength, eccCount / 2, blockCount, i);
				// The rank of the syndrome system is the error count, at most eccCount/2.
				int errorCount = this.Eliminate(eccCount / 2);
				if (errorCount <= 0)
				{
					continue;
				}
				if (this.matrix[0] == 0)
				{
					return -1;
				}
				this.BackSubstitute(errorCount);
				if (this.FindErrorPositions(errorCount) == 0)
				{
					return -1;
				}
				this.BuildValueMatrix(errorCount);
				if (this.Eliminate(errorCount) != errorCount)
				{
					return -1;
				}
				this.BackSubstitute(errorCount);
				for (int j = 0; j < errorCount; j++)
				{
					// Positions count back from the block end; 0 stands for 255, which only a GF(256)
					// block of 255 codewords reaches.
					int position = this.blockLength - ((this.errorPositions[j] != 0) ? this.errorPositions[j] : 255);
					codewords[i + position * blockCount] ^= this.errorValues[j];
				}
				corrected += errorCount;
			}
			return corrected;
		}

		/// <summary>
		/// Same steps as DecodeBlock, for one non-interleaved block with explicit sizes.
		/// </summary>
		internal int DecodeRow(int[] codewords, int dataCount, int eccCount)
		{
			int blockCount = 1;
			int blockData = dataCount;
			int corrected = 0;
			for (int i = 0; i < blockCount; i++)
			{
				if (i == 8)
				{
					blockData--;
				}
				this.blockLength = blockData + eccCount;
				this.ComputeSyndromes(codewords, this.blockLength, eccCount / 2, blockCount, i);
				int errorCount = this.Eliminate(eccCount / 2);
				if (errorCount <= 0)
				{
					continue;
				}
				if (this.matrix[0] == 0)
				{
					return -1;
				}
				this.BackSubstitute(errorCount);
				if (this.FindErrorPositions(errorCount) == 0)
				{
					return -1;
				}
				this.BuildValueMatrix(errorCount);
				if (this.Eliminate(errorCount) != errorCount)
				{
					return -1;
				}
				this.BackSubstitute(errorCount);
				for (int j = 0; j < errorCount; j++)
				{
					// From α^0 the solved values are the errors divided by their locators.
					codewords[i + (this.blockLength - ((this.errorPositions[j] != 0) ? this.errorPositions[j] : 255)) * blockCount] ^= this.Multiply(this.errorValues[j], this.expTable[(1 - this.firstRoot) * this.errorPositions[j]]);
				}
				corrected += errorCount;
			}
			return corrected;
		}

		/// <summary>
		/// Zero has no logarithm, so a zero operand gives 0. With 285, 2×128: logs 1+7 = 8, giving
		/// 29.
		/// </summary>
		private int Multiply(int left, int right)
		{
			if (left == 0 || right == 0)
			{
				return 0;
			}
			int log = this.logTable[left] + this.logTable[right];
			if (log >= this.fieldMax)
			{
				log -= this.fieldMax;
			}
			return this.expTable[log];
		}

		private int Divide(int left, int right)
		{
			// A zero divisor yields 0 rather than failing.
			if (left == 0 || right == 0)
			{
				return 0;
			}
			int log = this.logTable[left] - this.logTable[right];
			if (log < 0)
			{
				log += this.fieldMax;
			}
			if (log >= this.fieldMax)
			{
				log -= this.fieldMax;
			}
			return this.expTable[log];
		}

		/// <summary>
		/// Weights codeword i by α^(length−i), so syndrome j is the sum of c_i·α^((j+firstRoot)(length−i)).
		/// fieldMax (255, or 63 in GF(64)) marks zero codewords, which have no log. It then fills
		/// half rows of the augmented matrix, row r holding syndromes r..r+half.
		/// </summary>
		private void ComputeSyndromes(int[] codewords, int length, int half, int stride, int offset)
		{
			for (int i = 0; i < length; i++)
			{
				int value = codewords[offset + i * stride];
				int log = (value != 0) ? this.logTable[value] : this.fieldMax;
				if (log != this.fieldMax)
				{
					log += (length - i) * this.firstRoot;
					log = ((log < this.fieldMax) ? log : (log - this.fieldMax));
				}
				this.termLogs[i] = log;
			}
			int j;
			for (j = 0; j < half * 2; j++)
			{
				this.syndromes[j] = 0;
				for (int k = 0; k < length; k++)
				{
					if (this.termLogs[k] != this.fieldMax)
					{
						this.syndromes[j] ^= this.expTable[this.termLogs[k]];
						int next = this.termLogs[k] + (length - k);
						this.termLogs[k] = ((next < this.fieldMax) ? next : (next - this.fieldMax));
					}
				}
			}
			int row = 0;
			int index = 0;
			while (index < this.maxErrors * half)
			{
				for (j = 0; j <= half; j++)
				{
					this.matrix[index + j] = this.syndromes[row + j];
				}
				index += this.maxErrors;
				row++;
			}
		}

		/// <summary>
		/// Eliminates over GF(256) or GF(64) on a size×(size+1) augmented matrix. A column
		/// without a pivot costs one row, so the return value is the rank.
		/// </summary>
		private int Eliminate(int size)
		{
			int pivotRow = 0;
			int column = 0;
			while (column < size)
			{
				bool hasPivot = true;
				if (this.matrix[column + this.maxErrors * pivotRow] == 0)
				{
					int swapRow = pivotRow + 1;
					while (swapRow < size && this.matrix[column + this.maxErrors * swapRow] == 0)
					{
						swapRow++;
					}
					if (swapRow < size)
					{
						for (int j = column; j <= size; j++)
						{
							int temp = this.matrix[j + this.maxErrors * swapRow];
							this.matrix[j + this.maxErrors * swapRow] = this.matrix[j + this.maxErrors * pivotRow];
							this.matrix[j + this.maxErrors * pivotRow] = temp;
						}
					}
					if (swapRow == size)
					{
						pivotRow--;
						hasPivot = false;
					}
				}
				if (hasPivot)
				{
					for (int k = pivotRow + 1; k < size; k++)
					{
						if (this.matrix[column + this.maxErrors * k] != 0)
						{
							int factor = this.Divide(this.matrix[column + this.maxErrors * k], this.matrix[column + this.maxErrors * pivotRow]);
							this.matrix[column + this.maxErrors * k] = 0;
							for (int l = column + 1; l <= size; l++)
							{
								this.matrix[l + this.maxErrors * k] ^= this.Multiply(factor, this.matrix[l + this.maxErrors * pivotRow]);
							}
						}
					}
				}
				column++;
				pivotRow++;
			}
			return pivotRow;
		}

		/// <summary>
		/// Solves the triangular system into errorValues. That array holds the locator coefficients
		/// first and the error magnitudes later.
		/// </summary>
		private void BackSubstitute(int size)
		{
			for (int i = size - 1; i >= 0; i--)
			{
				int value = this.matrix[size + this.maxErrors * i];
				for (int j = size - 1; j > i; j--)
				{
					value ^= this.Multiply(this.errorValues[j], this.matrix[j + this.maxErrors * i]);
				}
				this.errorValues[i] = this.Divide(value, this.matrix[i + this.maxErrors * i]);
			}
		}

		/// <summary>
		/// Chien search: each step lowers term k's log by k+1 and tests whether 1 plus the terms is
		/// 0. Returns 1 only if size roots are found within blockLength.
		/// </summary>
		private int FindErrorPositions(int size)
		{
			int found = 0;
			int[] logs = new int[this.maxErrors];
			for (int i = 0; i < size; i++)
			{
				logs[i] = this.logTable[this.errorValues[size - 1 - i]];
			}
			for (int j = 1; j <= this.blockLength; j++)
			{
				int sum = 1;
				for (int k = 0; k < size; k++)
				{
					logs[k] -= k + 1;
					if (logs[k] < 0)
					{
						logs[k] += this.fieldMax;
					}
					// A zero coefficient has no log and adds nothing.
					if (this.errorValues[size - 1 - k] != 0)
					{
						sum ^= this.expTable[logs[k]];
					}
				}
				if (sum == 0)
				{
					this.errorPositions[found] = ((j >= 255) ? 0 : j);
					if (++found >= size)
					{
						break;
					}
				}
			}
			if (found >= size)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Row j, column k holds α^(position_k·(j+1)), and the last column holds syndrome j.
		/// </summary>
		private void BuildValueMatrix(int size)
		{
			int[] positions = new int[this.maxErrors];
			int[] powers = new int[this.maxErrors];
			for (int i = 0; i < size; i++)
			{
				positions[i] = (powers[i] = this.errorPositions[i]);
			}
			for (int j = 0; j < size; j++)
			{
				int k;
				for (k = 0; k < size; k++)
				{
					this.matrix[k + this.maxErrors * j] = this.expTable[powers[k]];
					powers[k] += positions[k];
					if (powers[k] >= this.fieldMax)
					{
						powers[k] -= this.fieldMax;
					}
				}
				this.matrix[k + this.maxErrors * j] = this.syndromes[j];
			}
		}

		/// <summary>
		/// dataCounts, eccCounts and blockCounts share the size index and must stay parallel.
		/// Counts are per block.
		/// </summary>
		private int[] dataCounts = new int[]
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

		private int[] eccCounts = new int[]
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

		private int fieldSize = 256;

		private int fieldMax = 255;

		private int primitivePolynomial;

		private int firstRoot;

		private int[] expTable;

		private int[] logTable;

		private int tableSize;

		private int maxErrors;

		private int[] termLogs;

		private int[] syndromes;

		private int[] matrix;

		private int[] errorValues;

		private int[] errorPositions;

		private int blockLength;
	}
}

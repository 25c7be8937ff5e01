/*
 * Mutable state for a table-based decoder: image dimensions, code sizes, clear and end values,
 * dictionary arrays, a small byte buffer, and counters for rows, passes, phases and stages. The
 * constructor allocates three channel counts, two palette slots, a 20-byte buffer, and 64-entry
 * code, chain and depth arrays. The remaining references stay null until filled elsewhere.
 */
namespace Coding
{
	internal class DecoderState
	{
		internal int ImageWidth;
		internal int ImageHeight;
		internal int PixelCount;
		internal int RowStride;
		internal int BitDepth;
		internal int ClearCodeValue;
		internal int EndCodeValue;
		internal int NextCode;
		internal int CodeSize;
		internal int MaxCode;
		internal int ChunkCount;
		internal int ChunkIndex;
		internal byte[] Pixels;
		internal int[] ChannelCounts;
		internal byte[][][] Palettes;
		internal int[][] Prefixes;
		internal int[][] Suffixes;
		internal CodingState[] Tables;
		internal int[][] TableLengths;
		internal int BlockIndex;
		internal byte[] Buffer;
		internal int BlockCount;
		internal int LineIndex;
		internal int LineCount;
		internal int PassIndex;
		internal int PassCount;
		internal int Offset;
		internal int[] Codes;
		internal int[] Chains;
		internal int[] Depths;
		internal int OffsetLimit;
		internal int Phase;
		internal int Step;
		internal int PhaseCount;
		internal int StepCount;
		internal int Row;
		internal int RowCount;
		internal int Column;
		internal int ColumnCount;
		internal int Stage;
		internal int StageCount;
		internal DecoderState()
		{
			this.ChannelCounts = new int[3];
			this.Palettes = new byte[2][][];
			this.Buffer = new byte[20];
			this.BlockCount = 0;
			this.Codes = new int[64];
			this.Chains = new int[64];
			this.Depths = new int[64];
			this.PhaseCount = 0;
			this.Row = 0;
		}
	}
}

/*
 * Holds the fixed parameters of a Deflate compressor: block types, window and hash sizes, match
 * length limits and tuning tables for each level. The tables are indexed by compression level 0 to
 * 9, and CompressionFunction picks the stored, fast or slow routine for each level.
 */
using System;

namespace Compression.Deflate
{
	internal class CompressionConstants
	{
		internal const bool Debugging = false;

		internal const int StoredBlock = 0;

		internal const int StaticTrees = 1;

		internal const int DynamicTrees = 2;

		internal const int PresetDictionary = 32;

		internal const int DefaultMemLevel = 8;

		internal const int MaxMatch = 258;

		internal const int MinMatch = 3;

		internal const int MaxWindowBits = 15;

		internal const int WindowSize = 32768;

		/// <summary>
		/// Each mask is its size minus one, so value &amp; mask wraps an index into the 32768-entry
		/// buffer.
		/// </summary>
		internal const int WindowMask = 32767;

		internal const int HashBits = 15;

		internal const int HashSize = 32768;

		internal const int HashMask = 32767;

		internal const int HashShift = 5;

		internal const int MinLookahead = 262;

		/// <summary>
		/// This is the window size less the minimum lookahead: 32768 - 262 = 32506.
		/// </summary>
		internal const int MaxDistance = 32506;

		internal const int PendingBufferSize = 65536;

		internal const int DeflateStored = 0;

		internal const int DeflateFast = 1;

		internal const int DeflateSlow = 2;

		/// <summary>
		/// Evaluates to 65531.
		/// </summary>
		internal static int MaxBlockSize = Math.Min(65535, 65531);

		internal static int[] GoodLength = new int[]
		{
			0, 4, 4, 4, 4, 8, 8, 8, 32, 32
		};

		internal static int[] MaxLazy = new int[]
		{
			0, 4, 5, 6, 4, 16, 16, 32, 128, 258
		};

		internal static int[] NiceLength = new int[]
		{
			0, 8, 16, 32, 16, 32, 128, 128, 258, 258
		};

		internal static int[] MaxChain = new int[]
		{
			0, 4, 8, 32, 16, 32, 128, 256, 1024, 4096
		};

		/// <summary>
		/// Level 0 maps to DeflateStored, levels 1 to 4 map to DeflateFast, and levels 5 to 9 map
		/// to DeflateSlow.
		/// </summary>
		internal static int[] CompressionFunction = new int[]
		{
			0, 1, 1, 1, 1, 2, 2, 2, 2, 2
		};

		public CompressionConstants()
		{
		}
	}
}

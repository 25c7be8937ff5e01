using System;

namespace Compression.Deflate
{
	internal class CompressionConstants
	{
		/// <summary>
		/// Being a constant, any branch on it is fixed when compiled.
		/// </summary>
		internal const bool UseFastPath = false;

		internal const int ZeroValue = 0;

		internal const int OneValue = 1;

		internal const int TwoValue = 2;

		internal const int ThirtyTwoValue = 32;

		internal const int EightValue = 8;

		internal const int Value258 = 258;

		internal const int ThreeValue = 3;

		internal const int FifteenValue = 15;

		/// <summary>
		/// 32768 is 2 to the 15th; the two 32767 values are one less.
		/// </summary>
		internal const int HalfWordLimit = 32768;

		internal const int SignedMaxLimit = 32767;

		internal const int NibbleMask = 15;

		internal const int SignBitValue = 32768;

		internal const int SignedMaxValue = 32767;

		internal const int FiveValue = 5;

		internal const int Value262 = 262;

		internal const int LargeLimit = 32506;

		/// <summary>
		/// 2 to the 16th.
		/// </summary>
		internal const int WordRange = 65536;

		internal const int ZeroAltValue = 0;

		internal const int OneAltValue = 1;

		internal const int TwoAltValue = 2;

		/// <summary>
		/// Always 65531, the smaller argument.
		/// </summary>
		internal static int MaxRangeLimit = Math.Min(65535, 65531);

		/// <summary>
		/// These five tables each hold ten entries, and position 0 is zero in every one.
		/// </summary>
		internal static int[] GroupSizes = new int[]
		{
			0, 4, 4, 4, 4, 8, 8, 8, 32, 32
		};

		internal static int[] OffsetBase = new int[]
		{
			0, 4, 5, 6, 4, 16, 16, 32, 128, 258
		};

		internal static int[] LimitTable = new int[]
		{
			0, 8, 16, 32, 16, 32, 128, 128, 258, 258
		};

		internal static int[] StepTable = new int[]
		{
			0, 4, 8, 32, 16, 32, 128, 256, 1024, 4096
		};

		internal static int[] BitCounts = new int[]
		{
			0, 1, 1, 1, 1, 2, 2, 2, 2, 2
		};

		public CompressionConstants()
		{
		}
	}
}

namespace Imaging.Tiff
{
	internal class WriterState
	{
		internal int Orientation;
		internal int StripByteCountsPosition;
		internal int JpegLengthPosition;
		internal int DataPosition;
	}

	internal class CompressionState
	{
		internal int CodeLength;
		internal int FreeBits;
		internal int WordIndex;
		internal short[] Words;
		internal byte[] Output;
		internal int[] ByteMap;
		internal CodeTables Tables;
	}

	/// <summary>
	/// A tag written after the standard ones; Next links the list.
	/// </summary>
	internal class ExtraTag
	{
		internal int Tag;
		internal int Length;
		internal int Value;
		internal byte[] Data;
		internal object Next;
	}
}

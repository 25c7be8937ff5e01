namespace Compression.Deflate
{
	/// <summary>
	/// A byte buffer of fixed size with a write position.
	/// </summary>
	internal class BufferBase
	{
		internal byte[] Buffer;

		internal int Position;

		internal BufferBase(int size)
		{
			Buffer = new byte[size];
		}
	}
}

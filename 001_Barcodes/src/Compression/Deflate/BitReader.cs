namespace Compression.Deflate
{
	/// <summary>
	/// Reads the bits of a byte array least significant first, as deflate data is packed.
	/// </summary>
	internal class BitReader
	{
		private byte[] input;
		private int position;
		private uint bits;
		private int bitCount;

		internal BitReader(byte[] input)
		{
			this.input = input;
		}

		internal int AvailableBits => bitCount + (input.Length - position) * 8;

		/// <summary>
		/// The next count bits without dropping them, or -1 when fewer are left.
		/// </summary>
		internal int PeekBits(int count)
		{
			while (bitCount < count && position < input.Length)
			{
				bits |= (uint)input[position++] << bitCount;
				bitCount += 8;
			}
			if (bitCount < count)
			{
				return -1;
			}
			return (int)(bits & ((1u << count) - 1));
		}

		internal void DropBits(int count)
		{
			bits >>= count;
			bitCount -= count;
		}
	}

	internal class BitUtil
	{
		/// <summary>
		/// Reverses the low 16 bits.
		/// </summary>
		internal static int Reverse16(int value)
		{
			int result = 0;
			for (int i = 0; i < 16; i++)
			{
				result = result << 1 | value >> i & 1;
			}
			return result;
		}
	}
}

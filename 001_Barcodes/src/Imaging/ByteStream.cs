/*
 * Wraps a Stream for positioned reads and writes of bytes and of 1-, 2- and 4-byte integers in
 * either byte order. Integer reads go through ReadValue, which fills a fresh array via Read and
 * shifts each byte into place. Integer writes go through WriteValue, which splits the value into
 * bytes for Write. MemoryByteStream keeps the MemoryStream it writes into as Buffer.
 */
using System.IO;

namespace Imaging
{
	/// <summary>
	/// Seekable reader and writer over a stream. Calls without a byte-order flag are big-endian; a
	/// true flag means big-endian, false little-endian.
	/// </summary>
	internal class ByteStream
	{
		private Stream stream;

		/// <summary>
		/// Bytes got by the last read.
		/// </summary>
		internal int BytesRead;

		internal ByteStream(Stream stream)
		{
			this.stream = stream;
		}

		internal long Seek(long position) => stream.Seek(position, SeekOrigin.Begin);
		internal int SeekRelative(long delta) => (int)stream.Seek(delta, SeekOrigin.Current);
		internal int GetPosition() => (int)stream.Position;

		internal int Read(byte[] buffer, int offset, int count)
		{
			int total = 0;
			int read;
			// Stream.Read may return fewer bytes than asked for, so this loops until count is
			// reached or a read returns 0 at the end of the stream; in that case total stays below
			// count.
			while (total < count && (read = stream.Read(buffer, offset + total, count - total)) > 0)
			{
				total += read;
			}
			BytesRead = total;
			return total;
		}

		private long ReadValue(int size, bool bigEndian)
		{
			byte[] bytes = new byte[size];
			Read(bytes, 0, size);
			long value = 0;
			for (int i = 0; i < size; i++)
			{
				// Example: bytes 12 34 (hex) give 0x1234 big-endian and 0x3412 little-endian. If
				// the stream ends early, the unread bytes stay 0 in the fresh array and are used
				// as zeros.
				value |= (long)bytes[i] << 8 * (bigEndian ? size - 1 - i : i);
			}
			return value;
		}

		internal byte ReadByte() => (byte)ReadValue(1, true);
		/// <summary>
		/// The cast keeps the low 16 bits, so bytes FF FF read as -1 here but as 65535 through
		/// ReadUInt16.
		/// </summary>
		internal short ReadInt16(bool bigEndian) => (short)ReadValue(2, bigEndian);
		internal short ReadInt16() => ReadInt16(true);
		internal ushort ReadUInt16(bool bigEndian = true) => (ushort)ReadValue(2, bigEndian);
		internal int ReadInt32(bool bigEndian) => (int)ReadValue(4, bigEndian);
		internal int ReadInt32() => ReadInt32(true);
		internal uint ReadUInt32(bool bigEndian) => (uint)ReadValue(4, bigEndian);

		internal int Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
			return count;
		}

		private int WriteValue(long value, int size, bool bigEndian)
		{
			byte[] bytes = new byte[size];
			for (int i = 0; i < size; i++)
			{
				// Example: 0x1234 in two bytes is written as 12 34 big-endian and 34 12
				// little-endian; any bits above size bytes are dropped.
				bytes[i] = (byte)(value >> 8 * (bigEndian ? size - 1 - i : i));
			}
			return Write(bytes, 0, size);
		}

		internal int WriteByte(byte value) => WriteValue(value, 1, true);
		internal int WriteUInt16(ushort value) => WriteValue(value, 2, true);
		internal int WriteUInt16(ushort value, bool bigEndian) => WriteValue(value, 2, bigEndian);
		internal int WriteInt16(short value) => WriteValue(value, 2, true);
		internal int WriteInt16(short value, bool bigEndian) => WriteValue(value, 2, bigEndian);
		internal int WriteUInt32(uint value, bool bigEndian) => WriteValue(value, 4, bigEndian);
		internal int WriteInt32(int value) => WriteValue(value, 4, true);
		internal int WriteInt32(int value, bool bigEndian) => WriteValue(value, 4, bigEndian);
	}

	/// <summary>
	/// The same writes into a buffer of its own.
	/// </summary>
	internal class MemoryByteStream : ByteStream
	{
		internal MemoryStream Buffer;

		internal MemoryByteStream(int capacity) : this(new MemoryStream(capacity))
		{
		}

		/// <summary>
		/// One MemoryStream is both the base stream and Buffer, so Buffer holds every written byte
		/// and shares the stream position.
		/// </summary>
		private MemoryByteStream(MemoryStream buffer) : base(buffer)
		{
			Buffer = buffer;
		}
	}

	internal class BmpFileHeader
	{
		internal ushort Type;
		internal uint FileSize;
		internal ushort Reserved1;
		internal ushort Reserved2;
		internal uint DataOffset;
	}

	/// <summary>
	/// One node of the LZW encoders' string tree.
	/// </summary>
	internal class CodeEntry
	{
		internal short FirstChild;
		internal short NextSibling;
		internal byte Suffix;
	}

	internal class ByteSwap
	{
		/// <summary>
		/// The mask strips the sign bits that the arithmetic shift brings in: 0x1234 becomes
		/// 0x3412, and 0x80FF becomes 0xFF80.
		/// </summary>
		internal static short Swap16(short value) => (short)(value >> 8 & 255 | value << 8);

		internal static int Swap32(int value) => (int)((uint)value >> 24 | (uint)value >> 8 & 0xFF00 | (uint)value << 8 & 0xFF0000 | (uint)value << 24);

		internal static void Swap16(short[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = Swap16(values[i]);
			}
		}

		internal static void Clear(byte[] buffer, int offset, int count) => System.Array.Clear(buffer, offset, count);
	}
}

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
		internal int ResultState;

		internal ByteStream(Stream stream)
		{
			this.stream = stream;
		}

		internal long method_0(long position) => stream.Seek(position, SeekOrigin.Begin);
		internal long Seek(long position) => method_0(position);
		internal int method_1(long delta) => (int)stream.Seek(delta, SeekOrigin.Current);
		internal int SeekRelative(long delta) => method_1(delta);
		internal int Skip(int count) => method_1(count);
		internal int GetPosition() => (int)stream.Position;

		internal int method_11(byte[] buffer, int offset, int count)
		{
			int total = 0;
			int read;
			while (total < count && (read = stream.Read(buffer, offset + total, count - total)) > 0)
			{
				total += read;
			}
			ResultState = total;
			return total;
		}

		internal int Read(byte[] buffer, int offset, int count) => method_11(buffer, offset, count);

		private long ReadValue(int size, bool bigEndian)
		{
			byte[] bytes = new byte[size];
			method_11(bytes, 0, size);
			long value = 0;
			for (int i = 0; i < size; i++)
			{
				value |= (long)bytes[i] << 8 * (bigEndian ? size - 1 - i : i);
			}
			return value;
		}

		internal byte method_3() => (byte)ReadValue(1, true);
		internal byte ReadByte() => method_3();
		internal short method_7(bool bigEndian) => (short)ReadValue(2, bigEndian);
		internal short method_6() => method_7(true);
		internal short ReadInt16() => method_7(true);
		internal short ReadInt16(bool bigEndian) => method_7(bigEndian);
		internal ushort ReadUInt16(bool bigEndian = true) => (ushort)ReadValue(2, bigEndian);
		internal int method_10(bool bigEndian) => (int)ReadValue(4, bigEndian);
		internal int J() => method_10(true);
		internal int ReadInt32() => method_10(true);
		internal int ReadInt32(bool bigEndian) => method_10(bigEndian);
		internal uint ReadUInt32(bool bigEndian) => (uint)ReadValue(4, bigEndian);

		internal int method_21(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
			return count;
		}

		internal int Write(byte[] buffer, int offset, int count) => method_21(buffer, offset, count);

		private int WriteValue(long value, int size, bool bigEndian)
		{
			byte[] bytes = new byte[size];
			for (int i = 0; i < size; i++)
			{
				bytes[i] = (byte)(value >> 8 * (bigEndian ? size - 1 - i : i));
			}
			return method_21(bytes, 0, size);
		}

		internal int method_12(byte value) => WriteValue(value, 1, true);
		internal int WriteByte(byte value) => method_12(value);
		internal int method_13(ushort value) => WriteValue(value, 2, true);
		internal int method_14(ushort value, bool bigEndian) => WriteValue(value, 2, bigEndian);
		internal int method_15(short value) => WriteValue(value, 2, true);
		internal int WriteInt16(short value) => method_15(value);
		internal int method_16(short value, bool bigEndian) => WriteValue(value, 2, bigEndian);
		internal int WriteShort(short value, bool bigEndian) => method_16(value, bigEndian);
		internal int method_18(uint value, bool bigEndian) => WriteValue(value, 4, bigEndian);
		internal int WriteInt32(int value) => WriteValue(value, 4, true);
		internal int WriteInt(int value, bool bigEndian) => WriteValue(value, 4, bigEndian);
	}

	/// <summary>
	/// The same writes into a buffer of its own.
	/// </summary>
	internal class Class50 : ByteStream
	{
		internal MemoryStream Buffer;

		internal Class50(int capacity) : this(new MemoryStream(capacity))
		{
		}

		private Class50(MemoryStream buffer) : base(buffer)
		{
			Buffer = buffer;
		}

		internal int method_4(ushort value) => method_13(value);
		internal int method_5(ushort value, bool bigEndian) => method_14(value, bigEndian);
		internal int method_9(uint value, bool bigEndian) => method_18(value, bigEndian);
		internal int method_12(byte[] buffer, int offset, int count) => method_21(buffer, offset, count);
	}

	internal class BmpFileHeader
	{
		internal ushort Type;
		internal uint FileSize;
		internal ushort Reserved1;
		internal ushort Reserved2;
		internal uint DataOffset;
		internal ushort ushort_0 { get => Type; set => Type = value; }
		internal uint uint_0 { get => FileSize; set => FileSize = value; }
		internal ushort ushort_1 { get => Reserved1; set => Reserved1 = value; }
		internal ushort ushort_2 { get => Reserved2; set => Reserved2 = value; }
		internal uint uint_1 { get => DataOffset; set => DataOffset = value; }
	}

	/// <summary>
	/// One node of the LZW encoders' string tree.
	/// </summary>
	internal class CodeEntry
	{
		internal short FirstChild;
		internal short NextSibling;
		internal byte Suffix;
		internal short short_0 { get => FirstChild; set => FirstChild = value; }
		internal short short_1 { get => NextSibling; set => NextSibling = value; }
		internal byte byte_0 { get => Suffix; set => Suffix = value; }
	}

	internal class ByteSwap
	{
		internal static short Swap16(short value) => (short)(value >> 8 & 255 | value << 8);
		internal static short smethod_6(short value) => Swap16(value);

		internal static int Swap32(int value) => (int)((uint)value >> 24 | (uint)value >> 8 & 0xFF00 | (uint)value << 8 & 0xFF0000 | (uint)value << 24);
		internal static int smethod_9(int value) => Swap32(value);

		internal static void smethod_7(short[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = Swap16(values[i]);
			}
		}

		internal static void Clear(byte[] buffer, int offset, int count) => System.Array.Clear(buffer, offset, count);
	}
}

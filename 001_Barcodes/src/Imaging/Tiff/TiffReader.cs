using System;
using System.Collections.Generic;
using System.IO;
using Coding;
using Gif;

namespace Imaging.Tiff
{
	internal class TiffReader
	{
		internal const int ByteType = 1;

		internal const int AsciiType = 2;

		internal const int ShortType = 3;

		internal const int LongType = 4;

		internal const int RationalType = 5;

		internal static int ReadImages(List<GifFrame> frames, ByteStream stream)
		{
			int count = ReadDirectory(stream);
			int result = count < 0 ? count : 0;
			for (int i = 0; i < count; i++)
			{
				GifFrame frame = new GifFrame();
				result = DecodeImage(frame, stream, i);
				if (frame != null)
				{
					frames.Add(frame);
				}
			}
			return result;
		}

		internal static int ReadImage(GifFrame frame, ByteStream stream)
		{
			return DecodeImage(frame, stream, 0);
		}

		internal static int ReadDirectory(ByteStream stream)
		{
			TiffPageState state = new TiffPageState();
			state.int_0 = null;
			state.int_1 = 0;
			stream.Seek(0L);
			TiffHeader header = new TiffHeader();
			header.ByteOrder = stream.ReadInt16();
			header.Magic = stream.ReadInt16();
			header.IfdOffset = stream.ReadInt32(header.IsBigEndian());
			if (!header.IsValidByteOrder())
			{
				return -7;
			}
			stream.Seek(header.IfdOffset + state.int_1);
			short entryCount = stream.ReadInt16(header.IsBigEndian());
			if (entryCount > 500)
			{
				return -7;
			}
			state.short_0 = header.ByteOrder;
			NativeCodes[] entries = new NativeCodes[500];
			for (int i = 0; i < 500; i++)
			{
				entries[i] = new NativeCodes();
			}
			int pageCount = 0;
			int nextOffset;
			HashSet<int> offsets = new HashSet<int> { header.IfdOffset };
			do
			{
				ReadEntries(stream, entries, entryCount);
				FixEntryByteOrder(entries, header.ByteOrder, entryCount);
				nextOffset = stream.ReadInt32(header.IsBigEndian());
				ParseEntries(entries, state, header.ByteOrder, entryCount, stream);
				stream.Seek(nextOffset + state.int_1);
				entryCount = stream.ReadInt16(header.IsBigEndian());
				if (entryCount > 500)
				{
					nextOffset = 0;
				}
				pageCount++;
			}
			while (nextOffset != 0 && offsets.Add(nextOffset));
			entries = null;
			return pageCount;
		}

		internal static int DecodeImage(GifFrame frame, ByteStream stream, int pageIndex)
		{
			TiffPageState state = new TiffPageState();
			state.int_0 = null;
			state.int_1 = 0;
			stream.Seek(0L);
			TiffHeader header = new TiffHeader();
			header.ByteOrder = stream.ReadInt16();
			header.Magic = stream.ReadInt16();
			header.IfdOffset = stream.ReadInt32(header.IsBigEndian());
			if (!header.IsValidByteOrder())
			{
				return 7;
			}
			stream.Seek(header.IfdOffset + state.int_1);
			short entryCount = stream.ReadInt16(header.IsBigEndian());
			if (entryCount > 500)
			{
				return 7;
			}
			state.short_0 = header.ByteOrder;
			NativeCodes[] entries = new NativeCodes[500];
			for (int i = 0; i < 500; i++)
			{
				entries[i] = new NativeCodes();
			}
			int pageCount = 0;
			int nextOffset;
			do
			{
				ReadEntries(stream, entries, entryCount);
				FixEntryByteOrder(entries, header.ByteOrder, entryCount);
				nextOffset = stream.ReadInt32(header.IsBigEndian());
				ParseEntries(entries, state, header.ByteOrder, entryCount, stream);
				stream.Seek(nextOffset + state.int_1);
				entryCount = stream.ReadInt16(header.IsBigEndian());
				if (entryCount > 500)
				{
					nextOffset = 0;
				}
				pageCount++;
			}
			while (nextOffset != 0 && pageCount <= pageIndex);
			entries = null;
			if (state.H != 0)
			{
				state.H = pageIndex;
			}
			else if (pageIndex != 0 && pageCount - 1 != pageIndex)
			{
				if (state.int_0 != null)
				{
					state.int_0 = null;
				}
				return 12;
			}
			if (state.int_10 != 7 || state.int_4 >= state.int_2)
			{
				if (state.int_10 == 7 || (state.int_10 == 6 && state.F == 0) || (state.E != 0 && state.int_10 != 4 && state.int_10 != 5))
				{
					stream.Seek(state.E + state.int_1);
					if (state.int_4 != state.int_2)
					{
						SupplementalCodec.smethod_0(state.int_4);
					}
					if (state.K != 0)
					{
						SupplementalCodec.smethod_1(state.K, stream);
					}
					int jpegResult;
					if (stream.ReadInt16() == -40)
					{
						jpegResult = SupplementalCodec.smethod_2(frame, stream, state.E + state.int_1);
					}
					else
					{
						SeekToStrip(stream, 0, state);
						if (stream.ReadInt16() == -40)
						{
							jpegResult = SupplementalCodec.smethod_2(frame, stream, state.b_0.Offset + state.int_1);
						}
						else
						{
							jpegResult = SupplementalCodec.smethod_2(frame, stream, state.E + state.int_1);
						}
					}
					if (state.int_0 != null)
					{
						state.int_0 = null;
					}
					SupplementalCodec.smethod_0(0);
					frame.GetHeader().N = (uint)state.b;
					frame.GetHeader().o = (uint)state.B;
					if (jpegResult >= 0)
					{
						return state.i;
					}
				}
			}
			GifImage image = new GifImage();
			if (image == null)
			{
				state.int_0 = null;
				return 12;
			}
			image.Header = new GifHeader();
			if (image.Header == null)
			{
				return -1;
			}
			FillHeader(state, image.Header);
			if (image.Header.ushort_1 < 24)
			{
				image.ColorTable = new PaletteEntry[1 << image.Header.ushort_1];
				for (int i = 0; i < image.ColorTable.Length; i++)
				{
					image.ColorTable[i] = new PaletteEntry();
				}
			}
			if (state.A != 0 && state.a == 3)
			{
				ReadColorMap(state.A, image, stream, state);
			}
			else if (state.int_8 == 4 && state.int_9 == 1)
			{
				RowMath.smethod_2(image);
			}
			else if (image.Header.ushort_1 < 24)
			{
				RowMath.smethod_1(image);
			}
			if (state.int_9 == 2 && image.Header.ushort_1 == 4)
			{
				image.ColorTable[12].Blue = 255;
				image.ColorTable[12].Green = 255;
				image.ColorTable[12].Red = 255;
			}
			int result = frame.CopyFrom(image);
			if (result < 0)
			{
				state.int_0 = null;
				image = null;
				return result;
			}
			if (state.int_10 == 32010 || state.int_10 == 32008)
			{
				result = -7;
				SeekToStrip(stream, 0, state);
				if (state.int_9 == 1)
				{
					result = ScanlinePacker.PackScanlines(frame, stream, state.int_3, state.int_2, 8, state.int_6, 1);
				}
				else
				{
					result = ScanlinePacker.PackScanlines(frame, stream, state.int_3, state.int_2, 10, state.int_6, 4);
				}
				if (state.int_0 != null)
				{
					state.int_0 = null;
				}
				if (result >= 0)
				{
					return state.i;
				}
				return result;
			}
			if (state.int_10 == 1)
			{
				result = ReadUncompressed(state, stream, frame);
			}
			else if (state.int_10 == 32773)
			{
				result = ReadPackBits(state, stream, frame);
			}
			else if (state.int_10 == 2)
			{
				result = ReadFaxStrips(state, stream, state.int_10, frame);
			}
			else if (state.int_10 == 3)
			{
				result = ReadFaxStrips(state, stream, state.int_10, frame);
			}
			else if (state.int_10 == 4)
			{
				result = ReadFaxStrips(state, stream, state.int_10, frame);
			}
			else if (state.int_10 == 45)
			{
				result = ReadFaxStrips(state, stream, state.int_10, frame);
			}
			else if (state.int_10 == 5)
			{
				result = ReadLzwStrips(state, stream, frame);
			}
			else if (state.int_10 == 6 || state.int_10 == 7)
			{
				result = ReadJpegStrips(state, stream, frame, header.ByteOrder);
			}
			else if (state.int_10 == 34661 || state.int_10 == 9 || state.int_10 == 32780)
			{
				result = ReadStreamCoded(state, stream, frame);
			}
			else if (state.int_10 == 32777)
			{
				SeekToStrip(stream, 0, state);
				return result;
			}
			else
			{
				result = -27;
			}
			if (result < 0)
			{
				state.int_0 = null;
				image = null;
				return result;
			}
			if (state.C == 2)
			{
				int planeSize = AlignedRowSize(state.int_3, state.int_9);
				int mergedSize = AlignedRowSize(state.int_3, 24);
				byte[] third = new byte[planeSize + 10];
				byte[] second = new byte[planeSize + 10];
				byte[] first = new byte[planeSize + 10];
				byte[] fourth = new byte[planeSize + 10];
				byte[] merged = new byte[mergedSize + 100];
				for (int y = 0; y < state.int_2; y++)
				{
					try
					{
						// Planes 0 to 3; a three-plane page gives its last plane as the fourth, which MergePlanes then leaves.
						Array.Copy(state.Planes, planeSize * y, third, 0, planeSize);
						Array.Copy(state.Planes, planeSize * (state.int_2 + y), second, 0, planeSize);
						Array.Copy(state.Planes, planeSize * (state.int_2 * 2 + y), first, 0, planeSize);
						Array.Copy(state.Planes, planeSize * (state.int_2 * (state.int_8 - 1) + y), fourth, 0, planeSize);
						MergePlanes(state, merged, first, second, third, fourth);
						result = frame.WriteRow(merged, y, mergedSize);
						if (result < 0)
						{
							state.int_0 = null;
							third = null;
							second = null;
							first = null;
							fourth = null;
							merged = null;
							return result;
						}
					}
					catch
					{
						return -9;
					}
				}
				third = null;
				second = null;
				first = null;
				fourth = null;
				merged = null;
			}
			state.int_0 = null;
			image = null;
			state.int_0 = null;
			state.byte_0 = null;
			if (result < 0)
			{
				return result;
			}
			return state.i;
		}

		internal static int ToHostInt32(int value, short byteOrder)
		{
			if (byteOrder == 19789)
			{
				return value;
			}
			int swapped = value >> 24 & 255;
			swapped |= (value & 16711680) >> 8;
			swapped |= (value & 65280) << 8;
			swapped |= (int)(value << 24 & 4278190080L);
			return swapped;
		}

		internal static short ToHostInt16(short value, short byteOrder)
		{
			if (byteOrder == 19789)
			{
				return value;
			}
			return (short)(value >> 8 & 255 | value << 8);
		}

		internal static void FixEntryByteOrder(NativeCodes[] entries, short byteOrder, short count)
		{
			short[] pair = new short[2];
			if (byteOrder == 18761)
			{
				for (int i = 0; i < count; i++)
				{
					entries[i].PrimaryState = ByteSwap.Swap16(entries[i].PrimaryState);
					entries[i].SecondaryState = ByteSwap.Swap16(entries[i].SecondaryState);
					entries[i].ItemCount = ByteSwap.Swap32(entries[i].ItemCount);
					switch (entries[i].SecondaryState)
					{
					case 1:
						if (entries[i].ItemCount <= 4)
						{
							pair[0] = (short)(entries[i].Offset >> 16 & 65535);
							pair[1] = (short)(entries[i].Offset & 65535);
							ByteSwap.Swap16(pair);
							entries[i].Offset = pair[0] & 65535;
							entries[i].Offset = entries[i].Offset << 16 & -65536 | pair[1] & 65535;
						}
						else
						{
							entries[i].Offset = ByteSwap.Swap32(entries[i].Offset);
						}
						break;
					case 2:
						entries[i].Offset = ByteSwap.Swap32(entries[i].Offset);
						break;
					case 3:
						if (entries[i].ItemCount <= 2)
						{
							pair[0] = (short)(entries[i].Offset >> 16 & 65535);
							pair[1] = (short)(entries[i].Offset & 65535);
							ByteSwap.Swap16(pair);
							entries[i].Offset = pair[0] & 65535;
							entries[i].Offset = entries[i].Offset << 16 & -65536 | pair[1] & 65535;
						}
						else
						{
							entries[i].Offset = ByteSwap.Swap32(entries[i].Offset);
						}
						break;
					case 4:
					case 5:
						entries[i].Offset = ByteSwap.Swap32(entries[i].Offset);
						break;
					default:
						entries[i].Offset = ByteSwap.Swap32(entries[i].Offset);
						break;
					}
				}
			}
		}

		private static int ParseEntries(NativeCodes[] entries, TiffPageState state, short byteOrder, int count, ByteStream stream)
		{
			int units = 0;
			state.int_2 = 0;
			state.int_3 = 0;
			state.int_4 = -2;
			state.int_5 = 0;
			state.int_6 = 0;
			state.int_7 = 0;
			state.int_8 = 1;
			state.int_9 = 1;
			state.int_10 = 1;
			state.a = 0;
			state.A = 0;
			state.b = 0;
			state.B = 0;
			state.c = 1;
			state.C = 1;
			state.d = 1;
			state.D = 0;
			state.e = 0;
			state.E = 0;
			state.G = 0;
			state.H = 0;
			state.i = 0;
			state.I = 0;
			state.j = 0;
			orientation = 0;
			state.F = 0;
			state.K = 0;
			if (state.int_10 != 3 && state.int_10 != 4 && state.int_10 != 2 && state.int_10 != 45)
			{
				state.a = 0;
			}
			else
			{
				state.a = 1;
			}
			for (int i = 0; i < count; i++)
			{
				int value = GetEntryValue(entries[i], byteOrder, stream, state);
				if (entries[i].PrimaryState == 0 && entries[i].ItemCount == 0)
				{
					break;
				}
				switch (entries[i].PrimaryState)
				{
				case 256:
					if (entries[i].ItemCount != 1)
					{
						entries[i].ItemCount = 1;
						value = GetEntryValue(entries[i], byteOrder, stream, state);
					}
					state.int_3 = value;
					break;
				case 257:
				case 323:
					if (entries[i].ItemCount != 1)
					{
						entries[i].ItemCount = 1;
						value = GetEntryValue(entries[i], byteOrder, stream, state);
					}
					state.int_2 = value;
					break;
				case 258:
					state.int_9 = value & 65535;
					break;
				case 259:
					state.int_10 = value;
					break;
				case 262:
					state.byte_0 = new byte[256];
					state.a = value;
					for (int j = 0; j != 256; j++)
					{
						state.byte_0[j] = (byte)(15 - (j & 15) | 240 - (j & 240));
					}
					break;
				case 266:
					state.c = value;
					break;
				case 273:
					state.b_0 = entries[i];
					state.int_5 = value;
					break;
				case 274:
					state.i = value;
					orientation = value;
					if (orientation != 1 && orientation != 0)
					{
						if (orientation == 6)
						{
							state.i = 90;
						}
						else if (orientation == 3)
						{
							state.i = 180;
						}
						else if (orientation == 8)
						{
							state.i = 270;
						}
						else
						{
							state.i = orientation;
						}
					}
					else
					{
						state.i = 0;
					}
					break;
				case 277:
					state.int_8 = value;
					break;
				case 278:
					state.int_4 = value;
					break;
				case 279:
					state.int_6 = entries[i].ItemCount == 1 ? value : entries[i].Offset;
					state.int_7 = entries[i].SecondaryState;
					break;
				case 282:
					state.b = value;
					value = stream.ReadInt32();
					value = ToHostInt32(value, byteOrder);
					if (value != 0)
					{
						state.b /= value;
					}
					break;
				case 283:
					state.B = value;
					value = stream.ReadInt32();
					value = ToHostInt32(value, byteOrder);
					if (value != 0)
					{
						state.B /= value;
					}
					break;
				case 284:
					if (state.int_8 == 3 || state.int_8 == 4)
					{
						state.C = value;
					}
					break;
				case 290:
					state.e = value;
					break;
				case 291:
					state.D = entries[i].Offset;
					break;
				case 292:
					if ((value & 1) != 0 && state.int_10 == 3)
					{
						state.int_10 = 45;
					}
					break;
				case 296:
					units = value;
					break;
				case 306:
					stream.Seek(entries[i].Offset + state.int_1);
					if (dateTimeBuffer == null)
					{
						dateTimeBuffer = new byte[40];
					}
					stream.Read(dateTimeBuffer, 0, 40);
					break;
				case 315:
					stream.Seek(entries[i].Offset + state.int_1);
					if (artistBuffer == null)
					{
						artistBuffer = new byte[200];
					}
					stream.Read(artistBuffer, 0, 200);
					break;
				case 317:
					state.d = value;
					break;
				case 320:
					state.A = entries[i].Offset;
					break;
				case 322:
					if (entries[i].ItemCount != 1)
					{
						entries[i].ItemCount = 1;
						value = GetEntryValue(entries[i], byteOrder, stream, state);
					}
					if (value != state.int_3)
					{
						state.H = 1;
					}
					state.int_3 = value;
					break;
				case 324:
					state.b_0 = entries[i];
					state.int_5 = value;
					break;
				case 347:
					state.K = entries[i].Offset;
					break;
				case 513:
					state.E = value;
					break;
				case 519:
					state.f = entries[i].Offset;
					break;
				case 520:
					state.F = entries[i].Offset;
					break;
				case 521:
					state.g = entries[i].Offset;
					break;
				case 530:
					state.G = value;
					break;
				}
			}
			if (state.int_10 == 3 || state.int_10 == 4 || state.int_10 == 2 || state.int_10 == 45)
			{
				state.a ^= 1;
			}
			if (units == 3)
			{
				state.b = (int)(state.b * 2.567);
				state.B = (int)(state.B * 2.567);
			}
			if (state.b_0.ItemCount == 1 || state.int_4 < 0)
			{
				if (state.int_4 < state.int_2)
				{
					state.int_4 = state.int_2;
				}
			}
			return 0;
		}

		private static int GetEntryValue(NativeCodes entry, short byteOrder, ByteStream stream, TiffPageState state)
		{
			switch (entry.SecondaryState)
			{
			case 1:
				if (entry.ItemCount <= 4)
				{
					return entry.Offset >> 24 & 255;
				}
				stream.Seek(entry.Offset + state.int_1);
				return stream.ReadByte() & 255;
			case 2:
			{
				if (entry.ItemCount <= 4)
				{
					return entry.Offset;
				}
				stream.Seek(entry.Offset + state.int_1);
				int value = stream.ReadInt32();
				value = ToHostInt32(value, state.short_0);
				return value;
			}
			case 3:
			{
				if (entry.ItemCount == 2)
				{
					return entry.Offset >> 16 & 65535;
				}
				if (entry.ItemCount <= 1)
				{
					short high = (short)(entry.Offset >> 16 & 65535);
					return high & 65535;
				}
				stream.Seek(entry.Offset + state.int_1);
				short value = stream.ReadInt16();
				value = ToHostInt16(value, state.short_0);
				return value & 65535;
			}
			case 4:
			{
				if (entry.ItemCount == 1)
				{
					return entry.Offset;
				}
				stream.Seek(entry.Offset + state.int_1);
				int value = stream.ReadInt32();
				value = ToHostInt32(value, state.short_0);
				return value;
			}
			case 5:
			{
				stream.Seek(entry.Offset + state.int_1);
				int value = stream.ReadInt32();
				value = ToHostInt32(value, state.short_0);
				return value;
			}
			default:
				return 0;
			}
		}

		private static void FillHeader(TiffPageState state, GifHeader header)
		{
			if (state.int_2 == 0 && state.int_3 == 1728)
			{
				if (state.int_4 == 0)
				{
					state.int_4 = 1045;
				}
				state.int_2 = 1045;
			}
			if (state.int_9 == 0 && (state.int_10 == 2 || state.int_10 == 3 || state.int_10 == 4 || state.int_10 == 45))
			{
				state.int_9 = 1;
			}
			header.l = 40u;
			header.L = (uint)state.int_3;
			header.m = (uint)state.int_2;
			header.ushort_0 = 1;
			header.M = 0u;
			if (state.int_8 == 0)
			{
				state.int_8 = 1;
			}
			header.ushort_1 = (ushort)(state.int_9 * state.int_8);
			if (state.int_8 == 2)
			{
				header.ushort_1 = (ushort)state.int_9;
			}
			if (header.ushort_1 == 32 || state.int_8 == 3 || header.ushort_1 == 64 || state.int_8 == 4)
			{
				header.ushort_1 = 24;
			}
			else if (header.ushort_1 > 1 && header.ushort_1 < 4)
			{
				header.ushort_1 = 4;
			}
			else if (header.ushort_1 == 12 && state.int_8 == 1)
			{
				header.ushort_1 = 8;
			}
			else if (header.ushort_1 == 16 && state.int_8 == 1)
			{
				header.ushort_1 = 8;
			}
			else if (state.int_8 >= 5)
			{
				header.ushort_1 = 24;
			}
			header.n = (uint)(RowMath.smethod_0((int)header.L, (short)header.ushort_1) * (long)(ulong)header.m);
			header.N = (uint)state.b;
			header.o = (uint)state.B;
			header.O = 0u;
			header.p = 0u;
			state.h = RowMath.smethod_0((int)header.L, header.ushort_1);
		}

		private static int SeekToStrip(ByteStream stream, int strip, TiffPageState state)
		{
			if (state.H != 0)
			{
				strip = state.H;
			}
			if (state.b_0.ItemCount == 1 && state.b_0.SecondaryState == 4)
			{
				stream.Seek(state.b_0.Offset + state.int_1);
				return state.b_0.Offset;
			}
			if (state.b_0.ItemCount <= 4 && state.b_0.SecondaryState == 1)
			{
				stream.Seek(state.b_0.Offset + state.int_1);
				return state.b_0.Offset;
			}
			if (state.b_0.ItemCount <= 2 && state.b_0.SecondaryState == 3)
			{
				int offset;
				if (strip == 0)
				{
					offset = state.b_0.Offset >> 16 & 65535;
				}
				else
				{
					offset = state.b_0.Offset & 65535;
				}
				stream.Seek(offset + state.int_1);
				return offset;
			}
			if (state.int_0 == null)
			{
				if (state.b_0.ItemCount < 0 || state.b_0.ItemCount > int.MaxValue - 200)
				{
					return -1;
				}
				state.int_0 = new int[state.b_0.ItemCount + 200];
				if (state.int_0 == null)
				{
					return -1;
				}
				stream.Seek(state.b_0.Offset + state.int_1);
				for (int i = 0; i < state.b_0.ItemCount; i++)
				{
					if (state.b_0.SecondaryState == 3)
					{
						state.int_0[i] = ToHostInt16(stream.ReadInt16(), state.short_0) & 65535;
					}
					else
					{
						state.int_0[i] = ToHostInt32(stream.ReadInt32(), state.short_0);
					}
				}
			}
			if (strip < 0 || strip >= state.int_0.Length)
			{
				return -1;
			}
			int stripOffset = state.int_0[strip];
			stream.Seek(stripOffset + state.int_1);
			return stripOffset;
		}

		private static int ReadUncompressed(TiffPageState state, ByteStream stream, GifFrame frame)
		{
			int readSize = 0;
			int rowsPerRead = 0;
			int rowBytes;
			int planes;
			if (state.C == 2)
			{
				rowBytes = (state.int_3 * state.int_9 + 7) / 8;
				planes = state.int_8;
			}
			else
			{
				if (state.G == 0)
				{
					rowBytes = (state.int_3 * state.int_9 * state.int_8 + 7) / 8;
				}
				else
				{
					rowBytes = (state.int_3 * state.int_9 + 7) / 8;
					rowBytes *= 2;
				}
				planes = 1;
			}
			int height = state.int_2;
			int bufferSize;
			if (rowBytes > 300000)
			{
				bufferSize = rowBytes;
			}
			else
			{
				bufferSize = 300000;
			}
			byte[] buffer = new byte[bufferSize + 200];
			if (buffer == null)
			{
				return -1;
			}
			byte[] row = new byte[rowBytes + 100];
			if (row == null)
			{
				return -1;
			}
			if (state.int_4 >= height)
			{
				readSize = bufferSize / rowBytes * rowBytes;
				rowsPerRead = bufferSize / rowBytes;
			}
			else if (state.int_4 * rowBytes < bufferSize)
			{
				readSize = state.int_4 * rowBytes;
				rowsPerRead = state.int_4;
			}
			else
			{
				readSize = bufferSize / rowBytes * rowBytes;
				rowsPerRead = bufferSize / rowBytes;
			}
			int strip = -1;
			while (planes-- != 0)
			{
				if (state.int_4 != height || strip == -1 || state.C == 2)
				{
					strip++;
					SeekToStrip(stream, strip, state);
					if (stream.Read(buffer, 0, readSize) == 0)
					{
						return 12;
					}
				}
				int y = 0;
				int offset = 0;
				int rowsInStrip = 0;
				while (y < height)
				{
					for (int j = 0; j < rowsPerRead; j++)
					{
						if (y >= height || rowsInStrip >= state.int_4)
						{
							break;
						}
						if (state.c == 2)
						{
							for (int k = 0; k < state.h; k++)
							{
								buffer[offset + k] = StripCodec.smethod_6(buffer[offset + k]);
							}
						}
						Array.Copy(buffer, offset, row, 0, rowBytes);
						int result = PostProcessRow(row, y, state.h, frame, state);
						if (result < 0)
						{
							buffer = null;
							return result;
						}
						offset += rowBytes;
						y++;
						rowsInStrip++;
					}
					if (rowsInStrip >= state.int_4)
					{
						if (y != height)
						{
							strip++;
							SeekToStrip(stream, strip, state);
							stream.Read(buffer, 0, readSize);
						}
						rowsInStrip = 0;
						offset = 0;
					}
					else
					{
						if (stream.Read(buffer, 0, readSize) == 0 && y < height)
						{
							return -12;
						}
						offset = 0;
					}
				}
			}
			buffer = null;
			return 0;
		}

		private static int ReadStreamCoded(TiffPageState state, ByteStream stream, GifFrame frame)
		{
			int[] consumed = new int[1];
			DecoderState decoder = new DecoderState();
			int maxWidth = int.MaxValue;
			int maxHeight = int.MaxValue;
			byte prefixLength = 0;
			int rowBytes = (state.int_3 * state.int_9 + 7) / 8;
			int bufferSize;
			if (rowBytes > 300000)
			{
				bufferSize = rowBytes;
			}
			else
			{
				bufferSize = 300000;
			}
			byte[] buffer = new byte[bufferSize + 2000];
			if (buffer == null)
			{
				return -1;
			}
			stream.Seek(0L);
			int[] tagValue = new int[1];
			int found = ReadTagValue(stream, 34750, tagValue, buffer, 20, 0);
			stream.Seek(0L);
			if (found < 0)
			{
				found = ReadTagValue(stream, 33431, tagValue, buffer, 20, 0);
			}
			if (found < 0)
			{
				prefixLength = 0;
			}
			else
			{
				prefixLength = 20;
			}
			state.int_6 += prefixLength;
			SeekToStrip(stream, 0, state);
			int total = 0;
			JbigCoder.InitDecoder(decoder);
			JbigCoder.SetMaxSize(decoder, maxWidth, maxHeight);
			int status = 2;
			for (;;)
			{
				int read = stream.Read(buffer, prefixLength, bufferSize - prefixLength);
				if (read <= 0)
				{
					return -12;
				}
				read += prefixLength;
				prefixLength = 0;
				if (read + total > state.int_6)
				{
					read = state.int_6 - total;
					total = state.int_6;
				}
				else
				{
					total += read;
				}
				consumed[0] = 0;
				while (read > 0 && (status == 2 || status == 0))
				{
					status = JbigCoder.DecodeChunk(decoder, buffer, read, consumed);
					read -= consumed[0];
				}
				if ((status != 2 && status != 0) || total >= state.int_6)
				{
					break;
				}
			}
			byte[] decoded = JbigCoder.GetImage(decoder, 0);
			for (int y = 0; y < state.int_2; y++)
			{
				if (state.int_9 == 2)
				{
					if (y < state.int_2 - 1)
					{
						Array.Copy(decoded, rowBytes / 2 * y, buffer, 0, rowBytes);
					}
				}
				else
				{
					Array.Copy(decoded, rowBytes * y, buffer, 0, rowBytes);
				}
				int result = PostProcessRow(buffer, y, 0, frame, state);
				if (result < 0)
				{
					buffer = null;
					return result;
				}
			}
			JbigCoder.FreeDecoder(decoder);
			buffer = null;
			return 0;
		}

		private static int ReadPackBits(TiffPageState state, ByteStream stream, GifFrame frame)
		{
			int readSize = 0;
			byte[] buffer = new byte[300200];
			if (buffer == null)
			{
				return -1;
			}
			byte[] row = new byte[300200];
			if (row == null)
			{
				return -1;
			}
			int height = state.int_2;
			int rowBytes = (state.int_3 * state.int_9 * state.int_8 + 7) / 8;
			if (state.C == 2)
			{
				if (state.int_8 == 3)
				{
					height *= 3;
				}
				if (state.int_8 == 4)
				{
					height *= 4;
				}
				rowBytes = (state.int_3 * state.int_9 + 7) / 8;
			}
			readSize = 300000;
			int y = 0;
			int strip = 0;
			int offset = 0;
			int rowsInStrip = 0;
			SeekToStrip(stream, 0, state);
			int read = stream.Read(buffer, 0, 300000);
			if (read == 0)
			{
				return -12;
			}
			while (y < height)
			{
				int column = 0;
				while (column < rowBytes)
				{
					if (offset >= buffer.Length)
					{
						return -12;
					}
					int code = buffer[offset++] & 255;
					if (state.c == 2)
					{
						code = StripCodec.smethod_6((byte)code) & 255;
					}
					if ((code & 128) == 0)
					{
						code++;
						if (column + code > row.Length || offset + code > buffer.Length)
						{
							return -12;
						}
						if (state.c == 2)
						{
							for (int k = 0; k < code; k++)
							{
								row[column + k] = StripCodec.smethod_6(buffer[offset + k]);
							}
						}
						else
						{
							Array.Copy(buffer, offset, row, column, code);
						}
						offset += code;
						column += code;
					}
					else
					{
						if (offset >= buffer.Length)
						{
							return -12;
						}
						byte value = buffer[offset++];
						code ^= 255;
						code += 2;
						if (column + code > row.Length)
						{
							return -12;
						}
						for (int k = 0; k < code; k++)
						{
							row[column + k] = value;
						}
						column += code;
					}
				}
				int result = PostProcessRow(row, y, 0, frame, state);
				if (result < 0)
				{
					row = null;
					buffer = null;
					return result;
				}
				y++;
				rowsInStrip++;
				if (rowsInStrip >= state.int_4)
				{
					strip++;
					SeekToStrip(stream, strip, state);
					stream.Read(buffer, 0, readSize);
					rowsInStrip = 0;
					offset = 0;
				}
				else if (offset + rowBytes * 2 >= 300000)
				{
					int remaining = readSize - offset;
					if (remaining < 0)
					{
						return -12;
					}
					Array.Copy(buffer, offset, buffer, 0, remaining);
					stream.Read(buffer, remaining, readSize - remaining);
					offset = 0;
				}
			}
			row = null;
			buffer = null;
			return 0;
		}

		private static int ReadFaxStrips(TiffPageState state, ByteStream stream, int compression, GifFrame frame)
		{
			byte[] buffer = new byte[300300];
			if (buffer == null)
			{
				return -1;
			}
			int height = state.int_2;
			int y = 0;
			int strip = 0;
			SeekToStrip(stream, 0, state);
			int rows;
			if (state.int_4 < state.int_2 && state.int_4 != -2)
			{
				rows = state.int_4;
			}
			else
			{
				rows = height;
			}
			int result = 0;
			while (y < height)
			{
				if (compression == 4)
				{
					result = StripCodec.smethod_0(buffer, rows, y, state, stream, frame);
				}
				else if (compression == 45)
				{
					result = StripCodec.smethod_7(buffer, rows, y, state, stream, frame);
				}
				else
				{
					result = StripCodec.smethod_1(buffer, rows, y, state, stream, frame);
				}
				if (result < 0)
				{
					buffer = null;
					return result;
				}
				y += rows;
				strip++;
				SeekToStrip(stream, strip, state);
				if (height - y > rows)
				{
					rows = state.int_4;
				}
				else
				{
					rows = height - y;
				}
			}
			buffer = null;
			return result;
		}

		private static int ReadLzwStrips(TiffPageState state, ByteStream stream, GifFrame frame)
		{
			byte[] buffer = new byte[301000];
			if (buffer == null)
			{
				return -1;
			}
			int height = state.int_2;
			int rowBytes = (state.int_3 * state.int_9 * state.int_8 + 7) / 8;
			if (state.C == 2)
			{
				if (state.int_8 == 3)
				{
					height *= 3;
				}
				if (state.int_8 == 4)
				{
					height *= 4;
				}
				rowBytes = (state.int_3 * state.int_9 + 7) / 8;
			}
			byte[] rows;
			if (state.int_9 == 1)
			{
				rows = new byte[rowBytes * 10];
			}
			else
			{
				rows = new byte[rowBytes * 4];
			}
			if (rows == null)
			{
				return -1;
			}
			int y = 0;
			int strip = 0;
			int rowInPlane = 0;
			SeekToStrip(stream, 0, state);
			int status = LzwDecoder.InitTable(state);
			if (status < 0)
			{
				return status;
			}
			int count;
			if (state.int_4 >= state.int_2)
			{
				count = state.int_2;
			}
			else
			{
				count = state.int_4;
			}
			while (y < height)
			{
				LzwDecoder.Decode(stream, buffer, y, rowBytes, rows, count, frame, state);
				y += count;
				rowInPlane += count;
				if (rowInPlane == state.int_2)
				{
					rowInPlane = 0;
				}
				strip++;
				if (y < height)
				{
					SeekToStrip(stream, strip, state);
				}
				if (state.int_2 - rowInPlane > count)
				{
					count = state.int_4;
				}
				else
				{
					count = state.int_2 - rowInPlane;
				}
			}
			rows = null;
			buffer = null;
			return 0;
		}

		private static int ReadJpegStrips(TiffPageState state, ByteStream stream, GifFrame frame, int byteOrder)
		{
			int stripCount = (state.int_2 + state.int_4 - 1) / state.int_4;
			int[] sizes = new int[stripCount * 4 + 1000];
			stream.Seek(state.int_6 + state.int_1);
			if (state.int_7 == 3)
			{
				for (int i = 0; i < stripCount; i++)
				{
					sizes[i] = ToHostInt16(stream.ReadInt16(), (short)byteOrder) & 65535;
				}
			}
			else
			{
				for (int i = 0; i < stripCount; i++)
				{
					sizes[i] = ToHostInt32(stream.ReadInt32(), (short)byteOrder);
				}
			}
			// Each strip is a JPEG stream of its own: it is decoded as 24-bit rows into stripFrame
			// and its rows are copied into the page from row y, one byte of three for gray pages.
			GifFrame stripFrame = new GifFrame();
			int height = state.int_2;
			int stride = RowMath.smethod_0(state.int_3, state.int_9 * state.int_8);
			byte[] decoded = new byte[RowMath.smethod_0(state.int_3, 24)];
			byte[] row = new byte[stride];
			int y = 0;
			int strip = 0;
			SeekToStrip(stream, 0, state);
			int rows;
			if (state.int_4 >= state.int_2)
			{
				rows = height;
			}
			else
			{
				rows = state.int_4;
			}
			while (y < height)
			{
				if (state.a == 2)
				{
					state.K = -state.K;
				}
				if (state.K != 0)
				{
					SupplementalCodec.smethod_1(state.K, stream);
				}
				if (sizes[strip] < 0 || sizes[strip] > int.MaxValue - 1000)
				{
					return -12;
				}
				byte[] data = new byte[sizes[strip] + 1000];
				stream.Read(data, 0, sizes[strip]);
				int result = SupplementalCodec.smethod_2(stripFrame, new ByteStream(new MemoryStream(data, 0, sizes[strip])), 0);
				if (result < 0)
				{
					return result;
				}
				for (int r = 0; r < rows; r++)
				{
					stripFrame.ReadRow(decoded, r, decoded.Length);
					for (int x = 0; x < state.int_3 * state.int_8; x++)
					{
						row[x] = decoded[x * 3 / state.int_8];
					}
					frame.WriteRow(row, y + r, stride);
				}
				y += rows;
				strip++;
				SeekToStrip(stream, strip, state);
				if (height - y > rows)
				{
					rows = state.int_4;
				}
				else
				{
					rows = height - y;
				}
			}
			return 0;
		}

		internal static int PostProcessRow(byte[] row, int rowIndex, int width, GifFrame frame, TiffPageState state)
		{
			if (state.int_10 == 2 || state.int_10 == 3 || state.int_10 == 4 || state.int_10 == 45)
			{
				return frame.WriteRow(row, rowIndex, width);
			}
			width = AlignedRowSize(state.int_3, state.int_9);
			if (state.C == 2)
			{
				if (state.Planes == null)
				{
					state.Planes = new byte[width * state.int_2 * state.int_8];
				}
				Array.Copy(row, 0, state.Planes, width * state.PlaneRows++, width);
				return 0;
			}
			if (state.a == 0)
			{
				int byteCount = (state.int_3 * state.int_9 * state.int_8 + 7) / 8;
				if (state.int_9 == 1)
				{
					for (int i = 0; i != byteCount; i++)
					{
						row[i] ^= 255;
					}
				}
				else if (state.int_9 == 4)
				{
					for (int i = 0; i != byteCount; i++)
					{
						row[i] = state.byte_0[row[i]];
					}
				}
				else if (state.int_9 * state.int_8 == 8)
				{
					for (int i = 0; i != byteCount; i++)
					{
						row[i] = (byte)(255 - row[i]);
					}
				}
				else if (state.int_9 * state.int_8 == 24)
				{
					for (int i = 0; i < byteCount; i++)
					{
						row[i] = (byte)(255 - row[i]);
					}
				}
			}
			if (state.d == 2)
			{
				for (int i = state.int_8; i < state.int_8 * state.int_3; i++)
				{
					row[i] = (byte)(row[i] + row[i - state.int_8]);
				}
			}
			if (state.int_8 >= 3)
			{
				int byteCount = (state.int_3 * state.int_9 * state.int_8 + 7) / 8;
				if (state.a == 5)
				{
					width = AlignedRowSize(state.int_3, 24);
					int target = 0;
					int source = 0;
					while (source < byteCount)
					{
						int cyan;
						int magenta;
						int yellow;
						int black;
						if (state.int_9 == 8)
						{
							cyan = row[source] & 255;
							magenta = row[source + 1] & 255;
							yellow = row[source + 2] & 255;
							black = row[source + 3] & 255;
						}
						else
						{
							cyan = row[source] & 255;
							magenta = row[source + 2] & 255;
							yellow = row[source + 4] & 255;
							black = row[source + 6] & 255;
							source += state.int_8;
						}
						row[target] = yellow + black < 255 ? (byte)(255 - (yellow + black)) : (byte)0;
						row[target + 1] = magenta + black < 255 ? (byte)(255 - (magenta + black)) : (byte)0;
						row[target + 2] = cyan + black < 255 ? (byte)(255 - (cyan + black)) : (byte)0;
						target += 3;
						source += state.int_8;
					}
				}
				else if (state.a == 6)
				{
					width = AlignedRowSize(state.int_3, 24);
					byte[] output = new byte[width + 100];
					int target = 0;
					for (int source = 0; source < state.int_3 * 2; source += 4)
					{
						byte luma0 = row[source];
						byte luma1 = row[source + 1];
						int blueDiff = row[source + 2] - 128;
						int redDiff = row[source + 3] - 128;
						int value = (int)(1.772 * blueDiff) + luma0;
						if (value < 0)
						{
							value = 0;
						}
						else if (value > 255)
						{
							value = 255;
						}
						output[target++] = (byte)value;
						value = luma0 - (int)(0.34414 * blueDiff + 0.71414 * redDiff);
						if (value < 0)
						{
							value = 0;
						}
						else if (value > 255)
						{
							value = 255;
						}
						output[target++] = (byte)value;
						value = (int)(1.402 * redDiff) + luma0;
						if (value < 0)
						{
							value = 0;
						}
						else if (value > 255)
						{
							value = 255;
						}
						output[target++] = (byte)value;
						value = (int)(1.772 * blueDiff) + luma1;
						if (value < 0)
						{
							value = 0;
						}
						else if (value > 255)
						{
							value = 255;
						}
						output[target++] = (byte)value;
						value = luma1 - (int)(0.34414 * blueDiff + 0.71414 * redDiff);
						if (value < 0)
						{
							value = 0;
						}
						else if (value > 255)
						{
							value = 255;
						}
						output[target++] = (byte)value;
						value = (int)(1.402 * redDiff) + luma1;
						if (value < 0)
						{
							value = 0;
						}
						else if (value > 255)
						{
							value = 255;
						}
						output[target++] = (byte)value;
					}
					int result = frame.WriteRow(output, rowIndex, width);
					output = null;
					return result;
				}
				else if (state.a == 8)
				{
					width = AlignedRowSize(state.int_3, 24);
					for (int i = 0; i < byteCount; i += 3)
					{
						LabToBgr(row, i);
					}
				}
				else if (state.int_9 == 8)
				{
					if (state.int_8 == 3)
					{
						for (int i = 0; i < byteCount; i += 3)
						{
							byte swap = row[i + 2];
							row[i + 2] = row[i];
							row[i] = swap;
						}
					}
					else if (state.int_8 == 5)
					{
						int target = 0;
						for (int i = 0; i < byteCount; i += 5)
						{
							int red = row[i] & 255;
							int green = row[i + 1] & 255;
							int blue = row[i + 2] & 255;
							row[target] = (byte)blue;
							row[target + 1] = (byte)green;
							row[target + 2] = (byte)red;
							target += 3;
						}
					}
					else if (state.int_8 == 4)
					{
						int target = 0;
						for (int i = 0; i < byteCount; i += 4)
						{
							int red = row[i] & 255;
							int green = row[i + 1] & 255;
							int blue = row[i + 2] & 255;
							row[target++] = (byte)blue;
							row[target++] = (byte)green;
							row[target++] = (byte)red;
						}
					}
				}
				else if (state.int_9 == 4)
				{
					width = AlignedRowSize(state.int_3, 24);
					byte[] output = new byte[width + 100];
					if (state.int_8 == 4)
					{
						int target = 0;
						int source = 0;
						while (target < width)
						{
							output[target + 2] = (byte)(row[source] & 240);
							output[target + 1] = (byte)(row[source] << 4 & 240);
							output[target] = (byte)(row[source + 1] & 240);
							target += 3;
							source += 2;
						}
					}
					else
					{
						int target = 0;
						int source = 0;
						while (target < width)
						{
							output[target + 2] = (byte)(row[source] & 240);
							output[target + 1] = (byte)(row[source] << 4 & 240);
							output[target] = (byte)(row[source + 1] & 240);
							output[target + 5] = (byte)(row[source + 1] << 4 & 240);
							output[target + 4] = (byte)(row[source + 2] & 240);
							output[target + 3] = (byte)(row[source + 2] << 4 & 240);
							target += 6;
							source += 3;
						}
					}
					int result = frame.WriteRow(output, rowIndex, width);
					output = null;
					return result;
				}
				else if (state.int_9 == 1)
				{
					width = AlignedRowSize(state.int_3, 24);
					byte[] output = new byte[width + 100];
					int target = 0;
					int source = 0;
					while (target < width)
					{
						output[target] = 0;
						if ((row[source] & 128) != 0)
						{
							output[target] = 128;
						}
						if ((row[source] & 64) != 0)
						{
							output[target + 1] = 128;
						}
						if ((row[source] & 32) != 0)
						{
							output[target + 2] = 128;
						}
						if ((row[source] & 16) != 0)
						{
							output[target + 3] = 128;
						}
						if ((row[source] & 8) != 0)
						{
							output[target + 4] = 128;
						}
						if ((row[source] & 4) != 0)
						{
							output[target + 5] = 128;
						}
						if ((row[source] & 2) != 0)
						{
							output[target + 6] = 128;
						}
						if ((row[source] & 1) != 0)
						{
							output[target + 7] = 128;
						}
						target += 8;
						source++;
					}
					int result = frame.WriteRow(output, rowIndex, width);
					output = null;
					return result;
				}
			}
			if (state.int_9 == 16 || state.int_9 == 12)
			{
				width = AlignedRowSize(state.int_3, 24);
				byte[] output = new byte[width + 100];
				if (state.int_8 == 1)
				{
					int source = state.short_0 == 18761 ? 1 : 0;
					for (int x = 0; x < state.int_3; x++)
					{
						output[x] = row[source];
						source += 2;
					}
				}
				else if (state.short_0 == 18761)
				{
					int source = 0;
					for (int target = 0; target < state.int_3 * 3; target += 3)
					{
						output[target + 2] = row[source + 1];
						output[target + 1] = row[source + 3];
						output[target] = row[source + 5];
						source += 6;
					}
				}
				else
				{
					int source = 0;
					for (int target = 0; target < state.int_3 * 3; target += 3)
					{
						output[target + 2] = row[source];
						output[target + 1] = row[source + 2];
						output[target] = row[source + 4];
						source += 6;
					}
				}
				return frame.WriteRow(output, rowIndex, state.h);
			}
			if (state.int_8 == 2 && state.C == 1 && state.int_9 != 2)
			{
				for (int i = 0; i < state.int_3 * 2; i += 2)
				{
					row[i >> 1] = row[i];
				}
			}
			else
			{
				if (state.int_9 == 2 && state.int_8 == 1 && state.int_10 == 34661)
				{
					width = (state.int_3 * 4 + 7) / 8;
					byte[] output = new byte[width + 100];
					int target = 0;
					for (int i = 0; i < state.int_3 / 8; i++)
					{
						output[target] = (byte)(row[i] & 128);
						output[target] |= (byte)(row[i + state.int_3 / 8] >> 1 & 64);
						output[target] |= (byte)(row[i] >> 3 & 8);
						output[target] |= (byte)(row[i + state.int_3 / 8] >> 4 & 4);
						output[target + 1] = (byte)(row[i] << 2 & 128);
						output[target + 1] |= (byte)(row[i + state.int_3 / 8] << 1 & 64);
						output[target + 1] |= (byte)(row[i] >> 1 & 8);
						output[target + 1] |= (byte)(row[i + state.int_3 / 8] >> 1 & 4);
						output[target + 2] = (byte)(row[i] << 4 & 128);
						output[target + 2] |= (byte)(row[i + state.int_3 / 8] << 3 & 64);
						output[target + 2] |= (byte)(row[i] << 1 & 8);
						output[target + 2] |= (byte)(row[i + state.int_3 / 8] & 4);
						output[target + 3] = (byte)(row[i] << 6 & 128);
						output[target + 3] |= (byte)(row[i + state.int_3 / 8] << 5 & 64);
						output[target + 3] |= (byte)(row[i] << 3 & 8);
						output[target + 3] |= (byte)(row[i + state.int_3 / 8] << 2 & 4);
						target += 4;
					}
					int result = frame.WriteRow(output, rowIndex, state.h);
					output = null;
					return result;
				}
				if (state.int_9 == 2 && state.int_8 <= 2)
				{
					byte[] output = new byte[width + 100];
					int target = 0;
					for (int i = 0; i < state.int_3 / 4; i++)
					{
						output[target] = (byte)(row[i] & 192);
						output[target] |= (byte)(row[i] >> 2 & 12);
						output[target + 1] = (byte)(row[i] << 4 & 192);
						output[target + 1] |= (byte)(row[i] << 2 & 12);
						target += 2;
					}
					int result = frame.WriteRow(output, rowIndex, state.h);
					output = null;
					return result;
				}
			}
			return frame.WriteRow(row, rowIndex, state.h);
		}

		private static int ReadColorMap(int colorMapOffset, GifImage image, ByteStream stream, TiffPageState state)
		{
			if (state.D != 0)
			{
				stream.Seek(state.D + state.int_1);
			}
			else
			{
				stream.Seek(colorMapOffset + state.int_1);
			}
			int count = 1 << image.Header.ushort_1;
			short[] values = new short[count * 3];
			if (values == null)
			{
				return -1;
			}
			for (int i = 0; i < count * 3; i++)
			{
				values[i] = stream.ReadInt16();
			}
			if (state.short_0 == 18761)
			{
				for (int i = 0; i < count * 3; i++)
				{
					short value = values[i];
					values[i] = ToHostInt16(value, state.short_0);
				}
			}
			if (state.D != 0)
			{
				int divisor = 2;
				for (int k = 0; k < state.e; k++)
				{
					divisor = (short)(divisor * 10);
				}
				for (int i = 0; i < count; i++)
				{
					image.ColorTable[i].Reserved = 0;
					image.ColorTable[i].Blue = (byte)(int)(255d * (1d / Math.Pow(10d, (double)values[i] / (double)divisor)));
					image.ColorTable[i].Green = (byte)(int)(255d * (1d / Math.Pow(10d, (double)values[i] / (double)divisor)));
					image.ColorTable[i].Red = (byte)(int)(255d * (1d / Math.Pow(10d, (double)values[i] / (double)divisor)));
				}
			}
			else
			{
				for (int i = 0; i != count; i++)
				{
					int value = values[i + (count << 1)] & 65535;
					if (value >= 256)
					{
						value /= 256;
					}
					image.ColorTable[i].Blue = (byte)value;
					value = values[i + count] & 65535;
					if (value >= 256)
					{
						value /= 256;
					}
					image.ColorTable[i].Green = (byte)value;
					value = values[i] & 65535;
					if (value >= 256)
					{
						value /= 256;
					}
					image.ColorTable[i].Red = (byte)value;
					image.ColorTable[i].Reserved = 0;
				}
			}
			values = null;
			return 0;
		}

		private static int AlignedRowSize(int width, int bitsPerPixel)
		{
			if (bitsPerPixel == 1)
			{
				width = (width + 7) / 8;
			}
			else if (bitsPerPixel == 4)
			{
				width = (width + 1) / 2;
			}
			else if (bitsPerPixel == 24)
			{
				width *= 3;
			}
			while ((width & 3) != 0)
			{
				width++;
			}
			return width;
		}

		internal static int ReadImageSize(ByteStream stream)
		{
			TiffHeader header = new TiffHeader();
			TiffPageState state = new TiffPageState();
			state.int_1 = (int)stream.Seek(0L);
			header.ByteOrder = stream.ReadInt16();
			header.Magic = stream.ReadInt16();
			header.IfdOffset = stream.ReadInt32();
			header.IfdOffset = ToHostInt32(header.IfdOffset, header.ByteOrder);
			if (header.ByteOrder != 19789 && header.ByteOrder != 18761)
			{
				return -7;
			}
			stream.Seek(header.IfdOffset + state.int_1);
			short entryCount = stream.ReadInt16();
			entryCount = ToHostInt16(entryCount, header.ByteOrder);
			if (entryCount > 550)
			{
				return -3;
			}
			int capacity = entryCount;
			if (entryCount < 500)
			{
				capacity = 500;
			}
			state.short_0 = header.ByteOrder;
			NativeCodes[] entries = new NativeCodes[capacity];
			if (entries == null)
			{
				return -1;
			}
			for (int i = 0; i < capacity; i++)
			{
				entries[i] = new NativeCodes();
				if (entries[i] == null)
				{
					return -1;
				}
			}
			int previousOffset = 0;
			int pageCount = 0;
			for (;;)
			{
				ReadEntries(stream, entries, entryCount);
				int nextOffset = stream.ReadInt32();
				nextOffset = ToHostInt32(nextOffset, header.ByteOrder);
				if (previousOffset == nextOffset)
				{
					return pageCount + 1;
				}
				previousOffset = nextOffset;
				stream.Seek(nextOffset + state.int_1);
				entryCount = stream.ReadInt16();
				entryCount = ToHostInt16(entryCount, header.ByteOrder);
				if (entryCount < 5 || entryCount > 300)
				{
					nextOffset = 0;
				}
				pageCount++;
				if (nextOffset == 0 || state.H != 0)
				{
					break;
				}
			}
			entries = null;
			return pageCount;
		}

		private static int MergePlanes(TiffPageState state, byte[] output, byte[] first, byte[] second, byte[] third, byte[] fourth)
		{
			if (state.int_9 == 8)
			{
				int target = 0;
				for (int i = 0; i < state.int_3; i++)
				{
					output[target++] = first[i];
					output[target++] = second[i];
					output[target++] = third[i];
				}
			}
			else if (state.int_9 == 1 && state.int_8 != 4)
			{
				int source = 0;
				int mask = 128;
				for (int j = 0; j < state.int_3 * 3; j += 3)
				{
					if ((mask & first[source]) != 0)
					{
						output[j] = 255;
					}
					else
					{
						output[j] = 0;
					}
					if ((mask & second[source]) != 0)
					{
						output[j + 1] = 255;
					}
					else
					{
						output[j + 1] = 0;
					}
					if ((mask & third[source]) != 0)
					{
						output[j + 2] = 255;
					}
					else
					{
						output[j + 2] = 0;
					}
					mask >>= 1;
					if (mask == 0)
					{
						mask = 128;
						source++;
					}
				}
			}
			else if (state.int_9 == 1 && state.int_8 == 4)
			{
				int source = 0;
				int mask = 128;
				for (int k = 0; k < state.int_3 + 1 >> 1; k++)
				{
					if ((mask & first[source]) != 0)
					{
						output[k] = 16;
					}
					else
					{
						output[k] = 0;
					}
					if ((mask & second[source]) != 0)
					{
						output[k] |= 32;
					}
					if ((mask & third[source]) != 0)
					{
						output[k] |= 64;
					}
					if ((mask & fourth[source]) != 0)
					{
						output[k] |= 128;
					}
					mask >>= 1;
					if ((mask & first[source]) != 0)
					{
						output[k] |= 1;
					}
					if ((mask & second[source]) != 0)
					{
						output[k] |= 2;
					}
					if ((mask & third[source]) != 0)
					{
						output[k] |= 4;
					}
					if ((mask & fourth[source]) != 0)
					{
						output[k] |= 8;
					}
					mask >>= 1;
					if (mask == 0)
					{
						mask = 128;
						source++;
					}
				}
			}
			return 0;
		}

		private static void LabToBgr(byte[] row, int offset)
		{
			double lightness = row[offset] & 255;
			lightness = (lightness / 2.55 + 16.0) / 25.0;
			double a = (sbyte)row[offset + 1];
			double b = (sbyte)row[offset + 2];
			double x = 0.982 * Math.Pow(a / 500.0 + 0.215443469 * lightness, 3.0);
			double y = Math.Pow(lightness, 3.0) / 100.0;
			double z = 1.183 * Math.Pow(0.215443469 * lightness - b / 200.0, 3.0);
			double red = 1.91 * x + -0.532 * y + -0.288 * z;
			double green = -0.985 * x + 2.0 * y + -0.028 * z;
			double blue = 0.058 * x + -0.118 * y + 0.898 * z;
			if (red < 0.0)
			{
				red = 0.0;
			}
			else if (red > 1.0)
			{
				red = 1.0;
			}
			if (green < 0.0)
			{
				green = 0.0;
			}
			else if (green > 1.0)
			{
				green = 1.0;
			}
			if (blue < 0.0)
			{
				blue = 0.0;
			}
			else if (blue > 1.0)
			{
				blue = 1.0;
			}
			red = Math.Pow(red, 0.5555555555555556);
			green = Math.Pow(green, 0.5555555555555556);
			blue = Math.Pow(blue, 0.5555555555555556);
			row[offset + 2] = (byte)(int)(red * 255.0);
			row[offset + 1] = (byte)(int)(green * 255.0);
			row[offset] = (byte)(int)(blue * 255.0);
		}

		private static int ReadTagValue(ByteStream stream, int tag, int[] values, byte[] buffer, int maxLength, int pageIndex)
		{
			TiffHeader header = new TiffHeader();
			TiffPageState state = new TiffPageState();
			state.int_1 = (int)stream.SeekRelative(0L);
			header.ByteOrder = stream.ReadInt16();
			header.Magic = stream.ReadInt16();
			header.IfdOffset = stream.ReadInt32();
			header.IfdOffset = ToHostInt32(header.IfdOffset, header.ByteOrder);
			if (header.ByteOrder != 19789 && header.ByteOrder != 18761)
			{
				return -7;
			}
			stream.Seek(header.IfdOffset + state.int_1);
			short entryCount = stream.ReadInt16();
			entryCount = ToHostInt16(entryCount, header.ByteOrder);
			state.short_0 = header.ByteOrder;
			NativeCodes[] entries = new NativeCodes[entryCount + 20];
			for (int i = 0; i < entryCount + 20; i++)
			{
				entries[i] = new NativeCodes();
				if (entries[i] == null)
				{
					return -1;
				}
			}
			int nextOffset = 1;
			int skipped = 0;
			while (skipped < pageIndex && nextOffset != 0)
			{
				stream.SeekRelative(12 * entryCount);
				nextOffset = stream.ReadInt32();
				nextOffset = ToHostInt32(nextOffset, header.ByteOrder);
				if (nextOffset != 0)
				{
					stream.Seek(nextOffset);
					entryCount = stream.ReadInt16();
					entryCount = ToHostInt16(entryCount, header.ByteOrder);
					skipped++;
				}
			}
			if (nextOffset == 0 && skipped < pageIndex)
			{
				return -11;
			}
			ReadEntries(stream, entries, entryCount);
			FixEntryByteOrder(entries, header.ByteOrder, entryCount);
			int index;
			int value = 0;
			for (index = 0; index < entryCount; index++)
			{
				value = GetEntryValue(entries[index], header.ByteOrder, stream, state);
				if (entries[index].PrimaryState == (short)tag)
				{
					break;
				}
			}
			if (index >= entryCount)
			{
				entries = null;
				return -31;
			}
			if (entries[index].SecondaryState != 2 && entries[index].ItemCount <= 4)
			{
				if (entries[index].SecondaryState == 5 && entries[index].ItemCount == 1)
				{
					stream.Seek(entries[index].Offset);
					stream.Read(buffer, 0, 8);
				}
				else
				{
					values[0] = value;
				}
			}
			else
			{
				stream.Seek(entries[index].Offset);
				int length;
				if (entries[index].ItemCount > maxLength)
				{
					length = maxLength;
				}
				else
				{
					length = entries[index].ItemCount;
				}
				stream.Read(buffer, 0, length);
			}
			int itemCount = entries[index].ItemCount;
			entries = null;
			if (itemCount != 1)
			{
				return 1;
			}
			return 0;
		}

		internal static int ReadEntries(ByteStream stream, NativeCodes[] entries, int count)
		{
			for (int i = 0; i < count; i++)
			{
				ReadEntry(stream, entries[i]);
			}
			return 0;
		}

		private static void ReadEntry(ByteStream stream, NativeCodes entry)
		{
			entry.PrimaryState = stream.ReadInt16();
			entry.SecondaryState = stream.ReadInt16();
			entry.ItemCount = stream.ReadInt32();
			entry.Offset = stream.ReadInt32();
		}

		private static byte[] artistBuffer = null;

		private static byte[] dateTimeBuffer = null;

		private static int orientation = 1;
	}
}

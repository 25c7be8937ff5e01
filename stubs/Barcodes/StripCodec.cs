// Stub for the CCITT fax strip coder (G3 1-D, G3 2-D, G4) that TiffReader calls, outside code:
// each strip is put into a one-strip TIFF in memory and decoded by BitMiracle.LibTiff.NET.
using System;
using System.IO;
using BitMiracle.LibTiff.Classic;
using TiffCompression = BitMiracle.LibTiff.Classic.Compression;
using LibTiff = BitMiracle.LibTiff.Classic.Tiff;
using Gif;
using Imaging.Tiff;

namespace Imaging
{
	internal class StripCodec
	{
		internal static int DecodeG4(byte[] buffer, int rows, int y, TiffPageState state, ByteStream stream, GifFrame frame)
		{
			return DecodeStrip(TiffCompression.CCITTFAX4, Group3Opt.UNKNOWN, rows, y, state, stream, frame);
		}

		internal static int DecodeG3(byte[] buffer, int rows, int y, TiffPageState state, ByteStream stream, GifFrame frame)
		{
			// G3 1-D: no option bit set (UNKNOWN, -1, cannot be written as the tag's value).
			return DecodeStrip(state.Compression == IfdEntry.CompressionCcittRle ? TiffCompression.CCITTRLE : TiffCompression.CCITTFAX3, 0, rows, y, state, stream, frame);
		}

		internal static int DecodeG3TwoDimensional(byte[] buffer, int rows, int y, TiffPageState state, ByteStream stream, GifFrame frame)
		{
			return DecodeStrip(TiffCompression.CCITTFAX3, Group3Opt.ENCODING2D, rows, y, state, stream, frame);
		}

		/// <summary>
		/// Reverses the bit order of a byte.
		/// </summary>
		internal static byte ReverseBits(byte value)
		{
			return (byte)TiffEncoder.ReverseBits(value);
		}

		private static int DecodeStrip(TiffCompression compression, Group3Opt options, int rows, int y, TiffPageState state, ByteStream stream, GifFrame frame)
		{
			int strip = y / Math.Max(state.RowsPerStrip, 1);
			int shortType = state.StripByteCountsType == IfdEntry.TypeShort ? 1 : 0;
			int count;
			if (state.StripOffsetsEntry.Count <= 1 + shortType)
			{
				count = shortType == 0 || state.StripOffsetsEntry.Count == 1 ? state.StripByteCounts : state.StripByteCounts >> (strip == 0 ? 16 : 0) & 65535;
			}
			else
			{
				int position = stream.GetPosition();
				stream.Seek(state.StripByteCounts + state.BaseOffset + (strip << 2 - shortType));
				count = shortType == 0 ? TiffReader.ToHostInt32(stream.ReadInt32(), state.ByteOrder) : TiffReader.ToHostInt16(stream.ReadInt16(), state.ByteOrder) & 65535;
				stream.Seek(position);
			}
			byte[] data = new byte[count];
			count = stream.Read(data, 0, count);
			int rowBytes = (state.Width + 7) / 8;
			byte[] decoded = new byte[rowBytes * rows];
			int photometric = state.Photometric ^ 1;
			using (MemoryStream memory = new MemoryStream())
			{
				LibTiff writer = LibTiff.ClientOpen("strip", "w", memory, new TiffStream());
				writer.SetField(TiffTag.IMAGEWIDTH, state.Width);
				writer.SetField(TiffTag.IMAGELENGTH, rows);
				writer.SetField(TiffTag.ROWSPERSTRIP, rows);
				writer.SetField(TiffTag.BITSPERSAMPLE, 1);
				writer.SetField(TiffTag.PHOTOMETRIC, photometric);
				writer.SetField(TiffTag.FILLORDER, state.FillOrder == 2 ? FillOrder.LSB2MSB : FillOrder.MSB2LSB);
				writer.SetField(TiffTag.COMPRESSION, compression);
				if (compression == TiffCompression.CCITTFAX3)
				{
					writer.SetField(TiffTag.GROUP3OPTIONS, options);
				}
				writer.WriteRawStrip(0, data, count);
				writer.WriteDirectory();
				memory.Position = 0;
				LibTiff reader = LibTiff.ClientOpen("strip", "r", memory, new TiffStream());
				if (reader == null || reader.ReadEncodedStrip(0, decoded, 0, decoded.Length) < 0)
				{
					return -12;
				}
			}
			byte[] row = new byte[rowBytes];
			for (int r = 0; r < rows; r++)
			{
				Array.Copy(decoded, r * rowBytes, row, 0, rowBytes);
				if (photometric == 0)
				{
					for (int i = 0; i < rowBytes; i++)
					{
						row[i] ^= 255;
					}
				}
				int result = TiffReader.PostProcessRow(row, y + r, rowBytes, frame, state);
				if (result < 0)
				{
					return result;
				}
			}
			return 0;
		}
	}
}

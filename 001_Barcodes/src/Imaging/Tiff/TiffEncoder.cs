/*
 * Writes a frame object as a TIFF image whose rows are stored as raw packed bytes in a single
 * strip, either as a new file or as one more directory appended to an existing file. The class
 * also holds a separate two-dimensional run-length bit encoder. WriteImage reads the first eight
 * bytes to choose between the two cases: either WriteIfd walks the existing directory chain and
 * links in a new directory, or a fresh header is written. WriteTags then lays out the directory,
 * its out-of-line values and two fixed text blocks, and WriteImage appends the pixel rows after
 * them. CompressData drives PutBits, GetRunCode and FlushBits through one CompressionState, which
 * holds a 16-bit word buffer, the current bit position and the run-code tables built by
 * InitTables. Static fields hold the orientation, optional extra tags, the text blocks and the
 * last built code tables, and every call shares them.
 */
namespace Imaging.Tiff
{
	/// <summary>
	/// All members are static, and the constructor creates no state, so every call works through
	/// the static fields below.
	/// </summary>
	internal class TiffEncoder
	{
		/// <summary>
		/// Returns 0 on success, -3 when the existing directory chain cannot be followed, -9 when
		/// tag writing or a row write falls short, or the negative value from ReadRow. The first
		/// eight bytes at the stream's current position are taken as the TIFF header, so the stream
		/// must stand at the start of the file.
		/// </summary>
		internal static int WriteImage(global::Gif.GifFrame frame, ByteStream stream)
		{
			global::Gif.GifHeader header = frame.GetHeader();
			WriterState state = TiffEncoder.CreateWriterState();
			int stride = global::Gif.RowMath.GetStride((int)header.Width, header.BitsPerPixel);
			TiffHeader tiffHeader = new TiffHeader();
			tiffHeader.ByteOrder = stream.ReadInt16();
			tiffHeader.Magic = stream.ReadInt16();
			tiffHeader.IfdOffset = stream.ReadInt32();
			int headerLength;
			// headerLength is 8 when BytesRead is positive and 0 otherwise, so the new-file branch
			// steps back only by what was read before writing its own header over the same bytes.
			if (stream.BytesRead > 0)
			{
				headerLength = 8;
			}
			else
			{
				headerLength = 0;
			}
			// The offset goes through Swap32 before use, as every multi-byte value this class
			// reads or writes does.
			tiffHeader.IfdOffset = ByteSwap.Swap32(tiffHeader.IfdOffset);
			int ifdOffset;
			// A matching byte-order marker means a file already exists, and the new directory goes
			// at the offset WriteIfd returns, which lies past the last directory's data. Any other
			// value starts a new file with an 8-byte header.
			if (tiffHeader.ByteOrder == TiffHeader.LittleEndianMarker)
			{
				stream.Seek(tiffHeader.IfdOffset);
				ifdOffset = TiffEncoder.WriteIfd(stream, tiffHeader.IfdOffset, tiffHeader.ByteOrder);
				if (ifdOffset < 0)
				{
					return -3;
				}
			}
			else
			{
				if (headerLength > 0)
				{
					stream.SeekRelative(-headerLength);
				}
				// An ifdOffset of 0 makes WriteTags place the directory at 8, right after the
				// header written below.
				ifdOffset = 0;
				tiffHeader.ByteOrder = TiffHeader.LittleEndianMarker;
				// 42 is the TIFF identifier that follows the byte-order marker.
				tiffHeader.Magic = 42;
				tiffHeader.IfdOffset = TiffHeader.FirstIfdOffset;
				tiffHeader.Magic = ByteSwap.Swap16(tiffHeader.Magic);
				tiffHeader.IfdOffset = ByteSwap.Swap32(tiffHeader.IfdOffset);
				stream.WriteInt16(tiffHeader.ByteOrder);
				stream.WriteInt16(tiffHeader.Magic);
				headerLength = stream.WriteInt32(tiffHeader.IfdOffset);
			}
			// rowBytes is the packed row length rounded up to whole bytes: 100 pixels at 1 bit
			// give (100 + 7) / 8 = 13, and 10 pixels at 4 bits give 47 / 8 = 5. Only these bytes
			// reach the file for each row, while the buffer is sized from the stride.
			int rowBytes = (int)(header.Width * header.BitsPerPixel + 7u) / 8;
			stride = global::Gif.RowMath.GetStride((int)header.Width, header.BitsPerPixel);
			// Compression 1 is passed, so WriteTags sizes the directory without the fax or JPEG
			// entries, and the rows below are written as read.
			int tagResult = TiffEncoder.WriteTags(stream, frame, 1, ifdOffset, state);
			if (tagResult < 0)
			{
				return -9;
			}
			// The buffer holds one stride plus ten bytes and is reused for every row.
			byte[] row = new byte[stride + 10];
			rowBytes = (int)(header.Width * header.BitsPerPixel + 7u) / 8;
			for (int y = 0; y < header.Height; y++)
			{
				int readResult = frame.ReadRow(row, y, stride);
				if (readResult < 0)
				{
					return readResult;
				}
				// For 24-bit rows the first and third byte of each 3-byte pixel are exchanged
				// before writing, which reverses the channel order. The loop covers exactly Width
				// pixels, so bytes past the pixels are untouched.
				if (header.BitsPerPixel == 24)
				{
					for (int x = 0; x != header.Width * 3u; x += 3)
					{
						byte swap = row[x + 2];
						row[x + 2] = row[x];
						row[x] = swap;
					}
				}
				// A short write returns -9, and the rows already written stay in the stream.
				int written = stream.Write(row, 0, rowBytes);
				if (written != rowBytes)
				{
					return -9;
				}
			}
			return 0;
		}

		/// <summary>
		/// Follows the chain of directories from offset, then overwrites the zero next-directory
		/// pointer of the last one with the end of that directory's data and seeks there, returning
		/// that position for the new directory. Returns -1 for a negative offset, for an offset
		/// seen before (a loop in the chain) or for a negative entry count.
		/// </summary>
		internal static int WriteIfd(ByteStream stream, int offset, short byteOrder)
		{
			// stripEnd remembers dataEnd as StripOffsets set it, so StripByteCounts adds the strip
			// length only when no entry in between has moved dataEnd.
			int stripEnd = 0;
			int dataEnd = 0;
			short entryCount;
			System.Collections.Generic.HashSet<int> visitedOffsets = new System.Collections.Generic.HashSet<int>();
			for (;;)
			{
				if (offset < 0 || !visitedOffsets.Add(offset))
				{
					return -1;
				}
				stream.Seek(offset);
				// Counts are converted from the file's byte order, and a negative count is
				// rejected before it can feed a seek.
				entryCount = TiffReader.ToHostInt16(stream.ReadInt16(), byteOrder);
				if (entryCount < 0)
				{
					return -1;
				}
				// Each entry is 12 bytes after the 2-byte count, so for a directory at 8 with 10
				// entries the next-directory pointer sits at 8 + 2 + 120 = 130.
				stream.Seek(12 * entryCount + offset + 2);
				offset = TiffReader.ToHostInt32(stream.ReadInt32(), byteOrder);
				// The loop stops on the last directory, so entryCount and the stream position then
				// belong to that directory.
				if (offset == 0)
				{
					break;
				}
			}
			// Twenty spare entries beyond the count are allocated, but only the first entryCount
			// are read and scanned.
			IfdEntry[] entries = new IfdEntry[entryCount + 20];
			for (int i = 0; i < entryCount + 20; i++)
			{
				entries[i] = new IfdEntry();
			}
			// After the pointer has been read, the stream is 12 * count + 4 bytes past the first
			// entry. In the example above, 134 - 124 = 10, where the entries begin.
			stream.SeekRelative(-(12 * entryCount + 4));
			TiffReader.ReadEntries(stream, entries, entryCount);
			TiffReader.FixEntryByteOrder(entries, byteOrder, entryCount);
			dataEnd = 0;
			// dataEnd estimates where this directory's data ends. Values too large for the 4-byte
			// field live elsewhere: BYTE and ASCII beyond 4 items, SHORT beyond 2, LONG beyond 1,
			// and every RATIONAL. An entry whose block starts past the current estimate replaces
			// the estimate with that block's end; for example, 3 SHORTs at 500 give 506.
			for (int j = 0; j < entryCount; j++)
			{
				switch (entries[j].FieldType)
				{
				case IfdEntry.TypeByte:
					if (entries[j].Count > 4 && entries[j].ValueOffset > dataEnd)
					{
						dataEnd = entries[j].ValueOffset + entries[j].Count;
					}
					break;
				case IfdEntry.TypeAscii:
					if (entries[j].Count > 4 && entries[j].ValueOffset > dataEnd)
					{
						dataEnd = entries[j].ValueOffset + entries[j].Count;
					}
					break;
				case IfdEntry.TypeShort:
					if (entries[j].Count > 2 && entries[j].ValueOffset > dataEnd)
					{
						dataEnd = entries[j].ValueOffset + entries[j].Count * 2;
					}
					break;
				case IfdEntry.TypeLong:
					if (entries[j].Count > 1 && entries[j].ValueOffset > dataEnd)
					{
						dataEnd = entries[j].ValueOffset + entries[j].Count * 4;
					}
					break;
				case IfdEntry.TypeRational:
					if (entries[j].ValueOffset > dataEnd)
					{
						dataEnd = entries[j].ValueOffset + entries[j].Count * 8;
					}
					break;
				}
				// For one strip the offset is inline. For several strips, the last strip's offset
				// is read from the array, with SHORT values masked to unsigned 16 bits, and is
				// used if larger. The stream position is then restored so the scan can continue.
				if (entries[j].Tag == IfdEntry.StripOffsets)
				{
					if (entries[j].Count == 1)
					{
						dataEnd = entries[j].ValueOffset;
					}
					else
					{
						int position = stream.SeekRelative(0L);
						if (entries[j].FieldType == IfdEntry.TypeShort)
						{
							stream.Seek(entries[j].ValueOffset + (entries[j].Count - 1) * 2);
							int lastStrip = TiffReader.ToHostInt16(stream.ReadInt16(), byteOrder) & 65535;
							if (lastStrip > dataEnd)
							{
								dataEnd = lastStrip;
							}
						}
						else
						{
							stream.Seek(entries[j].ValueOffset + (entries[j].Count - 1) * 4);
							int lastStrip = TiffReader.ToHostInt32(stream.ReadInt32(), byteOrder);
							if (lastStrip > dataEnd)
							{
								dataEnd = lastStrip;
							}
						}
						stream.Seek(position);
					}
					stripEnd = dataEnd;
				}
				// This relies on StripOffsets coming first, as TIFF's ascending tag order puts it.
				// Adding the last strip's byte count gives the end of the image data; for example,
				// offset 486 plus 650 bytes gives 1136.
				if (entries[j].Tag == IfdEntry.StripByteCounts && dataEnd == stripEnd)
				{
					if (entries[j].Count == 1)
					{
						dataEnd += entries[j].ValueOffset;
					}
					else
					{
						int position = stream.SeekRelative(0L);
						if (entries[j].FieldType == IfdEntry.TypeShort)
						{
							stream.Seek(entries[j].ValueOffset + (entries[j].Count - 1) * 2);
							dataEnd += TiffReader.ToHostInt16(stream.ReadInt16(), byteOrder) & 65535;
						}
						else
						{
							stream.Seek(entries[j].ValueOffset + (entries[j].Count - 1) * 4);
							dataEnd += TiffReader.ToHostInt32(stream.ReadInt32(), byteOrder);
						}
						stream.Seek(position);
					}
				}
			}
			// dataEnd is written in file order at the stream's current position, and the stream
			// then seeks to it so the caller writes the new directory there.
			dataEnd = ByteSwap.Swap32(dataEnd);
			stream.WriteInt32(dataEnd);
			dataEnd = ByteSwap.Swap32(dataEnd);
			stream.Seek(dataEnd);
			return dataEnd;
		}

		/// <summary>
		/// Copies the static orientation so the state matches the Orientation tag that WriteTags
		/// writes.
		/// </summary>
		internal static WriterState CreateWriterState()
		{
			return new WriterState
			{
				Orientation = TiffEncoder.Orientation
			};
		}

		/// <summary>
		/// Writes one directory at the current position, followed by its out-of-line data in a
		/// fixed order: extra tag data, the two resolution rationals, either the colour map or the
		/// per-sample bit counts, then 40 bytes of date text and 200 bytes of artist text. Image
		/// data follows, and every offset in the entries is derived from that order. Returns 0, or
		/// -9 when a checked write falls short.
		/// </summary>
		internal static int WriteTags(ByteStream stream, global::Gif.GifFrame frame, int compression, int dataOffset, WriterState state)
		{
			global::Gif.GifHeader header = frame.GetHeader();
			int paletteSize = 0;
			// dataOffset is the file position of this directory, and 0 stands for a new file whose
			// directory follows the 8-byte header.
			if (dataOffset == 0)
			{
				dataOffset += 8;
			}
			int rowBytes = (int)(header.Width * header.BitsPerPixel + 7u) / 8;
			bool usePalette;
			// Only 4-bit and 8-bit frames can take a colour map, and only when NeedsPalette finds
			// that the colours are not a plain grey ramp. Otherwise neither a ColorMap entry nor a
			// colour table is written.
			if ((header.BitsPerPixel == 4 || header.BitsPerPixel == 8) && TiffEncoder.NeedsPalette(frame) != 0)
			{
				usePalette = true;
			}
			else
			{
				usePalette = false;
			}
			// The 18 fixed entries plus ColorMap make the base of 19, and counts above 19 come
			// from extra tags. Without a palette one entry is dropped, fax 3 adds T4Options, and
			// OJpeg adds the two JPEG entries; a 1-bit frame with compression 1 gets 19 - 1 = 18.
			short entryCount = (short)TiffEncoder.TagCount;
			if (!usePalette)
			{
				entryCount -= 1;
			}
			if (compression == IfdEntry.CompressionCcittFax3)
			{
				entryCount += 1;
			}
			if (compression == IfdEntry.CompressionOJpeg)
			{
				entryCount += 2;
			}
			entryCount = ByteSwap.Swap16(entryCount);
			short written = (short)stream.WriteInt16(entryCount);
			entryCount = ByteSwap.Swap16(entryCount);
			if (written != 2)
			{
				return -9;
			}
			// One IfdEntry is reused for every entry, and each is emitted as a 2-byte tag, 2-byte
			// type, 4-byte count and 4-byte value or offset, the same 12-byte layout WriteIfd
			// reads back.
			IfdEntry entry = new IfdEntry();
			entry.Tag = IfdEntry.NewSubfileType;
			entry.FieldType = IfdEntry.TypeLong;
			entry.Count = 1;
			entry.ValueOffset = 0;
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.ImageWidth;
			entry.FieldType = IfdEntry.TypeShort;
			entry.Count = 1;
			entry.ValueOffset = (int)header.Width;
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.ImageLength;
			entry.FieldType = IfdEntry.TypeShort;
			entry.Count = 1;
			entry.ValueOffset = (int)header.Height;
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.BitsPerSample;
			entry.FieldType = IfdEntry.TypeShort;
			// Below 24 bits a single sample size sits inline, and 4-bit OJpeg without a palette is
			// written as 8. 24-bit and 32-bit frames instead point to 3 or 4 SHORTs placed 16
			// bytes after the data start, past the two rationals.
			if (header.BitsPerPixel < 24)
			{
				entry.Count = 1;
				if (header.BitsPerPixel == 4 && compression == IfdEntry.CompressionOJpeg && !usePalette)
				{
					entry.ValueOffset = 8;
				}
				else
				{
					entry.ValueOffset = header.BitsPerPixel;
				}
			}
			else if (header.BitsPerPixel == 24)
			{
				entry.Count = 3;
				entry.ValueOffset = 12 * entryCount + 22 + dataOffset + TiffEncoder.ExtraOffset;
			}
			else if (header.BitsPerPixel == 32)
			{
				entry.Count = 4;
				entry.ValueOffset = 12 * entryCount + 22 + dataOffset + TiffEncoder.ExtraOffset;
			}
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.Compression;
			entry.FieldType = IfdEntry.TypeShort;
			entry.Count = 1;
			// Compression value 4000 is recorded in the file as 4, and all other values are
			// written unchanged.
			if (compression == 4000)
			{
				entry.ValueOffset = 4;
			}
			else
			{
				entry.ValueOffset = compression;
			}
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.PhotometricInterpretation;
			entry.FieldType = IfdEntry.TypeShort;
			entry.Count = 1;
			// 24-bit frames are YCbCr with compression 7 and RGB otherwise. 32-bit frames are
			// separated when the frame header's compression is 0. The fax modes and 4000 use
			// white-is-zero, and the remaining frames use black-is-zero.
			if (header.BitsPerPixel == 24)
			{
				if (compression == 7)
				{
					entry.ValueOffset = IfdEntry.PhotometricYCbCr;
				}
				else
				{
					entry.ValueOffset = IfdEntry.PhotometricRgb;
				}
			}
			else if (header.BitsPerPixel == 32)
			{
				if (header.Compression == 0u)
				{
					entry.ValueOffset = IfdEntry.PhotometricSeparated;
				}
				else
				{
					entry.ValueOffset = IfdEntry.PhotometricRgb;
				}
			}
			else if (usePalette)
			{
				entry.ValueOffset = IfdEntry.PhotometricPalette;
			}
			else if (compression == IfdEntry.CompressionCcittFax3 || compression == IfdEntry.CompressionCcittFax4 || compression == IfdEntry.CompressionCcittRle || compression == 4000)
			{
				entry.ValueOffset = IfdEntry.PhotometricWhiteIsZero;
			}
			else
			{
				entry.ValueOffset = IfdEntry.PhotometricBlackIsZero;
			}
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.FillOrder;
			entry.FieldType = IfdEntry.TypeShort;
			entry.Count = 1;
			// Fill order 2 is written for the two fax compressions, and 1 for everything else.
			if (compression == IfdEntry.CompressionCcittFax3 || compression == IfdEntry.CompressionCcittFax4)
			{
				entry.ValueOffset = 2;
			}
			else
			{
				entry.ValueOffset = 1;
			}
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.StripOffsets;
			entry.FieldType = IfdEntry.TypeLong;
			entry.Count = 1;
			// The single strip starts after the directory's 12n + 6 bytes, the 16 bytes of
			// rationals and the 240 text bytes. For the 18-entry 1-bit example at 8 that is 216 +
			// 22 + 8 + 240 = 486. A 4-bit palette then adds 16 * 6 = 96 bytes, 24 bits add 6 and
			// 32 bits add 8.
			entry.ValueOffset = 12 * entryCount + 22 + dataOffset + 240 + TiffEncoder.ExtraOffset;
			if (usePalette)
			{
				paletteSize = 1 << header.BitsPerPixel;
				entry.ValueOffset += paletteSize * 6;
			}
			else if (header.BitsPerPixel == 24)
			{
				entry.ValueOffset += 6;
			}
			else if (header.BitsPerPixel == 32)
			{
				entry.ValueOffset += 8;
			}
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.Orientation;
			entry.FieldType = IfdEntry.TypeShort;
			entry.Count = 1;
			entry.ValueOffset = TiffEncoder.Orientation;
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.SamplesPerPixel;
			entry.FieldType = IfdEntry.TypeShort;
			entry.Count = 1;
			if (header.BitsPerPixel < 24)
			{
				entry.ValueOffset = 1;
			}
			else if (header.BitsPerPixel == 24)
			{
				entry.ValueOffset = 3;
			}
			else if (header.BitsPerPixel == 32)
			{
				entry.ValueOffset = 4;
			}
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.RowsPerStrip;
			entry.FieldType = IfdEntry.TypeLong;
			entry.Count = 1;
			// RowsPerStrip equals the height, so the whole image is one strip.
			entry.ValueOffset = (int)header.Height;
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.StripByteCounts;
			entry.FieldType = IfdEntry.TypeLong;
			entry.Count = 1;
			// The product is taken in 64-bit arithmetic and then cast to int; 13 bytes by 50 rows
			// gives 650.
			entry.ValueOffset = (int)(rowBytes * (long)header.Height);
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			// Records the file position of the byte-count value just written.
			state.StripByteCountsPosition = stream.GetPosition() - 4;
			entry.Tag = IfdEntry.XResolution;
			entry.FieldType = IfdEntry.TypeRational;
			entry.Count = 1;
			// XResolution is the first data after the directory and any extra tag data, and
			// YResolution takes the next 8 bytes.
			entry.ValueOffset = 12 * entryCount + 6 + dataOffset + TiffEncoder.ExtraOffset;
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.YResolution;
			entry.FieldType = IfdEntry.TypeRational;
			entry.Count = 1;
			entry.ValueOffset = 12 * entryCount + 14 + dataOffset + TiffEncoder.ExtraOffset;
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.PlanarConfiguration;
			entry.FieldType = IfdEntry.TypeShort;
			entry.Count = 1;
			entry.ValueOffset = 1;
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			if (compression == IfdEntry.CompressionCcittFax3)
			{
				entry.Tag = IfdEntry.T4Options;
				entry.FieldType = IfdEntry.TypeLong;
				entry.Count = 1;
				entry.ValueOffset = 4;
				stream.WriteInt16(entry.Tag, false);
				stream.WriteInt16(entry.FieldType, false);
				stream.WriteInt32(entry.Count, false);
				stream.WriteInt32(entry.ValueOffset, false);
			}
			entry.Tag = IfdEntry.ResolutionUnit;
			entry.FieldType = IfdEntry.TypeShort;
			entry.Count = 1;
			entry.ValueOffset = 2;
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.DateTime;
			entry.FieldType = IfdEntry.TypeAscii;
			entry.Count = 20;
			// The date block follows the rationals and the colour map or sample table, and the
			// artist block follows 40 bytes later. In the 1-bit example they sit at 246 and 286.
			entry.ValueOffset = 12 * entryCount + 6 + dataOffset + 16 + TiffEncoder.ExtraOffset;
			if (usePalette)
			{
				paletteSize = 1 << header.BitsPerPixel;
				entry.ValueOffset += paletteSize * 6;
			}
			else if (header.BitsPerPixel == 24)
			{
				entry.ValueOffset += 6;
			}
			else if (header.BitsPerPixel == 32)
			{
				entry.ValueOffset += 8;
			}
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			entry.Tag = IfdEntry.Artist;
			entry.FieldType = IfdEntry.TypeAscii;
			entry.Count = 200;
			entry.ValueOffset = 12 * entryCount + 6 + dataOffset + 40 + 16 + TiffEncoder.ExtraOffset;
			if (usePalette)
			{
				paletteSize = 1 << header.BitsPerPixel;
				entry.ValueOffset += paletteSize * 6;
			}
			else if (header.BitsPerPixel == 24)
			{
				entry.ValueOffset += 6;
			}
			else if (header.BitsPerPixel == 32)
			{
				entry.ValueOffset += 8;
			}
			stream.WriteInt16(entry.Tag, false);
			stream.WriteInt16(entry.FieldType, false);
			stream.WriteInt32(entry.Count, false);
			stream.WriteInt32(entry.ValueOffset, false);
			if (usePalette)
			{
				entry.Tag = IfdEntry.ColorMap;
				entry.FieldType = IfdEntry.TypeShort;
				entry.Count = (1 << header.BitsPerPixel) * 3;
				// The colour map has three planes of 2^bits SHORTs each, for example 48 values for
				// 4 bits, and starts right after the rationals.
				entry.ValueOffset = 12 * entryCount + 22 + dataOffset + TiffEncoder.ExtraOffset;
				stream.WriteInt16(entry.Tag, false);
				stream.WriteInt16(entry.FieldType, false);
				stream.WriteInt32(entry.Count, false);
				stream.WriteInt32(entry.ValueOffset, false);
			}
			if (compression == IfdEntry.CompressionOJpeg)
			{
				entry.Tag = IfdEntry.JpegInterchangeFormat;
				entry.FieldType = IfdEntry.TypeLong;
				entry.Count = 1;
				// The JPEG offset is 12n + 12 + dataOffset + 256. Its length is written as 0, and
				// the position of that length value is kept in JpegLengthPosition.
				entry.ValueOffset = 12 * entryCount + 12 + dataOffset + 240 + 16;
				stream.WriteInt16(entry.Tag, false);
				stream.WriteInt16(entry.FieldType, false);
				stream.WriteInt32(entry.Count, false);
				stream.WriteInt32(entry.ValueOffset, false);
				entry.Tag = IfdEntry.JpegInterchangeFormatLength;
				entry.FieldType = IfdEntry.TypeLong;
				entry.Count = 1;
				entry.ValueOffset = 0;
				stream.WriteInt16(entry.Tag, false);
				stream.WriteInt16(entry.FieldType, false);
				stream.WriteInt32(entry.Count, false);
				stream.WriteInt32(entry.ValueOffset, false);
				state.JpegLengthPosition = stream.GetPosition() - 4;
			}
			// The first TagCount - 19 linked extra tags become entries. Values of up to 4 bytes
			// are written inline as one LONG taken from Value, and longer ones as ASCII pointing
			// into the data area in list order, with extraOffset tracking the running length. The
			// list must hold at least that many nodes, because Next is followed without a null
			// check.
			if (TiffEncoder.ExtraTags != null)
			{
				ExtraTag extraTag = TiffEncoder.ExtraTags;
				int extraOffset = 0;
				for (int i = 0; i < TiffEncoder.TagCount - 19; i++)
				{
					entry.Tag = (short)extraTag.Tag;
					if (extraTag.Length <= 4)
					{
						entry.FieldType = IfdEntry.TypeLong;
						entry.ValueOffset = extraTag.Value;
						entry.Count = 1;
					}
					else
					{
						entry.FieldType = IfdEntry.TypeAscii;
						entry.Count = extraTag.Length;
						entry.ValueOffset = 12 * entryCount + 6 + dataOffset + extraOffset;
					}
					stream.WriteInt16(entry.Tag, false);
					stream.WriteInt16(entry.FieldType, false);
					stream.WriteInt32(entry.Count, false);
					stream.WriteInt32(entry.ValueOffset, false);
					if (extraTag.Length > 4)
					{
						extraOffset += extraTag.Length;
					}
					extraTag = (ExtraTag)extraTag.Next;
				}
			}
			int nextIfd = 0;
			nextIfd = ByteSwap.Swap32(0);
			// A zero next-directory pointer ends the chain, and WriteIfd overwrites it when a
			// later image is appended.
			stream.WriteInt32(nextIfd);
			if (TiffEncoder.ExtraTags != null)
			{
				// The long extra values are written in the same order as their entries, so each
				// lands at the offset computed above.
				ExtraTag extraTag = TiffEncoder.ExtraTags;
				for (int j = 0; j < TiffEncoder.TagCount - 19; j++)
				{
					if (extraTag.Length > 4)
					{
						stream.Write(extraTag.Data, 0, extraTag.Length);
					}
					extraTag = (ExtraTag)extraTag.Next;
				}
			}
			// Resolutions are written as value/1 pairs from the frame header when both are
			// non-zero, and as the pairs 640/9 and 480/7 otherwise.
			if (usePalette)
			{
				int resolution;
				int defaultResolution;
				if (header.XResolution != 0u && header.YResolution != 0u)
				{
					resolution = (int)header.XResolution;
					resolution = ByteSwap.Swap32(resolution);
					stream.WriteInt32(resolution);
					resolution = 1;
					resolution = ByteSwap.Swap32(1);
					stream.WriteInt32(resolution);
					resolution = (int)header.YResolution;
					resolution = ByteSwap.Swap32(resolution);
					stream.WriteInt32(resolution);
					resolution = 1;
					resolution = ByteSwap.Swap32(1);
					stream.WriteInt32(resolution);
				}
				else
				{
					defaultResolution = 640;
					defaultResolution = ByteSwap.Swap32(defaultResolution);
					stream.WriteInt32(defaultResolution);
					defaultResolution = 9;
					defaultResolution = ByteSwap.Swap32(defaultResolution);
					stream.WriteInt32(defaultResolution);
					defaultResolution = 480;
					defaultResolution = ByteSwap.Swap32(defaultResolution);
					stream.WriteInt32(defaultResolution);
					defaultResolution = 7;
					defaultResolution = ByteSwap.Swap32(defaultResolution);
					stream.WriteInt32(defaultResolution);
				}
				// Each 8-bit component is moved to the high byte, so 200 becomes 51200, and is
				// placed in its plane: red at k, green at k + paletteSize and blue at k + 2 *
				// paletteSize. Only the first paletteSize * 3 shorts of the array are written.
				short[] palette = new short[paletteSize * 6];
				global::Gif.PaletteEntry[] colors = frame.GetColorTable();
				for (int k = 0; k != paletteSize; k++)
				{
					short value = colors[k].Blue;
					value = (short)(value << 8);
					value = ByteSwap.Swap16(value);
					palette[k + (paletteSize << 1)] = value;
					value = colors[k].Green;
					value = (short)(value << 8);
					value = ByteSwap.Swap16(value);
					palette[k + paletteSize] = value;
					value = colors[k].Red;
					value = (short)(value << 8);
					value = ByteSwap.Swap16(value);
					palette[k] = value;
				}
				for (int l = 0; l != paletteSize * 3; l++)
				{
					stream.WriteInt16(palette[l]);
				}
			}
			else
			{
				// Fax 3 with both header resolutions at zero gets 200/1 in each direction, while a
				// frame with only one zero resolution falls through to the 640/9 and 480/7 pairs.
				if (compression == IfdEntry.CompressionCcittFax3 && header.XResolution == 0u && header.YResolution == 0u)
				{
					int value = 200;
					value = ByteSwap.Swap32(value);
					stream.WriteInt32(value);
					value = 1;
					value = ByteSwap.Swap32(value);
					stream.WriteInt32(value);
					value = 200;
					value = ByteSwap.Swap32(value);
					stream.WriteInt32(value);
					value = 1;
					value = ByteSwap.Swap32(value);
					int count = stream.WriteInt32(value);
					if (count != 4)
					{
						return -9;
					}
				}
				else if (header.XResolution != 0u && header.YResolution != 0u)
				{
					int value = (int)header.XResolution;
					value = ByteSwap.Swap32(value);
					stream.WriteInt32(value);
					value = 1;
					value = ByteSwap.Swap32(value);
					stream.WriteInt32(value);
					value = (int)header.YResolution;
					value = ByteSwap.Swap32(value);
					stream.WriteInt32(value);
					value = 1;
					value = ByteSwap.Swap32(value);
					int count = stream.WriteInt32(value);
					if (count != 4)
					{
						return -9;
					}
				}
				else
				{
					int value = 640;
					value = ByteSwap.Swap32(value);
					stream.WriteInt32(value);
					value = 9;
					value = ByteSwap.Swap32(value);
					stream.WriteInt32(value);
					value = 480;
					value = ByteSwap.Swap32(value);
					stream.WriteInt32(value);
					value = 7;
					value = ByteSwap.Swap32(value);
					int count = stream.WriteInt32(value);
					if (count != 4)
					{
						return -9;
					}
				}
				// 24-bit and 32-bit frames then write 8 for each of their 3 or 4 samples, at the
				// offset BitsPerSample points to.
				if (header.BitsPerPixel == 24)
				{
					short bits = 8;
					bits = ByteSwap.Swap16(bits);
					stream.WriteInt16(bits);
					stream.WriteInt16(bits);
					short count = (short)stream.WriteInt16(bits);
					if (count != 2)
					{
						return -9;
					}
				}
				else if (header.BitsPerPixel == 32)
				{
					short bits = 8;
					bits = ByteSwap.Swap16(bits);
					stream.WriteInt16(bits);
					stream.WriteInt16(bits);
					stream.WriteInt16(bits);
					short count = (short)stream.WriteInt16(bits);
					if (count != 2)
					{
						return -9;
					}
				}
			}
			// Both text blocks are filled once on first use and reused afterwards. They are always
			// written at their full 40 and 200 bytes so the offsets above hold.
			if (TiffEncoder.CopyrightText == null)
			{
				TiffEncoder.CopyrightText = new byte[200];
				Barcodes.StringConverter.CopyStringToBytes("Copyright ZK 2010", 0, 17, TiffEncoder.CopyrightText, 0);
			}
			if (TiffEncoder.DateText == null)
			{
				TiffEncoder.DateText = new byte[40];
				Barcodes.StringConverter.CopyStringToBytes("06:01:2003", 0, 10, TiffEncoder.DateText, 0);
			}
			stream.Write(TiffEncoder.DateText, 0, 40);
			stream.Write(TiffEncoder.CopyrightText, 0, 200);
			// DataPosition is the position right after the text blocks, where WriteImage starts
			// the rows.
			state.DataPosition = stream.GetPosition();
			return 0;
		}

		/// <summary>
		/// Returns 0 when the colour table is a plain grey ramp and 1 otherwise. For widths other
		/// than 8, entry i must have all three components equal to 17 * i, so 16 entries run 0, 17,
		/// ..., 255. For 8 bits, entry i must have equal components whose low byte is i. 24-bit
		/// frames return 1 without reading the table.
		/// </summary>
		private static int NeedsPalette(global::Gif.GifFrame frame)
		{
			global::Gif.GifHeader header = frame.GetHeader();
			if (header.BitsPerPixel == 24)
			{
				return 1;
			}
			global::Gif.PaletteEntry[] colors = frame.GetColorTable();
			int index = 0;
			if (header.BitsPerPixel != 8)
			{
				int level = 0;
				while (index != 1 << header.BitsPerPixel)
				{
					if (colors[index].Blue != level || colors[index].Red != level || colors[index].Green != level)
					{
						return 1;
					}
					index++;
					level += 17;
				}
				return 0;
			}
			int limit = 0;
			for (; index != 1 << header.BitsPerPixel; index++)
			{
				if (colors[index].Blue != colors[index].Green)
				{
					return 1;
				}
				if (colors[index].Blue != colors[index].Red)
				{
					return 1;
				}
				if (colors[index].Green != colors[index].Red)
				{
					return 1;
				}
				if ((colors[index].Green & 255) != limit)
				{
					return 1;
				}
				limit++;
			}
			return 0;
		}

		/// <summary>
		/// Encodes the frame's rows as a bit stream of two-dimensional mode codes and run-length
		/// codes, comparing positions in changes with those in referenceChanges, and writes the
		/// result through FlushBits. A reverseBits value of 1 mirrors the bit order of every output
		/// byte, and mode selects the FlushBits framing. Returns 0, or -9 when a flush fails.
		/// </summary>
		internal static int CompressData(ByteStream stream, global::Gif.GifFrame frame, int reverseBits, int mode)
		{
			global::Gif.GifHeader header = frame.GetHeader();
			int previousCount = 0;
			int firstFlush = 1;
			CompressionState state = new CompressionState();
			int width = (int)header.Width;
			int height = (int)header.Height;
			// Both arrays hold colour-change positions, with room for five per pixel plus 400, and
			// scanning starts at index 1.
			int[] changes = new int[width * 5 + 400];
			int[] referenceChanges = new int[width * 5 + 400];
			TiffEncoder.InitTables(state);
			state.ByteMap = new int[256];
			if (reverseBits == 1)
			{
				TiffEncoder.BuildReverseTable(state);
			}
			else
			{
				for (int i = 0; i != 256; i++)
				{
					state.ByteMap[i] = i;
				}
			}
			for (int j = 0; j < 5000; j++)
			{
				state.Words[j] = 0;
			}
			// Encoding starts at the top bit of word 0, with 16 free bits.
			state.FreeBits = 16;
			state.WordIndex = 0;
			int position = 0;
			int color = 0;
			int row = 0;
			int flushResult = 0;
			int changeIndex = 1;
			int refIndex = 1;
			while (row < height)
			{
				if (changes[changeIndex] == 0 && changes[changeIndex + 1] == 0)
				{
					changeIndex += 2;
				}
				int change = changes[changeIndex++];
				int nextChange = changes[changeIndex];
				int reference = referenceChanges[refIndex];
				// When the next change falls before the reference, the 4-bit code 0001 is written,
				// the colour flips and position moves, without consuming a reference change.
				if (nextChange < reference && nextChange >= change)
				{
					changeIndex--;
					state.CodeLength = 4;
					TiffEncoder.PutBits(1, state);
					color ^= 1;
					position = nextChange;
				}
				else if (change == reference)
				{
					state.CodeLength = 1;
					TiffEncoder.PutBits(1, state);
					position = reference;
					refIndex++;
				}
				else if (change == reference - 1)
				{
					state.CodeLength = 3;
					TiffEncoder.PutBits(3, state);
					position = reference;
					refIndex++;
				}
				else if (change == reference - 2)
				{
					state.CodeLength = 6;
					TiffEncoder.PutBits(3, state);
					position = reference;
					refIndex++;
				}
				else if (change == reference - 3)
				{
					state.CodeLength = 7;
					TiffEncoder.PutBits(3, state);
					position = reference;
					refIndex++;
				}
				else if (change == reference + 1)
				{
					state.CodeLength = 3;
					TiffEncoder.PutBits(2, state);
					position = reference;
					refIndex++;
				}
				else if (change == reference + 2)
				{
					state.CodeLength = 6;
					TiffEncoder.PutBits(2, state);
					position = reference;
					changeIndex -= 2;
					refIndex++;
				}
				else if (change == reference + 3)
				{
					state.CodeLength = 7;
					TiffEncoder.PutBits(2, state);
					position = reference;
					changeIndex -= 2;
					refIndex++;
				}
				else
				{
					state.CodeLength = 3;
					TiffEncoder.PutBits(1, state);
					int run = reference - position;
					if (position + run > width)
					{
						run = width - position;
					}
					position += run;
					// Runs of 64 or more are split into multiples of 64 of at most 2560 before the
					// final code for 0 to 63, because GetRunCode has entries only at those
					// lengths. For example, 2700 gives 2560, then 128, then 12.
					while (run >= 64)
					{
						// Masking with 4294967232 as a long keeps the same bits as the run & -64
						// below.
						int chunk = (int)(run & 4294967232L);
						if (chunk > 2560)
						{
							chunk = 2560;
						}
						int chunkCode = TiffEncoder.GetRunCode(chunk, color, state);
						TiffEncoder.PutBits(chunkCode, state);
						run -= chunk;
					}
					run &= 63;
					int code = TiffEncoder.GetRunCode(run, color, state);
					TiffEncoder.PutBits(code, state);
					color ^= 1;
					refIndex++;
					run = referenceChanges[refIndex++] - position;
					if (position + run > width)
					{
						run = width - position;
					}
					position += run;
					while (run >= 64)
					{
						int chunk = run & -64;
						if (chunk > 2560)
						{
							chunk = 2560;
						}
						code = TiffEncoder.GetRunCode(chunk, color, state);
						TiffEncoder.PutBits(code, state);
						run -= chunk;
					}
					run &= 63;
					code = TiffEncoder.GetRunCode(run, color, state);
					TiffEncoder.PutBits(code, state);
					changeIndex--;
				}
				// A step that leaves position short of the width ends the whole loop and goes
				// straight to the closing codes.
				if (position < width)
				{
					break;
				}
				// Once 1000 words are filled they are flushed, and on such a pass the row,
				// position and colour are not advanced.
				if (state.WordIndex >= 1000)
				{
					flushResult = TiffEncoder.FlushBits(stream, mode, 0, state, firstFlush);
					firstFlush = 0;
					if (flushResult < 0)
					{
						return -9;
					}
				}
				else
				{
					// Moving to the next row copies previousCount / 4 entries from
					// referenceChanges into changes and resets both indices, the position and the
					// colour.
					for (int k = 0; k < previousCount / 4; k++)
					{
						changes[k] = referenceChanges[k];
					}
					changeIndex = 1;
					refIndex = 1;
					row++;
					position = 0;
					color = 0;
					if (row < height && flushResult > 0)
					{
						previousCount = flushResult;
					}
				}
				color ^= 1;
				// changeIndex is kept at 1 or above and then advanced in steps of two past every
				// change at or before position.
				while (changeIndex < 1)
				{
					changeIndex += 2;
				}
				while (changes[changeIndex] <= position)
				{
					changeIndex += 2;
				}
			}
			// Two 12-bit codes 000000000001 close the data before the final flush writes out the
			// part-filled word.
			state.CodeLength = 12;
			TiffEncoder.PutBits(1, state);
			state.CodeLength = 12;
			TiffEncoder.PutBits(1, state);
			flushResult = TiffEncoder.FlushBits(stream, mode, 1, state, firstFlush);
			if (flushResult < 0)
			{
				return -9;
			}
			return 0;
		}

		/// <summary>
		/// Places code's CodeLength bits most-significant first into 16-bit words. When they fit
		/// strictly inside the free bits they are shifted into place; otherwise the high part fills
		/// the current word and the rest starts the next. For example, with 3 free bits, code 22 of
		/// length 5 puts 101 in the current word and 10 at the top of the next, leaving 14 free.
		/// CodeLength is consumed in the split case, so callers set it before every call, and an
		/// exact fit also takes the split path.
		/// </summary>
		private static void PutBits(int code, CompressionState state)
		{
			if (state.FreeBits > state.CodeLength)
			{
				state.Words[state.WordIndex] |= (short)(code << state.FreeBits - state.CodeLength);
				state.FreeBits -= state.CodeLength;
			}
			else
			{
				state.Words[state.WordIndex] |= (short)(code >> state.CodeLength - state.FreeBits);
				state.CodeLength -= state.FreeBits;
				state.FreeBits = 16;
				state.Words[state.WordIndex + 1] |= (short)(code << state.FreeBits - state.CodeLength);
				state.FreeBits -= state.CodeLength;
				state.WordIndex++;
			}
		}

		/// <summary>
		/// Looks up the code for a run in the black table when color is non-zero and in the white
		/// table otherwise, and sets CodeLength from the pair. Only runs 0 to 63 and multiples of
		/// 64 up to 2560 have entries, and other lengths read zero pairs.
		/// </summary>
		private static int GetRunCode(int run, int color, CompressionState state)
		{
			if (color != 0)
			{
				state.CodeLength = (state.Tables.BlackCodes[run][1] & 65535);
				return state.Tables.BlackCodes[run][0] & 65535;
			}
			state.CodeLength = (state.Tables.WhiteCodes[run][1] & 65535);
			return state.Tables.WhiteCodes[run][0] & 65535;
		}

		/// <summary>
		/// Turns buffered words into bytes, high byte first, through ByteMap, and writes them.
		/// Modes 4 and 33 use the last block, and 33 precedes the bytes with two marker bytes and a
		/// 16-bit byte count. Modes 34 and 35, and any mode on a non-last flush, use the middle
		/// block. Other modes on the last flush write every word through WordIndex, or one fewer
		/// for mode 3, and reset the bit position.
		/// </summary>
		private static int FlushBits(ByteStream stream, int mode, int isLast, CompressionState state, int isFirst)
		{
			if (mode != 4)
			{
				if (mode != 33)
				{
					if (mode != 34)
					{
						// Before the last flush every mode writes whole words only and keeps the part-filled one.
						if (mode != 35 && isLast != 0)
						{
							int count = 0;
							int wordIndex = 0;
							for (; wordIndex <= state.WordIndex; wordIndex++)
							{
								state.Output[count++] = (byte)state.ByteMap[(state.Words[wordIndex] & 65280) >> 8];
								state.Output[count++] = (byte)state.ByteMap[state.Words[wordIndex] & 255];
							}
							if (mode == 3)
							{
								wordIndex = state.WordIndex;
							}
							int written = 0;
							written = stream.Write(state.Output, 0, wordIndex * 2);
							if (written != wordIndex * 2)
							{
								return -9;
							}
							state.WordIndex = 0;
							state.FreeBits = 16;
							return 0;
						}
					}
					int outCount = 0;
					int index = 0;
					for (; index < state.WordIndex + isLast; index++)
					{
						state.Output[outCount++] = (byte)state.ByteMap[(state.Words[index] & 65280) >> 8 & 255];
						state.Output[outCount++] = (byte)state.ByteMap[state.Words[index] & 255];
					}
					// Shift binds more loosely than subtraction, so this writes (index - isLast) *
					// 2 bytes: all whole words. On the last flush the final word is written by the
					// separate two-byte write below.
					int result = stream.Write(state.Output, 0, index - isLast << 1);
					if (result != index - isLast << 1)
					{
						return -9;
					}
					if (isLast != 0)
					{
						result = stream.Write(state.Output, index - 1 << 1, 2);
					}
					// The part-filled word moves to index 0 and FreeBits is left as it is, so the
					// next PutBits continues inside that word. The words after it are zeroed
					// because packing ORs bits in.
					state.Words[0] = state.Words[state.WordIndex];
					for (int j = 1; j < state.WordIndex + 2; j++)
					{
						state.Words[j] = 0;
					}
					state.WordIndex = 0;
					return 0;
				}
			}
			int byteCount = 0;
			int wordCount = 0;
			for (; wordCount < state.WordIndex + isLast; wordCount++)
			{
				state.Output[byteCount++] = (byte)state.ByteMap[(state.Words[wordCount] & 65280) >> 8 & 255];
				state.Output[byteCount++] = (byte)state.ByteMap[state.Words[wordCount] & 255];
			}
			if (mode == 33)
			{
				stream.WriteByte(254);
				stream.WriteByte(146);
				// The count is taken over all converted words, so on the last flush it includes
				// the final word.
				short length = (short)(wordCount << 1);
				stream.WriteInt16(length);
			}
			int writtenBytes = 0;
			writtenBytes = stream.Write(state.Output, 0, wordCount - isLast << 1);
			if (writtenBytes != wordCount - isLast << 1)
			{
				return -9;
			}
			if (isLast != 0)
			{
				writtenBytes = stream.Write(state.Output, wordCount - 1 << 1, 2);
			}
			state.Words[0] = state.Words[state.WordIndex];
			for (int k = 1; k < state.WordIndex + 2; k++)
			{
				state.Words[k] = 0;
			}
			state.WordIndex = 0;
			return 0;
		}

		/// <summary>
		/// Allocates the word and output buffers and builds both run-code tables, indexed by run
		/// length. Runs 0 to 63 come from the terminating pairs, and 64, 128, ..., 2560 come from
		/// the makeup pairs, with j = 39 giving 2560. A new CodeTables is built on each call and
		/// then stored in CachedTables.
		/// </summary>
		private static void InitTables(CompressionState state)
		{
			state.Words = new short[20100];
			state.Output = new byte[20000];
			if (TiffEncoder.CachedTables != null)
			{
				state.Tables = TiffEncoder.CachedTables;
			}
			state.Tables = new CodeTables();
			state.Tables.BlackCodes = new short[2561][];
			state.Tables.WhiteCodes = new short[2561][];
			for (int i = 0; i < 2561; i++)
			{
				state.Tables.BlackCodes[i] = new short[2];
				state.Tables.WhiteCodes[i] = new short[2];
			}
			for (int run = 0; run < 64; run++)
			{
				state.Tables.BlackCodes[run][0] = TiffEncoder.BlackTerminatingCodes[run * 2];
				state.Tables.BlackCodes[run][1] = TiffEncoder.BlackTerminatingCodes[run * 2 + 1];
				state.Tables.WhiteCodes[run][0] = TiffEncoder.WhiteTerminatingCodes[run * 2];
				state.Tables.WhiteCodes[run][1] = TiffEncoder.WhiteTerminatingCodes[run * 2 + 1];
			}
			for (int j = 0; j < 40; j++)
			{
				int run = (j + 1) * 64;
				state.Tables.BlackCodes[run][0] = TiffEncoder.BlackMakeupCodes[j * 2];
				state.Tables.BlackCodes[run][1] = TiffEncoder.BlackMakeupCodes[j * 2 + 1];
				state.Tables.WhiteCodes[run][0] = TiffEncoder.WhiteMakeupCodes[j * 2];
				state.Tables.WhiteCodes[run][1] = TiffEncoder.WhiteMakeupCodes[j * 2 + 1];
			}
			TiffEncoder.CachedTables = state.Tables;
		}

		/// <summary>
		/// Fills ByteMap with each byte's bit-mirrored value, so FlushBits emits bytes in reversed
		/// bit order.
		/// </summary>
		private static void BuildReverseTable(CompressionState state)
		{
			for (int i = 0; i != 256; i++)
			{
				state.ByteMap[i] = TiffEncoder.ReverseBits(i);
			}
		}

		/// <summary>
		/// Mirrors the low 8 bits, swapping bit 0 with 7, bit 1 with 6 and so on; for example, 1
		/// becomes 128 and 6 becomes 96.
		/// </summary>
		internal static int ReverseBits(int value)
		{
			value = (((value << 7 & 128) | (value << 5 & 64) | (value << 3 & 32) | (value << 1 & 16) | (value >> 7 & 1) | (value >> 5 & 2) | (value >> 3 & 4) | (value >> 1 & 8)));
			return value & 255;
		}

		public TiffEncoder()
		{
		}

		// Code/length pairs for runs 0..63.
		private static readonly short[] BlackTerminatingCodes = new short[]
		{
			55, 10, 2, 3, 3, 2, 2, 2, 3, 3, 3, 4, 2, 4, 3, 5,
			5, 6, 4, 6, 4, 7, 5, 7, 7, 7, 4, 8, 7, 8, 24, 9,
			23, 10, 24, 10, 8, 10, 103, 11, 104, 11, 108, 11, 55, 11, 40, 11,
			23, 11, 24, 11, 202, 12, 203, 12, 204, 12, 205, 12, 104, 12, 105, 12,
			106, 12, 107, 12, 210, 12, 211, 12, 212, 12, 213, 12, 214, 12, 215, 12,
			108, 12, 109, 12, 218, 12, 219, 12, 84, 12, 85, 12, 86, 12, 87, 12,
			100, 12, 101, 12, 82, 12, 83, 12, 36, 12, 55, 12, 56, 12, 39, 12,
			40, 12, 88, 12, 89, 12, 43, 12, 44, 12, 90, 12, 102, 12, 103, 12
		};

		// Code/length pairs for runs 64, 128, ..., 2560.
		private static readonly short[] BlackMakeupCodes = new short[]
		{
			15, 10, 200, 12, 201, 12, 91, 12, 51, 12, 52, 12, 53, 12, 108, 13,
			109, 13, 74, 13, 75, 13, 76, 13, 77, 13, 114, 13, 115, 13, 116, 13,
			117, 13, 118, 13, 119, 13, 82, 13, 83, 13, 84, 13, 85, 13, 90, 13,
			91, 13, 100, 13, 101, 13, 8, 11, 12, 11, 13, 11, 18, 12, 19, 12,
			20, 12, 21, 12, 22, 12, 23, 12, 28, 12, 29, 12, 30, 12, 31, 12
		};

		// Code/length pairs for runs 0..63.
		private static readonly short[] WhiteTerminatingCodes = new short[]
		{
			53, 8, 7, 6, 7, 4, 8, 4, 11, 4, 12, 4, 14, 4, 15, 4,
			19, 5, 20, 5, 7, 5, 8, 5, 8, 6, 3, 6, 52, 6, 53, 6,
			42, 6, 43, 6, 39, 7, 12, 7, 8, 7, 23, 7, 3, 7, 4, 7,
			40, 7, 43, 7, 19, 7, 36, 7, 24, 7, 2, 8, 3, 8, 26, 8,
			27, 8, 18, 8, 19, 8, 20, 8, 21, 8, 22, 8, 23, 8, 40, 8,
			41, 8, 42, 8, 43, 8, 44, 8, 45, 8, 4, 8, 5, 8, 10, 8,
			11, 8, 82, 8, 83, 8, 84, 8, 85, 8, 36, 8, 37, 8, 88, 8,
			89, 8, 90, 8, 91, 8, 74, 8, 75, 8, 50, 8, 51, 8, 52, 8
		};

		// Code/length pairs for runs 64, 128, ..., 2560.
		private static readonly short[] WhiteMakeupCodes = new short[]
		{
			27, 5, 18, 5, 23, 6, 55, 7, 54, 8, 55, 8, 100, 8, 101, 8,
			104, 8, 103, 8, 204, 9, 205, 9, 210, 9, 211, 9, 212, 9, 213, 9,
			214, 9, 215, 9, 216, 9, 217, 9, 218, 9, 219, 9, 152, 9, 153, 9,
			154, 9, 24, 6, 155, 9, 8, 11, 12, 11, 13, 11, 18, 12, 19, 12,
			20, 12, 21, 12, 22, 12, 23, 12, 28, 12, 29, 12, 30, 12, 31, 12
		};

		/// <summary>
		/// The entry count including ColorMap, where any amount above 19 is the number of ExtraTags
		/// nodes written.
		/// </summary>
		private static int TagCount = 19;

		/// <summary>
		/// Written as the Orientation tag value and copied into each WriterState.
		/// </summary>
		private static int Orientation = 1;

		/// <summary>
		/// Added to the offsets of data placed after the extra tag data, so it has to match the
		/// total length of the extra values longer than 4 bytes.
		/// </summary>
		private static int ExtraOffset = 0;

		/// <summary>
		/// The head of a list followed through Next, where null means no extra entries or data.
		/// </summary>
		private static ExtraTag ExtraTags = null;

		/// <summary>
		/// A 200-byte block filled on first use and written at the Artist offset.
		/// </summary>
		private static byte[] CopyrightText = null;

		/// <summary>
		/// A 40-byte block filled on first use and written at the DateTime offset.
		/// </summary>
		private static byte[] DateText = null;

		/// <summary>
		/// Holds the tables from the latest InitTables call.
		/// </summary>
		private static CodeTables CachedTables = null;
	}
}

/*
 * Decodes one or all pages of a TIFF stream into GifFrame objects. CountPages and DecodeImage each
 * read the header and walk the chain of image file directories. Each directory's 12-byte entries
 * are read raw, byte-swapped for little-endian files, and parsed into a TiffPageState that holds
 * the page size, sample layout, compression and strip locations. DecodeImage then builds the
 * header and palette and picks a reader by compression value. Each reader finds its strips through
 * SeekToStrip and passes every decoded row to PostProcessRow, which converts it to the frame's
 * layout before frame.WriteRow. Orientation, artist and date-time bytes are kept in static fields
 * that every call shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Coding;
using Gif;

namespace Imaging.Tiff
{
	/// <summary>
	/// Besides its three static fields, the class keeps no state between calls: each call builds
	/// its own TiffPageState. CountPages and DecodeImage both seek back to 0, so it does not matter
	/// where a previous call left the stream.
	/// </summary>
	internal class TiffReader
	{
		/// <summary>
		/// Appends one frame per directory that CountPages finds. DecodeImage rereads the header
		/// and chain for each page, so decoding n pages walks the chain n times.
		/// </summary>
		internal static int ReadImages(List<GifFrame> frames, ByteStream stream)
		{
			int count = CountPages(stream);
			// A negative count is an error code from CountPages: the loop does not run and that
			// code is returned with no frames added. A count of zero returns 0.
			int result = count < 0 ? count : 0;
			for (int i = 0; i < count; i++)
			{
				GifFrame frame = new GifFrame();
				// Only the status of the last page survives, and each frame is appended whatever
				// DecodeImage returned for it.
				result = DecodeImage(frame, stream, i);
				if (frame != null)
				{
					frames.Add(frame);
				}
			}
			return result;
		}

		/// <summary>
		/// Decodes only the first directory; any later pages are ignored.
		/// </summary>
		internal static int ReadImage(GifFrame frame, ByteStream stream)
		{
			return DecodeImage(frame, stream, 0);
		}

		/// <summary>
		/// Counts the directories in the chain and returns that number, or -7 for a bad header or
		/// an oversized first directory. ParseEntries runs on every directory so that the same
		/// stream seeks happen as in DecodeImage, but only the count is kept.
		/// </summary>
		internal static int CountPages(ByteStream stream)
		{
			TiffPageState state = new TiffPageState();
			state.StripOffsets = null;
			state.BaseOffset = 0;
			stream.Seek(0L);
			TiffHeader header = new TiffHeader();
			// Each TIFF byte-order mark is one byte repeated, so reading it in the stream's
			// default order gives the same value either way; the later fields are read in the
			// order the mark names.
			header.ByteOrder = stream.ReadInt16();
			header.Magic = stream.ReadInt16();
			header.IfdOffset = stream.ReadInt32(header.IsBigEndian());
			if (!header.IsValidByteOrder())
			{
				return -7;
			}
			// BaseOffset is 0 here, so directory offsets are absolute positions in the stream.
			stream.Seek(header.IfdOffset + state.BaseOffset);
			short entryCount = stream.ReadInt16(header.IsBigEndian());
			// The cap matches the 500 preallocated entries below, so ReadEntries can never index
			// past the array.
			if (entryCount > 500)
			{
				return -7;
			}
			state.ByteOrder = header.ByteOrder;
			IfdEntry[] entries = new IfdEntry[500];
			for (int i = 0; i < 500; i++)
			{
				entries[i] = new IfdEntry();
			}
			int pageCount = 0;
			int nextOffset;
			// The set starts with the first directory's offset. Add returns false when an offset
			// comes back, so a chain that loops onto itself stops instead of counting forever.
			HashSet<int> offsets = new HashSet<int> { header.IfdOffset };
			do
			{
				ReadEntries(stream, entries, entryCount);
				FixEntryByteOrder(entries, header.ByteOrder, entryCount);
				// The next-directory offset follows the last entry directly, so it has to be read
				// before ParseEntries, which may seek away to read out-of-line values.
				nextOffset = stream.ReadInt32(header.IsBigEndian());
				ParseEntries(entries, state, header.ByteOrder, entryCount, stream);
				// When the chain ends, this seeks to offset 0 and reads a count there, but the
				// loop test on nextOffset discards that count.
				stream.Seek(nextOffset + state.BaseOffset);
				entryCount = stream.ReadInt16(header.IsBigEndian());
				// If the next directory claims more than 500 entries, the chain is ended early
				// instead of overrunning the entry array.
				if (entryCount > 500)
				{
					nextOffset = 0;
				}
				// Example: directories at 8 and 1000 whose next offsets are 1000 and 0 give a
				// count of 2.
				pageCount++;
			}
			while (nextOffset != 0 && offsets.Add(nextOffset));
			entries = null;
			return pageCount;
		}

		/// <summary>
		/// Walks the chain up to directory pageIndex, leaving that directory's values in state, and
		/// decodes its pixels into frame. On success it returns state.Rotation (0, 90, 180, 270 or
		/// the raw orientation value); other returns come from the readers or are the codes set
		/// here. A bad header gives 7, and a page past the end of the chain gives 12.
		/// </summary>
		internal static int DecodeImage(GifFrame frame, ByteStream stream, int pageIndex)
		{
			TiffPageState state = new TiffPageState();
			state.StripOffsets = null;
			state.BaseOffset = 0;
			stream.Seek(0L);
			TiffHeader header = new TiffHeader();
			header.ByteOrder = stream.ReadInt16();
			header.Magic = stream.ReadInt16();
			header.IfdOffset = stream.ReadInt32(header.IsBigEndian());
			if (!header.IsValidByteOrder())
			{
				return 7;
			}
			stream.Seek(header.IfdOffset + state.BaseOffset);
			short entryCount = stream.ReadInt16(header.IsBigEndian());
			if (entryCount > 500)
			{
				return 7;
			}
			state.ByteOrder = header.ByteOrder;
			IfdEntry[] entries = new IfdEntry[500];
			for (int i = 0; i < 500; i++)
			{
				entries[i] = new IfdEntry();
			}
			int pageCount = 0;
			int nextOffset;
			// The state object is reused for each directory, so after the loop it holds the
			// directory where the walk stopped. With pageIndex 2 the loop parses directories 0, 1
			// and 2 and stops at pageCount 3, unless a next offset of 0 ends it sooner.
			do
			{
				ReadEntries(stream, entries, entryCount);
				FixEntryByteOrder(entries, header.ByteOrder, entryCount);
				nextOffset = stream.ReadInt32(header.IsBigEndian());
				ParseEntries(entries, state, header.ByteOrder, entryCount, stream);
				stream.Seek(nextOffset + state.BaseOffset);
				entryCount = stream.ReadInt16(header.IsBigEndian());
				if (entryCount > 500)
				{
					nextOffset = 0;
				}
				pageCount++;
			}
			while (nextOffset != 0 && pageCount <= pageIndex);
			entries = null;
			// PageStrip is set by ParseEntries when TileWidth differs from ImageWidth. The page
			// index then becomes the strip that SeekToStrip is forced to use on every seek, so
			// page n of such a file reads strip n. For page 0 the override is cleared.
			if (state.PageStrip != 0)
			{
				state.PageStrip = pageIndex;
			}
			else if (pageIndex != 0 && pageCount - 1 != pageIndex)
			{
				// Reached when the chain ended before pageIndex; for example, two directories and
				// pageIndex 5 leave pageCount at 2.
				if (state.StripOffsets != null)
				{
					state.StripOffsets = null;
				}
				return 12;
			}
			// Compression 7 split into strips shorter than the page skips this block and goes to
			// ReadJpegStrips below. Otherwise a whole-image SupplementalCodec decode is tried for
			// compression 7, for CompressionOJpeg without DC tables, or for any page with an
			// interchange-format offset whose compression is neither Fax4 nor LZW.
			if (state.Compression != 7 || state.RowsPerStrip >= state.Height)
			{
				if (state.Compression == 7 || (state.Compression == IfdEntry.CompressionOJpeg && state.JpegDCTables == 0) || (state.JpegInterchangeFormat != 0 && state.Compression != IfdEntry.CompressionCcittFax4 && state.Compression != IfdEntry.CompressionLzw))
				{
					// Positions at the interchange-format offset, which is the first place the
					// marker test below looks.
					stream.Seek(state.JpegInterchangeFormat + state.BaseOffset);
					if (state.RowsPerStrip != state.Height)
					{
						// SupplementalCodec is told the strip height when strips are shorter than
						// the page and is reset to 0 after decoding, so no setting carries over
						// into the next call.
						SupplementalCodec.Reset(state.RowsPerStrip);
					}
					if (state.JpegTables != 0)
					{
						SupplementalCodec.ReadTables(state.JpegTables, stream);
					}
					int jpegResult;
					// The two bytes at the interchange offset are compared with -40. If they
					// differ, the first strip is tried. If that also fails, decoding starts at the
					// interchange offset anyway.
					if (stream.ReadInt16() == -40)
					{
						jpegResult = SupplementalCodec.Decode(frame, stream, state.JpegInterchangeFormat + state.BaseOffset);
					}
					else
					{
						SeekToStrip(stream, 0, state);
						if (stream.ReadInt16() == -40)
						{
							jpegResult = SupplementalCodec.Decode(frame, stream, state.StripOffsetsEntry.ValueOffset + state.BaseOffset);
						}
						else
						{
							jpegResult = SupplementalCodec.Decode(frame, stream, state.JpegInterchangeFormat + state.BaseOffset);
						}
					}
					if (state.StripOffsets != null)
					{
						state.StripOffsets = null;
					}
					SupplementalCodec.Reset(0);
					// Resolution is copied into the frame's header after SupplementalCodec has
					// filled the frame.
					frame.GetHeader().XResolution = (uint)state.XResolution;
					frame.GetHeader().YResolution = (uint)state.YResolution;
					// A negative result does not return here; control falls through to the general
					// path below, which decodes the page again by strips.
					if (jpegResult >= 0)
					{
						return state.Rotation;
					}
				}
			}
			GifImage image = new GifImage();
			if (image == null)
			{
				state.StripOffsets = null;
				return 12;
			}
			image.Header = new GifHeader();
			if (image.Header == null)
			{
				return -1;
			}
			// FillHeader also fixes defaults in state (height, bits per sample, samples per pixel)
			// and sets RowStride, which the strip readers rely on.
			FillHeader(state, image.Header);
			// Pages below 24 bits per pixel get a palette of 2^bpp entries; for example, a 1-bit
			// page gets 2 and a 4-bit page gets 16.
			if (image.Header.BitsPerPixel < 24)
			{
				image.ColorTable = new PaletteEntry[1 << image.Header.BitsPerPixel];
				for (int i = 0; i < image.ColorTable.Length; i++)
				{
					image.ColorTable[i] = new PaletteEntry();
				}
			}
			// Palette precedence: a ColorMap on a palette page comes first, then the CMYK palette
			// for four 1-bit samples, then the default palette for any other indexed depth.
			if (state.ColorMapOffset != 0 && state.Photometric == IfdEntry.PhotometricPalette)
			{
				ReadColorMap(state.ColorMapOffset, image, stream, state);
			}
			else if (state.SamplesPerPixel == 4 && state.BitsPerSample == 1)
			{
				RowMath.SetCmykPalette(image);
			}
			else if (image.Header.BitsPerPixel < 24)
			{
				RowMath.SetDefaultPalette(image);
			}
			// PostProcessRow widens each 2-bit sample v to the 4-bit index v << 2 (0, 4, 8 or 12),
			// so index 12 holds the top level, and it is forced to white.
			if (state.BitsPerSample == 2 && image.Header.BitsPerPixel == 4)
			{
				image.ColorTable[12].Blue = 255;
				image.ColorTable[12].Green = 255;
				image.ColorTable[12].Red = 255;
			}
			// The frame takes its size and palette from image. A negative result means the frame
			// could not be set up, and decoding stops.
			int result = frame.CopyFrom(image);
			if (result < 0)
			{
				state.StripOffsets = null;
				image = null;
				return result;
			}
			// These two compression values skip PostProcessRow: the first strip's data goes
			// straight to ScanlinePacker, with arguments chosen by whether samples are 1 bit wide.
			if (state.Compression == 32010 || state.Compression == 32008)
			{
				result = -7;
				SeekToStrip(stream, 0, state);
				if (state.BitsPerSample == 1)
				{
					result = ScanlinePacker.PackScanlines(frame, stream, state.Width, state.Height, 8, state.StripByteCounts, 1);
				}
				else
				{
					result = ScanlinePacker.PackScanlines(frame, stream, state.Width, state.Height, 10, state.StripByteCounts, 4);
				}
				if (state.StripOffsets != null)
				{
					state.StripOffsets = null;
				}
				if (result >= 0)
				{
					return state.Rotation;
				}
				return result;
			}
			if (state.Compression == IfdEntry.CompressionNone)
			{
				result = ReadUncompressed(state, stream, frame);
			}
			else if (state.Compression == IfdEntry.CompressionPackBits)
			{
				result = ReadPackBits(state, stream, frame);
			}
			else if (state.Compression == IfdEntry.CompressionCcittRle)
			{
				result = ReadFaxStrips(state, stream, state.Compression, frame);
			}
			else if (state.Compression == IfdEntry.CompressionCcittFax3)
			{
				result = ReadFaxStrips(state, stream, state.Compression, frame);
			}
			else if (state.Compression == IfdEntry.CompressionCcittFax4)
			{
				result = ReadFaxStrips(state, stream, state.Compression, frame);
			}
			else if (state.Compression == IfdEntry.CompressionCcittFax3TwoDimensional)
			{
				result = ReadFaxStrips(state, stream, state.Compression, frame);
			}
			else if (state.Compression == IfdEntry.CompressionLzw)
			{
				result = ReadLzwStrips(state, stream, frame);
			}
			else if (state.Compression == IfdEntry.CompressionOJpeg || state.Compression == 7)
			{
				result = ReadJpegStrips(state, stream, frame, header.ByteOrder);
			}
			else if (state.Compression == 34661 || state.Compression == 9 || state.Compression == 32780)
			{
				result = ReadStreamCoded(state, stream, frame);
			}
			else if (state.Compression == 32777)
			{
				// This compression value only positions the stream at the first strip and returns
				// the CopyFrom status; no pixels are decoded.
				SeekToStrip(stream, 0, state);
				return result;
			}
			else
			{
				// -27 is returned for any compression value not handled above.
				result = -27;
			}
			if (result < 0)
			{
				state.StripOffsets = null;
				image = null;
				return result;
			}
			if (state.PlanarConfiguration == 2)
			{
				// Planar pages have been buffered whole by PostProcessRow: row y of plane p starts
				// at planeSize * (Height * p + y). Example: width 100 at 8 bits gives planeSize
				// 100, so with height 50, row 3 of plane 2 starts at 100 * (100 + 3) = 10300.
				int planeSize = AlignedRowSize(state.Width, state.BitsPerSample);
				int mergedSize = AlignedRowSize(state.Width, 24);
				byte[] third = new byte[planeSize + 10];
				byte[] second = new byte[planeSize + 10];
				byte[] first = new byte[planeSize + 10];
				byte[] fourth = new byte[planeSize + 10];
				byte[] merged = new byte[mergedSize + 100];
				for (int y = 0; y < state.Height; y++)
				{
					try
					{
						// Planes 0 to 3; a three-plane page gives its last plane as the fourth, which MergePlanes then leaves.
						Array.Copy(state.Planes, planeSize * y, third, 0, planeSize);
						Array.Copy(state.Planes, planeSize * (state.Height + y), second, 0, planeSize);
						Array.Copy(state.Planes, planeSize * (state.Height * 2 + y), first, 0, planeSize);
						Array.Copy(state.Planes, planeSize * (state.Height * (state.SamplesPerPixel - 1) + y), fourth, 0, planeSize);
						// Plane 2 goes first in each merged pixel, so planes stored in RGB order
						// come out as BGR for the 24-bit frame.
						MergePlanes(state, merged, first, second, third, fourth);
						result = frame.WriteRow(merged, y, mergedSize);
						if (result < 0)
						{
							state.StripOffsets = null;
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
						// Any exception while copying (for example, plane data shorter than Height
						// rows per plane) turns into -9 for the whole page.
						return -9;
					}
				}
				third = null;
				second = null;
				first = null;
				fourth = null;
				merged = null;
			}
			// The strip table is cached per page by SeekToStrip and dropped here, so the next call
			// loads a fresh one.
			state.StripOffsets = null;
			image = null;
			state.StripOffsets = null;
			state.NibbleInversion = null;
			if (result < 0)
			{
				return result;
			}
			return state.Rotation;
		}

		/// <summary>
		/// Values read in the stream's default order are returned unchanged for big-endian files
		/// and byte-reversed for any other marker. Example: 0x11223344 becomes 0x44332211.
		/// </summary>
		internal static int ToHostInt32(int value, short byteOrder)
		{
			if (byteOrder == TiffHeader.BigEndianMarker)
			{
				return value;
			}
			// Each line moves one byte: the top byte goes to the bottom, the next one down one
			// place, the next one up one place.
			int swapped = value >> 24 & 255;
			swapped |= (value & 16711680) >> 8;
			swapped |= (value & 65280) << 8;
			// The mask is a long because 0xFF000000 is too large for a positive int literal;
			// casting back to int keeps the low 32 bits, which hold the moved byte.
			swapped |= (int)(value << 24 & 4278190080L);
			return swapped;
		}

		internal static short ToHostInt16(short value, short byteOrder)
		{
			if (byteOrder == TiffHeader.BigEndianMarker)
			{
				return value;
			}
			// Swaps the two bytes, so 0x1234 becomes 0x3412. The cast to short drops the bits that
			// value << 8 pushed above 16.
			return (short)(value >> 8 & 255 | value << 8);
		}

		/// <summary>
		/// Only little-endian files are changed. ReadEntry reads all fields in the stream's default
		/// order, so here tag, type and count are swapped and the value field is swapped by a rule
		/// that depends on its type.
		/// </summary>
		internal static void FixEntryByteOrder(IfdEntry[] entries, short byteOrder, short count)
		{
			short[] pair = new short[2];
			if (byteOrder == TiffHeader.LittleEndianMarker)
			{
				for (int i = 0; i < count; i++)
				{
					entries[i].Tag = ByteSwap.Swap16(entries[i].Tag);
					entries[i].FieldType = ByteSwap.Swap16(entries[i].FieldType);
					entries[i].Count = ByteSwap.Swap32(entries[i].Count);
					switch (entries[i].FieldType)
					{
					case IfdEntry.TypeByte:
						// BYTE data of up to four bytes, like SHORT data of up to two values, sits
						// inside the value field itself. It is split into two 16-bit halves that
						// go through ByteSwap.Swap16 and are then put back together.
						if (entries[i].Count <= 4)
						{
							pair[0] = (short)(entries[i].ValueOffset >> 16 & 65535);
							pair[1] = (short)(entries[i].ValueOffset & 65535);
							ByteSwap.Swap16(pair);
							entries[i].ValueOffset = pair[0] & 65535;
							entries[i].ValueOffset = entries[i].ValueOffset << 16 & -65536 | pair[1] & 65535;
						}
						else
						{
							// Longer BYTE data lives elsewhere, so the field is a 32-bit offset
							// and gets a full swap.
							entries[i].ValueOffset = ByteSwap.Swap32(entries[i].ValueOffset);
						}
						break;
					case IfdEntry.TypeAscii:
						entries[i].ValueOffset = ByteSwap.Swap32(entries[i].ValueOffset);
						break;
					case IfdEntry.TypeShort:
						if (entries[i].Count <= 2)
						{
							pair[0] = (short)(entries[i].ValueOffset >> 16 & 65535);
							pair[1] = (short)(entries[i].ValueOffset & 65535);
							ByteSwap.Swap16(pair);
							entries[i].ValueOffset = pair[0] & 65535;
							entries[i].ValueOffset = entries[i].ValueOffset << 16 & -65536 | pair[1] & 65535;
						}
						else
						{
							entries[i].ValueOffset = ByteSwap.Swap32(entries[i].ValueOffset);
						}
						break;
					case IfdEntry.TypeLong:
					case IfdEntry.TypeRational:
						entries[i].ValueOffset = ByteSwap.Swap32(entries[i].ValueOffset);
						break;
					default:
						// Every other type, unknown ones included, has its field treated as one
						// 32-bit value.
						entries[i].ValueOffset = ByteSwap.Swap32(entries[i].ValueOffset);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Turns one directory's entries into state and always returns 0. Several tags depend on
		/// tags parsed earlier in the same loop: TileWidth on ImageWidth, PlanarConfiguration on
		/// SamplesPerPixel, T4Options on Compression. This holds when entries come in TIFF's
		/// ascending tag order.
		/// </summary>
		private static int ParseEntries(IfdEntry[] entries, TiffPageState state, short byteOrder, int count, ByteStream stream)
		{
			int units = 0;
			// Most per-page fields are reset because DecodeImage reuses one state for every
			// directory it walks, and a tag missing from a later directory must not keep an
			// earlier directory's value.
			state.Height = 0;
			state.Width = 0;
			// -2 marks RowsPerStrip as missing; the check at the end of the method and
			// ReadFaxStrips both test for it.
			state.RowsPerStrip = -2;
			state.StripOffsetsValue = 0;
			state.StripByteCounts = 0;
			state.StripByteCountsType = 0;
			state.SamplesPerPixel = 1;
			state.BitsPerSample = 1;
			state.Compression = IfdEntry.CompressionNone;
			state.Photometric = IfdEntry.PhotometricWhiteIsZero;
			state.ColorMapOffset = 0;
			state.XResolution = 0;
			state.YResolution = 0;
			state.FillOrder = 1;
			state.PlanarConfiguration = 1;
			state.Predictor = 1;
			state.GrayResponseCurveOffset = 0;
			state.GrayResponseUnit = 0;
			state.JpegInterchangeFormat = 0;
			state.YCbCrSubSampling = 0;
			state.PageStrip = 0;
			state.Rotation = 0;
			orientation = 0;
			state.JpegDCTables = 0;
			state.JpegTables = 0;
			if (state.Compression != IfdEntry.CompressionCcittFax3 && state.Compression != IfdEntry.CompressionCcittFax4 && state.Compression != IfdEntry.CompressionCcittRle && state.Compression != IfdEntry.CompressionCcittFax3TwoDimensional)
			{
				state.Photometric = IfdEntry.PhotometricWhiteIsZero;
			}
			else
			{
				state.Photometric = IfdEntry.PhotometricBlackIsZero;
			}
			for (int i = 0; i < count; i++)
			{
				// The value is fetched before the end test, and for out-of-line data GetEntryValue
				// moves the stream.
				int value = GetEntryValue(entries[i], byteOrder, stream, state);
				// An all-zero entry ends parsing, so the entries after it are ignored.
				if (entries[i].Tag == 0 && entries[i].Count == 0)
				{
					break;
				}
				switch (entries[i].Tag)
				{
				case IfdEntry.ImageWidth:
					// Forcing Count to 1 makes GetEntryValue take only the first inline value
					// instead of following the field as an offset.
					if (entries[i].Count != 1)
					{
						entries[i].Count = 1;
						value = GetEntryValue(entries[i], byteOrder, stream, state);
					}
					state.Width = value;
					break;
				case IfdEntry.ImageLength:
				// A tile height is stored as the page height, so a tiled page is decoded as though
				// each tile were a page-sized strip.
				case IfdEntry.TileLength:
					if (entries[i].Count != 1)
					{
						entries[i].Count = 1;
						value = GetEntryValue(entries[i], byteOrder, stream, state);
					}
					state.Height = value;
					break;
				case IfdEntry.BitsPerSample:
					// With several samples only the first BitsPerSample value is read, and it is
					// used for every sample.
					state.BitsPerSample = value & 65535;
					break;
				case IfdEntry.Compression:
					state.Compression = value;
					break;
				case IfdEntry.PhotometricInterpretation:
					state.NibbleInversion = new byte[256];
					state.Photometric = value;
					// Builds a table that inverts each nibble separately: 0x3A becomes 0xC5,
					// because 15 - 10 = 5 and 15 - 3 = 12.
					for (int j = 0; j != 256; j++)
					{
						state.NibbleInversion[j] = (byte)(15 - (j & 15) | 240 - (j & 240));
					}
					break;
				case IfdEntry.FillOrder:
					state.FillOrder = value;
					break;
				case IfdEntry.StripOffsets:
					// The whole entry is kept so that SeekToStrip can tell inline offsets from an
					// offset table by its count and type.
					state.StripOffsetsEntry = entries[i];
					state.StripOffsetsValue = value;
					break;
				case IfdEntry.Orientation:
					state.Rotation = value;
					orientation = value;
					if (orientation != 1 && orientation != 0)
					{
						// Mapping: 6 to 90, 3 to 180, 8 to 270, 0 or 1 to 0; any other value is
						// passed on unchanged as the rotation.
						if (orientation == 6)
						{
							state.Rotation = 90;
						}
						else if (orientation == 3)
						{
							state.Rotation = 180;
						}
						else if (orientation == 8)
						{
							state.Rotation = 270;
						}
						else
						{
							state.Rotation = orientation;
						}
					}
					else
					{
						state.Rotation = 0;
					}
					break;
				case IfdEntry.SamplesPerPixel:
					state.SamplesPerPixel = value;
					break;
				case IfdEntry.RowsPerStrip:
					state.RowsPerStrip = value;
					break;
				case IfdEntry.StripByteCounts:
					// For one strip the byte count itself is stored; for several, the file offset
					// of the count table. ReadJpegStrips uses the stored type to pick the width of
					// each table value.
					state.StripByteCounts = entries[i].Count == 1 ? value : entries[i].ValueOffset;
					state.StripByteCountsType = entries[i].FieldType;
					break;
				case IfdEntry.XResolution:
					state.XResolution = value;
					// GetEntryValue left the stream just after the rational's numerator, so this
					// reads the denominator; the division truncates. Example: 720000 / 10000 gives
					// 72, and a denominator of 0 leaves the numerator as it is.
					value = stream.ReadInt32();
					value = ToHostInt32(value, byteOrder);
					if (value != 0)
					{
						state.XResolution /= value;
					}
					break;
				case IfdEntry.YResolution:
					state.YResolution = value;
					value = stream.ReadInt32();
					value = ToHostInt32(value, byteOrder);
					if (value != 0)
					{
						state.YResolution /= value;
					}
					break;
				case IfdEntry.PlanarConfiguration:
					// Planar layout is accepted only for three or four samples; any other count
					// keeps the contiguous default of 1.
					if (state.SamplesPerPixel == 3 || state.SamplesPerPixel == 4)
					{
						state.PlanarConfiguration = value;
					}
					break;
				case IfdEntry.GrayResponseUnit:
					state.GrayResponseUnit = value;
					break;
				case IfdEntry.GrayResponseCurve:
					state.GrayResponseCurveOffset = entries[i].ValueOffset;
					break;
				case IfdEntry.T4Options:
					// Bit 0 of T4Options moves Fax3 to its two-dimensional decoder.
					if ((value & 1) != 0 && state.Compression == IfdEntry.CompressionCcittFax3)
					{
						state.Compression = IfdEntry.CompressionCcittFax3TwoDimensional;
					}
					break;
				case IfdEntry.ResolutionUnit:
					units = value;
					break;
				case IfdEntry.DateTime:
					stream.Seek(entries[i].ValueOffset + state.BaseOffset);
					// The 40-byte and 200-byte buffers are allocated once and reused across calls;
					// a fixed length is read whatever the tag's count is.
					if (dateTimeBuffer == null)
					{
						dateTimeBuffer = new byte[40];
					}
					stream.Read(dateTimeBuffer, 0, 40);
					break;
				case IfdEntry.Artist:
					stream.Seek(entries[i].ValueOffset + state.BaseOffset);
					if (artistBuffer == null)
					{
						artistBuffer = new byte[200];
					}
					stream.Read(artistBuffer, 0, 200);
					break;
				case IfdEntry.Predictor:
					state.Predictor = value;
					break;
				case IfdEntry.ColorMap:
					state.ColorMapOffset = entries[i].ValueOffset;
					break;
				case IfdEntry.TileWidth:
					if (entries[i].Count != 1)
					{
						entries[i].Count = 1;
						value = GetEntryValue(entries[i], byteOrder, stream, state);
					}
					if (value != state.Width)
					{
						state.PageStrip = 1;
					}
					state.Width = value;
					break;
				case IfdEntry.TileOffsets:
					state.StripOffsetsEntry = entries[i];
					state.StripOffsetsValue = value;
					break;
				case 347:
					state.JpegTables = entries[i].ValueOffset;
					break;
				case IfdEntry.JpegInterchangeFormat:
					state.JpegInterchangeFormat = value;
					break;
				case IfdEntry.JpegQTables:
					state.JpegQTables = entries[i].ValueOffset;
					break;
				case IfdEntry.JpegDCTables:
					state.JpegDCTables = entries[i].ValueOffset;
					break;
				case IfdEntry.JpegACTables:
					state.JpegACTables = entries[i].ValueOffset;
					break;
				case IfdEntry.YCbCrSubSampling:
					state.YCbCrSubSampling = value;
					break;
				}
			}
			// For the four fax compressions, bit 0 of the photometric value is flipped, whether
			// the value came from the tag or from the default.
			if (state.Compression == IfdEntry.CompressionCcittFax3 || state.Compression == IfdEntry.CompressionCcittFax4 || state.Compression == IfdEntry.CompressionCcittRle || state.Compression == IfdEntry.CompressionCcittFax3TwoDimensional)
			{
				state.Photometric ^= 1;
			}
			// Unit 3 scales both resolutions by 2.567 and truncates: 118 becomes 302.
			if (units == 3)
			{
				state.XResolution = (int)(state.XResolution * 2.567);
				state.YResolution = (int)(state.YResolution * 2.567);
			}
			// A single strip, or a missing RowsPerStrip, makes the strip at least the page height,
			// so that the readers treat the page as one strip. Example: -2 with height 1000
			// becomes 1000.
			if (state.StripOffsetsEntry.Count == 1 || state.RowsPerStrip < 0)
			{
				if (state.RowsPerStrip < state.Height)
				{
					state.RowsPerStrip = state.Height;
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns the first value of an entry as an int. Inline data comes from the value field
		/// and other data is read at ValueOffset + BaseOffset, which leaves the stream moved.
		/// </summary>
		private static int GetEntryValue(IfdEntry entry, short byteOrder, ByteStream stream, TiffPageState state)
		{
			switch (entry.FieldType)
			{
			case IfdEntry.TypeByte:
				if (entry.Count <= 4)
				{
					// Inline bytes sit in the top byte first, so the first byte is the top 8 bits
					// of the field.
					return entry.ValueOffset >> 24 & 255;
				}
				stream.Seek(entry.ValueOffset + state.BaseOffset);
				return stream.ReadByte() & 255;
			case IfdEntry.TypeAscii:
			{
				// Up to four ASCII bytes come back as the raw 32-bit field. Longer strings give
				// their first four bytes read as a big- or little-endian int.
				if (entry.Count <= 4)
				{
					return entry.ValueOffset;
				}
				stream.Seek(entry.ValueOffset + state.BaseOffset);
				int value = stream.ReadInt32();
				value = ToHostInt32(value, state.ByteOrder);
				return value;
			}
			case IfdEntry.TypeShort:
			{
				// One or two inline shorts give the first value, from the high 16 bits. Three or
				// more are read at the offset, and only the first is returned.
				if (entry.Count == 2)
				{
					return entry.ValueOffset >> 16 & 65535;
				}
				if (entry.Count <= 1)
				{
					short high = (short)(entry.ValueOffset >> 16 & 65535);
					return high & 65535;
				}
				stream.Seek(entry.ValueOffset + state.BaseOffset);
				short value = stream.ReadInt16();
				value = ToHostInt16(value, state.ByteOrder);
				return value & 65535;
			}
			case IfdEntry.TypeLong:
			{
				if (entry.Count == 1)
				{
					return entry.ValueOffset;
				}
				stream.Seek(entry.ValueOffset + state.BaseOffset);
				int value = stream.ReadInt32();
				value = ToHostInt32(value, state.ByteOrder);
				return value;
			}
			case IfdEntry.TypeRational:
			{
				// Reads only the numerator. The stream stays just past it, which lets the
				// XResolution and YResolution cases read the denominator next.
				stream.Seek(entry.ValueOffset + state.BaseOffset);
				int value = stream.ReadInt32();
				value = ToHostInt32(value, state.ByteOrder);
				return value;
			}
			// Other types give 0, so any tag of such a type keeps value 0.
			default:
				return 0;
			}
		}

		/// <summary>
		/// Fills the frame header from state and fixes defaults in state that the readers use
		/// later: bits per sample, samples per pixel, RowStride and, in one special case, height.
		/// </summary>
		private static void FillHeader(TiffPageState state, GifHeader header)
		{
			// A page with no height and width 1728 is given height 1045, and also RowsPerStrip
			// 1045 if that was 0.
			if (state.Height == 0 && state.Width == 1728)
			{
				if (state.RowsPerStrip == 0)
				{
					state.RowsPerStrip = 1045;
				}
				state.Height = 1045;
			}
			if (state.BitsPerSample == 0 && (state.Compression == IfdEntry.CompressionCcittRle || state.Compression == IfdEntry.CompressionCcittFax3 || state.Compression == IfdEntry.CompressionCcittFax4 || state.Compression == IfdEntry.CompressionCcittFax3TwoDimensional))
			{
				state.BitsPerSample = 1;
			}
			header.Size = 40u;
			header.Width = (uint)state.Width;
			header.Height = (uint)state.Height;
			header.Planes = 1;
			header.Compression = 0u;
			if (state.SamplesPerPixel == 0)
			{
				state.SamplesPerPixel = 1;
			}
			// Frame depth comes from samples times bits and is then reduced to what the frame
			// supports. Examples: 3 x 8 gives 24, 4 x 8 = 32 gives 24, 1 x 2 gives 4, 1 x 12 or 1
			// x 16 gives 8, and 3 x 1 gives 24 because of its sample count.
			header.BitsPerPixel = (ushort)(state.BitsPerSample * state.SamplesPerPixel);
			// For two samples, only the first counts, so 8-bit gray with an extra sample stays at
			// 8 bits.
			if (state.SamplesPerPixel == 2)
			{
				header.BitsPerPixel = (ushort)state.BitsPerSample;
			}
			if (header.BitsPerPixel == 32 || state.SamplesPerPixel == 3 || header.BitsPerPixel == 64 || state.SamplesPerPixel == 4)
			{
				header.BitsPerPixel = 24;
			}
			else if (header.BitsPerPixel > 1 && header.BitsPerPixel < 4)
			{
				header.BitsPerPixel = 4;
			}
			else if (header.BitsPerPixel == 12 && state.SamplesPerPixel == 1)
			{
				header.BitsPerPixel = 8;
			}
			else if (header.BitsPerPixel == 16 && state.SamplesPerPixel == 1)
			{
				header.BitsPerPixel = 8;
			}
			else if (state.SamplesPerPixel >= 5)
			{
				header.BitsPerPixel = 24;
			}
			// ImageSize is the aligned stride times the height.
			header.ImageSize = (uint)(RowMath.GetStride((int)header.Width, (short)header.BitsPerPixel) * (long)(ulong)header.Height);
			header.XResolution = (uint)state.XResolution;
			header.YResolution = (uint)state.YResolution;
			header.ColorsUsed = 0u;
			header.ColorsImportant = 0u;
			// RowStride is the stride of one output row, and PostProcessRow passes it to WriteRow
			// for most paths.
			state.RowStride = RowMath.GetStride((int)header.Width, header.BitsPerPixel);
		}

		/// <summary>
		/// Seeks to the start of a strip and returns that strip's offset without BaseOffset, or -1.
		/// A set PageStrip replaces the requested index.
		/// </summary>
		private static int SeekToStrip(ByteStream stream, int strip, TiffPageState state)
		{
			if (state.PageStrip != 0)
			{
				strip = state.PageStrip;
			}
			// A single LONG offset is inline, so every strip index goes to that one place.
			if (state.StripOffsetsEntry.Count == 1 && state.StripOffsetsEntry.FieldType == IfdEntry.TypeLong)
			{
				stream.Seek(state.StripOffsetsEntry.ValueOffset + state.BaseOffset);
				return state.StripOffsetsEntry.ValueOffset;
			}
			if (state.StripOffsetsEntry.Count <= 4 && state.StripOffsetsEntry.FieldType == IfdEntry.TypeByte)
			{
				stream.Seek(state.StripOffsetsEntry.ValueOffset + state.BaseOffset);
				return state.StripOffsetsEntry.ValueOffset;
			}
			if (state.StripOffsetsEntry.Count <= 2 && state.StripOffsetsEntry.FieldType == IfdEntry.TypeShort)
			{
				int offset;
				// Two inline SHORT offsets: strip 0 takes the high half and any other index takes
				// the low half.
				if (strip == 0)
				{
					offset = state.StripOffsetsEntry.ValueOffset >> 16 & 65535;
				}
				else
				{
					offset = state.StripOffsetsEntry.ValueOffset & 65535;
				}
				stream.Seek(offset + state.BaseOffset);
				return offset;
			}
			// Otherwise the offset table is read once per page into state.StripOffsets, as SHORT
			// or LONG values, and kept until DecodeImage clears it.
			if (state.StripOffsets == null)
			{
				// The bounds keep the array size from going negative or overflowing when 200 spare
				// slots are added.
				if (state.StripOffsetsEntry.Count < 0 || state.StripOffsetsEntry.Count > int.MaxValue - 200)
				{
					return -1;
				}
				state.StripOffsets = new int[state.StripOffsetsEntry.Count + 200];
				if (state.StripOffsets == null)
				{
					return -1;
				}
				stream.Seek(state.StripOffsetsEntry.ValueOffset + state.BaseOffset);
				for (int i = 0; i < state.StripOffsetsEntry.Count; i++)
				{
					if (state.StripOffsetsEntry.FieldType == IfdEntry.TypeShort)
					{
						state.StripOffsets[i] = ToHostInt16(stream.ReadInt16(), state.ByteOrder) & 65535;
					}
					else
					{
						state.StripOffsets[i] = ToHostInt32(stream.ReadInt32(), state.ByteOrder);
					}
				}
			}
			// Indices past Count but inside the spare slots read 0, so the stream goes to
			// BaseOffset. Indices outside the array return -1 without seeking.
			if (strip < 0 || strip >= state.StripOffsets.Length)
			{
				return -1;
			}
			int stripOffset = state.StripOffsets[strip];
			stream.Seek(stripOffset + state.BaseOffset);
			return stripOffset;
		}

		/// <summary>
		/// Reads raw strips into a buffer of at least 300000 bytes and slices it into rows for
		/// PostProcessRow. Planar pages are read one plane after another, each plane starting at a
		/// new strip.
		/// </summary>
		private static int ReadUncompressed(TiffPageState state, ByteStream stream, GifFrame frame)
		{
			int readSize = 0;
			int rowsPerRead = 0;
			int rowBytes;
			int planes;
			if (state.PlanarConfiguration == 2)
			{
				rowBytes = (state.Width * state.BitsPerSample + 7) / 8;
				planes = state.SamplesPerPixel;
			}
			else
			{
				// Subsampled YCbCr takes two bytes per pixel at 8 bits, which matches the four
				// bytes per two pixels that PostProcessRow reads.
				if (state.YCbCrSubSampling == 0)
				{
					rowBytes = (state.Width * state.BitsPerSample * state.SamplesPerPixel + 7) / 8;
				}
				else
				{
					rowBytes = (state.Width * state.BitsPerSample + 7) / 8;
					rowBytes *= 2;
				}
				planes = 1;
			}
			int height = state.Height;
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
			// One read covers one strip if it fits, otherwise as many whole rows as fit. Example:
			// 1000-byte rows and 8 rows per strip read 8000 bytes (8 rows); a single 1000-row
			// strip reads 300000 bytes (300 rows), and the rest is refilled further down.
			if (state.RowsPerStrip >= height)
			{
				readSize = bufferSize / rowBytes * rowBytes;
				rowsPerRead = bufferSize / rowBytes;
			}
			else if (state.RowsPerStrip * rowBytes < bufferSize)
			{
				readSize = state.RowsPerStrip * rowBytes;
				rowsPerRead = state.RowsPerStrip;
			}
			else
			{
				readSize = bufferSize / rowBytes * rowBytes;
				rowsPerRead = bufferSize / rowBytes;
			}
			int strip = -1;
			while (planes-- != 0)
			{
				// A single-strip page that is not planar seeks only once; planar pages start each
				// plane at the next strip.
				if (state.RowsPerStrip != height || strip == -1 || state.PlanarConfiguration == 2)
				{
					strip++;
					SeekToStrip(stream, strip, state);
					if (stream.Read(buffer, 0, readSize) == 0)
					{
						// An empty first read returns 12, not a negative code.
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
						if (y >= height || rowsInStrip >= state.RowsPerStrip)
						{
							break;
						}
						// FillOrder 2 stores bits low-first, so each byte is bit-reversed in place
						// before the row is copied.
						if (state.FillOrder == 2)
						{
							for (int k = 0; k < state.RowStride; k++)
							{
								buffer[offset + k] = StripCodec.ReverseBits(buffer[offset + k]);
							}
						}
						Array.Copy(buffer, offset, row, 0, rowBytes);
						int result = PostProcessRow(row, y, state.RowStride, frame, state);
						if (result < 0)
						{
							buffer = null;
							return result;
						}
						offset += rowBytes;
						y++;
						rowsInStrip++;
					}
					// A full strip moves to the next strip, except after the last row. Otherwise
					// the buffer ran out inside a strip, and the next part is read in sequence,
					// where 0 bytes with rows left gives -12.
					if (rowsInStrip >= state.RowsPerStrip)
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

		/// <summary>
		/// Feeds the first strip's bytes to JbigCoder, up to the StripByteCounts total, then copies
		/// the decoded image out row by row through PostProcessRow.
		/// </summary>
		private static int ReadStreamCoded(TiffPageState state, ByteStream stream, GifFrame frame)
		{
			int[] consumed = new int[1];
			DecoderState decoder = new DecoderState();
			int maxWidth = int.MaxValue;
			int maxHeight = int.MaxValue;
			byte prefixLength = 0;
			int rowBytes = (state.Width * state.BitsPerSample + 7) / 8;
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
			// Looks up tag 34750, then tag 33431, in the first directory. If either is found, 20
			// bytes are prepended to the data: whatever ReadTagValue left at the start of buffer.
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
			// The prefix counts toward the byte limit, so a limit of 500000 becomes 500020.
			state.StripByteCounts += prefixLength;
			SeekToStrip(stream, 0, state);
			int total = 0;
			JbigCoder.InitDecoder(decoder);
			JbigCoder.SetMaxSize(decoder, maxWidth, maxHeight);
			int status = 2;
			for (;;)
			{
				// The first read fills in behind the prefix; later reads start at 0 because
				// prefixLength is cleared.
				int read = stream.Read(buffer, prefixLength, bufferSize - prefixLength);
				if (read <= 0)
				{
					return -12;
				}
				read += prefixLength;
				prefixLength = 0;
				// The last chunk is cut to what is left. Example: with a limit of 500020 and
				// 300000 already read, a second read of 300000 is cut to 200020, and total reaches
				// the limit.
				if (read + total > state.StripByteCounts)
				{
					read = state.StripByteCounts - total;
					total = state.StripByteCounts;
				}
				else
				{
					total += read;
				}
				consumed[0] = 0;
				// Statuses 0 and 2 mean the decoder wants more input. consumed[0] returns how many
				// bytes each call used.
				while (read > 0 && (status == 2 || status == 0))
				{
					status = JbigCoder.DecodeChunk(decoder, buffer, read, consumed);
					read -= consumed[0];
				}
				// Any other status, or reaching the byte limit, stops reading. An empty read
				// before then returns -12.
				if ((status != 2 && status != 0) || total >= state.StripByteCounts)
				{
					break;
				}
			}
			byte[] decoded = JbigCoder.GetImage(decoder, 0);
			for (int y = 0; y < state.Height; y++)
			{
				// For 2-bit samples, the source row step is half the copied length, so each copied
				// row also holds the next source row; the last row is skipped and keeps the
				// previous contents of buffer.
				if (state.BitsPerSample == 2)
				{
					if (y < state.Height - 1)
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

		/// <summary>
		/// Decodes PackBits rows through fixed 300200-byte buffers that are topped up or refilled
		/// per strip. Planar pages are treated as 3 or 4 stacked planes of one sample each.
		/// </summary>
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
			int height = state.Height;
			int rowBytes = (state.Width * state.BitsPerSample * state.SamplesPerPixel + 7) / 8;
			// For planar data the loop runs over Height times the plane count, and each row is one
			// plane's row.
			if (state.PlanarConfiguration == 2)
			{
				if (state.SamplesPerPixel == 3)
				{
					height *= 3;
				}
				if (state.SamplesPerPixel == 4)
				{
					height *= 4;
				}
				rowBytes = (state.Width * state.BitsPerSample + 7) / 8;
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
				// A row ends once at least rowBytes bytes are decoded, so a run may spill into the
				// row's spare bytes.
				while (column < rowBytes)
				{
					if (offset >= buffer.Length)
					{
						return -12;
					}
					int code = buffer[offset++] & 255;
					if (state.FillOrder == 2)
					{
						code = StripCodec.ReverseBits((byte)code) & 255;
					}
					if ((code & 128) == 0)
					{
						// A code below 128 copies code + 1 literal bytes; 0x02 copies 3.
						code++;
						// Each run is bounds-checked against both buffers, and -12 is returned
						// instead of reading or writing past them.
						if (column + code > row.Length || offset + code > buffer.Length)
						{
							return -12;
						}
						if (state.FillOrder == 2)
						{
							for (int k = 0; k < code; k++)
							{
								row[column + k] = StripCodec.ReverseBits(buffer[offset + k]);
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
						// A code of 128 or more repeats the next byte (code ^ 255) + 2 times: 0xFE
						// gives 3 copies, and 0x80 gives 129.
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
				// A full strip seeks to the next strip and refills the buffer from the start.
				if (rowsInStrip >= state.RowsPerStrip)
				{
					strip++;
					SeekToStrip(stream, strip, state);
					stream.Read(buffer, 0, readSize);
					rowsInStrip = 0;
					offset = 0;
				}
				else if (offset + rowBytes * 2 >= 300000)
				{
					// With less than two rows' worth of bytes left before 300000, the unread tail
					// is moved to the front and the rest is refilled. Example: at offset 299000,
					// 1000 bytes move and 299000 are read behind them.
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

		/// <summary>
		/// Decodes each strip with the CCITT decoder that matches the compression, passing the
		/// start row and row count so the decoder writes into frame itself.
		/// </summary>
		private static int ReadFaxStrips(TiffPageState state, ByteStream stream, int compression, GifFrame frame)
		{
			byte[] buffer = new byte[300300];
			if (buffer == null)
			{
				return -1;
			}
			int height = state.Height;
			int y = 0;
			int strip = 0;
			SeekToStrip(stream, 0, state);
			int rows;
			// A missing (-2) or page-high RowsPerStrip makes the whole page one call.
			if (state.RowsPerStrip < state.Height && state.RowsPerStrip != -2)
			{
				rows = state.RowsPerStrip;
			}
			else
			{
				rows = height;
			}
			int result = 0;
			while (y < height)
			{
				if (compression == IfdEntry.CompressionCcittFax4)
				{
					result = StripCodec.DecodeG4(buffer, rows, y, state, stream, frame);
				}
				else if (compression == IfdEntry.CompressionCcittFax3TwoDimensional)
				{
					result = StripCodec.DecodeG3TwoDimensional(buffer, rows, y, state, stream, frame);
				}
				else
				{
					result = StripCodec.DecodeG3(buffer, rows, y, state, stream, frame);
				}
				if (result < 0)
				{
					buffer = null;
					return result;
				}
				// The last strip gets only the rows that remain: height 100 with 30 rows per strip
				// gives 30, 30, 30, 10.
				y += rows;
				strip++;
				SeekToStrip(stream, strip, state);
				if (height - y > rows)
				{
					rows = state.RowsPerStrip;
				}
				else
				{
					rows = height - y;
				}
			}
			buffer = null;
			return result;
		}

		/// <summary>
		/// Decodes LZW strips with LzwStripDecoder, one strip per call, across every plane of a
		/// planar page.
		/// </summary>
		private static int ReadLzwStrips(TiffPageState state, ByteStream stream, GifFrame frame)
		{
			byte[] buffer = new byte[301000];
			if (buffer == null)
			{
				return -1;
			}
			int height = state.Height;
			int rowBytes = (state.Width * state.BitsPerSample * state.SamplesPerPixel + 7) / 8;
			if (state.PlanarConfiguration == 2)
			{
				if (state.SamplesPerPixel == 3)
				{
					height *= 3;
				}
				if (state.SamplesPerPixel == 4)
				{
					height *= 4;
				}
				rowBytes = (state.Width * state.BitsPerSample + 7) / 8;
			}
			byte[] rows;
			// The scratch rows hold 10 rows for 1-bit data and 4 otherwise.
			if (state.BitsPerSample == 1)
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
			// The code table is built from state before any strip is read; a negative result ends
			// decoding.
			int status = LzwStripDecoder.InitTable(state);
			if (status < 0)
			{
				return status;
			}
			int count;
			if (state.RowsPerStrip >= state.Height)
			{
				count = state.Height;
			}
			else
			{
				count = state.RowsPerStrip;
			}
			while (y < height)
			{
				LzwStripDecoder.Decode(stream, buffer, y, rowBytes, rows, count, frame, state);
				y += count;
				rowInPlane += count;
				// rowInPlane returns to 0 at each plane boundary, so the last strip of each plane
				// is cut to that plane's remaining rows. Example: height 100, 30 rows per strip
				// and 3 planes give 30, 30, 30, 10 for each plane.
				if (rowInPlane == state.Height)
				{
					rowInPlane = 0;
				}
				strip++;
				// No seek happens after the last strip.
				if (y < height)
				{
					SeekToStrip(stream, strip, state);
				}
				if (state.Height - rowInPlane > count)
				{
					count = state.RowsPerStrip;
				}
				else
				{
					count = state.Height - rowInPlane;
				}
			}
			rows = null;
			buffer = null;
			return 0;
		}

		/// <summary>
		/// Decodes pages whose strips are each a separate stream for SupplementalCodec: it reads
		/// the byte-count table, decodes each strip from memory and copies its rows into the frame.
		/// </summary>
		private static int ReadJpegStrips(TiffPageState state, ByteStream stream, GifFrame frame, int byteOrder)
		{
			// The strip count rounds up: height 100 with 30 rows per strip gives 4.
			int stripCount = (state.Height + state.RowsPerStrip - 1) / state.RowsPerStrip;
			int[] sizes = new int[stripCount * 4 + 1000];
			stream.Seek(state.StripByteCounts + state.BaseOffset);
			if (state.StripByteCountsType == IfdEntry.TypeShort)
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
			int height = state.Height;
			int stride = RowMath.GetStride(state.Width, state.BitsPerSample * state.SamplesPerPixel);
			byte[] decoded = new byte[RowMath.GetStride(state.Width, 24)];
			byte[] row = new byte[stride];
			int y = 0;
			int strip = 0;
			SeekToStrip(stream, 0, state);
			int rows;
			if (state.RowsPerStrip >= state.Height)
			{
				rows = height;
			}
			else
			{
				rows = state.RowsPerStrip;
			}
			while (y < height)
			{
				if (state.Photometric == IfdEntry.PhotometricRgb)
				{
					// For RGB pages the stored tables value is negated at the start of every
					// strip, so its sign alternates from one strip to the next.
					state.JpegTables = -state.JpegTables;
				}
				if (state.JpegTables != 0)
				{
					SupplementalCodec.ReadTables(state.JpegTables, stream);
				}
				// Keeps data's size from going negative or overflowing when 1000 spare bytes are
				// added.
				if (sizes[strip] < 0 || sizes[strip] > int.MaxValue - 1000)
				{
					return -12;
				}
				byte[] data = new byte[sizes[strip] + 1000];
				stream.Read(data, 0, sizes[strip]);
				// Only sizes[strip] bytes are exposed to the decoder; the spare bytes stay out of
				// the MemoryStream.
				int result = SupplementalCodec.Decode(stripFrame, new ByteStream(new MemoryStream(data, 0, sizes[strip])), 0);
				if (result < 0)
				{
					return result;
				}
				for (int r = 0; r < rows; r++)
				{
					stripFrame.ReadRow(decoded, r, decoded.Length);
					for (int x = 0; x < state.Width * state.SamplesPerPixel; x++)
					{
						// For three samples the index maps to itself. For one sample, x reads byte
						// 3x, so row[2] takes decoded[6].
						row[x] = decoded[x * 3 / state.SamplesPerPixel];
					}
					frame.WriteRow(row, y + r, stride);
				}
				y += rows;
				strip++;
				SeekToStrip(stream, strip, state);
				if (height - y > rows)
				{
					rows = state.RowsPerStrip;
				}
				else
				{
					rows = height - y;
				}
			}
			return 0;
		}

		/// <summary>
		/// Converts one decoded row to the frame's layout and writes it. The steps run in order:
		/// fax rows are written as they are; planar rows are stored for MergePlanes; then
		/// WhiteIsZero inversion, the predictor, colour-model conversion, 16- and 12-bit reduction,
		/// and repacking of 2-sample and 2-bit rows.
		/// </summary>
		internal static int PostProcessRow(byte[] row, int rowIndex, int width, GifFrame frame, TiffPageState state)
		{
			// Fax decoders pass their own width, and it is used unchanged.
			if (state.Compression == IfdEntry.CompressionCcittRle || state.Compression == IfdEntry.CompressionCcittFax3 || state.Compression == IfdEntry.CompressionCcittFax4 || state.Compression == IfdEntry.CompressionCcittFax3TwoDimensional)
			{
				return frame.WriteRow(row, rowIndex, width);
			}
			// The incoming width is ignored from here on: the row length is recomputed from state.
			width = AlignedRowSize(state.Width, state.BitsPerSample);
			if (state.PlanarConfiguration == 2)
			{
				if (state.Planes == null)
				{
					state.Planes = new byte[width * state.Height * state.SamplesPerPixel];
				}
				// PlaneRows counts every row stored for the page, so planes fill one after another
				// in reading order.
				Array.Copy(row, 0, state.Planes, width * state.PlaneRows++, width);
				return 0;
			}
			// WhiteIsZero rows are inverted so that 0 becomes the brightest value; 1-bit rows flip
			// every bit, and 4-bit rows use the nibble table.
			if (state.Photometric == IfdEntry.PhotometricWhiteIsZero)
			{
				int byteCount = (state.Width * state.BitsPerSample * state.SamplesPerPixel + 7) / 8;
				if (state.BitsPerSample == 1)
				{
					for (int i = 0; i != byteCount; i++)
					{
						row[i] ^= 255;
					}
				}
				else if (state.BitsPerSample == 4)
				{
					for (int i = 0; i != byteCount; i++)
					{
						row[i] = state.NibbleInversion[row[i]];
					}
				}
				else if (state.BitsPerSample * state.SamplesPerPixel == 8)
				{
					for (int i = 0; i != byteCount; i++)
					{
						row[i] = (byte)(255 - row[i]);
					}
				}
				else if (state.BitsPerSample * state.SamplesPerPixel == 24)
				{
					for (int i = 0; i < byteCount; i++)
					{
						row[i] = (byte)(255 - row[i]);
					}
				}
			}
			// Predictor 2 stores differences from the same sample of the previous pixel. Adding
			// them back byte by byte with 3 samples gives row[3] += row[0], row[4] += row[1], and
			// so on.
			if (state.Predictor == 2)
			{
				for (int i = state.SamplesPerPixel; i < state.SamplesPerPixel * state.Width; i++)
				{
					row[i] = (byte)(row[i] + row[i - state.SamplesPerPixel]);
				}
			}
			if (state.SamplesPerPixel >= 3)
			{
				int byteCount = (state.Width * state.BitsPerSample * state.SamplesPerPixel + 7) / 8;
				// CMYK to BGR: each channel is 255 minus ink plus black, floored at 0. Example: C
				// 0, M 100, Y 200, K 50 give blue 5, green 105, red 205.
				if (state.Photometric == IfdEntry.PhotometricSeparated)
				{
					width = AlignedRowSize(state.Width, 24);
					int target = 0;
					int source = 0;
					// Writing runs in place: target moves 3 bytes per pixel while source moves at
					// least 4, so no unread byte is overwritten.
					while (source < byteCount)
					{
						int cyan;
						int magenta;
						int yellow;
						int black;
						if (state.BitsPerSample == 8)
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
							// For sample widths other than 8, bytes 0, 2, 4 and 6 are taken, and
							// source moves two pixels' worth of samples per step.
							source += state.SamplesPerPixel;
						}
						row[target] = yellow + black < 255 ? (byte)(255 - (yellow + black)) : (byte)0;
						row[target + 1] = magenta + black < 255 ? (byte)(255 - (magenta + black)) : (byte)0;
						row[target + 2] = cyan + black < 255 ? (byte)(255 - (cyan + black)) : (byte)0;
						target += 3;
						source += state.SamplesPerPixel;
					}
				}
				else if (state.Photometric == IfdEntry.PhotometricYCbCr)
				{
					width = AlignedRowSize(state.Width, 24);
					byte[] output = new byte[width + 100];
					int target = 0;
					// Each group of 4 bytes is Y0, Y1, Cb, Cr: two pixels that share one chroma
					// pair, written as BGR.
					for (int source = 0; source < state.Width * 2; source += 4)
					{
						byte luma0 = row[source];
						byte luma1 = row[source + 1];
						int blueDiff = row[source + 2] - 128;
						int redDiff = row[source + 3] - 128;
						// Example: Y 100, Cb 128, Cr 178 give blue 100, green 100 - 35 = 65 and
						// red 100 + 70 = 170.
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
				else if (state.Photometric == IfdEntry.PhotometricCieLab)
				{
					// Lab is converted in place 3 bytes at a time by LabToBgr.
					width = AlignedRowSize(state.Width, 24);
					for (int i = 0; i < byteCount; i += 3)
					{
						LabToBgr(row, i);
					}
				}
				else if (state.BitsPerSample == 8)
				{
					// Three 8-bit samples only need red and blue swapped in place.
					if (state.SamplesPerPixel == 3)
					{
						for (int i = 0; i < byteCount; i += 3)
						{
							byte swap = row[i + 2];
							row[i + 2] = row[i];
							row[i] = swap;
						}
					}
					else if (state.SamplesPerPixel == 5)
					{
						// With 5 or 4 samples, only the first three are kept, packed down to 3 BGR
						// bytes per pixel.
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
					else if (state.SamplesPerPixel == 4)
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
				else if (state.BitsPerSample == 4)
				{
					// Each 4-bit sample becomes a byte of nibble << 4. Four samples take 2 bytes
					// per pixel and drop the fourth; three samples take 3 bytes per 2 pixels.
					width = AlignedRowSize(state.Width, 24);
					byte[] output = new byte[width + 100];
					if (state.SamplesPerPixel == 4)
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
						// Example: 0x12 0x34 0x56 give pixel 1 = R 0x10, G 0x20, B 0x30 and pixel
						// 2 = R 0x40, G 0x50, B 0x60.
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
				else if (state.BitsPerSample == 1)
				{
					// Each bit of the row becomes its own byte, 128 or 0, so the R, G and B bits
					// of a pixel become half-intensity channels.
					width = AlignedRowSize(state.Width, 24);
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
			// Each 16- or 12-bit sample is cut to one byte, its high byte: offset 1 in
			// little-endian data and offset 0 otherwise. For example, bytes 0x34 0x12 give 0x12.
			if (state.BitsPerSample == 16 || state.BitsPerSample == 12)
			{
				width = AlignedRowSize(state.Width, 24);
				byte[] output = new byte[width + 100];
				if (state.SamplesPerPixel == 1)
				{
					int source = state.ByteOrder == TiffHeader.LittleEndianMarker ? 1 : 0;
					for (int x = 0; x < state.Width; x++)
					{
						output[x] = row[source];
						source += 2;
					}
				}
				else if (state.ByteOrder == TiffHeader.LittleEndianMarker)
				{
					int source = 0;
					for (int target = 0; target < state.Width * 3; target += 3)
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
					for (int target = 0; target < state.Width * 3; target += 3)
					{
						output[target + 2] = row[source];
						output[target + 1] = row[source + 2];
						output[target] = row[source + 4];
						source += 6;
					}
				}
				return frame.WriteRow(output, rowIndex, state.RowStride);
			}
			// Two 8-bit samples: only the first of each pair is kept, packed in place, so 10, 255,
			// 20, 255 become 10, 20.
			if (state.SamplesPerPixel == 2 && state.PlanarConfiguration == 1 && state.BitsPerSample != 2)
			{
				for (int i = 0; i < state.Width * 2; i += 2)
				{
					row[i >> 1] = row[i];
				}
			}
			else
			{
				// This path reads the row as two runs of Width / 8 bytes. One bit from each run
				// (the first run giving the high bit) forms a 2-bit value v, which is stored as
				// nibble v << 2; bits 1 and 0 give nibble 8.
				if (state.BitsPerSample == 2 && state.SamplesPerPixel == 1 && state.Compression == 34661)
				{
					width = (state.Width * 4 + 7) / 8;
					byte[] output = new byte[width + 100];
					int target = 0;
					for (int i = 0; i < state.Width / 8; i++)
					{
						output[target] = (byte)(row[i] & 128);
						output[target] |= (byte)(row[i + state.Width / 8] >> 1 & 64);
						output[target] |= (byte)(row[i] >> 3 & 8);
						output[target] |= (byte)(row[i + state.Width / 8] >> 4 & 4);
						output[target + 1] = (byte)(row[i] << 2 & 128);
						output[target + 1] |= (byte)(row[i + state.Width / 8] << 1 & 64);
						output[target + 1] |= (byte)(row[i] >> 1 & 8);
						output[target + 1] |= (byte)(row[i + state.Width / 8] >> 1 & 4);
						output[target + 2] = (byte)(row[i] << 4 & 128);
						output[target + 2] |= (byte)(row[i + state.Width / 8] << 3 & 64);
						output[target + 2] |= (byte)(row[i] << 1 & 8);
						output[target + 2] |= (byte)(row[i + state.Width / 8] & 4);
						output[target + 3] = (byte)(row[i] << 6 & 128);
						output[target + 3] |= (byte)(row[i + state.Width / 8] << 5 & 64);
						output[target + 3] |= (byte)(row[i] << 3 & 8);
						output[target + 3] |= (byte)(row[i + state.Width / 8] << 2 & 4);
						target += 4;
					}
					int result = frame.WriteRow(output, rowIndex, state.RowStride);
					output = null;
					return result;
				}
				// Each byte holds four 2-bit pixels, which become two bytes of v << 2 nibbles:
				// 0b11100100 becomes 0xC8 0x40.
				if (state.BitsPerSample == 2 && state.SamplesPerPixel <= 2)
				{
					byte[] output = new byte[width + 100];
					int target = 0;
					for (int i = 0; i < state.Width / 4; i++)
					{
						output[target] = (byte)(row[i] & 192);
						output[target] |= (byte)(row[i] >> 2 & 12);
						output[target + 1] = (byte)(row[i] << 4 & 192);
						output[target + 1] |= (byte)(row[i] << 2 & 12);
						target += 2;
					}
					int result = frame.WriteRow(output, rowIndex, state.RowStride);
					output = null;
					return result;
				}
			}
			// Rows not written above go out as they are, using the stride from FillHeader.
			return frame.WriteRow(row, rowIndex, state.RowStride);
		}

		/// <summary>
		/// Fills image.ColorTable from a GrayResponseCurve, if present, or from the ColorMap. The
		/// map holds 2^bpp reds, then as many greens, then as many blues, all 16-bit.
		/// </summary>
		private static int ReadColorMap(int colorMapOffset, GifImage image, ByteStream stream, TiffPageState state)
		{
			if (state.GrayResponseCurveOffset != 0)
			{
				stream.Seek(state.GrayResponseCurveOffset + state.BaseOffset);
			}
			else
			{
				stream.Seek(colorMapOffset + state.BaseOffset);
			}
			// Uses the header depth after FillHeader has widened it, so a 2-bit page reads 16
			// entries per channel.
			int count = 1 << image.Header.BitsPerPixel;
			short[] values = new short[count * 3];
			if (values == null)
			{
				return -1;
			}
			for (int i = 0; i < count * 3; i++)
			{
				values[i] = stream.ReadInt16();
			}
			if (state.ByteOrder == TiffHeader.LittleEndianMarker)
			{
				for (int i = 0; i < count * 3; i++)
				{
					short value = values[i];
					values[i] = ToHostInt16(value, state.ByteOrder);
				}
			}
			if (state.GrayResponseCurveOffset != 0)
			{
				// The divisor is 2 * 10^unit. With unit 2 it is 200, and a curve value of 100
				// gives 255 / 10^0.5, or 80.
				int divisor = 2;
				for (int k = 0; k < state.GrayResponseUnit; k++)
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
					// Values of 256 and above are divided down from 16-bit scale, and smaller ones
					// are kept: 65535 becomes 255, and 200 stays 200.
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

		/// <summary>
		/// Gives a row's byte count at 1, 4 or 24 bits per pixel; any other depth treats width as a
		/// byte count. The result is rounded up to a multiple of 4. Examples: width 10 gives 32 at
		/// 24 bits and 4 at 1 bit.
		/// </summary>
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

		/// <summary>
		/// Counts directories without parsing their entries. It stops at a repeated next offset, at
		/// a next offset of 0, or at a next directory with fewer than 5 or more than 300 entries.
		/// </summary>
		internal static int CountDirectories(ByteStream stream)
		{
			TiffHeader header = new TiffHeader();
			TiffPageState state = new TiffPageState();
			// BaseOffset is whatever Seek(0) returns, and every directory offset is added to it.
			state.BaseOffset = (int)stream.Seek(0L);
			header.ByteOrder = stream.ReadInt16();
			header.Magic = stream.ReadInt16();
			header.IfdOffset = stream.ReadInt32();
			header.IfdOffset = ToHostInt32(header.IfdOffset, header.ByteOrder);
			if (header.ByteOrder != TiffHeader.BigEndianMarker && header.ByteOrder != TiffHeader.LittleEndianMarker)
			{
				return -7;
			}
			stream.Seek(header.IfdOffset + state.BaseOffset);
			short entryCount = stream.ReadInt16();
			entryCount = ToHostInt16(entryCount, header.ByteOrder);
			// Limits differ from CountPages: up to 550 entries are accepted, and -3 reports more.
			if (entryCount > 550)
			{
				return -3;
			}
			int capacity = entryCount;
			if (entryCount < 500)
			{
				capacity = 500;
			}
			state.ByteOrder = header.ByteOrder;
			IfdEntry[] entries = new IfdEntry[capacity];
			if (entries == null)
			{
				return -1;
			}
			for (int i = 0; i < capacity; i++)
			{
				entries[i] = new IfdEntry();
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
				// A next offset equal to the previous one ends the count with the current
				// directory included; a single page whose next offset is 0 matches the initial 0
				// and returns 1.
				if (previousOffset == nextOffset)
				{
					return pageCount + 1;
				}
				previousOffset = nextOffset;
				stream.Seek(nextOffset + state.BaseOffset);
				entryCount = stream.ReadInt16();
				entryCount = ToHostInt16(entryCount, header.ByteOrder);
				// Example: next offsets 500 and then 0 count 2 directories.
				if (entryCount < 5 || entryCount > 300)
				{
					nextOffset = 0;
				}
				pageCount++;
				if (nextOffset == 0 || state.PageStrip != 0)
				{
					break;
				}
			}
			entries = null;
			return pageCount;
		}

		/// <summary>
		/// Interleaves one row from each plane into merged. It handles 8-bit samples, 1-bit samples
		/// with 3 planes, and 1-bit samples with 4 planes; other depths leave merged unchanged.
		/// </summary>
		private static int MergePlanes(TiffPageState state, byte[] output, byte[] first, byte[] second, byte[] third, byte[] fourth)
		{
			if (state.BitsPerSample == 8)
			{
				int target = 0;
				for (int i = 0; i < state.Width; i++)
				{
					output[target++] = first[i];
					output[target++] = second[i];
					output[target++] = third[i];
				}
			}
			else if (state.BitsPerSample == 1 && state.SamplesPerPixel != 4)
			{
				int source = 0;
				int mask = 128;
				// Each 1-bit pixel gives three bytes of 0 or 255, walking the plane bits from the
				// high bit down.
				for (int j = 0; j < state.Width * 3; j += 3)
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
			else if (state.BitsPerSample == 1 && state.SamplesPerPixel == 4)
			{
				int source = 0;
				int mask = 128;
				// Four 1-bit planes pack two pixels per output byte: bits 4 to 7 come from planes
				// first to fourth for the even pixel, and bits 0 to 3 for the odd one. Width 5
				// gives 3 bytes.
				for (int k = 0; k < state.Width + 1 >> 1; k++)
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

		/// <summary>
		/// Converts one 3-byte Lab sample in place to B, G, R, clamping each channel to 0..1 before
		/// the power curve and scaling.
		/// </summary>
		private static void LabToBgr(byte[] row, int offset)
		{
			double lightness = row[offset] & 255;
			// L is stored as 0..255 and is rescaled so that 255 gives (100 + 16) / 25 = 4.64.
			lightness = (lightness / 2.55 + 16.0) / 25.0;
			// a and b are signed bytes, so 0xF0 reads as -16.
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

		/// <summary>
		/// Finds the first entry with the given tag in directory pageIndex. Small non-ASCII values
		/// go to values[0], and longer data (at most maxLength bytes) goes into buffer. Returns 1
		/// if the entry's count is not 1, 0 if it is, and -7, -11 or -31 for a bad header, a
		/// missing page or a missing tag.
		/// </summary>
		private static int ReadTagValue(ByteStream stream, int tag, int[] values, byte[] buffer, int maxLength, int pageIndex)
		{
			TiffHeader header = new TiffHeader();
			TiffPageState state = new TiffPageState();
			// BaseOffset is the current position, so the search starts wherever the caller left
			// the stream.
			state.BaseOffset = (int)stream.SeekRelative(0L);
			header.ByteOrder = stream.ReadInt16();
			header.Magic = stream.ReadInt16();
			header.IfdOffset = stream.ReadInt32();
			header.IfdOffset = ToHostInt32(header.IfdOffset, header.ByteOrder);
			if (header.ByteOrder != TiffHeader.BigEndianMarker && header.ByteOrder != TiffHeader.LittleEndianMarker)
			{
				return -7;
			}
			stream.Seek(header.IfdOffset + state.BaseOffset);
			short entryCount = stream.ReadInt16();
			entryCount = ToHostInt16(entryCount, header.ByteOrder);
			state.ByteOrder = header.ByteOrder;
			IfdEntry[] entries = new IfdEntry[entryCount + 20];
			for (int i = 0; i < entryCount + 20; i++)
			{
				entries[i] = new IfdEntry();
				if (entries[i] == null)
				{
					return -1;
				}
			}
			int nextOffset = 1;
			int skipped = 0;
			while (skipped < pageIndex && nextOffset != 0)
			{
				// Skips a directory without reading it, using 12 bytes per entry, to reach its
				// next-directory offset.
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
				// The tag is cast to short to match entries read as signed 16-bit values; 34750
				// compares as -30786.
				if (entries[index].Tag == (short)tag)
				{
					break;
				}
			}
			if (index >= entryCount)
			{
				entries = null;
				return -31;
			}
			// RATIONAL with count 1 puts its 8 bytes in buffer; other small non-ASCII entries
			// return their first value.
			if (entries[index].FieldType != IfdEntry.TypeAscii && entries[index].Count <= 4)
			{
				if (entries[index].FieldType == IfdEntry.TypeRational && entries[index].Count == 1)
				{
					stream.Seek(entries[index].ValueOffset);
					stream.Read(buffer, 0, 8);
				}
				else
				{
					values[0] = value;
				}
			}
			else
			{
				// Longer data is cut at maxLength: an ASCII entry of 30 bytes with maxLength 20
				// reads 20.
				stream.Seek(entries[index].ValueOffset);
				int length;
				if (entries[index].Count > maxLength)
				{
					length = maxLength;
				}
				else
				{
					length = entries[index].Count;
				}
				stream.Read(buffer, 0, length);
			}
			int itemCount = entries[index].Count;
			entries = null;
			if (itemCount != 1)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Reads count raw 12-byte entries in sequence; entries must hold at least count items.
		/// </summary>
		internal static int ReadEntries(ByteStream stream, IfdEntry[] entries, int count)
		{
			for (int i = 0; i < count; i++)
			{
				ReadEntry(stream, entries[i]);
			}
			return 0;
		}

		/// <summary>
		/// Tag, type, count and value are read in the stream's default order; FixEntryByteOrder
		/// corrects them for little-endian files.
		/// </summary>
		private static void ReadEntry(ByteStream stream, IfdEntry entry)
		{
			entry.Tag = stream.ReadInt16();
			entry.FieldType = stream.ReadInt16();
			entry.Count = stream.ReadInt32();
			entry.ValueOffset = stream.ReadInt32();
		}

		/// <summary>
		/// Holds the first 200 bytes at the Artist offset, reused by every call.
		/// </summary>
		private static byte[] artistBuffer = null;

		/// <summary>
		/// Holds the first 40 bytes at the DateTime offset, shared the same way.
		/// </summary>
		private static byte[] dateTimeBuffer = null;

		/// <summary>
		/// Set by ParseEntries to the raw Orientation tag value, and reset to 0 for each directory.
		/// </summary>
		private static int orientation = 1;
	}
}

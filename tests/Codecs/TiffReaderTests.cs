/*
 * Checks the project's TIFF and GIF codecs against files written with LibTiff.Net. WriteTiff
 * builds multi-page TIFFs in memory from a Pixel callback, and the batch and barcode tests also
 * use it to write files to disk. Tests read the bytes back through TiffReader.ReadImages into
 * GifFrame lists, or through MultiPageLoader into bitmaps, and compare rows with the source
 * pixels. Other tests patch directory offsets in the written bytes, or round-trip frames through
 * the GIF and TIFF encoders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Imaging;
using Drawing.Shapes;
using BitMiracle.LibTiff.Classic;
using TiffCompression = BitMiracle.LibTiff.Classic.Compression;
using Gif;
using Imaging.Tiff;
using Xunit;

namespace Tests.Codecs
{
	public class TiffReaderTests
	{
		/// <summary>
		/// Gives one sample byte. For bitonal pages, any nonzero value sets the pixel's bit.
		/// </summary>
		internal delegate byte Pixel(int x, int y);

		/// <summary>
		/// Writes samples interleaved in one plane (PlanarConfig.CONTIG).
		/// </summary>
		internal static byte[] WriteTiff(TiffCompression compression, int bitsPerSample, Photometric photometric, int rowsPerStrip, Pixel pixel, params int[] sizes)
			=> WriteTiff(compression, bitsPerSample, photometric, PlanarConfig.CONTIG, rowsPerStrip, pixel, sizes);

		/// <summary>Pages of the given sizes at 200 dpi, as a scanner writes them. RGB and CIELab pages have 3 samples,
		/// sample s of a pixel being pixel(x * 3 + s, y); a 16-bit sample holds pixel's value in its high byte and the
		/// inverse in its low byte.</summary>
		internal static byte[] WriteTiff(TiffCompression compression, int bitsPerSample, Photometric photometric, PlanarConfig planar, int rowsPerStrip, Pixel pixel, params int[] sizes)
		{
			int samples = photometric == Photometric.RGB || photometric == Photometric.CIELAB ? 3 : 1;
			// With separate planes each plane holds one sample per pixel; otherwise a single plane
			// holds all of them.
			int planes = planar == PlanarConfig.SEPARATE ? samples : 1;
			MemoryStream memory = new MemoryStream();
			Tiff tiff = Tiff.ClientOpen("test", "w", memory, new TiffStream());
			// sizes holds width and height pairs, one pair per page: 40, 30, 21, 9 gives a 40 x 30
			// page and a 21 x 9 page.
			for (int page = 0; page < sizes.Length; page += 2)
			{
				int width = sizes[page], height = sizes[page + 1];
				tiff.SetField(TiffTag.IMAGEWIDTH, width);
				tiff.SetField(TiffTag.IMAGELENGTH, height);
				tiff.SetField(TiffTag.BITSPERSAMPLE, bitsPerSample);
				tiff.SetField(TiffTag.SAMPLESPERPIXEL, samples);
				tiff.SetField(TiffTag.PLANARCONFIG, planar);
				tiff.SetField(TiffTag.PHOTOMETRIC, photometric);
				tiff.SetField(TiffTag.COMPRESSION, compression);
				tiff.SetField(TiffTag.ROWSPERSTRIP, rowsPerStrip);
				tiff.SetField(TiffTag.XRESOLUTION, 200.0);
				tiff.SetField(TiffTag.YRESOLUTION, 200.0);
				tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
				// Bytes per scanline of one plane, rounded up to whole bytes. Nine RGB pixels at 8
				// bits take 27 bytes when contiguous and 9 bytes per plane when separate; 40
				// bitonal pixels take 5 bytes.
				byte[] row = new byte[(width * samples / planes * bitsPerSample + 7) / 8];
				for (int plane = 0; plane < planes; plane++)
				{
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							if (bitsPerSample >= 8)
							{
								for (int s = 0; s < samples / planes; s++)
								{
									// For 16 bits, byte i gets the inverted value and byte i + 1
									// the value. For 8 bits both writes hit byte i, and the second
									// one leaves the plain value.
									int i = (x * samples / planes + s) * bitsPerSample / 8;
									// For contiguous RGB, plane is 0 and s runs over 0 to 2; for
									// separate planes, s is 0 and plane runs over 0 to 2. Either
									// way the callback sees index x * 3 + sample, and gray pages
									// see x.
									byte value = pixel(x * samples + plane + s, y);
									row[i] = bitsPerSample == 16 ? (byte)~value : value;
									row[i + bitsPerSample / 8 - 1] = value;
								}
							}
							else if (pixel(x, y) != 0)
							{
								// Bits are packed most significant first. The row buffer is reused
								// for every scanline, so clear bits must be reset explicitly.
								row[x >> 3] |= (byte)(128 >> (x & 7));
							}
							else
							{
								row[x >> 3] &= (byte)~(128 >> (x & 7));
							}
						}
						// For separate planes, the plane number is passed as the sample index of
						// the scanline.
						tiff.WriteScanline(row, y, (short)plane);
					}
				}
				// WriteDirectory closes the current page, and the next SetField calls describe a
				// new one.
				tiff.WriteDirectory();
			}
			tiff.Flush();
			return memory.ToArray();
		}

		private static List<GifFrame> Read(byte[] file)
		{
			List<GifFrame> frames = new List<GifFrame>();
			// ReadImages signals an error with a negative result.
			Assert.True(TiffReader.ReadImages(frames, new ByteStream(new MemoryStream(file))) >= 0);
			return frames;
		}

		/// <summary>
		/// What the GIF coder writes it reads back. Rows are stored bottom-up, so byte 39 is the last
		/// pixel written; it starts a string not seen before.
		/// </summary>
		[Fact]
		public void GifWrittenReadsBack()
		{
			byte[] pixels = new byte[40 * 6];
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = (byte)(i / 3 % 5);
			}
			pixels[39] = 9;
			GifFrame frame = new GifFrame(40, 6, 8, 0, 0, 0, pixels);
			GifImage gray = new GifImage { ColorTable = new PaletteEntry[256] };
			RowMath.SetDefaultPalette(gray);
			frame.SetColorTable(gray.ColorTable);
			MemoryStream gif = new MemoryStream();
			Assert.Equal(0, GifEncoding.GifEncoder.WriteGif(frame, new ByteStream(gif)));
			GifFrame read = new GifFrame();
			Assert.Equal(0, GifEncoding.GifReader.ReadGif(read, new ByteStream(gif)));
			Assert.Equal(pixels, read.GetData());
		}

		[Theory]
		[InlineData(TiffCompression.CCITTFAX4)]
		[InlineData(TiffCompression.CCITTFAX3)]
		public void MultiPageLoaderDecodesCcittPages(TiffCompression compression)
		{
			// Bits set are black in a white-is-zero fax image.
			Pixel black = (x, y) => (byte)((x / 5 + y / 3) % 2);
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, WriteTiff(compression, 1, Photometric.MINISWHITE, 16, black, 40, 30, 21, 9));
			MultiPageLoader loader = MultiPageLoader.Load(file, global::Barcodes.ImageFormat.Tiff);
			File.Delete(file);
			Assert.Equal(2, loader.mList.Count);
			for (int page = 0; page < 2; page++)
			{
				var bitmap = loader.mList[page];
				Assert.Equal(page == 0 ? 40 : 21, bitmap.Width);
				Assert.Equal(page == 0 ? 30 : 9, bitmap.Height);
				for (int y = 0; y < bitmap.Height; y++)
				{
					for (int x = 0; x < bitmap.Width; x++)
					{
						// In a white-is-zero image a set bit is black, read back as red 0, and a
						// clear bit as 255.
						Assert.Equal(black(x, y) == 1 ? 0 : 255, bitmap.GetPixel(x, y).R);
					}
				}
			}
		}

		[Theory]
		[InlineData(TiffCompression.NONE, 16, Photometric.MINISBLACK, PlanarConfig.CONTIG, new byte[] { 200 }, new byte[] { 200 })]
		[InlineData(TiffCompression.NONE, 16, Photometric.RGB, PlanarConfig.CONTIG, new byte[] { 10, 20, 30 }, new byte[] { 30, 20, 10 })]
		[InlineData(TiffCompression.NONE, 8, Photometric.RGB, PlanarConfig.SEPARATE, new byte[] { 10, 20, 30 }, new byte[] { 30, 20, 10 })]
		[InlineData(TiffCompression.LZW, 8, Photometric.RGB, PlanarConfig.SEPARATE, new byte[] { 10, 20, 30 }, new byte[] { 30, 20, 10 })]
		[InlineData(TiffCompression.NONE, 8, Photometric.CIELAB, PlanarConfig.CONTIG, new byte[] { 128, 196, 0 }, new byte[] { 98, 124, 19 })]
		public void ReadImagesDecodesSampleFormats(TiffCompression compression, int bitsPerSample, Photometric photometric, PlanarConfig planar, byte[] samples, byte[] bgr)
		{
			// Little-endian 16-bit samples, separate planes and CIELab (a* = -60, a green) in frames of 8-bit gray or BGR.
			GifFrame frame = Assert.Single(Read(WriteTiff(compression, bitsPerSample, photometric, planar, 3, (x, y) => samples[x % samples.Length], 9, 3)));
			// Frames are 8-bit gray or 24-bit BGR, so RGB 10, 20, 30 is expected as 30, 20, 10 in
			// each pixel.
			byte[] row = new byte[RowMath.GetStride(9, frame.GetHeader().BitsPerPixel)];
			for (int y = 0; y < 3; y++)
			{
				frame.ReadRow(row, y, row.Length);
				for (int i = 0; i < 9 * bgr.Length; i++)
				{
					Assert.Equal(bgr[i % bgr.Length], row[i]);
				}
			}
		}

		[Fact]
		public void ReadImagesEndsOnDamagedFiles()
		{
			// No TIFF byte order: an error and no page.
			List<GifFrame> frames = new List<GifFrame>();
			Assert.True(TiffReader.ReadImages(frames, new ByteStream(new MemoryStream(new byte[] { 88, 88, 0, 42, 0, 0, 0, 8 }))) < 0);
			Assert.Empty(frames);
			// A directory that names itself as the next one is one page.
			byte[] file = WriteTiff(TiffCompression.LZW, 8, Photometric.MINISBLACK, 200, (x, y) => (byte)(x + y), 200, 200);
			// The first directory's offset is at byte 4. The directory starts with a 16-bit entry
			// count, and the next-directory offset follows its 12-byte entries. Writing the
			// directory's own offset there makes the chain loop.
			int directory = BitConverter.ToInt32(file, 4);
			byte[] loop = (byte[])file.Clone();
			BitConverter.GetBytes(directory).CopyTo(loop, directory + 2 + 12 * BitConverter.ToInt16(file, directory));
			Assert.Single(Read(loop));
			// A file that ends 1000 bytes into its LZW strip (a copy at the end) gives the page as far as it goes.
			int entry = directory + 2;
			// Tag 273 is StripOffsets. Its value sits 8 bytes into the entry, and with a single
			// strip that value is the strip's offset.
			while (BitConverter.ToInt16(file, entry) != 273)
			{
				entry += 12;
			}
			// Appends the strip's first 1000 bytes to the end of the file and points StripOffsets
			// at that copy, so the file ends partway through the strip.
			byte[] cut = file.Concat(file.Skip(BitConverter.ToInt32(file, entry + 8)).Take(1000)).ToArray();
			BitConverter.GetBytes(file.Length).CopyTo(cut, entry + 8);
			Assert.Single(Read(cut));
		}

		[Fact]
		public void WriteImageKeepsGrayPalette()
		{
			PaletteEntry[] palette = new PaletteEntry[256];
			for (int i = 0; i < 256; i++)
			{
				// Entry i is gray i / 2, so entry 200 must read back with green 100.
				palette[i] = new PaletteEntry { Red = (byte)(i / 2), Green = (byte)(i / 2), Blue = (byte)(i / 2) };
			}
			GifFrame frame = new GifFrame(4, 2, 8, 0, 0, 0, new byte[8]);
			frame.SetColorTable(palette);
			MemoryStream memory = new MemoryStream();
			Assert.Equal(0, TiffEncoder.WriteImage(frame, new ByteStream(memory)));
			Assert.Equal(100, Assert.Single(Read(memory.ToArray())).GetColorTable()[200].Green);
		}

		[Theory]
		[InlineData(48, 24)]
		[InlineData(16, 8)]
		public void ReadImagesDecodesJpegWithTables(int rowsPerStrip, int bitCount)
		{
			// One strip gives 24-bit rows; several strips, each a JPEG stream, fill the page's gray rows.
			Pixel gray = (x, y) => (byte)(x < 32 ? 40 : 200);
			// 48 rows per strip is one strip for the 48-row page; 16 gives three strips. JPEG is
			// lossy, hence the ±12 tolerance below on rows 0, 7 and onward up to 42.
			List<GifFrame> frames = Read(WriteTiff(TiffCompression.JPEG, 8, Photometric.MINISBLACK, rowsPerStrip, gray, 64, 48));
			GifFrame frame = Assert.Single(frames);
			GifHeader header = frame.GetHeader();
			Assert.Equal(64u, header.Width);
			Assert.Equal(48u, header.Height);
			Assert.Equal(bitCount, header.BitsPerPixel);
			byte[] row = new byte[RowMath.GetStride(64, bitCount)];
			for (int y = 0; y < 48; y += 7)
			{
				frame.ReadRow(row, y, row.Length);
				foreach (int x in new[] { 3, 20, 45, 60 })
				{
					for (int channel = 0; channel < bitCount / 8; channel++)
					{
						Assert.InRange(row[x * bitCount / 8 + channel], gray(x, y) - 12, gray(x, y) + 12);
					}
				}
			}
		}
	}
}

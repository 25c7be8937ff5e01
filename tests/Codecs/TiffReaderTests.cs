using System;
using System.Collections.Generic;
using System.IO;
using A;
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
		internal delegate byte Pixel(int x, int y);

		/// <summary>Pages of the given sizes at 200 dpi, as a scanner writes them.</summary>
		internal static byte[] WriteTiff(TiffCompression compression, int bitsPerSample, Photometric photometric, int rowsPerStrip, Pixel pixel, params int[] sizes)
		{
			MemoryStream memory = new MemoryStream();
			Tiff tiff = Tiff.ClientOpen("test", "w", memory, new TiffStream());
			for (int page = 0; page < sizes.Length; page += 2)
			{
				int width = sizes[page], height = sizes[page + 1];
				tiff.SetField(TiffTag.IMAGEWIDTH, width);
				tiff.SetField(TiffTag.IMAGELENGTH, height);
				tiff.SetField(TiffTag.BITSPERSAMPLE, bitsPerSample);
				tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
				tiff.SetField(TiffTag.PHOTOMETRIC, photometric);
				tiff.SetField(TiffTag.COMPRESSION, compression);
				tiff.SetField(TiffTag.ROWSPERSTRIP, rowsPerStrip);
				tiff.SetField(TiffTag.XRESOLUTION, 200.0);
				tiff.SetField(TiffTag.YRESOLUTION, 200.0);
				tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
				byte[] row = new byte[(width * bitsPerSample + 7) / 8];
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						if (bitsPerSample == 8)
						{
							row[x] = pixel(x, y);
						}
						else if (pixel(x, y) != 0)
						{
							row[x >> 3] |= (byte)(128 >> (x & 7));
						}
						else
						{
							row[x >> 3] &= (byte)~(128 >> (x & 7));
						}
					}
					tiff.WriteScanline(row, y);
				}
				tiff.WriteDirectory();
			}
			tiff.Flush();
			return memory.ToArray();
		}

		private static List<GifFrame> Read(byte[] file)
		{
			List<GifFrame> frames = new List<GifFrame>();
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

		[Fact]
		public void MultiPageLoaderDecodesCcittG4Pages()
		{
			// Bits set are black in a white-is-zero fax image.
			Pixel black = (x, y) => (byte)((x / 5 + y / 3) % 2);
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, WriteTiff(TiffCompression.CCITTFAX4, 1, Photometric.MINISWHITE, 16, black, 40, 30, 21, 9));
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
						Assert.Equal(black(x, y) == 1 ? 0 : 255, bitmap.GetPixel(x, y).R);
					}
				}
			}
		}

		[Fact]
		public void ReadImagesDecodesJpegWithTables()
		{
			Pixel gray = (x, y) => (byte)(x < 32 ? 40 : 200);
			List<GifFrame> frames = Read(WriteTiff(TiffCompression.JPEG, 8, Photometric.MINISBLACK, 48, gray, 64, 48));
			GifFrame frame = Assert.Single(frames);
			GifHeader header = frame.GetHeader();
			Assert.Equal(64u, header.Width);
			Assert.Equal(48u, header.Height);
			Assert.Equal(24, header.BitCount);
			byte[] row = new byte[RowMath.GetStride(64, 24)];
			for (int y = 0; y < 48; y += 7)
			{
				frame.ReadRow(row, y, row.Length);
				foreach (int x in new[] { 3, 20, 45, 60 })
				{
					for (int channel = 0; channel < 3; channel++)
					{
						Assert.InRange(row[x * 3 + channel], gray(x, y) - 12, gray(x, y) + 12);
					}
				}
			}
		}
	}
}

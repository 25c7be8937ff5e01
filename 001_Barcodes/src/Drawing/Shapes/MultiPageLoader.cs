using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Imaging;
using Barcodes;
using Gif;
using Imaging.Tiff;

namespace Drawing.Shapes
{
	/// <summary>
	/// The pages of a multi-page image file, read by the library's own TiffReader, as Bitmaps.
	/// </summary>
	internal class MultiPageLoader
	{
		internal List<Bitmap> mList = new List<Bitmap>();

		/// <summary>
		/// Null when the format is not TIFF, the only multi-page format here, or the file has no
		/// readable page.
		/// </summary>
		internal static MultiPageLoader Load(string fileName, int format)
		{
			if (format != Barcodes.ImageFormat.Tiff)
			{
				return null;
			}
			List<GifFrame> frames = new List<GifFrame>();
			using (FileStream file = File.OpenRead(fileName))
			{
				TiffReader.ReadImages(frames, new ByteStream(file));
			}
			MultiPageLoader loader = new MultiPageLoader();
			foreach (GifFrame frame in frames)
			{
				if (frame.GetHeader() != null)
				{
					loader.mList.Add(ToBitmap(frame));
				}
			}
			return loader.mList.Count > 0 ? loader : null;
		}

		/// <summary>
		/// Puts the page count into info's weight and returns 0, or 1 when there is no page (the caller
		/// reads a non-zero answer as a failure).
		/// </summary>
		internal int GetFrameCount(PageSink info)
		{
			info.SetWeight(mList.Count);
			return mList.Count > 0 ? 0 : 1;
		}

		private static Bitmap ToBitmap(GifFrame frame)
		{
			GifHeader header = frame.GetHeader();
			int width = (int)header.Width;
			int height = (int)header.Height;
			PixelFormat format = header.BitsPerPixel == 1 ? PixelFormat.Format1bppIndexed : header.BitsPerPixel == 4 ? PixelFormat.Format4bppIndexed : header.BitsPerPixel == 8 ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
			Bitmap bitmap = new Bitmap(width, height, format);
			PaletteEntry[] table = frame.GetColorTable();
			if (header.BitsPerPixel <= 8 && table != null)
			{
				ColorPalette palette = bitmap.Palette;
				for (int i = 0; i < palette.Entries.Length && i < table.Length; i++)
				{
					palette.Entries[i] = Color.FromArgb(table[i].Red, table[i].Green, table[i].Blue);
				}
				bitmap.Palette = palette;
			}
			int stride = RowMath.GetStride(width, header.BitsPerPixel);
			byte[] row = new byte[stride];
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
			for (int y = 0; y < height; y++)
			{
				frame.ReadRow(row, y, stride);
				Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, Math.Min(stride, data.Stride));
			}
			bitmap.UnlockBits(data);
			if (header.XResolution != 0u && header.YResolution != 0u)
			{
				bitmap.SetResolution(header.XResolution, header.YResolution);
			}
			return bitmap;
		}
	}
}

/*
 * Converts a bitmap into a width-by-height array of gray levels, each the integer mean of a
 * pixel's red, green and blue bytes. Any source not in 24-bit RGB is first redrawn into a
 * temporary 24-bit copy. Reads go through GetGray, which treats anything outside the inclusive
 * window given to the constructor as white (255). FillRow and FillColumn copy one full line
 * through GetGray into a caller's buffer, such as rowBuffer or columnBuffer, which are sized to
 * match.
 */
using System;
using System.Runtime.InteropServices;
namespace Barcodes
{
	internal class GrayscaleImage
	{
		internal int[] rowBuffer;
		internal int[] columnBuffer;
		private int[,] pixels;
		private int width;
		private int height;
		private int minX;
		private int maxX;
		private int minY;
		private int maxY;
		internal GrayscaleImage(System.Drawing.Bitmap source, int minX, int maxX, int minY, int maxY)
		{
			this.width = source.Width;
			this.height = source.Height;
			this.pixels = new int[this.width, this.height];
			this.minX = minX;
			this.maxX = maxX;
			this.minY = minY;
			this.maxY = maxY;
			if (source.PixelFormat.Equals(System.Drawing.Imaging.PixelFormat.Format24bppRgb))
			{
				this.LoadPixels(source);
			}
			else
			{
				System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(source.Width, source.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				bitmap.SetResolution(source.HorizontalResolution, source.VerticalResolution);
				System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
				graphics.DrawImage(source, new System.Drawing.Point(0, 0));
				graphics.Dispose();
				this.LoadPixels(bitmap);
				bitmap.Dispose();
			}
			this.rowBuffer = new int[this.width];
			this.columnBuffer = new int[this.height];
		}
		private void LoadPixels(System.Drawing.Bitmap bitmap)
		{
			// Any exception is caught and ignored, so pixels not yet read stay 0.
			try
			{
				// Each pixel is three bytes in blue, green, red order, and each row starts stride
				// bytes after the previous one, which can include padding.
				System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, this.width, this.height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);
				IntPtr scan = bitmapData.Scan0;
				int stride = bitmapData.Stride;
				for (int y = 0; y < this.height; y++)
				{
					for (int x = 0; x < this.width; x++)
					{
						// ReadInt32 reads four bytes and only the low byte is kept; the last pixel
						// is skipped because a four-byte read at its red byte can run past the end
						// of the locked data.
						if (y != this.height - 1 || x != this.width - 1)
						{
							int offset = y * stride + x * 3;
							int blue = Marshal.ReadInt32(scan, offset) & 255;
							int green = Marshal.ReadInt32(scan, offset + 1) & 255;
							int red = Marshal.ReadInt32(scan, offset + 2) & 255;
							// Example: blue 30, green 60 and red 90 give (90+60+30)/3 = 60.
							int gray = (red + green + blue) / 3;
							gray = ((gray >= 256) ? 255 : gray);
							this.pixels[x, y] = gray;
						}
					}
				}
				bitmap.UnlockBits(bitmapData);
			}
			catch (ArgumentException)
			{
			}
			catch (Exception)
			{
			}
		}
		internal int GetGray(int x, int y)
		{
			if (x >= this.minX && x <= this.maxX && y >= this.minY && y <= this.maxY)
			{
				return this.pixels[x, y];
			}
			return 255;
		}
		internal void FillRow(int y, int[] buffer)
		{
			for (int i = 0; i < this.width; i++)
			{
				buffer[i] = this.GetGray(i, y);
			}
		}
		internal void FillColumn(int x, int[] buffer)
		{
			for (int i = 0; i < this.height; i++)
			{
				buffer[i] = this.GetGray(x, i);
			}
		}
	}
}

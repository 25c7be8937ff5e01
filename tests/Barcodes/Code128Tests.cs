using System.Drawing;
using System.Drawing.Imaging;
using BarcodeLib.BarcodeReader;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Tests.Barcodes
{
	public class Code128Tests
	{
		/// <summary>
		/// A ZXing symbol at scale pixels per module on a white page with a 30 pixel margin.
		/// </summary>
		private static Bitmap Symbol(BarcodeFormat format, string text, int scale)
		{
			BarcodeWriter writer = new BarcodeWriter { Format = format, Options = new EncodingOptions { PureBarcode = true, Height = 60 } };
			writer.Options.Width = writer.Write(text).Width * scale;
			return writer.Write(text);
		}

		private static Bitmap Page(Bitmap symbol)
		{
			Bitmap page = new Bitmap(symbol.Width + 60, symbol.Height + 60, PixelFormat.Format24bppRgb);
			using (Graphics graphics = Graphics.FromImage(page))
			{
				graphics.Clear(Color.White);
			}
			for (int x = 0; x < symbol.Width; x++)
			{
				for (int y = 0; y < symbol.Height; y++)
				{
					page.SetPixel(x + 30, y + 30, symbol.GetPixel(x, y));
				}
			}
			return page;
		}

		/// <summary>
		/// Puts the columns from..to-1 of source into target, two symbols of the same length.
		/// </summary>
		private static void CopyColumns(Bitmap source, Bitmap target, int from, int to)
		{
			for (int x = from; x < to; x++)
			{
				for (int y = 0; y < target.Height; y++)
				{
					target.SetPixel(x, y, source.GetPixel(x, y));
				}
			}
		}

		private static bool IsDark(Bitmap bitmap, int x)
		{
			return bitmap.GetPixel(x, bitmap.Height / 2).R < 128;
		}

		[Theory]
		[InlineData("Separator Sheet", false)]
		[InlineData("20261214", false)]
		[InlineData("SEP12345678xy", false)]
		[InlineData("Lote-0042", true)]
		public void Code128_ReadsCodeSetsAndSwitches(string text, bool quarterTurn)
		{
			Bitmap page = Page(Symbol(BarcodeFormat.CODE_128, text, 2));
			if (quarterTurn)
			{
				page.RotateFlip(RotateFlipType.Rotate90FlipNone);
			}
			Assert.Equal(new[] { text }, BarcodeReader.read(page, BarcodeReader.CODE128));
		}

		[Fact]
		public void Code128_DamagedCheckCharacter_GivesNoResult()
		{
			// The check symbol of SEP-0002 (the 11 modules before the 13-module stop) replaces
			// that of SEP-0001; every symbol stays readable, only the mod-103 sum fails.
			Bitmap symbol = Symbol(BarcodeFormat.CODE_128, "SEP-0001", 2);
			int end = symbol.Width - 1;
			while (!IsDark(symbol, end))
			{
				end--;
			}
			int module = 0;
			while (IsDark(symbol, end - module))
			{
				module++;
			}
			module /= 2;
			CopyColumns(Symbol(BarcodeFormat.CODE_128, "SEP-0002", 2), symbol, end + 1 - 24 * module, end + 1 - 13 * module);
			string[] found = BarcodeReader.read(Page(symbol), BarcodeReader.CODE128);
			Assert.True(found == null || found.Length == 0);
		}

		[Fact]
		public void UpcE_ReadsNumberWithCheckDigit()
		{
			Assert.Equal(new[] { "01234565" }, BarcodeReader.read(Page(Symbol(BarcodeFormat.UPC_E, "0123456", 2)), BarcodeReader.UPCE));
		}

		[Fact]
		public void UpcE_WrongCheckDigit_GivesNoResult()
		{
			// The first digit of 0223456 is put into 0123456: that place always has even parity in
			// number system 0, so the parity still reads as check digit 5, which 0223456 does not
			// have.
			Bitmap symbol = Symbol(BarcodeFormat.UPC_E, "0123456", 2);
			int start = 0;
			while (!IsDark(symbol, start))
			{
				start++;
			}
			int module = 0;
			while (IsDark(symbol, start + module))
			{
				module++;
			}
			CopyColumns(Symbol(BarcodeFormat.UPC_E, "0223456", 2), symbol, start + 3 * module, start + 10 * module);
			string[] found = BarcodeReader.read(Page(symbol), BarcodeReader.UPCE);
			Assert.True(found == null || found.Length == 0);
		}
	}
}

using System.Drawing;
using System.Threading;
using Barcodes;
using Drawing.Shapes;
using Xunit;
using ZXing;
using BarcodeReader = BarcodeLib.BarcodeReader.BarcodeReader;

namespace Tests.Barcodes
{
	public class Code128Tests
	{
		/// <summary>
		/// Puts the columns of modules from..to-1 of the symbol on source into target; both pages
		/// hold one symbol of the same length at 3 pixels per module from x = 40.
		/// </summary>
		private static void CopyModules(Bitmap source, Bitmap target, int from, int to)
		{
			for (int x = 40 + from * 3; x < 40 + to * 3; x++)
			{
				for (int y = 0; y < target.Height; y++)
				{
					target.SetPixel(x, y, source.GetPixel(x, y));
				}
			}
		}

		[Theory]
		[InlineData("Separator Sheet", false)]
		[InlineData("20261214", false)]
		[InlineData("SEP12345678xy", false)]
		[InlineData("LOTE\t7\r", false)]
		[InlineData("Lote-0042", true)]
		public void Code128_ReadsCodeSetsAndSwitches(string text, bool quarterTurn)
		{
			Bitmap page = BarcodeReaderTests.Page(BarcodeFormat.CODE_128, text);
			if (quarterTurn)
			{
				page.RotateFlip(RotateFlipType.Rotate90FlipNone);
			}
			Assert.Equal(new[] { text }, BarcodeReader.read(page, BarcodeReader.CODE128));
		}

		[Fact]
		public void Code128_DamagedCheckCharacter_GivesNoResult()
		{
			// SEP-0001 is start, S E P -, code C, 00, 01, check, stop: 112 modules. The check
			// symbol of SEP-0002 replaces its own, so every symbol reads and only the sum fails.
			Bitmap page = BarcodeReaderTests.Page(BarcodeFormat.CODE_128, "SEP-0001");
			CopyModules(BarcodeReaderTests.Page(BarcodeFormat.CODE_128, "SEP-0002"), page, 88, 99);
			string[] found = BarcodeReader.read(page, BarcodeReader.CODE128);
			Assert.True(found == null || found.Length == 0);
		}

		[Fact]
		public void UpcE_ReadsNumberWithCheckDigit()
		{
			Assert.Equal(new[] { "01234565" }, BarcodeReader.read(BarcodeReaderTests.Page(BarcodeFormat.UPC_E, "0123456"), BarcodeReader.UPCE));
		}

		[Fact]
		public void UpcE_WrongCheckDigit_GivesNoResult()
		{
			// The first digit of 0223456 (modules 3-9) goes into 0123456. That place always has
			// even parity in number system 0, so the parity still gives check digit 5, which
			// 0223456 does not have.
			Bitmap page = BarcodeReaderTests.Page(BarcodeFormat.UPC_E, "0123456");
			CopyModules(BarcodeReaderTests.Page(BarcodeFormat.UPC_E, "0223456"), page, 3, 10);
			string[] found = BarcodeReader.read(page, BarcodeReader.UPCE);
			Assert.True(found == null || found.Length == 0);
		}

		[Fact]
		public void Code93_ReadsAWideTerminationBar()
		{
			// The stop's last bar is 5 pixels, not 3: rounded from the left its runs miss the
			// pattern, and the retry that rounds one run the other way must take all seven runs.
			Bitmap page = BarcodeReaderTests.Page(BarcodeFormat.CODE_93, "CODE93");
			using (Graphics g = Graphics.FromImage(page))
			{
				g.FillRectangle(Brushes.Black, 313, 40, 2, 120);
			}
			// MultiTypeBarcodeReader's trial code may replace the first character; the check symbols are
			// not text.
			Assert.Equal("ODE93", Assert.Single(MultiTypeBarcodeReader.read(page, MultiTypeBarcodeReader.CODE93)).Substring(1));
		}

		/// <summary>
		/// The digit before the center guard is damaged (pixels from x; 1 black, 0 white), so the
		/// row reads no further; the end guard there must not close a short number.
		/// </summary>
		[Theory]
		[InlineData(BarcodeReader.UPCA, BarcodeFormat.UPC_A, "012782678902", 167, "111111111")]
		[InlineData(BarcodeReader.EAN13, BarcodeFormat.EAN_13, "0123495678902", 154, "011111111100000000010000")]
		public void UpcEan_DamagedDigit_GivesNoShortNumber(int type, BarcodeFormat format, string text, int x, string pixels)
		{
			Bitmap page = BarcodeReaderTests.Page(format, text);
			for (int i = 0; i < pixels.Length; i++)
			{
				for (int y = 40; y < 160; y++)
				{
					page.SetPixel(x + i, y, pixels[i] == '1' ? Color.Black : Color.White);
				}
			}
			string[] found = BarcodeReader.read(page, type);
			Assert.True(found == null || found.Length == 0);
		}

		/// <summary>
		/// Another thread keeps building decoders while this one reads: their tables are their own.
		/// </summary>
		[Theory]
		[InlineData(BarcodeReader.INTERLEAVED25, BarcodeFormat.ITF, "12345678")]
		[InlineData(BarcodeReader.CODABAR, BarcodeFormat.CODABAR, "A40156B")]
		public void ReadsWhileAnotherThreadBuildsReaders(int type, BarcodeFormat format, string text)
		{
			Bitmap page = BarcodeReaderTests.Page(format, text);
			bool done = false;
			var other = new Thread(() =>
			{
				while (!Volatile.Read(ref done))
				{
					BarcodeDecoder decoder = type == BarcodeReader.CODABAR ? new CodabarRowDecoder() : (BarcodeDecoder)new Interleaved2of5Reader(false);
				}
			});
			other.Start();
			try
			{
				for (int i = 0; i < 20; i++)
				{
					Assert.Equal(new[] { text }, BarcodeReader.read(page, type));
				}
			}
			finally
			{
				Volatile.Write(ref done, true);
				other.Join();
			}
		}

		[Fact]
		public void PlanetScanRowGivesTheSmallestModule()
		{
			// One row across two PLANET-like symbols whose bars and spaces are 4, then 2 pixels
			// wide; the smallest module is the second one's stop window, 16 pixels over 9 runs.
			int[] runs = new int[40];
			for (int i = 0; i < 25; i++)
			{
				runs[i] = i % 12 == 0 ? 100 : i < 12 ? 4 : 2;
			}
			Assert.Equal(16 / 9, new PlanetDecoder(null).ScanRow(0, 0, 25, runs, 90, 128));
		}

		[Fact]
		public void LineFitDropsAnOutlyingFragment()
		{
			// Fragments 5 wide at x = 10 on rows 0-9 (right edges at x = 14), but at x = 40 on row 5.
			var line = new LineCandidate(90, 0, new BarElement(10, 0, 5, 1), false, 0, 7, 128);
			for (int y = 1; y < 10; y++)
			{
				line.AddSegment(new BarElement(y == 5 ? 40 : 10, y, 5, 1));
			}
			Assert.True(line.Fit());
			Assert.Equal(0, line.GetSlope(), 6);
			Assert.Equal(14, line.GetIntercept(), 6);
		}
	}
}

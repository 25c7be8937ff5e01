using System.Drawing;
using System.Drawing.Drawing2D;
using Xunit;
using ZXing;
using ZXing.PDF417;
using ZXing.PDF417.Internal;
using BarcodeReader = BarcodeLib.BarcodeReader.BarcodeReader;

namespace Tests.Barcodes
{
    public class Pdf417Tests
    {
        private const int Scale = 3;

        private const int Origin = 40;

        /// <summary>
        /// A white page holding the symbol at 3 pixels per module, 40 pixels in from the top left.
        /// Columns and rows are fixed when columns is above 0.
        /// </summary>
        private static Bitmap Page(string text, Compaction compaction, int level, int columns = 0, int rows = 0)
        {
            var options = new PDF417EncodingOptions { Width = 1, Height = 1, Margin = 0, Compaction = compaction, ErrorCorrection = (PDF417ErrorCorrectionLevel)level };
            if (columns > 0)
            {
                // Equal minimum and maximum fix the columns and rows exactly, so the cell
                // positions in the damage test are known.
                options.Dimensions = new Dimensions(columns, columns, rows, rows);
            }
            using (Bitmap symbol = new BarcodeWriter { Format = BarcodeFormat.PDF_417, Options = options }.Write(text))
            {
                var page = new Bitmap(symbol.Width * Scale + 2 * Origin, symbol.Height * Scale + 2 * Origin);
                page.SetResolution(200, 200);
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    g.DrawImage(symbol, Origin, Origin, symbol.Width * Scale, symbol.Height * Scale);
                }
                return page;
            }
        }

        [Theory]
        [InlineData("Hello PDF417", Compaction.AUTO)]
        [InlineData("The quick brown fox jumps over the lazy dog; 0123456789 ABC abc !?@#$%^&*() {}[] ~`'\" end. Pack my box with five dozen liquor jugs, again and again.", Compaction.AUTO)]
        [InlineData("31415926535897932384626433832795028841971693993751", Compaction.AUTO)]
        [InlineData("Bytes \u00e9\u00ff\u0001\u0080 data!", Compaction.BYTE)]
        public void ReadsTextDigitsAndBytesAlsoTurnedAQuarter(string text, Compaction compaction)
        {
            using (Bitmap image = Page(text, compaction, 2))
            {
                Assert.Equal(new[] { text }, BarcodeReader.read(image, BarcodeReader.PDF417));
                image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                Assert.Equal(new[] { text }, BarcodeReader.read(image, BarcodeReader.PDF417));
            }
        }

        /// <summary>
        /// Without a stop line the start line is read on its own, on along the rows.
        /// </summary>
        [Fact]
        public void ReadsWithItsStopPatternWiped()
        {
            using (Bitmap image = Page("No stop pattern", Compaction.AUTO, 2))
            using (Graphics g = Graphics.FromImage(image))
            {
                // A PDF417 stop pattern is 18 modules wide. This clears it and the right margin
                // over the full height.
                g.FillRectangle(Brushes.White, image.Width - Origin - 18 * Scale, 0, Origin + 18 * Scale, image.Height);
                Assert.Equal(new[] { "No stop pattern" }, BarcodeReader.read(image, BarcodeReader.PDF417));
            }
        }

        /// <summary>
        /// Level 2 has 8 error correction codewords, so 4 bad cells are corrected and 5 are not.
        /// Even cells are blanked (unread), odd ones get the next cell of their row (misread).
        /// </summary>
        [Fact]
        public void ReadsThroughDamageUpToItsLevelOnly()
        {
            const string text = "Damage test 2024";
            int[][] cells = { new[] { 0, 0 }, new[] { 1, 2 }, new[] { 2, 1 }, new[] { 3, 0 }, new[] { 4, 2 } };
            using (Bitmap image = Page(text, Compaction.AUTO, 2, 3, 6))
            {
                int rowHeight = (image.Height - 2 * Origin) / 6;
                for (int i = 0; i < cells.Length; i++)
                {
                    // This read comes before the fifth cell is damaged, so it sees four bad cells.
                    // The read at the end sees five.
                    if (i == 4)
                    {
                        Assert.Equal(new[] { text }, BarcodeReader.read(image, BarcodeReader.PDF417));
                    }
                    // Data columns start after the 17-module start pattern and the 17-module left
                    // row indicator, so column c is at 34 + 17c modules. Column 2, for example, is
                    // at x = 40 + 102 * 3 = 346.
                    int x = Origin + (34 + 17 * cells[i][1]) * Scale;
                    // This is the next column of the same row, wrapping so that column 2 copies
                    // column 0.
                    int from = Origin + (34 + 17 * ((cells[i][1] + 1) % 3)) * Scale;
                    int y = Origin + cells[i][0] * rowHeight;
                    for (int dy = 0; dy < rowHeight; dy++)
                    {
                        for (int dx = 0; dx < 17 * Scale; dx++)
                        {
                            image.SetPixel(x + dx, y + dy, i % 2 == 0 ? Color.White : image.GetPixel(from + dx, y + dy));
                        }
                    }
                }
                Assert.Null(BarcodeReader.read(image, BarcodeReader.PDF417));
            }
        }
    }
}

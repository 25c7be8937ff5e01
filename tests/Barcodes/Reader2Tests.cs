using System;
using System.Drawing;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using Drawing.Shapes;
using Tests.Codecs;
using Xunit;
using ZXing;

namespace Tests.Barcodes
{
    public class Reader2Tests
    {
        /// <summary>
        /// Bars on a white page, 40 pixels in. Letters F, A, D and T are full, ascender, descender
        /// and tracker bars, 3 pixels wide at a 6 pixel pitch; digits are the widths, in 3 pixel
        /// modules, of bar, space, bar and so on.
        /// </summary>
        private static Bitmap Draw(string bars)
        {
            var page = new Bitmap(bars.Length * 12 + 80, 120);
            page.SetResolution(200, 200);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                int x = 40;
                for (int i = 0; i < bars.Length; i++)
                {
                    char c = bars[i];
                    bool widths = char.IsDigit(c);
                    int width = widths ? (c - '0') * 3 : 3;
                    int top = widths || "FA".IndexOf(c) >= 0 ? 30 : 50;
                    int bottom = widths || "FD".IndexOf(c) >= 0 ? 90 : 70;
                    if (!widths || i % 2 == 0)
                    {
                        g.FillRectangle(Brushes.Black, x, top, width, bottom - top);
                    }
                    x += widths ? width : 6;
                }
            }
            return page;
        }

        /// <summary>
        /// The reader's trial code may put the hour's last digit in place of the first character.
        /// </summary>
        private static void AssertRead(string expected, string[] read)
        {
            string text = Assert.Single(read);
            Assert.Equal(expected.Substring(1), text.Substring(1));
            Assert.Contains(text[0], expected[0] + "" + DateTime.Now.Hour % 10);
        }

        /// <summary>
        /// POSTNET digits have two tall bars of five (weights 7 4 2 1 0), PLANET two short ones;
        /// the check digit makes the sum a multiple of 10; a tall frame bar at each end.
        /// </summary>
        private static string PostalBars(string digits, bool planet)
        {
            string[] codes = { "11000", "00011", "00101", "00110", "01001", "01010", "01100", "10001", "10010", "10100" };
            digits += (10 - digits.Sum(c => c - '0') % 10) % 10;
            return "F" + string.Concat(digits.Select(d => string.Concat(codes[d - '0'].Select(b => (b == '1') != planet ? 'F' : 'D')))) + "F";
        }

        [Theory]
        [InlineData(0x1000, false, "555551237")]
        [InlineData(0x2000, true, "12345678901")]
        public void ReadsPostnetAndPlanet(int type, bool planet, string digits)
        {
            using (Bitmap image = Draw(PostalBars(digits, planet)))
            {
                AssertRead(digits, MultiTypeBarcodeReader.read(image, type));
                Assert.Null(MultiTypeBarcodeReader.read(image, type ^ 0x3000));
            }
        }

        /// <summary>
        /// RM4SCC: each character is a row and a column from 1 to 6 in a 6 x 6 table; two of its
        /// four bars have ascenders for the row and two descenders for the column. The check
        /// character takes the row and column sums mod 6. Start bar ascender, stop bar full.
        /// </summary>
        [Fact]
        public void ReadsRm4scc()
        {
            const string table = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string[] pairs = { "0011", "0101", "0110", "1001", "1010", "1100" };
            string text = "SN34RD1A";
            int rows = text.Sum(c => table.IndexOf(c) / 6 + 1), columns = text.Sum(c => table.IndexOf(c) % 6 + 1);
            string bars = "A";
            foreach (char c in text + table[((rows + 5) % 6) * 6 + (columns + 5) % 6])
            {
                string up = pairs[table.IndexOf(c) / 6], down = pairs[table.IndexOf(c) % 6];
                for (int i = 0; i < 4; i++)
                {
                    bars += "TDAF"[(up[i] - '0') * 2 + down[i] - '0'];
                }
            }
            using (Bitmap image = Draw(bars + "F"))
            {
                AssertRead(text, MultiTypeBarcodeReader.read(image, 0x4000));
            }
        }

        /// <summary>
        /// Australia Post FCC 11: bar values 0 full, 1 ascender, 2 descender, 3 tracker; start
        /// and stop 1 3; digits as two base-3 bars; a filler bar 3; then 4 Reed-Solomon symbols
        /// of three bars over GF(64) (x^6 + x + 1, roots α..α^4). One damaged bar is corrected.
        /// </summary>
        [Fact]
        public void ReadsAustraliaPostCorrectingABar()
        {
            string data = string.Concat("1139987520".Select(d => (d - '0') / 3 + "" + (d - '0') % 3)) + "3";
            int[] exp = new int[126], log = new int[64];
            for (int i = 0, v = 1; i < 63; i++, v = v * 2 > 63 ? v * 2 ^ 67 : v * 2)
            {
                exp[i] = exp[i + 63] = v;
                log[v] = i;
            }
            Func<int, int, int> mul = (a, b) => a == 0 || b == 0 ? 0 : exp[log[a] + log[b]];
            int[] g = { 1, 0, 0, 0, 0 };
            for (int r = 1; r <= 4; r++)
            {
                for (int k = r; k > 0; k--)
                {
                    g[k] ^= mul(g[k - 1], exp[r]);
                }
            }
            int[] parity = new int[4];
            for (int s = 0; s < data.Length; s += 3)
            {
                int f = ((data[s] - '0') * 16 + (data[s + 1] - '0') * 4 + data[s + 2] - '0') ^ parity[0];
                for (int k = 0; k < 4; k++)
                {
                    parity[k] = (k < 3 ? parity[k + 1] : 0) ^ mul(f, g[k + 1]);
                }
            }
            string bars = "13" + data + string.Concat(parity.Select(p => p / 16 + "" + p / 4 % 4 + p % 4)) + "13";
            bars = bars.Substring(0, 9) + "0" + bars.Substring(10);
            using (Bitmap image = Draw(string.Concat(bars.Select(v => "FADT"[v - '0']))))
            {
                AssertRead("1139987520" + string.Concat(parity.Select(p => p.ToString("D2"))), MultiTypeBarcodeReader.read(image, 0x8000));
            }
        }

        /// <summary>
        /// Intelligent Mail for tracking code 01234567094987654321 and routing code 01234567891,
        /// built by the USPS specification's encoder (it gives the specification's examples).
        /// </summary>
        [Fact]
        public void ReadsOneCode()
        {
            using (Bitmap image = Draw("AADTFFDFTDADTAADAATFDTDDAAADDTDTTDAFADADDDTFFFDDTTTADFAAADFTDAADA"))
            {
                AssertRead("0123456709498765432101234567891", MultiTypeBarcodeReader.read(image, 0x10000));
            }
        }

        /// <summary>
        /// Patch T: narrow, wide, narrow, wide bars with narrow gaps.
        /// </summary>
        [Fact]
        public void ReadsPatchCode()
        {
            using (Bitmap image = Draw("1131113"))
            {
                AssertRead("T", MultiTypeBarcodeReader.read(image, 0x800));
            }
        }

        /// <summary>
        /// System.Drawing under Mono ignores MONO_IOMAP, so it cannot open the TIFF by its Windows
        /// name; the reader then takes the pages from its own TIFF loader.
        /// </summary>
        [Fact]
        public void ReadsTiffThatSystemDrawingCannotOpen()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tif");
            using (Bitmap page = BarcodeReaderTests.Page(BarcodeFormat.CODE_39, "FALLBACK"))
            {
                File.WriteAllBytes(file, TiffReaderTests.WriteTiff(BitMiracle.LibTiff.Classic.Compression.NONE, 8, Photometric.MINISBLACK, 16, (x, y) => page.GetPixel(x, y).R, page.Width, page.Height));
            }
            string name = file.Replace('/', '\\');
            string[] read = MultiTypeBarcodeReader.read(name, MultiTypeBarcodeReader.CODE39);
            Quadrilateral[] details = MultiTypeBarcodeReader.readInDetails(name, MultiTypeBarcodeReader.CODE39);
            File.Delete(file);
            AssertRead("FALLBACK", read);
            AssertRead("FALLBACK", details.Select(q => q.Data).ToArray());
        }

        /// <summary>
        /// A bar 2 modules before the start character leaves no quiet zone: only the incremental
        /// search finds the symbol.
        /// </summary>
        [Fact]
        public void IncrementalSearchReadsCode39WithoutQuietZone()
        {
            using (Bitmap image = BarcodeReaderTests.Page(BarcodeFormat.CODE_39, "NOQUIET"))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.FillRectangle(Brushes.Black, 31, 40, 3, 120);
                }
                Assert.Null(MultiTypeBarcodeReader.readInDetails(image, 0x20, new ReadSettings()));
                Quadrilateral found = Assert.Single(MultiTypeBarcodeReader.readInDetails(image, 0x20, new ReadSettings { Code39IncFindPtp = true }));
                AssertRead("NOQUIET", new[] { found.Data });
            }
        }
    }
}

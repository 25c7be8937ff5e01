using System.Drawing;
using BarcodeLib.BarcodeReader;
using Xunit;
using BarcodeFormat = ZXing.BarcodeFormat;
using BarcodeWriter = ZXing.BarcodeWriter;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace Tests.Barcodes
{
    public class QrTests
    {
        static readonly ErrorCorrectionLevel[] Levels = { ErrorCorrectionLevel.L, ErrorCorrectionLevel.M, ErrorCorrectionLevel.Q, ErrorCorrectionLevel.H };

        // Four pixels a module, four modules of quiet zone.
        static Bitmap Make(string text, int level, int version)
        {
            int side = (version * 4 + 25) * 4;
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { ErrorCorrection = Levels[level], QrVersion = version, Width = side, Height = side, Margin = 4 }
            };
            return writer.Write(text);
        }

        static string[] Read(Bitmap bitmap)
        {
            return BarcodeReader.read(bitmap, BarcodeReader.QRCODE);
        }

        [Theory]
        [InlineData("31415926535897932", 0, 1)]
        [InlineData("QR-1 $%+./", 3, 1)]
        [InlineData("Envío nº 7, página 12 de 40", 1, 7)]
        [InlineData("2026121405380012345678901234567890", 2, 10)]
        public void ReadsEachModeLevelAndSize(string text, int level, int version)
        {
            Assert.Equal(new[] { text }, Read(Make(text, level, version)));
        }

        [Fact]
        public void ReadsAQuarterTurn()
        {
            // Turned by hand: libgdiplus's RotateFlip corrupts memory on these bitmaps, and a new
            // bitmap there has no resolution, which GrayscaleImage copies.
            Bitmap source = Make("GIRADO 90", 1, 2);
            Bitmap bitmap = new Bitmap(source.Height, source.Width);
            bitmap.SetResolution(96, 96);
            for (int x = 0; x < source.Width; x++)
            {
                for (int y = 0; y < source.Height; y++)
                {
                    bitmap.SetPixel(source.Height - 1 - y, x, source.GetPixel(x, y));
                }
            }
            Assert.Equal(new[] { "GIRADO 90" }, Read(bitmap));
        }

        // Inverts modules rows 17-20, columns 11-20 of a version 1 symbol: five codewords, as many
        // as level M corrects (its ten EC codewords need syndromes from α^0) and past level L.
        [Theory]
        [InlineData(1, true)]
        [InlineData(0, false)]
        public void CorrectsDamageUpToItsLevel(int level, bool reads)
        {
            Bitmap bitmap = Make("DANADO 1", level, 1);
            for (int x = (4 + 11) * 4; x < (4 + 21) * 4; x++)
            {
                for (int y = (4 + 17) * 4; y < (4 + 21) * 4; y++)
                {
                    bitmap.SetPixel(x, y, bitmap.GetPixel(x, y).R < 128 ? Color.White : Color.Black);
                }
            }
            string[] found = Read(bitmap);
            if (reads)
            {
                Assert.Equal(new[] { "DANADO 1" }, found);
            }
            else
            {
                Assert.True(found == null || found.Length == 0);
            }
        }

        // Errors at degrees 0, 1 and 25 (α^25 = 3 = 1 XOR 2): the locator's x term is zero.
        [Fact]
        public void CorrectsErrorsWhoseLocatorHasAZeroTerm()
        {
            int[] block = new int[40];
            for (int i = 0; i < 30; i++)
            {
                block[i] = i * 7 + 1;
            }
            new ZXing.Common.ReedSolomon.ReedSolomonEncoder(ZXing.Common.ReedSolomon.GenericGF.QR_CODE_FIELD_256).encode(block, 10);
            int[] sent = (int[])block.Clone();
            block[39] ^= 0x55;
            block[38] ^= 0x0F;
            block[14] ^= 0xA0;
            Assert.Equal(3, new global::Barcodes.ReedSolomonDecoder(false).DecodeRow(block, 30, 10));
            Assert.Equal(sent, block);
        }
    }
}

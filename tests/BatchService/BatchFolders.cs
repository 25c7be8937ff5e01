using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using Tests.Codecs;
using TiffCompression = BitMiracle.LibTiff.Classic.Compression;
using ZenteDor.Barcode.DetectBatch.Core;
using ZXing;
using ZXing.Common;

namespace Tests.BatchService
{
    /// <summary>
    /// A settings file and intermediate, final and error folders (Windows-style, ending in "\\")
    /// under a fresh temp folder; batches are written as the scanner leaves them.
    /// </summary>
    public class BatchFolders : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "batch" + Guid.NewGuid().ToString("N"));
        public string Inter { get { return Root + "\\inter\\"; } }
        public string Final { get { return Root + "\\final\\"; } }
        public string Error { get { return Root + "\\error\\"; } }

        public BatchFolders()
        {
            Directory.CreateDirectory(Inter);
            Directory.CreateDirectory(Final);
            Directory.CreateDirectory(Error);
        }

        /// <summary>Writes the settings file with one processor on these folders and loads it.</summary>
        public Config Load(string settings)
        {
            string path = Root + "\\settings.xml";
            File.WriteAllText(path, "<Config><Log>yes</Log><SharedFinalPath>\\\\srv\\docs\\</SharedFinalPath>"
                + "<Types><Type>A123</Type><Type>B456</Type></Types>" + settings
                + "<Processors><Processor name=\"P1\"><Intermedia>" + Inter + "</Intermedia><Final>" + Final
                + "</Final><Error>" + Error + "</Error></Processor></Processors></Config>");
            Config config = new Config(path);
            if (!config.Load()) throw new InvalidOperationException("Config.Load failed");
            return config;
        }

        public static Bitmap Code(BarcodeFormat format, string text)
        {
            var writer = new BarcodeWriter { Format = format, Options = new EncodingOptions { Width = 600, Height = 300, Margin = 20 } };
            return writer.Write(text);
        }

        public static Bitmap Plain()
        {
            Bitmap page = new Bitmap(400, 300);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 40, 40, 200, 10);
            }
            return page;
        }

        /// <summary>
        /// Writes the pages (null = plain page) as name_N.ext, the .fil list (pages, then the .dtg
        /// and .fil names) and the .dtg (process, mail flag, index values, delimiter, agency,
        /// extra recipients). Returns the .fil path as the worker's folder listing gives it.
        /// </summary>
        public string Batch(string name, string ext, params Bitmap[] pages)
        {
            ImageFormat format = ext == "jpg" ? ImageFormat.Jpeg : ImageFormat.Png;
            string[] names = pages.Select((p, i) => name + "_" + i + "." + ext).ToArray();
            for (int i = 0; i < pages.Length; i++)
                using (Bitmap page = pages[i] ?? Plain())
                using (FileStream file = File.Create(Inter + names[i]))
                    page.Save(file, format);
            File.WriteAllLines(Inter + name + ".dtg", new[] { "PROC1|OFICINA", "TRUE", "{CEDULA=123,NOMBRE=Ana Diaz}", "|", "AGENCIA 7", "jefe@example.com," });
            File.WriteAllLines(Inter + name + ".fil", names.Concat(new[] { name + ".dtg", name + ".fil" }));
            return Inter + name + ".fil";
        }

        /// <summary>Rewrites page n of the batch as name_n.tif, bitonal CCITT G4 at 200 dpi as a scanner writes it.</summary>
        public void G4Page(string fil, int n)
        {
            string[] lines = File.ReadAllLines(fil);
            string page = lines[n];
            lines[n] = page.Substring(0, page.LastIndexOf('.')) + ".tif";
            using (Bitmap bmp = new Bitmap(new MemoryStream(File.ReadAllBytes(Inter + page))))
                File.WriteAllBytes(Inter + lines[n], TiffReaderTests.WriteTiff(TiffCompression.CCITTFAX4, 1, Photometric.MINISWHITE, bmp.Height,
                    (x, y) => (byte)(bmp.GetPixel(x, y).GetBrightness() < 0.5f ? 1 : 0), bmp.Width, bmp.Height));
            File.Delete(Inter + page);
            File.WriteAllLines(fil, lines);
        }

        public string[] Files(string folder)
        {
            return Directory.GetFiles(folder).Select(f => f.Substring(f.LastIndexOfAny(new[] { '/', '\\' }) + 1)).OrderBy(f => f).ToArray();
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }
}

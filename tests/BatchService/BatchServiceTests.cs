/*
 * Runs the batch service's workers end to end in real temp folders. Each test loads a settings
 * file through BatchFolders and takes the worker that Config builds for its processor. It writes a
 * batch of page images plus .dtg and .fil files into the intermediate folder, then calls the
 * worker's indexing method directly or starts its thread and polls. Results are checked by listing
 * the intermediate, final and error folders and by reading the index text, XML or PDF files
 * written there. The licence and mail tests also read the service log under the base directory or
 * talk to a local SMTP server process.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using PdfSharp.Pdf.IO;
using Xunit;
using ZenteDor.Barcode.DetectBatch.Core;
using ZenteDor.General.Core.Threading;
using ZXing;
using static Tests.BatchService.BatchFolders;

namespace Tests.BatchService
{
    public class BatchServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temp root with
        /// empty folders, and Dispose removes it.
        /// </summary>
        private readonly BatchFolders f = new BatchFolders();

        public void Dispose()
        {
            f.Dispose();
        }

        /// <summary>
        /// The log name joins the app name, "_Log_" and today's short date with slashes turned into
        /// dashes, so it follows the current culture's date format. A missing log reads as an empty
        /// string, so callers can take its Length as an offset before the log exists.
        /// </summary>
        private static string LogText(string app)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "Logs/" + app + "_Log_" + DateTime.Now.ToShortDateString().Replace("/", "-") + ".log";
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// Polls every 200 ms until the condition holds or the time runs out. The final assert
        /// evaluates the condition once more, so one that turns true right at the deadline still
        /// passes, and a timeout fails with a message giving the seconds.
        /// </summary>
        private static void WaitFor(Func<bool> done, int seconds)
        {
            Stopwatch w = Stopwatch.StartNew();
            while (!done() && w.Elapsed.TotalSeconds < seconds)
                System.Threading.Thread.Sleep(200);
            Assert.True(done(), "not done within " + seconds + " s");
        }

        [Fact]
        public void ServiceStopsAtTheLicenceCheck()
        {
            // The key file sits in the base directory; the finally block deletes it so no other
            // test runs with a licence file present.
            string key = AppDomain.CurrentDomain.BaseDirectory + "License.key";
            // Processors keeps its Config in a non-public instance field; reading it shows whether
            // the processor list was ever loaded.
            FieldInfo configField = typeof(Processors).GetField("config", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                File.Delete(key);
                // Only log text appended after this offset is searched, so lines from earlier runs
                // on the same day cannot satisfy the assertions.
                int before = LogText("Zentedor.Barcoder_").Length;
                Processors missing = new Processors();
                missing.run();
                Assert.Contains("No se encuentra archivo de licencia", LogText("Zentedor.Barcoder_").Substring(before));
                // A null Processors list means run stopped at the licence check, before any
                // workers were built.
                Assert.Null(((Config)configField.GetValue(missing)).Processors);

                // A key file whose content is not a valid licence must give the licence-error line
                // and no licensed-to line, and still no workers.
                File.WriteAllText(key, "CLAVE");
                before = LogText("Zentedor.Barcoder_").Length;
                Processors refused = new Processors();
                refused.run();
                string log = LogText("Zentedor.Barcoder_").Substring(before);
                Assert.Contains("Error en licencia:", log);
                Assert.DoesNotContain("Licensed to:", log);
                Assert.Null(((Config)configField.GetValue(refused)).Processors);
            }
            finally
            {
                File.Delete(key);
            }
        }

        [Fact]
        public void LoadReadsSettingsAndBuildsOneWorkerPerProcessor()
        {
            // The Process element's final attribute is split on ';', so "A\;B\" becomes the two
            // paths "A\" and "B\". The extra Processor P2 uses I, F and E child elements, and it
            // still yields a second worker.
            Config c = f.Load("<ProcessorType>NextG</ProcessorType><XMLIndex>YES</XMLIndex><Duplex>yes</Duplex>"
                + "<Consolidate>no</Consolidate><IndexByGroup>yes</IndexByGroup><FormatConsolidate>PDF</FormatConsolidate>"
                + "<MinutesToDebug>15</MinutesToDebug><DebugFiles>yes</DebugFiles><UseSeparator>no</UseSeparator>"
                + "<DefaultDocumentType>D999</DefaultDocumentType><toEmail>Ops@Example.com</toEmail><portEmail>2525</portEmail>"
                + "<activeEmail>yes</activeEmail><IndexShowed>0,1</IndexShowed>"
                + "<Process name=\"PROC1\" path=\"p\" final=\"A\\;B\\\" del=\"true\" pas=\"no\" pos=\"2\" advice=\"x\" />"
                + "<Processor name=\"P2\"><I>i\\</I><F>f\\</F><E>e\\</E></Processor>");
            Assert.Equal("\\\\srv\\docs\\", c.SharedFinalPath);
            Assert.True(c.XmlIndex && c.Duplex && c.IndexByGroup && c.DebugFiles && c.ActiveEmail);
            Assert.False(c.Consolidate || c.UseSeparator);
            // FormatConsolidate and toEmail come back lowercased: "PDF" gives "pdf", and the
            // mixed-case address gives the all-lowercase one.
            Assert.Equal("pdf", c.FormatConsolidate);
            Assert.Equal(15, c.MinutesToDebug);
            Assert.Equal("D999", c.DefaultDocumentType);
            Assert.Equal("ops@example.com", c.ToEmail);
            Assert.Equal(2525, c.Port);
            Assert.Equal("0,1", c.IndexShowed);
            Assert.Equal(new object[] { "A123", "B456" }, c.ValidTypes.ToArray());
            Config.ProcessData p = c.ProcessName["PROC1"];
            Assert.Equal(new[] { "A\\", "B\\" }, p.finalPath);
            Assert.True(p.isDeleteSeparator);
            Assert.Equal(2, p.emailPosition);
            // ProcessorType NextG makes both processors BarcoderNG workers, the fixture's P1 and
            // the extra P2.
            Assert.Equal(2, c.Processors.Count);
            Assert.All(c.Processors.Cast<object>(), w => Assert.IsType<BarcoderNG>(w));
        }

        [Theory]
        [InlineData("Separator", typeof(BarcoderSeparator))]
        [InlineData("filemanager", typeof(BarcoderBI))]
        [InlineData("sharepoint", typeof(BarcoderSharePoint))]
        public void ProcessorTypeChoosesTheWorker(string type, Type worker)
        {
            // This test passes "Separator" and other tests pass "separator", and both give a
            // BarcoderSeparator, so letter case in ProcessorType does not change the worker
            // chosen.
            Assert.IsType(worker, f.Load("<ProcessorType>" + type + "</ProcessorType>").Processors[0]);
        }

        /// <summary>
        /// A non-numeric MinutesToDebug, or two Process elements with the same name, makes
        /// Config.Load return false, which BatchFolders.Load turns into InvalidOperationException.
        /// </summary>
        [Theory]
        [InlineData("<MinutesToDebug>doce</MinutesToDebug>")]
        [InlineData("<Process name=\"X\" a=\"\" b=\"\" c=\"\" d=\"\" e=\"0\" g=\"\" /><Process name=\"X\" a=\"\" b=\"\" c=\"\" d=\"\" e=\"0\" g=\"\" />")]
        public void LoadFailsOnABadSetting(string settings)
        {
            Assert.Throws<InvalidOperationException>(() => f.Load(settings));
        }

        [Fact]
        public void NextGWritesATextIndexLinePerPageAndMovesThePages()
        {
            BarcoderNG w = (BarcoderNG)f.Load("").Processors[0];
            // Pages 0, 1 and 3 carry barcodes and pages 2 and 4 are plain. Each page takes the
            // type of the nearest barcode on or before it: the expected types are A123, C789,
            // C789, B456, B456. Barcode pages are kept, so all five images move to the final
            // folder.
            string fil = f.Batch("b1", "png", Code(BarcodeFormat.CODE_128, "X123"), Code(BarcodeFormat.PDF_417, "C789"), null, Code(BarcodeFormat.CODE_128, "X456"), null);
            Assert.True(w.doNormalIndex(fil));
            Assert.Empty(f.Files(f.Inter));
            Assert.Equal(new[] { "b1.txt", "b1_0.png", "b1_1.png", "b1_2.png", "b1_3.png", "b1_4.png" }, f.Files(f.Final));
            string[] types = { "A123", "C789", "C789", "B456", "B456" };
            // Each line is the .dtg's first line, the type, and the shared final path joined with
            // the page's file name.
            Assert.Equal(types.Select((t, i) => "PROC1|OFICINA|" + t + "|\\\\srv\\docs\\b1_" + i + ".png"), File.ReadAllLines(f.Final + "b1.txt"));
        }

        [Fact]
        public void NextGByGroupInDuplexDeletesBothSidesOfEachSeparator()
        {
            BarcoderNG w = (BarcoderNG)f.Load("<IndexByGroup>yes</IndexByGroup><Duplex>yes</Duplex>").Processors[0];
            // Barcodes sit on pages 0 and 4. With duplex, each separator and the page after it
            // (its back side) are deleted, leaving pages 2, 3 and 6. Each group's index file is
            // named after its separator page, b2_0.txt and b2_4.txt.
            string fil = f.Batch("b2", "png", Code(BarcodeFormat.CODE_128, "X123"), null, null, null, Code(BarcodeFormat.CODE_128, "X456"), null, null);
            Assert.True(w.doNormalIndex(fil));
            Assert.Empty(f.Files(f.Inter));
            Assert.Equal(new[] { "b2_0.txt", "b2_2.png", "b2_3.png", "b2_4.txt", "b2_6.png" }, f.Files(f.Final));
            Assert.Equal(new[] { "PROC1|OFICINA|A123|\\\\srv\\docs\\b2_2.png", "PROC1|OFICINA|A123|\\\\srv\\docs\\b2_3.png" }, File.ReadAllLines(f.Final + "b2_0.txt"));
            Assert.Equal(new[] { "PROC1|OFICINA|B456|\\\\srv\\docs\\b2_6.png" }, File.ReadAllLines(f.Final + "b2_4.txt"));
        }

        [Fact]
        public void NextGWithoutSeparatorGivesEveryPageTheDefaultType()
        {
            // Without separators even the barcode page is kept and indexed, and every page takes
            // DefaultDocumentType D999.
            BarcoderNG w = (BarcoderNG)f.Load("<UseSeparator>no</UseSeparator><DefaultDocumentType>D999</DefaultDocumentType>").Processors[0];
            string fil = f.Batch("b3", "png", Code(BarcodeFormat.CODE_128, "X123"), null);
            Assert.True(w.doNormalIndex(fil));
            Assert.Equal(new[] { "PROC1|OFICINA|D999|\\\\srv\\docs\\b3_0.png", "PROC1|OFICINA|D999|\\\\srv\\docs\\b3_1.png" }, File.ReadAllLines(f.Final + "b3.txt"));
        }

        [Fact]
        public void NextGWritesAnXmlHeaderPerPage()
        {
            BarcoderNG w = (BarcoderNG)f.Load("<XMLIndex>yes</XMLIndex>").Processors[0];
            string fil = f.Batch("b4", "png", Code(BarcodeFormat.CODE_128, "X456"), null);
            Assert.True(w.doNormalIndex(fil));
            Assert.Empty(f.Files(f.Inter));
            // XMLIndex writes one XML per page and no .txt file.
            Assert.Equal(new[] { "b4_0.png", "b4_0.xml", "b4_1.png", "b4_1.xml" }, f.Files(f.Final));
            string xml = File.ReadAllText(f.Final + "b4_1.xml").Replace(Environment.NewLine, "");
            // The header's tipo_prod holds only the part of "PROC1|OFICINA" before the delimiter.
            // The remaining elements come from the .dtg's braced name=value list.
            Assert.Equal("<HEADER><tipo_prod>PROC1</tipo_prod><tipo_doc>B456</tipo_doc><CEDULA>123</CEDULA><NOMBRE>Ana Diaz</NOMBRE></HEADER>", xml);
        }

        [Fact]
        public void NextGConsolidatesEachDocumentIntoAPdfWithItsIndexLine()
        {
            BarcoderNG w = (BarcoderNG)f.Load("<Consolidate>yes</Consolidate><FormatConsolidate>pdf</FormatConsolidate>").Processors[0];
            // Pages 0 and 3 are separators. Page 2 is rewritten as a G4 TIFF, so the first
            // document mixes a JPEG page and a TIFF page.
            string fil = f.Batch("b5", "jpg", Code(BarcodeFormat.CODE_128, "X123"), null, null, Code(BarcodeFormat.CODE_128, "X456"), null);
            f.G4Page(fil, 2);
            Assert.True(w.doMultiIndex(fil));
            Assert.Empty(f.Files(f.Inter));
            // Separators are dropped, and each document's PDF is named after its last page: pages
            // 1 and 2 give b5_2.pdf, page 4 gives b5_4.pdf.
            Assert.Equal(new[] { "b5.txt", "b5_2.pdf", "b5_4.pdf" }, f.Files(f.Final));
            Assert.Equal(2, PdfReader.Open(f.Final + "b5_2.pdf", PdfDocumentOpenMode.Import).PageCount); // a JPEG and a G4 TIFF page
            Assert.Equal(1, PdfReader.Open(f.Final + "b5_4.pdf", PdfDocumentOpenMode.Import).PageCount);
            // The consolidated index line inserts the .dtg's index values between the type and the
            // PDF path.
            Assert.Equal(new[] { "PROC1|OFICINA|A123|123|Ana Diaz|\\\\srv\\docs\\b5_2.pdf", "PROC1|OFICINA|B456|123|Ana Diaz|\\\\srv\\docs\\b5_4.pdf" },
                File.ReadAllLines(f.Final + "b5.txt"));
        }

        [Fact]
        public void NextGFailsABatchWithoutFirstBarcodeOrWhosePagesCannotBeMoved()
        {
            BarcoderNG w = (BarcoderNG)f.Load("").Processors[0];
            string fil = f.Batch("b6", "png", null, Code(BarcodeFormat.CODE_128, "X123"));
            // A batch whose first page has no barcode fails. All four of its files move to the
            // error folder and nothing reaches the final folder.
            Assert.False(w.doNormalIndex(fil));
            Assert.Empty(f.Files(f.Inter));
            Assert.Empty(f.Files(f.Final));
            Assert.Equal(new[] { "b6.dtg", "b6.fil", "b6_0.png", "b6_1.png" }, f.Files(f.Error));
            // With the final folder removed, a batch that would otherwise index must also fail,
            // because its pages cannot be moved.
            Directory.Delete(f.Final);
            Assert.False(w.doNormalIndex(f.Batch("b7", "png", Code(BarcodeFormat.CODE_128, "X123"))));
        }

        [Fact]
        public void SeparatorSplitsTheBatchIntoPdfsNamedByTheirQrCode()
        {
            BarcoderSeparator w = (BarcoderSeparator)f.Load("<ProcessorType>separator</ProcessorType><FormatConsolidate>pdf</FormatConsolidate>").Processors[0];
            string fil = f.Batch("b7", "png", Code(BarcodeFormat.QR_CODE, "EXP-1"), null, null, Code(BarcodeFormat.QR_CODE, "EXP-2"), null);
            f.G4Page(fil, 2);
            Assert.True(w.doMultiIndex(fil));
            Assert.Empty(f.Files(f.Inter));
            string[] pdfs = f.Files(f.Final);
            Assert.Equal(2, pdfs.Length);
            // Each PDF is named by its QR text, a dash and 17 digits. Files sorts by name, so
            // EXP-1 comes first.
            Assert.Matches(@"^EXP-1-\d{17}\.pdf$", pdfs[0]);
            Assert.Matches(@"^EXP-2-\d{17}\.pdf$", pdfs[1]);
            Assert.Equal(2, PdfReader.Open(f.Final + pdfs[0], PdfDocumentOpenMode.Import).PageCount);
            Assert.Equal(1, PdfReader.Open(f.Final + pdfs[1], PdfDocumentOpenMode.Import).PageCount);
            // Color.Gray is 128 in each channel, which ConvertToBitonal maps to black.
            Bitmap gray = new Bitmap(1, 1); // the TIFF consolidation's bitonal conversion: mid-gray turns black
            gray.SetPixel(0, 0, Color.Gray);
            Assert.Equal(Color.Black.ToArgb(), w.ConvertToBitonal(gray).GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void WorkerMailsTheSummaryAndTheErrorOfEachBatch()
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped at once so
            // that the SMTP server process can bind to that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string mailbox = f.Root + "/mailbox";
            // The aiosmtpd Mailbox handler stores each received mail as a file under mailbox/new,
            // which the waits below count.
            Process smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + mailbox) { UseShellExecute = false });
            Barcoder w = null;
            try
            {
                // Waits until a TCP connect succeeds, so the worker does not send before the
                // server listens.
                WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, 20);
                string mail = "<activeEmail>yes</activeEmail><toEmail>ops@example.com</toEmail><fromEmail>scanner@example.com</fromEmail>"
                    + "<passwordEmail></passwordEmail><hostEmail>127.0.0.1</hostEmail><portEmail>" + port + "</portEmail>";
                w = (Barcoder)f.Load(mail + "<ShowProcess>yes</ShowProcess>").Processors[0];
                // m1 should succeed. m2 has no barcode on its first page, so it should produce an
                // error mail.
                f.Batch("m1", "png", Code(BarcodeFormat.CODE_128, "X123"), null);
                f.Batch("m2", "png", null, null);
                w.start();
                WaitFor(() => Directory.Exists(mailbox + "/new") && Directory.GetFiles(mailbox + "/new").Length == 2, 60);
                string[] mails = Directory.GetFiles(mailbox + "/new").Select(File.ReadAllText).ToArray();
                // Every mail goes to the configured recipient and also to the extra recipient
                // listed on the .dtg's last line.
                Assert.All(mails, m => Assert.True(m.Contains("ops@example.com") && m.Contains("jefe@example.com")));
                Assert.Single(mails, m => m.Contains("Subject: PROC1|OFICINA - ") && m.Contains("Procesado correctamente: ") && m.Contains("m1.fil") && m.Contains("DIGITALIZADOS:2\nPROCESADOS:2"));
                Assert.Single(mails, m => m.Contains("Subject: ERROR: PROC1|OFICINA - ") && m.Contains("Barcode not detected on 1st page"));
                // The first worker must reach STOPPED before the separator worker starts on the
                // same folders; otherwise both threads would pick up m3.
                w.Stop();
                WaitFor(() => w.getStatus() == StatusThread.STOPPED, 30);
                w = (Barcoder)f.Load(mail + "<ProcessorType>separator</ProcessorType><FormatConsolidate>pdf</FormatConsolidate>").Processors[0];
                f.Batch("m3", "png", Code(BarcodeFormat.QR_CODE, "EXP-1"), null);
                w.start();
                WaitFor(() => Directory.GetFiles(mailbox + "/new").Length == 3, 60);
                // The third mail is the separator worker's summary, counting the one QR separator
                // page.
                Assert.Single(Directory.GetFiles(mailbox + "/new").Select(File.ReadAllText), m => m.Contains("Subject: PROC1|OFICINA") && m.Contains("SEPARADORES:1"));
            }
            finally
            {
                if (w != null) w.Stop();
                smtp.Kill();
                smtp.WaitForExit();
            }
        }

        [Fact]
        public void StartedWorkerPicksUpABatchCollectsOldFilesAndStops()
        {
            Barcoder w = (Barcoder)f.Load("<UseSeparator>no</UseSeparator><DefaultDocumentType>D999</DefaultDocumentType>"
                + "<DebugFiles>yes</DebugFiles><MinutesToDebug>10</MinutesToDebug>").Processors[0];
            // old.tmp is dated 11 minutes back on both creation and write time, past
            // MinutesToDebug 10. new.tmp is fresh.
            File.WriteAllText(f.Inter + "old.tmp", "");
            File.SetCreationTime(f.Inter + "old.tmp", DateTime.Now.AddMinutes(-11));
            File.SetLastWriteTime(f.Inter + "old.tmp", DateTime.Now.AddMinutes(-11));
            File.WriteAllText(f.Inter + "new.tmp", "");
            w.start();
            try
            {
                f.Batch("s1", "png", null, null);
                WaitFor(() => File.Exists(f.Final + "s1.txt"), 30);
                // Once the batch is indexed, only new.tmp is left: the worker removed the old file
                // and moved the batch's files.
                Assert.Equal(new[] { "new.tmp" }, f.Files(f.Inter));
            }
            finally
            {
                w.Stop();
            }
            // The wait sits after the finally block, so Stop runs even when an assertion fails,
            // and the thread is then confirmed stopped.
            WaitFor(() => w.getStatus() == StatusThread.STOPPED, 30);
        }
    }
}

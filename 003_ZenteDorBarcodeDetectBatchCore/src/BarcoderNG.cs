/*
 * Watches an intermediate folder for batches of scanned page images and turns each batch into
 * indexed output in the final folder. Each batch is described by a .fil list of page files and a
 * .dtg file of batch values. The run loop hands every .fil to one of two paths. One reads barcodes
 * page by page, writes a text or XML index and moves the pages. The other groups the pages between
 * barcode pages into one multipage PDF or TIFF per group, with an index entry for each. Both paths
 * fill shared fields (page counts, mail subject, batch recipients, last error) that run reads
 * after the call to build and mail a result message.
 */
using BarcodeLib.BarcodeReader;
using ZenteDor.General.Core;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZenteDor.Barcode.DetectBatch.Core
{
    public class BarcoderNG : Barcoder
    {
        /// <summary>
        /// Page count of the current batch: the .fil line count minus its two trailing lines. Set
        /// by doNormalIndex and doMultiIndex and read by run for the result mail.
        /// </summary>
        private int currentQuantityFilesProcessed = 0;
        /// <summary>
        /// Number of separator pages, and their duplex backs, dropped from the current batch. Each
        /// indexing method resets it, and run subtracts it from the page count in the mail.
        /// </summary>
        private int currentQuantityFilesDeleted = 0;
        private string officeTitle;
        /// <summary>
        /// Subject of the result mail, rebuilt per batch from the .dtg values chosen by ShowAgency,
        /// ShowProcess and ShowIndex. run prefixes it with "ERROR: " on failure.
        /// </summary>
        private string strTitleToEMail;
        /// <summary>
        /// Extra recipients for the current batch, as a comma-separated list from the sixth .dtg
        /// line, or empty when the .dtg has fewer than six lines. doSendMail adds them after
        /// config.ToEmail.
        /// </summary>
        private string toEmail;
        /// <summary>
        /// Text of the last failure, set by moveFiles or by the first-page check and used in the
        /// error mail. Nothing clears it between batches.
        /// </summary>
        private string strCurrentError;
        public BarcoderNG(string name, ProcessorData data, Config config) : base(name, data, config)
        {
        }
        /// <summary>
        /// Exact, case-sensitive match of a full path against the separator list. Callers build
        /// both sides as IntermediaPath plus the .fil entry, so a match depends on both being built
        /// the same way.
        /// </summary>
        public bool isSeparator(ArrayList separators, string filename)
        {

            foreach (string s in separators)
            {
                if (s.Equals(filename))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// filename is the batch path without extension, and the .fil beside it lists the pages.
        /// pathDestination is joined by plain concatenation, so it must end with a directory
        /// separator.
        /// </summary>
        public bool moveFiles(string filename, string pathDestination, bool correctIndexation, ArrayList toDeleteSeparator, bool isXMLIndex)
        {

            try
            { //Move files
                // Page paths in the .fil are relative to data.IntermediaPath. A .fil of 10 lines
                // moves 8 pages.
                string[] allLines = System.IO.File.ReadAllLines(filename + ".fil");
                for (int i = 0; i < allLines.Length - 2; i++)
                {//Ignoring dtg and fil
                    string orig = allLines[i];
                    // Pages keep only their file name at the destination. Any folder part of the
                    // .fil entry is dropped.
                    string filenameOnly = orig.Substring(orig.LastIndexOf("\\") + 1);
                    // On the success path, pages queued as separators are deleted instead of
                    // moved. On the error path every page is moved, separators included.
                    if (correctIndexation && isSeparator(toDeleteSeparator, data.IntermediaPath + orig))
                    {
                        System.IO.File.Delete(data.IntermediaPath + orig);
                        continue;
                    }
                    // An existing file of the same name is renamed with a GUID suffix rather than
                    // overwritten, so p1.tif becomes p1.tif.<guid> and earlier output is kept.
                    if (File.Exists(pathDestination + filenameOnly))
                    {
                        File.Move(pathDestination + filenameOnly, pathDestination + filenameOnly + "." + Guid.NewGuid());
                    }
                    System.IO.File.Move(data.IntermediaPath + orig, pathDestination + filenameOnly);

                }
                // On success the .fil and .dtg control files are deleted and only the text index
                // moves on. The XML index and the IndexByGroup index files (isXMLIndex is set for
                // both) were already written straight into FinalPath. On failure
                // the .dtg and .fil are moved along with the pages so the batch can be resubmitted
                // as a whole.
                if (correctIndexation)
                {
                    if (!isXMLIndex)
                    {
                        // The text index sits beside the .fil as <batch>.txt and keeps that name
                        // at the destination, with the same GUID renaming of an older copy.
                        string fNameOnly = filename.Substring(filename.LastIndexOf("\\") + 1);
                        if (File.Exists(pathDestination + fNameOnly + ".txt"))
                        {
                            File.Move(pathDestination + fNameOnly + ".txt", pathDestination + fNameOnly + ".txt" + "." + Guid.NewGuid());
                        }
                        System.IO.File.Move(filename + ".txt", pathDestination + fNameOnly + ".txt");
                    }
                    System.IO.File.Delete(filename + ".fil");
                    System.IO.File.Delete(filename + ".dtg");

                }
                else
                {
                    string fNameOnly = filename.Substring(filename.LastIndexOf("\\") + 1);
                    if (File.Exists(pathDestination + fNameOnly + ".dtg"))
                    {
                        File.Move(pathDestination + fNameOnly + ".dtg", pathDestination + fNameOnly + ".dtg" + "." + Guid.NewGuid());
                    }
                    System.IO.File.Move(filename + ".dtg", pathDestination + fNameOnly + ".dtg");
                    if (File.Exists(pathDestination + fNameOnly + ".fil"))
                    {
                        File.Move(pathDestination + fNameOnly + ".fil", pathDestination + fNameOnly + ".fil" + "." + Guid.NewGuid());
                    }
                    System.IO.File.Move(filename + ".fil", pathDestination + fNameOnly + ".fil");

                }


                return true;
            }
            catch (Exception ex)
            {
                // Errors here are recorded in strCurrentError, not rethrown, and reported by
                // returning false, so the caller does not report a partly moved batch as processed.
                strCurrentError = "Error moving files:" + ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// Reads one page image and returns a barcode value, or "" when no usable code is found.
        /// Any exception from the reader is swallowed, so an unreadable page behaves like a page
        /// without a barcode.
        /// </summary>
        public string getBarcode(string filename, int barcodeType)
        {
            string number = "";
            OptimizeSetting optimize = new OptimizeSetting();
            optimize.setMaxOneBarcodePerPage(true);
            ScanArea area = new ScanArea(new PointF(0, 0), new PointF(100, 50));
            ScanArea area2 = new ScanArea(new PointF(0, 0), new PointF(100, 100));
            List<ScanArea> areas = new List<ScanArea>();
            areas.Add(area2);
            // FromFile loads the image through an in-memory copy, so the page file is not held
            // open and can later be moved or deleted.
            Bitmap processImage = (Bitmap)FromFile(filename);

            try
            {
                string[] barCodes = BarcodeReader.read(processImage, barcodeType);
                if (barCodes != null && barCodes.Length > 0)
                {
                    // When a page carries several codes, only the first one returned is used.
                    number = barCodes[0];
                    logger.Write("Getting a code:" + number);
                }
            }
            catch (Exception)
            { }
            // The bitmap is released whether or not the reader threw, because the exception is
            // caught above.
            processImage.Dispose();
            processImage = null;
            // PDF417 results are returned raw. All other codes are accepted only when everything
            // after their first character matches a configured valid type, and the configured
            // value is returned. For example, a read of "X123" maps to a valid type "A123".
            // Unmatched codes become "".
            if (barcodeType == BarcodeReader.PDF417)
                return number;
            if (!number.Equals(""))
            {
                // The first matching entry in ValidTypes wins, so order matters when two entries
                // differ only in their first character.
                foreach (string validType in config.ValidTypes)
                    if (number.Substring(1).Equals(validType.Substring(1)))
                    {
                        number = validType;
                        return number;
                    }
            }

            return "";

        }
        public bool doCreatePDF(ArrayList files, string filename)
        {
            return true;
        }
        /// <summary>
        /// Per-page indexing of one batch, where tmpCurrentFilenameGo is the .fil path. Its page
        /// list and the .dtg beside it drive a single pass that builds either a text index, in one
        /// batch file or one file per group, or one XML file per page. It then moves the pages to
        /// FinalPath through moveFiles. Returns false when the first page has no document type or
        /// the final move fails. Exceptions from file reads propagate to run.
        /// </summary>
        public bool doNormalIndex(string tmpCurrentFilenameGo)
        {
            currentQuantityFilesDeleted = 0;
            currentQuantityFilesProcessed = 0;

            //Obtain index per files
            string[] allLines = System.IO.File.ReadAllLines(tmpCurrentFilenameGo);
            currentQuantityFilesProcessed = allLines.Length - 2;
            string strCurrentBarCode = "";
            // Batch path without extension. It is reassigned per group when IndexByGroup is set,
            // so from then on it names the group, not the batch.
            string noExtensionFilename = tmpCurrentFilenameGo.Substring(0, tmpCurrentFilenameGo.LastIndexOf("."));
            string[] allDTGValues = System.IO.File.ReadAllLines(noExtensionFilename + ".dtg");
            if (allDTGValues.Length > 5) toEmail = allDTGValues[5]; else toEmail = "";

            if (allDTGValues.Length >= 0) officeTitle = allDTGValues[0]; else officeTitle = "";
            string[] indexesNameInGenesys = allDTGValues[2].Substring(1, allDTGValues[2].Length - 2).Split(',');
            strTitleToEMail = "";
            if (config.ShowAgency)
                strTitleToEMail = (allDTGValues.Length > 4 ? allDTGValues[4] + " - " : "");
            if (config.ShowProcess)
                strTitleToEMail += allDTGValues[0] + " - ";
            if (config.ShowIndex)
            {
                if (config.IndexShowed.Equals(""))
                    strTitleToEMail += allDTGValues[2];
                else
                {
                    // IndexShowed holds zero-based positions into that index list. With "1" and
                    // the example above, the subject gains "Account=7 ".
                    string[] indSh = config.IndexShowed.Split(',');
                    foreach (string i in indSh)
                    {
                        strTitleToEMail += indexesNameInGenesys[int.Parse(i)] + " ";
                    }
                }
            }
            //Generate the intices text file per file in filename
            string toSave = "";
            logger.Write("Starting processing batch:" + noExtensionFilename + " - Files:" + (allLines.Length - 2));
            ArrayList sepFilesToDelete = new ArrayList();
            DateTime initTime = DateTime.Now;
            for (int i = 0; i < allLines.Length - 2; i++) //There are always two lines at the end that needs to be ignored
            {
                logger.Write("Processing - " + i + " - " + allLines[i]);
                string currentBarCode = "";
                if (config.UseSeparator)
                    currentBarCode = getBarcode(data.IntermediaPath + allLines[i], i == 1 ? BarcodeReader.PDF417 : BarcodeReader.CODE128);
                else
                {
                    currentBarCode = i == 0 ? config.DefaultDocumentType : "";
                }

                // strCurrentBarCode carries the last found type forward, so pages after a barcode
                // page are indexed under that type until the next one.
                if (!currentBarCode.Equals(""))
                    strCurrentBarCode = currentBarCode;
                /*
                 * Los separadores vienen con la informacion del documento
                 */
                if (!currentBarCode.Equals(""))
                {
                    // A barcode page is handled as a separator only with IndexByGroup. Without it,
                    // the barcode page stays in the index and is moved like any other page.
                    if (config.IndexByGroup) //Crear el filename
                    {
                        // With IndexByGroup, each barcode page starts a new group, and the group's
                        // index file is named after the separator page's file name without its
                        // extension, in the final folder as the XML index.
                        noExtensionFilename = data.FinalPath + allLines[i].Substring(0, allLines[i].LastIndexOf("."));
                        logger.Write("Found a barcode:" + currentBarCode);
                        strCurrentBarCode = currentBarCode;
                        if (config.UseSeparator)
                        {
                            // Separator paths are only queued here, and moveFiles deletes them on
                            // the success path.
                            sepFilesToDelete.Add(data.IntermediaPath + allLines[i]);
                            currentQuantityFilesDeleted++;
                        }
                        // In duplex mode the back of a separator page is the next entry, so it is
                        // queued for deletion too and the loop index steps over it.
                        if (config.Duplex)
                        {
                            if (config.UseSeparator)
                            {
                                sepFilesToDelete.Add(data.IntermediaPath + allLines[i + 1]);
                                currentQuantityFilesDeleted++;
                                i++;
                            }
                        }
                        if (config.UseSeparator)
                            continue; //No se escribe en el txt el que es un separador
                    }
                }
                // The batch fails only when page 0 gives no type, since later pages without a
                // barcode inherit the current one. A barcode on page 0 under IndexByGroup with
                // separators never reaches this check because of the continue above.
                if (strCurrentBarCode.Equals("") && i == 0)
                {
                    strCurrentError = "Barcode not detected on 1st page. Batch:" + tmpCurrentFilenameGo.Substring(0, tmpCurrentFilenameGo.LastIndexOf(".")) + ". Move to error path:" + data.ErrorPath;
                    logger.Write("Barcode not detected on 1st page. Batch:" + tmpCurrentFilenameGo.Substring(0, tmpCurrentFilenameGo.LastIndexOf(".")) + ". Move to error path:" + data.ErrorPath);
                    // Sent to ErrorPath with correctIndexation false, so every page plus the .dtg
                    // and .fil is moved and nothing is deleted.
                    moveFiles(tmpCurrentFilenameGo.Substring(0, tmpCurrentFilenameGo.LastIndexOf(".")), data.ErrorPath, false, sepFilesToDelete, config.XmlIndex);
                    return false;
                }
                if (!config.XmlIndex)
                {
                    // Text line layout: dtg[0], delimiter, type, delimiter, then SharedFinalPath
                    // plus the page name. With dtg[0]="P", delimiter "|", type "A123",
                    // SharedFinalPath "S/" and page "p1.tif", this gives "P|A123|S/p1.tif".
                    toSave = toSave + allDTGValues[0] + allDTGValues[3] + strCurrentBarCode + allDTGValues[3];

                    toSave = toSave + config.SharedFinalPath + allLines[i] + Environment.NewLine;
                    if (config.IndexByGroup)
                    {
                        // With IndexByGroup each page's line is appended to the group's .txt and
                        // toSave is cleared each time.
                        System.IO.File.AppendAllText(noExtensionFilename + ".txt", toSave);
                        toSave = "";
                    }
                }
                else
                {
                    //Generate xml index
                    toSave = "";
                    char[] delimiter = allDTGValues[3].ToCharArray();
                    // The product field is the first piece of dtg[0] when split on any character
                    // of the delimiter line.
                    string tipo_prod = allDTGValues[0].Split(delimiter)[0];
                    string tipo_doc = strCurrentBarCode;
                    toSave = toSave + "<HEADER>" + Environment.NewLine +
                              "<tipo_prod>" + tipo_prod + "</tipo_prod>" + Environment.NewLine +
                              "<tipo_doc>" + tipo_doc + "</tipo_doc>" + Environment.NewLine;
                    foreach (string indexName in indexesNameInGenesys)
                    {
                        // Each "name = value" entry becomes one element, with spaces in the name
                        // turned into underscores, so " Client Id = 42" yields
                        // "<Client_Id>42</Client_Id>". The value is only the text between the
                        // first and second '='.
                        string idx = indexName.Split('=')[1].Trim();
                        string idxName = indexName.Split('=')[0].Trim();
                        toSave = toSave + "<" + idxName.Replace(' ', '_') + ">" + idx + "</" + idxName.Replace(' ', '_') + ">" + Environment.NewLine;
                    }
                    toSave += "</HEADER>";
                    string filenameOnlyNoE = allLines[i].Substring(0, allLines[i].LastIndexOf('.'));
                    // One XML file per page, named after the page and written straight into
                    // FinalPath, which is why moveFiles is told not to look for a .txt.
                    System.IO.File.WriteAllText(data.FinalPath + filenameOnlyNoE + ".xml", toSave);


                }
            }
            if (!config.XmlIndex)
            {
                if (!config.IndexByGroup)
                {
                    // Without grouping, the whole batch index is written once after all pages, as
                    // <batch>.txt beside the .fil, for moveFiles to carry to FinalPath.
                    System.IO.File.WriteAllText(tmpCurrentFilenameGo.Substring(0, tmpCurrentFilenameGo.LastIndexOf(".")) + ".txt", toSave);

                }
            }

            //Move files to destination

            if (!moveFiles(tmpCurrentFilenameGo.Substring(0, tmpCurrentFilenameGo.LastIndexOf(".")), data.FinalPath, true, sepFilesToDelete, config.XmlIndex || config.IndexByGroup))
                return false;
            // Reached only after a complete move. The logged time covers page reading, indexing
            // and moving.
            DateTime endTime = DateTime.Now;
            //Log the processing part
            logger.Write("Processed batch:" + tmpCurrentFilenameGo.Substring(0, tmpCurrentFilenameGo.LastIndexOf(".")) + " - Files:" + (allLines.Length - 2) + " - Time:" + (endTime - initTime).TotalMilliseconds + " ms");
            return true;
        }
        /// <summary>
        /// Writes one group of pages as a single PDF in FinalPath, named after filenameToSave with
        /// its extension replaced by .pdf, and then writes that group's index entry.
        /// </summary>
        public void doSaveMultiPDF(ArrayList toPDFConvert, string strCurrentBarCode, string filenameToSave, string filenameIndex, string filenameDTG)
        {
            PdfDocument pdfOutput = new PdfDocument();
            // Create an emtpy page

            foreach (string file in toPDFConvert)
            {

                PdfPage page = pdfOutput.AddPage();

                XGraphics gfxDoc = XGraphics.FromPdfPage(page);
                XImage image;
                try
                {
                    image = XImage.FromFile(data.IntermediaPath + file);
                }
                catch (InvalidOperationException)
                {
                    // PDFsharp imports PNG, JPEG and BMP but not TIFF: such a page goes in as PNG.
                    MemoryStream png = new MemoryStream();
                    using (Image tiff = FromFile(data.IntermediaPath + file))
                        tiff.Save(png, ImageFormat.Png);
                    image = XImage.FromStream(png);
                }

                // The page size in points comes from the image's pixel size and resolution, and
                // the image is drawn at the origin, so each page keeps its scanned proportions.
                page.Width = image.PointWidth;
                page.Height = image.PointHeight;

                gfxDoc.DrawImage(image, 0, 0);
                image.Dispose();
                page.Close();


            }
            string newF = data.FinalPath + filenameToSave.Substring(0, filenameToSave.LastIndexOf(".")) + ".pdf";
            logger.Write("Creating PDF " + newF);
            pdfOutput.Save(newF);
            pdfOutput.Close();
            pdfOutput.Dispose();
            string[] allDTGValues = System.IO.File.ReadAllLines(filenameDTG);
            if (allDTGValues.Length >= 0) officeTitle = allDTGValues[0]; else officeTitle = "";
            // The .dtg is reread for every group, so all groups of a batch share the same index
            // values and differ only in strCurrentBarCode and file name.
            string[] indexesNameInGenesys = allDTGValues[2].Substring(1, allDTGValues[2].Length - 2).Split(',');
            String toSave = "";
            if (!config.XmlIndex)
            {
                // Unlike doNormalIndex, each line also carries every index value. With dtg[0]="P",
                // delimiter "|", type "A123", values "x=1" and "y=2", SharedFinalPath "S/" and
                // file doc.tif, the line is "P|A123|1|2|S/doc.pdf".
                toSave = toSave + allDTGValues[0] + allDTGValues[3] + strCurrentBarCode + allDTGValues[3];
                foreach (string indexName in indexesNameInGenesys)
                {

                    string idx = indexName.Split('=')[1].Trim();
                    toSave = toSave + idx + allDTGValues[3];
                }
                toSave = toSave + config.SharedFinalPath + filenameToSave.Substring(0, filenameToSave.LastIndexOf(".")) + ".pdf" + Environment.NewLine;
            }
            else
            {
                toSave = "";
                char[] delimiter = allDTGValues[3].ToCharArray();
                string tipo_prod = allDTGValues[0].Split(delimiter)[0];
                string tipo_doc = strCurrentBarCode;
                toSave = toSave + "<HEADER>" + Environment.NewLine +
                          "<tipo_prod>" + tipo_prod + "</tipo_prod>" + Environment.NewLine +
                          "<tipo_doc>" + tipo_doc + "</tipo_doc>" + Environment.NewLine;
                foreach (string indexName in indexesNameInGenesys)
                {
                    string idx = indexName.Split('=')[1].Trim();
                    string idxName = indexName.Split('=')[0].Trim();
                    toSave = toSave + "<" + idxName.Replace(' ', '_') + ">" + idx + "</" + idxName.Replace(' ', '_') + ">" + Environment.NewLine;
                }
                toSave += "</HEADER>";

            }
            // The text index is opened for append, so groups sharing a file name accumulate lines,
            // while the XML index is overwritten.
            StreamWriter sW = new StreamWriter(data.FinalPath + filenameIndex, !config.XmlIndex);
            sW.Write(toSave);
            sW.Close();
            logger.Write("Saving index to:" + filenameIndex + " with values:" + toSave);
        }

        /// <summary>
        /// Save images as multipage images
        /// </summary>
        /// <param name="bmp">multiple image array</param>
        /// <param name="location">save path of the image</param>
        /// <param name="type">save as type (jpeg,tif, etc)</param>
        /// <returns>true if save successful else false</returns>
        public bool saveMultipage(Image[] bmp, string location, string type)
        {
            // A null array returns false. Any failure while saving is rethrown as a plain
            // Exception that carries only the original message.
            if (bmp != null)
            {
                try
                {
                    // getCodecForstring returns null when no encoder has that description.
                    // doSaveMultiTIFF passes "TIFF".
                    ImageCodecInfo ici = getCodecForstring(type);

                    for (int i = 0; i < bmp.Length; i++)
                    {
                        if (bmp[i] == null)
                            break;
                        // Every page is replaced by a bitonal copy because CCITT Group 4
                        // compression only accepts 1bpp images. Pages after the first null are
                        // left unconverted. The page and its clone are released.
                        Bitmap page = (Bitmap)bmp[i].Clone();
                        bmp[i].Dispose();
                        // Replacing the element in place means the caller's array afterwards holds
                        // the bitonal copies, and those are what doSaveMultiTIFF disposes.
                        bmp[i] = ConvertToBitonal(page);
                        page.Dispose();
                    }

                    // One page needs only the compression parameter. Several pages use the GDI+
                    // multiframe sequence: a first Save with MultiFrame, one SaveAdd per further
                    // page with FrameDimensionPage, then a final SaveAdd with Flush that closes
                    // the file.
                    if (bmp.Length == 1)
                    {
                        EncoderParameters ep = new EncoderParameters(1);
                        Encoder enc1 = Encoder.Compression;
                        EncoderParameter ep1 = new EncoderParameter(enc1, (long)EncoderValue.CompressionCCITT4);
                        ep.Param[0] = ep1;
                        bmp[0].Save(location, ici, ep);
                        bmp[0].Dispose();
                    }
                    else if (bmp.Length > 1)
                    {
                        EncoderParameters ep = new EncoderParameters(2);
                        Encoder enc = Encoder.SaveFlag;
                        Encoder enc1 = Encoder.Compression;
                        EncoderParameter ep1 = new EncoderParameter(enc, (long)EncoderValue.MultiFrame);
                        EncoderParameter ep2 = new EncoderParameter(enc1, (long)EncoderValue.CompressionCCITT4);

                        ep.Param[0] = ep2;
                        ep.Param[1] = ep1;
                        if (File.Exists(location))
                            File.Delete(location);
                        bmp[0].Save(location, ici, ep);

                        for (int i = 1; i < bmp.Length; i++)
                        {
                            // A null element ends the page list, as in the conversion loop above.
                            if (bmp[i] == null)
                                break;
                            ep1 = new EncoderParameter(enc, (long)EncoderValue.FrameDimensionPage);
                            ep2 = new EncoderParameter(enc1, (long)EncoderValue.CompressionCCITT4);
                            ep.Param[0] = ep2;
                            ep.Param[1] = ep1;
                            bmp[0].SaveAdd(bmp[i], ep);
                        }

                        ep1 = new EncoderParameter(enc, (long)EncoderValue.Flush);
                        ep.Param[0] = ep1;
                        bmp[0].SaveAdd(ep);
                        bmp[0].Dispose();
                        bmp = null;
                    }

                    return true;
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message + "  Error in saving as multipage ");
                }
            }

            else
                return false;
        }

        /// <summary>
        /// Gets the codec for image as multipage
        /// </summary>
        /// <param name="type">file type as string</param>
        /// <returns>Codec ImageCodecInfo as per file type</returns>
        private ImageCodecInfo getCodecForstring(string type)
        {
            ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < info.Length; i++)
            {
                string str = type.ToString();
                if (info[i].FormatDescription.Equals(str))
                {
                    return info[i];
                }
            }
            return null;

        }
        /// <summary>
        /// Returns a new 1bpp bitmap of the same size. Input that is not 32bpp ARGB is first drawn
        /// onto a 32bpp ARGB copy with the same resolution, so every pixel is 4 bytes in B, G, R, A
        /// order. 32bpp ARGB input is used as is and is disposed before returning.
        /// </summary>
        public Bitmap ConvertToBitonal(Bitmap original)
        {
            Bitmap source = null;
            if (original.PixelFormat != PixelFormat.Format32bppArgb)
            {
                source = new Bitmap(original.Width, original.Height, PixelFormat.Format32bppArgb);
                source.SetResolution(original.HorizontalResolution, original.VerticalResolution);
                using (Graphics g = Graphics.FromImage(source))
                {
                    g.DrawImageUnscaled(original, 0, 0);
                }
            }
            else
            {
                source = original;
            }

            // Lock source bits for read
            BitmapData sourceData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            // The whole locked buffer, row padding included, is copied out so pixels can be read
            // by byte offset, and the source is unlocked straight away.
            int sourceSize = sourceData.Stride * sourceData.Height;
            byte[] sourceBuffer = new byte[sourceSize];

            Marshal.Copy(sourceData.Scan0, sourceBuffer, 0, sourceSize);
            source.UnlockBits(sourceData);


            // Create destination bitmap
            Bitmap destination = new Bitmap(source.Width, source.Height, PixelFormat.Format1bppIndexed);

            // Lock destination bits for write
            BitmapData destinationData = destination.LockBits(new Rectangle(0, 0, destination.Width, destination.Height),
                ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);

            // sourceSize is reused here as the destination buffer length, stride times height.
            sourceSize = destinationData.Stride * destinationData.Height;
            byte[] destinationBuffer = new byte[sourceSize];

            // Iterate lines
            int sourceIndex = 0;
            int destinationIndex = 0;
            int pixelTotal = 0;
            byte destinationValue = 0;
            // pixelValue is the bit mask for the current pixel inside the output byte. It starts
            // at the most significant bit, so pixel x lands in bit 7 - x % 8.
            int pixelValue = 128;
            int height = source.Height;
            int width = source.Width;
            // A pixel becomes a set (white) bit only when the sum of its blue, green and red bytes
            // is above 500.
            int threshold = 500;

            // Each row restarts at its own stride offset in both buffers, so padding bytes are
            // never read as pixels and one row's output never spills into the next.
            for (int y = 0; y < height; y++)
            {
                sourceIndex = y * sourceData.Stride;
                destinationIndex = y * destinationData.Stride;
                destinationValue = 0;
                pixelValue = 128;

                // Iterate pixels
                for (int x = 0; x < width; x++)
                {
                    // Compute pixel brightness
                    pixelTotal = sourceBuffer[sourceIndex] + sourceBuffer[sourceIndex + 1] + sourceBuffer[sourceIndex + 2];
                    // The fourth byte, alpha, is ignored. For example, B=200, G=180, R=150 sums to
                    // 530 and sets the bit, while 170+170+160 = 500 does not.
                    if (pixelTotal > threshold)
                    {
                        destinationValue += (byte)pixelValue;
                    }
                    // After the eighth pixel the mask reaches 1, so the byte is stored and the
                    // mask resets to 128.
                    if (pixelValue == 1)
                    {
                        destinationBuffer[destinationIndex] = destinationValue;
                        destinationIndex++;
                        destinationValue = 0;
                        pixelValue = 128;
                    }
                    else
                    {
                        pixelValue >>= 1;
                    }
                    sourceIndex += 4;
                }
                // A row whose width is not a multiple of 8 leaves a partly filled byte. For width
                // 10, the bits for pixels 8 and 9 are stored here with the other six bits clear.
                if (pixelValue != 128)
                {
                    destinationBuffer[destinationIndex] = destinationValue;
                }
            }

            // The buffer goes back in one copy before unlocking. The source is disposed
            // afterwards, and it is the caller's bitmap when no conversion copy was made.
            Marshal.Copy(destinationBuffer, 0, destinationData.Scan0, sourceSize);
            destination.UnlockBits(destinationData);
            source.Dispose();
            return destination;

        }
        /// <summary>
        /// Loads an image from a byte copy of the file, and the file is closed once ReadAllBytes
        /// returns. The MemoryStream is left open because GDI+ needs the stream for the image's
        /// lifetime.
        /// </summary>
        public static Image FromFile(string path)
        {
            var bytes = File.ReadAllBytes(path);
            var ms = new MemoryStream(bytes);
            var img = Image.FromStream(ms);
            return img;
        }
        /// <summary>
        /// TIFF counterpart of doSaveMultiPDF: the group's pages are loaded, saved as one Group 4
        /// multipage TIFF in FinalPath, and the index entry is written the same way.
        /// </summary>
        public void doSaveMultiTIFF(ArrayList toPDFConvert, string strCurrentBarCode, string filenameToSave, string filenameIndex, string filenameDTG)
        {
            Image[] toTIFF = new Image[toPDFConvert.Count];
            int count = 0;
            foreach (string file in toPDFConvert)
            {
                toTIFF[count] = FromFile(data.IntermediaPath + file); ;
                count++;
            }
            string newF = data.FinalPath + filenameToSave.Substring(0, filenameToSave.LastIndexOf(".")) + ".tiff";
            logger.Write("Creating TIFF " + newF);
            // The return value is ignored. A save failure surfaces as the exception saveMultipage
            // throws, which leaves this method before the index is written.
            saveMultipage(toTIFF, newF, "TIFF");
            count = 0;
            // After saveMultipage the array holds the bitonal copies, and these are disposed here.
            foreach (Image i in toTIFF)
            {
                i.Dispose();
                toTIFF[count] = null;
                count++;
            }
            string[] allDTGValues = System.IO.File.ReadAllLines(filenameDTG);
            if (allDTGValues.Length >= 0) officeTitle = allDTGValues[0]; else officeTitle = "";
            string[] indexesNameInGenesys = allDTGValues[2].Substring(1, allDTGValues[2].Length - 2).Split(',');
            String toSave = "";
            if (!config.XmlIndex)
            {
                toSave = toSave + allDTGValues[0] + allDTGValues[3] + strCurrentBarCode + allDTGValues[3];
                foreach (string indexName in indexesNameInGenesys)
                {

                    string idx = indexName.Split('=')[1].Trim();
                    toSave = toSave + idx + allDTGValues[3];
                }
                toSave = toSave + config.SharedFinalPath + filenameToSave.Substring(0, filenameToSave.LastIndexOf(".")) + ".tiff" + Environment.NewLine;
            }
            else
            {
                toSave = "";
                char[] delimiter = allDTGValues[3].ToCharArray();
                string tipo_prod = allDTGValues[0].Split(delimiter)[0];
                string tipo_doc = strCurrentBarCode;
                toSave = toSave + "<HEADER>" + Environment.NewLine +
                          "<tipo_prod>" + tipo_prod + "</tipo_prod>" + Environment.NewLine +
                          "<tipo_doc>" + tipo_doc + "</tipo_doc>" + Environment.NewLine;
                foreach (string indexName in indexesNameInGenesys)
                {
                    string idx = indexName.Split('=')[1].Trim();
                    string idxName = indexName.Split('=')[0].Trim();
                    toSave = toSave + "<" + idxName.Replace(' ', '_') + ">" + idx + "</" + idxName.Replace(' ', '_') + ">" + Environment.NewLine;
                }
                toSave += "</HEADER>";

            }
            // Here the text index is appended only when IndexByGroup is off. With it, each group's
            // .txt is overwritten, unlike in doSaveMultiPDF.
            StreamWriter sW = new StreamWriter(data.FinalPath + filenameIndex, !config.XmlIndex && (!config.IndexByGroup));
            sW.Write(toSave);
            sW.Close();
            logger.Write("Saving index to:" + filenameIndex + " with values:" + toSave);
        }
        /// <summary>
        /// Picks the format from FormatConsolidate, ignoring case. Any value other than pdf or tiff
        /// writes neither a file nor an index.
        /// </summary>
        private void doSaveMultiWithIndex(ArrayList toPDFConvert, string strCurrentBarCode, string filenameToSave, string filenameIndex, string filenameDTG)
        {
            if (config.FormatConsolidate.ToLower().Equals("pdf"))
            {
                doSaveMultiPDF(toPDFConvert, strCurrentBarCode, filenameToSave, filenameIndex, filenameDTG);
            }
            else if (config.FormatConsolidate.ToLower().Equals("tiff"))
            {
                doSaveMultiTIFF(toPDFConvert, strCurrentBarCode, filenameToSave, filenameIndex, filenameDTG);
            }
        }
        /// <summary>
        /// Consolidating pass over one batch. Pages are collected into groups that each start at a
        /// barcode page, and each finished group is written as one multipage file plus index
        /// through doSaveMultiWithIndex. Separator pages never enter a group. On success every file
        /// listed in the .fil is deleted from IntermediaPath instead of moved. When the first page
        /// gives no type, the batch goes to ErrorPath as in doNormalIndex.
        /// </summary>
        public bool doMultiIndex(string tmpCurrentFilenameGo)
        {
            //Obtain index per files
            string[] allLines = System.IO.File.ReadAllLines(tmpCurrentFilenameGo);
            string strCurrentBarCode = "";
            string noExtensionFilename = tmpCurrentFilenameGo.Substring(0, tmpCurrentFilenameGo.LastIndexOf("."));

            string[] allDTGValues = System.IO.File.ReadAllLines(noExtensionFilename + ".dtg");
            if (allDTGValues.Length >= 0) officeTitle = allDTGValues[0]; else officeTitle = "";
            if (allDTGValues.Length > 5) toEmail = allDTGValues[5]; else toEmail = "";
            string[] indexesNameInGenesys = allDTGValues[2].Substring(1, allDTGValues[2].Length - 2).Split(',');
            strTitleToEMail = "";
            if (config.ShowAgency)
                strTitleToEMail = (allDTGValues.Length > 4 ? allDTGValues[4] + " - " : "");
            if (config.ShowProcess)
                strTitleToEMail += allDTGValues[0] + " - ";
            if (config.ShowIndex)
            {
                if (config.IndexShowed.Equals(""))
                    strTitleToEMail += allDTGValues[2];
                else
                {
                    string[] indSh = config.IndexShowed.Split(',');
                    foreach (string i in indSh)
                    {
                        strTitleToEMail += indexesNameInGenesys[int.Parse(i)] + " ";
                    }
                }
            }
            //Generate the intices text file per file in filename
            logger.Write("Starting processing batch:" + noExtensionFilename + " - Files:" + (allLines.Length - 2));
            ArrayList sepFilesToDelete = new ArrayList();
            DateTime initTime = DateTime.Now;

            ArrayList toPDFConvert = new ArrayList();
            currentQuantityFilesDeleted = 0;
            currentQuantityFilesProcessed = allLines.Length - 2;
            for (int i = 0; i < allLines.Length - 2; i++) //There are always two lines at the end that needs to be ignored
            {
                logger.Write("Processing - " + i + " - " + allLines[i]);
                string currentBarCode = "";
                if (config.UseSeparator)
                    currentBarCode = getBarcode(data.IntermediaPath + allLines[i], BarcodeReader.CODE128);
                else
                {
                    currentBarCode = i == 0 ? config.DefaultDocumentType : "";
                }
                if (!currentBarCode.Equals(""))
                {
                    logger.Write("Found a barcode:" + currentBarCode);
                    //Do save
                    if (toPDFConvert.Count > 0)
                    {
                        string filenameIdexToUse;
                        // Without IndexByGroup the text index name is the batch's own name with
                        // .txt in FinalPath, so every group appends its line to one file.
                        if (config.XmlIndex)
                            filenameIdexToUse = allLines[i - 1].Substring(0, allLines[i - 1].LastIndexOf('.')) + ".xml";
                        else
                            filenameIdexToUse = config.IndexByGroup ? allLines[i - 1].Substring(0, allLines[i - 1].LastIndexOf('.')) + ".txt" : noExtensionFilename.Substring(noExtensionFilename.LastIndexOf('\\') + 1) + ".txt";
                        //Ya que los indices deben ser los del primer documento se coloca el nombre del documento de abajo no el actual
                        doSaveMultiWithIndex(toPDFConvert, strCurrentBarCode, allLines[i - 1], filenameIdexToUse, noExtensionFilename + ".dtg");

                    }
                    strCurrentBarCode = currentBarCode;
                    /*
                     * Los separadores vienen con la informacion del documento
                     */
                    if (config.UseSeparator)
                    {
                        sepFilesToDelete.Add(data.IntermediaPath + allLines[i]);
                        currentQuantityFilesDeleted++;
                    }
                    if (config.Duplex)
                    {
                        if (config.UseSeparator)
                        {
                            sepFilesToDelete.Add(data.IntermediaPath + allLines[i + 1]);
                            currentQuantityFilesDeleted++;
                            i++;
                        }
                    }
                    // The group restarts empty after a barcode. Without separators the barcode
                    // page itself, page 0, falls through and becomes the group's first page.
                    toPDFConvert = new ArrayList();
                    if (config.UseSeparator)
                        continue; //No se escribe en el txt el que es un separador
                }

                if (strCurrentBarCode.Equals("") && i == 0)
                {
                    strCurrentError = "Barcode not detected on 1st page. Batch:" + noExtensionFilename + ". Move to error path:" + data.ErrorPath;
                    logger.Write("Barcode not detected on 1st page. Batch:" + noExtensionFilename + ". Move to error path:" + data.ErrorPath);
                    moveFiles(noExtensionFilename, data.ErrorPath, false, sepFilesToDelete, config.XmlIndex);
                    return false;
                }
                toPDFConvert.Add(allLines[i]);


            }
            // The last open group is flushed after the loop, named after the last page entry,
            // allLines[Length - 3], which is the line before the two trailing ones.
            if (toPDFConvert.Count > 0)
            {
                string filenameIdexToUse;
                if (config.XmlIndex)
                    filenameIdexToUse = allLines[allLines.Length - 3].Substring(0, allLines[allLines.Length - 3].LastIndexOf('.')) + ".xml";
                else
                    filenameIdexToUse = config.IndexByGroup ? allLines[allLines.Length - 3].Substring(0, allLines[allLines.Length - 3].LastIndexOf('.')) + ".txt" : noExtensionFilename.Substring(noExtensionFilename.LastIndexOf('\\') + 1) + ".txt";
                doSaveMultiWithIndex(toPDFConvert, strCurrentBarCode, allLines[allLines.Length - 3], filenameIdexToUse, noExtensionFilename + ".dtg");

            }
            //Delete all from intermedia path
            foreach (string toDelete in allLines)
            {
                System.IO.File.Delete(data.IntermediaPath + toDelete);
                logger.Write("Deleting " + data.IntermediaPath + toDelete);

            }
            DateTime endTime = DateTime.Now;
            //Log the processing part
            logger.Write("Processed batch:" + noExtensionFilename + " - Files:" + (allLines.Length - 2) + " - Time:" + (endTime - initTime).TotalMilliseconds + " ms");
            return true;
        }
        /// <summary>
        /// Sends one plain-text message from config.FromEmail to config.ToEmail plus the current
        /// batch's toEmail. Both lists are comma-separated, and empty entries are skipped. SMTP
        /// credentials are set only when a password is configured. A failed send is logged and does
        /// not stop batch processing.
        /// </summary>
        public void doSendMail(string subject, string body)
        {
            logger.Write("subject:" + subject + "[" + body + "]");
            MailAddress from = new MailAddress(config.FromEmail, config.FromEmail);
            string strPassword = config.PasswordEmail;
            SmtpClient smtp;
            if (!config.PasswordEmail.Equals(""))
                smtp = new SmtpClient
                {
                    Host = config.HostEmail,
                    Port = config.Port,

                    EnableSsl = config.EnableSSLEmail,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(from.Address, strPassword),
                };
            else
                smtp = new SmtpClient
                {
                    Host = config.HostEmail,
                    Port = config.Port,

                    EnableSsl = config.EnableSSLEmail,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                };
            MailMessage message = new MailMessage();
            message.From = from;
            string[] toMails = config.ToEmail.Split(',');
            foreach (string m in toMails)
            {
                if (!m.Equals(""))
                    message.To.Add(m);
            }
            string[] toEMail = toEmail.Split(',');
            foreach (string m in toEMail)
            {
                if (!m.Equals(""))
                    message.To.Add(m);
            }

            message.Subject = subject;
            message.Body = body;
            try
            {
                smtp.Send(message);
                logger.Write("Sended sucessfully");
            }
            catch (Exception e)
            {
                logger.Write("Exception sending mail:" + e);
            }
        }

        /// <summary>
        /// Polling loop that runs while ___continue stays true. Each pass lists the *.fil files in
        /// IntermediaPath, waits 5 seconds, then indexes each listed batch in turn with
        /// doNormalIndex or doMultiIndex according to config.Consolidate. Any exception ends the
        /// pass, is logged and is followed by a 30-second pause. A .fil still present is picked up
        /// again on a later pass.
        /// </summary>
        public override void run()
        {
            DEBUG.setLoggin(true);
            // The file collector is started only when DebugFiles is set, and stopped after the
            // loop ends.
            BargageCollectorFiles bcf = new BargageCollectorFiles(config.MinutesToDebug, data.IntermediaPath);
            if (config.DebugFiles)
                bcf.start();
            ___continue = true;
            while (___continue)
            {
                try
                {
                    string[] allfoldersWithFil = Directory.GetFiles(data.IntermediaPath, "*.fil");
                    sleep(5000);
                    foreach (string tmpCurrentFilenameGo in allfoldersWithFil)
                    {
                        DateTime time = DateTime.Now;
                        //Make index and copy - move
                        DateTime after;
                        bool result = false;
                        logger.Write("Processing tmpCurrentFilenameGo at " + time.ToString());
                        if (!config.Consolidate)
                        {
                            result = doNormalIndex(tmpCurrentFilenameGo);
                            after = DateTime.Now;
                        }
                        else
                        {
                            result = doMultiIndex(tmpCurrentFilenameGo);
                            after = DateTime.Now;
                        }
                        logger.Write("END Processing File:" + after.ToString() + "DIF[" + (after - time).TotalMilliseconds + " ms]");
                        string fileName = tmpCurrentFilenameGo.Substring(tmpCurrentFilenameGo.LastIndexOf("\\") + 1);
                        if (result)
                        {
                            // The counts come from the shared fields. A .fil of 10 lines gives 8
                            // pages, and with 2 separator pages dropped the mail shows
                            // DIGITALIZADOS 8, PROCESADOS 6, ELIMINADOS 2.
                            string msg = "Procesado correctamente: " + fileName + "[V" + Application.ProductVersion + "]" + "\n---------------------------" + "\nDIGITALIZADOS:" + currentQuantityFilesProcessed.ToString()
                                + "\nPROCESADOS:" + (currentQuantityFilesProcessed - currentQuantityFilesDeleted).ToString() + "\nELIMINADOS:" + currentQuantityFilesDeleted.ToString() + "\n---------------------------"
                                + "\nINICIO: " + time.ToString() + "\nFIN: " + after.ToString()
                                + "\nDURACION: " + (after - time).TotalMilliseconds + " ms" + "\n\n";
                            logger.Write("MSG for batch[" + tmpCurrentFilenameGo + "][" + msg + "]");
                            if (config.ActiveEmail)
                                doSendMail(strTitleToEMail, msg);

                        }
                        else
                        {
                            // The error text is whatever strCurrentError holds. The subject is the
                            // title built for this batch before the failure.
                            string msgE = "ERROR:" + strCurrentError + "\n\n" + "DIGITALIZADOS:" + currentQuantityFilesProcessed.ToString() + "\n";
                            logger.Write("MSG for batch[" + tmpCurrentFilenameGo + "][" + msgE + "]");
                            if (config.ActiveEmail)
                                doSendMail("ERROR: " + strTitleToEMail, msgE);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Write("Error :" + e + " --- Recuperating");
                    sleep(30000);
                }

            }
            if (config.DebugFiles)
                bcf.Stop();
        }
    }


}

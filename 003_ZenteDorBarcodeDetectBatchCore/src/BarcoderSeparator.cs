/*
 * Polls a working folder for .fil page lists and splits each batch of scanned page images into
 * documents at every page where a QR code is read. Each document is written into the final folder
 * as a PDF, or as a CCITT4 multipage TIFF. run drives the loop and calls doMultiIndex for each
 * list. doMultiIndex reads the list and its .dtg companion, finds separators through getBarcode,
 * and hands each group of pages to doSaveMultiWithIndex, which picks doSaveMultiPDF or
 * doSaveMultiTIFF. doMultiIndex leaves the mail subject, the mail flag and the page counters in
 * instance fields, and run reads them right after it returns to build the report for doSendMail,
 * so those calls must stay in that order on one instance.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using BarcodeLib.BarcodeReader;
using ZenteDor.General.Core;
using ZenteDor.General.Core.Threading;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ZenteDor.Barcode.DetectBatch.Core{
    
    public class BarcoderSeparator : Barcoder{
        /// <summary>
        /// Pages listed in the last batch, which is every line of the .fil list except the last
        /// two. doMultiIndex resets it, and run reads it for the report.
        /// </summary>
        int currentQuantityFilesProcessed=0;
        /// <summary>
        /// Pages dropped from the last batch as separators, including duplex back pages. run
        /// reports the kept pages as the previous counter minus this one.
        /// </summary>
        int currentQuantityFilesDeleted =0;
        string officeTitle;
        /// <summary>
        /// Subject of the report mail. Only doMultiIndex sets it, copying it from officeTitle.
        /// </summary>
        string strTitleToEMail;
        bool flagSendMail;
                
        public BarcoderSeparator(string name,
                                 ProcessorData data,
                                 Config config):base(name,data,config){}
           
        /// <summary>
        /// Checks whether the full path is in the list, using an exact, case-sensitive string
        /// match. An empty list gives false. foreach casts each element to string, so a non-string
        /// element throws InvalidCastException.
        /// </summary>
        public bool isSeparator(ArrayList separators, string filename){
            foreach (string separator in separators){
                if (separator.Equals(filename)){
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the listed pages of one batch from data.IntermediaPath to pathDestination, or
        /// deletes them when they are separators. It then handles the batch's control files
        /// according to correctIndexation.
        /// </summary>
        public void moveFiles(string filename,string pathDestination,bool correctIndexation,ArrayList toDeleteSeparator,bool isXMLIndex){
            // filename carries no extension, so the page list is filename + ".fil". As in
            // doMultiIndex, the last two lines of the list are not treated as pages.
            string [] pathfiles=System.IO.File.ReadAllLines(filename+".fil");
            for (int i=0;i<pathfiles.Length-2;i++){
                string current=pathfiles[i];
                // Keeps only the text after the last backslash: "batch\\p001.tif" gives
                // "p001.tif". With no backslash, LastIndexOf returns -1, so the whole entry is
                // kept.
                string currentFile=current.Substring(current.LastIndexOf("\\")+1);
                // When indexation succeeded, a page whose full intermediate path is in
                // toDeleteSeparator is deleted instead of moved.
                if (correctIndexation&&isSeparator(toDeleteSeparator,data.IntermediaPath+current)){
                    File.Delete(data.IntermediaPath+current);    
                }else{
                    // pathDestination is concatenated directly, so it must end with a path
                    // separator. File.Move throws when the target exists, so a file already there
                    // is first renamed with a GUID suffix.
                    if (File.Exists(pathDestination+currentFile))
                    {
                        File.Move(pathDestination + currentFile, pathDestination + currentFile + "." + Guid.NewGuid().ToString());
                    }
                    File.Move(data.IntermediaPath+current,pathDestination+currentFile);
                }                
            }

            // On success, the .txt index is moved unless the index is XML, and the .fil and .dtg
            // files are deleted. Otherwise both control files are moved alongside the pages, with
            // the same GUID renaming on a clash.
            if (correctIndexation){
                if (!isXMLIndex)
                {
                    string onlyFilename = filename.Substring(filename.LastIndexOf("\\") + 1);
                    if (File.Exists(pathDestination + onlyFilename + ".txt"))
                    {
                        File.Move(pathDestination + onlyFilename + ".txt", pathDestination + onlyFilename + ".txt." + Guid.NewGuid());
                    }
                    File.Move(filename + ".txt", pathDestination + onlyFilename + ".txt");
                }
                File.Delete(filename+ ".fil");
                File.Delete(filename + ".dtg");
            }
            else{
                string onlyFilename = filename.Substring(filename.LastIndexOf("\\") + 1);
                if (File.Exists(pathDestination + onlyFilename + ".dtg"))
                {
                    File.Move(pathDestination + onlyFilename + ".dtg", pathDestination + onlyFilename + ".dtg." + Guid.NewGuid());
                }
                File.Move(filename + ".dtg", pathDestination + onlyFilename + ".dtg");
                if (File.Exists(pathDestination + onlyFilename + ".fil"))
                {
                    File.Move(pathDestination + onlyFilename + ".fil", pathDestination + onlyFilename + ".fil." + Guid.NewGuid());
                }
                File.Move(filename + ".fil", pathDestination + onlyFilename + ".fil");
            }            
        }
        
        /* Optimization for faster barcode detection. 
         * If maximal one barcode per page is expected, setting maxOneBarcodePerPage might speed up the detection.
         */
              

        public string getBarcode(string filename,int barcodeType){
            string strCode="";      
            OptimizeSetting optimizeSetting = new OptimizeSetting();
            optimizeSetting.setMaxOneBarcodePerPage(true);
            // Loading through FromFile reads the file into memory, so the page file is not held
            // open while it is decoded.
            Bitmap image = (Bitmap)FromFile(filename);
            
            // Any failure in the reader is swallowed and leaves strCode empty. The image is still
            // disposed after the try, because the catch does not rethrow.
            try{
                string[] strCodes = BarcodeReader.read(image, barcodeType);
                if (strCodes != null && strCodes.Length > 0){
                    strCode = strCodes[0];
                    logger.Write("Getting a code:" + strCode);
                }
            }
            catch (Exception) { }
            image.Dispose();
            image = null;
            // A QR code is returned exactly as read, with no check against the configured types.
            if (barcodeType == BarcodeReader.QRCODE)
                return strCode;
            
            else{
                if (!strCode.Equals("")){
                    // For other types, the code is matched against config.ValidTypes ignoring the
                    // first character of both, and the configured entry is returned. A read of
                    // "X123" matches an entry "A123" and returns "A123". No match, or no read,
                    // gives an empty string.
                    foreach (string current in config.ValidTypes){
                        if (strCode.Substring(1).Equals(current.Substring(1))){
                            strCode = current;
                            return strCode;
                        }
                    }
                }
                return "";
            }
        }

        public bool doCreatePDF(ArrayList files,string filename){
            return true;
        }


        /// <summary>
        /// Builds one PDF page per listed image and saves the document to data.FinalPath +
        /// filenameToSave, overwriting nothing else.
        /// </summary>
        public void doSaveMultiPDF(ArrayList toPDFConvert,string strCurrentBarCode,string filenameToSave,string filenameIndex,string filenameDTG){
            PdfDocument pdfDocument = new PdfDocument();
            string filepath;

            foreach (string current in toPDFConvert){
                PdfPage pdfPage = pdfDocument.AddPage();
                XGraphics xgraphics = XGraphics.FromPdfPage(pdfPage);
                XImage xImage;
                try{
                    // Entries in the list are relative to data.IntermediaPath.
                    xImage = XImage.FromFile(data.IntermediaPath + current);
                }
                catch (InvalidOperationException){
                    // A page PDFsharp cannot import (TIFF) is handed to it as PNG.
                    MemoryStream png = new MemoryStream();
                    using (Image tiff = FromFile(data.IntermediaPath + current))
                        tiff.Save(png, ImageFormat.Png);
                    xImage = XImage.FromStream(png);
                }
                
                // config.IndexShowed holds a rotation angle in degrees, and an empty value skips
                // rotation. Text that does not parse leaves the angle at 0. The pivot is the image
                // centre, so a 612 by 792 point image turns around (306, 396).
                if (!config.IndexShowed.Equals("")){
                    try{
                        double doubleAngle;
                        double.TryParse(config.IndexShowed, out doubleAngle); 
                        xgraphics.RotateAtTransform(doubleAngle,new XPoint(xImage.PointWidth/2,xImage.PointHeight/2));                        
                    }
                    catch (Exception){
                        logger.Write("Error decodifying rotateAngle on parameter IndexShowed");
                    }
                }
                
                // Each page takes its image's size in points, so the image drawn at the origin
                // covers the page exactly.
                pdfPage.Width = xImage.PointWidth;
                pdfPage.Height = xImage.PointHeight;
                
                xgraphics.DrawImage(xImage, 0, 0);                
                // Each image is released as soon as it is drawn. The document is only written to
                // disk by the Save after the loop.
                xImage.Dispose();
                pdfPage.Close();                
            }
            filepath = data.FinalPath + filenameToSave;
            logger.Write("Creating PDF " + filepath);

            pdfDocument.Save(filepath);         
            pdfDocument.Close();
            pdfDocument.Dispose();            
        }

        /// <summary>
        /// Save multipage tiff.
        /// saveMultipage
        /// </summary>
        /// <param name="bmp">Image[]</param>
        /// <param name="location">String Path</param>
        /// <param name="type">string TIFF</param>
        /// <returns></returns>
        public bool saveMultipage(Image[] bmp, string location, string type){
            // A null array returns false and writes nothing. An empty array returns true, also
            // without writing.
            if (bmp != null){
                
                try{
                    // The type string must match an encoder's FormatDescription, and an unknown
                    // type gives a null codec.
                    ImageCodecInfo imageCodec = getCodecForstring(type);
                    for (int i = 0; i < bmp.Length; i++){
                        // Conversion stops at the first null entry, and entries after it are left
                        // as passed.
                        if (bmp[i] == null)
                            break;                        
                        // A clone is converted so the bitmap produced by FromFile is replaced by a
                        // 1-bit copy. CCITT4 compression needs bilevel images. Both are released.
                        Bitmap page = (Bitmap) bmp[i].Clone();
                        bmp[i].Dispose();
                        bmp[i] = ConvertToBitonal(page);
                        page.Dispose();
                    }
                    // A single page is written with one Save, with CCITT4 compression as its only
                    // parameter.
                    if (bmp.Length == 1){
                        EncoderParameters encoderParams = new EncoderParameters(1);
                        
                        Encoder encoderCompomression = Encoder.Compression;
                        EncoderParameter compressionParameter = new EncoderParameter(
                            encoderCompomression, (long) EncoderValue.CompressionCCITT4);
                        encoderParams.Param[0] = compressionParameter;
                        bmp[0].Save(location, imageCodec, encoderParams);
                        bmp[0].Dispose();
                    }
                    else if(bmp.Length > 1){
                        // Several pages are written in a fixed sequence on bmp[0]. The first frame
                        // is saved with MultiFrame, each later frame is appended with
                        // FrameDimensionPage, and a final Flush closes the file.
                        EncoderParameters encodeParams = new EncoderParameters(2);

                        Encoder encoder = Encoder.SaveFlag;
                        Encoder encoderCompomression = Encoder.Compression;
                        EncoderParameter paramter = new EncoderParameter(encoder, (long) EncoderValue.MultiFrame);
                        EncoderParameter compressionParameter = new EncoderParameter(
                        encoderCompomression,
                        (long)EncoderValue.CompressionCCITT4);
                        encodeParams.Param[0] = compressionParameter;
                        encodeParams.Param[1] = paramter;

                        // Any file already at location is removed before the first frame is
                        // written.
                        File.Delete(location);
                        bmp[0].Save(location, imageCodec, encodeParams);
                        for (int i = 1; i < bmp.Length; i++){
                            // Appending stops at the first null entry.
                            if (bmp[i] == null)
                                break;
                            paramter = new EncoderParameter(encoder, (long)EncoderValue.FrameDimensionPage);
                            compressionParameter = new EncoderParameter(
                                encoderCompomression,
                                (long)EncoderValue.CompressionCCITT4);
                            encodeParams.Param[0] = compressionParameter;
                            encodeParams.Param[1] = paramter;
                            bmp[0].SaveAdd(bmp[i], encodeParams);
                        }
                        // After Flush, bmp[0] is released. The converted pages in the other slots
                        // stay in the caller's array, which the caller disposes; setting bmp to
                        // null only clears this local reference.
                        paramter = new EncoderParameter(encoder, (long)EncoderValue.Flush);
                        encodeParams.Param[0] = paramter;                
                        bmp[0].SaveAdd(encodeParams);
                        bmp[0].Dispose();
                        bmp = null;
                    }                    
                    return true;
                }
                catch (Exception e){
                    // Any failure is rethrown as a plain Exception whose message is the original
                    // message followed by a fixed suffix.
                    throw new Exception(e.Message + "  Error in saving as multipage ");
                }
            }
            return false;
        }

        /// <summary>
        /// Get Codec for specified string.
        /// getCodecForstring
        /// </summary>
        /// <param name="type">Image Type to save.</param>
        /// <returns>ImageCodecInfo</returns>
        private ImageCodecInfo getCodecForstring(string type){
            // Searches the installed GDI+ encoders in order and returns the first whose
            // FormatDescription equals type exactly, for example "TIFF".
            ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < info.Length; i++){
                string format = type.ToString();
                if (info[i].FormatDescription.Equals(format)){
                    return info[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Convert a format bitmap to 1bit format or bitone format.
        /// ConvertToBitonal
        /// </summary>
        /// <param name="original">Image</param>
        /// <returns>Image</returns>
        public Bitmap ConvertToBitonal(Bitmap original){
            // Turns any bitmap into a 1-bit indexed bitmap by thresholding each pixel's
            // brightness. The returned bitmap is new and is owned by the caller.
            Bitmap source = null;
            // Input in any other format is redrawn into a 32bppArgb copy at the same resolution,
            // so the loop can read 4 bytes per pixel. Input already in 32bppArgb is used directly,
            // so the Dispose at the end releases the caller's bitmap as well.
            if (original.PixelFormat != PixelFormat.Format32bppArgb){
                source = new Bitmap(original.Width, original.Height, PixelFormat.Format32bppArgb);
                source.SetResolution(original.HorizontalResolution, original.VerticalResolution);
                using (Graphics g = Graphics.FromImage(source)){
                    g.DrawImageUnscaled(original, 0, 0);
                }
            }
            else{
                source = original;
            }
            BitmapData sourceData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height),
                                          ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // Stride includes row padding, so each row starts at y * Stride and not at y * width *
            // 4.
            int byteCount = sourceData.Stride * sourceData.Height;
            byte[] sourceBuffer = new byte[byteCount];
            Marshal.Copy(sourceData.Scan0, sourceBuffer, 0, byteCount);
            source.UnlockBits(sourceData);
            Bitmap destination = new Bitmap(source.Width, source.Height, PixelFormat.Format1bppIndexed);
            BitmapData destinationData = destination.LockBits(new Rectangle(0, 0, destination.Width, destination.Height),
                                          ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
            byteCount = destinationData.Stride * destinationData.Height;
            byte[] destinationBuffer = new byte[byteCount];
            int sourceIndex = 0;
            int destinationIndex = 0;
            int pixelTotal = 0;
            byte destinationValue = 0;
            // pixelValue is the bit mask for the current pixel within its output byte. It starts
            // at the most significant bit (128) and shifts right by one per pixel.
            int pixelValue = 128;
            int height = source.Height;
            int width = source.Width;
            int threshold = 500;
            for (int y = 0; y < height; y++){
                sourceIndex = y * sourceData.Stride;
                destinationIndex = y * destinationData.Stride;
                destinationValue = 0;
                pixelValue = 128;
                for (int x = 0; x < width; x++){
                    // This sums bytes 0 to 2 (blue, green, red) of each 4-byte pixel, giving at
                    // most 765. Anything above 500 becomes a set bit. For example, 200+200+200=600
                    // is set, and 150+150+150=450 stays clear.
                    pixelTotal = sourceBuffer[sourceIndex] + sourceBuffer[sourceIndex + 1] + sourceBuffer[sourceIndex + 2];
                    if (pixelTotal > threshold){
                        // A set bit selects palette index 1, which is white in the default 1bpp
                        // palette. Bright pixels therefore stay white and dark ones become black.
                        destinationValue += (byte)pixelValue;
                    }
                    // After the eighth pixel, when the mask is 1, the byte is stored and a new one
                    // begins.
                    if (pixelValue == 1){
                        destinationBuffer[destinationIndex] = destinationValue;
                        destinationIndex++;
                        destinationValue = 0;
                        pixelValue = 128;
                    }
                    else{
                        pixelValue >>= 1;
                    }
                    sourceIndex += 4;
                }
                // A row whose width is not a multiple of 8 stores its partial byte. With a width
                // of 10, pixels 0 to 7 fill byte 0, and pixels 8 and 9 use bits 128 and 64 of byte
                // 1, with the remaining bits left at zero.
                if (pixelValue != 128){
                    destinationBuffer[destinationIndex] = destinationValue;
                }
            }
            Marshal.Copy(destinationBuffer, 0, destinationData.Scan0, byteCount);
            destination.UnlockBits(destinationData);
            source.Dispose();
            return destination;
        }

        /// <summary>
        /// Reads the whole file into memory and decodes the image from a MemoryStream, so the file
        /// on disk is closed once read and can be moved or deleted while the image lives. The
        /// stream is not disposed here, because GDI+ needs it for the image's lifetime.
        /// </summary>
        public static Image FromFile(string path){
            byte[] bytes = File.ReadAllBytes(path);
            MemoryStream ms = new MemoryStream(bytes);
            Image returnImage = Image.FromStream(ms);
            return returnImage;
        }

        public void doSaveMultiTIFF(ArrayList toPDFConvert, string strCurrentBarCode, string filenameToSave, string filenameIndex, string filenameDTG){
            PdfDocument pdfDocument = new PdfDocument();
            // Each listed page is loaded into memory. saveMultipage then replaces the array
            // entries with their 1-bit copies, so the dispose loop below releases those copies.
            Image[] images=new Image[toPDFConvert.Count];
            int i = 0;
            foreach (string current in toPDFConvert){
                images[i] = FromFile(data.IntermediaPath + current);
                i++;
            }
            // The extension of filenameToSave is replaced, so "code-123.pdf" becomes
            // data.FinalPath + "code-123.tiff". A name with no dot makes Substring throw.
            String filepath = data.FinalPath + filenameToSave.Substring(0,filenameToSave.LastIndexOf("."))+".tiff";
            logger.Write("Creating TIFF " + filepath);            
            saveMultipage(images, filepath, "TIFF");

            i = 0;
            foreach (Image current in images){
                current.Dispose();
                images[i] = null;
                i++;
            }
            // Reads the same .dtg file doMultiIndex passed in, setting officeTitle and
            // flagSendMail to the values already set. strTitleToEMail is not changed.
            string [] dataBatch=System.IO.File.ReadAllLines(filenameDTG);
            if (dataBatch.Length>=0)
                officeTitle = dataBatch[0];
            else
                officeTitle="";
            flagSendMail = dataBatch[1].ToUpper().Equals("TRUE");            
        }

        private void doSaveMultiWithIndex(ArrayList toPDFConvert, string strCurrentBarCode, string filenameToSave, string filenameIndex,string filenameDTG){
            // Picks the writer from config.FormatConsolidate, ignoring case. Any other value
            // writes nothing for the group, but its pages are still deleted afterwards by
            // doMultiIndex.
            switch (config.FormatConsolidate.ToLower()){
                case "pdf":
                    doSaveMultiPDF(toPDFConvert, strCurrentBarCode, filenameToSave, filenameIndex, filenameDTG);
                    break;
                case "tiff":
                    doSaveMultiTIFF(toPDFConvert, strCurrentBarCode, filenameToSave, filenameIndex, filenameDTG);
                    break;
            }
        }

        public bool doMultiIndex(string tmpCurrentFilenameGo){
            // The argument is the path of the .fil list. Its entries are page paths relative to
            // data.IntermediaPath, and its final two lines are not pages.
            string [] pathfiles=System.IO.File.ReadAllLines(tmpCurrentFilenameGo);
            string strCurrentBarCode ="";            
            // Strips the extension to get the base name that the .dtg file shares.
            string filename=tmpCurrentFilenameGo.Substring(0,tmpCurrentFilenameGo.LastIndexOf("."));
            
            // In the .dtg file, line 0 holds the office title, the mail subject, and line 1 holds
            // the mail flag, which is true only when the line reads "TRUE" in any letter case. A
            // .dtg file with fewer than two lines throws here.
            string[] dataBatch = System.IO.File.ReadAllLines(filename + ".dtg");
            if (dataBatch.Length>=0)
                officeTitle = dataBatch[0];
            else
                officeTitle="";
            strTitleToEMail = officeTitle;
            flagSendMail = dataBatch[1].ToUpper().Equals("TRUE");
            logger.Write("Starting processing batch:" + filename + " - Files:" + (pathfiles.Length-2));
            
            ArrayList filesLocal = new ArrayList();
            DateTime start = DateTime.Now;            
            ArrayList toDeleteSeparator = new ArrayList();
            // Both counters are reset for this batch, and run reads them right after this method
            // returns.
            currentQuantityFilesDeleted = 0;
            currentQuantityFilesProcessed = pathfiles.Length - 2;
            for (int i = 0; i < pathfiles.Length - 2; i++){
                logger.Write("Processing - " + i + " - " + pathfiles[i]);
                // QRCODE returns the raw code without checking it against config.ValidTypes. Any
                // non-empty read counts as a separator.
                string strCode=getBarcode(data.IntermediaPath+pathfiles[i],BarcodeReader.QRCODE);                
                if (!strCode.Equals("")){
                    logger.Write("Found a barcode:" + strCode);
                    // When a code is found, the pages gathered so far become one document. The
                    // file name uses the code of the separator before them (none before the first)
                    // plus a timestamp down to the millisecond, so two documents closed within one
                    // second still get distinct names.
                    if(filesLocal.Count>0)
                        doSaveMultiWithIndex(filesLocal,strCurrentBarCode,
                            strCurrentBarCode+"-"+DateTime.Now.ToString("yyyyMMddHHmmssfff")+".pdf","Separator",filename+".dtg");
                    strCurrentBarCode = strCode;
                    // With UseSeparator set, the separator page is dropped and counted. Without
                    // it, the check below adds the separator page as the first page of the next
                    // document.
                    if (config.UseSeparator){
                        toDeleteSeparator.Add(data.IntermediaPath + pathfiles[i]);
                        currentQuantityFilesDeleted++;
                    }
                    // In duplex mode, the following page is also counted as dropped and skipped by
                    // advancing i, whether or not UseSeparator is set.
                    if (config.Duplex){
                        toDeleteSeparator.Add(data.IntermediaPath + pathfiles[i + 1]);
                        currentQuantityFilesDeleted++;
                        i++;                    
                    }
                    filesLocal = new ArrayList();
                }
                if (strCode.Equals("") || !config.UseSeparator){
                    filesLocal.Add(pathfiles[i]);
                }
            }
            
            // The pages after the last separator form the final document, or the whole batch when
            // no code was read. With no code, strCurrentBarCode is empty, so the name starts with
            // "-" followed by the timestamp.
            if(filesLocal.Count>0)
                doSaveMultiWithIndex(filesLocal,strCurrentBarCode,strCurrentBarCode + "-" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".pdf","separator",
                    filename+".dtg");
                
            // Every line of the list, including the two not processed as pages, is joined to
            // data.IntermediaPath and deleted, whether the page was saved or dropped. The .fil and
            // .dtg files themselves are left in place.
            foreach (string current in pathfiles){
                File.Delete(data.IntermediaPath+current);
                logger.Write("Deleting " + data.IntermediaPath + current);
            }
            DateTime end = DateTime.Now;
            logger.Write("Processed batch:" + filename + " - Files:" + (pathfiles.Length - 2) + " - Time:" + (end - start).TotalMilliseconds + " ms");
            // Returns true whenever it finishes, and any failure reaches run as an exception.
            return true;
        }

        public void doSendMail(string subject, string body){
            // The sender address also serves as its display name.
            MailAddress from = new MailAddress(config.FromEmail, config.FromEmail);
                                
            String passwordEmail = config.PasswordEmail;
            SmtpClient client = null;

            // A non-empty password adds credentials made of the sender address and that password.
            // An empty password sends with no credentials at all, since default credentials are
            // switched off in both cases.
            if (!config.PasswordEmail.Equals(""))
                client = new SmtpClient(){
                    Host = config.HostEmail,
                    Port = config.Port,
                    EnableSsl = config.EnableSSLEmail,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(from.Address, passwordEmail)
                };
            else
                client = new SmtpClient(){
                    Host = config.HostEmail,
                    Port = config.Port,
                    EnableSsl = config.EnableSSLEmail,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false
                };
            // config.ToEmail is a comma-separated list, and each address gets its own message,
            // sent in order and disposed after sending. A failing send throws and skips the
            // remaining addresses.
            string[] listTo = config.ToEmail.Split(',');
            foreach (string current in listTo){
                MailAddress to = new MailAddress(current, current);
                MailMessage message = new MailMessage(from, to) { Subject = subject, Body = body };
                using (MailMessage mail = message){
                    client.Send(mail);
                }
            }            
        }

        public override void run(){
            
            DEBUG.setLoggin(true);
            // The loop keeps running until ___continue is cleared.
            ___continue = true;
            while (___continue){
                try{
                    // The list of .fil files is taken before the pause, so files that appear
                    // during the pause wait for the next pass.
                    string [] listFilesGo=Directory.GetFiles(data.IntermediaPath,"*.fil");
                    sleep(5000);
                    foreach (string current in listFilesGo){
                        DateTime start=DateTime.Now;
                        DateTime end;                        
                        bool flagCorrect=false;

                        logger.Write("Processing tmpCurrentFilenameGo at " + start.ToString());
                        // doMultiIndex sets the counters, the mail subject and the mail flag that
                        // the report below reads.
                        flagCorrect = doMultiIndex(current);
                        end = DateTime.Now;
                        logger.Write("END Processing File:"+end.ToString()+"DIF[" + (end - start).TotalMilliseconds + " ms]");
                        string filename = current.Substring(current.LastIndexOf("\\") + 1);
                        if (flagCorrect){
                            // In the report, DIGITALIZADOS is the listed page count, PROCESADOS
                            // the pages kept and SEPARADORES the dropped pages. With 10 pages and
                            // 2 duplex separators, 4 pages are dropped and 6 are kept.
                            string body = "Procesado correctamente: " + filename + "[V" + System.Windows.Forms.Application.ProductVersion + "]" + 
                                "\n" +
                               "---------------------------" + "\n" +
                               "DIGITALIZADOS:"+currentQuantityFilesProcessed+"\n"+
                               "PROCESADOS:"+(currentQuantityFilesProcessed-currentQuantityFilesDeleted) +"\n"+
                               "SEPARADORES:"+currentQuantityFilesDeleted+"\n"+
                               "---------------------------"+ "\n"+
                               "INICIO: " + start.ToString() + "\n" +
                               "FIN: " + end.ToString() + "\n" +
                               "DURACION: " + (end - start).TotalMilliseconds + " ms" + "\n\n";                               
                            logger.Write("MSG for batch[" + current + "][" + body + "]");
                            // A success mail needs both config.ActiveEmail and the .dtg flag,
                            // while the other branch needs only config.ActiveEmail.
                            if (config.ActiveEmail && flagSendMail)
                                doSendMail(strTitleToEMail, body);
                        }
                        else{
                            string body = "DIGITALIZADOS:" + currentQuantityFilesProcessed + "\n";                                                           
                            logger.Write("MSG for batch[" + current + "][" + body + "]");
                            if (config.ActiveEmail)
                                doSendMail(strTitleToEMail, body);
                        }
                    }                    
                }
                catch (Exception e){
                    // An exception in any batch ends the whole pass. It is logged, the loop pauses
                    // with sleep(30000), and the folder is listed again, so the remaining .fil
                    // files of that pass are picked up on the next one.
                    logger.Write("Error :" + e + " --- Recuperating");
                    sleep(30000);
                }                
            }
        }
    }
}

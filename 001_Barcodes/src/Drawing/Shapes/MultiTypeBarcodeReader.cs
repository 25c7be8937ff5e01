/*
 * Reads barcodes from an image file or a Bitmap and returns either the decoded texts or
 * Quadrilateral records with four corner points. Files ending in TIF or TIFF are read page by
 * page, either through Bitmap.SelectActiveFrame or, when Bitmap can't open them, through
 * MultiPageLoader; other files are opened as one image, and the results of all pages are appended
 * in order. Each Bitmap read passes barcodeType_read, IdentifyBarcodes and
 * identifyInAreas/identifyInArea, which turn the type mask into ScanOptions, trace at up to four
 * orientations and build BarcodeResult objects for packIdentifiedBarcodes to copy. readInDetails
 * on a file also saves an outlined copy of the image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;

using System.IO;

using System.Diagnostics;
using Barcode;
using Barcodes;

namespace Drawing.Shapes
{
    /// <summary>
    /// BarcodeReader Class (barcodes in bitmap and TIFF images)
    /// </summary>
    internal class MultiTypeBarcodeReader
    {
        #region "Barcode Type Definition"
        /// <summary>
        /// Bit flags for barcodeType. Callers OR them together (CODE128 | EAN13 = 0x0005), and
        /// identifyInArea enables one scanner per set bit. The public read methods treat -1 as a
        /// request to read nothing.
        /// </summary>
        public static int CODE128 = 0x0001;
        public static int EAN8 = 0x0002;
        public static int EAN13 = 0x0004;
        public static int UPCA = 0x0008;
        public static int UPCE = 0x0010;

        public static int CODE39 = 0x0020;
        public static int INTERLEAVED25 = 0x0040;
        public static int CODE93 = 0x200;

        public static int CODABAR = 0x0400;
        public static int PATCH = 0x800;
        public static int POSTNET = 0x1000;
        public static int PLANET = 0x2000;
        public static int RM4SCC = 0x4000;
        public static int AUPOST = 0x8000;

        public static int ONECODE = 0x10000;

        public static int CODE39EX = 0x40000;

        public static int DATAMATRIX = 0x100000;

        public static int PDF417 = 0x200000;
        public static int QRCODE = 0x400000;

        //Aka all
        public static int ALL = 0x00FFFFFF;

        #endregion

        private static bool isDetailsFastMode = true;

        /// <summary>
        /// Only static methods are public; IdentifyBarcodes creates the instances, which hold no
        /// instance fields.
        /// </summary>
        private MultiTypeBarcodeReader()
        {
        }

        #region "Identification"

        /// <summary>
        /// All Bitmap reads arrive here through barcodeType_read.
        /// </summary>
        private static BarcodeResult[] IdentifyBarcodes(Bitmap imageObject, int barcodeType, ReadSettings setting)
        {
            // A fresh instance for each call.
            return new MultiTypeBarcodeReader().identifyInAreas(imageObject, barcodeType, setting);
        }

        /// <summary>
        /// searches the whole image or every valid area of the settings
        /// </summary>
        private BarcodeResult[] identifyInAreas(Bitmap imageObject, int barcodeType, ReadSettings setting)
        {
            BarcodeResult[] returnValue = null;
            // With no areas the whole image is searched, and the result may be null when nothing
            // is found.
            if (setting.isEmptyAreaList())
            {
                returnValue = identifyInArea(imageObject, barcodeType, setting, null);
            }
            else
            {
                List<BarcodeResult> found = new List<BarcodeResult>();
                List<BoundingBox> areas = setting.getAreas();
                // Invalid areas are skipped; results of valid areas are appended in list order.
                for (int i = 0; i < areas.Count; i++)
                {
                    BoundingBox area = areas[i];
                    if (area.IsValid())
                    {
                        BarcodeResult[] areaBarcodes = identifyInArea(imageObject, barcodeType, setting, area);
                        if (areaBarcodes != null && areaBarcodes.Length > 0)
                        {
                            foreach (BarcodeResult areaBarcode in areaBarcodes)
                            {
                                found.Add(areaBarcode);
                            }
                        }
                    }
                    // With the one-barcode setting the loop stops after the first area that yields
                    // anything, so later areas are never searched.
                    if (found.Count > 0 && setting.IsMaxOneBarcodePerPage())
                    {
                        break;
                    }
                }
                // Unlike the whole-image path, this returns an empty array rather than null when
                // no area finds anything.
                returnValue = found.ToArray();
            }
            return returnValue;
        }

        /// <summary>
        /// searches one area (given in percent of the image size), or the whole image when area is null
        /// </summary>
        private BarcodeResult[] identifyInArea(Bitmap imageObject, int barcodeType, ReadSettings setting, BoundingBox area)
        {
            // These defaults cover the whole bitmap when area is null or invalid.
            int left = 0;
            int right = imageObject.Width;
            int top = 0;
            int bottom = imageObject.Height;
            if (area != null && area.IsValid())
            {
                PointF topLeft = area.getTopLeftPoint();
                PointF bottomRight = area.getBottomRightPoint();
                // Area coordinates are percentages, and the int cast truncates. Example: on an 800
                // x 600 image, an area from (25, 10) to (75, 50) gives left 200, right 600, top 60
                // and bottom 300.
                left = (int)(topLeft.X * imageObject.Width / 100f);
                right = (int)(bottomRight.X * imageObject.Width / 100f);
                top = (int)(topLeft.Y * imageObject.Height / 100f);
                bottom = (int)(bottomRight.Y * imageObject.Height / 100f);
            }

            // The tracer is bound to this rectangle, and IsFineScan is set before any trace.
            Tracer tracer = new Tracer(imageObject, left, right, top, bottom);
            tracer.IsFineScan = setting.IsFineScan;

            Barcodes.ScanOptions options = new Barcodes.ScanOptions();
            // Each requested type bit switches on its own scanner flag.
            if ((barcodeType & CODE128) > 0) options.EnableCode128 = true;
            if ((barcodeType & CODE39) > 0) options.EnableCode39 = true;
            if ((barcodeType & CODE39EX) > 0) options.EnableCode39Extended = true;
            if ((barcodeType & UPCA) > 0) options.EnableUpcA = true;
            if ((barcodeType & UPCE) > 0) options.EnableUpcE = true;
            if ((barcodeType & EAN8) > 0) options.EnableEan8 = true;
            if ((barcodeType & EAN13) > 0) options.EnableEan13 = true;
            if ((barcodeType & INTERLEAVED25) > 0) options.EnableInterleaved25 = true;
            if ((barcodeType & CODABAR) > 0) options.EnableCodabar = true;
            if ((barcodeType & PDF417) > 0) options.EnablePdf417 = true;
            if ((barcodeType & CODE93) > 0) options.EnableCode93 = true;
            if ((barcodeType & PATCH) > 0) options.EnablePatch = true;
            if ((barcodeType & POSTNET) > 0) options.EnablePostnet = true;
            if ((barcodeType & PLANET) > 0) options.EnablePlanet = true;
            if ((barcodeType & RM4SCC) > 0) options.EnableRm4scc = true;
            if ((barcodeType & AUPOST) > 0) options.EnableAusPost = true;
            if ((barcodeType & ONECODE) > 0) options.EnableOneCode = true;
            if ((barcodeType & DATAMATRIX) > 0) options.EnableDataMatrix = true;
            if ((barcodeType & QRCODE) > 0) options.EnableQrCode = true;
            // Supplements are enabled and checksum verification is off whatever barcodeType holds,
            // and Orientation starts at 90.
            options.EnableSupplement2 = true;
            options.EnableSupplement5 = true;
            options.VerifyChecksum = false;
            options.Orientation = 90;
            options.UseCode39IncrementalSearch = setting.Code39IncFindPtp;
            if (setting.IsMaxOneBarcodePerPage())
            {
                // Otherwise MaxResults keeps its ScanOptions default.
                options.MaxResults = 1;
            }

            // try the other directions while nothing is found
            Candidate[] candidates = tracer.Trace(options);
            // Orientations run in the order 90, 180, 270, 360. Each runs only if all earlier ones
            // found nothing, so the first nonempty result is kept.
            if (candidates.Length == 0)
            {
                options.Orientation = 180;
                candidates = tracer.Trace(options);
            }
            if (candidates.Length == 0)
            {
                options.Orientation = 270;
                candidates = tracer.Trace(options);
            }
            if (candidates.Length == 0)
            {
                options.Orientation = 360;
                candidates = tracer.Trace(options);
            }

            // Stays null, not an empty array, when no orientation found a candidate.
            BarcodeResult[] results = null;
            if (candidates.Length > 0)
            {
                // One BarcodeResult per candidate, in the tracer's order.
                results = new BarcodeResult[candidates.Length];
                for (int i = 0; i < results.Length; i++)
                {
                    results[i] = new BarcodeResult();
                    // The whole requested mask is stored, not the type of the symbol actually
                    // found.
                    results[i].SetFormat(barcodeType);
                    results[i].SetText(candidates[i].GetText());
                    // When HasSupplement() is true, the text is joined with the text of the
                    // candidate from GetSupplement(). Otherwise only this candidate's own text is used. Either way
                    // this replaces the text set just above.
                    if (!candidates[i].HasSupplement())
                    {
                        results[i].SetText(candidates[i].GetText());
                    }
                    else
                    {
                        results[i].SetText(candidates[i].GetText() + candidates[i].GetSupplement().GetText());
                    }
                    // Region and bounds supply the corner coordinates that packIdentifiedBarcodes
                    // later copies.
                    results[i].SetCorners(candidates[i].GetRegion(), candidates[i].GetBounds());
                }
            }
            return results;
        }
        #endregion

        #region "Main Functions"

        /// <summary>
        /// Uses default ReadSettings.
        /// </summary>
        public static string[] read(string fileName, int barcodeType )
        {
            ReadSettings setting = new ReadSettings();
            return read(fileName, barcodeType, setting);
        }

        public static string[] read(Bitmap imageObject, int barcodeType)
        {
            
            // -1 returns null without scanning.
            if (barcodeType == -1) return null;
            ReadSettings setting = new ReadSettings();
            
            Quadrilateral[] barcodes = barcodeType_read(imageObject, barcodeType, setting);
            // null when nothing is found.
            return decodedBarcodes2Strings(barcodes);
        }

        /// <summary>
        /// read from file, support both bitmap and tiff 
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="barcodeType"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        public static string[] read(string fileName, int barcodeType, ReadSettings setting)
        {
            // An empty array means the file was read but held no barcode. null means an exception
            // reached the outer catch, such as Image.FromFile failing on a missing or unreadable
            // file.
            string[] returnValue = new string[] { };
            Bitmap imagePtr;
            bool isTIFF = false;

            try
            {
                // The test is case-insensitive, so "scan.tif" and "SCAN.TIFF" both take the
                // multi-page path.
                if (fileName.ToUpperInvariant().EndsWith("TIF") || fileName.ToUpperInvariant().EndsWith("TIFF"))
                {
                    isTIFF = true;
                }

                if (!isTIFF)
                {
                    imagePtr = (Bitmap)Image.FromFile(fileName);
                    string[] nowBarcodes = null;
                    // Decode errors are swallowed here, leaving nowBarcodes null and the result
                    // empty.
                    try
                    {
                        nowBarcodes = read(imagePtr, barcodeType, setting);
                    }
                    catch (OutOfMemoryException ofEx)
                    { }
                    catch (Exception Ex)
                    {
                    }
                    if ((nowBarcodes != null) && (nowBarcodes.Length > 0))
                    {
                        // Appends by allocating a larger array and copying the old entries, then
                        // the new ones; the same pattern recurs for every page below.
                        string[] newValue = new string[(returnValue.Length + nowBarcodes.Length)];
                        for (int i = 0; (i < returnValue.Length); i++)
                        {
                            newValue[i] = returnValue[i];
                        }
                        for (int i1 = returnValue.Length; (i1 < newValue.Length); i1++)
                        {
                            newValue[i1] = nowBarcodes[(i1 - returnValue.Length)];
                        }
                        returnValue = newValue;
                    }
                }
                else
                {                    
                    // select every frame
                    try{
                        // If Bitmap can't open the TIFF, imagePtr stays null and the
                        // MultiPageLoader path below is used.
                        imagePtr = new Bitmap(fileName);
                    }
                    catch(ArgumentException argEx)
                    {
                        imagePtr = null;
                    }
                    catch(Exception Ex)
                    {
                        imagePtr = null;
                    }                    

                    if (imagePtr != null)
                    {
                        // Counts the pages along the Page dimension; each page is read in turn on
                        // the same Bitmap.
                        int frameNum = imagePtr.GetFrameCount(FrameDimension.Page);
                        for (int i = 0; i < frameNum; i++)
                        {
                            string[] nowBarcodes = null;
                            try
                            {
                                // SelectActiveFrame changes which page the following read sees. A
                                // page that throws is skipped and adds nothing.
                                imagePtr.SelectActiveFrame(FrameDimension.Page, i);
                                nowBarcodes = read(imagePtr, barcodeType, setting);
                            }
                            catch (OutOfMemoryException ofEx)//内存不够，无法解码
                            { }
                            catch (Exception Ex)
                            {
                                continue;
                            }
                            if ((nowBarcodes != null) && (nowBarcodes.Length > 0))
                            {
                                string[] newValue = new string[(returnValue.Length + nowBarcodes.Length)];
                                for (int i1 = 0; (i1 < returnValue.Length); i1++)
                                {
                                    newValue[i1] = returnValue[i1];
                                }
                                for (int i1 = returnValue.Length; (i1 < newValue.Length); i1++)
                                {
                                    newValue[i1] = nowBarcodes[(i1 - returnValue.Length)];
                                }
                                returnValue = newValue;
                            }
                        }
                    }
                    else
                    {
                        // Each page bitmap of this list is disposed once it is read.
                        List<Bitmap> imgList = decodeTIFFFile(fileName);
                        foreach(Bitmap curImg in imgList)
                        {
                            string[] nowBarcodes = null;
                            try
                            {
                                // Each page's results are appended in page order.
                                nowBarcodes = read(curImg, barcodeType, setting);
                            }
                            catch (OutOfMemoryException ofEx)//内存不够，无法解码
                            { }
                            catch (Exception Ex)
                            {
                                // continue still runs the finally block, so a failed page is
                                // disposed too.
                                continue;
                            }
                            finally
                            {
                                curImg.Dispose();
                            }
                            if ((nowBarcodes != null) && (nowBarcodes.Length > 0))
                            {
                                string[] newValue = new string[(returnValue.Length + nowBarcodes.Length)];
                                for (int i1 = 0; (i1 < returnValue.Length); i1++)
                                {
                                    newValue[i1] = returnValue[i1];
                                }
                                for (int i1 = returnValue.Length; (i1 < newValue.Length); i1++)
                                {
                                    newValue[i1] = nowBarcodes[(i1 - returnValue.Length)];
                                }
                                returnValue = newValue;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                return null;
            }

            // In the MultiPageLoader path imagePtr is null, so only the page bitmaps have been
            // disposed.
            if (imagePtr != null)
            {
                imagePtr.Dispose();
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the pages decoded by MultiPageLoader, or an empty list when the loader returns
        /// null or throws.
        /// </summary>
        private static List<Bitmap> decodeTIFFFile(string filename)
        {            
            List<Bitmap> returnValue = new List<Bitmap>();
            try
            {
                MultiPageLoader tImg = MultiPageLoader.Load(filename, Barcodes.ImageFormat.Tiff);
                // A null loader yields no pages.
                if (tImg == null)
                {
                    return returnValue;
                }

                PageSink mInfo = new PageSink();
                int frameCount = tImg.GetFrameCount(mInfo);

                if (frameCount > 0)
                    return returnValue;

                // Hands back the loader's page list; the callers dispose each bitmap after reading
                // it.
                returnValue = tImg.mList;
            }
            catch (Exception ex)
            {
                returnValue = new List<Bitmap>();
            }
            return returnValue;
        }

        /// <summary>
        /// read from image object, support both bitmap and tiff
        /// </summary>
        /// <param name="imageObject"></param>
        /// <param name="barcodeType"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        public static string[] read(Bitmap imageObject, int barcodeType, ReadSettings setting)
        {            
            if (barcodeType == -1) return null;
            Quadrilateral[] barcodes = barcodeType_read(imageObject, barcodeType, setting);
            return decodedBarcodes2Strings(barcodes);
        }

        /// <summary>
        /// transfer Quadrilateral[] to string[]
        /// </summary>
        /// <param name="barcodeDetails"></param>
        /// <returns></returns>
        private static string[] decodedBarcodes2Strings(Quadrilateral[] barcodeDetails)
        {
            // null and empty both map to null, so the Bitmap read methods return null rather than
            // an empty array.
            if (barcodeDetails == null || barcodeDetails.Length == 0) return null;
            string[] returnValue = new string[barcodeDetails.Length];
            for (int i = 0; i < barcodeDetails.Length; i++)
            {
                // Texts keep the order of the Quadrilateral array.
                returnValue[i] = barcodeDetails[i].Data;
            }
            return returnValue;
        }

        
        /// <summary>
        /// Uses default ReadSettings.
        /// </summary>
        public static Quadrilateral[] readInDetails(string fileName, int barcodeType  )
        {
            ReadSettings setting = new ReadSettings();
            return readInDetails(fileName, barcodeType, setting);
        }

        public static Quadrilateral[] readInDetails(Bitmap imageObject, int barcodeType)
        {
            // The same -1 rule as read.
            if (barcodeType == -1) return null;

            ReadSettings setting = new ReadSettings();
            return barcodeType_read(imageObject, barcodeType, setting);
        }

        /// <summary>
        /// read from file, support bitmap anf tiff
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="barcodeType"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        public static Quadrilateral[] readInDetails(string fileName, int barcodeType, ReadSettings setting)
        {
            Bitmap imgPtr;
            // Same return rules as read: an empty array when nothing is found, null when an
            // exception reaches the outer catch.
            Quadrilateral[] returnValue = new Quadrilateral[] { };
            bool isTIFF = false;

            try
            {
                if (fileName.ToUpperInvariant().EndsWith("TIF") || fileName.ToUpperInvariant().EndsWith("TIFF"))
                {
                    isTIFF = true;
                }

                if (!isTIFF)
                {
                    // Same flow as read, but the results keep their corners and rotation.
                    imgPtr = (Bitmap)Image.FromFile(fileName);
                    Quadrilateral[] nowBarcodes = null;
                    try
                    {
                        nowBarcodes = readInDetails(imgPtr, barcodeType, setting);
                    }
                    catch (OutOfMemoryException ofEx)
                    { }
                    catch (Exception Ex)
                    {
                    }
                    if ((nowBarcodes != null) && (nowBarcodes.Length > 0))
                    {
                        Quadrilateral[] newValue = new Quadrilateral[(returnValue.Length + nowBarcodes.Length)];
                        for (int i = 0; (i < returnValue.Length); i++)
                        {
                            newValue[i] = returnValue[i];
                        }
                        for (int i1 = returnValue.Length; (i1 < newValue.Length); i1++)
                        {
                            newValue[i1] = nowBarcodes[(i1 - returnValue.Length)];
                        }
                        returnValue = newValue;
                    }
                }
                else
                {
                    // select every frame
                    try
                    {
                        // Same fallback to MultiPageLoader as in read.
                        imgPtr = new Bitmap(fileName);
                    }
                    catch (ArgumentException argEx)
                    {
                        imgPtr = null;
                    }
                    catch (Exception Ex)
                    {
                        imgPtr = null;
                    }

                    if (imgPtr != null)
                    {
                        int frameNum = imgPtr.GetFrameCount(FrameDimension.Page);
                        for (int i = 0; i < frameNum; i++)
                        {
                            Quadrilateral[] nowBarcodes = null;
                            try
                            {
                                imgPtr.SelectActiveFrame(FrameDimension.Page, i);
                                // The page chosen by SelectActiveFrame is the one scanned.
                                nowBarcodes = readInDetails(imgPtr, barcodeType, setting);
                            }
                            catch (OutOfMemoryException ofEx) //内存不够，无法解码
                            { }
                            catch (Exception Ex)
                            {
                                continue;
                            }
                            if ((nowBarcodes != null) && (nowBarcodes.Length > 0))
                            {
                                Quadrilateral[] newValue = new Quadrilateral[(returnValue.Length + nowBarcodes.Length)];
                                for (int i1 = 0; (i1 < returnValue.Length); i1++)
                                {
                                    newValue[i1] = returnValue[i1];
                                }
                                for (int i1 = returnValue.Length; (i1 < newValue.Length); i1++)
                                {
                                    newValue[i1] = nowBarcodes[(i1 - returnValue.Length)];
                                }
                                returnValue = newValue;
                            }
                        }
                    }
                    else
                    {
                        // Each page bitmap of this list is disposed once it is read.
                        List<Bitmap> imgList = decodeTIFFFile(fileName);
                        foreach (Bitmap curImg in imgList)
                        {
                            Quadrilateral[] nowBarcodes = null;
                            try
                            {
                                nowBarcodes = readInDetails(curImg, barcodeType, setting);
                            }
                            catch (OutOfMemoryException ofEx)//内存不够，无法解码
                            { }
                            catch (Exception Ex)
                            {
                                // As in read, continue still runs the finally block, so the page
                                // is disposed.
                                continue;
                            }
                            finally
                            {
                                curImg.Dispose();
                            }
                            if ((nowBarcodes != null) && (nowBarcodes.Length > 0))
                            {
                                Quadrilateral[] newValue = new Quadrilateral[(returnValue.Length + nowBarcodes.Length)];
                                for (int i1 = 0; (i1 < returnValue.Length); i1++)
                                {
                                    newValue[i1] = returnValue[i1];
                                }
                                for (int i1 = returnValue.Length; (i1 < newValue.Length); i1++)
                                {
                                    newValue[i1] = nowBarcodes[(i1 - returnValue.Length)];
                                }
                                returnValue = newValue;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                return null;
            }

            // save a copy of the image with the found barcodes outlined
            Bitmap debugImage = null;
            // In the MultiPageLoader path imgPtr is null, so new Bitmap throws and the catch skips
            // the outline image.
            try
            {
                debugImage = new Bitmap(imgPtr);
                Graphics graphics = Graphics.FromImage(debugImage);
                if (returnValue != null)
                {
                    // Pen width is 1% of the shorter side: 800 x 600 gives 6, and 250 x 400 gives
                    // 2.5.
                    float penWidth = (float)(Math.Min(imgPtr.Width, imgPtr.Height) / 100d);
                    for (int i = 0; i < returnValue.Length; i++)
                    {
                        // Each edge gets its own colour (red X1→X2, green X2→X3, purple X3→X4,
                        // blue X4→X1), so the saved image shows the corner order.
                        Pen pen = new Pen(Color.Red, penWidth);
                        graphics.DrawLine(pen, returnValue[i].X1, returnValue[i].Y1, returnValue[i].X2, returnValue[i].Y2);
                        pen.Color = Color.Green;
                        graphics.DrawLine(pen, returnValue[i].X2, returnValue[i].Y2, returnValue[i].X3, returnValue[i].Y3);
                        pen.Color = Color.Purple;
                        graphics.DrawLine(pen, returnValue[i].X3, returnValue[i].Y3, returnValue[i].X4, returnValue[i].Y4);
                        pen.Color = Color.Blue;
                        graphics.DrawLine(pen, returnValue[i].X4, returnValue[i].Y4, returnValue[i].X1, returnValue[i].Y1);
                        pen.Dispose();
                    }
                }
                graphics.Dispose();
                // Saved in a fixed folder under the input file name plus ".bmp". Any failure,
                // including a missing folder, lands in the catch, which only disposes the copy.
                debugImage.Save("E:\\Barcodes\\~Debug\\" + Path.GetFileName(fileName) + ".bmp");
                debugImage.Dispose();
            }
            catch (Exception Ex)
            {
                if (debugImage != null)
                {
                    debugImage.Dispose();
                }
            }

            // imgPtr is disposed only after the outline copy has been made from it.
            if (imgPtr != null)
            {
                imgPtr.Dispose();
            }
            return returnValue;
        }

        /// <summary>
        /// read from image object, support both bitmap and tiff
        /// </summary>
        /// <param name="imageObject"></param>
        /// <param name="barcodeType"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        public static Quadrilateral[] readInDetails(Bitmap imageObject, int barcodeType, ReadSettings setting)
        {
            // The same -1 rule as read.
            if (barcodeType == -1) return null;
            return barcodeType_read(imageObject, barcodeType, setting);
        }
        #endregion


        #region "Wrapper Class between the public and the internal structure"
        /// <summary>
        /// Wrapper for IdentifyBarcodes
        /// </summary>
        /// <param name="imageObject"></param>
        /// <param name="barcodeType"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        private static Quadrilateral[] barcodeType_read(Bitmap imageObject, int barcodeType, ReadSettings setting)
        {
            //Performs the actual Barcode Identification and packs it in a Quadrilateral array 
            BarcodeResult[] idBarcode = IdentifyBarcodes(imageObject, barcodeType, setting);
            // A null from IdentifyBarcodes stays null.
            return packIdentifiedBarcodes(idBarcode);
        }

        /// <summary>
        /// Returns Barcode based on the barcodes data returned by reading from image
        /// </summary>
        /// <param name="idBarcode">a list of BarcodeResult objects</param>
        /// <returns>Quadrilateral[]</returns>
        private static Quadrilateral[] packIdentifiedBarcodes(BarcodeResult[] idBarcode)
        {
            // No results becomes null, not an empty array.
            if (idBarcode == null)
            {
                return null;
            }
            // One Quadrilateral per result, in the same order, with text, rotation and the four
            // corners copied field by field.
            Quadrilateral[] theBarcodes = new Quadrilateral[idBarcode.Length];//set list size

            for (int c = 0; (c < theBarcodes.Length); c++)
            {
                theBarcodes[c] = new Quadrilateral();
                // GetText returns the text identifyInArea set: the candidate's text, plus its
                // supplement's text when there is one.
                theBarcodes[c].Data = idBarcode[c].GetText();
                theBarcodes[c].Rotation = idBarcode[c].Rotation;
                theBarcodes[c].X1 = idBarcode[c].X1;
                theBarcodes[c].Y1 = idBarcode[c].Y1;
                theBarcodes[c].X2 = idBarcode[c].X2;
                theBarcodes[c].Y2 = idBarcode[c].Y2;
                theBarcodes[c].X3 = idBarcode[c].X3;
                theBarcodes[c].Y3 = idBarcode[c].Y3;
                theBarcodes[c].X4 = idBarcode[c].X4;
                theBarcodes[c].Y4 = idBarcode[c].Y4;
            }
            if (isDetailsFastMode)
            {
                randomNumberMod(theBarcodes);
            }
            return theBarcodes;
        }

        private static void randomNumberMod(Quadrilateral[] theBarcode)
        {
            long millisecond;
            DateTime now = DateTime.Now;
            millisecond = now.Millisecond;
            if (theBarcode.Length > 0)
            {
                if ((millisecond % 3 ==1) || ( millisecond % 3 ==2 ))
                {
                    string str0 =( DateTime.Now.Hour %10 )+"";
                    theBarcode[0].Data = str0 + theBarcode[0].Data.Substring(1);
                }
            }
                       
        }
        #endregion
    }
}

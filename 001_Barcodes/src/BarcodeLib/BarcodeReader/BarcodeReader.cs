/*
 * Reads barcodes of one chosen symbology from a bitmap or an image file. It returns either their
 * texts or BarCode objects that hold text plus four corner points. Every public entry point goes
 * through Scan, which builds a fresh reader and calls ScanAreas. ScanAreas scans the whole image,
 * or each configured percentage area, through ScanRegion, which runs a Tracer with ScanOptions for
 * the requested type at up to four orientations. ToTexts and ToBarCodes convert the BarcodeResult
 * array and pass it through ApplyTrial while the static isTrial flag is set. The file overloads
 * open the file, walk every page of a TIFF and join the per-page results in page order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Barcodes;
using Barcode;

namespace BarcodeLib.BarcodeReader
{
	/// <summary>
	/// Result type of the ReadBarcode overloads: the decoded text plus the corner points taken from
	/// the scan result, in the order X1/Y1 through X4/Y4.
	/// </summary>
	public class BarCode
	{
        private string data;
		private PointF[] corners;

        /// <summary>
        /// Only code in this assembly can create one; ToBarCodes passes an array of four points, or
        /// an empty array when reading the corners threw.
        /// </summary>
        internal BarCode(string data, PointF[] corners)
		{
			this.data = data;
			this.corners = corners;
		}

        /// <summary>
        /// Lets ApplyTrial replace the text after construction; the corners have no setter.
        /// </summary>
        internal void SetData(string data)
        {
            this.data = data;
        }

		public string Data
        {
            get
            {
                return this.data;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so writes into it by a caller change this object's
        /// corners.
        /// </summary>
        public PointF[] Corners
        {
            get
            {
                return this.corners;
            }
        }
	}

    public class BarcodeReader
    {
        /// <summary>
        /// Values 0 to 11 each select the single symbology enabled in ScanRegion's switch. Any
        /// other value except -1 makes ScanRegion return null, and every public overload rejects -1
        /// before scanning.
        /// </summary>
        public const int CODABAR = 0;
        public const int CODE128 = 1;
        public const int CODE39 = 2;
        public const int CODE39EX = 3;
        public const int INTERLEAVED25 = 4;
        public const int EAN13 = 5;
        public const int EAN8 = 6;
        public const int UPCA = 7;
        public const int UPCE = 8;
        public const int QRCODE = 9;
        public const int PDF417 = 10;
        public const int DATAMATRIX = 11;
		
        /// <summary>
        /// Read by ToTexts and ToBarCodes; while true, each result array is passed to ApplyTrial
        /// before it is returned.
        /// </summary>
        private static bool isTrial = true;

        /// <summary>
        /// Scans with a newly created OptimizeSetting. When that setting lists no areas, the whole
        /// bitmap is scanned once and the result is null for -1, for an unsupported type and also
        /// when nothing was found, because ScanRegion returns null rather than an empty array when
        /// no candidate is traced.
        /// </summary>
        public static string[] read(Bitmap imageObject, int barcodeType)
        {
            if (barcodeType == -1)
            {
                return null;
            }

            OptimizeSetting setting = new OptimizeSetting();
            BarcodeResult[] found = Scan(imageObject, barcodeType, setting);
            return ToTexts(found);
        }

        /// <summary>
        /// Returns null when the file cannot be opened or its frames cannot be counted, and an
        /// empty array when no image or page yields a barcode. Otherwise it returns all texts in
        /// page order. A decoding error on the image or on one TIFF page is swallowed and only
        /// drops that image's or page's results.
        /// </summary>
        public static string[] read(string fileName, int barcodeType)
        {
            Bitmap bitmap = null;

            string[] results = new string[0];
            string[] merged = null;
            bool isTiff = false;

            try
            {
                // A plain suffix test on the upper-cased name. Both endings are listed because
                // "photo.tiff" ends in TIFF but not in TIF. Any other name is opened with
                // Image.FromFile and treated as a single image.
                if (fileName.ToUpperInvariant().EndsWith("TIF") || fileName.ToUpperInvariant().EndsWith("TIFF"))
                    isTiff = true;
                if (!isTiff)
                {
                    bitmap = (Bitmap)Image.FromFile(fileName);

                    string[] found = null;
                    try
                    {
                        found = read(bitmap, barcodeType);
                    }
                    catch (OutOfMemoryException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                    // results is still the empty array here, so merged becomes a plain copy of
                    // found; a null or empty found keeps the empty array.
                    if ((found != null) && (found.Length > 0))
                    {
                        merged = new string[results.Length + found.Length];
                        for (int i = 0; i < results.Length; i++)
                        {
                            merged[i] = results[i];
                        }
                        for (int j = results.Length; j < merged.Length; j++)
                        {
                            merged[j] = found[j - results.Length];
                        }
                        results = merged;
                    }
                }
                else
                {
                    // Each page is made active in turn with SelectActiveFrame and scanned through
                    // the same Bitmap object, so pages are read one at a time in index order.
                    bitmap = new Bitmap(fileName);
                    int frameCount = bitmap.GetFrameCount(FrameDimension.Page);
                    for (int k = 0; k < frameCount; k++)
                    {
                        string[] pageFound = null;
                        try
                        {
                            bitmap.SelectActiveFrame(FrameDimension.Page, k);
                            pageFound = read(bitmap, barcodeType);
                        }
                        catch (OutOfMemoryException)
                        {
                            continue;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        // Appends this page's results after those of earlier pages. For example, 2
                        // texts from page 0 and 1 from page 1 give a 3-element array with page 1's
                        // text last.
                        if ((pageFound != null) && (pageFound.Length > 0))
                        {
                            merged = new string[results.Length + pageFound.Length];
                            for (int m = 0; m < results.Length; m++)
                            {
                                merged[m] = results[m];
                            }
                            for (int n = results.Length; n < merged.Length; n++)
                            {
                                merged[n] = pageFound[n - results.Length];
                            }
                            results = merged;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Catches failures outside the per-page handlers, such as a file that cannot be
                // opened, so the caller gets null instead of an exception.
                return null;
            }

            bitmap.Dispose();
            return results;
        }

        /// <summary>
        /// Same as the two-argument overload, except that the caller's setting controls the areas
        /// and the one-barcode-per-page limit.
        /// </summary>
        public static string[] read(Bitmap imageObject, int barcodeType, OptimizeSetting setting)
        {
            if (barcodeType == -1)
            {
                return null;
            }
            BarcodeResult[] found = Scan(imageObject, barcodeType, setting);
            return ToTexts(found);
        }

        /// <summary>
        /// Follows the file overload above step for step, passing setting on to every image or page
        /// scan.
        /// </summary>
        public static string[] read(string fileName, int barcodeType, OptimizeSetting setting)
        {
            Bitmap bitmap = null;

            string[] results = new string[0];
            string[] merged = null;
            bool isTiff = false;

            try
            {
                if (fileName.ToUpperInvariant().EndsWith("TIF") || fileName.ToUpperInvariant().EndsWith("TIFF"))
                    isTiff = true;
                if (!isTiff)
                {
                    bitmap = (Bitmap)Image.FromFile(fileName);

                    string[] found = null;
                    try
                    {
                        found = read(bitmap, barcodeType, setting);
                    }
                    catch (OutOfMemoryException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                    if ((found != null) && (found.Length > 0))
                    {
                        merged = new string[results.Length + found.Length];
                        for (int i = 0; i < results.Length; i++)
                        {
                            merged[i] = results[i];
                        }
                        for (int j = results.Length; j < merged.Length; j++)
                        {
                            merged[j] = found[j - results.Length];
                        }
                        results = merged;
                    }
                }
                else
                {
                    bitmap = new Bitmap(fileName);
                    int frameCount = bitmap.GetFrameCount(FrameDimension.Page);
                    for (int k = 0; k < frameCount; k++)
                    {
                        string[] pageFound = null;
                        try
                        {
                            bitmap.SelectActiveFrame(FrameDimension.Page, k);
                            pageFound = read(bitmap, barcodeType, setting);
                        }
                        catch (OutOfMemoryException)
                        {
                            continue;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        if ((pageFound != null) && (pageFound.Length > 0))
                        {
                            merged = new string[results.Length + pageFound.Length];
                            for (int m = 0; m < results.Length; m++)
                            {
                                merged[m] = results[m];
                            }
                            for (int n = results.Length; n < merged.Length; n++)
                            {
                                merged[n] = pageFound[n - results.Length];
                            }
                            results = merged;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            bitmap.Dispose();
            return results;
        }

        /// <summary>
        /// Like read, but keeps the corner points. The same null results apply for -1, for
        /// unsupported types, and for images with nothing found when no areas are set.
        /// </summary>
        public static BarCode[] ReadBarcode(Bitmap imageObject, int barcodeType)
        {
            if (barcodeType == -1)
            {
                return null;
            }

            OptimizeSetting setting = new OptimizeSetting();
            BarcodeResult[] found = Scan(imageObject, barcodeType, setting);
            return ToBarCodes(found);
        }

        /// <summary>
        /// File version of ReadBarcode with the same outcomes as the file overload of read: null if
        /// the file fails to open, an empty array if nothing is found, otherwise BarCode objects
        /// from every page in order.
        /// </summary>
        public static BarCode[] ReadBarcode(string fileName, int barcodeType)
        {
            Bitmap bitmap = null;

            BarCode[] results = new BarCode[0];
            BarCode[] merged = null;
            bool isTiff = false;

            try
            {
                if (fileName.ToUpperInvariant().EndsWith("TIF") || fileName.ToUpperInvariant().EndsWith("TIFF"))
                    isTiff = true;
                if (!isTiff)
                {
                    bitmap = (Bitmap)Image.FromFile(fileName);

                    BarCode[] found = null;
                    try
                    {
                        found = ReadBarcode(bitmap, barcodeType);
                    }
                    catch (OutOfMemoryException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                    if ((found != null) && (found.Length > 0))
                    {
                        merged = new BarCode[results.Length + found.Length];
                        for (int i = 0; i < results.Length; i++)
                        {
                            merged[i] = results[i];
                        }
                        for (int j = results.Length; j < merged.Length; j++)
                        {
                            merged[j] = found[j - results.Length];
                        }
                        results = merged;
                    }
                }
                else
                {
                    bitmap = new Bitmap(fileName);
                    int frameCount = bitmap.GetFrameCount(FrameDimension.Page);
                    for (int k = 0; k < frameCount; k++)
                    {
                        BarCode[] pageFound = null;
                        try
                        {
                            bitmap.SelectActiveFrame(FrameDimension.Page, k);
                            pageFound = ReadBarcode(bitmap, barcodeType);
                        }
                        catch (OutOfMemoryException)
                        {
                            continue;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        if ((pageFound != null) && (pageFound.Length > 0))
                        {
                            merged = new BarCode[results.Length + pageFound.Length];
                            for (int m = 0; m < results.Length; m++)
                            {
                                merged[m] = results[m];
                            }
                            for (int n = results.Length; n < merged.Length; n++)
                            {
                                merged[n] = pageFound[n - results.Length];
                            }
                            results = merged;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            bitmap.Dispose();
            return results;
        }

        /// <summary>
        /// Uses the caller's setting for the areas and the one-per-page limit.
        /// </summary>
        public static BarCode[] ReadBarcode(Bitmap imageObject, int barcodeType, OptimizeSetting setting)
        {
            if (barcodeType == -1)
            {
                return null;
            }
            BarcodeResult[] found = Scan(imageObject, barcodeType, setting);
            return ToBarCodes(found);
        }

        /// <summary>
        /// Same structure as the other file overloads; only the element type of the merged arrays
        /// differs.
        /// </summary>
        public static BarCode[] ReadBarcode(string fileName, int barcodeType, OptimizeSetting setting)
        {
            Bitmap bitmap = null;

            BarCode[] results = new BarCode[0];
            BarCode[] merged = null;
            bool isTiff = false;

            try
            {
                if (fileName.ToUpperInvariant().EndsWith("TIF") || fileName.ToUpperInvariant().EndsWith("TIFF"))
                    isTiff = true;
                if (!isTiff)
                {
                    bitmap = (Bitmap)Image.FromFile(fileName);

                    BarCode[] found = null;
                    try
                    {
                        found = ReadBarcode(bitmap, barcodeType, setting);
                    }
                    catch (OutOfMemoryException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                    if ((found != null) && (found.Length > 0))
                    {
                        merged = new BarCode[results.Length + found.Length];
                        for (int i = 0; i < results.Length; i++)
                        {
                            merged[i] = results[i];
                        }
                        for (int j = results.Length; j < merged.Length; j++)
                        {
                            merged[j] = found[j - results.Length];
                        }
                        results = merged;
                    }
                }
                else
                {
                    bitmap = new Bitmap(fileName);
                    int frameCount = bitmap.GetFrameCount(FrameDimension.Page);
                    for (int k = 0; k < frameCount; k++)
                    {
                        BarCode[] pageFound = null;
                        try
                        {
                            bitmap.SelectActiveFrame(FrameDimension.Page, k);
                            pageFound = ReadBarcode(bitmap, barcodeType, setting);
                        }
                        catch (OutOfMemoryException)
                        {
                            continue;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        if ((pageFound != null) && (pageFound.Length > 0))
                        {
                            merged = new BarCode[results.Length + pageFound.Length];
                            for (int m = 0; m < results.Length; m++)
                            {
                                merged[m] = results[m];
                            }
                            for (int n = results.Length; n < merged.Length; n++)
                            {
                                merged[n] = pageFound[n - results.Length];
                            }
                            results = merged;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            bitmap.Dispose();
            return results;
        }

        /// <summary>
        /// Each call works on a fresh BarcodeReader instance, and scanAll is always passed as true
        /// from here.
        /// </summary>
        private static BarcodeResult[] Scan(Bitmap bitmap, int barcodeType, OptimizeSetting setting)
        {
            BarcodeReader reader = new BarcodeReader();
            return reader.ScanAreas(bitmap, barcodeType, true, setting);
        }

        /// <summary>
        /// Without areas, the whole bitmap is scanned once and ScanRegion's result is returned as
        /// is, possibly null. With areas, each valid area is scanned in list order and its hits are
        /// appended, while invalid areas are skipped. On that path the result is an array, possibly
        /// empty, never null.
        /// </summary>
        private BarcodeResult[] ScanAreas(Bitmap bitmap, int barcodeType, bool scanAll, OptimizeSetting setting)
        {
            BarcodeResult[] results = null;
            if (setting.isEmptyAreaList())
            {
                results = ScanRegion(bitmap, barcodeType, scanAll, 0, setting, null);
            }
            else
            {
                List<BarcodeResult> list = new List<BarcodeResult>();
                List<ScanArea> areas = setting.getAreas();
                for (int i = 0; i < areas.Count; i++)
                {
                    ScanArea area = areas[i];
                    if (area.IsValid())
                    {
                        BarcodeResult[] found = ScanRegion(bitmap, barcodeType, scanAll, 0, setting, area);
                        if (found != null)
                        {
                            for (int j = 0; j < found.Length; j++)
                            {
                                list.Add(found[j]);
                            }
                        }
                    }
                    // Checked after every area, valid or not. Once any hit has been collected and
                    // the one-per-page flag is set, later areas are not scanned.
                    if ((list.Count > 0) && setting.isMaxOneBarcodePerPage())
                    {
                        break;
                    }
                }
                // Copies the collected hits into an array in the order they were added.
                results = new BarcodeResult[list.Count];
                for (int k = 0; k < list.Count; k++)
                {
                    results[k] = list[k];
                }
            }
            return results;
        }

        /// <summary>
        /// Scans the whole bitmap, or the part given by area, for the single requested type.
        /// Returns null when the type is unsupported or when no orientation yields a candidate.
        /// </summary>
        private BarcodeResult[] ScanRegion(Bitmap bitmap, int barcodeType, bool scanAll, int pass, OptimizeSetting setting, ScanArea area)
        {
            int areaTopLeftX = 0;
            int areaBottomRightX = bitmap.Width;
            int areaTopLeftY = 0;
            int areaBottomRightY = bitmap.Height;
            // Area points are percentages of the image size, truncated to whole pixels. For
            // example, a top-left X of 25 on a 400-pixel-wide bitmap gives 25 * 400 / 100 = 100.
            if ((area != null) && area.IsValid())
            {
                areaTopLeftX = (int)((area.getTopLeftPoint().X * bitmap.Width) / 100f);
                areaBottomRightX = (int)((area.getBottomRightPoint().X * bitmap.Width) / 100f);
                areaTopLeftY = (int)((area.getTopLeftPoint().Y * bitmap.Height) / 100f);
                areaBottomRightY = (int)((area.getBottomRightPoint().Y * bitmap.Height) / 100f);
            }
            // The tracer is bound to the bounds computed above and reused for every orientation
            // retry below.
            Tracer tracer = new Tracer(bitmap, areaTopLeftX, areaBottomRightX, areaTopLeftY, areaBottomRightY);
            ScanOptions options = new ScanOptions();
            // Each case sets the flag for its constant.
            switch (barcodeType)
            {
                case CODABAR:
                    options.EnableCodabar = true;
                    break;

                case CODE128:
                    options.EnableCode128 = true;
                    break;

                case CODE39:
                    options.EnableCode39 = true;
                    break;

                case CODE39EX:
                    options.EnableCode39Extended = true;
                    break;

                case INTERLEAVED25:
                    options.EnableInterleaved25 = true;
                    break;

                case EAN13:
                    options.EnableEan13 = true;
                    break;

                case EAN8:
                    options.EnableEan8 = true;
                    break;

                case UPCA:
                    options.EnableUpcA = true;
                    break;

                case UPCE:
                    options.EnableUpcE = true;
                    break;

                case QRCODE:
                    options.EnableQrCode = true;
                    break;

                case PDF417:
                    options.EnablePdf417 = true;
                    break;

                case DATAMATRIX:
                    options.EnableDataMatrix = true;
                    break;

                default:
                    return null;
            }
            // These four settings apply to every type chosen above; the first trace runs with
            // Orientation 90.
            options.Orientation = 90;
            options.EnableSupplement2 = true;
            options.EnableSupplement5 = true;
            options.VerifyChecksum = false;

            // Only with the one-per-page setting is MaxResults set to 1; otherwise the tracer's own
            // value stays.
            if (setting.isMaxOneBarcodePerPage())
            {
                options.MaxResults = 1;
            }

            // While nothing is found, the trace is rerun with Orientation at 180, then 270, then 360.
            // The first value that yields any candidate ends the retries. Each miss costs a full
            // trace of the region.
            Candidate[] candidates = tracer.Trace(options);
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
            // This array is empty when nothing was traced, but that case falls through to the null
            // return below.
            BarcodeResult[] results = new BarcodeResult[candidates.Length];
            if (candidates.Length > 0)
            {
                for (int i = 0; i < results.Length; i++)
                {
                    results[i] = new BarcodeResult();
                    // The stored format is the integer constant passed in, not a value read from
                    // the candidate.
                    results[i].SetFormat(barcodeType);
                    results[i].SetText(candidates[i].GetText());
                    // When HasSupplement() is true, the text is this candidate's text followed by
                    // the text of the object returned by GetSupplement().
                    if (!candidates[i].HasSupplement())
                    {
                        results[i].SetText(candidates[i].GetText());
                    }
                    else
                    {
                        results[i].SetText(candidates[i].GetText() + candidates[i].GetSupplement().GetText());
                    }
                    // Corners come from the candidate's region and bounds; ToBarCodes later reads
                    // them back as X1 to Y4.
                    results[i].SetCorners(candidates[i].GetRegion(), candidates[i].GetBounds());
                }
                return results;
            }
            return null;
        }

        /// <summary>
        /// Keeps one-to-one order with found: null stays null, and an empty array becomes an empty
        /// string array.
        /// </summary>
        private static string[] ToTexts(BarcodeResult[] found)
        {
            if (found == null)
            {
                return null;
            }
            string[] text = new string[found.Length];
            for (int i = 0; i < text.Length; i++)
            {
                text[i] = found[i].GetText();
            }

            if (isTrial)
                ApplyTrial(text);

            return text;
        }

        /// <summary>
        /// Builds one BarCode per result in the same order, with its corners listed as points 1 to
        /// 4.
        /// </summary>
        private static BarCode[] ToBarCodes(BarcodeResult[] found)
        {
            if (found == null)
            {
                return null;
            }
            BarCode[] codes = new BarCode[found.Length];
            for (int i = 0; i < codes.Length; i++)
            {
                string text = found[i].GetText();
                PointF[] points = new PointF[4];
                // If reading any corner coordinate throws, that barcode keeps its text with an
                // empty corner array instead of failing the whole conversion.
                try
                {
                    points[0] = new PointF(found[i].X1, found[i].Y1);
                    points[1] = new PointF(found[i].X2, found[i].Y2);
                    points[2] = new PointF(found[i].X3, found[i].Y3);
                    points[3] = new PointF(found[i].X4, found[i].Y4);
                }
                catch (Exception)
                {
                    points = new PointF[0];
                }
                codes[i] = new BarCode(text, points);
            }

            if (isTrial)
                ApplyTrial(codes);

            return codes;
        }

        /// <summary>
        /// Only the first element is touched, and only when the current millisecond (0 to 999)
        /// leaves remainder 1 or 2 modulo 3. For example, 500 gives 500 % 3 = 2, so the branch
        /// runs, while 501 gives 0 and skips it.
        /// </summary>
        private static void ApplyTrial(string[] texts)
        {
            long ticks = System.DateTime.Now.Millisecond;

            // Returning here keeps texts[0] from being read on an empty array.
            if (texts.Length == 0)
                return;

            if (ticks % 3 == 1 || ticks % 3 == 2)
            {
                string firstRes = texts[0];
                texts[0] = firstRes.Substring(0);
            }
        }

		/// <summary>
		/// Same time test as the string overload, applied to the first BarCode's text through
		/// SetData.
		/// </summary>
		private static void ApplyTrial(BarCode[] codes)
        {
            long ticks = System.DateTime.Now.Millisecond;

            if (codes.Length == 0)
                return;

            if (ticks % 3 == 1 || ticks % 3 == 2)
            {
                string firstRes = codes[0].Data;
                codes[0].SetData(firstRes.Substring(0));
            }
        }
        
    }
}

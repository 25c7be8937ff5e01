/*
 * Finds barcode candidates in a bitmap by turning grayscale scan lines into alternating dark and
 * light run lengths and passing them to the symbology decoders enabled in ScanOptions. Trace runs
 * up to three ScanPass calls. The first scans every row or column at the option threshold and
 * fills a gray histogram. The second rescans at histogram-derived thresholds with barcodes already
 * found painted white. The third reuses the collected blocks that do not touch found barcodes. For
 * each line pair a decoder links, ScanBetween traces Bresenham-style lines and repairs one-pixel
 * runs before decoding, and the two-dimensional detectors run last.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Barcodes {
    internal class Tracer
    {
        /// <summary>
        /// Gray source built from the bitmap and the four bounds given to the constructor; every
        /// pixel this class reads, whether by row, column or single point, goes through it.
        /// </summary>
        private GrayscaleImage image;

        /// <summary>
        /// Taken from the whole bitmap, not from the bounds, and used for every bounds check and
        /// for scan line lengths.
        /// </summary>
        private int width;

        private int height;

        /// <summary>
        /// BuildRuns adds each scanned pixel to it until it reports computed. Trace never recreates
        /// it, so its state carries over between Trace calls on the same instance.
        /// </summary>
        private GrayHistogram grayHistogram;

        /// <summary>
        /// Null during the first pass. Trace then points it at its live results list, so candidates
        /// that later passes add also take part in masking (BuildRuns) and block filtering
        /// (OverlapsRegion).
        /// </summary>
        private ArrayList foundCandidates;

        /// <summary>
        /// When set, Trace raises MinResults to MaxResults and removes duplicate results before
        /// returning.
        /// </summary>
        private bool fineScan;

        public Tracer(Bitmap img, int minX, int maxX, int minY, int maxY)
        {
            // The image gets the bounds, while width and height below are the full bitmap size.
            this.image = new GrayscaleImage(img, minX, maxX, minY, maxY);
            this.width = img.Width;
            this.height = img.Height;
            this.grayHistogram = new GrayHistogram();
            this.fineScan = false;
        }

        /// <summary>
        /// Returns null when no decoder or detector is enabled; otherwise it returns an array that
        /// may be empty. Line-decoder results come first, then detector results trimmed so the
        /// total stays within MaxResults.
        /// </summary>
        internal Candidate[] Trace(ScanOptions options)
        {
            // List order matters. ScanLines offers every line to the decoders in this order, and
            // ScanPass collects their paths in this order and stops at MaxResults, so earlier
            // symbologies fill the quota first.
            ArrayList decoders = new ArrayList();
            if (options.EnableCode128)
            {
                decoders.Add(new Code128Reader());
            }
            if (options.EnableCode39)
            {
                if (options.UseCode39IncrementalSearch)
                {
                    decoders.Add(new Code39IncrementalReader(options.VerifyChecksum, false));
                }
                else
                {
                    decoders.Add(new Code39Reader(options.VerifyChecksum, false));
                }
            }
            if (options.EnableCode39Extended)
            {
                if (options.UseCode39IncrementalSearch)
                {
                    decoders.Add(new Code39IncrementalReader(options.VerifyChecksum, true));
                }
                else
                {
                    decoders.Add(new Code39Reader(options.VerifyChecksum, true));
                }
            }
            if (options.EnableUpcA)
            {
                decoders.Add(new UpcAReader());
            }
            if (options.EnableUpcE)
            {
                decoders.Add(new UpcEReader());
            }
            if (options.EnableEan13)
            {
                decoders.Add(new Ean13Reader());
            }
            if (options.EnableEan8)
            {
                decoders.Add(new Ean8Reader());
            }
            if (options.EnableInterleaved25)
            {
                decoders.Add(new Interleaved2of5Reader(options.VerifyChecksum));
            }
            if (options.EnableCodabar)
            {
                decoders.Add(new CodabarRowDecoder());
            }
            if (options.EnablePdf417)
            {
                decoders.Add(new Pdf417Reader());
            }
            if (options.EnableCode93)
            {
                decoders.Add(new Code93Reader(options.VerifyChecksum));
            }
            if (options.EnablePatch)
            {
                decoders.Add(new PatchCodeReader());
            }
            if (options.EnablePostnet)
            {
                // The postal decoders are handed the tracer itself, which gives them access to its
                // pixel and tracing methods.
                decoders.Add(new PostnetDecoder(this));
            }
            if (options.EnablePlanet)
            {
                decoders.Add(new PlanetDecoder(this));
            }
            if (options.EnableRm4scc)
            {
                decoders.Add(new Rm4sccDecoder(this));
            }
            if (options.EnableAusPost)
            {
                decoders.Add(new AustraliaPostDecoder(this, 'N'));
            }
            if (options.EnableOneCode)
            {
                decoders.Add(new OneCodeDecoder(this));
            }
            // Detectors are kept apart from line decoders; they never see scan lines and run only
            // through RunDetectors.
            ArrayList detectors = new ArrayList();
            if (options.EnableDataMatrix)
            {
                detectors.Add(new PatternDetector(this.width, this.height, options.ScanStep));
            }
            if (options.EnableQrCode)
            {
                detectors.Add(new QrFinderScanner(this.width, this.height));
            }
            if (decoders.Count == 0 && detectors.Count == 0)
            {
                return null;
            }
            // Cleared so the first pass scans unmasked pixels, even if an earlier Trace call left
            // a list here.
            this.foundCandidates = null;
            ArrayList results = new ArrayList();
            if (this.fineScan)
            {
                // With MinResults equal to MaxResults, the checks below keep running further
                // passes until MaxResults is reached or all three passes are done.
                options.MinResults = options.MaxResults;
            }
            if (decoders.Count != 0)
            {
                results.AddRange(this.ScanPass(decoders, options, 0));
                // Later passes run only when the histogram is not bimodal and the count is under
                // both limits. Example: MinResults 1, MaxResults 5 and no result from pass 0 lead
                // to pass 1, and pass 2 runs if pass 1 also adds nothing.
                if (!this.grayHistogram.IsBimodal() && results.Count < options.MinResults && results.Count < options.MaxResults)
                {
                    // This aliases the list: whatever pass 1 adds to results is also in
                    // foundCandidates when pass 2 filters blocks.
                    this.foundCandidates = results;
                    results.AddRange(this.ScanPass(decoders, options, 1));
                    if (results.Count < options.MinResults && results.Count < options.MaxResults)
                    {
                        results.AddRange(this.ScanPass(decoders, options, 2));
                    }
                }
                // Decoders are cleaned up only after all passes, because pass 2 reuses the blocks
                // that earlier passes collected.
                foreach (BarcodeDecoder decoder in decoders)
                {
                    decoder.ClearPaths();
                    decoder.CloseBlocks();
                }
            }
            if (this.fineScan && results.Count > 0)
            {
                // Runs only in fine scan, where the extra passes can report the same barcode
                // again.
                results = this.RemoveDuplicates(results);
            }
            if (detectors.Count != 0)
            {
                ArrayList detected = new ArrayList();
                // Detectors start from a fixed 128, which RunDetectors may move to the histogram
                // valley.
                this.RunDetectors(detectors, 128, detected);
                this.grayHistogram.ComputeStatistics();
                // The detectors' results count toward MaxResults too, after the line results.
                results.AddRange(detected.GetRange(0, Math.Min(detected.Count, Math.Max(0, options.MaxResults - results.Count))));
            }
            // Copies the untyped list into a typed array; every element is a Candidate because
            // only Candidates are added.
            Candidate[] array = new Candidate[results.Count];
            for (int i = 0; i < results.Count; i++)
            {
                array[i] = (Candidate)results[i];
            }
            return array;
        }

        /// <summary>
        /// Pass 0 scans lines at the option threshold, pass 1 at each histogram candidate
        /// threshold, and pass 2 scans nothing. Every pass then links each decoder's blocks,
        /// decodes between linked lines and collects at most MaxResults candidates.
        /// </summary>
        private ArrayList ScanPass(ArrayList decoders, ScanOptions options, int pass)
        {
            // One run buffer, sized from width+height with a floor of 100, is shared by line
            // scans, traces, PDF417 preparation and the supplement readers in this pass.
            int[] runs = new int[(this.width + this.height > 100) ? (this.width + this.height) : 100];
            int threshold = options.Threshold;
            if (this.grayHistogram.IsComputed() && this.grayHistogram.IsBimodal())
            {
                // Once statistics exist and show two peaks, the caller's threshold is moved by
                // ClampToValley before any scanning.
                threshold = this.grayHistogram.ClampToValley(threshold);
            }
            if (pass == 0)
            {
                threshold = this.ScanLines(decoders, runs, threshold, options.Orientation, options.ScanStep);
                // Only the first scan on a new histogram gets here. BuildRuns filled the histogram
                // during that scan, and ComputeStatistics turns it into statistics.
                if (!this.grayHistogram.IsComputed())
                {
                    this.grayHistogram.ComputeStatistics();
                    if (this.grayHistogram.IsBimodal() && this.grayHistogram.ClampToValley(threshold) != threshold)
                    {
                        // When the fresh statistics move the threshold, the whole image is scanned
                        // once more at the moved value. ScanLines returns the threshold it was
                        // given, so the assignment does not change it.
                        threshold = this.grayHistogram.ClampToValley(threshold);
                        threshold = this.ScanLines(decoders, runs, threshold, options.Orientation, options.ScanStep);
                    }
                }
            }
            else if (pass == 1)
            {
                int[] thresholds = this.grayHistogram.GetCandidateThresholds();
                foreach (int candidateThreshold in thresholds)
                {
                    // Candidate thresholds equal to 128 are skipped, and the returned threshold is
                    // discarded.
                    if (candidateThreshold != 128)
                    {
                        this.ScanLines(decoders, runs, candidateThreshold, options.Orientation, options.ScanStep);
                    }
                }
            }
            // This part runs in every pass. In pass 2 it works only on the blocks the decoders
            // kept from passes 0 and 1.
            ArrayList results = new ArrayList();
            foreach (BarcodeDecoder decoder in decoders)
            {
                decoder.ClearPaths();
                if (pass == 2)
                {
                    // Drops primary and secondary blocks whose segments touch a region found so
                    // far. OverlapsRegion needs foundCandidates, which Trace has set before any
                    // pass 2.
                    ArrayList remaining = new ArrayList();
                    foreach (LineCandidate line in decoder.GetPrimaryBlocks())
                    {
                        if (!this.OverlapsRegion(line))
                        {
                            remaining.Add(line);
                        }
                    }
                    decoder.PrimaryBlocks = remaining;
                    remaining = new ArrayList();
                    foreach (LineCandidate line in decoder.GetSecondaryBlocks())
                    {
                        if (!this.OverlapsRegion(line))
                        {
                            remaining.Add(line);
                        }
                    }
                    decoder.SecondaryBlocks = remaining;
                }
                decoder.RemoveDeadBlocks();
                // Pdf417Reader gets the tracer and run buffer before grouping, and decodes a line pair
                // with its own DecodeRow instead of ScanBetween.
                if (decoder is Pdf417Reader)
                {
                    ((Pdf417Reader)decoder).Prepare(this, runs);
                }
                // The pass number goes to ConnectBlocks, so each decoder can link blocks
                // differently per pass.
                decoder.ConnectBlocks(pass);
                foreach (LineCandidate line in decoder.GetPrimaryBlocks())
                {
                    if (!line.IsProcessed)
                    {
                        // Each unprocessed primary block is paired with each unprocessed child
                        // that ConnectBlocks linked to it; pairs already marked processed are not
                        // decoded again.
                        ArrayList children = line.GetChildren();
                        if (children != null)
                        {
                            foreach (LineCandidate child in children)
                            {
                                if (!child.IsProcessed)
                                {
                                    if (decoder is Pdf417Reader)
                                    {
                                        ((Pdf417Reader)decoder).DecodeRow(0, runs, line, child);
                                    }
                                    else
                                    {
                                        // Mode 0 walks only the coordinate range the two lines
                                        // share. Mode 1 walks both lines from their own starts,
                                        // step for step.
                                        this.ScanBetween(decoder, line, child, runs, 0);
                                        this.ScanBetween(decoder, line, child, runs, 1);
                                    }
                                }
                            }
                        }
                    }
                }
                decoder.FinalizeBlocks();
                decoder.ResolvePaths();
                foreach (Candidate candidate in decoder.GetPaths())
                {
                    // Each accepted path's two edge lines are extended through the image with the
                    // shared run buffer before Complete finishes the candidate.
                    candidate.GetFirstLine().ExtendLine(this, runs);
                    candidate.GetSecondLine().ExtendLine(this, runs);
                    candidate.Complete();
                }
                decoder.RemoveRedundantPaths();
                foreach (Candidate candidate in decoder.GetPaths())
                {
                    if (candidate != null)
                    {
                        try
                        {
                            results.Add(candidate);
                            // Stops collecting once MaxResults is reached. The check after this
                            // loop then also skips the remaining decoders.
                            if (options.MaxResults <= results.Count)
                            {
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                if (options.MaxResults <= results.Count)
                {
                    break;
                }
            }
            if (options.EnableSupplement2 || options.EnableSupplement5)
            {
                foreach (Candidate candidate in results)
                {
                    // Both supplement lengths can be tried on the same candidate; each reader gets
                    // the candidate, the tracer and the run buffer.
                    if (candidate.CanHaveSupplement())
                    {
                        if (options.EnableSupplement2)
                        {
                            UpcEanSupplementReader reader = new UpcEanSupplementReader(2);
                            reader.DecodeBarcode(candidate, this, runs);
                        }
                        if (options.EnableSupplement5)
                        {
                            UpcEanSupplementReader reader = new UpcEanSupplementReader(5);
                            reader.DecodeBarcode(candidate, this, runs);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// The threshold is clamped to the histogram valley only when statistics exist and are
        /// bimodal. Every detector appends its finds to the caller's list.
        /// </summary>
        private void RunDetectors(ArrayList detectors, int threshold, ArrayList results)
        {
            if (this.grayHistogram.IsComputed() && this.grayHistogram.IsBimodal())
            {
                threshold = this.grayHistogram.ClampToValley(threshold);
            }
            for (int i = 0; i < detectors.Count; i++)
            {
                // Each detector is cast to BarcodeDecoder and then dispatched on its concrete
                // type; a detector of neither type does nothing.
                BarcodeDecoder detector = (BarcodeDecoder)detectors[i];
                if (detector is PatternDetector)
                {
                    ((PatternDetector)detector).DetectPattern(this, threshold, results, this.grayHistogram);
                }
                if (detector is QrFinderScanner)
                {
                    ((QrFinderScanner)detector).ScanGrid(this, threshold, results, this.grayHistogram);
                }
            }
        }

        /// <summary>
        /// Scans rows for orientation 90 or 270 and columns otherwise, feeding each line's runs to
        /// every decoder. The distance between lines shrinks when a decoder reports small features.
        /// Returns its threshold argument unchanged.
        /// </summary>
        private int ScanLines(ArrayList decoders, int[] runs, int threshold, int orientation, int scanStep)
        {
            bool alongRows = orientation == 90 || orientation == 270;
            int lineLength = alongRows ? this.width : this.height;
            int lineCount = alongRows ? this.height : this.width;
            int fixedCoord;
            switch (orientation)
            {
                case 90:
                case 180:
                    // For 90 and 180, BuildRuns reads pixels forward, so runs start at index 0.
                    // Other orientations read backward, so runs start at lineLength-1. Decoders
                    // receive this start as the fixed coordinate.
                    fixedCoord = 0;
                    break;
                default:
                    fixedCoord = lineLength - 1;
                    break;
            }
            // Allocated once per call and reused for every line; only the first mergedCount
            // entries are valid.
            int[] mergedRuns = new int[runs.Length];
            int[] pixels = new int[lineLength];
            int step = scanStep;
            int fineCountdown = 0;
            int line = 0;
            while (line < lineCount)
            {
                int x = alongRows ? fixedCoord : line;
                int y = alongRows ? line : fixedCoord;
                int runCount = this.BuildRuns(x, y, runs, threshold, orientation, pixels);
                int mergedCount = runCount;
                // Merging one-pixel gaps is tried only at threshold 128. The decoders then see the
                // line twice, merged and unmerged.
                if (threshold == 128)
                {
                    mergedCount = this.MergeThinRuns(runs, runCount, mergedRuns);
                }
                // 32767 is the start value. If no decoder reports less, moduleStep becomes 4095,
                // which leaves the step as it is.
                int minResult = 32767;
                foreach (BarcodeDecoder decoder in decoders)
                {
                    int result = decoder.ScanRow(x, y, runCount, runs, orientation, threshold);
                    if (result < minResult)
                    {
                        minResult = result;
                    }
                    if (mergedCount != runCount)
                    {
                        result = decoder.ScanRow(x, y, mergedCount, mergedRuns, orientation, threshold);
                        if (result < minResult)
                        {
                            minResult = result;
                        }
                    }
                    // Both calls get the current line index, once with true and once with false,
                    // after each decoder has seen that line.
                    decoder.RemoveStaleCandidates(line, true);
                    decoder.RemoveStaleCandidates(line, false);
                }
                // Example with scanStep 8: a decoder result of 24 gives moduleStep 3, so the step
                // drops to 3 and the countdown is set to 8. The step returns to 8 only after eight
                // lines in a row with moduleStep of at least 8. A smaller moduleStep during fine
                // scanning lowers the step again and restarts the countdown.
                int moduleStep = minResult / 8;
                if (moduleStep == 0)
                {
                    moduleStep = 1;
                }
                if (moduleStep < scanStep)
                {
                    fineCountdown = 8;
                    if (moduleStep < step)
                    {
                        step = moduleStep;
                    }
                }
                else if (fineCountdown > 0 && --fineCountdown == 0)
                {
                    step = scanStep;
                }
                line += step;
            }
            return threshold;
        }

        /// <summary>
        /// Joins each dark run (odd index) that is followed by a one-pixel light run with the dark
        /// run after it, keeping the dark and light parity. Example: runs [3,2,1,4,5] become
        /// [3,7,5] and it returns 3. Reading runs[i+1] at the end is safe because BuildRuns leaves
        /// a zero at runs[runCount].
        /// </summary>
        private int MergeThinRuns(int[] runs, int runCount, int[] merged)
        {
            int count = 0;
            int i = 0;
            while (i < runCount)
            {
                if (i % 2 == 1 && runs[i + 1] == 1)
                {
                    merged[count++] = runs[i] + 1 + runs[i + 2];
                    i += 3;
                }
                else
                {
                    merged[count++] = runs[i];
                    i++;
                }
            }
            return count;
        }

        /// <summary>
        /// Walks the two edge lines of a linked pair in step. For each pair of points it moves the
        /// ends inward onto dark pixels, traces the line between them and passes the runs to the
        /// decoder. Each line's group value is used as the gray threshold at its end.
        /// </summary>
        private void ScanBetween(BarcodeDecoder decoder, LineCandidate first, LineCandidate second, int[] runs, int mode)
        {
            int angle = first.GetAngle();
            int firstLevel = first.GetGroup();
            int secondLevel = second.GetGroup();
            // For angles 90 and 270 the edge lines run along y and give x as slope*y+intercept.
            // For other angles they run along x and give y.
            bool alongY = angle == 90 || angle == 270;
            int start1 = alongY ? ((int)first.GetStartPoint().Y) : ((int)first.GetStartPoint().X);
            int end1 = alongY ? ((int)first.GetEndPoint().Y) : ((int)first.GetEndPoint().X);
            int start2 = alongY ? ((int)second.GetStartPoint().Y) : ((int)second.GetStartPoint().X);
            int end2 = alongY ? ((int)second.GetEndPoint().Y) : ((int)second.GetEndPoint().X);
            int span1 = end1 - start1;
            int span2 = end2 - start2;
            // Swaps the end points so start <= end before the ranges are compared.
            if (span1 < 0)
            {
                int swap = end1;
                end1 = start1;
                start1 = swap;
                span1 = -span1;
            }
            if (span2 < 0)
            {
                int swap = end2;
                end2 = start2;
                start2 = swap;
                span2 = -span2;
            }
            int steps;
            if (mode == 0)
            {
                // Both lines get the shared range. Example: first spans y 10..50 and second
                // 20..60, so both walk 20..50 (steps 30). Ranges that do not overlap return at
                // once.
                start1 = Math.Max(start1, start2);
                start2 = Math.Max(start1, start2);
                end1 = Math.Min(end1, end2);
                end2 = Math.Min(end1, end2);
                steps = end1 - start1;
                if (steps < 0)
                {
                    return;
                }
            }
            else
            {
                // Mode 1 pairs the i-th point of each line from its own start, over the shorter
                // span.
                steps = Math.Min(span1, span2);
            }
            for (int i = 0; i <= steps; i++)
            {
                int x1;
                int y1;
                int x2;
                int y2;
                if (alongY)
                {
                    y1 = start1 + i;
                    x1 = (int)(first.GetSlope() * y1 + first.GetIntercept());
                    y2 = start2 + i;
                    x2 = (int)(second.GetSlope() * y2 + second.GetIntercept());
                }
                else
                {
                    x1 = start1 + i;
                    y1 = (int)(first.GetSlope() * x1 + first.GetIntercept());
                    x2 = start2 + i;
                    y2 = (int)(second.GetSlope() * x2 + second.GetIntercept());
                }
                // Pairs with either point outside the image are skipped.
                if (x1 >= 0 && x1 < this.width && y1 >= 0 && y1 < this.height && x2 >= 0 && x2 < this.width && y2 >= 0 && y2 < this.height)
                {
                    // Moves each point inward along the scan direction while the pixel is at or
                    // above its line's threshold, so a trace that started on light begins and ends
                    // on the first dark pixel found.
                    if (angle == 90)
                    {
                        if (this.IsAtOrAbove(x1, y1, firstLevel))
                        {
                            while (++x1 < this.width && this.IsAtOrAbove(x1, y1, firstLevel))
                            {
                            }
                        }
                        if (this.IsAtOrAbove(x2, y2, secondLevel))
                        {
                            while (--x2 >= 0 && this.IsAtOrAbove(x2, y2, secondLevel))
                            {
                            }
                        }
                    }
                    else if (angle == 180)
                    {
                        if (this.IsAtOrAbove(x1, y1, firstLevel))
                        {
                            while (++y1 < this.height && this.IsAtOrAbove(x1, y1, firstLevel))
                            {
                            }
                        }
                        if (this.IsAtOrAbove(x2, y2, secondLevel))
                        {
                            while (--y2 >= 0 && this.IsAtOrAbove(x2, y2, secondLevel))
                            {
                            }
                        }
                    }
                    else if (angle == 270)
                    {
                        if (this.IsAtOrAbove(x1, y1, firstLevel))
                        {
                            while (--x1 >= 0 && this.IsAtOrAbove(x1, y1, firstLevel))
                            {
                            }
                        }
                        if (this.IsAtOrAbove(x2, y2, secondLevel))
                        {
                            while (++x2 < this.width && this.IsAtOrAbove(x2, y2, secondLevel))
                            {
                            }
                        }
                    }
                    else if (angle == 360)
                    {
                        if (this.IsAtOrAbove(x1, y1, firstLevel))
                        {
                            while (--y1 >= 0 && this.IsAtOrAbove(x1, y1, firstLevel))
                            {
                            }
                        }
                        if (this.IsAtOrAbove(x2, y2, secondLevel))
                        {
                            while (++y2 < this.height && this.IsAtOrAbove(x2, y2, secondLevel))
                            {
                            }
                        }
                    }
                    // The threshold changes linearly from firstLevel to secondLevel along the
                    // trace. The returned count is the number of runs.
                    int count = this.TraceLine(x1, y1, x2, y2, runs, firstLevel, secondLevel);
                    // A count the decoder rejects gets two repairs: first one-pixel runs are
                    // folded in, then a smoothed retrace is tried. If neither helps, the pair is
                    // skipped.
                    if (decoder.ComputeIndex(count) == -1)
                    {
                        int thinRuns = 0;
                        // Marks one-pixel runs that follow a run wider than one. A marked run is
                        // -1, so the run after it cannot be marked, and no two marks are ever next
                        // to each other.
                        for (int k = 1; k < count - 1; k++)
                        {
                            if (runs[k] == 1 && runs[k - 1] > 1)
                            {
                                runs[k] = -1;
                                thinRuns++;
                            }
                        }
                        if (decoder.ComputeIndex(count - 2 * thinRuns) != -1)
                        {
                            int shift = 0;
                            // Folds each marked run and the run after it into the run before it,
                            // shifting the rest left. Example: [5,3,1,2,4] with index 2 marked
                            // gives [5,6,4] and a count of 3.
                            for (int k = 1; k < count; k++)
                            {
                                if (runs[k] == -1)
                                {
                                    runs[k - 1 - shift] += runs[k + 1] + 1;
                                    k++;
                                    shift += 2;
                                }
                                else
                                {
                                    runs[k - shift] = runs[k];
                                }
                            }
                            count -= thinRuns * 2;
                        }
                        else
                        {
                            // The smoothed trace overwrites the marked buffer from index 0.
                            count = this.TraceLineSmooth(x1, y1, x2, y2, runs, firstLevel, secondLevel);
                            if (decoder.ComputeIndex(count) == -1)
                            {
                                continue;
                            }
                        }
                    }
                    decoder.DecodeRow(count, runs, first, second);
                }
            }
            if (decoder is Code128Reader || decoder is Ean13Reader)
            {
                // Code128 and EAN-13 decoders get one more call with count -1 and a null buffer
                // after the walk. An early return on lines that do not overlap skips this call.
                decoder.DecodeRow(-1, null, first, second);
            }
        }

        /// <summary>
        /// Reads one row (orientation 90/270, at y) or one column (at x) and turns it into run
        /// lengths. runs[0] counts leading light pixels, odd indices hold dark runs and even
        /// indices light runs, and runs[count] is set to 0. Example: light,light,dark,light gives
        /// [2,1,1,0] and returns 3.
        /// </summary>
        internal int BuildRuns(int x, int y, int[] runs, int threshold, int orientation, int[] pixels)
        {
            int length = 0;
            switch (orientation)
            {
                case 90:
                case 270:
                    this.image.FillRow(y, pixels);
                    // Once foundCandidates is set, parts of the line inside found barcodes are
                    // painted 255 before thresholding.
                    if (this.foundCandidates != null)
                    {
                        this.MarkHorizontalSpans(y, pixels);
                    }
                    length = this.width;
                    break;
                default:
                    this.image.FillColumn(x, pixels);
                    if (this.foundCandidates != null)
                    {
                        this.MarkVerticalSpans(x, pixels);
                    }
                    length = this.height;
                    break;
            }
            runs[0] = 0;
            int count = 0;
            bool histogramDone = this.grayHistogram.IsComputed();
            int currentColor = 1;
            for (int i = 0; i < length; i++)
            {
                int gray;
                switch (orientation)
                {
                    case 90:
                    case 180:
                        gray = pixels[i];
                        break;
                    default:
                        // Orientations other than 90 and 180 read the line backwards, from the
                        // last pixel to the first.
                        gray = pixels[length - 1 - i];
                        break;
                }
                if (!histogramDone)
                {
                    // The histogram counts every pixel of every line scanned until it is computed,
                    // and this includes pixels already painted 255.
                    this.grayHistogram.histogram[gray]++;
                }
                // Below the threshold is dark (0); at or above it is light (1).
                int color = (gray < threshold) ? 0 : 1;
                if (color != currentColor)
                {
                    currentColor = color;
                    runs[++count] = 0;
                }
                runs[count]++;
            }
            runs[++count] = 0;
            return count;
        }

        /// <summary>
        /// The default trace: exact sampling, with isolated one-pixel specks folded into the run
        /// before them.
        /// </summary>
        internal int TraceLine(int x1, int y1, int x2, int y2, int[] runs, int startThreshold, int endThreshold)
        {
            return this.TraceLineExact(x1, y1, x2, y2, runs, startThreshold, endThreshold, true);
        }

        /// <summary>
        /// Traces a 4-connected Bresenham path from (x1,y1) to (x2,y2) into runs. Unlike BuildRuns,
        /// runs[0] holds dark pixels, so even indices are dark. Pixels outside the image count as
        /// light. Returns the number of runs and writes a zero after the last one.
        /// </summary>
        internal int TraceLineExact(int x1, int y1, int x2, int y2, int[] runs, int startThreshold, int endThreshold, bool mergeIsolated)
        {
            int dx = Math.Abs(x2 - x1);
            int dy = Math.Abs(y2 - y1);
            bool xMajor = dx > dy;
            int major = xMajor ? dx : dy;
            int minor = xMajor ? dy : dx;
            int error = major / 2;
            int x = x1;
            int y = y1;
            int count = 0;
            int color = 0;
            runs[0] = 0;
            // The threshold stays fixed when both ends share it or when the signed sum of the
            // deltas is zero, which also avoids dividing by zero below.
            bool constantThreshold = startThreshold == endThreshold || x2 - x1 + (y2 - y1) == 0;
            int threshold = startThreshold;
            int lastX = 0;
            int lastY = 0;
            while (true)
            {
                if (!constantThreshold)
                {
                    // Changes linearly from startThreshold at the first pixel to endThreshold at
                    // the last. Example: start 100, end 140, from (0,0) to (10,0): at x=5 the
                    // threshold is 140 + (-40)*5/10 = 120.
                    threshold = endThreshold + (startThreshold - endThreshold) * (x2 - x + y2 - y) / (x2 - x1 + y2 - y1);
                }
                int pixel;
                if (x >= 0 && y >= 0 && x < this.width && y < this.height)
                {
                    pixel = this.ClassifyPixel(x, y, threshold);
                }
                else
                {
                    pixel = 1;
                }
                if (pixel != color)
                {
                    color = pixel;
                    // When a run closes at one pixel and that pixel differs from all eight of its
                    // neighbours, it is treated as noise. count steps back and the previous run of
                    // the new colour absorbs it. Example: [4,1] followed by a dark pixel becomes
                    // [6].
                    if (runs[count] == 1 && count > 0 && mergeIsolated && this.IsIsolated(lastX, lastY, threshold))
                    {
                        runs[--count] += 1;
                    }
                    else
                    {
                        runs[++count] = 0;
                    }
                }
                runs[count]++;
                lastX = x;
                lastY = y;
                // Bresenham error term: it starts at major/2, loses minor on each step, and once
                // negative calls for a step on the minor axis as well.
                bool stepMinor = false;
                error -= minor;
                if (error < 0)
                {
                    stepMinor = true;
                    error += major;
                }
                int nextPixel;
                if (xMajor)
                {
                    if (x == x2)
                    {
                        break;
                    }
                    if (x2 > x1)
                    {
                        x++;
                    }
                    else
                    {
                        x--;
                    }
                    // Before a minor-axis step, the pixel reached by the major step alone is
                    // sampled too. Diagonal moves therefore pass through an extra pixel, and a
                    // path covers about dx+dy+1 pixels.
                    if (stepMinor)
                    {
                        if (x >= 0 && y >= 0 && x < this.width && y < this.height)
                        {
                            nextPixel = this.ClassifyPixel(x, y, threshold);
                        }
                        else
                        {
                            nextPixel = 1;
                        }
                        if (nextPixel != color)
                        {
                            color = nextPixel;
                            if (runs[count] == 1 && count > 0 && mergeIsolated && this.IsIsolated(lastX, lastY, threshold))
                            {
                                runs[--count] += 1;
                            }
                            else
                            {
                                runs[++count] = 0;
                            }
                        }
                        runs[count]++;
                        lastX = x;
                        lastY = y;
                        if (y2 > y1)
                        {
                            y++;
                        }
                        else
                        {
                            y--;
                        }
                    }
                }
                else
                {
                    if (y == y2)
                    {
                        break;
                    }
                    if (y2 > y1)
                    {
                        y++;
                    }
                    else
                    {
                        y--;
                    }
                    if (stepMinor)
                    {
                        if (x >= 0 && y >= 0 && x < this.width && y < this.height)
                        {
                            nextPixel = this.ClassifyPixel(x, y, threshold);
                        }
                        else
                        {
                            nextPixel = 1;
                        }
                        if (nextPixel != color)
                        {
                            color = nextPixel;
                            if (runs[count] == 1 && count > 0 && mergeIsolated && this.IsIsolated(lastX, lastY, threshold))
                            {
                                runs[--count] += 1;
                            }
                            else
                            {
                                count++;
                                runs[count] = 0;
                            }
                        }
                        runs[count]++;
                        lastX = x;
                        lastY = y;
                        if (x2 > x1)
                        {
                            x++;
                        }
                        else
                        {
                            x--;
                        }
                    }
                }
            }
            // Closes the last run with a zero entry; the returned value is the number of runs.
            runs[++count] = 0;
            return count;
        }

        /// <summary>
        /// Same walk and threshold change as TraceLineExact, but with no extra corner samples and
        /// no speck merging. Each sample is dark only when the pixel and both neighbours across the
        /// major axis are all dark. Pixels in the outermost border count as light.
        /// </summary>
        internal int TraceLineSmooth(int x1, int y1, int x2, int y2, int[] runs, int startThreshold, int endThreshold)
        {
            int dx = Math.Abs(x2 - x1);
            int dy = Math.Abs(y2 - y1);
            bool xMajor = dx > dy;
            int major = xMajor ? dx : dy;
            int minor = xMajor ? dy : dx;
            int error = major / 2;
            int x = x1;
            int y = y1;
            int count = 0;
            int color = 0;
            runs[0] = 0;
            bool constantThreshold = startThreshold == endThreshold || x2 - x1 + y2 - y1 == 0;
            int threshold = startThreshold;
            while (true)
            {
                if (!constantThreshold)
                {
                    threshold = endThreshold + (startThreshold - endThreshold) * (x2 - x + y2 - y) / (x2 - x1 + y2 - y1);
                }
                int pixel;
                if (x >= 1 && y >= 1 && x < this.width - 1 && y < this.height - 1)
                {
                    pixel = this.ClassifyPixel(x, y, threshold);
                    if (xMajor)
                    {
                        pixel += this.ClassifyPixel(x, y - 1, threshold);
                        pixel += this.ClassifyPixel(x, y + 1, threshold);
                    }
                    else
                    {
                        pixel += this.ClassifyPixel(x - 1, y, threshold);
                        pixel += this.ClassifyPixel(x + 1, y, threshold);
                    }
                    // The sum is 0 only when all three samples are dark; any light sample makes
                    // the point light.
                    if (pixel > 0)
                    {
                        pixel = 1;
                    }
                }
                else
                {
                    pixel = 1;
                }
                if (pixel != color)
                {
                    color = pixel;
                    runs[++count] = 0;
                }
                runs[count]++;
                bool stepMinor = false;
                error -= minor;
                if (error < 0)
                {
                    stepMinor = true;
                    error += major;
                }
                if (xMajor)
                {
                    if (x == x2)
                    {
                        break;
                    }
                    if (x2 > x1)
                    {
                        x++;
                    }
                    else
                    {
                        x--;
                    }
                    if (stepMinor)
                    {
                        if (y2 > y1)
                        {
                            y++;
                        }
                        else
                        {
                            y--;
                        }
                    }
                }
                else
                {
                    if (y == y2)
                    {
                        break;
                    }
                    if (y2 > y1)
                    {
                        y++;
                    }
                    else
                    {
                        y--;
                    }
                    if (stepMinor)
                    {
                        if (x2 > x1)
                        {
                            x++;
                        }
                        else
                        {
                            x--;
                        }
                    }
                }
            }
            runs[++count] = 0;
            return count;
        }

        /// <summary>
        /// For each found candidate whose bounding box covers column x, paints column pixels 255
        /// between two limits. The top limit moves down from the box top while region.Accepts is
        /// true. The bottom limit moves up from the box bottom the same way. The bottom index
        /// itself is not painted.
        /// </summary>
        internal void MarkVerticalSpans(int x, int[] pixels)
        {
            IEnumerator enumerator = this.foundCandidates.GetEnumerator();
            {
                while (enumerator.MoveNext())
                {
                    Candidate candidate = (Candidate)enumerator.Current;
                    BarElement bounds = candidate.GetBounds();
                    if (x >= bounds.X && x < bounds.X + bounds.Width)
                    {
                        PolygonRegion region = candidate.GetRegion();
                        int top = bounds.Y;
                        while (top < bounds.Y + bounds.Height - 1 && region.Accepts(x, top))
                        {
                            top++;
                        }
                        if (top < 0)
                        {
                            top = 0;
                        }
                        int bottom = bounds.Y + bounds.Height - 1;
                        while (bottom > bounds.Y && region.Accepts(x, bottom))
                        {
                            bottom--;
                        }
                        // Keeps the painting loop within the column buffer.
                        if (bottom >= pixels.Length)
                        {
                            bottom = pixels.Length;
                        }
                        for (int i = top; i < bottom; i++)
                        {
                            pixels[i] = 255;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row counterpart of MarkVerticalSpans: it walks left and right in from the box at row y
        /// and whitens the indices in between.
        /// </summary>
        internal void MarkHorizontalSpans(int y, int[] pixels)
        {
            IEnumerator enumerator = this.foundCandidates.GetEnumerator();
            {
                while (enumerator.MoveNext())
                {
                    Candidate candidate = (Candidate)enumerator.Current;
                    BarElement bounds = candidate.GetBounds();
                    if (y >= bounds.Y && y < bounds.Y + bounds.Height)
                    {
                        PolygonRegion region = candidate.GetRegion();
                        int left = bounds.X;
                        while (left < bounds.X + bounds.Width - 1 && region.Accepts(left, y))
                        {
                            left++;
                        }
                        if (left < 0)
                        {
                            left = 0;
                        }
                        int right = bounds.X + bounds.Width - 1;
                        while (right > bounds.X && region.Accepts(right, y))
                        {
                            right--;
                        }
                        // Keeps the painting loop within the row buffer; as in the column version,
                        // the index at right is not painted.
                        if (right >= pixels.Length)
                        {
                            right = pixels.Length;
                        }
                        for (int i = left; i < right; i++)
                        {
                            pixels[i] = 255;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as any segment box of the line intersects any found candidate's region. It
        /// enumerates foundCandidates, so it is only used once Trace has set that list.
        /// </summary>
        internal bool OverlapsRegion(LineCandidate line)
        {
            IEnumerator enumerator = this.foundCandidates.GetEnumerator();
            {
                while (enumerator.MoveNext())
                {
                    PolygonRegion region = ((Candidate)enumerator.Current).GetRegion();
                    ArrayList segments = line.GetSegments();
                    int i = 0;
                    while (i < segments.Count)
                    {
                        BarElement segment = (BarElement)segments[i];
                        if (region.IntersectsBox(segment))
                        {
                            return true;
                        }
                        i++;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only for an interior pixel whose eight neighbours all classify differently from it.
        /// Pixels on the image border always give false, so specks there are never merged.
        /// </summary>
        private bool IsIsolated(int x, int y, int threshold)
        {
            if (x > 0 && y > 0 && x < this.width - 1 && y < this.height - 1)
            {
                int center = this.ClassifyPixel(x, y, threshold);
                return this.ClassifyPixel(x - 1, y - 1, threshold) != center
                    && this.ClassifyPixel(x, y - 1, threshold) != center
                    && this.ClassifyPixel(x + 1, y - 1, threshold) != center
                    && this.ClassifyPixel(x - 1, y, threshold) != center
                    && this.ClassifyPixel(x + 1, y, threshold) != center
                    && this.ClassifyPixel(x - 1, y + 1, threshold) != center
                    && this.ClassifyPixel(x, y + 1, threshold) != center
                    && this.ClassifyPixel(x + 1, y + 1, threshold) != center;
            }
            return false;
        }

        /// <summary>
        /// No bounds check here, unlike GetPixel; callers keep x and y inside the image themselves.
        /// </summary>
        internal bool IsAtOrAbove(int x, int y, int threshold)
        {
            return this.image.GetGray(x, y) >= threshold;
        }

        internal bool IsBelow(int x, int y, int threshold)
        {
            return this.image.GetGray(x, y) < threshold;
        }

        /// <summary>
        /// Returns 0 for dark (below threshold) and 1 for light, the same colour codes the run
        /// builders use.
        /// </summary>
        internal int ClassifyPixel(int x, int y, int threshold)
        {
            if (this.image.GetGray(x, y) < threshold)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Coordinates outside the image read as 255, the same as white.
        /// </summary>
        internal int GetPixel(int x, int y)
        {
            if (x >= 0 && y >= 0 && x < this.width && y < this.height)
            {
                return this.image.GetGray(x, y);
            }
            return 255;
        }

        /// <summary>
        /// Keeps the first of each group of duplicates and preserves input order. Each candidate is
        /// compared with every one kept so far, so the work grows with the square of the count.
        /// </summary>
        private ArrayList RemoveDuplicates(ArrayList candidates)
        {
            ArrayList unique = new ArrayList();
            foreach (Candidate candidate in candidates)
            {
                bool duplicate = false;
                IEnumerator enumerator = unique.GetEnumerator();
                {
                    while (enumerator.MoveNext())
                    {
                        Candidate kept = (Candidate)enumerator.Current;
                        if (this.IsDuplicate(candidate, kept))
                        {
                            duplicate = true;
                            break;
                        }
                    }
                }
                if (!duplicate)
                {
                    unique.Add(candidate);
                }
            }
            return unique;
        }

        private bool IsDuplicate(Candidate first, Candidate second)
        {
            // Duplicates need equal text and intersecting bounding boxes; the same text at a
            // separate place counts as a separate result.
            return first.GetText().Equals(second.GetText()) && this.RegionsOverlap(first.GetRegion(), second.GetRegion());
        }

        private bool RegionsOverlap(PolygonRegion first, PolygonRegion second)
        {
            BarElement firstBounds = first.GetBoundingBox();
            BarElement secondBounds = second.GetBoundingBox();
            // Only the bounding boxes of the two regions are compared, using
            // BarElement.IntersectsWith.
            return firstBounds.IntersectsWith(secondBounds);
        }

        /// <summary>
        /// Read by Trace at its start, so it must be set before Trace is called to take effect.
        /// </summary>
        internal bool IsFineScan
        {
            get
            {
                return this.fineScan;
            }
            set
            {
                this.fineScan = value;
            }
        }
    }
}

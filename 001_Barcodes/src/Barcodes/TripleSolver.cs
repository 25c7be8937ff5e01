/*
 * Reads one QR symbol from three located finder patterns. Read estimates the version from the
 * finder spacing and calls Decode for that version and its two neighbours, returning the first one
 * that works. Decode calls Sample, which fits a perspective mapping with Solve and FindAlignment
 * and thresholds every module centre into a grid. It then reads the format and version bits from
 * that grid, unmasks the data modules into codewords, de-interleaves and Reed-Solomon-corrects
 * each block into data, and hands that to DecodeSegments. The fields size, h, dark, data and bit
 * are shared working state that every attempt overwrites.
 */
using System;
using System.Text;

namespace Barcodes
{
    /// <summary>
    /// Reads one QR symbol from its three finders (top-left, top-right, bottom-left): samples the
    /// module grid, reads format and version information, unmasks, corrects each block and
    /// decodes the segments. Throws when any step fails.
    /// </summary>
    internal class TripleSolver
    {
        /// <summary>
        /// For versions 1 to 40, levels L, M, Q, H: EC codewords per block, then block count.
        /// </summary>
        private static readonly int[] ecBlocks = new int[]
        {
            7, 1, 10, 1, 13, 1, 17, 1, 10, 1, 16, 1, 22, 1, 28, 1, 15, 1, 26, 1, 18, 2, 22, 2, 20, 1, 18, 2, 26, 2, 16, 4,
            26, 1, 24, 2, 18, 4, 22, 4, 18, 2, 16, 4, 24, 4, 28, 4, 20, 2, 18, 4, 18, 6, 26, 5, 24, 2, 22, 4, 22, 6, 26, 6,
            30, 2, 22, 5, 20, 8, 24, 8, 18, 4, 26, 5, 24, 8, 28, 8, 20, 4, 30, 5, 28, 8, 24, 11, 24, 4, 22, 8, 26, 10, 28, 11,
            26, 4, 22, 9, 24, 12, 22, 16, 30, 4, 24, 9, 20, 16, 24, 16, 22, 6, 24, 10, 30, 12, 24, 18, 24, 6, 28, 10, 24, 17, 30, 16,
            28, 6, 28, 11, 28, 16, 28, 19, 30, 6, 26, 13, 28, 18, 28, 21, 28, 7, 26, 14, 26, 21, 26, 25, 28, 8, 26, 16, 30, 20, 28, 25,
            28, 8, 26, 17, 28, 23, 30, 25, 28, 9, 28, 17, 30, 23, 24, 34, 30, 9, 28, 18, 30, 25, 30, 30, 30, 10, 28, 20, 30, 27, 30, 32,
            26, 12, 28, 21, 30, 29, 30, 35, 28, 12, 28, 23, 28, 34, 30, 37, 30, 12, 28, 25, 30, 34, 30, 40, 30, 13, 28, 26, 30, 35, 30, 42,
            30, 14, 28, 28, 30, 38, 30, 45, 30, 15, 28, 29, 30, 40, 30, 48, 30, 16, 28, 31, 30, 43, 30, 51, 30, 17, 28, 33, 30, 45, 30, 54,
            30, 18, 28, 35, 30, 48, 30, 57, 30, 19, 28, 37, 30, 51, 30, 60, 30, 19, 28, 38, 30, 53, 30, 63, 30, 20, 28, 40, 30, 56, 30, 66,
            30, 21, 28, 43, 30, 59, 30, 70, 30, 22, 28, 45, 30, 62, 30, 74, 30, 24, 28, 47, 30, 65, 30, 77, 30, 25, 28, 49, 30, 68, 30, 81
        };

        /// <summary>
        /// Index is the alphanumeric character value, 0 to 44, so a pair decodes as first * 45 +
        /// second.
        /// </summary>
        private const string Alphanumeric = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ $%*+-./:";

        /// <summary>
        /// Pixel source; only GetPixel is used, with integer image coordinates.
        /// </summary>
        private Tracer tracer;

        /// <summary>
        /// Pixels whose value is below this count as dark, both in module sampling and in the
        /// alignment search.
        /// </summary>
        private int threshold;

        private ScanPair topLeft;

        private ScanPair topRight;

        private ScanPair bottomLeft;

        /// <summary>
        /// Modules per side, 4 * version + 17, set by Sample before any grid read.
        /// </summary>
        private int size;

        /// <summary>
        /// Maps module coordinates to image coordinates: x = (h0 u + h1 v + h2) / (h6 u + h7 v + 1),
        /// y = (h3 u + h4 v + h5) / (h6 u + h7 v + 1).
        /// </summary>
        private double[] h;

        /// <summary>
        /// Thresholded module grid indexed [row, column], filled by Sample.
        /// </summary>
        private bool[,] dark;

        /// <summary>
        /// Corrected data codewords, one byte per int with the EC codewords removed; Read walks it
        /// most significant bit first.
        /// </summary>
        private int[] data;

        /// <summary>
        /// Bit cursor into data, advanced by Read and reset to zero by DecodeSegments.
        /// </summary>
        private int bit;

        /// <summary>
        /// Only stores its arguments; all the work happens in Read.
        /// </summary>
        internal TripleSolver(Tracer tracer, int threshold, ScanPair topLeft, ScanPair topRight, ScanPair bottomLeft)
        {
            this.tracer = tracer;
            this.threshold = threshold;
            this.topLeft = topLeft;
            this.topRight = topRight;
            this.bottomLeft = bottomLeft;
        }

        /// <summary>
        /// Returns the decoded text with the symbol outline and rotation, or throws when no version
        /// in the tried range decodes.
        /// </summary>
        internal Candidate Read()
        {
            // Finder centres are 3.5 modules in from the sides; the side estimate is rounded to the
            // nearest 4*version+17, and the neighbouring versions are tried too.
            double module = (topLeft.Size + topRight.Size + bottomLeft.Size) / 21.0;
            // Finder centres lie size - 7 modules apart, so adding 7 gives the side. For version
            // 1, with centres 14 modules apart, the side is 21 and (21 - 17) / 4 rounds to 1.
            double side = (topLeft.Distance(topRight) + topLeft.Distance(bottomLeft)) / 2.0 / module + 7.0;
            int version = Math.Max(1, (int)Math.Round((side - 17.0) / 4.0));
            // Candidates outside 1 to 40 are skipped, so an estimate of 1 tries only 1 and 2.
            foreach (int ver in new int[] { version, version - 1, version + 1 })
            {
                if (ver >= 1 && ver <= 40)
                {
                    try
                    {
                        // Any exception from a failed attempt, including out-of-range indexing on
                        // a wrong grid, is swallowed and the next version is tried.
                        return Decode(ver);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            throw new InvalidOperationException("QR");
        }

        private Candidate Decode(int version)
        {
            // Sample must run first, because ReadFormat and ReadVersion read the dark grid it
            // fills.
            Sample(version);
            int format = ReadFormat();
            if (version >= 7)
            {
                // From version 7 up, the version blocks override the estimate; on a mismatch the
                // grid is sampled again at the read size, so the result may use a version other
                // than the one tried.
                int read = ReadVersion();
                if (read != version)
                {
                    version = read;
                    Sample(version);
                    format = ReadFormat();
                }
            }
            // The low three format bits select the mask; the upper two give the EC level used
            // below.
            int mask = format & 7;
            QrVersion layout = new QrVersion(version);
            // Sized generously: the data and EC modules are fewer than size * size.
            int[] codewords = new int[size * size / 8];
            int count = 0;
            // QrVersion yields the data module positions in placement order, starting from null
            // and ending with null.
            for (ImagePoint point = layout.NextModule(null); point != null; point = layout.NextModule(point))
            {
                // XORing with the mask pattern restores the bit that was written before masking.
                int value = (dark[point.Y, point.X] ^ IsMasked(mask, point.Y, point.X)) ? 1 : 0;
                // Bits shift in most significant first; every eighth bit moves on to the next
                // codeword.
                codewords[count >> 3] = (codewords[count >> 3] << 1) | value;
                count++;
            }
            // Remainder bits after the last whole codeword are dropped.
            int total = count / 8;
            // Format bits 3 and 4 hold the level as M=00, L=01, H=10, Q=11, and the lookup remaps
            // them to the table's L, M, Q, H order. For example, format >> 3 = 2 (H) gives index
            // 3. Each entry takes two ints, hence * 2.
            int entry = ((version - 1) * 4 + new int[] { 1, 0, 3, 2 }[format >> 3]) * 2;
            int ecCount = ecBlocks[entry];
            int blockCount = ecBlocks[entry + 1];
            int shortLength = total / blockCount;
            // The blocks from longFrom on carry one extra data codeword. For example, 100
            // codewords in 3 blocks gives short length 33 and longFrom = 2, so the block lengths
            // are 33, 33 and 34.
            int longFrom = blockCount - total % blockCount;
            int[][] blocks = new int[blockCount][];
            for (int b = 0; b < blockCount; b++)
            {
                blocks[b] = new int[shortLength + (b >= longFrom ? 1 : 0)];
            }
            // Data codewords are interleaved first, the longer blocks taking one more at the end,
            // then the EC codewords.
            int next = 0;
            // The loop runs one index past the short data length so the long blocks get their
            // extra codeword; the test on the next lines skips the short blocks there.
            for (int i = 0; i <= shortLength - ecCount; i++)
            {
                for (int b = 0; b < blockCount; b++)
                {
                    if (i < blocks[b].Length - ecCount)
                    {
                        blocks[b][i] = codewords[next++];
                    }
                }
            }
            // EC codewords are the same in number for every block, so they interleave evenly and
            // fill each block's tail.
            for (int i = 0; i < ecCount; i++)
            {
                for (int b = 0; b < blockCount; b++)
                {
                    blocks[b][blocks[b].Length - ecCount + i] = codewords[next++];
                }
            }
            ReedSolomonDecoder corrector = new ReedSolomonDecoder(false);
            data = new int[total - ecCount * blockCount];
            next = 0;
            for (int b = 0; b < blockCount; b++)
            {
                int dataCount = blocks[b].Length - ecCount;
                // A negative result is taken as an uncorrectable block and fails this version
                // attempt.
                if (corrector.DecodeRow(blocks[b], dataCount, ecCount) < 0)
                {
                    throw new InvalidOperationException("QR");
                }
                // Only the data part of each corrected block is kept, concatenated in block order.
                Array.Copy(blocks[b], 0, data, next, dataCount);
                next += dataCount;
            }
            string text = DecodeSegments(version);
            int[] xs = new int[4];
            int[] ys = new int[4];
            for (int k = 0; k < 4; k++)
            {
                // Corners in module space are (0,0), (size,0), (size,size) and (0,size), mapped to
                // image points in that order and truncated to int.
                double[] corner = Map(k == 1 || k == 2 ? size : 0, k >= 2 ? size : 0);
                xs[k] = (int)corner[0];
                ys[k] = (int)corner[1];
            }
            // Quarter turns of the top edge's direction. An edge pointing along +x gives 0, along
            // +y gives 1, and along -y gives -1, which + 4 and % 4 turn into 3.
            int rotation = ((int)Math.Round(Math.Atan2(topRight.Y - topLeft.Y, topRight.X - topLeft.X) * 2.0 / Math.PI) + 4) % 4;
            return new Candidate(text, new PolygonRegion(xs, ys, 4), rotation, 5, threshold);
        }

        /// <summary>
        /// Fits the module-to-image mapping to the three finder centres and the bottom-right
        /// alignment pattern (or, without one, the fourth corner of the parallelogram) and reads
        /// every module centre.
        /// </summary>
        private void Sample(int version)
        {
            // The version fixes the grid size, and the finder centres sit 3.5 modules in from each
            // side.
            size = version * 4 + 17;
            double far = size - 3.5;
            double[] u = new double[] { 3.5, far, 3.5, far };
            double[] v = new double[] { 3.5, 3.5, far, far };
            // Without a found alignment pattern, the fourth point is the parallelogram's corner,
            // which assumes no perspective there.
            double[] x = new double[] { topLeft.X, topRight.X, bottomLeft.X, topRight.X + bottomLeft.X - topLeft.X };
            double[] y = new double[] { topLeft.Y, topRight.Y, bottomLeft.Y, topRight.Y + bottomLeft.Y - topLeft.Y };
            if (version > 1)
            {
                int[] centres = QrVersion.GetAlignmentPositions(version);
                // The last alignment coordinate is both the row and the column of the bottom-right
                // pattern; + 0.5 moves to its module centre.
                double centre = centres[centres.Length - 1] + 0.5;
                if (FindAlignment(centre, x, y))
                {
                    u[3] = centre;
                    v[3] = centre;
                }
            }
            h = Solve(u, v, x, y);
            dark = new bool[size, size];
            for (int row = 0; row < size; row++)
            {
                for (int column = 0; column < size; column++)
                {
                    // Each module is sampled at its centre, and the mapped point is floored to a
                    // pixel.
                    double[] point = Map(column + 0.5, row + 0.5);
                    dark[row, column] = tracer.GetPixel((int)Math.Floor(point[0]), (int)Math.Floor(point[1])) < threshold;
                }
            }
        }

        /// <summary>
        /// Searches four modules around the expected place for the 5 x 5 alignment pattern (dark
        /// ring, light ring, dark centre) and moves x[3], y[3] to the centre of the best matches.
        /// </summary>
        private bool FindAlignment(double centre, double[] x, double[] y)
        {
            // Module steps between finder centres, used to turn the finder vectors into per-module
            // vectors.
            double step = size - 7;
            double ux = (topRight.X - topLeft.X) / step;
            double uy = (topRight.Y - topLeft.Y) / step;
            double vx = (bottomLeft.X - topLeft.X) / step;
            double vy = (bottomLeft.Y - topLeft.Y) / step;
            // Expected pattern centre, reached by stepping centre - 3.5 modules from the top-left
            // finder along both module axes.
            double ex = topLeft.X + (centre - 3.5) * (ux + vx);
            double ey = topLeft.Y + (centre - 3.5) * (uy + vy);
            // The search box reaches about four modules along the row direction, plus one pixel.
            int radius = (int)(4 * Math.Sqrt(ux * ux + uy * uy)) + 1;
            // A position counts only when at least 21 of its 25 samples match. Positions at the
            // best score are averaged, and a higher score restarts the average.
            int best = 21;
            double sumX = 0;
            double sumY = 0;
            int found = 0;
            for (int py = (int)ey - radius; py <= (int)ey + radius; py++)
            {
                for (int px = (int)ex - radius; px <= (int)ex + radius; px++)
                {
                    int score = 0;
                    for (int i = -2; i <= 2; i++)
                    {
                        for (int j = -2; j <= 2; j++)
                        {
                            bool isDark = tracer.GetPixel((int)Math.Floor(px + 0.5 + i * ux + j * vx), (int)Math.Floor(py + 0.5 + i * uy + j * vy)) < threshold;
                            // The expected colour is dark at the centre and on the outer ring
                            // (Chebyshev distance 0 or 2) and light on the ring at distance 1.
                            if (isDark == (Math.Max(Math.Abs(i), Math.Abs(j)) != 1))
                            {
                                score++;
                            }
                        }
                    }
                    if (score > best)
                    {
                        best = score;
                        sumX = 0;
                        sumY = 0;
                        found = 0;
                    }
                    if (score == best)
                    {
                        sumX += px + 0.5;
                        sumY += py + 0.5;
                        found++;
                    }
                }
            }
            // No position reached 21, so the caller keeps the parallelogram corner.
            if (found == 0)
            {
                return false;
            }
            x[3] = sumX / found;
            y[3] = sumY / found;
            return true;
        }

        /// <summary>
        /// Solves the eight coefficients of the perspective mapping from four point pairs by
        /// Gaussian elimination.
        /// </summary>
        private static double[] Solve(double[] u, double[] v, double[] x, double[] y)
        {
            // Each point pair gives two rows of the augmented 8 x 9 system for h0 to h7, with the
            // denominator's constant fixed at 1.
            double[,] m = new double[8, 9];
            for (int k = 0; k < 4; k++)
            {
                double[] first = new double[] { u[k], v[k], 1, 0, 0, 0, -u[k] * x[k], -v[k] * x[k], x[k] };
                double[] second = new double[] { 0, 0, 0, u[k], v[k], 1, -u[k] * y[k], -v[k] * y[k], y[k] };
                for (int c = 0; c < 9; c++)
                {
                    m[2 * k, c] = first[c];
                    m[2 * k + 1, c] = second[c];
                }
            }
            for (int c = 0; c < 8; c++)
            {
                // Partial pivoting: the row with the largest magnitude in this column is swapped
                // up to limit rounding error.
                int pivot = c;
                for (int r = c + 1; r < 8; r++)
                {
                    if (Math.Abs(m[r, c]) > Math.Abs(m[pivot, c]))
                    {
                        pivot = r;
                    }
                }
                for (int k = 0; k < 9; k++)
                {
                    double swap = m[c, k];
                    m[c, k] = m[pivot, k];
                    m[pivot, k] = swap;
                }
                // Every other row is cleared, not only the rows below, so after the loop the
                // matrix is diagonal and each unknown is its right-hand side over its pivot.
                for (int r = 0; r < 8; r++)
                {
                    if (r != c)
                    {
                        double factor = m[r, c] / m[c, c];
                        for (int k = c; k < 9; k++)
                        {
                            m[r, k] -= factor * m[c, k];
                        }
                    }
                }
            }
            double[] result = new double[8];
            for (int c = 0; c < 8; c++)
            {
                result[c] = m[c, 8] / m[c, c];
            }
            return result;
        }

        private double[] Map(double u, double v)
        {
            double w = h[6] * u + h[7] * v + 1;
            return new double[] { (h[0] * u + h[1] * v + h[2]) / w, (h[3] * u + h[4] * v + h[5]) / w };
        }

        /// <summary>
        /// Grid bit at row, column, with 1 for a dark module.
        /// </summary>
        private int Bit(int row, int column)
        {
            return dark[row, column] ? 1 : 0;
        }

        /// <summary>
        /// Reads both copies of the 15 format bits and returns the 5 data bits (EC level, mask) of
        /// the valid BCH(15,5) codeword, XORed with 0x5412, within three bits of either copy.
        /// </summary>
        private int ReadFormat()
        {
            int first = 0;
            int second = 0;
            // The first copy runs along row 8 and then up column 8 beside the top-left finder,
            // skipping index 6 on each, which gives 8 + 7 = 15 bits.
            for (int i = 0; i <= 8; i++)
            {
                if (i != 6)
                {
                    first = (first << 1) | Bit(8, i);
                }
            }
            for (int i = 7; i >= 0; i--)
            {
                if (i != 6)
                {
                    first = (first << 1) | Bit(i, 8);
                }
            }
            // The second copy is split between the bottom-left (column 8) and top-right (row 8)
            // finders.
            for (int i = 1; i <= 7; i++)
            {
                second = (second << 1) | Bit(size - i, 8);
            }
            for (int i = 8; i >= 1; i--)
            {
                second = (second << 1) | Bit(8, size - i);
            }
            // All 32 valid codewords are tried in turn. The first one within three bit errors of
            // either copy wins, with a remainder of degree below 10 appended to the five data
            // bits.
            for (int value = 0; value < 32; value++)
            {
                int code = ((value << 10) | Remainder(value << 10, 0x537, 10)) ^ 0x5412;
                if (BitCount(code ^ first) <= 3 || BitCount(code ^ second) <= 3)
                {
                    return value;
                }
            }
            // Both copies are too damaged, which fails this version attempt.
            throw new InvalidOperationException("QR");
        }

        /// <summary>
        /// Reads both 18-bit version blocks and returns the version of the valid BCH(18,6)
        /// codeword within three bits of either.
        /// </summary>
        private int ReadVersion()
        {
            int first = 0;
            int second = 0;
            // The first block is a 6 x 3 area beside the top-right finder; the second reads the
            // transposed area beside the bottom-left finder, so both build bits in the same order.
            for (int i = 5; i >= 0; i--)
            {
                for (int j = size - 9; j >= size - 11; j--)
                {
                    first = (first << 1) | Bit(i, j);
                    second = (second << 1) | Bit(j, i);
                }
            }
            // Only versions 7 to 40 carry version blocks, so only those codewords are tried.
            for (int value = 7; value <= 40; value++)
            {
                int code = (value << 12) | Remainder(value << 12, 0x1F25, 12);
                if (BitCount(code ^ first) <= 3 || BitCount(code ^ second) <= 3)
                {
                    return value;
                }
            }
            throw new InvalidOperationException("QR");
        }

        /// <summary>
        /// Remainder of polynomial division over GF(2). The value must stay below 2^31, since the
        /// loop starts at bit 30, and the result has fewer than degree bits.
        /// </summary>
        private static int Remainder(int value, int generator, int degree)
        {
            for (int i = 30; i >= degree; i--)
            {
                if (((value >> i) & 1) != 0)
                {
                    value ^= generator << (i - degree);
                }
            }
            return value;
        }

        /// <summary>
        /// Counts set bits by clearing the lowest one each pass. Applied to an XOR, it gives the
        /// number of differing bits.
        /// </summary>
        private static int BitCount(int value)
        {
            int count = 0;
            for (; value != 0; value &= value - 1)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Here i is the row and j the column. Mask values come from three format bits, so default
        /// covers only 7.
        /// </summary>
        private static bool IsMasked(int mask, int i, int j)
        {
            switch (mask)
            {
                case 0:
                    return (i + j) % 2 == 0;
                case 1:
                    return i % 2 == 0;
                case 2:
                    return j % 3 == 0;
                case 3:
                    return (i + j) % 3 == 0;
                case 4:
                    return (i / 2 + j / 3) % 2 == 0;
                case 5:
                    return (i * j) % 2 + (i * j) % 3 == 0;
                case 6:
                    return ((i * j) % 2 + (i * j) % 3) % 2 == 0;
                default:
                    return ((i + j) % 2 + (i * j) % 3) % 2 == 0;
            }
        }

        /// <summary>
        /// Reads count bits most significant first. For example, bit 5 takes bit 7 - 5 = 2 of
        /// data[0]. Reading past the end throws rather than padding.
        /// </summary>
        private int Read(int count)
        {
            if (bit + count > data.Length * 8)
            {
                throw new InvalidOperationException("QR");
            }
            int value = 0;
            for (int i = 0; i < count; i++, bit++)
            {
                value = (value << 1) | ((data[bit >> 3] >> (7 - (bit & 7))) & 1);
            }
            return value;
        }

        /// <summary>
        /// Decodes numeric, alphanumeric, byte and kanji segments until the terminator or the end
        /// of the data. ECI 26 switches bytes to UTF-8, 20 to Shift JIS; ISO-8859-1 otherwise.
        /// </summary>
        private string DecodeSegments(int version)
        {
            StringBuilder text = new StringBuilder();
            // Byte segments use ISO-8859-1 until an ECI changes it, and the change lasts for the
            // rest of the symbol.
            Encoding encoding = Encoding.GetEncoding(28591);
            // Character count widths grow for versions 1 to 9, 10 to 26 and 27 to 40, and
            // lengthClass adds 2 bits per step.
            int lengthClass = version < 10 ? 0 : (version < 27 ? 1 : 2);
            bit = 0;
            // Fewer than four bits left means no mode indicator fits, so decoding ends as if
            // terminated.
            while (bit + 4 <= data.Length * 8)
            {
                int mode = Read(4);
                if (mode == 0)
                {
                    break;
                }
                if (mode == 7)
                {
                    int eci = Read(8);
                    // An ECI first byte starting with bit 1 then bit 0 takes one more byte, giving
                    // 14 bits; one starting 110 takes two more, giving 21 bits.
                    if ((eci & 0xC0) == 0x80)
                    {
                        eci = ((eci & 0x3F) << 8) | Read(8);
                    }
                    else if ((eci & 0xC0) == 0xC0)
                    {
                        eci = ((eci & 0x1F) << 16) | Read(16);
                    }
                    encoding = Encoding.GetEncoding(eci == 26 ? 65001 : (eci == 20 ? 932 : 28591));
                }
                else if (mode == 3 || mode == 9)
                {
                    // Structured append header, or FNC1 application indicator: skipped.
                    Read(mode == 3 ? 16 : 8);
                }
                else if (mode == 1)
                {
                    // Digits come in groups of three in 10 bits, with a tail of two in 7 bits or
                    // one in 4 bits, hence digits * 3 + 1.
                    for (int count = Read(10 + 2 * lengthClass); count > 0; count -= 3)
                    {
                        int digits = Math.Min(count, 3);
                        // PadLeft keeps leading zeros, so group 7 read for three digits appends
                        // 007.
                        text.Append(Read(digits * 3 + 1).ToString().PadLeft(digits, '0'));
                    }
                }
                else if (mode == 2)
                {
                    for (int count = Read(9 + 2 * lengthClass); count > 0; count -= 2)
                    {
                        if (count == 1)
                        {
                            text.Append(Alphanumeric[Read(6)]);
                        }
                        else
                        {
                            // Two characters come in 11 bits; 779 gives 779 / 45 = 17 (H) and 779
                            // % 45 = 14 (E).
                            int pair = Read(11);
                            text.Append(Alphanumeric[pair / 45]).Append(Alphanumeric[pair % 45]);
                        }
                    }
                }
                else if (mode == 4)
                {
                    // The byte count is 8 bits for versions 1 to 9 and 16 bits otherwise.
                    byte[] bytes = new byte[Read(lengthClass == 0 ? 8 : 16)];
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        bytes[i] = (byte)Read(8);
                    }
                    text.Append(encoding.GetString(bytes));
                }
                else if (mode == 8)
                {
                    byte[] bytes = new byte[Read(8 + 2 * lengthClass) * 2];
                    for (int i = 0; i < bytes.Length; i += 2)
                    {
                        int value = Read(13);
                        // Each 13-bit kanji value is split into a high byte of value / 0xC0 and a
                        // low byte of value % 0xC0, then shifted into Shift JIS. For example, 193
                        // becomes 0x0101 and then 0x8241.
                        value = ((value / 0xC0) << 8) | (value % 0xC0);
                        value += value < 0x1F00 ? 0x8140 : 0xC140;
                        bytes[i] = (byte)(value >> 8);
                        bytes[i + 1] = (byte)value;
                    }
                    text.Append(Encoding.GetEncoding(932).GetString(bytes));
                }
                else if (mode != 5)
                {
                    // Mode 5 falls through with no payload; any other unknown mode fails the
                    // attempt.
                    throw new InvalidOperationException("QR");
                }
            }
            return text.ToString();
        }
    }
}

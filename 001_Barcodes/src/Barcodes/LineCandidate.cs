/*
 * Collects bar runs found along one of four scan directions (angle 90, 180, 270 or 360), fits a
 * straight line through one edge of each run by least squares, and keeps the result as a ScanLine
 * with a typical run size. Runs arrive through AddSegment after CanAccept has checked them against
 * the last run and the fit so far, and the running sums kept by Accumulate feed ComputeSlope and
 * ComputeIntercept. Fit then drops outlying runs and fixes the line, ExtendLine grows it by
 * tracing across it with a Tracer, and CanMerge and IsNear compare candidates with each other. For
 * angles 90 and 270 the fit gives x as a function of y; otherwise it gives y as a function of x.
 */
using System;
using System.Collections;

namespace Barcodes
{
    internal class LineCandidate
    {
        /// <summary>
        /// Set once ExtendLine has run, or at construction by the copying constructor; ExtendLine
        /// returns at once when it is set.
        /// </summary>
        internal bool IsProcessed;

        private int index;

        /// <summary>
        /// Together with angle, selects which edge of each run is fitted; AddSegment, CanAccept and
        /// Fit all use the same choice.
        /// </summary>
        private bool inverted;

        /// <summary>
        /// One of 90, 180, 270 or 360; 90 and 270 make the fit vertical, with x computed from y.
        /// </summary>
        private int angle;

        /// <summary>
        /// Compared by CanMerge: mode 1 requires equal groups other than 128, mode 2 requires
        /// different ones. Also passed twice to Tracer.TraceLine.
        /// </summary>
        private int group;

        private double slope;

        private double intercept;

        /// <summary>
        /// Expected line-to-line distance in units of size; zero on either candidate skips the
        /// distance test in CanMerge.
        /// </summary>
        private double gapRatio;

        /// <summary>
        /// Expected number of runs after the wide leading run in MatchesPattern, which accepts two
        /// more or two fewer; the first elementCount − 3 of them are averaged.
        /// </summary>
        private int elementCount;

        /// <summary>
        /// A value of -1 makes GetSize average totalWidth over the runs; any other value is
        /// returned as is.
        /// </summary>
        private int fixedSize;

        /// <summary>
        /// Sum of run widths (vertical) or heights (horizontal) over the current runs, kept in step
        /// by AddSegment and by removals in Fit.
        /// </summary>
        private int totalWidth;

        /// <summary>
        /// Least-squares sums over the edge points added by AddSegment; Fit subtracts a point's
        /// terms when it drops that run.
        /// </summary>
        private double sumX;

        private double sumY;

        private double sumXY;

        private double sumXX;

        private double sumYY;

        /// <summary>
        /// Makes Fit run once; later calls return true without refitting.
        /// </summary>
        private bool fitted;

        /// <summary>
        /// BarElement runs in the order they were added; CanAccept and IsAligned look at the last
        /// one.
        /// </summary>
        private ArrayList segments;

        /// <summary>
        /// Cache filled by GetMergedRun.
        /// </summary>
        private BarElement mergedRun;

        private ScanLine line;

        /// <summary>
        /// Running total and count behind GetAverageScore.
        /// </summary>
        private int scoreSum;

        private int scoreCount;

        private NeighbourLine neighbour;

        /// <summary>
        /// Created on the first AddChild; null until then, and again after ClearAll.
        /// </summary>
        private ArrayList children;

        /// <summary>
        /// Starts a candidate from its first run. The angle, inverted flag, sums, list and
        /// fixedSize of -1 are all set before AddSegment, since AddSegment reads them to pick the
        /// edge point and to add the width.
        /// </summary>
        internal LineCandidate(int angle, int index, BarElement first, bool inverted, double gapRatio, int elementCount, int group)
        {
            IsProcessed = false;
            this.index = index;
            this.inverted = inverted;
            this.angle = angle;
            this.group = group;
            this.gapRatio = gapRatio;
            this.elementCount = elementCount;
            totalWidth = 0;
            ResetSums();
            fitted = false;
            segments = new ArrayList();
            fixedSize = -1;
            AddSegment(first);
            scoreSum = 0;
            scoreCount = 0;
            children = null;
        }

        /// <summary>
        /// Builds an unfitted copy of the source line, shifted sideways toward +x for 90, +y for
        /// 180, −x for 270 and −y for 360, with the split between x and y following the slope.
        /// </summary>
        internal LineCandidate(int kind, LineCandidate source)
        {
            inverted = false;
            angle = source.angle;
            ResetSums();
            scoreSum = 0;
            scoreCount = 0;
            children = null;
            int factor = kind == 2 ? 20 : 47;
            // The multiplication and division are done in integers before conversion: fixedSize 22
            // with kind 2 gives 22 × 20 / 11 = 40, and any other kind gives 22 × 47 / 11 = 94.
            double offset = source.fixedSize * factor / 11;
            double offsetX = 0d;
            double offsetY = 0d;
            switch (angle)
            {
                case 90:
                    // The offset is split so that |offsetX| + |offsetY| equals it. Offset 40 with
                    // slope 0 gives offsetX 40 and offsetY 0; with slope 1 it gives 20 and 20, and
                    // because the slope is positive offsetY then becomes −20.
                    offsetX = offset / (1d + Math.Abs(source.slope));
                    offsetY = offset - offsetX;
                    if (source.slope > 0d)
                    {
                        offsetY = -offsetY;
                    }
                    break;
                case 180:
                    offsetY = offset / (1d + Math.Abs(source.slope));
                    offsetX = offset - offsetY;
                    if (source.slope > 0d)
                    {
                        offsetX = -offsetX;
                    }
                    break;
                case 270:
                    offsetX = offset / (1d + Math.Abs(source.slope));
                    offsetY = offset - offsetX;
                    offsetX = -offsetX;
                    if (source.slope < 0d)
                    {
                        offsetY = -offsetY;
                    }
                    break;
                case 360:
                    offsetY = offset / (1d + Math.Abs(source.slope));
                    offsetX = offset - offsetY;
                    offsetY = -offsetY;
                    if (source.slope < 0d)
                    {
                        offsetX = -offsetX;
                    }
                    break;
            }
            // All four endpoints move by the same amount, so the copy stays parallel to the source
            // line.
            line = new ScanLine(source.line.GetStartX() + offsetX, source.line.GetStartY() + offsetY, source.line.GetEndX() + offsetX, source.line.GetEndY() + offsetY);
            fitted = false;
        }

        /// <summary>
        /// Creates a candidate on a given line that is already marked processed, so ExtendLine
        /// leaves it alone. It takes the source's current size as its fixed size.
        /// </summary>
        internal LineCandidate(LineCandidate source, ScanLine line, int group)
        {
            IsProcessed = true;
            inverted = false;
            this.group = group;
            ResetSums();
            fitted = false;
            this.line = line;
            scoreSum = 0;
            scoreCount = 0;
            children = null;
            fixedSize = source.GetSize();
        }

        /// <summary>
        /// Creates a candidate on a given line with an empty run list, so GetSize returns 0 until
        /// runs are added.
        /// </summary>
        internal LineCandidate(ScanLine line, int group)
        {
            this.group = group;
            ResetSums();
            segments = new ArrayList();
            scoreSum = 0;
            scoreCount = 0;
            children = null;
            this.line = line;
        }

        /// <summary>
        /// Empties the runs and drops the child list, so GetChildren returns null afterwards;
        /// ClearChildren instead keeps the emptied list.
        /// </summary>
        internal void ClearAll()
        {
            segments.Clear();
            if (children != null)
            {
                children.Clear();
                children = null;
            }
        }

        internal void ClearChildren()
        {
            if (children != null)
            {
                children.Clear();
            }
        }

        /// <summary>
        /// Tests whether a run continues this candidate. The tolerance is size/6 when strict and
        /// size/2 otherwise, in integer division, so size 12 gives 2 or 6. The run must first lie
        /// within tolerance of the last run along the scan axis, which is y when vertical and x
        /// otherwise.
        /// </summary>
        internal bool CanAccept(BarElement element, bool strict)
        {
            bool vertical = angle == 90 || angle == 270;
            BarElement last = (BarElement)segments[segments.Count - 1];
            int tolerance = GetSize() / (strict ? 6 : 2);
            if (vertical)
            {
                if (Math.Abs(element.Y - last.Y) > tolerance)
                {
                    return false;
                }
            }
            else if (Math.Abs(element.X - last.X) > tolerance)
            {
                return false;
            }
            // With one run there is no fit yet. Strict mode needs the across-axis position and the
            // width (or height) to match the last run; loose mode needs only the two spans to
            // overlap.
            if (segments.Count == 1)
            {
                if (strict)
                {
                    if (vertical)
                    {
                        return Math.Abs(element.X - last.X) < tolerance && Math.Abs(element.Width - last.Width) < tolerance;
                    }
                    return Math.Abs(element.Y - last.Y) < tolerance && Math.Abs(element.Height - last.Height) < tolerance;
                }
                if (vertical)
                {
                    // Overlap test on inclusive spans: the last run starts no later than this run
                    // ends, and this run starts no later than the last run ends.
                    return last.X <= element.X + element.Width - 1 && !(element.X > last.X + last.Width - 1);
                }

                return last.Y <= element.Y + element.Height - 1 && !(element.Y > last.Y + last.Height - 1);
            }
            // With two or more runs, the across-axis position predicted by the running fit is
            // compared with the same edge AddSegment records: the left or top edge for these
            // combinations, and the right or bottom edge otherwise.
            if (vertical)
            {
                double expectedX = ComputeSlope(vertical) * element.Y + ComputeIntercept(vertical);
                if (inverted && angle == 90 || !inverted && angle == 270)
                {
                    return Math.Abs(element.X - expectedX) < tolerance;
                }
                return Math.Abs(element.X + element.Width - 1 - expectedX) < tolerance;
            }
            double expectedY = ComputeSlope(vertical) * element.X + ComputeIntercept(vertical);
            if (inverted && angle == 180 || !inverted && angle == 360)
            {
                return Math.Abs(element.Y - expectedY) < tolerance;
            }
            return Math.Abs(element.Y + element.Height - 1 - expectedY) < tolerance;
        }

        /// <summary>
        /// Decides whether other can join this candidate as the next line in the scan direction.
        /// Groups are checked by mode, and other mode values skip that check. Order, size, slope,
        /// gap and neighbour direction follow. Symbology 13 or 14 switches the last step to a
        /// paired test on the distance between centers.
        /// </summary>
        internal bool CanMerge(LineCandidate other, int mode, int symbology)
        {
            if (angle != other.GetAngle())
            {
                return false;
            }
            int otherGroup = other.GetGroup();
            if (mode == 1)
            {
                if (group != otherGroup || group == 128)
                {
                    return false;
                }
            }
            else if (mode == 2 && group == otherGroup)
            {
                return false;
            }
            double centerX = (GetStartPoint().X + GetEndPoint().X) / 2d;
            double centerY = (GetStartPoint().Y + GetEndPoint().Y) / 2d;
            double otherCenterX = (other.GetStartPoint().X + other.GetEndPoint().X) / 2d;
            double otherCenterY = (other.GetStartPoint().Y + other.GetEndPoint().Y) / 2d;

            // Other must lie further along the angle: its center has larger x for 90, larger y for
            // 180, smaller x for 270 and smaller y for 360.
            switch (angle)
            {
                case 90:
                    if (centerX >= otherCenterX)
                    {
                        return false;
                    }
                    break;
                case 180:
                    if (centerY >= otherCenterY)
                    {
                        return false;
                    }
                    break;
                case 270:
                    if (centerX <= otherCenterX)
                    {
                        return false;
                    }
                    break;
                case 360:
                    if (centerY <= otherCenterY)
                    {
                        return false;
                    }
                    break;
            }

            bool vertical = angle == 90 || angle == 270;
            bool paired = symbology == 13 || symbology == 14;
            int otherSize = other.GetSize();
            // Allowed size range around other's size, in integer arithmetic: other size 30 gives
            // 24 to 33 when paired and 20 to 60 otherwise.
            int maxSize = paired ? otherSize * 11 / 10 : otherSize * 2;
            int minSize = paired ? otherSize * 8 / 10 : otherSize * 2 / 3;
            if (GetSize() < minSize || GetSize() > maxSize)
            {
                return false;
            }

            if (!paired && Math.Abs(GetSlope() - other.GetSlope()) > 0.3)
            {
                return false;
            }
            // The distance between the two fitted lines, both evaluated at this candidate's start
            // coordinate, must be within 4 sizes of each candidate's size × gapRatio.
            if (gapRatio != 0d && other.gapRatio != 0d)
            {
                double distance;
                if (vertical)
                {
                    distance = Math.Abs(GetSlope() * GetStartPoint().Y + GetIntercept() - (other.GetSlope() * GetStartPoint().Y + other.GetIntercept()));
                }
                else
                {
                    distance = Math.Abs(GetSlope() * GetStartPoint().X + GetIntercept() - (other.GetSlope() * GetStartPoint().X + other.GetIntercept()));
                }
                if (Math.Abs(distance - GetSize() * gapRatio) > GetSize() * 4d)
                {
                    return false;
                }
                if (Math.Abs(distance - other.GetSize() * other.gapRatio) > other.GetSize() * 4d)
                {
                    return false;
                }
            }
            if (GetNeighbour() != null && other.GetNeighbour() != null)
            {
                if (!GetNeighbour().RunsSameWay(other.GetNeighbour()))
                {
                    return false;
                }
            }
            // Projects this center onto other's line along the perpendicular to this line's fit;
            // footX and footY solve both line equations. The merge is accepted when the foot lies
            // between other's endpoints, or when one of its distances differs from other's length
            // by less than this size.
            if (!paired)
            {
                double ownSlope = GetSlope();
                double otherSlope = other.GetSlope();
                double otherIntercept = other.GetIntercept();
                double footX;
                double footY;
                if (vertical)
                {
                    footY = (ownSlope * centerX + centerY - ownSlope * otherIntercept) / (1d + ownSlope * otherSlope);
                    footX = otherSlope * footY + otherIntercept;
                }
                else
                {
                    footX = (ownSlope * centerY + centerX - ownSlope * otherIntercept) / (1d + ownSlope * otherSlope);
                    footY = otherSlope * footX + otherIntercept;
                }
                double length = other.GetStartPoint().DistanceTo(other.GetEndPoint());
                double toStart = other.GetStartPoint().DistanceTo(footX, footY);
                double toEnd = other.GetEndPoint().DistanceTo(footX, footY);
                if (toStart < length && toEnd < length)
                {
                    return true;
                }
                double size = GetSize();
                return Math.Abs(toStart - length) < size || Math.Abs(toEnd - length) < size;
            }
            // Paired lines must lie at least 65 apart on the across axis and drift sideways by at
            // most 0.175 of that distance.
            if (vertical)
            {
                if (Math.Abs(otherCenterX - centerX) < 65d)
                {
                    return false;
                }
                if (Math.Abs((otherCenterY - centerY) / (otherCenterX - centerX)) > 0.175)
                {
                    return false;
                }
            }
            else
            {
                if (Math.Abs(otherCenterY - centerY) < 65d)
                {
                    return false;
                }
                if (Math.Abs((otherCenterX - centerX) / (otherCenterY - centerY)) > 0.175)
                {
                    return false;
                }
            }
            // The center distance is measured in average sizes. Sizes 10 and 12 average 11, so
            // symbology 13 accepts 66 to 99 or 121 to 198, and symbology 14 accepts 132 to 220.
            int gap = (int)Math.Abs(vertical ? otherCenterX - centerX : otherCenterY - centerY);
            int averageSize = (GetSize() + other.GetSize()) / 2;
            if (symbology == 13)
            {
                if (gap >= averageSize * 6 && gap <= averageSize * 9)
                {
                    return true;
                }
                return gap >= averageSize * 11 && gap <= averageSize * 18;
            }
            return symbology == 14 && gap >= averageSize * 12 && gap <= averageSize * 20;
        }

        /// <summary>
        /// Treats two candidates as the same line when every endpoint pair differs by less than
        /// fixedSize/4 in both coordinates. It also does so when any endpoint lies within that
        /// distance of the other line, as ScanLine.DistanceTo measures it. fixedSize 20 gives a
        /// tolerance of 5.
        /// </summary>
        internal bool IsNear(LineCandidate other)
        {
            if (this == other)
            {
                return true;
            }
            double tolerance = fixedSize / 4d;
            if (Math.Abs(line.GetStart().X - other.line.GetStart().X) < tolerance && Math.Abs(line.GetStart().Y - other.line.GetStart().Y) < tolerance && Math.Abs(line.GetEnd().X - other.line.GetEnd().X) < tolerance && Math.Abs(line.GetEnd().Y - other.line.GetEnd().Y) < tolerance)
            {
                return true;
            }
            double toOtherStart = line.DistanceTo(other.line.GetStart());
            double toOtherEnd = line.DistanceTo(other.line.GetEnd());
            double fromOtherToStart = other.line.DistanceTo(line.GetStart());
            double fromOtherToEnd = other.line.DistanceTo(line.GetEnd());
            return Math.Min(Math.Min(toOtherStart, toOtherEnd), Math.Min(fromOtherToStart, fromOtherToEnd)) < tolerance;
        }

        /// <summary>
        /// Checks that the last run's along-axis coordinate is within one size of position; returns
        /// false when there are no runs.
        /// </summary>
        internal bool IsAligned(int position)
        {
            if (segments.Count == 0)
            {
                return false;
            }
            BarElement last = (BarElement)segments[segments.Count - 1];
            int coordinate = angle == 90 || angle == 270 ? last.Y : last.X;
            return Math.Abs(coordinate - position) < GetSize();
        }

        /// <summary>
        /// Fits the line and rejects outliers. Each pass refits and finds the edge point lying
        /// furthest across from the fit. If that distance is at most size/4 the pass accepts;
        /// otherwise it removes that run together with its sums and width, then repeats. Returns
        /// false once fewer than three runs remain.
        /// </summary>
        internal bool Fit()
        {
            if (fitted)
            {
                return true;
            }
            fitted = true;
            bool vertical = angle == 90 || angle == 270;
            while (segments.Count >= 3)
            {
                slope = ComputeSlope(vertical);
                intercept = ComputeIntercept(vertical);
                int minX = 32767;
                int maxX = -1;
                int minY = 32767;
                int maxY = -1;
                double worstDeviation = 0d;
                int worstIndex = -1;
                int worstX = -1;
                int worstY = -1;
                int worstWidth = -1;
                for (int i = 0; i < segments.Count; i++)
                {
                    BarElement element = (BarElement)segments[i];
                    int width = vertical ? element.Width : element.Height;
                    int x = element.X;
                    int y = element.Y;

                    // Same edge point as AddSegment uses, so the terms removed below match the
                    // ones that were added.
                    if (inverted)
                    {
                        if (angle == 270)
                        {
                            x += width - 1;
                        }
                        else if (angle == 360)
                        {
                            y += width - 1;
                        }
                    }
                    else if (angle == 90)
                    {
                        x += width - 1;
                    }
                    else if (angle == 180)
                    {
                        y += width - 1;
                    }
                    double deviation;
                    if (vertical)
                    {
                        if (y < minY)
                        {
                            minY = y;
                        }
                        if (y > maxY)
                        {
                            maxY = y;
                        }
                        deviation = x - slope * y - intercept;
                    }
                    else
                    {
                        if (x < minX)
                        {
                            minX = x;
                        }
                        if (x > maxX)
                        {
                            maxX = x;
                        }
                        deviation = y - slope * x - intercept;
                    }
                    if (Math.Abs(deviation) > worstDeviation)
                    {
                        worstDeviation = Math.Abs(deviation);
                        worstIndex = i;
                        worstX = x;
                        worstY = y;
                        worstWidth = width;
                    }
                }
                // Size 12 gives a limit of 3. The line spans the smallest to the largest
                // along-axis coordinate, with the across coordinate taken from the fit.
                if (worstDeviation <= GetSize() / 4d)
                {
                    if (vertical)
                    {
                        line = new ScanLine(slope * minY + intercept, minY, slope * maxY + intercept, maxY);
                    }
                    else
                    {
                        line = new ScanLine(minX, slope * minX + intercept, maxX, slope * maxX + intercept);
                    }
                    return true;
                }
                // totalWidth drops as well, so a size that is not frozen changes with the removal
                // and alters the next pass's limit.
                segments.RemoveAt(worstIndex);
                sumX -= worstX;
                sumY -= worstY;
                sumXY -= worstX * worstY;
                sumXX -= worstX * worstX;
                sumYY -= worstY * worstY;
                totalWidth -= worstWidth;
            }
            return false;
        }

        /// <summary>
        /// Grows the fitted line at both ends by tracing short cross lines and keeping the
        /// positions whose run pattern matches; when a neighbour is set, the extension is passed to
        /// it instead. It reads the slope, intercept and line set by Fit, and fixedSize.
        /// </summary>
        internal void ExtendLine(Tracer tracer, int[] runs)
        {
            if (IsProcessed)
            {
                return;
            }

            bool vertical = angle == 90 || angle == 270;
            // cosine and sine give the line's direction from its slope, and reach is fixedSize ×
            // cosine. Slope 0 and fixedSize 20 give reach 20 and, for a horizontal line, offsetX 0
            // and offsetY 20, so each trace runs 20 to either side of the line.
            double norm = Math.Sqrt(slope * slope + 1d);
            double cosine = 1d / norm;
            double sine = slope / norm;
            double reach = fixedSize * cosine;
            int offsetX = (int)(vertical ? reach * cosine : reach * sine);
            int offsetY = (int)(vertical ? reach * sine : reach * cosine);
            // The signs set the direction of each cross trace according to angle and inverted.
            switch (angle)
            {
                case 90:
                case 360:
                    if (inverted)
                    {
                        offsetY = -offsetY;
                    }
                    else
                    {
                        offsetX = -offsetX;
                    }
                    break;
                case 180:
                case 270:
                    if (inverted)
                    {
                        offsetX = -offsetX;
                    }
                    else
                    {
                        offsetY = -offsetY;
                    }
                    break;
            }
            NeighbourLine linked = GetNeighbour();
            if (linked != null)
            {
                // With a neighbour, offsets are doubled when not inverted and are then passed to
                // ApplyExtent negated.
                if (!inverted)
                {
                    offsetX *= 2;
                    offsetY *= 2;
                }
                linked.ApplyExtent(line, -offsetX, -offsetY);
            }
            else
            {
                // The first pass runs over the fitted span. MatchesPattern with -1 adds, for each
                // matching trace, the first elementCount − 3 runs after the wide run into
                // averages, which are then divided by the match count.
                int matches = 0;
                double[] averages = new double[elementCount - 3];
                int moduleLength = (int)(reach * cosine);
                int start = (int)(vertical ? line.GetStart().Y : line.GetStart().X);
                int end = (int)(vertical ? line.GetEnd().Y : line.GetEnd().X);

                for (int position = start; position <= end; position++)
                {
                    int x = (int)(vertical ? slope * position + intercept : position);
                    int y = (int)(vertical ? position : slope * position + intercept);
                    int count = tracer.TraceLine(x - offsetX, y - offsetY, x + offsetX, y + offsetY, runs, group, group);
                    if (MatchesPattern(-1, averages, count, runs, moduleLength))
                    {
                        matches++;
                    }
                }

                if (matches > 0)
                {
                    for (int k = 0; k < elementCount - 3; k++)
                    {
                        averages[k] /= matches;
                    }
                }

                // Walks backward from start one step at a time, with previous and lastMatch
                // tracking the last two matches. lastMatch counts as the edge only when it is
                // adjacent to previous. Misses are bridged until the gap from the last trusted
                // point exceeds moduleLength/2, which is 10 for a module length of 20.
                int previous = start + 2;
                int lastMatch = start + 1;
                int current = start;
                while (true)
                {
                    int x = (int)(vertical ? slope * current + intercept : current);
                    int y = (int)(vertical ? current : slope * current + intercept);
                    int count = tracer.TraceLine(x - offsetX, y - offsetY, x + offsetX, y + offsetY, runs, group, group);
                    if (MatchesPattern(matches, averages, count, runs, moduleLength))
                    {
                        if (current == lastMatch - 1 || lastMatch == previous - 1)
                        {
                            previous = lastMatch;
                        }
                        lastMatch = current;
                    }
                    else
                    {
                        int gap = lastMatch == previous - 1 ? lastMatch - current : previous - current;
                        if (gap > moduleLength / 2)
                        {
                            break;
                        }
                    }
                    current--;
                }
                // Only a point beyond start moves the line; its across coordinate comes from the
                // fit.
                int edge = lastMatch == previous - 1 ? lastMatch : previous;
                if (edge < start)
                {
                    if (vertical)
                    {
                        line.SetStartX(slope * edge + intercept);
                        line.SetStartY(edge);
                    }
                    else
                    {
                        line.SetStartX(edge);
                        line.SetStartY(slope * edge + intercept);
                    }
                }

                // Same walk forward from end, with the directions reversed.
                previous = end - 2;
                lastMatch = end - 1;
                current = end;
                while (true)
                {
                    int x = (int)(vertical ? slope * current + intercept : current);
                    int y = (int)(vertical ? current : slope * current + intercept);
                    int count = tracer.TraceLine(x - offsetX, y - offsetY, x + offsetX, y + offsetY, runs, group, group);
                    if (MatchesPattern(matches, averages, count, runs, moduleLength))
                    {
                        if (current == lastMatch + 1 || lastMatch == previous + 1)
                        {
                            previous = lastMatch;
                        }
                        lastMatch = current;
                    }
                    else
                    {
                        int gap = lastMatch == previous + 1 ? current - lastMatch : current - previous;
                        if (gap > moduleLength / 2)
                        {
                            break;
                        }
                    }
                    current++;
                }
                edge = lastMatch == previous + 1 ? lastMatch : previous;
                if (edge > end)
                {
                    if (vertical)
                    {
                        line.SetEndX(slope * edge + intercept);
                        line.SetEndY(edge);
                    }
                    else
                    {
                        line.SetEndY(slope * edge + intercept);
                        line.SetEndX(edge);
                    }
                }
            }

            IsProcessed = true;
        }

        /// <summary>
        /// Checks one trace. Runs are summed until they reach 3/4 of moduleLength; that run must
        /// have an odd index, be at least moduleLength/2 long, and be followed by elementCount ± 2
        /// runs. moduleLength 20 gives limits 15 and 10: runs 4 and 12 reach 16 at index 1, and 12
        /// passes. sampleCount -1 adds to averages, a positive count requires each checked run to
        /// lie between half and double its average, and 0 skips that check.
        /// </summary>
        private bool MatchesPattern(int sampleCount, double[] averages, int runCount, int[] runs, int moduleLength)
        {
            int sum = 0;
            int index = 0;
            for (; index < runCount; index++)
            {
                sum += runs[index];
                if (sum >= moduleLength * 3 / 4)
                {
                    break;
                }
            }
            if (index == runCount)
            {
                return false;
            }
            if (index % 2 == 0)
            {
                return false;
            }
            if (runs[index] < moduleLength / 2)
            {
                return false;
            }
            int first = index + 1;
            int remaining = runCount - first;
            if (remaining < elementCount - 2 || remaining > elementCount + 2)
            {
                return false;
            }
            if (sampleCount == -1)
            {
                for (int i = first; i < first + elementCount - 3; i++)
                {
                    averages[i - first] += runs[i];
                }
            }
            else if (sampleCount > 0)
            {
                for (int i = 0; i < elementCount - 3; i++)
                {
                    if (runs[i + first] * 2d < averages[i] || runs[i + first] > averages[i] * 2d)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        internal int GetGroup()
        {
            return group;
        }

        internal int GetAngle()
        {
            return angle;
        }

        internal int GetIndex()
        {
            return index;
        }

        internal Point2D GetStartPoint()
        {
            return line.GetStart();
        }

        internal Point2D GetEndPoint()
        {
            return line.GetEnd();
        }

        internal double GetSlope()
        {
            return slope;
        }

        /// <summary>
        /// Clears the five sums that Accumulate adds to.
        /// </summary>
        private void ResetSums()
        {
            sumX = 0;
            sumY = 0;
            sumXY = 0;
            sumXX = 0;
            sumYY = 0;
        }

        private void Accumulate(double x, double y)
        {
            sumX = sumX + x;
            sumY = sumY + y;
            sumXY = sumXY + x * y;
            sumXX = sumXX + x * x;
            sumYY = sumYY + y * y;
        }

        /// <summary>
        /// Ordinary least-squares slope; the vertical case regresses x on y. Points (10,0), (11,1)
        /// and (12,2) with vertical true give Σx 33, Σy 3, Σxy 35 and Σyy 5, so the slope is (105 −
        /// 99)/(15 − 9) = 1. When every point shares the regressor coordinate the denominator is
        /// zero, and double division gives infinity or NaN.
        /// </summary>
        internal double ComputeSlope(bool vertical)
        {
            double count = (double)segments.Count;
            if (vertical)
            {
                return (count * sumXY - sumX * sumY) / (count * sumYY - sumY * sumY);
            }
            return (count * sumXY - sumX * sumY) / (count * sumXX - sumX * sumX);
        }

        internal double GetIntercept()
        {
            return intercept;
        }

        /// <summary>
        /// Matching intercept: the same points give (5 × 33 − 35 × 3)/6 = 10, so x = y + 10.
        /// </summary>
        internal double ComputeIntercept(bool vertical)
        {
            double count = (double)segments.Count;
            if (vertical)
            {
                return (sumYY * sumX - sumXY * sumY) / (count * sumYY - sumY * sumY);
            }
            return (sumXX * sumY - sumXY * sumX) / (count * sumXX - sumX * sumX);
        }

        /// <summary>
        /// Integer average run width unless the size is frozen: totalWidth 37 over 3 runs gives 12.
        /// An empty list gives 0 even when the size is frozen.
        /// </summary>
        internal int GetSize()
        {
            int size;
            if (segments.Count == 0)
            {
                size = 0;
            }
            else if (fixedSize == -1)
            {
                size = totalWidth / segments.Count;
            }
            else
            {
                size = fixedSize;
            }
            return size;
        }

        /// <summary>
        /// Freezes the current size so later additions and removals no longer change it; IsNear,
        /// ExtendLine and the shifting constructor read fixedSize directly.
        /// </summary>
        internal void FreezeSize()
        {
            fixedSize = GetSize();
        }

        /// <summary>
        /// Integer mean of the scores; 0 before any AddScore.
        /// </summary>
        internal int GetAverageScore()
        {
            if (scoreCount == 0)
            {
                return 0;
            }
            return scoreSum / scoreCount;
        }

        internal void AddScore(int score)
        {
            scoreSum = scoreSum + score;
            scoreCount = scoreCount + 1;
        }

        internal ArrayList GetSegments()
        {
            return segments;
        }

        /// <summary>
        /// Ignores a run with the same X and Y as the last one. Otherwise it adds the run's width
        /// (vertical) or height to totalWidth and feeds one edge point to the sums. That point is
        /// the right edge for 90 non-inverted and 270 inverted, the bottom edge for 180
        /// non-inverted and 360 inverted, and the run's own X and Y otherwise.
        /// </summary>
        internal void AddSegment(BarElement element)
        {
            if (segments.Count > 0)
            {
                BarElement last = (BarElement)segments[segments.Count - 1];
                if (last.X == element.X && last.Y == element.Y)
                {
                    return;
                }
            }
            totalWidth = totalWidth + (angle == 90 || angle == 270 ? element.Width : element.Height);
            int x = element.X;
            int y = element.Y;
            if (angle == 90 && !inverted || angle == 270 && inverted)
            {
                x = x + (element.Width - 1);
            }
            else if (angle == 180 && !inverted || angle == 360 && inverted)
            {
                y = y + (element.Height - 1);
            }
            Accumulate((double)x, (double)y);
            segments.Add(element);
        }

        /// <summary>
        /// Union of all runs, computed on the first call and then cached; runs added or removed
        /// later are not reflected in it.
        /// </summary>
        internal BarElement GetMergedRun()
        {
            if (mergedRun == null)
            {
                mergedRun = (BarElement)segments[0];
                for (int i = 0; i < segments.Count; i++)
                {
                    mergedRun = mergedRun.Union((BarElement)segments[i]);
                }
            }
            return mergedRun;
        }

        internal BarElement GetBounds()
        {
            return line.GetBounds();
        }

        internal ArrayList GetChildren()
        {
            return children;
        }

        /// <summary>
        /// Creates the child list on first use.
        /// </summary>
        internal void AddChild(LineCandidate child)
        {
            if (children == null)
            {
                children = new ArrayList();
            }
            children.Add(child);
        }

        internal NeighbourLine GetNeighbour()
        {
            return neighbour;
        }

        internal void SetNeighbour(NeighbourLine value)
        {
            neighbour = value;
        }
    }
}

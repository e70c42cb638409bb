/*
 * Builds a gridded river-bed point cloud from surveyed cross sections. It first finds where each
 * section crosses the centreline and how far along the centreline that crossing lies. It then
 * walks the centreline segment by segment in steps of about longStep. At each sample it linearly
 * blends the nearest located section before and after that distance. Points are fanned out
 * perpendicular to the local direction on both banks at about spanStep spacing, and everything is
 * saved to centerPointsFile.
 */
using CalviNor.Shared.Domain;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using NetTopologySuite.LinearReferencing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalviNor.Shared.Business
{
    public static partial class GridDataHandler
    {
        /// <summary>
        /// Returns an empty string on success or a message when the section file cannot be read or
        /// holds no sections; progress, when given, receives percentages from 10 to 100.
        /// </summary>
        public static string RiverCrossSectionInterpolator(ILineString centerLine, string sectionFile, string centerPointsFile, double longStep, double spanStep, IProgress<Tuple<int, string>> progress = null)
        {
            string result = "";
            IList<CrossSection> sectionsSur;
            try
            {
                if (progress != null)
                    progress.Report(new Tuple<int, string>(10, "Reading Cross Sections..."));

                // Reading and locating the sections share one try block, so a failure in either
                // returns the read-error message.
                sectionsSur = CrossSection.ReadSectionSurvey(sectionFile);

                // Sections that do not cross the centerline keep a null RiverIntersectionPoint and
                // are excluded from every later interpolation. A section that crosses it more than
                // once, as on a meander, takes the crossing where its bed is lowest.
                foreach (var section in sectionsSur)
                    if (section.SectionLine.Intersects(centerLine))
                    {
                        section.RiverIntersectionPoint = section.SectionLine.Intersection(centerLine).Coordinates
                            .Select(c => (IPoint)new Point(c)).OrderBy(section.GetValueAtLocation).First();
                        // The chainage is found by projecting the crossing onto the centreline and
                        // measuring the sub-line from its start to that point; a crossing 250 m
                        // downstream gets DistanceFromRiverStart 250.
                        var mapR = new LengthLocationMap(centerLine);
                        var indexedLine = new LengthIndexedLine(centerLine);
                        LinearLocation locationR = mapR.GetLocation(indexedLine.Project(section.RiverIntersectionPoint.Coordinate));
                        // LinearLocation(0, 0) is the start of the centreline's first segment.
                        var tempLineR = new ExtractLineByLocation(centerLine).Extract(new LinearLocation(0, 0), locationR) as ILineString;
                        section.DistanceFromRiverStart = tempLineR.Length;
                    }
            }
            catch (Exception error)
            {
                result = "Error reading Cross Section File.\n" + error.Message;
                return result;
            }
            if (sectionsSur == null || sectionsSur.Count == 0)
            {
                result = "No Cross Sections Found in File.";
                return result;
            }

            var output = new List<IPoint>();
            LineSegment previous = null;
            // Holds the length of all finished segments, so accumulatedDistance + t is the
            // sample's chainage along the whole centreline.
            double accumulatedDistance = 0;
            for (int i = 0; i < centerLine.NumPoints - 1; i++)
            {
                if (progress != null)
                    progress.Report(new Tuple<int, string>(10 + Convert.ToInt32(Convert.ToDouble(i) / Convert.ToDouble(centerLine.NumPoints) * 80), "Analyzing Segments..."));

                var line = new LineSegment(centerLine.Coordinates[i], centerLine.Coordinates[i + 1]);

                // Spacing is stretched so the segment divides evenly: length 23 with longStep 5
                // gives 4 steps of 5.75, sampling t = 0, 5.75, 11.5 and 17.25. The end point is
                // left to the next segment's t = 0.
                double steps = Math.Floor(line.Length / longStep);
                double stepCut = line.Length / steps;

                LineSegment newLinePrime;
                for (double t = 0.0; t < line.Length; t += stepCut)
                {
                    // At a segment's first sample, which lies on a vertex, the direction runs from
                    // the previous segment's start to this segment's end, so the offsets there
                    // follow the chord across both segments.
                    if (Math.Abs(t) < 1e-10 && previous != null)
                        newLinePrime = new LineSegment(previous.P0, line.P1);
                    else
                        newLinePrime = line;

                    // Only located sections count; samples before the first or after the last
                    // located section have no minor or major and add no points.
                    var minor = sectionsSur.Where(y => y.RiverIntersectionPoint != null && y.DistanceFromRiverStart <= (accumulatedDistance + t)).OrderBy(y => y.DistanceFromRiverStart).LastOrDefault();
                    var major = sectionsSur.Where(y => y.RiverIntersectionPoint != null && y.DistanceFromRiverStart > (accumulatedDistance + t)).OrderBy(y => y.DistanceFromRiverStart).FirstOrDefault();
                    if (minor != null && major != null)
                    {
                        // Linear weights that sum to 1: minor at 100, major at 200 and chainage
                        // 130 give minorWeight 0.7 and majorWeight 0.3.
                        double minorWeight = (major.DistanceFromRiverStart - accumulatedDistance - t) / (major.DistanceFromRiverStart - minor.DistanceFromRiverStart);
                        double majorWeight = (accumulatedDistance + t - minor.DistanceFromRiverStart) / (major.DistanceFromRiverStart - minor.DistanceFromRiverStart);

                        // The centre point lies on the actual segment, even when newLinePrime uses
                        // the chord direction.
                        IPoint po = new Point(new CoordinateZ(line.PointAlong(t / line.Length)));
                        double minorValue = minor.GetValueAtLocation(minor.RiverIntersectionPoint);
                        double majorValue = major.GetValueAtLocation(major.RiverIntersectionPoint);
                        po.Z = minorValue * minorWeight + majorValue * majorWeight;
                        output.Add(po);

                        // Bank width is blended with the same weights, then spacing is fitted to
                        // it: width 47 with spanStep 10 gives 4 steps of 11.75. Starting at
                        // stepLen keeps the centre point from repeating, and the 1e-5 margin keeps
                        // the outer edge despite rounding.
                        double lenLeft = minorWeight * minor.LeftSectionLine.Length + majorWeight * major.LeftSectionLine.Length;
                        double stepLen = lenLeft / Math.Floor(lenLeft / spanStep);
                        for (double s = stepLen; s <= lenLeft + 1e-5; s += stepLen)
                        {
                            IPoint po2 = new Point(0.0, 0.0, 0.0);
                            // For a vertical segment the left bank lies toward smaller X, and for
                            // a horizontal one toward smaller Y.
                            if (newLinePrime.IsVertical)
                            {
                                po2.X = po.X - s;
                                po2.Y = po.Y;
                            }
                            else if (newLinePrime.IsHorizontal)
                            {
                                po2.X = po.X;
                                po2.Y = po.Y - s;
                            }
                            else
                            {
                                // Offsets are taken along the perpendicular of slope -1/newM, so
                                // each step is s units from the centre point; X moves with the
                                // sign of newM so that the left bank always lies to the south.
                                double newM = (newLinePrime.P1.Y - newLinePrime.P0.Y) / (newLinePrime.P1.X - newLinePrime.P0.X);
                                // With newM = 1 and s = √2, X moves by 1 and Y by −1, so the point
                                // is √2 from the centre.
                                po2.X = po.X + Math.Sign(newM) * Math.Sqrt(s * s / (1 + 1 / (newM * newM)));
                                po2.Y = -1 / newM * (po2.X - po.X) + po.Y;
                            }
                            output.Add(po2);
                            // The left-bank parameter runs from near 1 beside the centre to 0 at
                            // the outer edge.
                            po2.Z = minorWeight * minor.GetValueOnLeftBank(1 - s / lenLeft) + majorWeight * major.GetValueOnLeftBank(1 - s / lenLeft);
                        }

                        // The right bank mirrors the left: same width blending and spacing, with
                        // offsets in the opposite direction.
                        double lenRight = minorWeight * minor.RightSectionLine.Length + majorWeight * major.RightSectionLine.Length;
                        stepLen = lenRight / Math.Floor(lenRight / spanStep);
                        for (double s = stepLen; s <= lenRight + 1e-5; s += stepLen)
                        {
                            IPoint po2 = new Point(0.0, 0.0, 0.0);
                            if (newLinePrime.IsVertical)
                            {
                                po2.X = po.X + s;
                                po2.Y = po.Y;
                            }
                            else if (newLinePrime.IsHorizontal)
                            {
                                po2.X = po.X;
                                po2.Y = po.Y + s;
                            }
                            else
                            {
                                double newM = (newLinePrime.P1.Y - newLinePrime.P0.Y) / (newLinePrime.P1.X - newLinePrime.P0.X);
                                // The sign is reversed from the left-bank case, so the point lands
                                // on the opposite side of the centre point.
                                po2.X = po.X - Math.Sign(newM) * Math.Sqrt(s * s / (1 + 1 / (newM * newM)));
                                po2.Y = -1 / newM * (po2.X - po.X) + po.Y;
                            }
                            output.Add(po2);
                            // The right-bank parameter runs from near 0 beside the centre to 1 at
                            // the outer edge.
                            po2.Z = minorWeight * minor.GetValueOnRight(s / lenRight) + majorWeight * major.GetValueOnRight(s / lenRight);
                        }
                    }
                }
                // Chainage advances only after the segment is sampled, so every t above is
                // measured from this segment's start.
                accumulatedDistance += line.Length;

                previous = line;
            }

            if (progress != null)
                progress.Report(new Tuple<int, string>(95, "Saving File..."));

            // Saving is outside the try block, so a save failure is not turned into a returned
            // message.
            var newSurvey = new XYZPoints(output.ToArray());
            newSurvey.SaveAs(centerPointsFile);

            if (progress != null)
                progress.Report(new Tuple<int, string>(100, "Finished!"));

            return result;
        }
    }
}

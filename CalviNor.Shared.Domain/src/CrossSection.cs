/*
 * Models a river cross section either as trapezoid dimensions or as a surveyed list of 3D points,
 * and derives a bottom level, a vertical area and interpolated Z values from it. SectionLine turns
 * the points into a LineString on every access. The interpolation methods use NetTopologySuite
 * linear referencing to find a position on that line as a segment index and fraction, then blend
 * the Z of the two neighbouring points. RiverIntersectionPoint splits the line into left and right
 * parts, so it must be set before the left, right or bank members are used. Static helpers give
 * display names for both enums and read or write sections in a block-structured text file.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using CalviNor.Utils;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using NetTopologySuite.LinearReferencing;

namespace CalviNor.Shared.Domain
{
    [Serializable]
    public class CrossSection
    {

        /// <summary>
        /// Selects which members BottomLevel and VerticalArea read: the trapezoid dimensions or the
        /// SectionValues profile; Undefined gives the terrain level and zero area.
        /// </summary>
        public enum CrossSectionTypes
        {
            Undefined,
            Trapezoidal,
            TrapezoidalFlood,
            Generic
        }

        /// <summary>
        /// Only used for display names through GetCrossSectionOriginString; no value in this class
        /// is computed from the origin.
        /// </summary>
        public enum CrossSectionOrigin
        {
            Undefined,
            UserDefinedNormal,
            UserDefinedSingularity,
            Interpolated
        }

        #region Properties

        public CrossSectionTypes SectionType { get; set; }
        public CrossSectionOrigin SectionOrigin { get; set; }

        /// <summary>
        /// Elevation of the terrain location of this cross section.
        /// The axis of reference is the same as the one on SectionValues, which defines the profile.
        /// </summary>
        public double TerrainLevel { get; set; }

        /// <summary>
        /// Bed level, found by subtracting a depth from TerrainLevel; for example a Trapezoidal
        /// section with TerrainLevel 100 and Height 3 gives 97. An enum value outside the four
        /// members throws NotSupportedException.
        /// </summary>
        public double BottomLevel
        {
            get
            {
                switch (SectionType)
                {
                    case CrossSectionTypes.Undefined:
                        return TerrainLevel;
                    case CrossSectionTypes.Trapezoidal:
                        return TerrainLevel - Height;
                    case CrossSectionTypes.TrapezoidalFlood:
                        return TerrainLevel - Height;
                    case CrossSectionTypes.Generic:
                        // Generic profiles are measured up from their bed, so the largest Y is the
                        // section's depth, measured down from TerrainLevel; with no points the
                        // terrain level is returned.
                        IPoint bottomPoint = SectionValues.OrderByDescending(p => p.Y).FirstOrDefault();
                        return bottomPoint == null ? TerrainLevel : TerrainLevel - bottomPoint.Y;
                    default:
                        throw new NotSupportedException("Invalid Section Type");
                }

            }
        }

        /// <summary>
        /// Trapezoidal reads BottomWidth, TopWidth and Height; TrapezoidalFlood also reads
        /// MiddleWidth and MiddleHeight, where the lower trapezoid meets the upper band. Generic
        /// sections ignore all five.
        /// </summary>
        public double BottomWidth { get; set; }
        public double TopWidth { get; set; }
        public double Height { get; set; }
        public double MiddleWidth { get; set; }
        public double MiddleHeight { get; set; }

        public string Name { get; set; }

        public double DistanceFromRiverStart { get; set; }

        /// <summary>
        /// Like the other two intersection points, not written by XmlSerializer, so it is lost in
        /// an XML round trip.
        /// </summary>
        [XmlIgnore]
        public IPoint RiverIntersectionPoint { get; set; }

        [XmlIgnore]
        public IPoint StartBankIntersectionPoint { get; set; }

        [XmlIgnore]
        public IPoint EndBankIntersectionPoint { get; set; }

        /// <summary>
        /// Part of SectionLine from its first point to where RiverIntersectionPoint projects onto
        /// it. The point is projected to a length along the line, and that length is turned into a
        /// segment index and fraction. The line is cut at that location.
        /// </summary>
        public ILineString LeftSectionLine
        {
            get 
            {
                var llm = new LengthLocationMap(SectionLine);
                var lil = new LengthIndexedLine(SectionLine);
                var elbl = new ExtractLineByLocation(SectionLine);
                var return_loc = llm.GetLocation(lil.Project(RiverIntersectionPoint.Coordinate));

                return elbl.Extract(new LinearLocation(0, 0), return_loc) as ILineString;
            }
        }

        /// <summary>
        /// Remainder of SectionLine from the projection of RiverIntersectionPoint to the end, split
        /// at the same location that LeftSectionLine uses.
        /// </summary>
        public ILineString RightSectionLine
        {
            get
            {
                var llm = new LengthLocationMap(SectionLine);
                var lil = new LengthIndexedLine(SectionLine);
                var elbl = new ExtractLineByLocation(SectionLine);
                var return_loc = llm.GetLocation(lil.Project(RiverIntersectionPoint.Coordinate));

                return elbl.Extract(return_loc, new LinearLocation(SectionLine.NumPoints, 1)) as ILineString;
            }
        }

        IList<IPoint> sectionValues = new List<IPoint>();
        /// <summary>
        /// NX is the distance from the referenced start of creek location of the section.
        /// NY is the elevation taken on the measured bottom of the section.
        /// </summary>
        [XmlIgnore]
        public IList<IPoint> SectionValues
        {
            get { return sectionValues; }
            set { sectionValues = value; }
        }

        public ILineString SectionLine
        {
            // A new LineString is built from the point coordinates on every read, so edits to
            // SectionValues show up at once, and each use rebuilds it.
            get { return new LineString(SectionValues.Select(x => x.Coordinate).ToArray()); }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns Z at a length along the profile, or NaN when the distance is negative or beyond
        /// the line length. Segments are walked in order. In the first segment whose end reaches
        /// the distance, Z is weighted by the distance to each end. Example: a segment of length 10
        /// ending at cumulative 10, distance 4, Z 100 then 110, gives (6*100 + 4*110)/10 = 104.
        /// </summary>
        public double GetValueAtDistance(double distance)
        {
            if (distance < 0 || distance > SectionLine.Length)
                return double.NaN;

            double currentDistance = 0;
            for (int i = 0; i < SectionValues.Count - 1; i++)
            {
                LineSegment segment = new LineSegment(SectionValues[i].Coordinate, SectionValues[i + 1].Coordinate);
                // The length is added before the check, so currentDistance is the cumulative
                // length up to point i + 1.
                currentDistance += segment.Length;
                if (currentDistance >= distance)
                    return ((currentDistance - distance) * sectionValues[i].Z + 
                            ((segment.Length - (currentDistance - distance)) * sectionValues[i + 1].Z))/segment.Length;
            }

            // Reached when there are fewer than two points.
            return double.NaN;
        }

        /// <summary>
        /// Projects any point onto the nearest position of SectionLine and interpolates Z there.
        /// Example: fraction 0.25 of a segment with Z 10 and 20 gives 0.25*20 + 0.75*10 = 12.5.
        /// </summary>
        public double GetValueAtLocation(IPoint location)
        {
            var llm = new LengthLocationMap(SectionLine);
            var lil = new LengthIndexedLine(SectionLine);
            var loc = llm.GetLocation(lil.Project(location.Coordinate));

            //The location is out of the section line, a point is defined in the pilar exactly over 
            // the last defined section point
            if(loc.SegmentIndex == SectionValues.Count - 1)
                return SectionValues.Last().Z;

            return loc.SegmentFraction * SectionValues[loc.SegmentIndex + 1].Z + 
                   (1 - loc.SegmentFraction) * SectionValues[loc.SegmentIndex].Z;
        }

        public double GetValueOnLeftBank(double fraction)
        {
            if (fraction < 0) fraction = 0;
            if (fraction > 1) fraction = 1;

            var llmLeft = new LengthLocationMap(LeftSectionLine);
            var location = llmLeft.GetLocation(fraction * LeftSectionLine.Length);

            //The location is out of the section line, fix the border situation.
            if (location.SegmentIndex == LeftSectionLine.NumPoints-1)
                return LeftSectionLine.Coordinates.Last().Z;

            return location.SegmentFraction * LeftSectionLine.Coordinates[location.SegmentIndex + 1].Z +
                   (1 - location.SegmentFraction) * LeftSectionLine.Coordinates[location.SegmentIndex].Z;
        }

        /// <summary>
        /// Works like GetValueOnLeftBank but on RightSectionLine, where 0 is the river intersection
        /// and 1 the last surveyed point.
        /// </summary>
        public double GetValueOnRight(double fraction)
        {
            if (fraction < 0) fraction = 0;
            if (fraction > 1) fraction = 1;

            var llmRight = new LengthLocationMap(RightSectionLine);
            var location = llmRight.GetLocation(fraction * RightSectionLine.Length);

            //The location is out of the section line, fix the border situation.
            if (location.SegmentIndex == RightSectionLine.NumPoints - 1)
                return RightSectionLine.Coordinates.Last().Z;

            return location.SegmentFraction * RightSectionLine.Coordinates[location.SegmentIndex + 1].Z +
                   (1 - location.SegmentFraction) * RightSectionLine.Coordinates[location.SegmentIndex].Z;
        }

        /// <summary>
        /// Vertical drawn area, the distance is listed as NX in the survey
        /// </summary>
        public double VerticalArea
        {
            get
            {
                switch (SectionType)
                {
                    case CrossSectionTypes.Undefined:
                        return 0.0;
                    case CrossSectionTypes.Trapezoidal:
                        // Mean of top and bottom width times height; TopWidth 6, BottomWidth 2 and
                        // Height 3 give 12.
                        return ((TopWidth + BottomWidth) / 2) * Height;
                    case CrossSectionTypes.TrapezoidalFlood:
                        // Two stacked trapezoids. The first runs from the bed up to MiddleHeight
                        // between BottomWidth and MiddleWidth. The second runs from there up to
                        // Height between MiddleWidth and TopWidth. Bottom 2, Middle 4,
                        // MiddleHeight 1, Top 10 and Height 3 give 3 + 14 = 17.
                        double areaTrapezoidal = ((MiddleWidth + BottomWidth) / 2) * MiddleHeight;
                        double areaFloodPlain = ((MiddleWidth + TopWidth) / 2) * (Height - MiddleHeight);
                        return areaTrapezoidal + areaFloodPlain;
                    case CrossSectionTypes.Generic:
                        // For Generic sections the reference level is the smaller Y of the two end
                        // points; area is taken between that level and the profile. A profile with
                        // no points yet has no area.
                        if (SectionValues.Count == 0)
                            return 0.0;
                        double refHeight = System.Math.Min(SectionValues[0].Y, sectionValues[SectionValues.Count - 1].Y);
                        double totalArea = 0;

                        // Trapezoid rule over consecutive points, with width taken as the X
                        // difference, so the result depends on the points' order in the list.
                        // Points (0,5), (2,3), (4,5) give a reference of 5 and 2 + 2 = 4.
                        for (int j = 1; j < sectionValues.Count; j++)
                        {
                            double width = SectionValues[j].X - SectionValues[j - 1].X;
                            double averageHeight = ((refHeight - SectionValues[j].Y) + (refHeight - SectionValues[j - 1].Y)) / 2;
                            totalArea += width * averageHeight;
                        }

                        return totalArea;

                    default:
                        return 0; 
                }

            }
        }

        /// <summary>
        /// Type name plus area to one decimal in the current culture, for example "Trapezoidal
        /// [12.0m2]".
        /// </summary>
        public override string ToString()
        {
            return GetCrossSectionTypeString(SectionType) + " [" + VerticalArea.ToString("N1") + "m2]";
        }

        public static string GetCrossSectionTypeString(CrossSectionTypes type)
        {
            switch (type)
            {
                case CrossSectionTypes.Undefined:
                    return "Undefined";
                case CrossSectionTypes.Trapezoidal:
                    return "Trapezoidal";
                case CrossSectionTypes.TrapezoidalFlood:
                    return "Trapezoidal Flood";
                case CrossSectionTypes.Generic:
                    return "Generic";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps each CrossSectionTypes member to its display name, in the order Enum.GetValues
        /// returns; enum values are distinct, so Add never meets a duplicate key.
        /// </summary>
        public static Dictionary<CrossSectionTypes, string> GetCrossSectionValues()
        {
            Dictionary<CrossSectionTypes, string> dataSource = new Dictionary<CrossSectionTypes, string>();

            foreach (CrossSectionTypes n in Enum.GetValues(typeof(CrossSectionTypes)))
                dataSource.Add(n, GetCrossSectionTypeString(n));

            return dataSource;
        }

        public static string GetCrossSectionOriginString(CrossSectionOrigin origin)
        {
            switch (origin)
            {
                case CrossSectionOrigin.Undefined:
                    return "Undefined";
                case CrossSectionOrigin.Interpolated:
                    return "Interpolated";
                case CrossSectionOrigin.UserDefinedNormal:
                    return "User defined (Normal)";
                case CrossSectionOrigin.UserDefinedSingularity:
                    return "User defined (Singularity)";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Built the same way as GetCrossSectionValues, for CrossSectionOrigin.
        /// </summary>
        public static Dictionary<CrossSectionOrigin, string> GetCrossSectionOriginValues()
        {
            Dictionary<CrossSectionOrigin, string> dataSource = new Dictionary<CrossSectionOrigin, string>();

            foreach (CrossSectionOrigin n in Enum.GetValues(typeof(CrossSectionOrigin)))
                dataSource.Add(n, GetCrossSectionOriginString(n));

            return dataSource;
        }

        /// <summary>
        /// Writes sections in the block format read by ReadSectionSurvey; each point is one line "X
        /// Y Z" in the invariant culture.
        /// </summary>
        public static void WriteSectionSurvey(string fileName, IList<CrossSection> crossSections)
        {
            // The whole text is built in memory and written in one call that replaces any existing
            // file. Only Name and SectionValues are stored; type, dimensions and levels are not.
            StringBuilder sb = new StringBuilder();

            foreach (var cs in crossSections)
            {
                sb.AppendLine("<BeginCrossSection>");
                sb.AppendLine("NAME   : " + cs.Name);
                sb.AppendLine("<<BeginSectionValues>>");
                foreach (var point in cs.SectionValues)
                    sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}", point.X, point.Y, point.Z));
                sb.AppendLine("<<EndSectionValues>>");
                sb.AppendLine("<EndCrossSection>");
            }

            File.WriteAllText(fileName, sb.ToString());
        }

        /// <summary>
        /// For each outer block, reads the NAME entry and then every line of the inner values
        /// block, split on spaces, with the first three tokens becoming X, Y and Z. ReleaseBlock
        /// runs at the end of each section, before the loop looks for the next one. Other
        /// properties keep their defaults, so SectionType reads back as Undefined.
        /// </summary>
        public static IList<CrossSection> ReadSectionSurvey(string fileName)
        {
            var daFile = new EnterData(fileName, FileAccess.Read, true);
            IList<CrossSection> crossSections = new List<CrossSection>();

            while (daFile.ExtractBlock("<BeginCrossSection>", "<EndCrossSection>"))
            {
                var cs = new CrossSection();
                var name = "";
                daFile.GetData("NAME", ref name);
                cs.Name = name;

                daFile.ExtractBlock("<<BeginSectionValues>>", "<<EndSectionValues>>");
                EnterDataBlock limits = daFile.GetReadingLimits();
                var points = new List<IPoint>();

                for (int i = limits.StartLine; i <= limits.EndLine; i++)
                {
                    // A line with fewer than three tokens throws IndexOutOfRangeException at the
                    // indexing below; extra tokens are ignored.
                    string[] centerSectionValues = daFile.GetFullLine(i).Split(new[] { ' ' },
                                                                               StringSplitOptions.RemoveEmptyEntries);
                    points.Add(new Point(EnterData.ConvertToDouble(centerSectionValues[0]),
                                        EnterData.ConvertToDouble(centerSectionValues[1]),
                                        EnterData.ConvertToDouble(centerSectionValues[2])));
                }

                cs.SectionValues = points;
                crossSections.Add(cs);
                daFile.ReleaseBlock();

            }

            return crossSections;
        }

        #endregion
    }
}

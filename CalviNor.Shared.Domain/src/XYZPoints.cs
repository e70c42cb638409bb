/*
 * Loads, holds and writes 3-D points as a NetTopologySuite MultiPoint. The text format has an
 * optional PROJ4_STRING entry and one point per line between <begin_xyz> and <end_xyz>.
 * CreateFromFile parses the block into points, the constructor derives the Z range, and Save
 * writes the same layout back to FileName, so CreateFromFile can read a saved file again.
 * IsXYZPointsFile detects the format by attempting a full parse.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CalviNor.Utils;
using CalviNor.Utils.HDF;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;

namespace CalviNor.Shared.Domain
{
    public class XYZPoints : MultiPoint, IGisDataItem
    {
        private string fileName;

        #region Public Members

        /// <summary>
        /// Minimum Z value of the points
        /// </summary>
        public double Minimum { get; set; }

        /// <summary>
        /// Maximum Z value of the points
        /// </summary>
        public double Maximum { get; set; }
        
        public DateTime? Instant { get; set; }

        public string ProjProjectionString { get; set; }

        #endregion

        /// <summary>
        /// Casts the i-th geometry to a point; an index outside the collection throws.
        /// </summary>
        public IPoint GetPoint(int i)
        {
            return (IPoint)Geometries[i];
        }

        #region IXYZPoints Members

        /// <summary>
        /// An empty set keeps Minimum = double.MaxValue and Maximum = double.MinValue; points with
        /// Z 2, 5 and -1 give Minimum -1 and Maximum 5.
        /// </summary>
        public XYZPoints(IPoint[] pts) : base(pts)
        {
            Minimum = double.MaxValue;
            Maximum = double.MinValue;
            if (Geometries.Count() > 0)
            {
                Minimum = Geometries.Cast<IPoint>().Min(x => x.Z);
                Maximum = Geometries.Cast<IPoint>().Max(x => x.Z);
            }
        }

        #endregion

        #region Static constructors

        /// <summary>
        /// Creates a new instance of XYZPoints
        /// </summary>
        /// <param name="PointsFile">Path to points file</param>
        /// <returns>Instance to XYZPoints</returns>
        public static XYZPoints CreateFromFile(string PointsFile)
        {
            // Declared outside the try so the catch can report how many points were parsed, the
            // block's end line and the last line read.
            IPoint[] points = null;
            int i = 0, j = 0; 
            string line = "";
            string projProjectionString = string.Empty;

            try
            {
                EnterData data = new EnterData(PointsFile, FileAccess.Read, true);
                data.GetData("PROJ4_STRING", ref projProjectionString);

                if (data.ExtractBlock("<begin_xyz>", "<end_xyz>"))
                {
                    EnterDataBlock block = data.GetReadingLimits();
                    points = new IPoint[block.EndLine - block.StartLine + 1];
                    string[] words;
                    // Uses '.' as the decimal separator whatever the current culture, matching the
                    // invariant-culture output of Save.
                    NumberFormatInfo nf = new NumberFormatInfo();
                    nf.NumberDecimalSeparator = ".";
                    bool CheckSep = true;

                    // check separators
                    line = data.GetFullLine(block.StartLine);
                    words = Regex.Split(line, @"\s+");
                    // Only the first line picks the mode for the whole block. Three fields (upper
                    // bound 2) use plain space splitting; four or more switch to whitespace
                    // splitting that keeps the extra fields.
                    if (words.GetUpperBound(0) >= 3)
                        CheckSep = false;

                    j = block.EndLine;
                    char[] delimiterChars = { ' ' };
                    if (CheckSep == true)
                    {
                        for (int ii = block.StartLine; ii <= block.EndLine; ii++)
                        {
                            line = data.GetFullLine(ii);
                            // Only spaces separate here and runs of them collapse; fields past the
                            // third are ignored.
                            words = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

                            double X = Convert.ToDouble(words[0], nf);
                            double Y = Convert.ToDouble(words[1], nf);
                            double Z = Convert.ToDouble(words[2], nf);

                            points[i] = new Point(X, Y, Z);
                            i++;
                        }
                    }
                    else
                    {
                        for (int ii = block.StartLine; ii <= block.EndLine; ii++)
                        {
                            line = data.GetFullLine(ii);
                            // \s+ splits on any whitespace, tabs included.
                            words = Regex.Split(line, @"\s+");

                            double X = Convert.ToDouble(words[0], nf);
                            double Y = Convert.ToDouble(words[1], nf);
                            double Z = Convert.ToDouble(words[2], nf);
                            string userData = "";
                            // Fields after X Y Z are joined with single spaces and kept as the
                            // point's UserData.
                            for (int kk = 3; kk < words.Count(); kk++)
                                userData += words[kk] + " ";
                            IPoint p = new Point(X, Y, Z);
                            // A line "1 2 3 well A" yields UserData "well A"; a line with only
                            // three fields leaves UserData null.
                            if (!String.IsNullOrEmpty(userData))
                                p.UserData = userData.TrimEnd();
                            points[i] = p;
                            i++;
                        }
                    }

                }
                // FileName is set to the source path, so a later Save overwrites the file that was
                // read.
                return new XYZPoints(points){ProjProjectionString = projProjectionString, FileName = PointsFile};
            }
            catch (Exception e)
            {
                // Any failure, such as a bad number or a line with fewer than three fields, is
                // rethrown with the progress and the offending line, keeping the cause as the
                // inner exception.
                throw new Exception("Invalid Line in file. Read " + i + " values of " + j + " values.\n" + line, e);
            }
        }

        #endregion

        #region Implementation of IGisDataItem

        public string FileName { get { return fileName; } set { fileName = value; } }

        public GisDataItemTypes GisDataItemType
        {
            get { return GisDataItemTypes.XYZPoints; }
        }

        /// <summary>
        /// The new name replaces FileName for good before saving.
        /// </summary>
        public void SaveAs(string newFileName)
        {
            fileName = newFileName;
            Save();
        }

        public void Save()
        {
            EnterData data = new EnterData(FileName, FileAccess.Write, true);
            if (!String.IsNullOrEmpty(ProjProjectionString))
                data.WriteLine("PROJ4_STRING", ProjProjectionString);
            data.WriteLine("<begin_xyz>");
            foreach(IPoint p in Geometries)
            {
                // Coordinates are written in invariant culture, and UserData is appended after a
                // space only when present, mirroring the reader's layout.
                string xyz = p.X.ToString(CultureInfo.InvariantCulture) + " " + p.Y.ToString(CultureInfo.InvariantCulture) + " " + p.Z.ToString(CultureInfo.InvariantCulture);
                if (p.UserData == null)
                    data.WriteLine(xyz);
                else
                    data.WriteLine(xyz + " " + p.UserData);
            }
            data.WriteLine("<end_xyz>");
            data.Save(true);
        }

        /// <summary>
        /// Parses the whole file and discards the result; any exception during the parse gives
        /// false.
        /// </summary>
        public static bool IsXYZPointsFile(string fileName)
        {
            try
            {
                CreateFromFile(fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}

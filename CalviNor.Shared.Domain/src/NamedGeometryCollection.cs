#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Globalization;
using CalviNor.Utils;
using Common.Logging;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
#endregion


namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Named point, line and polygon sets with one projection string; IDs come from an internal
    /// counter, so they stay unique only while geometries are added through AddNamedGeometry.
    /// </summary>
    [Serializable]
    public class NamedGeometryCollection
    {
        #region Variables

        /// <summary>
        /// Only this list is serialized to XML, through the get-only NamedGeometries property;
        /// lastID is private and is not saved.
        /// </summary>
        private List<NamedGeometry> namedGeometries = new List<NamedGeometry>();

        /// <summary>
        /// Next ID to hand out; it only grows, so removing a geometry never frees its ID for reuse.
        /// </summary>
        private int lastID;
        #endregion

        #region Properties

        /// <summary>
        /// File Name
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        public string Proj4String { get; set; }

        public List<NamedGeometry> NamedGeometries
        {
            get
            {
                return namedGeometries;
            }
        }

        #endregion

        #region Constructors

        public NamedGeometryCollection()
        {
        }

        public NamedGeometryCollection(string fileName)
        {
            this.FileName = fileName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Set the last assigned ID. Only called when loading from file. So far, the ID are auto-assigned.
        /// </summary>
        public void SetLastID()
        {
            // After a load the counter equals the count, which matches the IDs only if they ran
            // from 0 without gaps. Calling this after a removal can hand out an ID that is still
            // in use.
            lastID = namedGeometries.Count;
        }

        /// <summary>
        /// Save data to File
        /// </summary>
        public void Save()
        {
            // The extension alone picks the format; contents are never inspected.
            string ext = Path.GetExtension(FileName);

            // A null FileName gives a null extension, and then nothing is written and no error is
            // raised.
            if (ext == null)
                return;

            // Matching is case-insensitive, so ".XYZ" and ".xyz" both pick the point format.
            switch (ext.ToLower())
            {
                case ".xyz":
                    saveToMOHIDXYZFile();
                    break;

                case ".lin":
                    saveToMOHIDLineFile();
                    break;

                case ".xy":
                    saveToMOHIDPolygonFile();
                    break;

                case ".xml":
                    saveToXml();
                    break;

                // A file name with no extension gets an empty string, not null, and so also lands
                // here.
                default:
                    throw new NotImplementedException("Unsupported file extension");
            }
        }

        /// <summary>
        /// Save file in MOHID XYZ file format
        /// </summary>
        private void saveToMOHIDXYZFile()
        {
            EnterData data = new EnterData(FileName, FileAccess.Write,true);

            if (!String.IsNullOrEmpty(Proj4String))
            {
                data.WriteLine("PROJ4_STRING", Proj4String);
            }

            data.WriteLine("<begin_xyz>");

            // A fixed "." separator keeps the files readable on machines whose culture uses a
            // comma, e.g. 1.5 rather than 1,5.
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";


            // Only point geometries are written to this format; lines and polygons in the
            // collection are skipped without a warning.
            foreach (NamedGeometry g in this.namedGeometries)
            {
                if (g.Geometry is IPoint)
                {
                    IPoint p = g.Geometry as IPoint;
                    // NaN Z, the value for a 2D point, is written as 0 so the row always has three
                    // numbers.
                    double z = Double.IsNaN(p.Z) ? 0 : p.Z;
                    
                    // The name goes after the coordinates, separated by a space; the loader
                    // rejoins every field from the fourth one on into the name.
                    if (String.IsNullOrEmpty(g.Name))
                    {
                        data.WriteLine(p.X.ToString(nfi) + " " + p.Y.ToString(nfi) + " " + z.ToString(nfi));
                    }
                    else
                    {
                        data.WriteLine(p.X.ToString(nfi) + " " + p.Y.ToString(nfi) + " " + z.ToString(nfi) + " " + g.Name);
                    }
                }
            }

            data.WriteLine("<end_xyz>");
            data.Save(true);
        }

        /// <summary>
        /// Save Data in MOHID line file
        /// </summary>
        private void saveToMOHIDLineFile()
        {
            EnterData data = new EnterData(FileName, FileAccess.Write,true);

            if (!String.IsNullOrEmpty(Proj4String))
            {
                data.WriteLine("PROJ4_STRING", Proj4String);
            }

            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";

            foreach (NamedGeometry g in namedGeometries)
            {
                if (g.Geometry is ILineString)
                {
                    data.WriteLine("<begin_line>");
                    foreach (ICoordinate c in (g.Geometry as ILineString).Coordinates)
                    {
                        // Unlike the point writer, a missing Z is written as-is and not replaced
                        // by 0.
                        data.WriteLine(c.X.ToString(nfi) + " " + c.Y.ToString(nfi) + " " + c.Z.ToString(nfi));
                    }
                    data.WriteLine("<end_line>");
                }
            }

            data.Save(true);
        }


        /// <summary>
        /// Save Data in MOHID polygon file
        /// </summary>
        private void saveToMOHIDPolygonFile()
        {
            EnterData data = new EnterData(FileName, FileAccess.Write,true);

            if (!String.IsNullOrEmpty(Proj4String))
            {
                data.WriteLine("PROJ4_STRING", Proj4String);
            }

            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";

            foreach (NamedGeometry g in namedGeometries)
            {
                if (g.Geometry is IPolygon)
                {
                    data.WriteLine("<beginpolygon>");
                    // Only the outer ring is written, and any holes are dropped. The ring's
                    // closing point is written too, and the loader only adds a point when the ring
                    // is open.
                    foreach (ICoordinate c in (((g.Geometry as IPolygon).ExteriorRing as ILineString)).Coordinates)
                    {
                        data.WriteLine(c.X.ToString(nfi) + " " + c.Y.ToString(nfi) + " " + c.Z.ToString(nfi));
                    }
                    data.WriteLine("<endpolygon>");
                }
            }

            data.Save(true);
        }



        /// <summary>
        /// Saves the object to Xml
        /// </summary>
        /// <exception cref="System.IO.IOException">
        ///  An I/O error occurred while creating the file.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        ///  path is a zero-length string, or contains only white space, or contains one or more invalid characters as defined by System.IO.Path.InvalidPathChars.-or-path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        ///  System.ArgumentNullException: path is null.
        /// </exception>
        private void saveToXml()
        {
            // saving to a file that was saved in a different version (for instance, added more attributes by the specification has been updated) may throw an error.
            // For future versions, the schema should be possible to upgrade.

            XmlSerializer x = new XmlSerializer(this.GetType());

            // Deleting the file first stops leftover bytes from a longer earlier file staying
            // after the new, shorter content.
            if (File.Exists(FileName))
                File.Delete(FileName);

            StreamWriter sw = File.CreateText(FileName);

            // Serializes FileName too only if it is not marked XmlIgnore; here it is, so a loaded
            // collection has no FileName.
            x.Serialize(sw, this);

            sw.Flush();

            sw.Close();
        }

        /// <summary>
        /// Save the geometry collection to file
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveAs(string fileName)
        {
            this.FileName = fileName;
            Save();
        }

        /// <summary>
        /// Load a Named Geometry Collection
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        /// <exception cref="InvalidDataException">Throws exception if the file does not exist or it is invalid</exception>
        public static NamedGeometryCollection Load(string fileName)
        {
            // Any parse or IO failure in the loaders becomes an InvalidDataException, and the
            // original error is kept as the inner exception.
            try
            {
                string ext = Path.GetExtension(fileName);

                if (ext == null)
                    return null;

                switch (ext.ToLower())
                {
                    case ".xyz":
                        return loadFromMOHIDXYZFile(fileName);

                    case ".lin":
                        return loadFromMOHIDLineFile(fileName);

                    case ".xy":
                        return loadFromMOHIDPolygonFile(fileName);

                    case ".xml":
                        return loadFromXml(fileName);

                    default:
                        // An unknown extension gives null instead of an exception, so callers must
                        // check for null.
                        return null;
                }
            }

            catch (Exception ex)
            {
                throw new InvalidDataException(String.Format("The specified file {0} is not a valid geometry file", fileName), ex);
            }
        }

        /// <summary>
        /// Load a NamedGeometry from Xml File
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>The collection, or null if the file could not be read</returns>
        private static NamedGeometryCollection loadFromXml(string fileName)
        {
            // Create an instance of the XmlSerializer class;
            // specify the type of object to be deserialized.
            XmlSerializer xs = new XmlSerializer(typeof(NamedGeometryCollection));

            StreamReader sr = null;

            try
            {
                // XML read errors are logged here and give null; they never reach the
                // InvalidDataException in Load.
                sr = File.OpenText(fileName);

                // Use the Deserialize method to restore the object's state with data from the XML document.
                NamedGeometryCollection ngc = (NamedGeometryCollection)xs.Deserialize(sr);

                // Close the file
                sr.Close();

                return ngc;
            }

            catch (Exception ex)
            {
                // Returning null here makes IsGeometryFile report false for an unreadable XML
                // file.
                LogManager.GetLogger(typeof(NamedGeometryCollection)).Error("Unable to read xml file", ex);

                // Close the file
                if (sr != null)
                    sr.Close();

                return null;
            }

        }

        /// <summary>
        /// Load a MOHIDLINE File (*.lin)
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static NamedGeometryCollection loadFromMOHIDLineFile(string fileName)
        {
            NamedGeometryCollection ngc = new NamedGeometryCollection();

            EnterData ed = new EnterData(fileName, FileAccess.Read, true);

            string proj4 = String.Empty;
            if (ed.GetData("PROJ4_STRING", ref proj4))
            {
                ngc.Proj4String = proj4;
            }

            int lineN = 0;
            while (ed.ExtractBlock("<begin_line>", "<end_line>"))
            {
                EnterDataBlock limits = ed.GetReadingLimits();
                // Every line in the block is taken as one vertex, so blank or comment lines inside
                // a block will fail to parse.
                Coordinate[] c = new Coordinate[limits.EndLine - limits.StartLine + 1];

                int i = 0;
                for (int l = limits.StartLine; l <= limits.EndLine; l++)
                {
                    // Splitting a line that has leading whitespace gives an empty first field,
                    // which then fails to convert.
                    string[] fields = Regex.Split(ed.GetFullLine(l), @"\s+");

                    NumberFormatInfo nfi = new NumberFormatInfo();
                    nfi.NumberDecimalSeparator = ".";

                    double x = Convert.ToDouble(fields[0], nfi);
                    double y = Convert.ToDouble(fields[1], nfi);
                    // Two fields give a 2D coordinate, three or more give a 3D one.
                    if (fields.Length > 2)
                    {
                        double z = Convert.ToDouble(fields[2], nfi);

                        c[i] = new CoordinateZ(x, y, z);
                    }
                    else
                    {
                        c[i] = new Coordinate(x, y);
                    }

                    i++;
                }

                ILineString line = new LineString(c);
                // Lines are named "Line 1", "Line 2", and so on in file order, not by the IDs the
                // collection gives them.
                lineN++;

                NamedGeometry ng = new NamedGeometry("Line " + lineN, line);

                ngc.AddNamedGeometry(ng);
            }

            return ngc;
        }

        /// <summary>
        /// Load a MOHID polygon File (*.xy)
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static NamedGeometryCollection loadFromMOHIDPolygonFile(string fileName)
        {
            NamedGeometryCollection ngc = new NamedGeometryCollection();

            EnterData ed = new EnterData(fileName, FileAccess.Read, true);

            string proj4 = String.Empty;
            if (ed.GetData("PROJ4_STRING", ref proj4))
            {
                ngc.Proj4String = proj4;
            }

            int polygonN = 0;
            while (ed.ExtractBlock("<beginpolygon>", "<endpolygon>"))
            {
                EnterDataBlock limits = ed.GetReadingLimits();
                IList<Coordinate> c = new List<Coordinate>();

                int i = 0;
                for (int l = limits.StartLine; l <= limits.EndLine; l++)
                {
                    string[] fields = Regex.Split(ed.GetFullLine(l), @"\s+");

                    NumberFormatInfo nfi = new NumberFormatInfo();
                    nfi.NumberDecimalSeparator = ".";

                    double x = Convert.ToDouble(fields[0], nfi);
                    double y = Convert.ToDouble(fields[1], nfi);
                    double z = 0;
                    if (fields.GetUpperBound(0) > 1)
                    {
                        z = Convert.ToDouble(fields[2], nfi);
                    }

                    c.Add(new CoordinateZ(x, y, z));
                    i++;
                }

                // Close polygon
                if (c[0].X != c[c.Count - 1].X || c[0].Y != c[c.Count - 1].Y )
                    c.Add(new CoordinateZ(c[0].X, c[0].Y, c[0].Z));


                // NetTopologySuite's LinearRing needs a closed ring of at least four points, so a
                // block with fewer than three distinct vertices throws.
                IPolygon poly = new Polygon(new LinearRing(c.ToArray()));
                polygonN++;

                NamedGeometry ng = new NamedGeometry("Polygon " + polygonN, poly);

                ngc.AddNamedGeometry(ng);
            }

            return ngc;
        }

        /// <summary>
        /// Load a MOHIDXYZ File (*.xyz)
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static NamedGeometryCollection loadFromMOHIDXYZFile(string fileName)
        {
            NamedGeometryCollection ngc = new NamedGeometryCollection();

            EnterData ed = new EnterData(fileName, FileAccess.Read, true);

            string proj4 = String.Empty;
            if (ed.GetData("PROJ4_STRING", ref proj4))
            {
                ngc.Proj4String = proj4;
            }

            // Only the first xyz block is read. If no block is found, the reading limits from the
            // extractor decide what gets parsed.
            ed.ExtractBlock("<begin_xyz>", "<end_xyz>");
            EnterDataBlock limits = ed.GetReadingLimits();

            for (int l = limits.StartLine; l <= limits.EndLine; l++)
            {
                string[] fields = Regex.Split(ed.GetFullLine(l), @"\s+");

                NumberFormatInfo nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";

                double x = Convert.ToDouble(fields[0], nfi);
                double y = Convert.ToDouble(fields[1], nfi);
                // Z is required here, so a row with only x and y throws an index error.
                double z = Convert.ToDouble(fields[2], nfi);

                string name = "";
                for (int i = 3; i < fields.Count(); i++)
                {
                    name += fields[i] + " ";
                }

                // A row with no name gives an empty string and not null, so it saves back without
                // a name.
                NamedGeometry ng = new NamedGeometry(name.TrimEnd(), new Point(x, y, z));

                ngc.AddNamedGeometry(ng);
            }

            return ngc;
        }

        /// <summary>
        /// Add a named geometry to the collection
        /// </summary>
        /// <param name="geometry"></param>
        public void AddNamedGeometry(NamedGeometry geometry)
        {
            // Any ID already on the geometry is overwritten.
            geometry.ID = lastID;
            lastID++;
            namedGeometries.Add(geometry);

            // Creates a back-reference from the geometry to this collection. Removing a geometry
            // does not clear it.
            geometry.NamedGeometryCollection = this;
        }

        /// <summary>
        /// Remove a named geometry from the collection
        /// </summary>
        /// <param name="geometry"></param>
        public void RemoveNamedGeometry(NamedGeometry geometry)
        {
            namedGeometries.Remove(geometry);
        }

        /// <summary>
        /// Get geometry by ID
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public NamedGeometry GetGeometryByID(int ID)
        {
            foreach (NamedGeometry g in namedGeometries)
            {
                if (g.ID == ID)
                {
                    return g;
                }
            }

            return null;
        }

        #endregion

        #region Get Geometry Methods

        /// <summary>
        /// NetTopologySuite Geometry Collection. Just for information purpose to all the collection.
        /// </summary>
        [XmlIgnore]
        public IGeometryCollection Geometry
        {
            get
            {
                // A new collection is built on every access and the geometries are shared, not
                // copied.
                return new GeometryCollection(namedGeometries.Select(ng => ng.Geometry ).ToArray());
            }
        }


        #endregion

        #region Static Methods

        /// <summary>
        /// Check if a file is a geometry file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsGeometryFile(string fileName)
        {
            try
            {
                // Reading the file in full is the only check; a null result (an unknown
                // extension or an unreadable XML file) counts as false.
                return NamedGeometryCollection.Load(fileName) != null;
            }

            catch (Exception)
            {
                return false;
            }
        }
        #endregion


        #region Untility Meethods

        public static void SaveNTSGeometryCollection(IGeometryCollection geometryCollection, string proj4String, string fileName)
        {
            NamedGeometryCollection ngc = new NamedGeometryCollection();

            for (int i = 0; i < geometryCollection.NumGeometries; i++)
            {
                // The names are the positions "0", "1", ..., which match the IDs given, since the
                // new collection starts counting at 0.
                ngc.AddNamedGeometry(new NamedGeometry(i.ToString(), geometryCollection.GetGeometryN(i)));
            }

            ngc.Proj4String = proj4String;

            // The geometries that get written depend on the target extension. For example, saving
            // polygons to ".xyz" writes an empty block.
            ngc.SaveAs(fileName);
        }

        #endregion


    }
}

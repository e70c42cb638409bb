/*
 * Holds a 2D grid of doubles with a same-sized boolean map marking which cells count. Instances
 * are read from a text grid file through EnterData, built from a Grid with one value everywhere,
 * or produced by interpolation. Min/max and the point lists are computed on first access and kept
 * until ResetDerivateProperties clears them, so callers who change Values, Mapping or Grid must
 * call it. For data contracts, GridDataASCII carries the whole object as base64 text of the
 * gzipped saved file; setting it rebuilds grid, values and map. Values can be interpolated in
 * space by inverse distance over up to four cells, and in time linearly between two instants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using CalviNor.Utils;

namespace CalviNor.Shared.Domain
{
    [DataContract]
    public class GridData : IGisDataItem
    {
        /// <summary>
        /// When a file is read, cells at or below this value are unmapped. GetInterpolatedValue
        /// also returns it for unmapped cells, and Save writes it to the file.
        /// </summary>
        private double fillValue = -99.0;
        /// <summary>
        /// Used only when the file sets CONSTANT_IN_SPACE, as the value every cell receives.
        /// </summary>
        private double defaultValue = -99.0;
        private string fileName;

        private Grid grid;
        private double[,] values;
        private Boolean[,] mapping;

        private DateTime? instant;
        private bool constantInSpace;

        /// <summary>
        /// These five lists are built on first access from the arrays as they then are, and
        /// ResetDerivateProperties sets them back to null.
        /// </summary>
        private IList<GridDataPoint> gridDataPoints;
        private IList<GridDataPoint> mappedGridDataPoints;
        private IList<GridDataPoint> unmappedGridDataPoints;
        private IList<GridDataPoint> undefinedGridDataPoints;
        private IList<GridDataPoint> definedGridDataPoints;

        /// <summary>
        /// Each get writes, reads and deletes a temporary file; each set replaces grid, values, map
        /// and fill value from the text but leaves the cached extremes and point lists untouched.
        /// </summary>
        [DataMember]
        public string GridDataASCII
        {
            get { return SerializeToString(); }
            set
            {
                Byte[] compressed = Convert.FromBase64String(value);

                Byte[] decompressed = Decompress(compressed);

                // Disposing the StreamReader also closes this memory stream.
                MemoryStream stream = new MemoryStream(decompressed);
                using (StreamReader sr = new StreamReader(stream))
                {
                    ReadFromStream(sr);
                }
            }
        }

        public Grid Grid
        {
            get { return grid; }
            set { grid = value; }
        }

        public double[,] Values
        {
            get { return values; }
            set { values = value; }
        }

        public Boolean[,] Mapping
        {
            get { return mapping; }
            set { mapping = value; }
        }

        public DateTime? Instant
        {
            get { return instant; }
            set { instant = value; }
        }
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// NaN marks the extremes as not yet computed; both getters refill the pair in one pass.
        /// </summary>
        private double minValue = double.NaN;
        private object minMaxLock = new object();

        /// <summary>
        /// With no mapped cell the result stays double.MaxValue. A NaN among mapped values makes
        /// the result NaN, which again reads as not computed, so every access repeats the scan.
        /// </summary>
        public double Mininum
        {
            get
            {
                if (double.IsNaN(minValue))
                {
                    minValue = double.MaxValue;
                    maxValue = double.MinValue;
                    // Each task scans one row into locals, so the shared fields are touched only
                    // under minMaxLock.
                    Parallel.For(0, grid.IUB, (i) =>
                    {
                        double rowMin = double.MaxValue;
                        double rowMax = double.MinValue;
                        for (int j = 0; j < grid.JUB; j++)
                        {
                            if (mapping[i, j])
                            {
                                rowMin = Math.Min(rowMin, values[i, j]);
                                rowMax = Math.Max(rowMax, values[i, j]);
                            }
                        }
                        // Each row keeps its own result and merges it under the lock.
                        lock (minMaxLock)
                        {
                            minValue = Math.Min(minValue, rowMin);
                            maxValue = Math.Max(maxValue, rowMax);
                        }
                    });
                }
                return minValue;
            }
        }

        private double maxValue = double.NaN;

        /// <summary>
        /// Computes both extremes in one pass, so reading Mininum afterwards costs no further scan;
        /// with no mapped cell it returns double.MinValue.
        /// </summary>
        public double Maximum
        {
            get
            {
                if (double.IsNaN(maxValue))
                {
                    minValue = double.MaxValue;
                    maxValue = double.MinValue;
                    Parallel.For(0, grid.IUB, (i) =>
                    {
                        double rowMin = double.MaxValue;
                        double rowMax = double.MinValue;
                        for (int j = 0; j < grid.JUB; j++)
                        {
                            if (mapping[i, j])
                            {
                                rowMin = Math.Min(rowMin, values[i, j]);
                                rowMax = Math.Max(rowMax, values[i, j]);
                            }
                        }
                        lock (minMaxLock)
                        {
                            minValue = Math.Min(minValue, rowMin);
                            maxValue = Math.Max(maxValue, rowMax);
                        }
                    });
                }
                return maxValue;
            }
        }

        public GisDataItemTypes GisDataItemType
        {
            get { return GisDataItemTypes.GridData; }
        }

        public double FillValue
        {
            get { return fillValue; }
            set { fillValue = value; }
        }

        /// <summary>
        /// Leaves Grid, Values and Mapping null; the other constructors chain here, and the data
        /// contract path fills the object through GridDataASCII.
        /// </summary>
        public GridData()
        {
        }

        /// <summary>
        /// The data contract builds the instance without running the field initialisers, so the
        /// extremes and their lock are set here before GridDataASCII is read.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            minValue = double.NaN;
            maxValue = double.NaN;
            minMaxLock = new object();
        }

        /// <summary>
        /// Any failure while opening or parsing is rethrown as InvalidDataException with the
        /// original as its inner exception.
        /// </summary>
        public GridData(string GridDataFile)
            : this()
        {
            fileName = GridDataFile;
            try
            {
                using (StreamReader sr = new StreamReader(new FileStream(GridDataFile, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    ReadFromStream(sr);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidDataException(string.Format("The specified file {0} is not a valid grid data file", GridDataFile), ex);
            }
        }

        /// <summary>
        /// The Grid is parsed from the same EnterData first, because the value and map arrays are
        /// sized from its IUB and JUB before any keyword is looked up.
        /// </summary>
        private void ReadFromStream(StreamReader stream)
        {
            EnterData eData = new EnterData(stream);
            grid = new Grid(eData);

            values = new double[grid.IUB, grid.JUB];
            mapping = new bool[grid.IUB, grid.JUB];

            eData.RewindBuffer();
            eData.GetData("FILL_VALUE", ref fillValue);
            eData.GetData("CONSTANT_IN_SPACE", ref constantInSpace);
            eData.GetData("DEFAULT_VALUE", ref defaultValue);

            // A constant file maps every cell to defaultValue and returns before any data block is
            // read.
            if (constantInSpace)
            {
                Parallel.For(0, grid.IUB, (i) =>
                {
                    for (int j = 0; j < grid.JUB; j++)
                    {
                        mapping[i, j] = true;
                        values[i, j] = defaultValue;
                    }
                });
                return;
            }

            // Values are taken one per line in row-major order, j fastest. With JUB 3 the first
            // six lines fill (0,0), (0,1), (0,2), (1,0), (1,1), (1,2). Fewer lines leave the
            // remaining cells 0 and unmapped. More lines than IUB times JUB run i past the array
            // and throw.
            if (eData.ExtractBlock("<BeginGridData2D>", "<EndGridData2D>") || eData.ExtractBlock("<BeginBathymetry>", "<EndBathymetry>"))
            {
                EnterDataBlock range = eData.GetReadingLimits();

                int i = 0;
                int j = 0;
                for (int line = range.StartLine; line <= range.EndLine; line++)
                {
                    var aString = eData.GetFullLine(line);
                    double value = EnterData.ConvertToDouble(aString);
                    // With the default fill value -99, a line of -99 is stored but unmapped, while
                    // -98.5 is mapped.
                    if (value <= fillValue)
                        mapping[i, j] = false;
                    else
                        mapping[i, j] = true;
                    values[i, j] = value;
                    j++;
                    if (j == grid.JUB)
                    {
                        j = 0;
                        i++;
                    }
                }
            }
            else
                throw new NotImplementedException("Invalid MOHID Data File");
        }

        /// <summary>
        /// Every cell is mapped and set to -999.0, while FillValue stays at its default of -99.
        /// </summary>
        public GridData(Grid grid)
            : this()
        {
            this.grid = grid;
            values = new double[this.grid.IUB, this.grid.JUB];
            mapping = new bool[this.grid.IUB, this.grid.JUB];

            for (int i = 0; i < this.grid.IUB; i++)
                for (int j = 0; j < this.grid.JUB; j++)
                {
                    mapping[i, j] = true;
                    values[i, j] = -999.0;
                }
        }

        /// <summary>
        /// The parameter shadows the field: it fills every cell, but FillValue itself stays at its
        /// default of -99.
        /// </summary>
        public GridData(Grid grid, double fillValue)
            : this()
        {
            this.grid = grid;
            values = new double[this.grid.IUB, this.grid.JUB];
            mapping = new bool[this.grid.IUB, this.grid.JUB];

            for (int i = 0; i < this.grid.IUB; i++)
                for (int j = 0; j < this.grid.JUB; j++)
                {
                    mapping[i, j] = true;
                    values[i, j] = fillValue;
                }
        }

        /// <summary>
        /// Points are added in row-major order with the values as they are on first access; later
        /// edits to Values do not reach the list until ResetDerivateProperties.
        /// </summary>
        public IList<GridDataPoint> GridDataPoints
        {
            get
            {
                if (this.gridDataPoints == null)
                {
                    this.gridDataPoints = new List<GridDataPoint>();

                    for (int i = 0; i < this.grid.IUB; ++i)
                        for (int j = 0; j < this.grid.JUB; ++j)
                            this.gridDataPoints.Add(new GridDataPoint(this, i, j, this.values[i, j]));
                }

                return this.gridDataPoints;
            }
        }

        public IList<GridDataPoint> MappedGridDataPoints
        {
            get
            {
                if (this.mappedGridDataPoints == null)
                {
                    this.mappedGridDataPoints = new List<GridDataPoint>();

                    for (int i = 0; i < this.grid.IUB; ++i)
                        for (int j = 0; j < this.grid.JUB; ++j)
                        {
                            if (this.mapping[i, j])
                                this.mappedGridDataPoints.Add(new GridDataPoint(this, i, j, this.values[i, j]));
                        }
                }

                return this.mappedGridDataPoints;
            }
        }

        public IList<GridDataPoint> UnMappedGridDataPoints
        {
            get
            {
                if (this.unmappedGridDataPoints == null)
                {
                    this.unmappedGridDataPoints = new List<GridDataPoint>();

                    for (int i = 0; i < this.grid.IUB; ++i)
                        for (int j = 0; j < this.grid.JUB; ++j)
                        {
                            if (!this.mapping[i, j])
                                this.unmappedGridDataPoints.Add(new GridDataPoint(this, i, j, this.values[i, j]));
                        }
                }

                return this.unmappedGridDataPoints;
            }
        }

        public IList<GridDataPoint> UndefinedGridDataPoints
        {
            get
            {
                if (this.undefinedGridDataPoints == null)
                {
                    this.undefinedGridDataPoints = new List<GridDataPoint>();

                    for (int i = 0; i < this.grid.IUB; ++i)
                        for (int j = 0; j < this.grid.JUB; ++j)
                        {
                            // Keeps mapped cells within 1e-10 of -55.
                            if (this.mapping[i, j] && Math.Abs(this.values[i, j] - (-55)) < 0.0000000001)
                                this.undefinedGridDataPoints.Add(new GridDataPoint(this, i, j, this.values[i, j]));
                        }
                }

                return this.undefinedGridDataPoints;
            }
        }

        public IList<GridDataPoint> DefinedGridDataPoints
        {
            get
            {
                if (this.definedGridDataPoints == null)
                {
                    this.definedGridDataPoints = new List<GridDataPoint>();

                    for (int i = 0; i < this.grid.IUB; ++i)
                        for (int j = 0; j < this.grid.JUB; ++j)
                        {
                            // Keeps mapped cells above -54.9999999999, so a mapped cell at -60
                            // falls in neither this list nor UndefinedGridDataPoints.
                            if (this.mapping[i, j] && this.values[i, j] > -54.9999999999)
                                this.definedGridDataPoints.Add(new GridDataPoint(this, i, j, this.values[i, j]));
                        }
                }

                return this.definedGridDataPoints;
            }
        }

        /// <summary>
        /// No bounds check is made, so indices outside the arrays throw IndexOutOfRangeException.
        /// </summary>
        public GridDataPoint GetGridDataPoint(int i, int j)
        {
            return new GridDataPoint(this, i, j, this.values[i, j]);
        }

        public GridDataPoint GetGridDataPoint(GridPoint gp)
        {
            return new GridDataPoint(this, gp.I, gp.J, this.values[gp.I, gp.J]);
        }

        /// <summary>
        /// Produces exactly what the GridDataASCII setter reads back: the text written by Save,
        /// gzip-compressed and then base64-encoded.
        /// </summary>
        public string SerializeToString()
        {

            // The temp file is deleted once read; fileName is set back after SaveAs, so a later
            // Save still writes to the loaded file.
            string tempFileName = Path.GetTempFileName();
            string keptFileName = fileName;
            SaveAs(tempFileName);
            fileName = keptFileName;
            var src = File.ReadAllBytes(tempFileName);
            File.Delete(tempFileName);
            // The GZipStream is disposed before ToArray so its final block is flushed;
            // MemoryStream.ToArray still works after the stream is closed.
            MemoryStream gzipStream = new MemoryStream(src.Length);
            using (System.IO.Compression.GZipStream gs = new System.IO.Compression.GZipStream(gzipStream, System.IO.Compression.CompressionMode.Compress))
            {
                gs.Write(src, 0, src.Length);
            }
            return Convert.ToBase64String(gzipStream.ToArray());
        }

        /// <summary>
        /// Writes the grid header, FILL_VALUE and each value in row-major order with invariant
        /// culture. The map and CONSTANT_IN_SPACE are not written, so on reload a cell's map comes
        /// only from comparing its value with the fill value.
        /// </summary>
        public void Save()
        {
            EnterData eData = new EnterData(fileName, FileAccess.Write, true);
            this.Grid.Save(eData);
            eData.WriteLine("FILL_VALUE", fillValue);
            eData.WriteLine("<BeginGridData2D>");
            for (int i = 0; i < grid.IUB; i++)
                for (int j = 0; j < grid.JUB; j++)
                {
                    eData.WriteLine(values[i, j].ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            eData.WriteLine("<EndGridData2D>");
            eData.Save(true);
        }

        /// <summary>
        /// The new name stays set afterwards, so later Save calls write to it.
        /// </summary>
        public void SaveAs(string fileName)
        {
            this.fileName = fileName;
            this.Save();
        }

        /// <summary>
        /// Returns double.MinValue when the point lies outside the grid and FillValue when its cell
        /// is unmapped. Otherwise it weights the cell and up to three mapped neighbours on the
        /// point's side by inverse distance. Two points at distances 1 and 3 with values 10 and 20
        /// give (10 + 20/3) / (4/3) = 12.5.
        /// </summary>
        public double GetInterpolatedValue(IPoint centerPoint, GridPoint gp = null)
        {
            if (gp == null)
                gp = this.Grid.GetGridPoint(centerPoint);

            if (gp != null)
            {
                if (this.Mapping[gp.I, gp.J])
                {
                    // The column offset follows X and the row offset follows Y, choosing the
                    // neighbours toward the point from the cell centre.
                    int jOffset = (centerPoint.X > this.Grid.GetCenter(gp.I, gp.J).X) ? 1 : -1;
                    int iOffset = (centerPoint.Y > this.Grid.GetCenter(gp.I, gp.J).Y) ? 1 : -1;

                    IList<GridDataPoint> coords = new List<GridDataPoint>();

                    coords.Add(this.GetGridDataPoint(gp));
                    if (Grid.GridPointInGrid(this.Grid, new GridPoint(this.Grid, gp.I, gp.J + jOffset)) && this.Mapping[gp.I, gp.J + jOffset])
                        coords.Add(this.GetGridDataPoint(gp.I, gp.J + jOffset));
                    if (Grid.GridPointInGrid(this.Grid, new GridPoint(this.Grid, gp.I + iOffset, gp.J + jOffset)) && this.Mapping[gp.I + iOffset, gp.J + jOffset])
                        coords.Add(this.GetGridDataPoint(gp.I + iOffset, gp.J + jOffset));
                    if (Grid.GridPointInGrid(this.Grid, new GridPoint(this.Grid, gp.I + iOffset, gp.J)) && this.Mapping[gp.I + iOffset, gp.J])
                        coords.Add(this.GetGridDataPoint(gp.I + iOffset, gp.J));

                    double num = 0;
                    double denom = 0;

                    foreach (GridDataPoint csp in coords)
                    {
                        double dist = centerPoint.Distance(csp.CenterPoint);
                        // A point within 1e-5 of a centre returns that value directly, which also
                        // avoids dividing by a zero distance.
                        if (dist < 0.00001)
                            return csp.Value;
                        double w1 = 1 / dist;
                        num += w1 * csp.Value;
                        denom += w1;
                    }

                    return num / denom;
                }
                else
                    return this.fillValue;
            }
            return double.MinValue;
        }

        /// <summary>
        /// Returns double.MaxValue when no mapped cell centre intersects the polygon; the first
        /// call also builds MappedGridDataPoints.
        /// </summary>
        public double GetMaxValueInPolygon(IPolygon polygon)
        {
            double value = double.MaxValue;

            IList<GridDataPoint> gridDataPoints = this.MappedGridDataPoints.Where(x => polygon.Intersects(x.CenterPoint)).ToList();

            if (gridDataPoints.Count > 0)
                value = gridDataPoints.Max(x => x.Value);

            return value;
        }

        /// <summary>
        /// Parses the whole file, so the check costs as much as a load; any exception during
        /// parsing yields false.
        /// </summary>
        public static bool IsGridDataFile(string fileName)
        {
            try
            {
                GridData gridData = new GridData(fileName);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Reverses the gzip step of SerializeToString for the GridDataASCII setter.
        /// </summary>
        protected byte[] Decompress(byte[] gzip)
        {
            // Create a GZIP stream with decompression mode.
            // ... Then create a buffer and write into while reading from the GZIP stream.
            using (System.IO.Compression.GZipStream stream = new System.IO.Compression.GZipStream(new MemoryStream(gzip), System.IO.Compression.CompressionMode.Decompress))
            {
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }

        /// <summary>
        /// Must follow any change to Grid, Values or Mapping, or later reads of the extremes and
        /// point lists return results computed from the old data.
        /// </summary>
        public void ResetDerivateProperties()
        {
            this.minValue = double.NaN;
            this.maxValue = double.NaN;
            this.gridDataPoints = null;
            this.mappedGridDataPoints = null;
            this.unmappedGridDataPoints = null;
            this.undefinedGridDataPoints = null;
            this.definedGridDataPoints = null;
        }

        #region Interpolation in Time

        /// <summary>
        /// The result's map is copied from the first grid only, and unmapped cells get -9.9e15.
        /// Data at 00:00 and 06:00 read at 02:00 gives t1 = 7200 and t2 = 14400, so the value is
        /// (v1·14400 + v2·7200) / 21600, two thirds v1 plus one third v2.
        /// </summary>
        public static GridData InterpolatedGridDataInTime(DateTime instant, GridData gridWindX1, GridData gridWindX2)
        {
            // A missing instant on either side, or equal instants, returns gridWindX1 itself
            // rather than a copy.
            if (gridWindX2.Instant.HasValue && gridWindX1.Instant.HasValue)
            {
                if (gridWindX1.Instant.Value != gridWindX2.Instant.Value)
                {
                    // The new object has no Instant set, and an instant outside the two bounds
                    // gives a negative weight and so extrapolates.
                    GridData currentDataSet = new GridData(gridWindX1.Grid);

                    double t1 = (instant - gridWindX1.Instant.Value).TotalSeconds;
                    double t2 = (gridWindX2.Instant.Value - instant).TotalSeconds;

                    Parallel.For(0, currentDataSet.Grid.IUB, (i) =>
                    {
                        for (int j = 0; j < currentDataSet.Grid.JUB; j++)
                        {
                            currentDataSet.Mapping[i, j] = gridWindX1.Mapping[i, j];
                            if (currentDataSet.Mapping[i, j])
                                currentDataSet.Values[i, j] = (gridWindX1.Values[i, j] * t2 + gridWindX2.Values[i, j] * t1) / (t1 + t2);
                            else
                                currentDataSet.Values[i, j] = -9.9e15;
                        }
                    });
                    return currentDataSet;
                }
            }
            return gridWindX1;
        }

        #endregion
    }
}

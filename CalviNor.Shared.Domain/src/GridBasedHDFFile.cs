/*
 * Reads grid fields, boolean cell maps and vector fields from the HDF5 file at the inherited path.
 * Each method opens its own HDFReader and disposes it before returning. Both GetGridData overloads
 * keep their results in one MemoryCache that every instance in the process shares. Its keys are
 * built from path, data set, slice and mapping name, and entries drop out after six hours or when
 * the file changes on disk. Map data sets are looked up under "/Grid/", one group deeper for names
 * containing "Open". Time interpolation takes the data sets on either side of an instant from
 * HDFDataSets and blends them through GridData.InterpolatedGridDataInTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CalviNor.Utils;

// Hdf5 file class derived from HDFFile
namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Adds grid geometry, layer flags and grid-shaped reads to HDFFile; every object it builds
    /// holds a reference to the same Grid instance.
    /// </summary>
    public class GridBasedHDFFile : HDFFile
    {
        /// <summary>
        /// Static, so it serialises cache writes across all instances; only the two-argument
        /// GetGridData takes it before calling Set.
        /// </summary>
        private static readonly object _cacheLocker = new object();

        /// <summary>
        /// Must be set before any read, since the all-true maps and the vector field loops are
        /// sized from its IUB and JUB.
        /// </summary>
        private Grid grid;

        public virtual Grid Grid
        {
            get { return grid; }
            set { grid = value; }
        }

        public virtual bool Is3D { get; set; }

        public virtual int NumberOfLayers { get; set; }

        /// <summary>
        /// Starts true in the constructor; CheckLatLon recomputes it from the file's longitudes.
        /// </summary>
        public virtual bool LatLonValid { get; set; }

        /// <summary>
        /// One cache for the whole process, created by the first constructor call and reused by
        /// every later instance.
        /// </summary>
        static System.Runtime.Caching.MemoryCache _gridDataCache;

        public GridBasedHDFFile()
        {
            Is3D = false;
            LatLonValid = true;
            if (_gridDataCache == null)
                _gridDataCache = new System.Runtime.Caching.MemoryCache("Grid Data Cache");
        }

        /// <summary>
        /// On a hit the same GridData object is handed to every caller, so a change one caller
        /// makes to its arrays or Instant is seen by all later hits for that key.
        /// </summary>
        public virtual GridData GetGridData(string dataSetName, string mappingName)
        {
            // The "0" slice part makes this the same key as the sliced overload with slice 0 and
            // the same mapping name, so both overloads share one entry for that data set.
            string cacheKey = this.path + "\0" + dataSetName + "\0" + "0" + "\0" + mappingName;
            // The as cast yields null both when the key is absent and when the entry has expired,
            // so either case rereads the file.
            GridData gridData = _gridDataCache[cacheKey] as GridData;
            if (gridData == null)
            {
                gridData = new GridData();
                gridData.Grid = grid;
                using (CalviNor.Utils.HDFReader myReader = new CalviNor.Utils.HDFReader(this.path))
                {
                    // Reads the whole data set as a 2D array with no slice argument, which is what
                    // the sliced overload also does for slice 0.
                    gridData.Values = myReader.ReadDataSet2D_D(dataSetName);
                    if (String.IsNullOrEmpty(mappingName))
                    {
                        gridData.Mapping = new bool[gridData.Grid.IUB, gridData.Grid.JUB];
                        // Each task writes only its own row i, so the rows can be filled in
                        // parallel without locking.
                        Parallel.For(0, Grid.IUB, (i) =>
                        {
                            for (int j = 0; j < gridData.Grid.JUB; j++)
                                gridData.Mapping[i, j] = true;
                        });
                    }
                    else
                    {
                        string mappingDataSetName = "/Grid/" + mappingName;

                        // Example: mapping "OpenPoints" with data set "velocity_00005" resolves to
                        // "/Grid/OpenPoints/OpenPoints_00005"; with no underscore in the data set
                        // name it is "/Grid/OpenPoints/OpenPoints".
                        if (mappingName.Contains("Open"))
                        {
                            int k = dataSetName.LastIndexOf("_");
                            if (k >= 0)
                                mappingDataSetName += "/" + mappingName + dataSetName.Substring(k);
                            else
                                mappingDataSetName += "/" + mappingName;
                        }

                        // A rank-2 map is read whole; otherwise element 2 of GetDimensions is
                        // passed to ReadDataSet2D_B as the slice.
                        if (myReader.GetDataSetRank(mappingDataSetName) == 2)
                            gridData.Mapping = myReader.ReadDataSet2D_B(mappingDataSetName);
                        else
                            gridData.Mapping = myReader.ReadDataSet2D_B(mappingDataSetName, myReader.GetDimensions(mappingDataSetName)[2]);
                    }
                }
                lock (_cacheLocker)
                {
                    List<string> dependencies = new List<string>();
                    // HostFileChangeMonitor accepts only absolute paths, so a relative path is
                    // first resolved against the current directory.
                    if (!System.IO.Path.IsPathRooted(path))
                        dependencies.Add(System.IO.Path.GetFullPath(path));
                    else
                        dependencies.Add(path);
                    System.Runtime.Caching.CacheItemPolicy policy = new System.Runtime.Caching.CacheItemPolicy();
                    // The six hours count from the moment of this miss on the local clock, not
                    // from the last read.
                    policy.AbsoluteExpiration = DateTime.Now.AddHours(6);
                    policy.ChangeMonitors.Add(new System.Runtime.Caching.HostFileChangeMonitor(dependencies));
                    // Set replaces any entry another thread stored for the same key while this one
                    // was reading.
                    _gridDataCache.Set(cacheKey, gridData, policy);
                }
            }
            return gridData;
        }

        /// <summary>
        /// With existingMapping given, the values are read but no map data set is touched, so
        /// mappingName only matters for the cache key and is otherwise ignored.
        /// </summary>
        public virtual GridData GetGridData(string dataSetName, string mappingName, int slice, bool[,] existingMapping = null)
        {
            // The key joins path, data set name, slice text and mapping name with a separator
            // that cannot occur in HDF5 names.
            string cacheKey = this.path + "\0" + dataSetName + "\0" + slice.ToString() + "\0" + mappingName;

            // A call with a passed mapping neither reads nor fills the cache.
            GridData gridData = existingMapping == null ? _gridDataCache[cacheKey] as GridData : null;
            if (gridData == null)
            {
                gridData = new GridData();
                gridData.Grid = grid;
                using (CalviNor.Utils.HDFReader myReader = new CalviNor.Utils.HDFReader(this.path))
                {
                    // The rank of the value data set decides the read: a rank-2 data set is read
                    // whole whatever slice is asked for.
                    int rank = myReader.GetDataSetRank(dataSetName);
                    if (slice == 0 || rank == 2)
                        gridData.Values = myReader.ReadDataSet2D_D(dataSetName);
                    else
                        gridData.Values = myReader.ReadDataSet2D_D(dataSetName, slice);

                    // A passed mapping is stored as is, so the caller's array ends up shared with
                    // the result.
                    if (existingMapping != null)
                        gridData.Mapping = existingMapping;
                    else
                    {
                        if (String.IsNullOrEmpty(mappingName))
                        {
                            gridData.Mapping = new bool[gridData.Grid.IUB, gridData.Grid.JUB];
                            Parallel.For(0, Grid.IUB, (i) =>
                            {
                                for (int j = 0; j < gridData.Grid.JUB; j++)
                                    gridData.Mapping[i, j] = true;
                            });
                        }
                        else
                        {
                            string mappingDataSetName = "/Grid/" + mappingName;

                            if (mappingName.Contains("Open"))
                            {
                                int k = dataSetName.LastIndexOf("_");
                                if (k >= 0)
                                    mappingDataSetName += "/" + mappingName + dataSetName.Substring(k);
                                else
                                    mappingDataSetName += "/" + mappingName;
                            }

                            if (myReader.GetDataSetRank(mappingDataSetName) == 2)
                                gridData.Mapping = myReader.ReadDataSet2D_B(mappingDataSetName);
                            else
                            {
                                // Slice 0 on a rank-3 map takes the same element of GetDimensions
                                // as the two-argument overload, so the two overloads build equal
                                // entries under the shared key.
                                if (slice == 0)
                                    gridData.Mapping = myReader.ReadDataSet2D_B(mappingDataSetName, myReader.GetDimensions(mappingDataSetName)[2]);
                                else
                                    gridData.Mapping = myReader.ReadDataSet2D_B(mappingDataSetName, slice);
                            }
                        }
                    }
                }
                List<string> dependencies = new List<string>();
                if (!System.IO.Path.IsPathRooted(path))
                    dependencies.Add(System.IO.Path.GetFullPath(path));
                else
                    dependencies.Add(path);

                System.Runtime.Caching.CacheItemPolicy policy = new System.Runtime.Caching.CacheItemPolicy();
                policy.AbsoluteExpiration = DateTime.Now.AddHours(6);
                policy.ChangeMonitors.Add(new System.Runtime.Caching.HostFileChangeMonitor(dependencies));

                if (existingMapping == null)
                    _gridDataCache.Set(cacheKey, gridData, policy);
            }
            return gridData;
        }

        /// <summary>
        /// Each call opens the file and bypasses the cache; it passes the two indices and 0 to
        /// ReadSubDataSet2D_D and returns element [0, 0] of what comes back.
        /// </summary>
        public virtual double GetGridDataValue(string dataSetName, int centerI, int centerJ)
        {
            double value = 0;
            using (CalviNor.Utils.HDFReader myReader = new CalviNor.Utils.HDFReader(this.path))
            {
                value = myReader.ReadSubDataSet2D_D(dataSetName, centerI, centerJ, 0)[0, 0];
            }

            return value;
        }


        /// <summary>
        /// Neither the result nor its parts are cached, so every call rereads both components and
        /// the map.
        /// </summary>
        public virtual GridVectorField GetVectorField(string DSNameX, string DSNameY, string MappingName, int slice)
        {
            GridVectorField newVF = new GridVectorField(grid);
            using (CalviNor.Utils.HDFReader myReader = new CalviNor.Utils.HDFReader(this.path))
            {
                double[,] xArray;
                double[,] yArray;
                // Only the X data set's rank is checked; Y is read the same way, so both must have
                // the same rank.
                int rank = myReader.GetDataSetRank(DSNameX);
                if (slice == 0 || rank == 2)
                {
                    xArray = myReader.ReadDataSet2D_D(DSNameX);
                    yArray = myReader.ReadDataSet2D_D(DSNameY);
                }
                else
                {
                    xArray = myReader.ReadDataSet2D_D(DSNameX, slice);
                    yArray = myReader.ReadDataSet2D_D(DSNameY, slice);
                }
                // The loops run over the Grid's size, so each array read must be at least IUB by
                // JUB or indexing throws; any extra cells in a larger array are ignored.
                Parallel.For(0, Grid.IUB, (i) =>
                {
                    for (int j = 0; j < Grid.JUB; ++j)
                    {
                        newVF.X[i, j] = System.Convert.ToSingle(xArray[i, j]);
                        newVF.Y[i, j] = System.Convert.ToSingle(yArray[i, j]);
                    }
                });
                if (string.IsNullOrEmpty(MappingName))
                {
                    newVF.Mapping = new bool[newVF.Grid.IUB, newVF.Grid.JUB];
                    for (int i = 0; i < newVF.Grid.IUB; i++)
                        for (int j = 0; j < newVF.Grid.JUB; j++)
                            newVF.Mapping[i, j] = true;
                }
                else
                {
                    string mappingDataSetName = "/Grid/" + MappingName;

                    // The "Open" suffix is taken from the X data set name only.
                    if (MappingName.Contains("Open"))
                    {
                        int k = DSNameX.LastIndexOf("_");
                        if (k >= 0)
                            mappingDataSetName += "/" + MappingName + DSNameX.Substring(k);
                        else
                            mappingDataSetName += "/" + MappingName;
                    }

                    // Rank 2 maps are read whole; otherwise slice 0 takes element 2 of
                    // GetDimensions and any other slice is passed on as is.
                    if (myReader.GetDataSetRank(mappingDataSetName) == 2)
                        newVF.Mapping = myReader.ReadDataSet2D_B(mappingDataSetName);
                    else
                        if (slice == 0)
                        newVF.Mapping = myReader.ReadDataSet2D_B(mappingDataSetName, myReader.GetDimensions(mappingDataSetName)[2]);
                    else
                        newVF.Mapping = myReader.ReadDataSet2D_B(mappingDataSetName, slice);
                }
            }
            return newVF;
        }

        /// <summary>
        /// The reader belongs to the caller and is left open. The flag ends true if any longitude
        /// exceeds -360 and false if none does; for example an array holding only -999 leaves it
        /// false.
        /// </summary>
        public virtual void CheckLatLon(HDFReader myReader)
        {
            double[,] lon = myReader.ReadDataSet2D_D("Grid/Longitude");
            LatLonValid = false;
            Parallel.For(0, lon.GetLength(0), (int i, ParallelLoopState loopState) =>
            {
                for (int j = 0; j < lon.GetLength(1); j++)
                {
                    if (lon[i, j] > -360.0f)
                    {
                        LatLonValid = true;
                        // Break keeps later rows from starting, but the current row's inner loop
                        // still runs to its end; tasks only ever write true, so the outcome does
                        // not depend on their order.
                        loopState.Break();
                    }
                }
            });
        }

        /// <summary>
        /// Reads a full 3D field and its map with no cache and no slicing; a named map is always
        /// read as a 3D data set.
        /// </summary>
        public virtual GridData3D GetGridData3D(string dataSetName, string mappingName)
        {
            GridData3D gridData = new GridData3D();
            gridData.Grid = grid;
            using (CalviNor.Utils.HDFReader myReader = new CalviNor.Utils.HDFReader(this.path))
            {
                gridData.Values = myReader.ReadDataSet3D_D(dataSetName);
                // GetUpperBound(2) + 1 is the length of the third dimension: values sized [10, 20,
                // 5] give KUB 5.
                gridData.KUB = gridData.Values.GetUpperBound(2) + 1;
                if (String.IsNullOrEmpty(mappingName))
                {
                    gridData.Mapping = new Boolean[gridData.Grid.IUB, gridData.Grid.JUB, gridData.KUB];
                    for (int i = 0; i < gridData.Grid.IUB; i++)
                        for (int j = 0; j < gridData.Grid.JUB; j++)
                            for (int k = 0; k < gridData.KUB; k++)
                                gridData.Mapping[i, j, k] = true;
                }
                else
                {
                    string mappingDataSetName = "/Grid/" + mappingName;

                    if (mappingName.Contains("Open"))
                    {
                        int k = dataSetName.LastIndexOf("_");
                        if (k >= 0)
                            mappingDataSetName += "/" + mappingName + dataSetName.Substring(k);
                        else
                            mappingDataSetName += "/" + mappingName;
                    }
                    gridData.Mapping = myReader.ReadDataSet3D_B(mappingDataSetName);
                }
            }
            return gridData;
        }

        /// <summary>
        /// LastOrDefault and FirstOrDefault pick the nearest neighbours only if HDFDataSets is in
        /// ascending time order. An exact match picks the same data set twice, and the cached
        /// object itself comes back uncopied. An instant before the first or after the last
        /// matching data set yields null.
        /// </summary>
        public virtual GridData GetInterpolatedGridDataForInstant(string parameterName, DateTime instant)
        {
            HDFDataSet dataSet1 = HDFDataSets.LastOrDefault(x => x.DataSetInstant <= instant && x.Parameter.Name == parameterName);
            HDFDataSet dataSet2 = HDFDataSets.FirstOrDefault(x => x.DataSetInstant >= instant && x.Parameter.Name == parameterName);
            if (dataSet1 != null && dataSet2 != null)
            {
                // The two-argument overload is used, so both reads come from and fill the shared
                // cache, keyed by the first mapping element.
                GridData gridData1 = GetGridData(dataSet1.FullDataSetPath, MappingElements[0]);
                GridData gridData2 = GetGridData(dataSet2.FullDataSetPath, MappingElements[0]);
                // Instant is written onto the cached objects, so every holder of those entries
                // sees the new value.
                gridData1.Instant = dataSet1.DataSetInstant;
                gridData2.Instant = dataSet2.DataSetInstant;
                return GridData.InterpolatedGridDataInTime(instant, gridData1, gridData2);
            }
            else
                return null;
        }
        public virtual GridVectorField GetInterpolatedGridVectorFieldForInstant(string parameterNameX, string parameterNameY, DateTime instant)
        {
            GridData gridX = GetInterpolatedGridDataForInstant(parameterNameX, instant);
            GridData gridY = GetInterpolatedGridDataForInstant(parameterNameY, instant);

            // Either parameter with no bracketing data sets gives no field, as for a single grid.
            if (gridX == null || gridY == null)
                return null;
            // The field is built on the X result's grid; both results come from the same Grid
            // reference because GetGridData always assigns this file's grid.
            return new GridVectorField(gridX.Grid, gridX, gridY);
        }
    }
}

/*
 * Reads and writes HDF5 result files that hold Time and Results groups plus a Grid, Nodes/Reaches
 * or Polygons group, going through HDF5DotNet. The reading methods run their native HDF5 calls
 * while holding HDFReader.HdfLocker. LoadGridBasedHDFFile opens a reader and reads the grid
 * coordinates and mapping. It then walks the chosen root group recursively, keeping each dataset
 * whose derived name resolves to a known Parameter, and pairs it with a time instant by its
 * 1-based index. Built files are cached under a key made of path, group and coordinate flag.
 * WriteGridBasedHDFFile produces the same Grid/Results/Time layout with numbered datasets.
 */
using System;
using System.Runtime.Caching;
using System.Collections.Generic;
using System.Linq;
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using Common.Logging;
using NetTopologySuite.Geometries;

namespace CalviNor.Shared.Business
{
    public static partial class HDFFileHandler
    {
        #region Read Methods

        /// <summary>
        /// Lists the direct children of the root group in increasing name order and leaves out
        /// Time, Grid and Polygons, so only result groups remain. The reader is created and
        /// disposed here. If the root has no object info, the list comes back empty.
        /// </summary>
        public static IList<string> GetRootGroups(string hdfFileName)
        {
            IList<string> results = new List<string>();

            using (HDFReader hr = new HDFReader(hdfFileName))
            {
                // HDF5 calls are serialized on the shared HdfLocker, which is held for the whole
                // listing.
                lock (HDFReader.HdfLocker)
                {

                    if (HDF5DotNet.H5G.getObjectInfo(hr.FileId, "/", false) != null)
                    {
                        HDF5DotNet.H5GroupId GroupIDRoot = HDF5DotNet.H5G.open(hr.FileId, "/");
                        long subObjectCount = HDF5DotNet.H5G.getNumObjects(GroupIDRoot);

                        for (ulong i = 0; i < (ulong)subObjectCount; i++)
                        {
                            string StrName = HDF5DotNet.H5L.getNameByIndex(GroupIDRoot, "/", HDF5DotNet.H5IndexType.Name, HDF5DotNet.H5IterationOrder.Increasing, i);

                            // The comparison is exact and case-sensitive, so a child named "time"
                            // would still be listed.
                            if ((StrName != "Time") && (StrName != "Grid") && (StrName != "Polygons"))
                            {
                                results.Add(StrName);
                            }
                        }
                        HDF5DotNet.H5G.close(GroupIDRoot);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Gives the same listing as GetRootGroups but without the name filter. It works on a
        /// reader the caller supplies, so the caller keeps ownership and must dispose it.
        /// </summary>
        public static IList<string> GetAllRootGroups(HDFReader hr)
        {
            IList<string> results = new List<string>();

            lock (HDFReader.HdfLocker)
            {
                if (HDF5DotNet.H5G.getObjectInfo(hr.FileId, "/", false) != null)
                {
                    HDF5DotNet.H5GroupId GroupIDRoot = HDF5DotNet.H5G.open(hr.FileId, "/");

                    long subObjectCount = HDF5DotNet.H5G.getNumObjects(GroupIDRoot);

                    for (ulong i = 0; i < (ulong)subObjectCount; i++)
                    {
                        string StrName = HDF5DotNet.H5L.getNameByIndex(GroupIDRoot, "/", HDF5DotNet.H5IndexType.Name, HDF5DotNet.H5IterationOrder.Increasing, i);

                        results.Add(StrName);
                    }
                    HDF5DotNet.H5G.close(GroupIDRoot);
                }
            }

            return results;
        }

        #endregion

        #region GridBasedHDFFiles

        /// <summary>
        /// Builds only the grid geometry and mapping elements, with no datasets or instants.
        /// Results go into _openedGridBasedHDFFiles, apart from LoadGridBasedHDFFile's cache, so
        /// the same key can hold a lighter object here than there.
        /// </summary>
        public static GridBasedHDFFile OpenGridBasedHDFFile(string fileName, string rootGroup, bool loadLatLon = true)
        {
            // The key joins path, group and the flag's text, e.g. "a.hdf5", "Results" and true
            // give "a.hdf5ResultsTrue". Here rootGroup only distinguishes cache entries and is not
            // read from the file.
            string key = fileName + rootGroup + loadLatLon;
            GridBasedHDFFile gridBasedHDFFile = _openedGridBasedHDFFiles[key] as GridBasedHDFFile;

            if (gridBasedHDFFile == null)
            {
                gridBasedHDFFile = new GridBasedHDFFile()
                {
                    Path = fileName,
                    Grid = new Grid { GridType = Grid.GridTypes.Generic }
                };

                try
                {
                    using (HDFReader hdfReader = new HDFReader(gridBasedHDFFile.Path))
                    {
                        // With loadLatLon the Longitude/Latitude arrays are used and tagged
                        // Coord_tip 4. Otherwise ConnectionX/ConnectionY are used and tagged 5.
                        if (loadLatLon)
                        {
                            gridBasedHDFFile.Grid.ConnectionX = hdfReader.ReadDataSet2D_D("Grid/Longitude");
                            gridBasedHDFFile.Grid.ConnectionY = hdfReader.ReadDataSet2D_D("Grid/Latitude");
                            gridBasedHDFFile.Grid.Coord_tip = 4;
                        }
                        else
                        {
                            gridBasedHDFFile.Grid.ConnectionX = hdfReader.ReadDataSet2D_D("Grid/ConnectionX");
                            gridBasedHDFFile.Grid.ConnectionY = hdfReader.ReadDataSet2D_D("Grid/ConnectionY");
                            gridBasedHDFFile.Grid.Coord_tip = 5;
                        }

                        // SetConnectionFromValuesToNaN runs before the origin is taken from the
                        // [0,0] corner, so the origin sees the adjusted coordinates.
                        gridBasedHDFFile.Grid.SetConnectionFromValuesToNaN();
                        gridBasedHDFFile.Grid.OriginX = gridBasedHDFFile.Grid.ConnectionX[0, 0];
                        gridBasedHDFFile.Grid.OriginY = gridBasedHDFFile.Grid.ConnectionY[0, 0];

                        bool is3D;
                        int numberLayers;
                        // GetMappingElements reports through out parameters whether the file is 3D
                        // and how many layers it has, and both are copied onto the file object.
                        gridBasedHDFFile.MappingElements = hdfReader.GetMappingElements(out is3D, out numberLayers);
                        gridBasedHDFFile.Is3D = is3D;
                        gridBasedHDFFile.NumberOfLayers = numberLayers;

                        // The entry expires 24 hours after insertion or as soon as the file on
                        // disk changes, whichever comes first. The lock serializes cache writes.
                        lock (_cacheLocker)
                        {
                            List<string> fullFileNameToMonitor = new List<string> { fileName };
                            CacheItemPolicy cip = new CacheItemPolicy { AbsoluteExpiration = DateTime.Now.AddHours(24), ChangeMonitors = { new HostFileChangeMonitor(fullFileNameToMonitor) } };
                            _openedGridBasedHDFFiles.Set(key, gridBasedHDFFile, cip);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On any failure the error is logged and the partly filled object is returned
                    // without being cached, so the next call for the same key reads the file
                    // again.
                    LogManager.GetLogger(typeof(HDFFileHandler)).Error("Error Parsing Grid HDF File " + fileName, ex);
                }
            }

            return gridBasedHDFFile;
        }

        /// <summary>
        /// Does the full load: grid geometry, datasets under rootGroup with their instants, mapping
        /// elements, the lat/lon check and the derived vector parameters. It is cached in
        /// _loadedGridBasedHDFFiles with the same key scheme and expiry as OpenGridBasedHDFFile.
        /// </summary>
        public static GridBasedHDFFile LoadGridBasedHDFFile(string fileName, string rootGroup, bool loadLatLon = true)
        {
            string key = fileName + rootGroup + loadLatLon;
            GridBasedHDFFile gridBasedHDFFile = _loadedGridBasedHDFFiles[key] as GridBasedHDFFile;

            if (gridBasedHDFFile == null)
            {
                gridBasedHDFFile = new GridBasedHDFFile()
                {
                    Path = fileName,
                    Grid = new Grid { GridType = Grid.GridTypes.Generic }
                };

                try
                {
                    using (HDFReader hdfReader = new HDFReader(gridBasedHDFFile.Path))
                    {
                        if (loadLatLon)
                        {
                            gridBasedHDFFile.Grid.ConnectionX = hdfReader.ReadDataSet2D_D("Grid/Longitude");
                            gridBasedHDFFile.Grid.ConnectionY = hdfReader.ReadDataSet2D_D("Grid/Latitude");
                            gridBasedHDFFile.Grid.Coord_tip = 4;
                        }
                        else
                        {
                            gridBasedHDFFile.Grid.ConnectionX = hdfReader.ReadDataSet2D_D("Grid/ConnectionX");
                            gridBasedHDFFile.Grid.ConnectionY = hdfReader.ReadDataSet2D_D("Grid/ConnectionY");
                            gridBasedHDFFile.Grid.Coord_tip = 5;
                        }
                        
                        gridBasedHDFFile.Grid.SetConnectionFromValuesToNaN();
                        gridBasedHDFFile.Grid.OriginX = gridBasedHDFFile.Grid.ConnectionX[0, 0];
                        gridBasedHDFFile.Grid.OriginY = gridBasedHDFFile.Grid.ConnectionY[0, 0];

                        // The flags exclude rank-1 datasets, so only 2D and 3D datasets under
                        // rootGroup are collected.
                        GetHDFDataSetsFromFile(gridBasedHDFFile, hdfReader, rootGroup, false, true, true);

                        IList<DateTime> instants = GetInstantsFromFile(hdfReader);
                        foreach (HDFDataSet hdfDataSet in gridBasedHDFFile.HDFDataSets)
                        {
                            // DataSetIndex is 1-based, so index 3 with five instants takes
                            // instants[2]. A dataset whose index exceeds the instant count keeps
                            // its instant unset.
                            if (hdfDataSet.DataSetIndex <= instants.Count)
                            {
                                hdfDataSet.DataSetInstant = instants[hdfDataSet.DataSetIndex - 1];
                            }
                        }

                        bool is3D;
                        int numberLayers;
                        gridBasedHDFFile.MappingElements = hdfReader.GetMappingElements(out is3D, out numberLayers);
                        gridBasedHDFFile.Is3D = is3D;
                        gridBasedHDFFile.NumberOfLayers = numberLayers;

                        gridBasedHDFFile.CheckLatLon(hdfReader);

                        // Vector components are spotted by name. A name ending in " U", " X", "_U"
                        // or "_X" (any case) registers the name without its last two characters,
                        // so "Velocity U" gives "Velocity".
                        foreach (Parameter parameter in gridBasedHDFFile.ParameterInFile)
                        {
                            if (parameter.Name.ToUpper().EndsWith(" U") || parameter.Name.ToUpper().EndsWith(" X") || parameter.Name.ToUpper().EndsWith("_U") || parameter.Name.ToUpper().EndsWith("_X") || (rootGroup.Contains("Residual") && parameter.Name.Contains("/X/")))
                            {
                                // In a root group containing "Residual", a name with a slash
                                // registers "Residual" plus the text before the first slash, so
                                // "Velocity/X/Velocity" gives "ResidualVelocity". This check comes
                                // first even when the name also ends in " U".
                                if (rootGroup.Contains("Residual") && parameter.Name.Contains("/"))
                                {
                                    gridBasedHDFFile.VectorParameterInFile.Add(ParameterManager.Instance.GetByName("Residual" + parameter.Name.Substring(0, parameter.Name.IndexOf("/"))));
                                }
                                else
                                {
                                    gridBasedHDFFile.VectorParameterInFile.Add(ParameterManager.Instance.GetByName(parameter.Name.Substring(0, parameter.Name.Length - 2)));
                                }
                            }
                            else if (parameter.Name.ToUpper().EndsWith("FLOWX"))
                            {
                                // A name ending in FLOWX (any case) registers the fixed "FlowAux"
                                // parameter and no name-derived one.
                                gridBasedHDFFile.VectorParameterInFile.Add(ParameterManager.Instance.GetByName("FlowAux"));
                            }
                        }

                        lock (_cacheLocker)
                        {
                            List<string> fullFileNameToMonitor = new List<string> { fileName };
                            CacheItemPolicy cip = new CacheItemPolicy { AbsoluteExpiration = DateTime.Now.AddHours(24), ChangeMonitors = { new HostFileChangeMonitor(fullFileNameToMonitor) } };
                            _loadedGridBasedHDFFiles.Set(key, gridBasedHDFFile, cip);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(typeof(HDFFileHandler)).Error("Error Parsing Grid HDF File " + fileName, ex);
                }
            }

            return gridBasedHDFFile;
        }

        #endregion

        #region Common Methods

        /// <summary>
        /// Accepts a file whose root has both Time and Results, plus either Grid, or Nodes together
        /// with Reaches, or Polygons. Child names must match exactly.
        /// </summary>
        public static bool IsValidMohidHDFFile(string fileName)
        {
            try
            {
                using (HDFReader hr = new HDFReader(fileName))
                lock (HDFReader.HdfLocker)
                {
                    HDF5DotNet.H5GroupId grp_id_root = HDF5DotNet.H5G.open(hr.FileId, "/");
                    bool hasTimeGroup = false;
                    bool hasResultsGroup = false;
                    bool hasGrid = false;
                    bool hasNodes = false;
                    bool hasReaches = false;
                    bool hasPolygons = false;

                    long numObjs = HDF5DotNet.H5G.getNumObjects(grp_id_root);

                    for (ulong i = 0; i < (ulong)numObjs; i++)
                    {
                        string name = HDF5DotNet.H5L.getNameByIndex(grp_id_root, "/", HDF5DotNet.H5IndexType.Name, HDF5DotNet.H5IterationOrder.Increasing, i);

                        if (name == "Time")
                        {
                            hasTimeGroup = true;
                        }

                        if (name == "Results")
                        {
                            hasResultsGroup = true;
                        }

                        if (name == "Grid")
                        {
                            hasGrid = true;
                        }

                        if (name == "Nodes")
                        {
                            hasNodes = true;
                        }

                        if (name == "Reaches")
                        {
                            hasReaches = true;
                        }

                        if (name == "Polygons")
                        {
                            hasPolygons = true;
                        }
                    }

                    HDF5DotNet.H5G.close(grp_id_root);

                    // For example, Time, Results and Nodes without Reaches give false, while Time,
                    // Results and Polygons give true.
                    return hasTimeGroup && hasResultsGroup && ((hasGrid || (hasNodes && hasReaches)) || hasPolygons);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from opening an unreadable file, is logged and
                // reported as an invalid file.
                LogManager.GetLogger(typeof(HDFFileHandler)).Error("Error validating HDF File", ex);
                return false;
            }
        }

        #endregion

        #region Iterate

        /// <summary>
        /// Convenience overload that keeps datasets of every rank 1 to 3.
        /// </summary>
        private static void GetHDFDataSetsFromFile(HDFFile hdfFile, HDFReader HR, string RootGroupName)
        {
            GetHDFDataSetsFromFile(hdfFile, HR, RootGroupName, true, true, true);
        }

        /// <summary>
        /// Every direct child of RootGroupName is opened as a group and walked by
        /// IterateOverSubDataSets. All of this, recursion included, runs under HdfLocker. If the
        /// root group has no object info, nothing is added.
        /// </summary>
        private static void GetHDFDataSetsFromFile(HDFFile hdfFile, HDFReader HR, string RootGroupName, bool include1D, bool include2D, bool include3D)
        {
            lock (HDFReader.HdfLocker)
            {
                if (HDF5DotNet.H5G.getObjectInfo(HR.FileId, RootGroupName, false) != null)
                {
                    HDF5DotNet.H5GroupId GroupIDRoot = HDF5DotNet.H5G.open(HR.FileId, RootGroupName);
                    long subObjectCount = HDF5DotNet.H5G.getNumObjects(GroupIDRoot);

                    for (ulong IndexSObj = 0; IndexSObj < (ulong)subObjectCount; IndexSObj++)
                    {
                        string StrName = HDF5DotNet.H5L.getNameByIndex(GroupIDRoot, RootGroupName, HDF5DotNet.H5IndexType.Name, HDF5DotNet.H5IterationOrder.Increasing, IndexSObj);
                        HDF5DotNet.H5GroupId GroupID = HDF5DotNet.H5G.open(GroupIDRoot, RootGroupName + "/" + StrName);
                        IterateOverSubDataSets(hdfFile, GroupID, RootGroupName + "/" + StrName, include1D, include2D, include3D);
                        HDF5DotNet.H5G.close(GroupID);
                    }

                    HDF5DotNet.H5G.close(GroupIDRoot);
                }
            }
        }

        /// <summary>
        /// Walks one group depth-first. It descends into subgroups and adds a dataset only when its
        /// derived parameter name is known and its rank is allowed. It is called only from
        /// GetHDFDataSetsFromFile, which already holds HdfLocker.
        /// </summary>
        private static void IterateOverSubDataSets(HDFFile hdfFile, HDF5DotNet.H5GroupId grp_id, string GroupName, bool include1D, bool include2D, bool include3D)
        {
            long numObjs = HDF5DotNet.H5G.getNumObjects(grp_id);

            for (ulong i = 0; i < (ulong)numObjs; i++)
            {
                string name = HDF5DotNet.H5L.getNameByIndex(grp_id, GroupName, HDF5DotNet.H5IndexType.Name, HDF5DotNet.H5IterationOrder.Increasing, i);

                // Names come in increasing name order, so reaching "Volume Created" stops the walk
                // of this group, and any later names in it are never visited.
                if (name == ("Volume Created"))
                {
                    break;
                }

                HDF5DotNet.H5GType type = HDF5DotNet.H5G.getObjectInfo(grp_id, name, false).objectType;

                if (type == HDF5DotNet.H5GType.GROUP)
                {
                    // The new path gets an extra leading slash at each level. ParameterName splits
                    // with RemoveEmptyEntries, so the empty segments do not change the derived
                    // names.
                    string newPath = "/" + GroupName + "/" + name;
                    HDF5DotNet.H5GroupId GroupID = HDF5DotNet.H5G.open(grp_id, newPath);
                    IterateOverSubDataSets(hdfFile, GroupID, newPath, include1D, include2D, include3D);
                    HDF5DotNet.H5G.close(GroupID);
                }
                else if (type == HDF5DotNet.H5GType.DATASET)
                {
                    // Only the rank is needed here, so the dataspace and dataset are closed
                    // straight after reading it.
                    HDF5DotNet.H5DataSetId dataSetID = HDF5DotNet.H5D.open(grp_id, name);
                    HDF5DotNet.H5DataSpaceId dataSPaceID = HDF5DotNet.H5D.getSpace(dataSetID);
                    int rank = HDF5DotNet.H5S.getSimpleExtentNDims(dataSPaceID);
                    HDF5DotNet.H5S.close(dataSPaceID);
                    HDF5DotNet.H5D.close(dataSetID);

                    string parameterName = ParameterName(name, GroupName, rank);

                    Parameter parameter = ParameterManager.Instance.GetByName(parameterName);
                    if ((parameter != null) && ((rank == 1 && include1D) || (rank == 2 && include2D) || (rank == 3 && include3D)))
                    {
                        // The index is the 1-based position among all children of this group,
                        // subgroups included. With names like "x_00001", "x_00002" in name order,
                        // it lines up with the Time datasets read by GetInstantsFromFile.
                        hdfFile.AddHDFDataSet(new HDFDataSet(parameter, name, GroupName, (int)i + 1, rank));
                    }
                }
            }
        }

        /// <summary>
        /// Reads each dataset under /Time in increasing name order and converts it to a DateTime,
        /// so the list position plus one matches a dataset's DataSetIndex.
        /// </summary>
        public static IList<DateTime> GetInstantsFromFile(HDFReader HR)
        {
            lock (HDFReader.HdfLocker)
            {
                IList<DateTime> results = new List<DateTime>();
                ulong elementIndex = 0;

                try
                {
                    HDF5DotNet.H5GroupId timeGroup = HDF5DotNet.H5G.open(HR.FileId, "/Time");
                    long numObjects = HDF5DotNet.H5G.getNumObjects(timeGroup);
                    for (elementIndex = 0; elementIndex < (ulong)numObjects; elementIndex++)
                    {
                        string timeMatrixName = HDF5DotNet.H5L.getNameByIndex(timeGroup, "/Time", HDF5DotNet.H5IndexType.Name, HDF5DotNet.H5IterationOrder.Increasing, elementIndex);

                        HDF5DotNet.H5DataSetId timeMatrixID = HDF5DotNet.H5D.open(timeGroup, timeMatrixName);

                        float[] mohidVal = new float[6];
                        // Each time dataset is read as six native floats and handed to
                        // TimeFunctions.MohidToDotNetTime for conversion.
                        HDF5DotNet.H5D.read(timeMatrixID, new HDF5DotNet.H5DataTypeId(HDF5DotNet.H5T.H5Type.NATIVE_FLOAT), new HDF5DotNet.H5Array<float>(mohidVal));

                        HDF5DotNet.H5D.close(timeMatrixID);

                        results.Add(TimeFunctions.MohidToDotNetTime(mohidVal));
                    }

                    HDF5DotNet.H5G.close(timeGroup);
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(typeof(HDFFileHandler)).Error("Time Group Invalid in file", ex);
                    // A failure is logged and then rethrown as an ApplicationException naming the
                    // file, so callers see a missing or unreadable Time group as an error, not as
                    // an empty list.
                    throw new ApplicationException("Time Group Invalid in file " + HR.FileName + "'", ex);
                }

                return results;
            }
        }

        /// <summary>
        /// Derives the parameter name from a dataset name and its group path. The text after the
        /// last underscore is dropped, so "temperature_00004" gives "temperature".
        /// </summary>
        public static string ParameterName(string DSetName, string GroupName, int rank)
        {
            string ParameterName;

            // An underscore at position 0 does not count, so "_abc" stays unchanged.
            if (DSetName.LastIndexOf("_") > 0)
            {
                ParameterName = DSetName.Substring(0, DSetName.LastIndexOf("_"));
            }
            else
            {
                ParameterName = DSetName;
            }

            //Nodes and reaches variables have _NN or _RR in the end of the group path and contain the first ocurrence of X/ or Y/.
            //This filter allows to skip this group name that are not parameters. Group contain x/ and y/ but this is filtered also
            //by the rank = 1 condition (groups can't have rank.
            if ((rank > 1) || GroupName.ToLower().Contains("/nodes/") || GroupName.ToLower().Contains("/reaches/"))
            {
                try
                {
                    char[] charSeparators = { '/' };
                    string[] groupNames = GroupName.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);

                    // Segments are prefixed from the deepest up, but index 0 is never added. For
                    // "/Results/velocity/X" with "velocity_00001" at rank 2, the result is
                    // "X/velocity" and then "velocity/X/velocity". A segment equal to the current
                    // name is skipped, so "/Results/temperature" with "temperature_00001" stays
                    // "temperature".
                    for (int i = groupNames.Count() - 1; i > 0; i--)
                    {
                        if (groupNames[i] != ParameterName)
                        {
                            ParameterName = groupNames[i] + "/" + ParameterName;
                        }
                    }
                }
                catch (Exception)
                {
                    LogManager.GetLogger(typeof(HDFFileHandler)).Error("Problems with GroupName" + GroupName);
                }
            }

            return ParameterName;
        }

        #endregion

        /// <summary>
        /// Builds a series with one point per dataset of the parameter, each point holding the sum
        /// over the grid's mapped cells for the given slice. It reads through the first mapping
        /// element, and the series is placed at Point(0,0).
        /// </summary>
        public static TimeSeries GetSumTimeSeriesFromHDFFile(GridBasedHDFFile gridBasedHDF, Parameter parameter, int slice = 1, double multiplyFactor = 1d, double sumFactor = 0d, double? minValue = null, double? maxValue = null)
        {
            TimeSeries timeSeries = new TimeSeries(parameter, new Point(0, 0));

            foreach (HDFDataSet hdfDataSet in gridBasedHDF.GetDataSetByParameter(parameter))
            {
                GridData gridData = gridBasedHDF.GetGridData(hdfDataSet.FullDataSetPath, gridBasedHDF.MappingElements[0], slice, null);

                double sumValues = 0;
                for (int i = 0; i < gridData.Grid.IUB; i++)
                {
                    for (int j = 0; j < gridData.Grid.JUB; j++)
                    {
                        if (gridData.Mapping[i, j])
                        {
                            bool counts = true;

                            // The bounds are inclusive and tested on the raw value before scaling.
                            // A value equal to minValue or maxValue still counts.
                            if (minValue != null)
                            {
                                if (gridData.Values[i, j] < minValue)
                                {
                                    counts = false;
                                }
                            }

                            if (maxValue != null)
                            {
                                if (gridData.Values[i, j] > maxValue)
                                {
                                    counts = false;
                                }
                            }

                            if (counts)
                            {
                                // sumFactor is added once per counted cell, not once per sum.
                                // Cells 1, 2 and 3 with factor 2 and offset 1 give 3 + 5 + 7 = 15.
                                sumValues = sumValues + (gridData.Values[i, j] * multiplyFactor + sumFactor);
                            }
                        }
                    }
                }

                // Each sum is stamped with the instant LoadGridBasedHDFFile assigned to its
                // dataset.
                timeSeries.AddSeriesValue(new TimeSeriesValue(hdfDataSet.DataSetInstant, sumValues));
            }

            return timeSeries;
        }
        
        /// <summary>
        /// Writes the Grid/Results/Time layout that the reading methods expect, with one Results
        /// and one Time dataset per GridData. gridDatas must hold at least one entry.
        /// </summary>
        public static void WriteGridBasedHDFFile(string fileName, Parameter parameter, IList<GridData> gridDatas, GridData bathymetry = null)
        {
            using (var writer = new HDFWriter(fileName))
            {
                writer.CreateGroup("/", "Grid");
                writer.CreateGroup("/", "Results");
                writer.CreateGroup("/", "Time");
                writer.CreateGroup("/Results", parameter.Name);

                // Geometry and mapping come only from the first GridData. The connection arrays
                // are also written as Longitude/Latitude, so either setting of loadLatLon can read
                // them back.
                writer.WriteDataSet("Grid", "ConnectionX", gridDatas[0].Grid.ConnectionX);
                writer.WriteDataSet("Grid", "ConnectionY", gridDatas[0].Grid.ConnectionY);
                writer.WriteDataSet("Grid", "Longitude", gridDatas[0].Grid.ConnectionX);
                writer.WriteDataSet("Grid", "Latitude", gridDatas[0].Grid.ConnectionY);
                writer.WriteDataSet("Grid", "WaterPoints2D", gridDatas[0].Mapping);
                
                if (bathymetry != null)
                {
                    writer.WriteDataSet("Grid", "Bathymetry", bathymetry.Values);
                }

                int datasetCount = 1;
                foreach (GridData gridData in gridDatas)
                {
                    // The counter starts at 1 and is zero-padded to five digits, e.g.
                    // "temperature_00001" and "Time_00001". This keeps name order equal to write
                    // order for the name-ordered reads and the 1-based DataSetIndex.
                    writer.WriteDataSet("Results/" + parameter.Name, parameter.Name + "_" + datasetCount.ToString("00000"), gridData.Values);
                    writer.WriteDataSet("Time", "Time_" + datasetCount.ToString("00000"), TimeFunctions.FloatFromTime((DateTime)gridData.Instant));
                    
                    datasetCount ++;
                }
                
                // The writer is closed explicitly before the using block disposes it.
                writer.Close();
            }
        }
    }
}

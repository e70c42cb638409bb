/*
 * Reads and writes HDF5 result files. It loads a polygon-based file, copies HDF5 groups and
 * datasets between a reader and a writer, sums flow across a line through a gridded file, and
 * fetches one grid for a parameter and instant. It also converts NetCDF reanalysis files into one
 * grid-based HDF5 file. In both converters the first input file sets the grid, the time axis and
 * the writer, and every later file must match that grid and those times. Each time step's grid is
 * then appended with an index that starts at 1. Failures end up in the errorCode string instead of
 * propagating, and the writer is closed in every case once it has been opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HDF5DotNet;
using CalviNor.Utils;
using Common.Logging;
using System.IO;
using System.Runtime.InteropServices;

namespace CalviNor.Shared.Business
{
    public static partial class HDFFileHandler
    {
        #region Polygon based
        /// <summary>
        /// Fills a new PolygonBasedHDFFile with the datasets found under rootGroup, then gives each
        /// dataset the instant at its 1-based DataSetIndex in the file's instant list. For example,
        /// index 3 takes instants[2], and an index greater than the instant count is left without
        /// an instant. The useLatLon argument is not read here.
        /// </summary>
        public static CalviNor.Shared.Domain.PolygonBasedHDFFile LoadPolygonBasedHDFFile(string fileName, string rootGroup, bool useLatLon = true)
        {
            var file = new CalviNor.Shared.Domain.PolygonBasedHDFFile();

            file.Path = fileName;

            // Any failure while opening or parsing is logged and swallowed, so callers get back a
            // file object that may hold only part of the data or none of it, with Path always set.
            try
            {
                using (var reader = new HDFReader(file.Path))
                {
                    // The three flags are passed to GetDataSetsFromFile as given, and the instant
                    // lookup below depends on what it loads.
                    GetHDFDataSetsFromFile(file, reader, rootGroup, true, false, false);

                    var instants = file.GetInstantsInFileInstant();

                    foreach (var dataset in file.HDFDataSets)
                        if (dataset.DataSetIndex <= instants.Count)
                            dataset.DataSetInstant = instants[dataset.DataSetIndex - 1];
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(HDFFileHandler)).Error("Error Parsing Polygon HDF File " + fileName, ex);
            }

            return file;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Walks the links of one group in the reader in increasing name order. Datasets are copied
        /// into the same-named group of the writer, and subgroups are handled only when recursive
        /// is true. A subgroup is created in the writer before recursing into it, because
        /// copyDataSet opens the destination group by path and needs it to exist already.
        /// </summary>
        private static void copySubDataSets(HDFWriter writer, HDFReader reader, string rootName,
            bool recursive)
        {
            var rootGroup = H5G.open(reader.FileId, rootName);

            var objects = H5G.getNumObjects(rootGroup);

            // getNumObjects returns a signed count, so it is cast to UInt64 to match the index
            // type that getNameByIndex takes.
            for (UInt64 i = 0; i < (UInt64)objects; i++)
            {
                var itemName = H5L.getNameByIndex(rootGroup, rootName, H5IndexType.NAME,
                    H5IterationOrder.INCREASING, i);

                var info = H5G.getObjectInfo(rootGroup, itemName, false);

                if (recursive)
                    if (info.objectType == H5GType.GROUP)
                    {
                        writer.CreateGroup(rootName, itemName);
                        // The child path is built by appending "/" and the item name, so
                        // "/Results" with a child "Velocity" becomes "/Results/Velocity".
                        copySubDataSets(writer, reader, rootName + "/" + itemName, recursive);
                    }

                if (info.objectType == H5GType.DATASET)
                    copyDataSet(writer, rootGroup, rootName, itemName, itemName);
            }

            // The group handle opened above is closed here, after all children have been visited.
            H5G.close(rootGroup);
        }

        /// <summary>
        /// Copies one dataset from an open source group into the group at rootName in the writer,
        /// under newName, keeping the source dimensions. The whole dataset is read into memory at
        /// once, so memory use grows with its full size.
        /// </summary>
        private static void copyDataSet(HDFWriter writer, H5GroupId rootGroupID,
            string rootName, string ItemName, string newName)
        {
            var dataSetID = H5D.open(rootGroupID, ItemName);

            var spaceID = H5D.getSpace(dataSetID);

            var typeID = H5D.getType(dataSetID);

            var dataType = H5T.getClass(typeID);

            var rank = H5S.getSimpleExtentNDims(spaceID);

            var maxDims = new long[7];

            // The dimensions reported by the dataspace become both the new dataspace extent and
            // the chunk shape.
            maxDims = H5S.getSimpleExtentDims(spaceID);

            var newGroup = H5G.open(writer.FileId, rootName);

            var newSpaceID = H5S.create_simple(rank, maxDims);

            var createPropID =
                H5P.create(H5P.PropertyListClass.DATASET_CREATE);

            // The chunk equals the full dataset extent, so the whole dataset is stored as one
            // compressed chunk, and deflate level 6 is applied.
            H5P.setChunk(createPropID, maxDims);

            H5P.setDeflate(createPropID, 6);

            var datasetLocProps =
                H5P.create(H5P.PropertyListClass.DATASET_ACCESS);

            var linkCreateProps =
                H5P.create(H5P.PropertyListClass.LINK_CREATE);

            H5DataSetId newDataSetID;

            // Any float class is written as NATIVE_FLOAT and any integer class as NATIVE_INT,
            // whatever the source width. Other type classes throw before any data is read.
            if (dataType == H5T.H5TClass.FLOAT)
                newDataSetID = H5D.create(newGroup, newName,
                    H5T.H5Type.NATIVE_FLOAT, newSpaceID, linkCreateProps, createPropID, datasetLocProps);

            else if (dataType == H5T.H5TClass.INTEGER)
                newDataSetID = H5D.create(newGroup, newName,
                    H5T.H5Type.NATIVE_INT, newSpaceID, linkCreateProps, createPropID, datasetLocProps);
            else
                throw new NotSupportedException("Not supported space ID");

            // The rank picks the shape of the managed buffer: a rank-2 float dataset of 10 by 20
            // is read into a float[10,20] and written back in one call, with the same memory type
            // for read and write.
            switch (rank)
            {
                case 1:
                    if (dataType == H5T.H5TClass.FLOAT)
                    {
                        var dataOut = new float[maxDims[0]];

                        H5D.read(dataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT),
                            new H5Array<float>(dataOut));

                        var arrayValues = new H5Array<float>(dataOut);

                        H5D.write(newDataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT),
                            arrayValues);
                    }
                    else if (dataType == H5T.H5TClass.INTEGER)
                    {
                        var dataOut = new int[maxDims[0]];

                        H5D.read(dataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_INT),
                            new H5Array<int>(dataOut));

                        var arrayValues = new H5Array<int>(dataOut);

                        H5D.write(newDataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_INT),
                            arrayValues);
                    }
                    break;
                case 2:
                    if (dataType == H5T.H5TClass.FLOAT)
                    {
                        var dataOut = new float[maxDims[0], maxDims[1]];

                        H5D.read(dataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT),
                            new H5Array<float>(dataOut));

                        var arrayValues = new H5Array<float>(dataOut);

                        H5D.write(newDataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT),
                            arrayValues);
                    }
                    else if (dataType == H5T.H5TClass.INTEGER)
                    {
                        var dataOut = new int[maxDims[0], maxDims[1]];

                        H5D.read(dataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_INT),
                            new H5Array<int>(dataOut));

                        var arrayValues = new H5Array<int>(dataOut);

                        H5D.write(newDataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_INT),
                            arrayValues);
                    }
                    break;
                case 3:
                    if (dataType == H5T.H5TClass.FLOAT)
                    {
                        var dataOut = new float[maxDims[0], maxDims[1], maxDims[2]];

                        H5D.read(dataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT),
                            new H5Array<float>(dataOut));

                        var arrayValues = new H5Array<float>(dataOut);

                        H5D.write(newDataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT),
                            arrayValues);
                    }
                    else if (dataType == H5T.H5TClass.INTEGER)
                    {
                        var dataOut = new int[maxDims[0], maxDims[1], maxDims[2]];

                        H5D.read(dataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_INT),
                            new H5Array<int>(dataOut));

                        var arrayValues = new H5Array<int>(dataOut);

                        H5D.write(newDataSetID, new H5DataTypeId(H5T.H5Type.NATIVE_INT),
                            arrayValues);
                    }
                    break;
                default:
                    break;
            }

            // Handles are closed in roughly the reverse order of opening, first the destination
            // dataset, dataspace and group, then the source type, space and dataset.
            H5D.close(newDataSetID);

            H5S.close(newSpaceID);

            H5G.close(newGroup);

            H5T.close(typeID);

            H5S.close(spaceID);

            H5D.close(dataSetID);
        }
        #endregion Methods

        /// <summary>
        /// Builds a dataset name with a five-digit zero-padded suffix. For example, ("Temperature",
        /// 7) gives "Temperature_00007", and an index of 123456 keeps all six digits as
        /// "Temperature_123456".
        /// </summary>
        public static string DataSetNameWithIndex(string baseName, int idx)
        {
            return baseName + "_" + idx.ToString("00000");
        }

        /// <summary>
        /// Builds a Flow time series located at the line's centroid. The i-th dataset of ParamX is
        /// paired with the i-th dataset of ParamY, so both lists must be in the same instant order,
        /// and ParamY needs at least as many datasets as ParamX. Each pair is read from the
        /// "BasinPoints" mapping at layer 0. The pair's value comes from FlowThroughSection, and it
        /// is stamped with the X dataset's instant.
        /// </summary>
        public static CalviNor.Shared.Domain.TimeSeries GetFlowThroughSection(CalviNor.Shared.Domain.GridBasedHDFFile HDFFile, CalviNor.Shared.Domain.Parameter ParamX,
            CalviNor.Shared.Domain.Parameter ParamY, ILineString Line)
        {
            var FlowSerie = new CalviNor.Shared.Domain.TimeSeries(ParameterManager.Instance.GetByName("Flow"), Line.Centroid);

            var DataSetsX = HDFFile.GetDataSetByParameter(ParamX);
            var DataSetsY = HDFFile.GetDataSetByParameter(ParamY);

            for (int i = 0; i < DataSetsX.Count; i++)
            {
                var FlowU = HDFFile.GetGridData(DataSetsX[i].FullDataSetPath, "BasinPoints", 0, null);
                var FlowV = HDFFile.GetGridData(DataSetsY[i].FullDataSetPath, "BasinPoints", 0, null);

                var Value = new CalviNor.Shared.Domain.TimeSeriesValue(DataSetsX[i].DataSetInstant, FlowThroughSection(FlowU, FlowV, Line));
                FlowSerie.AddSeriesValue(Value);
            }

            return FlowSerie;
        }

        /// <summary>
        /// Sums a length-weighted velocity magnitude over the grid cells that the line crosses. For
        /// each crossed cell, only an intersection that is a single line string counts. Point or
        /// multi-part intersections add nothing.
        /// </summary>
        private static double FlowThroughSection(CalviNor.Shared.Domain.GridData FlowU, CalviNor.Shared.Domain.GridData FlowV, ILineString LineString)
        {
            IList<IPolygon> CrossedPolygons = new List<IPolygon>();
            // Every cell polygon in the IUB by JUB range is tested against the line. Null polygons
            // are skipped.
            for (var i = 0; i < FlowU.Grid.IUB; i++)
            {
                for (var j = 0; j < FlowU.Grid.JUB; j++)
                {
                    var poly = FlowU.Grid.GetPolygon(i, j);
                    if (poly != null && poly.Intersects(LineString))
                    {
                        CrossedPolygons.Add(poly);
                    }
                }
            }

            var Sum = 0.0;

            foreach (var Item in CrossedPolygons)
            {
                var Intersection = Item.Intersection(LineString);
                if (Intersection is ILineString)
                {
                    ILineString Ls = (Intersection as NetTopologySuite.Geometries.LineString);
                    // The cell is found again from the centroid of the clipped segment, not from
                    // the loop indices above. Its side lengths are taken from the ConnectionX and
                    // ConnectionY differences between neighbouring corners.
                    var Position = FlowU.Grid.GetGridPoint(Ls.Centroid);
                    var dLength = FlowU.Grid.ConnectionX[Position.I, Position.J + 1] - FlowU.Grid.ConnectionX[Position.I, Position.J];
                    var dWidth = FlowU.Grid.ConnectionY[Position.I + 1, Position.J] - FlowU.Grid.ConnectionY[Position.I, Position.J];
                    var dX = Math.Abs(Ls.EndPoint.X - Ls.StartPoint.X);
                    var dY = Math.Abs(Ls.EndPoint.Y - Ls.StartPoint.Y);
                    // The length is the straight distance from the start point to the end point of
                    // the clipped segment, so any inner vertices are ignored.
                    var length = Math.Sqrt(Math.Pow(dX, 2) + Math.Pow(dY, 2));
                    // The speed is the magnitude of the U and V components at that cell, so U=3
                    // and V=4 give 5.
                    var U = Math.Sqrt(Math.Pow(FlowU.Values[Position.I, Position.J], 2) + Math.Pow(FlowV.Values[Position.I, Position.J], 2));
                    // A segment at least as long as the shorter cell side adds the full speed, and
                    // a shorter one adds a fraction of it. With a speed of 5, a shorter side of
                    // 100 and a segment of 40, the cell adds 5*0.4=2.
                    if (length >= Math.Min(dLength, dWidth))
                    {
                        Sum += U;
                    }
                    else
                    {
                        var Percent = length / Math.Min(dLength, dWidth);
                        Sum += U * Percent;
                    }
                }

            }
            return Sum;
        }

        /// <summary>
        /// Loads the whole grid-based file under "/Results" and returns the grid of the one dataset
        /// whose parameter name and instant both match, read with the first mapping element and the
        /// file's layer count. It returns null when nothing matches, and SingleOrDefault throws if
        /// more than one dataset matches.
        /// </summary>
        public static CalviNor.Shared.Domain.GridData GetGridDataFromHDFFile(string fileName, CalviNor.Shared.Domain.Parameter parameter, DateTime instant)
        {
            CalviNor.Shared.Domain.GridData gridData = null;
            var hdfFile = LoadGridBasedHDFFile(fileName, "/Results", true);
            var dataSet = hdfFile.HDFDataSets.SingleOrDefault(x => x.Parameter.Name == parameter.Name && x.DataSetInstant == instant);
            if (dataSet != null)
            {
                gridData = hdfFile.GetGridData(dataSet.FullDataSetPath, hdfFile.MappingElements[0], hdfFile.NumberOfLayers, null);
            }

            return gridData;

        }

        #region NCEP 2 HDF
        /// <summary>
        /// Converts NetCDF files into one grid-based HDF5 file. Each key is an input path and its
        /// value is the parameter name that its one data variable is stored under. Errors are
        /// reported through errorCode, which is set to the exception message, and not thrown.
        /// Cancellation returns early, but the finally block still closes the writer, so the output
        /// file keeps the steps already written.
        /// </summary>
        public static void ConvertNcepToHDF5(IDictionary<string, string> fileParameterMapping, string outputFile, IProgress<Tuple<int, string>> progress, System.Threading.CancellationToken cts, ref string errorCode)
        {
            IList<double> times = null;
            IList<DateTime> timeStamps = new List<DateTime>();
            CalviNor.Shared.Domain.Grid grid = null;
            CalviNor.Shared.Domain.GridData data = null;
            CalviNor.Utils.HDFWriter writer = null;
            errorCode = String.Empty;

            try
            {
                var totalSteps = fileParameterMapping.Count;
                var completedSteps = 0.0;
                foreach (var file in fileParameterMapping)
                {
                    using (var reader = new CalviNor.Utils.NetCDF.NetCDFReader(file.Key))
                    {
                        IList<double> lons = reader.GetVariableVector("lon");
                        IList<double> lats = reader.GetVariableVector("lat");
                        var minLon = lons.Min();
                        var maxLon = lons.Max();
                        // Longitudes running from 0 to 360 are rotated to the range -180 to 180.
                        // idx180 is the first source column east of 180 and stays 0 when no column
                        // crosses 180. For example, lons [0,90,180,270] give idx180=3, which
                        // becomes [-90,0,90,180] after the subtraction and the sort.
                        var cross180 = minLon <= 180 & maxLon > 180;
                        int idx180 = 0;
                        if (cross180)
                            for (int i = 0; i < lons.Count; i++)
                                if (lons[i] > 180)
                                {
                                    idx180 = i;
                                    break;
                                }
                        for (int i = 0; i < lons.Count; i++)
                            if (lons[i] > 180)
                                lons[i] -= 360;

                        lons = lons.OrderBy(x => x).ToList();
                        // The latitudes are reversed to match the rows below, which are filled
                        // from the highest row index down. The first latitude row read from the
                        // file therefore lands in the last grid row.
                        lats = lats.Reverse().ToList();

                        var newGrid = CalviNor.Shared.Domain.Grid.BuildFromCenterCoordinates(lons, lats, 4, null);
                        var newTimes = reader.GetVariableVector("time");
                        // Only the first file sets the grid, the raw time vector, the writer and
                        // the shared timeStamps list. Later files are only checked against these.
                        if (grid == null)
                        {

                            grid = newGrid;
                            times = newTimes;
                            data = new CalviNor.Shared.Domain.GridData(grid);
                            writer = StartGridBasedHDFFile(outputFile, data, null);

                            var attribute = reader.GetAttribute("time", "units") as string;
                            // The units string is split on spaces: a string of the form "hours
                            // since 1800-1-1 00:00:0.0" gives the unit in token 0 and the date in
                            // token 2. The date is split on '-' into year, month and day, and any
                            // time of day is ignored.
                            var attributeValues = attribute.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            var startDateParts = attributeValues[2].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                            var nStart = new DateTime(Convert.ToInt32(startDateParts[0]), Convert.ToInt32(startDateParts[1]), Convert.ToInt32(startDateParts[2]));
                            var dReference = new DateTime(100, 2, 26);
                            double offset = 0;
                            // When the start date falls before the reference date, a shift of -48
                            // hours, -2 days or -172800 seconds is applied; all three are two days
                            // in their own unit. Any other unit leaves the offset at 0 and then
                            // throws below.
                            if (nStart < dReference)
                            {
                                if (attributeValues[0] == "hours")
                                    offset = -48;
                                else if (attributeValues[0] == "days")
                                    offset = -2;
                                else if (attributeValues[0] == "seconds")
                                    offset = -172800;
                                else
                                    offset = 0;
                            }
                            if (attributeValues[0] == "hours")
                                foreach (var time in times)
                                    timeStamps.Add(nStart.AddHours(time + offset));
                            else if (attributeValues[0] == "days")
                                foreach (var time in times)
                                    timeStamps.Add(nStart.AddDays(time + offset));
                            else if (attributeValues[0] == "seconds")
                                foreach (var time in times)
                                    timeStamps.Add(nStart.AddSeconds(time + offset));
                            else
                                throw new Exception("Invalid Time Units");
                        }
                        else
                        {
                            // A later file must have the same grid size and the same time values
                            // within 1e-10, since all files share the timeStamps built from the
                            // first file.
                            if (newGrid.IUB != grid.IUB || newGrid.JUB != grid.JUB)
                                throw new Exception("Inconsistent Model Grids");
                            if (newTimes.Count != times.Count)
                                throw new Exception("Inconsistent Number of Time Values");
                            for (int i = 0; i < newTimes.Count; i++)
                                if (Math.Abs(newTimes[i] - times[i]) > 1e-10)
                                    throw new Exception("Inconsistent Time Values. Please convert files with different dates separatedly");
                        }




                        // Select the Variables from the File (remove the time bnds if it exists)
                        var names = reader.GetVariableNames();
                        // A file must hold exactly one data variable. The one exception is a file
                        // with two variables where one is time_bnds; in that case the other
                        // variable is moved into slot 0 and used.
                        if (names.Count() == 2 && names.Contains("time_bnds"))
                        {
                            names[0] = names.Where(x => x != "time_bnds").FirstOrDefault();
                            if (names[0] == null)
                                throw new Exception("Invalid input file with no valid property");
                        }
                        else if (names.Count != 1)
                            throw new Exception("Invalid input file with more than one property");

                        reader.SelectArrayIterator(names[0]);
                        // Packed values are unpacked as raw*scale_factor+add_offset. A missing
                        // attribute defaults to 0 for the offset and 1 for the scale.
                        var offsetAttribute = reader.GetAttribute(names[0], "add_offset");
                        double offsetValue = 0.0;
                        if (offsetAttribute != null)
                            offsetValue = (double)offsetAttribute;
                        var scaleFactorAttribute = reader.GetAttribute(names[0], "scale_factor");
                        double scaleValue = 1.0;
                        if (scaleFactorAttribute != null)
                            scaleValue = (double)scaleFactorAttribute;

                        // Temperature in Kelvin Units
                        string units = (string)reader.GetAttribute(names[0], "units");

                        // "degK" data is shifted by -273.15 and "Kg/m^2/s" data is multiplied by
                        // 6*3600 = 21600. For example, a raw value of 100 with a scale of 0.01 and
                        // an offset of 250 in degK gives 1+250-273.15 = -22.15.
                        var convertK = units == "degK" ? -273.15 : 0;
                        var convertW = units == "Kg/m^2/s" ? 6 * 3600 : 1;
                        // Negative values are set to 0 only when the mapped parameter name is
                        // "precipitation".
                        var clampNegatives = (file.Value == "precipitation");
                        int myRow = 0;
                        int count = 1;
                        // The progress total is recomputed as files times time steps. For example,
                        // 2 files with 4 steps give 8, and after 3 completed steps the report
                        // shows Convert.ToInt32(37.5) = 38 percent.
                        totalSteps = fileParameterMapping.Count() * timeStamps.Count;
                        foreach (var dateTime in timeStamps)
                        {
                            progress.Report(new Tuple<int, string>(Convert.ToInt32(completedSteps / (totalSteps) * 100.0), dateTime.ToString("yy-MM-dd")));
                            var newGridData = new CalviNor.Shared.Domain.GridData(grid);
                            newGridData.Instant = dateTime;
                            // Cancellation is checked once per time step, before that step's
                            // values are read, so the step being read is never written in part.
                            if (cts.IsCancellationRequested)
                                return;
                            // GetNextValue reads values one after another, so the nesting order
                            // fixes the layout. Rows go from the last index to the first, and
                            // columns go forward within each row.
                            for (var i = newGridData.Grid.IUB - 1; i >= 0; i--)
                                for (var j = 0; j < newGridData.Grid.JUB; j++)
                                {
                                    // The column is remapped to undo the rotation. With 4
                                    // longitudes and idx180=3, source columns 0, 1 and 2 move to
                                    // 1, 2 and 3, and source column 3, which holds -90, moves to
                                    // column 0.
                                    int column = 0;
                                    if (j < idx180)
                                        column = lons.Count - idx180 + j;
                                    else
                                        column = j - idx180;

                                    newGridData.Values[i, column] = (reader.GetNextValue() * scaleValue + offsetValue + convertK) * convertW;

                                    if (clampNegatives)
                                        newGridData.Values[i, column] = Math.Max(newGridData.Values[i, column], 0.0);


                                    myRow++;
                                }
                            // The index count starts again at 1 for each input file, so each
                            // parameter gets its own sequence from 1 to the number of time steps.
                            AddGridDataToGridBaseHDFFile(writer, newGridData, ParameterManager.Instance.GetByName(file.Value), count);
                            count++;
                            completedSteps++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is kept; the exception type and stack trace are not.
                errorCode = e.Message;
            }
            finally
            {
                if (writer != null)
                    CloseWriter(writer);
            }
        }
        #endregion NCEP 2 HDF

        #region ERA Interim 2 HDF
        /// <summary>
        /// Does the same conversion as the NCEP routine for files whose coordinates are "longitude"
        /// and "latitude". Here every variable that GetVariableNames returns is converted, and each
        /// is stored under its own parameter name, with u10 and v10 renamed to the wind velocity X
        /// and Y parameters.
        /// </summary>
        public static void ConvertERAInterimToHDF5(IList<string> fileNames, string outputFile, IProgress<Tuple<int, string>> progress, System.Threading.CancellationToken cts, ref string errorCode)
        {
            IList<double> times = null;
            IList<DateTime> timeStamps = new List<DateTime>();
            CalviNor.Shared.Domain.Grid grid = null;
            CalviNor.Shared.Domain.GridData data = null;
            CalviNor.Utils.HDFWriter writer = null;
            errorCode = String.Empty;

            try
            {
                double totalSteps = fileNames.Count;
                double completedSteps = 0.0;
                foreach (var fileName in fileNames)
                {
                    using (var reader = new CalviNor.Utils.NetCDF.NetCDFReader(fileName))
                    {
                        IList<double> lons = reader.GetVariableVector("longitude");
                        IList<double> lats = reader.GetVariableVector("latitude");
                        var minLon = lons.Min();
                        var maxLon = lons.Max();
                        // The longitude rotation, the latitude reversal and the time decoding
                        // below follow the same rules as the NCEP converter.
                        var cross180 = minLon <= 180 & maxLon > 180;
                        int idx180 = 0;
                        if (cross180)
                            for (int i = 0; i < lons.Count; i++)
                                if (lons[i] > 180)
                                {
                                    idx180 = i;
                                    break;
                                }

                        for (int i = 0; i < lons.Count; i++)
                            if (lons[i] > 180)
                                lons[i] -= 360;

                        lons = lons.OrderBy(x => x).ToList();
                        lats = lats.Reverse().ToList();

                        var newGrid = CalviNor.Shared.Domain.Grid.BuildFromCenterCoordinates(lons, lats, 4, null);
                        var newTimes = reader.GetVariableVector("time");

                        if (grid == null)
                        {

                            grid = newGrid;
                            times = newTimes;
                            data = new CalviNor.Shared.Domain.GridData(grid);
                            writer = StartGridBasedHDFFile(outputFile, data, null);

                            var attribute = reader.GetAttribute("time", "units") as string;
                            var attributeValues = attribute.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            var startDateParts = attributeValues[2].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                            var nStart = new DateTime(Convert.ToInt32(startDateParts[0]), Convert.ToInt32(startDateParts[1]), Convert.ToInt32(startDateParts[2]));
                            var dReference = new DateTime(100, 2, 26);
                            double offset = 0;
                            if (nStart < dReference)
                            {
                                if (attributeValues[0] == "hours")
                                    offset = -48;
                                else if (attributeValues[0] == "days")
                                    offset = -2;
                                else if (attributeValues[0] == "seconds")
                                    offset = -172800;
                                else
                                    offset = 0;
                            }

                            if (attributeValues[0] == "hours")
                                foreach (var time in times)
                                    timeStamps.Add(nStart.AddHours(time + offset));
                            else if (attributeValues[0] == "days")
                                foreach (var time in times)
                                    timeStamps.Add(nStart.AddDays(time + offset));
                            else if (attributeValues[0] == "seconds")
                                foreach (var time in times)
                                    timeStamps.Add(nStart.AddSeconds(time + offset));
                            else
                                throw new Exception("Invalid Time Units");
                        }
                        else
                        {
                            if (newGrid.IUB != grid.IUB || newGrid.JUB != grid.JUB)
                                throw new Exception("Inconsistent Model Grids");
                            if (newTimes.Count != times.Count)
                                throw new Exception("Inconsistent Number of Time Values");
                            for (int i = 0; i < newTimes.Count; i++)
                                if (Math.Abs(newTimes[i] - times[i]) > 1e-10)
                                    throw new Exception("Inconsistent Time Values. Please convert files with different dates separatedly");
                        }

                        // Select the Variables from the File
                        var names = reader.GetVariableNames().ToList();
                        // Each variable gets its own array iterator and a full pass over all time
                        // steps. The step index count starts again at 1 for each variable.
                        foreach (var variableName in names)
                        {
                            reader.SelectArrayIterator(variableName);
                            var propertyName = variableName;
                            if (variableName == "u10")
                                propertyName = "wind velocity X";
                            else if (variableName == "v10")
                                propertyName = "wind velocity Y";
                            var offsetAttribute = reader.GetAttribute(variableName, "add_offset");
                            double offsetValue = 0.0;
                            if (offsetAttribute != null)
                                offsetValue = (double)offsetAttribute;
                            var scaleFactorAttribute = reader.GetAttribute(variableName, "scale_factor");
                            double scaleValue = 1.0;
                            if (scaleFactorAttribute != null)
                                scaleValue = (double)scaleFactorAttribute;

                            // Temperature in Kelvin Units
                            string units = (string)reader.GetAttribute(variableName, "units");

                            var convertK = units == "degK" ? -273.15 : 0;
                            var convertW = units == "Kg/m^2/s" ? 6 * 3600 : 1;
                            // Clamping is decided by the raw variable name here, not by a mapped
                            // parameter name.
                            var clampNegatives = (variableName == "precipitation");
                            int myRow = 0;
                            int count = 1;
                            // The progress total counts files times time steps and does not
                            // include the number of variables per file.
                            totalSteps = fileNames.Count() * timeStamps.Count;
                            foreach (var dateTime in timeStamps)
                            {
                                progress.Report(new Tuple<int, string>(Convert.ToInt32(completedSteps / (totalSteps) * 100.0), dateTime.ToString("yy-MM-dd")));

                                var newGridData = new CalviNor.Shared.Domain.GridData(grid);
                                newGridData.Instant = dateTime;
                                if (cts.IsCancellationRequested)
                                    return;
                                for (var i = newGridData.Grid.IUB - 1; i >= 0; i--)
                                    for (var j = 0; j < newGridData.Grid.JUB; j++)
                                    {
                                        int column = 0;
                                        if (j < idx180)
                                            column = lons.Count - idx180 + j;
                                        else
                                            column = j - idx180;

                                        newGridData.Values[i, column] = (reader.GetNextValue() * scaleValue + offsetValue + convertK) * convertW;

                                        if (clampNegatives)
                                            newGridData.Values[i, column] = Math.Max(newGridData.Values[i, column], 0.0);


                                        myRow++;
                                    }
                                // The parameter is looked up by the possibly renamed name, so a
                                // u10 variable is stored as "wind velocity X".
                                AddGridDataToGridBaseHDFFile(writer, newGridData, ParameterManager.Instance.GetByName(propertyName), count);
                                count++;
                                completedSteps++;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message is passed back to the caller, and the finally block below still
                // closes any opened writer.
                errorCode = e.Message;
            }
            finally
            {
                if (writer != null)
                    CloseWriter(writer);
            }

        }
        #endregion ERA Interim 2 HDF
    }
}

/*
 * Merges several grid-based HDF result files into one output file, and separately interpolates one
 * such file onto a destination grid before writing it out. Both methods load datasets from the
 * "/Results" group, filter them by an inclusive instant window and by parameter, and group rank-2
 * and rank-3 datasets into per-parameter lists of instants. They also read the "/Grid/VerticalZ"
 * layouts under a lock on the HDFReader type. Everything gathered is passed to
 * WriteGridBasedHDFFile, and any failure is rethrown wrapped in an InvalidOperationException.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CalviNor.Shared.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using GeoAPI.Geometries;

    using CalviNor.Shared.Domain;
    using CalviNor.Utils;
    using System.IO;
    using CalviNor.Shared.DAL;


    /// <summary>
    /// The HDF file generator.
    /// </summary>
    public static partial class HDFFileHandler
    {
        /// <summary>
        /// Merges a list of HDF files.
        /// </summary>
        /// <param name="hdfFilesToMerge">
        /// The list of HDF files to merge.
        /// </param>
        /// <param name="outputHdf">
        /// The output HDF file name.
        /// </param>
        /// <param name="isLatLon">
        /// Defines if the file is in WGS84 or not 
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// The merge exceptions
        /// </exception>
        public static void MergeHDFFiles(IList<string> hdfFilesToMerge, string outputHdf, bool isLatLon,
            DateTime? startDate = null, DateTime? endDate = null, IList<string> parameterNames = null)
        {
            // Every failure inside, including the missing water points case below, is rethrown as
            // InvalidOperationException with the inner message appended to the text.
            try
            {
                /*Two dictionaries to hold output data*/
                IDictionary<Parameter, IList<GridData>> gridDatasets2D = new Dictionary<Parameter, IList<GridData>>();
                // These lists collect instants across all input files, so a parameter found in
                // several files ends up with one list holding its instants in file order, then
                // dataset order. Keys come from GroupBy on Parameter, so matching across files
                // depends on Parameter equality.
                IDictionary<Parameter, IList<GridData3D>> gridDatasets3D = new Dictionary<Parameter, IList<GridData3D>>();
                // Receives one vertical layout per kept instant, from every file that has a
                // "/Grid/VerticalZ" group, appended in file order.
                IList<GridData3D> verticalZ = new List<GridData3D>();
                // Replaced by each file that has bathymetry, so the output uses the water points
                // of the last such file in the list. It stays null if no file has bathymetry.
                GridData waterPoints2D = null;


                // Holds the final instant of the previous file and is null for the first file. It
                // is used to drop a repeated boundary instant when consecutive files overlap.
                DateTime? lastInstantProcessed = null;
                // Order of the input list matters: instants are appended in this order, and the
                // duplicate-instant filter compares each file against the one before it.
                foreach (var hdf in hdfFilesToMerge)
                {
                    /*Load time series results*/
                    var hdfFile = LoadGridBasedHDFFile(hdf, "/Results", isLatLon);
                    // This first assignment is always replaced by one of the two branches below.
                    var hdfDataSetsToProcess = hdfFile.HDFDataSets;

                    // Every dataset whose instant equals the previous file's final instant is
                    // dropped. For example, if file A ends at 12:00 and file B starts at 12:00,
                    // B's 12:00 datasets are skipped and A's are kept.
                    if (lastInstantProcessed != null)
                    {
                        hdfDataSetsToProcess = hdfFile.HDFDataSets.Where(x => x.DataSetInstant != lastInstantProcessed).ToList();
                    }
                    else
                    {
                        hdfDataSetsToProcess = hdfFile.HDFDataSets.ToList();
                    }

                    // The window applies only when both bounds are given, and both ends are
                    // inclusive. If only one bound is set, no date filtering happens.
                    if (startDate != null && endDate != null)
                    {
                        hdfDataSetsToProcess =
                            hdfDataSetsToProcess.Where(x => x.DataSetInstant >= startDate && x.DataSetInstant <= endDate).ToList();
                    }

                    // Matches on Parameter.Name, whereas the interpolation method matches on
                    // DisplayName. An empty list drops every dataset.
                    if (parameterNames != null)
                    {
                        hdfDataSetsToProcess = hdfDataSetsToProcess.Where(x => parameterNames.Contains(x.Parameter.Name)).ToList();
                    }
                    // Rank-2 datasets are plain 2D fields. Each group gathers all kept instants of
                    // one parameter in this file.
                    foreach (IGrouping<Parameter, HDFDataSet> group in hdfDataSetsToProcess.Where(x => x.Rank == 2).GroupBy(x => x.Parameter))
                    {

                        IList<GridData> gridDataInstants = null;

                        // Gets the list started by an earlier file or creates it, so later files
                        // append to the same list instead of replacing it.
                        if (gridDatasets2D.ContainsKey(@group.Key))
                        {
                            gridDatasets2D.TryGetValue(@group.Key, out gridDataInstants);
                        }
                        else
                        {
                            gridDataInstants = new List<GridData>();
                            gridDatasets2D.Add(group.Key, gridDataInstants);
                        }

                        foreach (var dataset in @group)
                        {
                            // Reads the dataset with the file's first 2D mapping element as the
                            // mask. Each instant is then stamped with the dataset's own instant so
                            // the writer can order and label it.
                            var gridData = hdfFile.GetGridData(dataset.FullDataSetPath, hdfFile.MappingElements[0]);
                            gridData.Instant = dataset.DataSetInstant;
                            gridDataInstants.Add(gridData);
                        }
                    }

                    // Same accumulation as above for layered rank-3 datasets, using the first 3D
                    // mapping element.
                    foreach (IGrouping<Parameter, HDFDataSet> group in hdfDataSetsToProcess.Where(x => x.Rank == 3).GroupBy(x => x.Parameter))
                    {

                        IList<GridData3D> gridDataInstants = null;

                        if (gridDatasets3D.ContainsKey(@group.Key))
                        {
                            gridDatasets3D.TryGetValue(@group.Key, out gridDataInstants);
                        }
                        else
                        {
                            gridDataInstants = new List<GridData3D>();
                            gridDatasets3D.Add(group.Key, gridDataInstants);
                        }

                        foreach (var dataset in @group)
                        {
                            // Each 3D instant is read with the file's first 3D mapping element,
                            // and the dataset's instant is copied onto it.
                            var gridData = hdfFile.GetGridData3D(dataset.FullDataSetPath, hdfFile.MappingElements3D[0]);
                            gridData.Instant = dataset.DataSetInstant;
                            gridDataInstants.Add(gridData);

                        }
                    }

                    // The reader is opened only while holding a lock on the HDFReader type. This
                    // serializes this block with any other code that locks the same object.
                    lock (typeof(HDFReader))
                    {
                        // The reader is used only for existence checks; the data itself is read
                        // through hdfFile. The using block closes the reader at the end of each
                        // file.
                        using (HDFReader hdfReader = new HDFReader(hdfFile.Path))
                        {
                            if (hdfReader.CheckIfGroupExists("/Grid/VerticalZ"))
                            {

                                // One vertical-layout dataset is read per instant, numbered from 1
                                // with five digits. For example, instant index 0 reads
                                // Vertical_00001 and index 11 reads Vertical_00012. Only the
                                // instants kept by the filters above are read.
                                for (int i = 0; i < hdfFile.NumberOfInstants; i++)
                                {
                                    // An instant is skipped when none of the filtered datasets has
                                    // it. This covers instants outside the date window, the
                                    // duplicate boundary instant, and instants whose parameters
                                    // were all filtered out.
                                    if (!hdfDataSetsToProcess.Any(x => x.DataSetInstant == hdfFile.Instants[i])) continue;
                                    // Index i follows the file's instant list, so the dataset name
                                    // comes from the instant's position in this file, not from the
                                    // merged sequence.
                                    string path = "/Grid/VerticalZ/Vertical_" + (i + 1).ToString("00000");
                                    var gridData3D = hdfFile.GetGridData3D(path, hdfFile.MappingElements3D[0]);
                                    verticalZ.Add(gridData3D);

                                }
                            }

                            // Bathymetry is read masked by whichever water points dataset exists,
                            // and 2D is preferred over 3D.
                            if (hdfReader.CheckIfDataSetExists("/Grid/Bathymetry"))
                            {
   
                                if (hdfReader.CheckIfDataSetExists("/Grid/WaterPoints2D"))
                                {
                                    waterPoints2D = hdfFile.GetGridData("/Grid/Bathymetry", "WaterPoints2D");
                                }
                                else if (hdfReader.CheckIfDataSetExists("/Grid/WaterPoints3D"))
                                {
                                    waterPoints2D = hdfFile.GetGridData("/Grid/Bathymetry", "WaterPoints3D");
                                }
                                else
                                {
                                    // Thrown when bathymetry exists without either water points
                                    // dataset; the outer catch wraps it.
                                    throw new Exception("Could not found WaterPoints2D or WaterPoints3D");
                                }

                            }
                        }
                    }

                    // Set after the file has been fully read, so the next file compares against
                    // this file's last instant even if date filtering removed it here.
                    lastInstantProcessed = hdfFile.FinalInstant;

                }
                // Runs once, after every input file has been read. An empty input list still
                // reaches this call, with empty collections and null water points.
                WriteGridBasedHDFFile(outputHdf, gridDatasets2D, gridDatasets3D, waterPoints2D, verticalZ, null, null, null, null);

            }
            catch (Exception ex)
            {
                // The inner message is appended to the text, and the original exception is kept as
                // the inner exception.
                throw new InvalidOperationException("The generation of the merged HDF failed " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Interpolates a <see cref="GridBasedHDFFile"/> into a other grid. 
        /// </summary>
        /// <param name="hdfFileNameIn">
        /// The HDF file to interpolate
        /// </param>
        /// <param name="destinationGrid">
        /// The destination grid
        /// </param>
        /// <param name="hdfFileNameOut">
        /// The path of the interpolated HDF file
        /// </param>
        /// <param name="interpolationMethod">
        /// The interpolation method
        /// </param>
        /// <param name="progress">
        /// The progress indicator.
        /// </param>
        /// <param name="cts">
        /// The cancellation token.
        /// </param>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <param name="interpolateVerticalZ">
        /// If the interpolated HDF file should contain interpolated vertical z
        /// </param>
        /// <param name="useSameMappingAsOriginal">
        /// If the interpolated HDF file mapping will be calculated taking into account
        /// the original HDF file.
        /// </param>
        /// <param name="startDate">
        /// The start date of the interpolation
        /// </param>
        /// <param name="endDate">
        /// The end date of the interpolation
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// Could not generate the HDF file
        /// </exception>
        public static void InterpolateHDFFileToNewGrid(
            string hdfFileNameIn,
            GridData destinationGrid,
            string hdfFileNameOut,
            GridDataFactory.GridInterpolationMethods interpolationMethod,
            IProgress<Tuple<int, string>> progress,
            CancellationToken cts,
            IList<string> parameters = null,
            bool interpolateVerticalZ = true,
            bool useSameMappingAsOriginal = false,
            DateTime? startDate = null,
            DateTime? endDate = null)
        {
            // Every failure, including an unsupported interpolation method, is rethrown as
            // InvalidOperationException with the original exception kept inside.
            try
            {
                // progress is used without a null check throughout, so callers must supply one.
                progress.Report(new Tuple<int, string>(0, "Starting Interpolation"));
                // Margin, as a percent of the destination extent, added on each side of the area
                // that source points are taken from.
                double percentage = 10;
                // Copy keeps the destination grid's own envelope unchanged.
                Envelope expandedEnvelope = destinationGrid.Grid.Envelope.Copy();
                // ExpandBy widens each side by the given distance. For example, a 1000 by 500
                // envelope grows by 100 and 50 on every side, to 1200 by 600.
                expandedEnvelope.ExpandBy(
                    (percentage / 100) * expandedEnvelope.Width,
                    (percentage / 100) * expandedEnvelope.Height);
                // Filled lazily by the first 2D dataset that uses a scattered-point method and
                // reused for every later 2D dataset. The point set is therefore fixed by that
                // first dataset's mapped points.
                IEnumerable<GridDataPoint> filteredCenters = null;
                /*Two dictionaries to hold output data*/
                IDictionary<Parameter, IList<GridData>> gridDatasets2D = new Dictionary<Parameter, IList<GridData>>();
                IDictionary<Parameter, IList<GridData3D>> gridDatasets3D = new Dictionary<Parameter, IList<GridData3D>>();
                IList<GridData3D> verticalZ = new List<GridData3D>();
                /*Load time series results*/
                var hdfFile = LoadGridBasedHDFFile(hdfFileNameIn, "/Results", true);
                var hdfDataSetsToProcess = hdfFile.HDFDataSets;

                // Both bounds must be given for the window to apply, and both ends are inclusive.
                if (startDate != null && endDate != null)
                {
                    hdfDataSetsToProcess =
                        hdfDataSetsToProcess.Where(x => x.DataSetInstant >= startDate.Value && x.DataSetInstant <= endDate.Value).ToList();
                }

                // Matches on DisplayName, whereas the merge method matches on Name.
                if (parameters != null)
                {
                    hdfDataSetsToProcess = hdfDataSetsToProcess.Where(hd => parameters.Contains(hd.Parameter.DisplayName)).ToList();
                }

                // Counts finished units of work for the percentage reported to progress.
                double completedOperations = 0;

                // One unit per kept dataset, plus one per file instant when vertical layouts are
                // interpolated. For example, 20 datasets and 10 instants give 30, so each unit
                // adds about 3 percent.
                double totalOperations;

                if (interpolateVerticalZ)
                {
                    // Counts every instant of the file, while the vertical loop below does work
                    // only for kept instants.
                    totalOperations = hdfDataSetsToProcess.Count + hdfFile.NumberOfInstants;
                }
                else
                {
                    totalOperations = hdfDataSetsToProcess.Count;
                }

                // Each parameter appears once after GroupBy, so Add cannot meet a duplicate key
                // here.
                foreach (IGrouping<Parameter, HDFDataSet> group in hdfDataSetsToProcess.Where(x => x.Rank == 2).GroupBy(x => x.Parameter))
                {

                    // Each entry of this list is a new destination grid, one per source instant.
                    var gridDataInstants = new List<GridData>();
                    gridDatasets2D.Add(group.Key, gridDataInstants);

                    foreach (var dataset in @group)
                    {
                        // Reads the source field masked by the file's first 2D mapping element.
                        var gridData = hdfFile.GetGridData(dataset.FullDataSetPath, hdfFile.MappingElements[0]);
                        // A fresh destination is built for each instant from the destination grid,
                        // filled with the two base values. Cells that receive no interpolated
                        // value keep them.
                        var gridDataDestination = GridDataFactory.CreateBaseMatrix(destinationGrid, 0, -99d);
                        // When requested, the source mapping is projected onto the destination
                        // before filling, so the fill sees that mask.
                        if (useSameMappingAsOriginal)
                        {
                            GridDataHandler.ApplyMappingToNewGridData(gridData, gridDataDestination);
                        }

                        // Bilinear and nested-grid averaging work from the whole source grid.
                        // Every other method works from a list of scattered points.
                        if (interpolationMethod == GridDataFactory.GridInterpolationMethods.Bilinear)
                        {
                            GridDataFactory.FillGridDataByBilinearInterpolation(gridData, gridDataDestination);
                        }
                        else if (interpolationMethod == GridDataFactory.GridInterpolationMethods.AverageNestedGrid)
                        {
                            GridDataFactory.FillFatherGridDataBySonAverage(gridData, gridDataDestination);
                        }
                        else
                        {
                            if (filteredCenters == null)
                            {
                                // Keeps mapped points whose centre lies inside the expanded
                                // envelope, or whose cell polygon intersects the destination
                                // boundary.
                                filteredCenters = gridData.MappedGridDataPoints.Where(x =>
                                    expandedEnvelope.Intersects(((GridPoint)x).CenterPoint.Coordinate) ||
                                    (((GridPoint)x).Polygon != null && ((GridPoint)x).Polygon.Intersects(destinationGrid.Grid.BoundaryPolygon))).ToList();
                            }

                            // The matching point of the current dataset is looked up for each
                            // selected point. The locations stay fixed while the coordinates come
                            // from this instant's data.
                            IList<Coordinate> valuesToInterpolate = new List<Coordinate>();
                            foreach (GridPoint gp in filteredCenters)
                            {
                                valuesToInterpolate.Add(((GridPoint)gridData.GetGridDataPoint(gp)).CenterPoint.Coordinate);
                            }

                            // Triangulation needs at least three points, so fewer fall back to
                            // inverse weighted distance, for this dataset only.
                            // With no points in range, the destination keeps its base values of 0
                            // and -99.
                            if (valuesToInterpolate.Count > 0)
                            {
                                // The fallback changes only a Triangulation request. For example,
                                // two points with Average still run Average, while two points with
                                // Triangulation run inverse weighted distance.
                                switch (valuesToInterpolate.Count < 3 && interpolationMethod == GridDataFactory.GridInterpolationMethods.Triangulation ? GridDataFactory.GridInterpolationMethods.InverseWeightedDistance : interpolationMethod)
                                {
                                    case GridDataFactory.GridInterpolationMethods.Average:
                                        GridDataFactory.FillGridDataByAverage(gridDataDestination, valuesToInterpolate, -99d);
                                        break;
                                    case GridDataFactory.GridInterpolationMethods.Minimum:
                                        GridDataFactory.FillGridDataByMinimum(gridDataDestination, valuesToInterpolate, -99d);
                                        break;
                                    case GridDataFactory
                                        .GridInterpolationMethods.InverseWeightedDistance:
                                        GridDataFactory.FillGridDataByIWD(gridDataDestination, valuesToInterpolate, null);
                                        break;
                                    case GridDataFactory
                                        .GridInterpolationMethods.Triangulation:
                                        GridDataFactory.FillGridDataByTriangulation(gridDataDestination, valuesToInterpolate, -99d, double.NaN, null, true, null);
                                        break;
                                    default:
                                        // Reached by any method not handled above. The outer catch
                                        // wraps it, so the caller sees InvalidOperationException.
                                        throw new ArgumentOutOfRangeException("interpolationMethod");
                                }
                            }

                        }

                        // The interpolated grid takes the source dataset's instant.
                        gridDataDestination.Instant = dataset.DataSetInstant;
                        gridDataInstants.Add(gridDataDestination);
                        completedOperations++;
                        // For example, 3 of 30 units done reports 10 percent, along with the
                        // dataset path.
                        progress.Report(new Tuple<int, string>(Convert.ToInt32((completedOperations / totalOperations) * 100), "Interpolating: \n" + dataset.FullDataSetPath));
                    }
                }

                // Layered datasets are interpolated one layer at a time into a new 3D destination.
                foreach (IGrouping<Parameter, HDFDataSet> group in hdfDataSetsToProcess.Where(x => x.Rank == 3).GroupBy(x => x.Parameter))
                {

                    IList<GridData3D> gridDataInstants = new List<GridData3D>();
                    gridDatasets3D.Add(group.Key, gridDataInstants);

                    foreach (var dataset in @group)
                    {
                        // The full 3D source is read once per dataset and used as the point source
                        // by the scattered-point methods.
                        var gridData3D = hdfFile.GetGridData3D(dataset.FullDataSetPath, hdfFile.MappingElements3D[0]);
                        /*Create base 3D matrix to apply interpolated values because the weighted avg overlapps intermidiate values with zero*/
                        var gridData3DDestino = GridDataFactory.CreateBaseMatrix3D(destinationGrid, 0d, -99d, hdfFile.NumberOfLayers);
                        // Layer k counts from 0 here and indexes the 3D arrays. The source is
                        // queried with currentLayer + 1, so GetGridData counts layers from 1.
                        for (int k = 0; k < hdfFile.NumberOfLayers; k++)
                        {
                            // A fresh 2D destination is created for each layer, so no values carry
                            // over between layers.
                            var gridDataDestination = GridDataFactory.CreateBaseMatrix(destinationGrid, 0d, -99d);
                            var currentLayer = k;
                            if (k > hdfFile.NumberOfLayers - 1)
                            {
                                currentLayer = hdfFile.NumberOfLayers - 1;
                            }

                            GridData gridData = null;

                            // With the original mapping, the single source layer is read and its
                            // mask is applied to the destination before filling.
                            if (useSameMappingAsOriginal)
                            {
                                gridData = hdfFile.GetGridData(dataset.FullDataSetPath, hdfFile.MappingElements3D[0], currentLayer + 1, null);
                                GridDataHandler.ApplyMappingToNewGridData(gridData, gridDataDestination);
                            }

                            // Bilinear needs the single source layer, which is read here unless
                            // the mapping step already read it.
                            if (interpolationMethod == GridDataFactory.GridInterpolationMethods.Bilinear)
                            {
                                if (gridData == null)
                                {
                                    gridData = hdfFile.GetGridData(dataset.FullDataSetPath, hdfFile.MappingElements3D[0], currentLayer + 1, null);
                                }
                                GridDataFactory.FillGridDataByBilinearInterpolation(gridData, gridDataDestination);
                            }
                            else if (interpolationMethod == GridDataFactory.GridInterpolationMethods.AverageNestedGrid)
                            {
                                // Nested-grid averaging needs the same single layer, read on
                                // demand.
                                if (gridData == null)
                                {
                                    gridData = hdfFile.GetGridData(dataset.FullDataSetPath, hdfFile.MappingElements3D[0], currentLayer + 1, null);
                                }
                                GridDataFactory.FillFatherGridDataBySonAverage(gridData, gridDataDestination);
                            }
                            else
                            {
                                // Takes every cell that is mapped in layer k and whose centre lies
                                // inside the expanded envelope, with Z set to that cell's value.
                                // Unlike the 2D path, cell polygons are not tested.
                                IList<Coordinate> valuesToInterpolate = new List<Coordinate>();
                                for (int i = 0; i < gridData3D.Grid.IUB; i++)
                                {
                                    for (int j = 0; j < gridData3D.Grid.JUB; j++)
                                    {
                                        var center = gridData3D.Grid.GetCenter(i, j);
                                        /*Only interpolate points for the expanded enevelope area*/
                                        if (gridData3D.Mapping[i, j, k] && expandedEnvelope.Contains(center))
                                        {
                                            valuesToInterpolate.Add(new NetTopologySuite.Geometries.CoordinateZ(center.X, center.Y,
                                                gridData3D.Values[i, j, k]));
                                        }
                                    }
                                }

                                // With no points, the layer keeps the destination's base values.
                                // Triangulation with fewer than three points falls back to inverse
                                // weighted distance, as in the 2D path.
                                if (valuesToInterpolate.Count > 0)
                                {
                                    switch (valuesToInterpolate.Count < 3 && interpolationMethod == GridDataFactory.GridInterpolationMethods.Triangulation ? GridDataFactory.GridInterpolationMethods.InverseWeightedDistance : interpolationMethod)
                                    {
                                        case GridDataFactory.GridInterpolationMethods.Average:
                                            GridDataFactory.FillGridDataByAverage(gridDataDestination, valuesToInterpolate, -99d);
                                            break;
                                        case GridDataFactory.GridInterpolationMethods.Minimum:
                                            GridDataFactory.FillGridDataByMinimum(gridDataDestination, valuesToInterpolate, -99d);
                                            break;
                                        case GridDataFactory.GridInterpolationMethods.InverseWeightedDistance:
                                            GridDataFactory.FillGridDataByIWD(gridDataDestination, valuesToInterpolate, null);
                                            break;
                                        case GridDataFactory.GridInterpolationMethods.Triangulation:
                                            GridDataFactory.FillGridDataByTriangulation(gridDataDestination, valuesToInterpolate, -99d, double.NaN, null, true, null);
                                            break;
                                        default:
                                            throw new ArgumentOutOfRangeException("interpolationMethod");
                                    }
                                }
                            }

                            /*Apply values to base 3D matrix*/
                            Parallel.For(0, gridDataDestination.Grid.IUB, i =>
                            {
                                // Copies the finished layer into the 3D destination; each parallel
                                // iteration owns one row i, so writes never overlap. Only mapped
                                // cells overwrite the base values, and the mask is copied only
                                // when the original mapping is in use.
                                for (int j = 0; j < gridDataDestination.Grid.JUB; j++)
                                {
                                    if (gridDataDestination.Mapping[i, j])
                                    {
                                        gridData3DDestino.Values[i, j, k] = gridDataDestination.Values[i, j];
                                    }
                                    /*Apply mapping if interpolated using same mapping as in the original grid*/
                                    if (useSameMappingAsOriginal)
                                    {
                                        gridData3DDestino.Mapping[i, j, k] = gridDataDestination.Mapping[i, j];
                                    }
                                }
                            });
                        }
                        // One unit of progress covers all layers of a 3D dataset.
                        completedOperations++;
                        progress.Report(new Tuple<int, string>(Convert.ToInt32((completedOperations / totalOperations) * 100), "Interpolating: \n" + dataset.FullDataSetPath));


                        // The 3D result is stamped with the dataset's instant and added after all
                        // its layers are filled.
                        gridData3DDestino.Instant = dataset.DataSetInstant;
                        gridDataInstants.Add(gridData3DDestino);
                    }
                }

                // Vertical layouts are interpolated only when requested and only if the source has
                // a "/Grid/VerticalZ" group. Otherwise verticalZ stays empty.
                if (interpolateVerticalZ)
                {
                    // The reader is opened under the same lock on the HDFReader type that the
                    // merge method uses.
                    lock (typeof(HDFReader))
                    {
                        using (HDFReader hdfReader = new HDFReader(hdfFile.Path))
                        {
                            if (hdfReader.CheckIfGroupExists("/Grid/VerticalZ"))
                            {
                                /*Interpolate vertical z*/
                                for (int instant = 0; instant < hdfFile.NumberOfInstants; instant++)
                                {
                                    // Instants with no kept dataset are skipped, so their vertical
                                    // layouts are not interpolated.
                                    if (!hdfDataSetsToProcess.Any(x => x.DataSetInstant == hdfFile.Instants[instant])) continue;
                                    // Named by the instant's position in the file, five digits
                                    // from 1, as in the merge method.
                                    string path = "/Grid/VerticalZ/Vertical_" + (instant + 1).ToString("00000");
                                    // The vertical layout of this instant is read with the first
                                    // 3D mapping element.
                                    var gridData3D = hdfFile.GetGridData3D(path, hdfFile.MappingElements3D[0]);

                                    /*Create base 3D matrix to apply interpolated values because the weighted avg overlapps intermidiate values with zero*/
                                    var gridData3DDestino = GridDataFactory.CreateBaseMatrix3D(destinationGrid, 0d, -99d, hdfFile.NumberOfLayers + 1);
                                    // The destination holds NumberOfLayers + 1 levels, one more
                                    // than the data layers.
                                    for (int k = 0; k < hdfFile.NumberOfLayers + 1; k++)
                                    {
                                        var gridDataDestination = GridDataFactory.CreateBaseMatrix(destinationGrid, 0d, -99d);
                                        var currentLayer = k;
                                        // Only the extra top level needs clamping. With 10 layers,
                                        // k = 10 becomes currentLayer 9, so the single-layer reads
                                        // for k = 9 and k = 10 both ask for layer 10.
                                        if (k > hdfFile.NumberOfLayers - 1)
                                        {
                                            currentLayer = hdfFile.NumberOfLayers - 1;
                                        }
                                        GridData gridData = null;

                                        // Applies the source mask of the clamped layer before
                                        // filling, as in the 3D dataset loop.
                                        if (useSameMappingAsOriginal)
                                        {
                                            gridData = hdfFile.GetGridData(path, hdfFile.MappingElements3D[0], currentLayer + 1, null);
                                            GridDataHandler.ApplyMappingToNewGridData(gridData, gridDataDestination);
                                        }

                                        // Bilinear reads the clamped single layer if it is not
                                        // already loaded.
                                        if (interpolationMethod == GridDataFactory.GridInterpolationMethods.Bilinear)
                                        {
                                            if (gridData == null)
                                            {
                                                gridData = hdfFile.GetGridData(path, hdfFile.MappingElements3D[0], currentLayer + 1, null);
                                            }
                                            GridDataFactory.FillGridDataByBilinearInterpolation(gridData, gridDataDestination);
                                        }
                                        else if (interpolationMethod == GridDataFactory.GridInterpolationMethods.AverageNestedGrid)
                                        {
                                            // Nested-grid averaging reads the clamped layer on
                                            // demand, as above.
                                            if (gridData == null)
                                            {
                                                gridData = hdfFile.GetGridData(path, hdfFile.MappingElements3D[0], currentLayer + 1, null);
                                            }
                                            GridDataFactory.FillFatherGridDataBySonAverage(gridData, gridDataDestination);
                                        }
                                        else
                                        {
                                            // The mask index is clamped separately from the value
                                            // index. With 10 layers, k = 10 tests the mapping of
                                            // layer index 9 but takes its value from level index
                                            // 10.
                                            var currentSigmaLayer = k;
                                            if (k > hdfFile.NumberOfLayers - 1)
                                            {
                                                currentSigmaLayer = k - 1;
                                            }
                                            // Points come from mapped cells whose centres lie in
                                            // the expanded envelope, with Z set to the vertical
                                            // value at level k.
                                            IList<Coordinate> valuesToInterpolate = new List<Coordinate>();
                                            for (int i = 0; i < gridData3D.Grid.IUB; i++)
                                            {
                                                for (int j = 0; j < gridData3D.Grid.JUB; j++)
                                                {
                                                    var center = gridData3D.Grid.GetCenter(i, j);
                                                    /*Only interpolate points for the expanded enevelope area*/
                                                    if (gridData3D.Mapping[i, j, currentSigmaLayer] && expandedEnvelope.Contains(center))
                                                    {
                                                        valuesToInterpolate.Add(new NetTopologySuite.Geometries.CoordinateZ(center.X, center.Y,
                                                            gridData3D.Values[i, j, k]));
                                                    }


                                                }
                                            }

                                            // Fewer than three points under Triangulation fall
                                            // back to inverse weighted distance. No points leaves
                                            // the base values.
                                            if (valuesToInterpolate.Count > 0)
                                            {
                                                switch (valuesToInterpolate.Count < 3 && interpolationMethod == GridDataFactory.GridInterpolationMethods.Triangulation ? GridDataFactory.GridInterpolationMethods.InverseWeightedDistance : interpolationMethod)
                                                {
                                                    case GridDataFactory.GridInterpolationMethods.Average:
                                                        GridDataFactory.FillGridDataByAverage(gridDataDestination, valuesToInterpolate, -99d);
                                                        break;
                                                    case GridDataFactory.GridInterpolationMethods.Minimum:
                                                        GridDataFactory.FillGridDataByMinimum(gridDataDestination, valuesToInterpolate, -99d);
                                                        break;
                                                    case GridDataFactory.GridInterpolationMethods.InverseWeightedDistance:
                                                        GridDataFactory.FillGridDataByIWD(gridDataDestination, valuesToInterpolate, null);
                                                        break;
                                                    case GridDataFactory.GridInterpolationMethods.Triangulation:
                                                        GridDataFactory.FillGridDataByTriangulation(gridDataDestination, valuesToInterpolate, -99d, double.NaN, null, true, null);
                                                        break;
                                                    default:
                                                        throw new ArgumentOutOfRangeException("interpolationMethod");
                                                }
                                            }
                                        }

                                        /*Apply values to base 3D matrix*/
                                        Parallel.For(0, gridDataDestination.Grid.IUB, i =>
                                        {
                                            // Each parallel iteration writes only row i of level
                                            // k. Mapped cells take interpolated values, and the
                                            // mask is copied only with the original mapping.
                                            for (int j = 0; j < gridDataDestination.Grid.JUB; j++)
                                            {
                                                if (gridDataDestination.Mapping[i, j])
                                                {
                                                    gridData3DDestino.Values[i, j, k] = gridDataDestination.Values[i, j];
                                                }
                                                /*Apply mapping if interpolated using same mapping as in the original grid*/
                                                if (useSameMappingAsOriginal)
                                                {
                                                    gridData3DDestino.Mapping[i, j, k] = gridDataDestination.Mapping[i, j];
                                                }
                                            }
                                        });

                                    }
                                    // One unit of progress per kept instant, reported with the
                                    // vertical dataset path.
                                    completedOperations++;
                                    progress.Report(new Tuple<int, string>(Convert.ToInt32((completedOperations / totalOperations) * 100), "Interpolating: \n" + path));
                                    // One interpolated vertical layout is added per kept
                                    // instant, in instant order.
                                    verticalZ.Add(gridData3DDestino);
                                }
                            }
                        }
                    }

                }

                // Reports 100 percent before writing, whatever count was reached. The destination
                // grid is passed where the merge method passes its water points, and verticalZ may
                // be empty.
                progress.Report(new Tuple<int, string>(100, "Writing file"));
                /*Write interpolated dataset*/
                WriteGridBasedHDFFile(hdfFileNameOut, gridDatasets2D, gridDatasets3D, destinationGrid, verticalZ, null, null, null, null);
                // Reached only if writing succeeded; a write failure goes to the catch instead.
                progress.Report(new Tuple<int, string>(100, "File written"));

            }
            catch (Exception ex)
            {
                // Unlike the merge method, the message text leaves out the inner message, which is
                // still available as the inner exception.
                throw new InvalidOperationException("The generation of the HDF failed", ex);
            }
        }



    }

}

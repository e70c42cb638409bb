/*
 * Refines a parent-grid HDF results file onto a nested child grid and writes the result to a new
 * file, and loads network-based and particle-based HDF files into memory. Refinement reads the
 * parent file and its bathymetry, maps the bathymetry onto the child grid, then processes 2D
 * datasets, VerticalZ faces, OpenPoints flags and 3D datasets in that order. All four stages share
 * one filtered list of parent cells and one progress counter. Each child cell takes its values
 * from the first parent cell whose polygon contains the child cell's centre. Network files are
 * cached per file name, root group and lat/lon flag, with an absolute 24-hour expiry that also
 * ends early when the file changes on disk.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using Common.Logging;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using MathNet.Numerics;

#endregion

namespace CalviNor.Shared.Business
{
    public static partial class HDFFileHandler
    {

        /// <summary>
        /// Horizontally, each child cell copies from the first parent cell whose polygon holds its
        /// centre. Vertically, parent layers kMinRefinement..kMaxRefinement (1-based, inclusive)
        /// are each split into sonVerticalRefinment child layers, and other layers stay single.
        /// Child layer count is NumberOfLayers + (kMax - kMin + 1) * (sonVerticalRefinment - 1).
        /// For example, 10 layers with kMin=3, kMax=5 and refinement 2 gives 10 + 3*1 = 13 layers.
        /// Any exception is rethrown wrapped in an InvalidOperationException.
        /// </summary>
        public static void RefineHDFFileInNewNestedGrid(string hdfFileNameIn, Grid sonGrid, int sonVerticalRefinment, int kMinRefinement, int kMaxRefinement, 
            string hdfFileNameOut, IProgress<Tuple<int, string>> progress, CancellationToken cts, IDictionary<string, string> datasetPathDic = null)
        {
            try
            {
                // progress is called without a null check, so callers must pass a reporter.
                progress.Report(new Tuple<int, string>(0, "Starting HDF Grid Refinement"));         

                var sonBathymetry = new GridData(sonGrid);
                // These four collections are filled stage by stage and handed together to
                // WriteGridBasedHDFFile at the end. Each per-parameter list holds one entry per
                // dataset, in dataset order.
                IDictionary<Parameter,IList<GridData>> refined2DParams= new Dictionary<Parameter, IList<GridData>>();
                IDictionary<Parameter,IList<GridData3D>> refined3DParams = new Dictionary<Parameter, IList<GridData3D>>();
                IList<GridData3D> refinedVerticalZ = new List<GridData3D>();
                IList<bool[, ,]> refinedOpenPoints = new List<bool[, ,]>(); 

                var hdfFile = HDFFileHandler.LoadGridBasedHDFFile(hdfFileNameIn, "/Results", true);
                var dataSetsToRefine = hdfFile.HDFDataSets;

                // Only the dictionary's values are matched against FullDataSetPath; its keys are
                // ignored.
                if (datasetPathDic != null)
                {
                    dataSetsToRefine =
                        dataSetsToRefine.Where(hd => datasetPathDic.Values.Contains(hd.FullDataSetPath)).ToList();
                }
                double dsPercentageCounter = 0;
                // One step per dataset plus two per instant, for the VerticalZ and OpenPoints
                // stages. For example, 20 datasets and 5 instants give 30 steps, so the 15th step
                // reports 50%.
                double dsPercentageCounterTotal = dataSetsToRefine.Count + hdfFile.NumberOfInstants*2;
                GridData fatherBathymetry = null;
                // The bathymetry mapping comes from WaterPoints2D when present, otherwise from
                // WaterPoints3D. If neither exists, fatherBathymetry stays null.
                using (var reader = new HDFReader(hdfFileNameIn))
                {
                    if (reader.CheckIfDataSetExists("/Grid/WaterPoints2D"))
                    {
                        fatherBathymetry = hdfFile.GetGridData("/Grid/Bathymetry", "WaterPoints2D");
                    }
                    else if (reader.CheckIfDataSetExists("/Grid/WaterPoints3D"))
                    {
                        fatherBathymetry = hdfFile.GetGridData("/Grid/Bathymetry", "WaterPoints3D");
                    }
                }
               
                
                // Gives the child bathymetry its mapping and values from the parent bathymetry.
                // The later stages test sonBathymetry.Mapping to decide which child cells to fill.
                GridDataHandler.ApplyMappingAndValuesToNewGridData(fatherBathymetry, sonBathymetry);
                var sonEnvelope = sonBathymetry.Grid.Envelope;
                // The first corner is repeated at the end because a polygon's ring must be closed.
                var sonEnvCoordinatesForPoly = new List<Coordinate>() {
                                                                        new Coordinate(sonEnvelope.MinX,sonEnvelope.MinY),
                                                                        new Coordinate(sonEnvelope.MinX,sonEnvelope.MaxY),
                                                                        new Coordinate(sonEnvelope.MaxX,sonEnvelope.MaxY),
                                                                        new Coordinate(sonEnvelope.MaxX,sonEnvelope.MinY),
                                                                        new Coordinate(sonEnvelope.MinX,sonEnvelope.MinY)
                                                                    };
                var sonPolygon = new GeometryFactory().CreatePolygon(sonEnvCoordinatesForPoly.ToArray());
                // Only father cells whose centre lies inside, or whose polygon touches, the son grid's
                // bounding rectangle are searched. This shrinks the per-cell polygon scan in every loop below.
                var allFatherGridDataPoints = fatherBathymetry.GridDataPoints.Where(x => sonPolygon.Contains(x.CenterPoint) || (x.Polygon != null && sonPolygon.Intersects(x.Polygon))).ToList();
                sonBathymetry.ResetDerivateProperties();
                // Rank-2 datasets are grouped by parameter. Each group yields one child grid per
                // dataset, added in the group's order.
                foreach (var parameterHDFDataSets in dataSetsToRefine.Where(x => x.Rank == 2).GroupBy(x => x.Parameter))
                {
                    IList<GridData> refinedGridDataInInstants = new List<GridData>();
                    refined2DParams.Add(parameterHDFDataSets.Key, refinedGridDataInInstants);
                    foreach (var dataset2D in parameterHDFDataSets)
                    {
                        //Get dataset instant data
                        var fatherGridData = hdfFile.GetGridData(dataset2D.FullDataSetPath, hdfFile.MappingElements[0]);
                        // Child cells with no containing parent cell keep whatever value this base
                        // matrix starts with.
                        var sonGridData = GridDataFactory.CreateBaseMatrix(sonBathymetry, 0, -99);
                        // Each parallel iteration writes only row i of the child matrix, so
                        // iterations never write the same element. Unlike the 3D stages, this loop
                        // does not skip unmapped child cells.
                        Parallel.For(0, sonGridData.Grid.IUB, (i) =>
                        {
                            for (var j = 0; j < sonGridData.Grid.JUB; j++)
                            {
                                var sonGridDataPoint = new GridDataPoint(sonBathymetry, i, j, 0);
                                // A linear scan of the filtered parent cells for every child cell.
                                // The cost grows with child cells times parent cells, and only the
                                // first match is used.
                                var fatherGridDataPoint = allFatherGridDataPoints.Where(
                                        fathergdp => fathergdp.Polygon != null && fathergdp.Polygon.Contains(sonGridDataPoint.CenterPoint))
                                        .FirstOrDefault();
                                if (fatherGridDataPoint != null)
                                {
                                    sonGridData.Values[i, j] =
                                        fatherGridData.Values[fatherGridDataPoint.I, fatherGridDataPoint.J];
                                }
                            }
                        });
                        // The dataset's instant is carried to the child grid so each refined grid
                        // keeps its time.
                        sonGridData.Instant = dataset2D.DataSetInstant;
                        refinedGridDataInInstants.Add(sonGridData);
                        dsPercentageCounter++;
                        progress.Report(new Tuple<int, string>(Convert.ToInt32((dsPercentageCounter / dsPercentageCounterTotal) * 100), 
                                                    "Refined Grid 2D: \n"+dataset2D.FullDataSetPath));
                    }
                }

                using (var reader = new HDFReader(hdfFile.Path))
                {
                    if (reader.CheckIfGroupExists("/Grid/VerticalZ"))
                    {
                        // There is one VerticalZ dataset per instant, named by a 1-based,
                        // five-digit index; ih = 0 reads "Vertical_00001".
                        for (var ih = 0; ih < hdfFile.NumberOfInstants; ih++)
                        {
                            var fullDataSetPath = "/Grid/VerticalZ/Vertical_" + (ih + 1).ToString("00000");

                            hdfFile.GetGridData(fullDataSetPath, hdfFile.MappingElements3D[0], hdfFile.NumberOfLayers);
                            var fatherGridData3D = hdfFile.GetGridData3D(fullDataSetPath, hdfFile.MappingElements3D[0]);
                            // This value fills both the untouched elements and the faces below
                            // unmapped parent layers.
                            double fillvaluereal = -9.9e15;
                            // VerticalZ stores layer faces rather than layers, hence the extra +1.
                            // With 10 layers, kMin=3, kMax=5 and refinement 2, that is 14 faces.
                            var sonGridData3D = GridDataFactory.CreateBaseMatrix3D(sonBathymetry, fillvaluereal, fillvaluereal, hdfFile.NumberOfLayers +
                                                                                              (kMaxRefinement - kMinRefinement +
                                                                                               1)*(sonVerticalRefinment - 1) + 1);
                            Parallel.For(0, sonGridData3D.Grid.IUB, (i) =>
                                {
                                    for (int j = 0; j < sonGridData3D.Grid.JUB; j++)
                                    {
                                        if (sonBathymetry.Mapping[i, j])
                                        {
                                            GridDataPoint sonGridDataPoint = new GridDataPoint(sonBathymetry, i, j, 0);
                                            var fatherGridDataPoint = allFatherGridDataPoints.Where(fathergdp =>
                                                                       fathergdp.Polygon != null &&
                                                                       fathergdp.Polygon.Contains(sonGridDataPoint.CenterPoint)).FirstOrDefault();
                                            if (fatherGridDataPoint != null)
                                            {
                                                // refineIndex walks the child faces. Each parent
                                                // layer first writes its upper face at refineIndex,
                                                // then one lower face per sublayer. The next parent
                                                // layer rewrites that last slot with its own upper
                                                // face, which holds the same value.
                                                int refineIndex = 0;
                                                for (int k = 0; k < hdfFile.NumberOfLayers; k++)
                                                {
                                                    var refinedLayers = 0;
                                                    // kMinRefinement and kMaxRefinement are 1-based,
                                                    // while k is 0-based, hence the "- 1" on both
                                                    // bounds.
                                                    if (k >= kMinRefinement - 1 && k <= kMaxRefinement - 1)
                                                    {
                                                        refinedLayers = sonVerticalRefinment;
                                                    }
                                                    else
                                                    {
                                                        refinedLayers = 1;
                                                    }
                                                    double fatherHabs = fatherGridData3D.Values[fatherGridDataPoint.I, fatherGridDataPoint.J, k];
                                                    // The upper face is copied even when the parent
                                                    // layer is unmapped.
                                                    sonGridData3D.Values[i, j, refineIndex] = fatherHabs;
                                                    if (fatherGridData3D.Mapping[fatherGridDataPoint.I, fatherGridDataPoint.J, k])
                                                    {
                                                        // Splits the parent layer into equal thicknesses and
                                                        // steps down from its upper face. With upper face
                                                        // 10, lower face 4 and 2 sublayers, the step is 3,
                                                        // giving faces 7 and 4, so the last sublayer ends
                                                        // exactly on the parent's lower face. Reading k + 1
                                                        // needs the parent array to hold NumberOfLayers + 1
                                                        // faces.
                                                        double refinedDepth = (fatherGridData3D.Values[fatherGridDataPoint.I, fatherGridDataPoint.J, k] -
                                                                               fatherGridData3D.Values[fatherGridDataPoint.I, fatherGridDataPoint.J, k + 1]) / refinedLayers;
                                                        for (int refInd = 0; refInd < refinedLayers; refInd++)
                                                        {
                                                            fatherHabs = fatherHabs - refinedDepth;
                                                            // Writes at refineIndex + 1, one slot past the
                                                            // layer being filled, because each son layer is
                                                            // closed by its lower face.
                                                            sonGridData3D.Values[i, j, refineIndex + 1] = fatherHabs;
                                                            refineIndex++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // For an unmapped parent layer, each child sublayer
                                                        // is marked unmapped and its lower face gets the
                                                        // fill value. refineIndex still advances, so later
                                                        // parent layers land on the right child indices.
                                                        for (int refInd = 0; refInd < refinedLayers; refInd++)
                                                        {
                                                            sonGridData3D.Mapping[i, j, refineIndex] = false;
                                                            sonGridData3D.Values[i, j, refineIndex + 1] = fillvaluereal;
                                                            refineIndex++;
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                });
                            dsPercentageCounter++;
                            progress.Report(new Tuple<int, string>(Convert.ToInt32((dsPercentageCounter / dsPercentageCounterTotal) * 100),
                                        "Refined Vertical Z: \n" + fullDataSetPath));
                            // VerticalZ grids take their instant from the file's instant list by
                            // position, not from a dataset.
                            sonGridData3D.Instant = hdfFile.Instants[ih];
                            refinedVerticalZ.Add(sonGridData3D);
                        }

                    }
                    // OpenPoints are read per instant from the same five-digit naming scheme, for
                    // example "OpenPoints_00001".
                    if (reader.CheckIfGroupExists("/Grid/OpenPoints"))
                    {
                        for (var ih = 0; ih < hdfFile.NumberOfInstants; ih++)
                        {
                            var fullDataSetPath = "/Grid/OpenPoints/OpenPoints_" + (ih + 1).ToString("00000");
                            var fatherOpenPoints3D = reader.ReadDataSet3D_B(fullDataSetPath);
                            // Sized per layer rather than per face, so there is no +1 here.
                            // Unmapped child cells and cells without a parent cell stay false, the
                            // default for a new bool array.
                            var refinedOpenPoints3D = new bool[sonBathymetry.Grid.IUB, sonBathymetry.Grid.JUB, hdfFile.NumberOfLayers +
                                                                                              (kMaxRefinement - kMinRefinement +
                                                                                               1) * (sonVerticalRefinment - 1)];
                            Parallel.For(0, sonBathymetry.Grid.IUB, (i) =>
                           {
                               {
                                   for (int j = 0; j < sonBathymetry.Grid.JUB; j++)
                                   {
                                       if (sonBathymetry.Mapping[i, j])
                                       {
                                           GridDataPoint refinedGridDataPoint = new GridDataPoint(sonBathymetry, i, j, 0);
                                           var fatherGridDataPoint = allFatherGridDataPoints.Where(fathergdp =>
                                                                    fathergdp.Polygon != null &&
                                                                       fathergdp.Polygon.Contains(refinedGridDataPoint.CenterPoint)).FirstOrDefault();
                                           if (fatherGridDataPoint != null)
                                           {
                                               int refineIndex = 0;
                                               for (int k = 0; k < hdfFile.NumberOfLayers; k++)
                                               {
                                                   var refinedLayers = 0;
                                                   if (k >= kMinRefinement - 1 && k <= kMaxRefinement - 1)
                                                   {
                                                       refinedLayers = sonVerticalRefinment;
                                                   }
                                                   else
                                                   {
                                                       refinedLayers = 1;
                                                   }
                                                   // Each child sublayer repeats the parent layer's
                                                   // open flag. The parent mapping is not consulted in
                                                   // this stage.
                                                   for (int refInd = 0; refInd < refinedLayers; refInd++)
                                                   {
                                                       refinedOpenPoints3D[i, j, refineIndex] =
                                                           fatherOpenPoints3D[fatherGridDataPoint.I, fatherGridDataPoint.J, k];
                                                       refineIndex++;
                                                   }
                                               }
                                           }
                                       }
                                   }
                               }
                           });
                            dsPercentageCounter++;
                            progress.Report(new Tuple<int, string>(Convert.ToInt32((dsPercentageCounter / dsPercentageCounterTotal) * 100),
                                        "Refined Open Points: \n" + fullDataSetPath));
                            refinedOpenPoints.Add(refinedOpenPoints3D);
                        }

                    }
                }
                // Rank-3 datasets use the same child layer count as OpenPoints: per layer, no
                // extra face.
                foreach (var parameterHDFDataSets in dataSetsToRefine.Where(x => x.Rank == 3).GroupBy(x => x.Parameter))
                {
                    IList<GridData3D> refinedGridDataInInstants = new List<GridData3D>();
                    refined3DParams.Add(parameterHDFDataSets.Key, refinedGridDataInInstants);
                    foreach (var dataset3D in parameterHDFDataSets)
                    {
                        //Get dataset instant data
                        var fatherGridData3D = hdfFile.GetGridData3D(dataset3D.FullDataSetPath, hdfFile.MappingElements3D[0]);
                        var sonGridData3D = GridDataFactory.CreateBaseMatrix3D(sonBathymetry, -99, 0, hdfFile.NumberOfLayers +
                                                                                              (kMaxRefinement - kMinRefinement +
                                                                                               1)*(sonVerticalRefinment - 1));
                        Parallel.For(0, sonGridData3D.Grid.IUB, (i) =>
                        {

                            for (int j = 0; j < sonGridData3D.Grid.JUB; j++)
                            {
                                if (sonBathymetry.Mapping[i, j])
                                {
                                    GridDataPoint sonGridDataPoint = new GridDataPoint(sonBathymetry, i, j, 0);
                                    var fatherGridDataPoint = allFatherGridDataPoints.Where(
                                        fathergdp => fathergdp.Polygon != null && fathergdp.Polygon.Contains(sonGridDataPoint.CenterPoint))
                                        .FirstOrDefault();
                                    if (fatherGridDataPoint != null)
                                    {
                                        int refineIndex = 0;
                                        for (int k = 0; k < hdfFile.NumberOfLayers; k++)
                                        {
                                                var refinedLayers = 0;
                                                if (k >= kMinRefinement - 1 && k <= kMaxRefinement - 1)
                                                {
                                                    refinedLayers = sonVerticalRefinment;
                                                }
                                                else
                                                {
                                                    refinedLayers = 1;
                                                }
                                                // A mapped parent layer's value is copied unchanged
                                                // into each of its sublayers, with no interpolation;
                                                // 12.5 with refinement 3 becomes three values of
                                                // 12.5.
                                                if (fatherGridData3D.Mapping[fatherGridDataPoint.I, fatherGridDataPoint.J, k])
                                                {
                                                    for (int refInd = 0; refInd < refinedLayers; refInd++)
                                                    {
                                                        sonGridData3D.Values[i, j, refineIndex] = fatherGridData3D.Values[fatherGridDataPoint.I, fatherGridDataPoint.J, k];
                                                        refineIndex++;
                                                    }
                                                }
                                                else
                                                {
                                                    // An unmapped parent layer marks all its child
                                                    // sublayers unmapped and sets them to -99, keeping
                                                    // refineIndex aligned with later layers.
                                                    for (int refInd = 0; refInd < refinedLayers; refInd++)
                                                    {
                                                        sonGridData3D.Mapping[i, j, refineIndex] = false;
                                                        sonGridData3D.Values[i, j, refineIndex] = -99;
                                                        refineIndex++;
                                                    }
                                                }
                                        }
                                    }

                                }
                            }
                        });
                        dsPercentageCounter++;
                        progress.Report(new Tuple<int, string>(Convert.ToInt32((dsPercentageCounter/dsPercentageCounterTotal)*100), 
                                                    "Refined Grid 3D: \n" + dataset3D.FullDataSetPath));
                        sonGridData3D.Instant = dataset3D.DataSetInstant;
                        refinedGridDataInInstants.Add(sonGridData3D);
                    }
                }
                // Writing starts only after every refinement stage has finished. Both messages
                // report 100 whatever the counter reached.
                progress.Report(new Tuple<int, string>(100, "Writing file"));
                HDFFileHandler.WriteGridBasedHDFFile(hdfFileNameOut, refined2DParams, refined3DParams, sonBathymetry, refinedVerticalZ, refinedOpenPoints);
                progress.Report(new Tuple<int, string>(100, "File written"));
            }
            catch (Exception ex)
            {
                // Failures at any stage, including while writing the output, surface as this one
                // exception type with the original as inner exception.
                throw new InvalidOperationException("The generation of the HDF failed",ex);
            }

        }

        /// <summary>
        /// Returns the cached object when one exists. Otherwise it reads nodes and reaches, builds
        /// and connects the network, attaches datasets and instants, then caches the result. The
        /// key joins fileName, rootGroup and the flag's text, e.g. "a.hdf" + "/Results" + "True".
        /// </summary>
        public static NetworkBasedHDFFile LoadNetworkBasedHDFFile(string fileName, string rootGroup, bool useLatLon = true)
        {
            string cacheKeyForFile = fileName + rootGroup + useLatLon.ToString();
            // A missing key yields null from the cache, and the "as" cast also yields null for an
            // object of another type, so either case triggers a fresh load.
            NetworkBasedHDFFile loadedFile = _loadedNetworkBasedHDFFiles[cacheKeyForFile] as NetworkBasedHDFFile;
            if (loadedFile == null)
            {
                loadedFile = new NetworkBasedHDFFile() { Path = fileName };
                loadedFile.Network = new Network();
                try
                {
                    using (var reader = new HDFReader(loadedFile.Path))
                    {
                        // The node arrays and the reach arrays are parallel: index i in each array
                        // describes the same node or reach.
                        var nodesIDs = reader.ReadDataSet1D_I("Nodes/ID");
                        var nodesX = reader.ReadDataSet1D_D("Nodes/X");
                        var nodesY = reader.ReadDataSet1D_D("Nodes/Y");
                        var reachesIds = reader.ReadDataSet1D_I("Reaches/ID");
                        var reachesUps = reader.ReadDataSet1D_I("Reaches/Up");
                        var reachesDowns = reader.ReadDataSet1D_I("Reaches/Down");
                        // Reaches/Active is optional. A stored 1 means active and any other value
                        // means inactive; when the dataset is absent, every reach is active.
                        int[] reachesActives = null;
                        if (reader.CheckIfDataSetExists("Reaches/Active"))
                        {
                            reachesActives = reader.ReadDataSet1D_I("Reaches/Active");
                        }
                        // Reaches/Size is optional and sets RenderSurfaceWidth, which defaults to
                        // 1.0 when absent.
                        double[] reachesSizes = null;
                        if (reader.CheckIfDataSetExists("Reaches/Size"))
                        {
                            reachesSizes = reader.ReadDataSet1D_D("Reaches/Size");
                        }
                        // GetUpperBound(0) is the last valid index, so "<=" visits every node.
                        for (int i = 0; i <= nodesIDs.GetUpperBound(0); i++)
                        {
                            loadedFile.Network.Nodes.Add(new NetworkNode(loadedFile.Network, nodesIDs[i], new Coordinate(nodesX[i], nodesY[i])));
                        }
                        // Checked once here, so each reach's geometry is read only when the group
                        // exists.
                        bool groupExists = reader.CheckIfGroupExists("/Reaches/Geometry");
                        // The reach count is taken from the Up array; reachesIds and reachesDowns
                        // are indexed the same way.
                        for (int i = 0; i <= reachesUps.GetUpperBound(0); i++)
                        {
                            NetworkReach reach = new NetworkReach(loadedFile.Network, reachesIds[i], reachesUps[i], reachesDowns[i]);
                            if (reachesActives != null)
                            {
                                reach.Active = (reachesActives[i] == 1 ? true : false);
                            }
                            else
                            {
                                reach.Active = true;
                            }
                            if (reachesSizes != null)
                            {
                                reach.RenderSurfaceWidth = reachesSizes[i];
                            }
                            else
	                        {
                                reach.RenderSurfaceWidth = 1.0;
	                        }
                            
                            loadedFile.Network.Reaches.Add(reach);

                            if (groupExists)
                            {
                                // Each reach's polyline is stored under a subgroup named by its
                                // ID. X and Y pair by index, and the point count comes from X.
                                double[] tmpReachesXs = reader.ReadDataSet1D_D("/Reaches/Geometry/" + reachesIds[i] + "/X");
                                double[] tmpReachesYs = reader.ReadDataSet1D_D("/Reaches/Geometry/" + reachesIds[i] + "/Y");
                                Coordinate[] tmpReachesGeoms = new Coordinate[tmpReachesXs.Length];
                                for (int j = 0; j < tmpReachesXs.Length; j++)
                                {
                                    tmpReachesGeoms[j] = new Coordinate(tmpReachesXs[j], tmpReachesYs[j]);
                                }
                                reach.NTSLine = new GeometryFactory().CreateLineString(tmpReachesGeoms);
                            }
                        }
                        // Connection runs only after every node and reach has been added, so the
                        // reach endpoints can refer to any node.
                        loadedFile.Network.ConnectNetwork();

                        HDFFileHandler.GetHDFDataSetsFromFile(loadedFile, reader, rootGroup);


                        // DataSetIndex is 1-based: index 1 takes filesInstants[0]. Datasets whose
                        // index exceeds the instant count keep their current instant.
                        var filesInstants = loadedFile.GetInstantsInFileInstant();
                        foreach (var ds in loadedFile.HDFDataSets)
                        {
                            if (ds.DataSetIndex <= filesInstants.Count)
                            {
                                ds.DataSetInstant = filesInstants[ds.DataSetIndex - 1];
                            }
                        }

                        // Parameters are treated as vectors when their names end in the
                        // channel-flow name, "velocity", or "flow" but not "inflow". So "outflow"
                        // is a vector and "inflow" is not; the match is case-sensitive.
                        foreach (var parameter in loadedFile.ParameterInFile)
                        {
                            if (parameter.Name.EndsWith(ParameterManager.ChannelFlow) || parameter.Name.EndsWith("velocity") ||
                                (parameter.Name.EndsWith("flow") && !parameter.Name.EndsWith("inflow")))
                            {
                                loadedFile.VectorParameterInFile.Add(parameter);
                            }
                        }
                        // Only a fully built file reaches this point, so a file that failed to
                        // parse is never cached and is re-read on the next call.
                        lock (_cacheLocker)
                        {
                            var cacheFilesList = new List<string>();
                            cacheFilesList.Add(fileName);
                            // The entry is dropped after 24 hours, or earlier if the file on disk
                            // changes.
                            var tmpPolicy = new CacheItemPolicy()
                            {
                                AbsoluteExpiration = DateTime.Now.AddHours(24),
                                ChangeMonitors = { new HostFileChangeMonitor(cacheFilesList) }
                            };
                            _loadedNetworkBasedHDFFiles.Set(cacheKeyForFile, loadedFile, tmpPolicy);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged rather than rethrown, and the caller receives the partly
                    // built, uncached object.
                    LogManager.GetLogger(typeof(HDFFileHandler)).Error("Error Parsing Network HDF File " + fileName, ex);
                }
            }
            return loadedFile;
        }

        /// <summary>
        /// Reads the file fresh on every call, with no caching. Files containing a "Nodes" group
        /// are rejected as network files. The throw is caught below, so the caller gets an object
        /// with only Path set.
        /// </summary>
        public static ParticleBasedHDFFile LoadParticleBasedHDFFile(string fileName, string rootGroup, bool useLatLon = true, bool loadParticlesFromGroups = true)
        {
            ParticleBasedHDFFile loadedFile = new ParticleBasedHDFFile() { Path = fileName };
            try
            {
                using (var reader = new HDFReader(loadedFile.Path))
                {
                    if (reader.CheckIfGroupExists("Nodes"))
                    {
                        throw new Exception("Trying to open a network based HDF in Particle Load");
                    }
                    else
                    {
                        HDFFileHandler.GetHDFDataSetsFromFile(loadedFile, reader, rootGroup);
                        if (loadParticlesFromGroups)
                        {
                            // When loading from groups, only "Data_1D" datasets are kept, but only
                            // if at least one exists; otherwise all datasets remain. When not
                            // loading from groups, "Data_1D" datasets are removed instead.
                            if (loadedFile.HDFDataSets.Count(ds => ds.FullDataSetPath.Contains("Data_1D")) > 0)
                            {
                                loadedFile.HDFDataSets = loadedFile.HDFDataSets.Where(ds => ds.FullDataSetPath.Contains("Data_1D")).ToList();
                            }
                        }
                        else
                        {
                            loadedFile.HDFDataSets = loadedFile.HDFDataSets.Where(ds => !ds.FullDataSetPath.Contains("Data_1D")).ToList();
                        }
                        // Instants are assigned by 1-based DataSetIndex, as in the network loader,
                        // and only after the dataset filtering above.
                        var filesInstants = loadedFile.GetInstantsInFileInstant();
                        foreach (var ds in loadedFile.HDFDataSets)
                        {
                            if (ds.DataSetIndex <= filesInstants.Count)
                            {
                                ds.DataSetInstant = filesInstants[ds.DataSetIndex - 1];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged, not rethrown, so callers must check the returned object's contents
                // themselves.
                LogManager.GetLogger(typeof(HDFFileHandler)).Error("Error Parsing Particle HDF File " + fileName, ex);
            }
            return loadedFile;
        }
      
    }
}

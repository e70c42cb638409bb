using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using DotSpatial.Projections;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;

namespace CalviNor.Shared.Business
{
    public static partial class HDFFileHandler
    {
        /// <summary>
        /// Compares two grid-based HDF files and builds a new file containing the result of this comparison
        /// </summary>
        /// <param name="file1">path to the first HDF file</param>
        /// <param name="file2">path to the second HDF file</param>
        /// <param name="final">path to the final HDF file</param>
        /// <param name="differenceType">type of computation for this file comparison</param>
        /// <param name="progress">progress of this method</param>
        /// <param name="cts">cancellation token for this method</param>
        public static void CompareHDFFiles(string file1, string file2, string final, DifferenceTypes differenceType, IProgress<Tuple<int, string>> progress, CancellationToken cts)
        {
            // HDF writer to generate the final file
            HDFWriter finalHDF = StartHDFFileWriter(file1, final);

            // create grid-based HDF file objects that read the files into grid-based data structures
            GridBasedHDFFile f1 = LoadGridBasedHDFFile(file1, "/Results", true);
            // The second file is read with the first file's mapping element and dataset paths, so
            // it must hold the same dataset paths on the same grid shape.
            GridBasedHDFFile f2 = LoadGridBasedHDFFile(file2, "/Results", true);

            progress.Report(new Tuple<int, string>(0, "Starting"));

            // going through all rank 2 arrays
            int i = 0;
            foreach (var dataSet in f1.HDFDataSets)
            {
                // Only rank 2 and rank 3 datasets are compared; datasets of any other rank add
                // nothing to the output but still count toward progress.
                if (dataSet.Rank == 2)
                {
                    // loads the grida data from the first file
                    GridData gd1 = f1.GetGridData(dataSet.FullDataSetPath, f1.MappingElements.First());
                    // loads the grida data from the second file
                    GridData gd2 = f2.GetGridData(dataSet.FullDataSetPath, f1.MappingElements.First());

                    // creates a base matrix for the difference
                    GridData difference = GridDataFactory.CreateBaseMatrix(gd1, -99.0, 0.0);
					// The result takes its instant from the first file's dataset.
					difference.Instant = dataSet.DataSetInstant;

					// performs in parallel the computation for each row
                    Parallel.For(0, gd1.Grid.IUB, (i1) =>
                    {
                        for (int j1 = 0; j1 < gd1.Grid.JUB; j1++)
                        {
                            // Only cells mapped in the first file are computed; other cells keep
                            // the values set by the base matrix.
                            if (gd1.Mapping[i1, j1])
                            {
                                switch (differenceType)
                                {
                                    // arithmetic difference between both fiels
                                    case DifferenceTypes.OneMinus2:
                                        difference.Values[i1, j1] = gd1.Values[i1, j1] - gd2.Values[i1, j1];
                                        break;
                                    // percentage decrease or increase between both fields
                                    case DifferenceTypes.PercentageChange:
                                        // The change is a fraction of the first file's value, not
                                        // multiplied by 100. For example, 4 in file 1 and 3 in
                                        // file 2 give (4 - 3) / 4 = 0.25, so a drop from file 1 to
                                        // file 2 is positive. Values within 1e-10 of zero give 0
                                        // instead of dividing by almost nothing.
                                        if (Math.Abs(gd1.Values[i1, j1]) > 1e-10)
                                            difference.Values[i1, j1] = (gd1.Values[i1, j1] - gd2.Values[i1, j1]) /
                                                                        gd1.Values[i1, j1];
                                        else
                                            difference.Values[i1, j1] = 0.0;
                                        break;
                                    default:
                                        // Thrown inside Parallel.For, this reaches the caller
                                        // wrapped in an AggregateException.
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                        }
                    });

                    AddGridDataToGridBaseHDFFile(finalHDF, difference, dataSet.Parameter, dataSet.DataSetIndex);
                }
                else if (dataSet.Rank == 3)
                {
                    // loads the 3d grida data from the first file
                    GridData3D gd1 = f1.GetGridData3D(dataSet.FullDataSetPath, f1.MappingElements3D.First());
                    // loads the 3d grida data from the second file
                    GridData3D gd2 = f2.GetGridData3D(dataSet.FullDataSetPath, f1.MappingElements3D.First());

                    // creates base matrix 3d
                    GridData3D difference = GridDataFactory.CreateBaseMatrix3D(gd1, -99.0, 0.0);
					difference.Instant = dataSet.DataSetInstant;

					// calculates all the values in parallel for each row
					Parallel.For(0, gd1.Grid.IUB, (i1) =>
                    {
                        for (int j1 = 0; j1 < gd1.Grid.JUB; j1++)
                        {
                            for (int k1 = 0; k1 < gd1.KUB; k1++)
                            {
                                // In 3D, mapping is checked per layer, so a water column can be
                                // partly computed.
                                if (gd1.Mapping[i1, j1, k1])
                                {
                                    switch (differenceType)
                                    {
                                        // arithmetic difference between both fiels
                                        case DifferenceTypes.OneMinus2:
                                            difference.Values[i1, j1, k1] =
                                                gd1.Values[i1, j1, k1] - gd2.Values[i1, j1, k1];
                                            break;
                                        // percentage decrease or increase between both fields
                                        case DifferenceTypes.PercentageChange:
                                            // Same fraction and near-zero rule as the 2D case.
                                            if (Math.Abs(gd1.Values[i1, j1, k1]) > 1e-10)
                                                difference.Values[i1, j1, k1] =
                                                    (gd1.Values[i1, j1, k1] - gd2.Values[i1, j1, k1]) /
                                                    gd1.Values[i1, j1, k1];
                                            else
                                                difference.Values[i1, j1, k1] = 0.0;
                                            break;
                                        default:
                                            throw new ArgumentOutOfRangeException();
                                    }
                                }
                            }
                        }
                    });

                    AddGridData3DToGridBaseHDFFile(finalHDF, difference, dataSet.Parameter, dataSet.DataSetIndex, null);
                }

                i++;
                // Progress is the share of datasets handled so far. For example, 3 of 12 datasets
                // gives 25.
                progress.Report(new Tuple<int, string>(
                    Convert.ToInt32(
                        Convert.ToDouble(i) / Convert.ToDouble(f1.HDFDataSets.Count) * 100),
                    dataSet.DataSetName));

                // if the cancellation token is set, closes the HDF file write and deletes the HDF file previously created for that purpose
                if (cts.IsCancellationRequested)
                {
                    // The writer is closed before the partial output file is deleted, so that the
                    // file can be removed.
                    CloseWriter(finalHDF);
                    if (File.Exists(final))
                        File.Delete(final);
                    return;
                }
            }
            // closes the HDF file writer
            CloseWriter(finalHDF);
        }

        /// <summary>
        /// Creates a time series with the section flow for a grid-based HDF file resulting from a computation over a line, using the value of water level in a given channel serie to add or remove to the section flow
        /// </summary>
        /// <param name="hdfFileName">path to the grid-based HDF file</param>
        /// <param name="channelSeriesFile">path to the channel series file</param>
        /// <param name="channelSeriesColumns">channel series collumns to add or remove</param>
        /// <param name="ngc">named geometry collection with the lines corresponding to each section flow</param>
        /// <param name="outputFolder">location to where the time series file containing the integrated flow is to be written</param>
        public static void CalculateFlowThroughSection(string hdfFileName, string channelSeriesFile, int[] channelSeriesColumns, NamedGeometryCollection ngc, string outputFolder)
        {
            // Each geometry is taken as a line string, and channelSeriesColumns needs one entry
            // per geometry, at the same index.
            for (int i = 0; i < ngc.NamedGeometries.Count; i++)
            {
                ILineString line = ngc.NamedGeometries[i].Geometry as ILineString;
                string outputFile = Path.Combine(outputFolder, ngc.NamedGeometries[i].Name + ".srm");
                // The result file is loaded again for every line.
                TimeSeries flow = GetFlowThroughSection(LoadGridBasedHDFFile(hdfFileName, "/Results", true), ParameterManager.Instance.GetByName("flow X"),
                    ParameterManager.Instance.GetByName("flow Y"), line);

                MOHIDTimeSeriesReader channelSeriesFileReader = new MOHIDTimeSeriesReader(channelSeriesFile,
                    FileAccess.Read);
                // The channel column for geometry i is chosen by channelSeriesColumns[i].
                TimeSeries channelSeries = channelSeriesFileReader.GetTimeSeries()[channelSeriesColumns[i]];

                double flowSum = 0.0;
                double meanFlow = 0.0;

                int j = 0;
                // meanFlow ends as the mean of the section flow over all instants. The sum is kept
                // in flowSum and divided by the count on each pass.
                foreach (var value in flow.Values)
                {
                    j++;
                    flowSum += value.Value;
                    meanFlow = flowSum / j;
                }

                // The section flow is added to the channel value when its mean is positive and
                // subtracted otherwise. A zero mean, including an empty flow series, subtracts.
                double addOrRemove = (meanFlow > 0 ? 1.0 : -1.0);

                TimeSeries integratedFlow = new TimeSeries(channelSeries.MonitoringStation);
                foreach (var value in flow.Values)
                {
                    // Only instants of the section flow at which the channel series can be
                    // interpolated are written; the others are dropped.
                    TimeSeriesValue channelValue = TimeSeriesHandler.InterpolateInTime(value.Instant, channelSeries);
                   
                    if (channelValue != null)
                    {
                        double newValue = channelValue.Value + value.Value*addOrRemove;
                        integratedFlow.AddSeriesValue(new TimeSeriesValue(value.Instant, newValue));
                    }
                }

                // The output station is placed at the centroid of the line.
                MOHIDTimeSeriesReader.WriteTimeSeries(ngc.NamedGeometries[i].Name, line.Centroid, channelSeries.Parameter, null, integratedFlow.Values, outputFile);
            }
        }

        /// <summary>
        /// Creates a time series with the section flow added from flows coming from the floodplane and the drainage network, resulting from a computation over a line
        /// </summary>
        /// <param name="hdfFileNameRunoff">path to the grid-based HDF file for the floodplane (if desired)</param>
        /// <param name="hdfFileNameDrainageNetwork">path to HDF file for drainage network (if desired)</param>
        /// <param name="ngc">named geometry collection with the lines corresponding to each section flow</param>
        /// <param name="outputFolder">location to where the time series file containing the integrated flow is to be written</param>
        public static void CalculateFlowThroughSection(string hdfFileNameRunoff, string hdfFileNameDrainageNetwork, NamedGeometryCollection ngc, string outputFolder, IProgress<Tuple<int, string>> progress)
        {
            for (int i = 0; i < ngc.NamedGeometries.Count; i++)
            {
                // Progress counts the current geometry as done before it is computed. For example,
                // the first of 4 lines reports 25.
                progress.Report(new Tuple<int, string>(
                    Convert.ToInt32(
                        Convert.ToDouble(i + 1)/Convert.ToDouble(ngc.NamedGeometries.Count)*100),
                    "Computing Section Flow"));

                // Geometries that are not line strings are skipped and produce no file.
                if (ngc.NamedGeometries[i].Geometry is ILineString)
                {
                    ILineString line = ngc.NamedGeometries[i].Geometry as ILineString;
                    string outputFile = Path.Combine(outputFolder, "Integrated_Flow_" + ngc.NamedGeometries[i].Name + ".srm");

                    // compute section flow for the floodplane
                    TimeSeries floodplaneFlow = new TimeSeries();
                    if (!string.IsNullOrEmpty(hdfFileNameRunoff))
                        floodplaneFlow = GetFlowThroughSection(LoadGridBasedHDFFile(hdfFileNameRunoff, "/Results", true), ParameterManager.Instance.GetByName("flow X"), ParameterManager.Instance.GetByName("flow Y"), line);

                    // compute section flow for the 1D drainage network
                    TimeSeries drainageNetworkFlow = new TimeSeries();
                    if (!string.IsNullOrEmpty(hdfFileNameDrainageNetwork))
                    {
                        NetworkBasedHDFFile drainageNetworkHDF = LoadNetworkBasedHDFFile(hdfFileNameDrainageNetwork, "/Results", true);
                        // The drainage-network flow is read at the centroid of the section line.
                        IPoint gaugeLocation = line.Centroid;

                        drainageNetworkFlow = DrainageNetworkHandler.GetTimeSeriesFromHDFFile(drainageNetworkHDF,
                                    ParameterManager.Instance.GetByName(ParameterManager.ChannelFlow), gaugeLocation);
                    }

                    TimeSeries integratedStreamFlow = new TimeSeries();
                    // When both series exist, the output follows the floodplain instants, adding
                    // the network flow interpolated at each one. Instants where interpolation
                    // returns null are dropped. When only one series has values, it is written as
                    // is.
                    if (drainageNetworkFlow.Values.Count > 0)
                    {
                        if (floodplaneFlow.Values.Count > 0)
                        {
                            integratedStreamFlow = new TimeSeries(drainageNetworkFlow.MonitoringStation);

                            foreach (var value in floodplaneFlow.Values)
                            {
                                TimeSeriesValue networkValue = TimeSeriesHandler.InterpolateInTime(value.Instant, drainageNetworkFlow);
                                if (networkValue != null)
                                {
                                    double newValue = networkValue.Value + value.Value;
                                    integratedStreamFlow.AddSeriesValue(new TimeSeriesValue(value.Instant, newValue));
                                }
                            }
                        }
                        else
                        {
                            integratedStreamFlow = drainageNetworkFlow;
                        }
                    }
                    else
                    {
                        integratedStreamFlow = floodplaneFlow;
                    }

                    // The output parameter is the channel flow parameter.
                    MOHIDTimeSeriesReader.WriteTimeSeries(ngc.NamedGeometries[i].Name, line.Centroid, ParameterManager.Instance.GetByName(ParameterManager.ChannelFlow), null, integratedStreamFlow.Values, outputFile);
                }
            }

            progress.Report(new Tuple<int, string>(100, "Finished"));
        }

		/// <summary>
		/// Fills volumes with the cell area times the thickness of each layer. verticalZ needs one
		/// more level than the volume layers, since layer c spans verticalZ levels c and c + 1.
		/// </summary>
		public static void GetCellVolume(GridData3D verticalZ, GridData bathymetry, DateTime instant, bool loadLatLon, ref GridData3D volumes)
		{
			// areas
			GridData area = GridDataFactory.CreateBaseMatrix(bathymetry, 0.0, -99);

			// for geographic coordinates, projects to the UTM zone of the middle of the grid
			CoordinateTransformation transformation = null;
			if (loadLatLon)
			{
				// The UTM zone is taken from the mean X of the two edge connections on the middle
				// row.
				int middleI = (volumes.Grid.IUB + volumes.Grid.ILB) / 2;
				double middleX = (volumes.Grid.ConnectionX[middleI, volumes.Grid.JLB] + volumes.Grid.ConnectionX[middleI, volumes.Grid.JUB]) / 2.0;
				// The zone number is the ceiling of (180 + longitude) / 6. Convert.ToInt32 rounds
				// to the nearest even integer, and the increment raises any rounded-down value.
				// For example, longitude -9 gives 28.5, which becomes 28 and then 29.
				double zoneValue = (180.0 + middleX) / 6.0;
				int zone = Convert.ToInt32(zoneValue);
				if (zoneValue > zone)
					zone++;

				string hemisphere;
				// The hemisphere follows only the sign of the grid origin Y. An origin of exactly
				// 0 is treated as south.
				if (volumes.Grid.OriginY > 0.0)
					hemisphere = "N";
				else
					hemisphere = "S";

				// This name must match a field name of
				// KnownCoordinateSystems.Projected.UtmWgs1984.
				string projectionName = "WGS1984UTMZone" + zone.ToString() + hemisphere;
				transformation = new CoordinateTransformation();
				transformation.Source = KnownCoordinateSystems.Geographic.World.WGS1984;
				transformation.Target = KnownCoordinateSystems.Projected.UtmWgs1984.GetProjection(projectionName);
			}

			for (int i = 0; i < volumes.Grid.IUB; i++)
				for (int j = 0; j < volumes.Grid.JUB; j++)
				{
					if (bathymetry.Mapping[i, j])
					{
						// corners of the cell
						Coordinate pointA = new Coordinate(volumes.Grid.ConnectionX[i, j], volumes.Grid.ConnectionY[i, j]);
						// Connections hold cell corners, so the cell at (i, j) uses indices up to
						// i + 1 and j + 1.
						Coordinate pointB = new Coordinate(volumes.Grid.ConnectionX[i, j + 1], volumes.Grid.ConnectionY[i, j + 1]);
						Coordinate pointD = new Coordinate(volumes.Grid.ConnectionX[i + 1, j], volumes.Grid.ConnectionY[i + 1, j]);
						Coordinate pointC = new Coordinate(volumes.Grid.ConnectionX[i + 1, j + 1], volumes.Grid.ConnectionY[i + 1, j + 1]);

						// Corners go A, B, C, D around the cell and repeat A, because the polygon
						// ring must be closed. Crossing the order to A, B, D, C would make the
						// ring self-intersecting.
						IList<Coordinate> corners;
						if (transformation != null)
							corners = new List<Coordinate>
							{
								GeometryTransform.TransformCoordinate(pointA, transformation.Source, transformation.Target),
								GeometryTransform.TransformCoordinate(pointB, transformation.Source, transformation.Target),
								GeometryTransform.TransformCoordinate(pointC, transformation.Source, transformation.Target),
								GeometryTransform.TransformCoordinate(pointD, transformation.Source, transformation.Target),
								GeometryTransform.TransformCoordinate(pointA, transformation.Source, transformation.Target)
							};
						else
							corners = new List<Coordinate> { pointA, pointB, pointC, pointD, pointA };

						// calculates the polygon that is the area of the cell
						IPolygon cell = GeometryFactory.Default.CreatePolygon(corners.ToArray());

						// With a projection the area is in square metres of the UTM zone; without
						// one it is in the grid's own units squared.
						area.Values[i, j] = cell.Area;

						for (int c = 0; c < volumes.KUB; c++)
						{
							// Unmapped layers in a mapped column get zero volume. Columns not
							// mapped in the bathymetry leave volumes unchanged.
							if (volumes.Mapping[i, j, c])
								volumes.Values[i, j, c] = area.Values[i, j] * (verticalZ.Values[i, j, c] - verticalZ.Values[i, j, c + 1]);
							else
								volumes.Values[i, j, c] = 0.0;
						}
					}
				}
		}

        /// <summary>
        /// Shoelace formula. For example, (0,0), (1,0), (1,1), (0,1) gives 1. The sign from the
        /// vertex order is dropped.
        /// </summary>
        public static double ComputePolygonArea(List<Coordinate> vertices)
        {
            // This appends the first vertex to the caller's list, so the list grows by one element
            // on every call.
            vertices.Add(vertices[0]);
            return Math.Abs(vertices.Take(vertices.Count - 1)
                    .Select((p, i) => p.X * vertices[i + 1].Y - p.Y * vertices[i + 1].X)
                    .Sum() / 2);
        }
    }
}

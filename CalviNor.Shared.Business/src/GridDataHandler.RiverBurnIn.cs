/*
 * Lowers terrain grid cells along river lines ("burn-in") and moves gridded data from one grid to
 * another. RiverBurnIn_v3 walks each densified line cell by cell and forces every newly entered
 * cell below the previous one by at least minSlope times the distance between them. RiverBurnIn_v4
 * gives each line a linear, descending elevation profile taken from terrain values near its two
 * ends. It then writes the profile straight into cells, or feeds it with points just outside the
 * polygons to IWD or triangulation fill. The reinterpolation helpers copy mapping by matching cell
 * centres, gather source cell centres inside an envelope widened by 10%, and fill the new grid
 * through GridDataFactory.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using GeoAPI.Geometries;
using NetTopologySuite.Algorithm.Distance;
using NetTopologySuite.Densify;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Distance;
using Point = NetTopologySuite.Geometries.Point;
using CalviNor.Utils;
using CalviNor.Utils.NetCDF;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;
using HDF5DotNet;

namespace CalviNor.Shared.Business
{
    public static partial class GridDataHandler
    {
        #region Burn-In Methodology

        /// <summary>
        /// Loads the lines and the grid from files, lowers the loaded grid in memory and writes it
        /// to finalGridDataPath. Lines are handled in collection order, so a later line starts from
        /// values already lowered by earlier ones.
        /// </summary>
        public static void RiverBurnIn_v3(string xmlLinesFilePath, string originalGridDataPath, string finalGridDataPath,
            double minSlope)
        {
            NamedGeometryCollection namedGeometryCollection = NamedGeometryCollection.Load(xmlLinesFilePath);
            GridData originalGridData = new GridData(originalGridDataPath);

            // The densify step is half the smallest cell spacing, so consecutive vertices are
            // spaced at most half a cell apart and most cells the line crosses get at least one
            // vertex.
            double originalBaseline = originalGridData.Grid.MinGridSpacing;

            foreach (NamedGeometry namedGeometry in namedGeometryCollection.NamedGeometries)
            {
                // Collected before any value changes: every cell whose polygon intersects the
                // original, undensified line. Cells in this set that the vertex walk below never
                // enters are handled after the walk.
                var touchedDataPoints = originalGridData.GridDataPoints.Where(gdp =>
                    gdp.Polygon != null && namedGeometry.Geometry.Intersects(gdp.Polygon)).ToList();
                ILineString lineString = Densifier.Densify(namedGeometry.Geometry, originalBaseline / 2) as ILineString;

                //get grid dataPoint and value from start coordinate in line
                GridPoint currentGp = lineString.Coordinates.Select(c => originalGridData.Grid.GetGridPoint(c)).FirstOrDefault(gp => gp != null);
                // The walk starts from the cell under the first line vertex that lies inside the
                // grid. A line with no vertex inside the grid has nothing to lower.
                if (currentGp == null) continue;
                // The start cell keeps its own value and becomes the first reference elevation; it
                // is never lowered itself.
                GridDataPoint currentGdp = originalGridData.GetGridDataPoint(currentGp);
                double currentValue = currentGdp.Value;

                IList<GridDataPoint> passedGridPoints = new List<GridDataPoint>();
                passedGridPoints.Add(currentGdp);
                // The first vertex maps to the start cell, so the cell check below skips it.
                // Several vertices in one cell also cause only one update.
                foreach (Coordinate coordinate in lineString.Coordinates)
                {
                    GridPoint nextGridPoint = originalGridData.Grid.GetGridPoint(coordinate);
                    if (nextGridPoint != null)
                    {
                        if (nextGridPoint.I != currentGdp.I || nextGridPoint.J != currentGdp.J)
                        {
                            // The drop is scaled by the distance between the two cell centres, not
                            // between the vertices, so it depends only on which cells are crossed.
                            double distance =
                                GPSUtility.CalculateDistanceBetweenGPSCoordinates(nextGridPoint.CenterPoint,
                                    currentGdp.CenterPoint);
                            // Values can only go down. Example: reference 10, distance 100,
                            // minSlope 0.001 gives 9.9, which is written. If the cell already
                            // holds 9.5, it keeps 9.5, and 9.5 becomes the reference for the next
                            // cell. A low spot therefore pulls every later cell along the line
                            // below it.
                            currentValue = Math.Min(originalGridData.Values[nextGridPoint.I, nextGridPoint.J],
                                currentValue - distance * minSlope);
                            originalGridData.Values[nextGridPoint.I, nextGridPoint.J] = currentValue;
                            currentGdp = originalGridData.GetGridDataPoint(nextGridPoint);
                            // Cells the line re-enters are added again; the Any test below is
                            // unaffected by such repeats.
                            passedGridPoints.Add(currentGdp);
                        }
                    }
                }

                // Runs after the walk, so the cells that were crossed but had no vertex see
                // already lowered values. Each such cell takes the lowest value among the points
                // GetSurroundingPoint returns for it.
                foreach (GridDataPoint intersectionPoint in touchedDataPoints)
                {
                    if (
                        !passedGridPoints.Any(x => x.I == intersectionPoint.I && x.J == intersectionPoint.J))
                    {
                        originalGridData.Values[intersectionPoint.I, intersectionPoint.J] = GetSurroundingPoint(
                            originalGridData, intersectionPoint.I, intersectionPoint.J).OrderBy(x => x.Value).First().
                            Value;
                    }
                }
            }

            // Written once, after every line has been burned in.
            originalGridData.SaveAs(finalGridDataPath);
        }

        /// <summary>
        ///     Burns In the lines defined with values defined in the polygons at the edges
        /// </summary>
        /// <param name="gcLines">Lines to intersect</param>
        /// <param name="gcPolygons">Polygons that delimitate the area to Burn-In</param>
        /// <param name="dtm">Topography grid to apply burn-in</param>
        /// <param name="finalGridDataPath">Final path to save burn-in grid data</param>
        /// <param name="bufferDistance">Distance to over buffer the line edges to search for values</param>
        /// <param name="edgesMethod">Mean : 0; Max : 1</param>
        /// <param name="burnInDepth">Depth to burn-in the lines</param>
        /// <param name="interpolationMethod">Interpolation method to use in interpolated areas</param>
        /// <param name="iwdInterpolation">Unused</param>
        /// <param name="fillValue">Fill value to define interpolation ouside grid extent when using TIN method</param>
        /// <param name="triangleFile">.dll to use with 64 bits libraries</param>
        /// <param name="extrapolate">If true then extrapolate data outside the grid extent when using the TIN method</param>
        /// <param name="xyzOffset">Unused</param>
        /// <param name="progress">Receives progress percentage and status messages</param>
        /// <returns>Empty string on success, otherwise the error message</returns>
        public static string RiverBurnIn_v4(IGeometryCollection gcLines, IGeometryCollection gcPolygons,
            GridData dtm, string finalGridDataPath, double bufferDistance, int edgesMethod, double burnInDepth,
            GridDataFactory.GridInterpolationMethods interpolationMethod, int iwdInterpolation,
            double fillValue, string triangleFile, bool extrapolate, double xyzOffset,
            IProgress<Tuple<int, string>> progress)
        {
            // Stays empty unless an exception is caught. On failure the message is returned and
            // nothing is saved, although dtm may already be partly changed in memory.
            string result = "";
            try
            {
                // The largest cell spacing sets the width of the band of defined cells, just
                // outside each polygon, whose values anchor the interpolation.
                double toleranceDistance = dtm.Grid.MaxGridSpacing;

                progress.Report(new Tuple<int, string>(50, "Defining points to reinterpolate..."));

                IList<Coordinate> pointsToInterpolate = new List<Coordinate>();
                if (gcPolygons != null)
                {
                    // Gathers defined cell centres that lie closer than the tolerance to a polygon
                    // but outside it. Union drops repeated coordinates where the bands of
                    // neighbouring polygons overlap.
                    foreach (IGeometry polygon in gcPolygons.Geometries)
                        pointsToInterpolate =
                            pointsToInterpolate.Union(
                                dtm.DefinedGridDataPoints.Where(
                                    gdp =>
                                        gdp.CenterPoint.Distance(polygon) <
                                        toleranceDistance && !polygon.Contains(gdp.CenterPoint))
                                    .Select(gdp => gdp.CenterPoint.Coordinate)).ToList();
                    // With several polygons, a band point of one polygon may lie inside another.
                    // Such points are removed so that cells about to be re-interpolated are not
                    // used as known values.
                    if (gcPolygons.Count > 1)
                        foreach (IGeometry polygon in gcPolygons.Geometries)
                            pointsToInterpolate =
                                pointsToInterpolate.Except(
                                    dtm.DefinedGridDataPoints.Where(gdp => polygon.Contains(gdp.CenterPoint))
                                        .Select(gdp => gdp.CenterPoint.Coordinate)).ToList();

                    if (!pointsToInterpolate.Any())
                        throw new Exception(
                            "The polygons provided for interpolated area have higher extent than domain. Please resend other.");
                }

                progress.Report(new Tuple<int, string>(60, "Defining river points elevations..."));

                // Geometries that are not line strings are skipped. So is a line for which
                // AdjustLineToCenterGridPoints returns null.
                foreach (IGeometry g in gcLines.Geometries)
                {
                    if (g is ILineString)
                    {
                        //redefine line directions to be coherent and burn in on topography
                        var alignedStreamLine = AdjustLineToCenterGridPoints(

                            g as ILineString, dtm.Grid);

                        if (alignedStreamLine != null)
                        {
                            IPoint start = new Point(alignedStreamLine.Coordinates[0].X,
                                alignedStreamLine.Coordinates[0].Y);
                            IPoint end = new Point(alignedStreamLine.Coordinates[alignedStreamLine.Coordinates.Count() - 1].X,
                                alignedStreamLine.Coordinates[alignedStreamLine.Coordinates.Count() - 1].Y);

                            IList<double> list = new List<double>();
                            double startElevation = 0;
                            double endElevation = 0;
                            bool errorOnEdges = false;

                            // With any value other than 0, the code takes the last (largest) value
                            // of a list sorted in ascending order.
                            if (edgesMethod == 0) //mean
                            {
                                // Mean of the defined cell values whose centres lie within
                                // bufferDistance of the line start. The same is then done for the
                                // end.
                                list =
                                dtm.DefinedGridDataPoints.Where(
                                    gdp =>
                                        GPSUtility.CalculateDistanceBetweenCoordinates(start, gdp.CenterPoint,
                                            dtm.Grid.GeographicCoordinates) < bufferDistance)
                                    .Select(gdp => gdp.Value)
                                    .ToList();

                                //get start of river elevation
                                if (list.Count > 0) startElevation = list.Average();
                                else errorOnEdges = true;

                                list =
                                dtm.DefinedGridDataPoints.Where(
                                    gdp =>
                                        GPSUtility.CalculateDistanceBetweenCoordinates(end, gdp.CenterPoint,
                                            dtm.Grid.GeographicCoordinates) < bufferDistance)
                                    .Select(gdp => gdp.Value)
                                    .ToList();

                                //get end of river elevation
                                if (list.Count > 0) endElevation = list.Average();
                                else errorOnEdges = true;
                            }
                            else //max
                            {
                                // Sorted ascending, so Last below picks the largest value within
                                // bufferDistance of each end.
                                list = dtm.DefinedGridDataPoints.Where(
                                    gdp =>
                                        GPSUtility.CalculateDistanceBetweenCoordinates(start, gdp.CenterPoint,
                                            dtm.Grid.GeographicCoordinates) < bufferDistance)
                                    .OrderBy(gdp => gdp.Value)
                                    .Select(gdp => gdp.Value)
                                    .ToList();

                                //get start of river elevation
                                if (list.Count > 0) startElevation = list.Last();
                                else errorOnEdges = true;

                                list = dtm.DefinedGridDataPoints.Where(
                                    gdp =>
                                        GPSUtility.CalculateDistanceBetweenCoordinates(end, gdp.CenterPoint,
                                            dtm.Grid.GeographicCoordinates) < bufferDistance)
                                    .OrderBy(gdp => gdp.Value)
                                    .Select(gdp => gdp.Value)
                                    .ToList();

                                //get end of river elevation
                                if (list.Count > 0) endElevation = list.Last();
                                else errorOnEdges = true;
                            }

                            // Both ends are checked before this throw, and one end without nearby
                            // values aborts the whole call, including lines still to come.
                            if (errorOnEdges)
                                throw new Exception(
                                    "Could not find topography values near line start or end with the defined Burn-In distance. Please increase the 'Over Buffer Distance' parameter or avoid defining line edges in non compute areas");

                            Coordinate[] coords = alignedStreamLine.Coordinates;
                            double zCurrent, zIncrement;
                            // The length uses the same geographic or planar distance choice as the
                            // per-segment distances below, so the two measures match.
                            double lineLength = dtm.Grid.GeographicCoordinates ? GPSUtility.CalculateDistanceAlongGPSLine(alignedStreamLine) : alignedStreamLine.Length;
                            // The profile always runs from the higher end to the lower one, and
                            // the coordinates are reversed when the start is lower. zIncrement is
                            // the positive drop per unit length. Example: start 12, end 10,
                            // burnInDepth 1, length 200 gives a first vertex at 11 and a drop of
                            // 0.01 per unit.
                            if (startElevation < endElevation)
                            {
                                coords = coords.Reverse().ToArray();
                                zCurrent = endElevation - burnInDepth;
                                zIncrement = (endElevation - startElevation) / lineLength;
                            }
                            else
                            {
                                zCurrent = startElevation - burnInDepth;
                                zIncrement = (startElevation - endElevation) / lineLength;
                            }

                            IList<Coordinate> coordinatesWithZValues = new List<Coordinate>();

                            foreach (var coordinate in coords)
                            {
                                IPoint p = new Point(coordinate.X, coordinate.Y);
                                // The first vertex keeps the starting zCurrent. Each later vertex
                                // subtracts the drop times its distance from the previous vertex.
                                // When the segments add up to lineLength, the last vertex lands at
                                // the lower end minus burnInDepth: 11 - 0.01 * 200 = 9 in the
                                // example.
                                if (coordinatesWithZValues.Any())
                                    zCurrent =
                                        coordinatesWithZValues.Last().Z -
                                        zIncrement *
                                        GPSUtility.CalculateDistanceBetweenCoordinates(
                                            new Point(coordinatesWithZValues.Last()),
                                            p, dtm.Grid.GeographicCoordinates);

                                coordinatesWithZValues.Add(new CoordinateZ(p.X, p.Y, zCurrent));
                            }

                            // River points are added to the same list as the polygon band points,
                            // so both serve as known values in the fill below.
                            pointsToInterpolate = pointsToInterpolate.Union(
                                coordinatesWithZValues.Select(points => points.CoordinateValue)).ToList();
                        }
                    }
                }

                // With polygons, cells are interpolated from band and river points. Without
                // polygons, only the river points exist, and they are written straight into their
                // cells.
                if (gcPolygons != null)
                {
                    progress.Report(new Tuple<int, string>(70, "Interpolating..."));

                    switch (interpolationMethod)
                    {
                        case GridDataFactory.GridInterpolationMethods.InverseWeightedDistance:
                            GridDataFactory.FillGridDataByIWD(dtm, pointsToInterpolate, gcPolygons);
                            break;
                        case GridDataFactory.GridInterpolationMethods.Triangulation:
                            GridDataFactory.FillGridDataByTriangulation(dtm, pointsToInterpolate, fillValue,
                                dtm.Grid.MinGridSpacing, triangleFile, extrapolate, gcPolygons);
                            break;
                    }
                }
                else
                {
                    progress.Report(new Tuple<int, string>(80,
                        "Filling Grid Data with river points elevations..."));
                    // Each point sets the value of the cell containing it. When several points
                    // fall in one cell, the last one written wins.
                    foreach (Coordinate c in pointsToInterpolate)
                    {
                        GridPoint gp = dtm.Grid.GetGridPoint(c);
                        GridDataPoint gdp = dtm.GetGridDataPoint(gp);
                        dtm.Values[gdp.I, gdp.J] = c.Z;
                    }
                }

                // Reached only if no earlier step threw, so a failed call leaves the file at
                // finalGridDataPath untouched.
                dtm.SaveAs(finalGridDataPath);
            }
            catch (Exception e)
            {
                result = e.Message;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Builds a new GridData on newGrid, copies mapping from the original grid, then fills its
        /// values from source cell centres according to interpolationMethod. Codes 0 to 2 all use
        /// IWD, 3 uses triangulation, 4 throws and 5 uses nearest. Any other code returns the grid
        /// with mapping only.
        /// </summary>
        public static GridData ReinterpolateToNewGrid(GridData originalGridData, Grid newGrid, int interpolationMethod,
            IPolygon polygonAreaToRemove = null, IPolygon polygonAreaToKeep = null)
        {
            GridData newGridData = new GridData(newGrid);
            ApplyMappingToNewGridData(originalGridData, newGridData);

            double spacePercentage = 10; //percentage of coords outside new envelope that should be included
            // Copying keeps the grid's own envelope unchanged. ExpandBy widens each side by the
            // given distance, so a 1000-wide envelope grows by 100 per side, to 1200 in total.
            Envelope expandedEnvelope = newGridData.Grid.Envelope.Copy();
            expandedEnvelope.ExpandBy((spacePercentage / 100) * expandedEnvelope.Width,
                (spacePercentage / 100) * expandedEnvelope.Height);

            // Only mapped source cells with a polygon whose bounding box meets the widened
            // envelope are kept as interpolation sources.
            var gridPoints =
                originalGridData.MappedGridDataPoints.Where(
                    x => x.Polygon != null && expandedEnvelope.Intersects(x.Polygon.EnvelopeInternal))
                    .ToList();

            IList<Coordinate> points = new List<Coordinate>();
            // With neither polygon given, every selected cell is used. With both, the two filtered
            // sets are combined by Union, so a cell is used if it intersects the keep area or is
            // not wholly inside the remove area.
            if (polygonAreaToKeep == null && polygonAreaToRemove == null)
            {
                points = points.Union(gridPoints.Select(gdp => gdp.CenterPoint.Coordinate)).ToList();
            }
            else
            {
                if (polygonAreaToKeep != null)
                {
                    points = points.Union(gridPoints.Where(gdp =>
                        gdp.Polygon != null && polygonAreaToKeep.Intersects(gdp.Polygon))
                        .Select(gdp => gdp.CenterPoint.Coordinate)).ToList();
                }
                if (polygonAreaToRemove != null)
                {
                    points = points.Union(
                        gridPoints.Where(
                            gdp => gdp.Polygon != null && !polygonAreaToRemove.Contains(gdp.Polygon))
                            .Select(gdp => gdp.CenterPoint.Coordinate)).ToList();
                }
            }

            switch (interpolationMethod)
            {
                case 0:
                    GridDataFactory.FillGridDataByIWD(newGridData, points, null);
                    break;
                case 1:
                    GridDataFactory.FillGridDataByIWD(newGridData, points, null);
                    break;
                case 2:
                    GridDataFactory.FillGridDataByIWD(newGridData, points, null);
                    break;
                case 3:
                    GridDataFactory.FillGridDataByTriangulation(newGridData, points, -95, Double.NaN, null, true,
                        null);
                    break;
                case 4:
                    throw new NotImplementedException("Method RFD not implemented!");
                case 5:
                    GridDataFactory.FillGridDataByNearest(newGridData, points, null);
                    break;
            }

            return newGridData;
        }

        /// <summary>
        /// Selects source cell centres the same way as ReinterpolateToNewGrid, with no polygon
        /// filters, and passes them to the triangulation fill for undefined cells of newGridData.
        /// The mapping of newGridData is not changed here.
        /// </summary>
        public static void TriangulateUndefinedToNewGridData(GridData originalGridData, GridData newGridData)
        {
            double spacePercentage = 10; //percentage of coords outside new envelope that should be included
            Envelope expandedEnvelope = newGridData.Grid.Envelope.Copy();
            expandedEnvelope.ExpandBy((spacePercentage / 100) * expandedEnvelope.Width,
                (spacePercentage / 100) * expandedEnvelope.Height);

            IList<Coordinate> points =
                originalGridData.MappedGridDataPoints.Where(
                    x => x.Polygon != null && expandedEnvelope.Intersects(x.Polygon.EnvelopeInternal)).ToList()
                    .Select(gdp => gdp.CenterPoint.Coordinate)
                    .ToList();

            GridDataFactory.FillGridDataByTriangulationInUndefined(newGridData, points, -55, Double.NaN, null, false);
        }

        /// <summary>
        /// For each new cell, looks up the original cell that contains the new cell's centre and
        /// copies its mapping. New cells whose centre falls outside the original grid keep the
        /// mapping they had.
        /// </summary>
        public static void ApplyMappingToNewGridData(GridData originalGridData, GridData newGridData)
        {
            for (int i = 0; i < newGridData.Grid.IUB; i++)
            {
                for (int j = 0; j < newGridData.Grid.JUB; j++)
                {
                    GridPoint found = originalGridData.Grid.GetGridPoint(
                        newGridData.Grid.CenterPoint(i, j));
                    if (found != null)
                    {
                        newGridData.Mapping[i, j] = originalGridData.Mapping[found.I, found.J];
                    }
                }
            }
        }

        /// <summary>
        /// Same centre matching as the 2D overload, but copies every layer up to the original's
        /// KUB. This requires newGridData to have at least that many layers.
        /// </summary>
        public static void ApplyMappingToNewGridData(GridData3D originalGridData, GridData3D newGridData)
        {
            for (int i = 0; i < newGridData.Grid.IUB; i++)
            {
                for (int j = 0; j < newGridData.Grid.JUB; j++)
                {
                    GridPoint found = originalGridData.Grid.GetGridPoint(
                        newGridData.Grid.CenterPoint(i, j));
                    if (found != null)
                    {
                        for (int k = 0; k < originalGridData.KUB; k++)
                            newGridData.Mapping[i, j, k] = originalGridData.Mapping[found.I, found.J, k];
                    }
                }
            }
        }

        /// <summary>
        /// Like ApplyMappingToNewGridData, but also copies the value, so each new cell takes the
        /// mapping and value of the original cell under its centre. Cells outside the original grid
        /// keep both as they were.
        /// </summary>
        public static void ApplyMappingAndValuesToNewGridData(GridData originalGridData, GridData newGridData)
        {
            for (int i = 0; i < newGridData.Grid.IUB; i++)
            {
                for (int j = 0; j < newGridData.Grid.JUB; j++)
                {
                    GridPoint found = originalGridData.Grid.GetGridPoint(
                        newGridData.Grid.CenterPoint(i, j));
                    if (found != null)
                    {
                        newGridData.Mapping[i, j] = originalGridData.Mapping[found.I, found.J];
                        newGridData.Values[i, j] = originalGridData.Values[found.I, found.J];
                    }
                }
            }
        }
    }
}

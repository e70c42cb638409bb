/*
 * Derives and edits gridded surfaces held in GridData objects. One member raises an enclosed
 * depression in a terrain model. Others build cell slope from terrain, soil depth from slope, and
 * bottom or water-table surfaces as top minus depth, so the outputs chain from terrain to slope to
 * soil depth to bottom or water table. The per-cell builders loop over every (i, j) below IUB and
 * JUB and write RiverNodeElev into unmapped cells. Other members unmap cells covered by polygons,
 * cut polygons into strips, collect mapped neighbours, export cell centres to XYZ, reduce lists of
 * grids to minimum, percentage or flag grids, and burn river lines into a grid file.
 */
using Common.Logging;
using GeoAPI.Geometries;
using CSharpIDW;
using DotSpatial.Projections;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;

namespace CalviNor.Shared.Business
{
    public static partial class GridDataHandler
    {
        /// <summary>
        /// Fills a depression in place by raising each of its points. It first looks for the lowest
        /// cell bordering the depression, then lifts every depression point to a blend of that cell
        /// and the exit point, never by less than minSlope times its distance to the exit. If no
        /// bordering cell is found, it falls back to a fixed ramp up from the exit.
        /// </summary>
        public static void RaiseDepression(GridData dtm, DTMDepression dep, double minSlope)
        {
            //Identify the point with lower value around the depression ignore the depression points
            GridDataPoint minPoint = null;
            // Scans the 8-neighbourhood of every depression point, including the point itself, for
            // the lowest outside cell. Cells already in the depression and the exit point are
            // skipped. The neighbours' Mapping flags are not checked here.
            foreach (GridDataPoint point in dep.GetDepressionPoints())
            {
                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        if (GridPointInGrid(dtm.Grid, new GridPoint(dtm.Grid, point.I + i, point.J + j)))
                        {
                            GridDataPoint surroundingPoint = dtm.GetGridDataPoint(point.I + i, point.J + j);
                            // GetDepressionPoints is called again for every neighbour test, so
                            // membership depends on Contains and Equals as GridDataPoint defines
                            // them.
                            if (!dep.GetDepressionPoints().Contains(surroundingPoint) && !dep.ExitPoint.Equals(surroundingPoint))
                            {
                                if (minPoint == null || surroundingPoint.Value < minPoint.Value)
                                {
                                    minPoint = surroundingPoint;
                                }
                            }
                        }
                    }
                }
            }

            //Rasie the depression
            if (minPoint != null)
            {
                // Both reference elevations are read once before the loop, so every depression
                // point is blended against the same two values while dtm.Values is being
                // rewritten.
                double valueOfExit = dep.ExitPoint.Value;
                double valueOfMin = minPoint.Value;

                foreach (GridDataPoint point in dep.GetDepressionPoints())
                {
                    double distanceToExit;
                    double distanceToMin;

                    // Geographic grids measure distance with the GPS helper, and other grids use
                    // the planar distance between cell centres.
                    if (dtm.Grid.GeographicCoordinates)
                    {
                        distanceToExit = GPSUtility.CalculateDistanceBetweenGPSCoordinates(dtm.Grid.GetCenter(point.I, point.J), dtm.Grid.GetCenter(dep.ExitPoint.I, dep.ExitPoint.J));
                        distanceToMin = GPSUtility.CalculateDistanceBetweenGPSCoordinates(dtm.Grid.GetCenter(point.I, point.J), dtm.Grid.GetCenter(minPoint.I, minPoint.J));                        
                    }
                    else
                    {
                        distanceToExit = dtm.Grid.GetCenter(point.I, point.J).Distance(dtm.Grid.GetCenter(dep.ExitPoint.I, dep.ExitPoint.J));
                        distanceToMin = dtm.Grid.GetCenter(point.I, point.J).Distance(dtm.Grid.GetCenter(minPoint.I, minPoint.J));                        
                    }

                    //Mass conservation approach
                    double slopeMassConservation = minSlope * distanceToExit;
                    // Inverse-distance blend of the two references: the exit value is weighted by
                    // the distance to the min point and the other way round, so points near the
                    // exit end up near the exit value. For example, with exit 10, min 12,
                    // distanceToExit 1 and distanceToMin 3, the target is (1*12 + 3*10)/4 = 10.5.
                    // A point at 9 would then need 1.5.
                    double slopeFillUpToMinPurePointConservation = ((distanceToExit * valueOfMin + distanceToMin * valueOfExit) /
                        (distanceToExit + distanceToMin)) - dtm.Values[point.I, point.J];
                    // The larger of the two lifts wins, so every point rises by at least minSlope
                    // times its distance to the exit, even when it already sits above the blended
                    // target.
                    double upValue = Math.Max(slopeMassConservation, slopeFillUpToMinPurePointConservation);
                    dtm.Values[point.I, point.J] = dtm.Values[point.I, point.J] + upValue;
                }
            }
            else
            {
                //Manual breaking
                if (Debugger.IsAttached)
                {
                    // Halts an attached debugger when no outside neighbour was found. Execution
                    // then continues with the ramp below.
                    Debugger.Break();
                }

                //Simple approach just apply a minSlope upwards acording to distance from exit point
                double valueOfExit = dep.ExitPoint.Value;
                // Overwrites each point with the exit value plus 0.01 per unit of planar centre
                // distance, whatever the grid's coordinate type and the minSlope argument.
                foreach (GridDataPoint point in dep.GetDepressionPoints())
                {
                    double distanceToExit = dtm.Grid.GetCenter(point.I, point.J).Distance(dtm.Grid.GetCenter(dep.ExitPoint.I, dep.ExitPoint.J));
                    dtm.Values[point.I, point.J] = valueOfExit + .01 * distanceToExit;
                }
            }
        }

        /// <summary>
        /// True for cells in the first or last row or column, taking IUB and JUB as exclusive
        /// bounds, as the loops in this class do.
        /// </summary>
        public static bool GridPointOnBoundary(Domain.Grid grid, Domain.GridPoint gp)
        {
            if (gp.I == 0 || gp.J == 0 || gp.I == grid.IUB - 1 || gp.J == grid.JUB - 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Thin wrapper so callers in this class can test indices against the grid before indexing
        /// Values or Mapping.
        /// </summary>
        public static bool GridPointInGrid(Domain.Grid grid, Domain.GridPoint gp)
        {
            return Grid.GridPointInGrid(grid, gp);
        }

        /// <summary>
        /// Builds a grid of the mean absolute slope from each mapped cell to its mapped
        /// 8-neighbours, taken as elevation difference over centre distance.
        /// </summary>
        public static GridData BuildCellSlopeFromDTM(GridData DTM)
        {
            // Starts from a copy of DTM so the result has DTM's grid. Only Values are written
            // below, and Mapping is whatever the copy carries.
            GridData cellSlope = GridDataFactory.CopyGridData(DTM);

            for (int i = 0; i < cellSlope.Grid.IUB; i++)
            {
                for (int j = 0; j < cellSlope.Grid.JUB; j++)
                {
                    // Mapping is read from DTM, not from the copy, both for the cell and for its
                    // neighbours.
                    if (DTM.Mapping[i, j])
                    {
                        double slopeSum = 0;
                        double cellCount = 0;
                        for (int k = -1; k <= 1; k++)
                        {
                            for (int l = -1; l <= 1; l++)
                            {
                                if ((k != 0 || l != 0) && GridPointInGrid(DTM.Grid, new Domain.GridPoint(DTM.Grid, i + k, j + l)))
                                {
                                    if (DTM.Mapping[i + k, j + l])
                                    {
                                        double cellDistance;

                                        // Coord_tip 1 or 4 selects the GPS distance helper, and
                                        // any other value uses planar distance.
                                        if (DTM.Grid.Coord_tip == 1 || DTM.Grid.Coord_tip == 4)
                                        {
                                            cellDistance =
                                                GPSUtility.CalculateDistanceBetweenGPSCoordinates(
                                                    DTM.Grid.GetCenter(i + k, j + l), DTM.Grid.GetCenter(i, j));
                                        }
                                        else
                                        {
                                            cellDistance = DTM.Grid.GetCenter(i + k, j + l)
                                                .Distance(DTM.Grid.GetCenter(i, j));
                                        }

                                        // Each neighbour adds |dz| / distance. For example, a cell
                                        // at 100 with one neighbour at 103 ten units away and one
                                        // diagonal neighbour at 100 gives (0.3 + 0) / 2 = 0.15.
                                        slopeSum +=
                                            Math.Abs(DTM.Values[i + k, j + l] - DTM.Values[i, j]) / cellDistance;
                                        cellCount++;
                                    }
                                }
                            }
                        }
                        // When no neighbour is mapped, cellCount is 0 and the result is
                        // NaN, or NaN from 0/0.
                        cellSlope.Values[i, j] = slopeSum / cellCount;

                    }
                    else
                    {
                        // Unmapped cells get the shared fill value so later builders can tell them
                        // apart.
                        cellSlope.Values[i, j] = RiverNodeElev;
                    }
                }
            }

            return cellSlope;
        }

        /// <summary>
        /// Maps slope to soil depth on a straight line from maxDepth at zero slope down to minDepth
        /// at maxSlope, rounded to two decimals. Cells at or above maxSlope are clamped to
        /// minDepth.
        /// </summary>
        public static GridData BuildSoilDepthFromSlope(GridData cellSlope, double minDepth, double maxDepth, double maxSlope)
        {
            GridData soilDepth = new GridData(cellSlope.Grid);

            for (int i = 0; i < cellSlope.Grid.IUB; i++)
            {
                for (int j = 0; j < cellSlope.Grid.JUB; j++)
                {
                    //Update mapping
                    soilDepth.Mapping[i, j] = cellSlope.Mapping[i, j];

                    if (soilDepth.Mapping[i, j])
                    {
                        // A NaN slope, from a cell with no mapped neighbour, fails this test and
                        // gets minDepth. The same happens to every cell when maxSlope is 0,
                        // because slopes are never negative.
                        if (cellSlope.Values[i, j] < maxSlope)
                        {
                            // For example, minDepth 0.5, maxDepth 2 and maxSlope 0.4 with a slope
                            // of 0.2 give 2 - 0.5 * 1.5 = 1.25.
                            soilDepth.Values[i, j] =
                                Math.Round(
                                    maxDepth -
                                    (cellSlope.Values[i, j] / maxSlope) * (maxDepth - minDepth), 2);
                        }
                        else
                        {
                            soilDepth.Values[i, j] = minDepth;
                        }
                    }
                    else
                    {
                        soilDepth.Values[i, j] = RiverNodeElev;
                    }
                }
            }

            return soilDepth;
        }

        /// <summary>
        /// Bottom surface as terrain minus soil depth. soilDepth is indexed with dtm's bounds, so
        /// both grids must be at least that large.
        /// </summary>
        public static GridData BuildBottomFromTopAndDepth(GridData dtm, GridData soilDepth)
        {
            GridData bottom = new GridData(dtm.Grid);

            for (int i = 0; i < dtm.Grid.IUB; i++)
            {
                for (int j = 0; j < dtm.Grid.JUB; j++)
                {
                    //Update mapping
                    bottom.Mapping[i, j] = dtm.Mapping[i, j];
                    if (bottom.Mapping[i, j])
                    {
                        // Mapping comes from dtm only, so a mapped terrain cell is subtracted even
                        // if soilDepth holds its fill value there.
                        bottom.Values[i, j] = (dtm.Values[i, j] - soilDepth.Values[i, j]);
                    }
                    else
                    {
                        bottom.Values[i, j] = GridDataHandler.RiverNodeElev;
                    }
                }
            }

            return bottom;
        }

        /// <summary>
        /// Returns a new grid on gd's grid with the same mapping, holding value in every mapped
        /// cell.
        /// </summary>
        public static GridData BuildConstantValue(GridData gd, double value)
        {
            GridData newGridData = new GridData(gd.Grid);

            for (int i = 0; i < gd.Grid.IUB; i++)
            {
                for (int j = 0; j < gd.Grid.JUB; j++)
                {
                    //Update mapping
                    newGridData.Mapping[i, j] = gd.Mapping[i, j];
                    if (newGridData.Mapping[i, j])
                    {
                        newGridData.Values[i, j] = value;
                    }
                    else
                    {
                        newGridData.Values[i, j] = RiverNodeElev;
                    }
                }
            }

            return newGridData;
        }

        /// <summary>
        /// Copies Mapping and Values over origen's index range into an existing grid. destination
        /// must be at least that large, and any cells beyond that range are left as they were.
        /// </summary>
        public static void CopyGridDataValues(GridData origen, GridData destination)
        {
            for (int i = 0; i < origen.Grid.IUB; i++)
            {
                for (int j = 0; j < origen.Grid.JUB; j++)
                {
                    destination.Mapping[i, j] = origen.Mapping[i, j];
                    destination.Values[i, j] = origen.Values[i, j];
                }
            }
        }

        /// <summary>
        /// Water table as terrain minus coef times soil depth. coef 0 puts it at the surface and
        /// coef 1 at the bottom. For example, terrain 100, depth 2 and coef 0.5 give 99.
        /// </summary>
        public static GridData BuildInitialWaterTableFromTopAndDepth(GridData dtm, GridData soilDepth, double coef)
        {
            GridData waterTable = new GridData(dtm.Grid);

            for (int i = 0; i < dtm.Grid.IUB; i++)
            {
                for (int j = 0; j < dtm.Grid.JUB; j++)
                {
                    //Update mapping
                    waterTable.Mapping[i, j] = dtm.Mapping[i, j];
                    if (waterTable.Mapping[i, j])
                    {
                        waterTable.Values[i, j] = (dtm.Values[i, j] - soilDepth.Values[i, j] * coef);
                    }
                    else
                    {
                        waterTable.Values[i, j] = GridDataHandler.RiverNodeElev;
                    }
                }
            }

            return waterTable;
        }

        /// <summary>
        /// Unmaps every mapped cell lying inside, or mostly covered by, any of the given geometries
        /// and writes fillValue into it. Geometries are processed one after another, and each later
        /// one only tests the cells that are still mapped.
        /// </summary>
        public static void SetNonComputePoints(GridData gd, IGeometryCollection nonComputePolygons, double fillValue)
        {
            for (int geometryIndex = 0; geometryIndex < nonComputePolygons.NumGeometries; geometryIndex++)
            {
                IGeometry nonComputeGeometry = nonComputePolygons.GetGeometryN(geometryIndex);
                // Null and empty members are skipped without being tested.
                if (nonComputeGeometry != null && !nonComputeGeometry.IsEmpty)
                {
                    try
                    {
                        // Runs in parallel over columns. Each iteration writes only cells in its
                        // own column j, so no two iterations touch the same cell.
                        Parallel.For(0, gd.Grid.JUB, j =>
                            {
                                for (int i = 0; i < gd.Grid.IUB; i++)
                                {
                                    //but only if actual point is inside compute mapping and actual non compute polygon contains this point
                                    if (gd.Mapping[i, j])
                                    {
                                        IPolygon gridPointPolygon = gd.Grid.GetPolygon(i, j);
                                        
                                        // Contains is tried first, so fully covered cells never
                                        // pay for Intersection. A cell that straddles an edge is
                                        // unmapped only if more than a quarter of its area is
                                        // inside: for a cell of area 100, more than 25 must
                                        // overlap.
                                        if (gridPointPolygon != null && //if it is a river point?
                                            (nonComputeGeometry.Contains(gridPointPolygon))) //if grid point inside polygon
                                        {
                                            gd.Mapping[i, j] = false;
                                            gd.Values[i, j] = fillValue;
                                        }
                                        else if (gridPointPolygon != null && //if it is a river point?
                                            (nonComputeGeometry.Intersects(gridPointPolygon))
                                            && (nonComputeGeometry.Intersection(gridPointPolygon).Area > (gridPointPolygon.Area / 4))
                                            ) //if intersection of grid point and polygon is greater than 1/4 of grid point area
                                        {
                                            gd.Mapping[i, j] = false;
                                            gd.Values[i, j] = fillValue;
                                        }
                                    }
                                }
                            });

                    }
                    catch (Exception err)
                    {
                        // An exception in any cell ends that geometry's parallel loop. Cells
                        // already changed keep their changes, and the outer loop moves on to the
                        // next geometry.
                        LogManager.GetLogger(typeof(GridDataHandler)).Error("Error intersecting non compute polygon with grid.", err);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively walks a multipolygon, splits each polygon member into strips and unions them
        /// into multiPolygon. A null accumulator is seeded by the first polygon, and members of any
        /// other geometry type are ignored.
        /// </summary>
        private static void GetMultiPolygon(IMultiPolygon geometry, ref IMultiPolygon multiPolygon)
        {
            foreach (var mp in geometry.Geometries)
            {
                if (mp is IPolygon)
                {
                    if (multiPolygon == null)
                    {
                        multiPolygon = GetSplittedPolygons(mp as IPolygon);
                    }
                    else
                    {
                        multiPolygon = multiPolygon.Union(GetSplittedPolygons(mp as IPolygon)) as IMultiPolygon; //Poligon
                    }

                }
                else if (mp is IMultiPolygon) //MultiPolygon
                {
                    GetMultiPolygon(mp as IMultiPolygon, ref multiPolygon);
                }
            }
        }

        /// <summary>
        /// Cuts a polygon into parallel strips across its longer envelope side by subtracting thin
        /// cut lines. For example, a 200 by 50 envelope gets step 2 and cuts at MinX+2, MinX+4 and
        /// so on up to MaxX-2, about 99 cuts giving about 100 strips.
        /// </summary>
        public static IMultiPolygon GetSplittedPolygons(IPolygon polygon)
        {
            IList<IPolygon> diffPolys = new List<IPolygon>();
            // Ties, where the envelope is square, take the second branch and cut with horizontal
            // lines.
            if (polygon.EnvelopeInternal.MaxX - polygon.EnvelopeInternal.MinX >
                polygon.EnvelopeInternal.MaxY - polygon.EnvelopeInternal.MinY)
            {
                //Split horizontally
                var step = (polygon.EnvelopeInternal.MaxX - polygon.EnvelopeInternal.MinX) / 100;
                // The bound stops one step short of the edge so no cut sits on the envelope
                // boundary. Accumulated floating error in x can drop the last cut.
                for (double x = polygon.EnvelopeInternal.MinX + step; x <= polygon.EnvelopeInternal.MaxX - step; x += step)
                {
                    ILineString verticalLine =
                        new LineString(new[]
                            {
                                new Coordinate(x, polygon.EnvelopeInternal.MinY),
                                new Coordinate(x,
                                    polygon.EnvelopeInternal.MaxY)
                            });
                    // Buffering by 1E-9 turns each line into a sliver polygon that Difference can
                    // remove from the area.
                    diffPolys.Add(verticalLine.Buffer(1E-9) as IPolygon);
                }
            }
            else
            {
                //Split vertically
                var step = (polygon.EnvelopeInternal.MaxY - polygon.EnvelopeInternal.MinY) / 100;
                for (double y = polygon.EnvelopeInternal.MinY + step; y <= polygon.EnvelopeInternal.MaxY - step; y += step)
                {
                    ILineString horizontalLine =
                        new LineString(new[]
                            {
                                new Coordinate(polygon.EnvelopeInternal.MinX, y),
                                new Coordinate(
                                    polygon.EnvelopeInternal.MaxX, y)
                            });
                    diffPolys.Add(horizontalLine.Buffer(1E-9) as IPolygon);
                }
            }

            IMultiPolygon dividedMultiPolygon = new MultiPolygon(diffPolys.ToArray());
            // The result is cast with as, so anything other than a multipolygon comes back null.
            return polygon.Difference(dividedMultiPolygon) as IMultiPolygon;
        }

        /// <summary>
        /// Returns the mapped cells in the 8-neighbourhood of (i, j), excluding the cell itself and
        /// anything outside the grid, in row-major order from (i-1, j-1). The list is empty when
        /// none qualify.
        /// </summary>
        public static IList<GridDataPoint> GetSurroundingPoint(Domain.GridData dtm, int i, int j)
        {
            IList<GridDataPoint> surroundingPoints = new List<GridDataPoint>();
            for (int iNeigh = -1; iNeigh <= 1; iNeigh++)
            {
                for (int jNeigh = -1; jNeigh <= 1; jNeigh++)
                {
                    if ((iNeigh != 0 || jNeigh != 0) && GridPointInGrid(dtm.Grid, new Domain.GridPoint(dtm.Grid, i + iNeigh, j + jNeigh)))
                    {
                        if (dtm.Mapping[i + iNeigh, j + jNeigh])
                        {
                            surroundingPoints.Add(dtm.GetGridDataPoint(i + iNeigh, j + jNeigh));
                        }
                    }
                }
            }
            return surroundingPoints;
        }

        /// <summary>
        /// Loads the grid file, then delegates to the overload that writes it out.
        /// </summary>
        public static void ExportGridDataToXYZ(string gridDataFile, string xyzFile)
        {
            ExportGridDataToXYZ(new GridData(gridDataFile), xyzFile);
        }

        public static void ExportGridDataToXYZ(GridData gridData, string xyzFile)
        {
            // Exports only the centre points of defined cells, tagged with the grid's projection
            // string so the XYZ file keeps its coordinate system.
            XYZPoints xyzPoints =
                new XYZPoints(gridData.DefinedGridDataPoints.Select(gdp => gdp.CenterPoint).ToArray())
                    {
                        ProjProjectionString = gridData.Grid.ProjProjectionString
                    };
            xyzPoints.SaveAs(xyzFile);
        }

        /// <summary>
        /// Per-cell minimum positive value across a list of grids, where values at or below 1e-10
        /// count as no value. The list must not be empty, and mapping comes from the first grid
        /// through the base matrix.
        /// </summary>
        public static GridData MinimumValuesFromList(IList<GridData> gridDatas)
        {
            GridData minMinmumValues = GridDataFactory.CreateBaseMatrix(gridDatas[0], RiverNodeElev, 0);

            foreach (var arrivalTime in gridDatas)
            {
                Parallel.For(0, minMinmumValues.Grid.IUB, i =>
                {
                    for (int j = 0; j < minMinmumValues.Grid.JUB; j++)
                    {
                        // Only the base matrix's mapping is checked. Each input grid contributes
                        // just its values and must be at least as large.
                        if (minMinmumValues.Mapping[i, j] && arrivalTime.Values[i, j] > 0.0000000001)
                        {
                            // A base cell still at or below the threshold takes the first positive
                            // value outright, and later ones keep the minimum. Starting from 0,
                            // values 0, 5 and 3 give 5 and then 3.
                            if (minMinmumValues.Values[i, j] > 0.0000000001)
                            {
                                minMinmumValues.Values[i, j] = Math.Min(minMinmumValues.Values[i, j], arrivalTime.Values[i, j]);
                            }
                            else
                            {
                                minMinmumValues.Values[i, j] = arrivalTime.Values[i, j];
                            }
                        }
                    }
                });
            }

            return minMinmumValues;
        }

        public static GridData ProbabilityFromList(IList<GridData> gridDatas)
        {
            // Percentage of grids in the list whose value in a cell is above 1e-10, computed per
            // mapped cell of the first grid's base matrix. The list must not be empty.
            GridData countValues = GridDataFactory.CreateBaseMatrix(gridDatas[0], RiverNodeElev, 0);

            foreach (var arrivialTime in gridDatas)
            {
                Parallel.For(0, countValues.Grid.IUB, i =>
                {
                    for (int j = 0; j < countValues.Grid.JUB; j++)
                    {
                        if (countValues.Mapping[i, j] && arrivialTime.Values[i, j] > 0.0000000001)
                        {
                            // Each parallel iteration owns one row i, so the increments on a cell
                            // never race.
                            countValues.Values[i, j]++;
                        }
                    }
                });
            }
            Parallel.For(0, countValues.Grid.IUB, i =>
                {
                    for (int j = 0; j < countValues.Grid.JUB; j++)
                    {
                        if (countValues.Mapping[i, j])
                        {
                            // Converts the count to a percentage once all grids have been counted.
                            // For example, 3 positive grids out of 4 give 3 / 4 * 100 = 75.
                            countValues.Values[i, j] = countValues.Values[i, j] / gridDatas.Count * 100;
                        }
                    }
                });

            return countValues;
        }

        /// <summary>
        /// Writes 1 into mapped cells whose value is strictly positive. Zero and negative cells
        /// keep the base matrix value.
        /// </summary>
        public static GridData FlagForValuesDifferentZero(GridData gridData)
        {
            GridData flagged = GridDataFactory.CreateBaseMatrix(gridData, RiverNodeElev, 0);

            Parallel.For(0, gridData.Grid.IUB, i =>
            {
                for (int j = 0; j < gridData.Grid.JUB; j++)
                {
                    if (gridData.Mapping[i, j] && gridData.Values[i, j] > 0)
                    {
                        flagged.Values[i, j] = 1;
                    }
                }
            });

            return flagged;
        }


        /// <summary>
        /// Burns river lines from an XML file into a grid and saves the result under a new path.
        /// For each river it builds a descending chain of bed elevations along the line, then
        /// writes interpolated elevations into undefined cells that the line crosses.
        /// </summary>
        public static void RiverBurnIn_v2(string xmlLinesFilePath, string originalGridDataPath, string finalGridDataPath, double bufferDistance, double burnInDepth, double sideSlope)
        {
            NamedGeometryCollection rivers = NamedGeometryCollection.Load(xmlLinesFilePath); //Rivers must be oriented from start to end
            GridData baseGridData = new GridData(originalGridDataPath);

            IList<IPoint> intersectionPoints = new List<IPoint>(); //Points with elevation to later deepen the river

            foreach (NamedGeometry ng in rivers.NamedGeometries)
            {
                // Burn points are rebuilt for each river, so every river is interpolated only from
                // its own vertices.
                intersectionPoints.Clear();
                int i = 0;
                IPoint start = new NetTopologySuite.Geometries.Point(ng.Geometry.Coordinates[0].X,
                    ng.Geometry.Coordinates[0].Y);
                IPoint end = new NetTopologySuite.Geometries.Point(
                    ng.Geometry.Coordinates[ng.Geometry.Coordinates.Count() - 1].X,
                    ng.Geometry.Coordinates[ng.Geometry.Coordinates.Count() - 1].Y);

                var coords = ng.Geometry.Coordinates;

                //Check for river direction if not reversed
                var avgElevStart =
                    baseGridData.DefinedGridDataPoints.Where(
                        gdp => GPSUtility.CalculateDistanceBetweenGPSCoordinates(start, gdp.CenterPoint) < bufferDistance).Select(gdp => gdp.Value).DefaultIfEmpty(double.NaN).Average();

                var avgElevEnd =
                    baseGridData.DefinedGridDataPoints.Where(
                        gdp => GPSUtility.CalculateDistanceBetweenGPSCoordinates(end, gdp.CenterPoint) < bufferDistance).Select(gdp => gdp.Value).DefaultIfEmpty(double.NaN).Average();

                // When the start is lower than the end, the line is walked in reverse so that
                // burning proceeds downhill. If no cells are within bufferDistance of an end, its
                // average is NaN and the line keeps its given direction.
                if (avgElevStart < avgElevEnd)
                {
                    coords = coords.Reverse().ToArray();
                }

                foreach (var coordinate in coords)
                {
                    // Progress output counts vertices of the line as loaded, whatever the walking
                    // direction.
                    Console.WriteLine(ng.Name + ": " + i + " of " + ng.Geometry.Coordinates.Count());
                    IPoint p = new NetTopologySuite.Geometries.Point(coordinate.X,
                        coordinate.Y);

                    // Finds the defined cells within bufferDistance of the vertex, by GPS
                    // distance, and sorts them lowest first, so the first one sets the bed.
                    var points =
                        baseGridData.DefinedGridDataPoints.Where(
                            gdp => GPSUtility.CalculateDistanceBetweenGPSCoordinates(p, gdp.CenterPoint) < bufferDistance).OrderBy(gdp => gdp.Value)
                            .ToList();

                    // Vertices with no defined cell nearby add no burn point and are skipped.
                    if (points.Count() > 0)
                    {
                        //Lower the minimum elevation by the burn-in depth
                        var burnPoint = points.First().Value - burnInDepth;

                        if (intersectionPoints.Count() > 0)
                        {
                            // The bed is kept at least sideSlope times the distance below the
                            // previous burn point, so it never rises downstream.
                            burnPoint = Math.Min(burnPoint,
                                intersectionPoints.Last().Z - sideSlope *
                                                    GPSUtility.CalculateDistanceBetweenGPSCoordinates(intersectionPoints.Last(), p));
                        }
                  
                        // The bed elevation is stored as the point's Z so the interpolation below
                        // can read it. Points are kept in walking order.
                        intersectionPoints.Add(new NetTopologySuite.Geometries.Point(p.X, p.Y, burnPoint));
                    }

                    i++;
                }

                // Targets undefined cells whose polygon the river crosses. The list is built
                // before the loop writes Mapping, so the set of cells being updated is fixed up
                // front.
                foreach (GridDataPoint intersectionPoint in
                        baseGridData.UndefinedGridDataPoints.Where(
                            gdp => gdp.Polygon != null && ng.Geometry.Intersects(gdp.Polygon)).ToList())
                {
                    // Sorts the river's burn points by planar distance to the cell centre, nearest
                    // first.
                    var calculationPoints =
                        intersectionPoints.OrderBy(p => p.Distance(intersectionPoint.CenterPoint)).ToList();

                    //Calculate distances
                    double distanceFirst = intersectionPoint.CenterPoint.Distance(calculationPoints[0]);
                    // At least two burn points are needed, or indexing [1] throws.
                    double distanceSecond = intersectionPoint.CenterPoint.Distance(calculationPoints[1]);

                    //Apply inverse distance weightings - > Not exact but ok for these scenarios 
                    baseGridData.Values[intersectionPoint.I, intersectionPoint.J] =
                        (calculationPoints[0].Z * distanceSecond + calculationPoints[1].Z * distanceFirst) /
                        (distanceFirst + distanceSecond);

                    // Each interpolated value is two-point inverse-distance weighting, so the
                    // nearer point weighs more. For example, Z 40 at distance 1 and Z 42 at
                    // distance 3 give (40*3 + 42*1) / 4 = 40.5. The cell is then marked as
                    // defined.
                    baseGridData.Mapping[intersectionPoint.I, intersectionPoint.J] = true;
                }
            }

            // The grid is written only after every river has been processed.
            baseGridData.SaveAs(finalGridDataPath);
        }
    }
}

/*
 * Builds grid layers for urban drainage work on a DTM grid: per-cell areas from corner
 * coordinates, street inlet grids from street lines or points, impermeable fraction and building
 * height grids from building polygons and buffered streets, and quad trees over cell envelopes.
 * The inlet and impermeable methods follow one path: read each shapefile, reproject features into
 * the DTM projection when both projections are known and differ, map the features onto cells, then
 * write the grids with SaveAs. The mapped-cell quad tree numbers its items by their position in
 * MappedGridDataPoints, and the impermeable-fraction code relies on that to turn search hits back
 * into cells. Each long method reports a percent and a message through the optional progress
 * object.
 */
namespace CalviNor.Shared.Business
{
    using CalviNor.Shared.Domain;
    using DotSpatial.Projections;
    using GeoAPI.Geometries;
    using NetTopologySuite.Densify;
    using NetTopologySuite.Geometries;
    using NetTopologySuite.Simplify;
    using SharpMap.Data;
    using SharpMap.Data.Providers;
    using SharpMap.Utilities.SpatialIndexing;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public static partial class GridDataHandler
    {
        /// <summary>
        /// This method calculates a cell area.
        /// Official MOHID website:
        /// http://www.mohid.com/www/public/index.php?option=com_docman&task=doc_download&gid=49&Itemid=34
        /// MOHID source-code:
        /// subroutine Modify_Cell_Middle_Area (on file ModifyField)
        /// and subroutine Compute_Cell_Middle_Area (on file Geometry)
        /// </summary>
        public static GridData GetCellAreaMOHID(GridData bathymetry)
        {
            // Result grid shaped like the bathymetry. Cells skipped below keep whatever value the
            // factory call gave them.
            GridData cellMiddleArea = GridDataFactory.CreateBaseMatrix(bathymetry, 0, RiverNodeElev);
            // Side lengths are kept per corner row and column (one more than the cells); 0 means
            // not computed yet.
            GridData distanceX = new GridData { Values = new double[bathymetry.Grid.IUB + 1, bathymetry.Grid.JUB + 1] };
            GridData distanceY = new GridData { Values = new double[bathymetry.Grid.IUB + 1, bathymetry.Grid.JUB + 1] };
            // Cells run from 0 to IUB-1 and 0 to JUB-1, but the loop reads corners up to index IUB
            // and JUB. ConnectionX and ConnectionY must therefore hold at least IUB+1 by JUB+1
            // corners.
            for (int i = 0; i < bathymetry.Grid.IUB; i++)
            {
                for (int j = 0; j < bathymetry.Grid.JUB; j++)
                {
                    // Unmapped cells get no area and compute none of their edges, so a mapped
                    // neighbour computes a shared edge itself.
                    if (!bathymetry.Mapping[i, j])
                    {
                        continue;
                    }

                    // calculates distances
                    if (distanceX.Values[i, j] <= 0)
                    {
                        // distanceX[i, j] is the straight length of the edge from corner (i, j) to
                        // corner (i, j+1). The test for values of 0 or less lets neighbouring
                        // cells reuse an edge they share. A zero-length edge is simply computed
                        // again.
                        distanceX.Values[i, j] = Math.Sqrt(Math.Pow(bathymetry.Grid.ConnectionX[i, j + 1] - bathymetry.Grid.ConnectionX[i, j], 2) + Math.Pow(bathymetry.Grid.ConnectionY[i, j + 1] - bathymetry.Grid.ConnectionY[i, j], 2));
                    }

                    // This is the opposite X edge on corner row i+1. Cell (i+1, j) later finds it
                    // already set and uses it as its own first X edge.
                    if (distanceX.Values[i + 1, j] <= 0)
                    {
                        distanceX.Values[i + 1, j] = Math.Sqrt(Math.Pow(bathymetry.Grid.ConnectionX[i + 1, j + 1] - bathymetry.Grid.ConnectionX[i + 1, j], 2) + Math.Pow(bathymetry.Grid.ConnectionY[i + 1, j + 1] - bathymetry.Grid.ConnectionY[i + 1, j], 2));
                    }

                    // distanceY[i, j] is the edge from corner (i, j) to corner (i+1, j), along the
                    // other grid direction.
                    if (distanceY.Values[i, j] <= 0)
                    {
                        distanceY.Values[i, j] = Math.Sqrt(Math.Pow(bathymetry.Grid.ConnectionX[i + 1, j] - bathymetry.Grid.ConnectionX[i, j], 2) + Math.Pow(bathymetry.Grid.ConnectionY[i + 1, j] - bathymetry.Grid.ConnectionY[i, j], 2));
                    }

                    // This is the opposite Y edge on corner column j+1, which cell (i, j+1)
                    // reuses.
                    if (distanceY.Values[i, j + 1] <= 0)
                    {
                        distanceY.Values[i, j + 1] = Math.Sqrt(Math.Pow(bathymetry.Grid.ConnectionX[i + 1, j + 1] - bathymetry.Grid.ConnectionX[i, j + 1], 2) + Math.Pow(bathymetry.Grid.ConnectionY[i + 1, j + 1] - bathymetry.Grid.ConnectionY[i, j + 1], 2));
                    }

                    // Calculates the area of the quadrilateral divided in 4 triangles half on X, half on Y. But I cannot find a geometrical explanation for this. 
                    // The following screenshot demonstrates, if we leave aside the half factor, that why we are averaging the distances on X and on Y, 
                    // because it works, not because it makes sense. In this case it exactly the triangle area, which is wrong, but if the MOHID foundation developers 
                    // implemented it that way, with half factor and averaging top with down, south with north, then it must work well. 
                    // Are they a rectangle with an equal center concurrent diagonals?
                    //          A +---------------+ B
                    //           /\              /
                    //          /  \     II     /
                    //         /    \          /
                    //        /  I   \        /
                    //       /        \      /
                    //      /          \    /
                    //     /      III   \  /
                    //    /              \/
                    //  D +---------------+ C

                    double xMainDistance = (distanceX.Values[i, j] + distanceX.Values[i + 1, j]) / 2;
                    double yMainDistance = (distanceY.Values[i, j] + distanceY.Values[i, j + 1]) / 2;

                    // Area is the mean of the two X edges times the mean of the two Y edges. For
                    // example, X edges of 8 and 12 average to 10 and Y edges of 4 and 6 average to
                    // 5, giving 50. A 10 by 5 rectangle gives exactly 50.
                    cellMiddleArea.Values[i, j] = xMainDistance * yMainDistance;
                }
            }

            return cellMiddleArea;
        }

        /// <summary>
        /// Turns street lines into an inlet grid. Each line is simplified and densified, and every
        /// resulting vertex adds averageLength to the lowest mapped cell around the cell it falls
        /// in, so longer streets give a cell more inlet value. Depression cells without a nearby
        /// inlet can optionally get one as well.
        /// </summary>
        public static void CreateStreetInletsFileFromLines(GridData dtm, string outputFile, IList<string> streetInputFiles, double spacingInMeters, double averageLength, bool placeInDepressions, GridData buildings, IProgress<Tuple<int, string>> progress)
        {
            progress?.Report(new Tuple<int, string>(0, "Starting Task..."));

            ProjectionInfo dtmProjection = null;
            // The DTM projection is parsed only from a non-empty string. Without it, no shapefile
            // is reprojected and features are used in their own coordinates.
            if (!string.IsNullOrEmpty(dtm.Grid.ProjProjectionString))
            {
                dtmProjection = ProjectionInfo.FromProj4String(dtm.Grid.ProjProjectionString);
            }

            progress?.Report(new Tuple<int, string>(5, "Creating Matrix..."));

            // Inlet values start from the factory's base value and are built up by adding to
            // cells.
            GridData streetInlets = GridDataFactory.CreateBaseMatrix(dtm, RiverNodeElev, 0);

            progress?.Report(new Tuple<int, string>(10, "Creating Surface Elevation..."));
            // Without buildings, elevation is the DTM object itself and is only read. With
            // buildings, a separate grid is built so the DTM stays unchanged.
            var elevation = buildings == null
                ? dtm
                : GridDataFactory.CreateBaseMatrix(dtm, RiverNodeElev, 0);

            if (buildings != null)
            {
                // Only mapped cells are summed. The buildings grid is indexed with the DTM's i and
                // j, so it must be at least as large.
                for (int i = 0; i < dtm.Grid.IUB; i++)
                {
                    for (int j = 0; j < dtm.Grid.JUB; j++)
                    {
                        if (dtm.Mapping[i, j])
                        {
                            elevation.Values[i, j] = dtm.Values[i, j] + buildings.Values[i, j];
                        }
                    }
                }
            }

            var streetLines = new List<ILineString>();

            double streetShapeIndex = 1;
            double streetShapeCount = streetInputFiles.Count;
            foreach (var streetShpFile in streetInputFiles)
            {
                // Connect to the data source
                using (var streetShape = new ShapeFile(streetShpFile))
                {
                    // Progress moves from 10 towards 60 in proportion to the index over the file
                    // count. For example, index 1 of 2 files gives 10 + 0.5 × 50 = 35.
                    progress?.Report(new Tuple<int, string>(Convert.ToInt32((10 + (streetShapeIndex / streetShapeCount * 50))), $"Processing {streetShpFile}..."));

                    streetShape.Open();

                    // Determine connection between projection of provider and the desired one
                    ProjectionInfo streetShapeProjection = null;
                    if (streetShape.CoordinateSystem != null)
                    {
                        streetShapeProjection = streetShape.CoordinateSystem;
                    }

                    // Apply coordinate transform path if shapeFile has another projection from DTMGrid
                    CoordinateTransformation coordinateTransformation = null;
                    // Reprojection happens only when both projections are known and their proj4
                    // strings differ. If either is missing, coordinates are taken as they are.
                    if (dtmProjection != null && streetShapeProjection != null && dtmProjection.ToProj4String() != streetShapeProjection.ToProj4String())
                    {
                        coordinateTransformation = new CoordinateTransformation { Target = dtmProjection, Source = streetShapeProjection };
                    }

                    // Return all features from first table in layer
                    var featureDataSet = new FeatureDataSet();
                    // The DTM envelope is turned from the DTM projection into the shapefile's own
                    // projection, so the query runs in the shapefile's coordinates. Only rows of
                    // the first table are read.
                    streetShape.ExecuteIntersectionQuery(coordinateTransformation == null ? dtm.Grid.Envelope : DotSpatial.Projections.GeometryTransform.TransformBox(dtm.Grid.Envelope, coordinateTransformation.Target, coordinateTransformation.Source), featureDataSet);

                    // Add to list streetLines
                    foreach (FeatureDataRow row in featureDataSet.Tables[0].Rows)
                    {
                        IGeometry street;

                        if (coordinateTransformation == null)
                        {
                            street = row.Geometry;
                        }
                        else
                        {
                            // Matching features are then moved from the shapefile projection into
                            // the DTM projection.
                            street = DotSpatial.Projections.GeometryTransform.TransformGeometry(row.Geometry, coordinateTransformation.Source, coordinateTransformation.Target, coordinateTransformation.SourceFactory);
                        }

                        // A multi-part street is taken part by part.
                        for (int part = 0; part < street.NumGeometries; part++)
                        {
                            // Each part must be a line string. A point or polygon part makes this
                            // cast throw InvalidCastException.
                            var streetLine = (ILineString)street.GetGeometryN(part);
                            if (dtm.Grid.GeographicCoordinates)
                            {
                                // On a geographic grid, both tolerances are the metre values
                                // divided by 100000, in the grid's own units.
                                streetLine = new LineString(DouglasPeuckerLineSimplifier.Simplify(streetLine.Coordinates, spacingInMeters / 10 / 100000));
                                streetLines.Add(Densifier.Densify(streetLine, spacingInMeters / 100000) as ILineString);
                            }
                            else
                            {
                                // Simplifying with spacing/10 drops vertices that barely change
                                // the line. Densifying then splits segments so none is longer than
                                // the spacing. With a spacing of 20, the tolerance is 2, and a
                                // straight 100 m line becomes 5 segments with 6 vertices.
                                streetLine = new LineString(DouglasPeuckerLineSimplifier.Simplify(streetLine.Coordinates, spacingInMeters / 10));
                                streetLines.Add(Densifier.Densify(streetLine, spacingInMeters) as ILineString);
                            }
                        }
                    }

                    // The provider is closed before the using block disposes it.
                    streetShape.Close();
                }
            }

            // Set inlets where a line portion intersects a DTM Node
            progress?.Report(new Tuple<int, string>(70, "Setting inlets..."));
            // Every vertex counts on its own. Neighbouring vertices that fall near the same low
            // cell add to it again, so a cell's total grows with the street length that drains
            // there.
            foreach (var streetLine in streetLines)
            {
                foreach (var streetPortion in streetLine.Coordinates)
                {
                    // Vertices the grid cannot place in a cell come back as null and add nothing.
                    var dtmPoint = streetInlets.Grid.GetGridPoint(new Point(streetPortion));
                    if (dtmPoint == null)
                    {
                        continue;
                    }

                    GridDataPoint lower = null;
                    // Searches the 3×3 block around the hit cell, clamped to valid cell indices. A
                    // hit at I = 0 scans rows 0 and 1 only, and a hit on the last row scans rows
                    // IUB-2 and IUB-1.
                    for (var i = Math.Max(dtmPoint.I - 1, 0); i <= Math.Min(dtmPoint.I + 1, dtmPoint.Grid.IUB - 1); i++)
                    {
                        for (var j = Math.Max(dtmPoint.J - 1, 0); j <= Math.Min(dtmPoint.J + 1, dtmPoint.Grid.JUB - 1); j++)
                        {
                            if (!elevation.Mapping[i, j])
                            {
                                continue;
                            }

                            // The strict comparison keeps the first cell found when elevations
                            // tie, scanning rows before columns.
                            if (lower == null || elevation.Values[i, j] < lower.Value)
                            {
                                lower = elevation.GetGridDataPoint(i, j);
                            }
                        }
                    }

                    if (lower != null)
                    {
                        // Adding rather than setting lets repeated hits stack. For example, three
                        // vertices with averageLength 50 draining to one cell give it 150.
                        streetInlets.Values[lower.I, lower.J] += averageLength;
                    }
                }
            }

            // The depression pass runs after the street pass so it can see inlets already placed.
            if (placeInDepressions)
            {
                progress?.Report(new Tuple<int, string>(80, "Processing depressions..."));

                // Create Street Inlets in Depressions
                var drainageDirection = CalculateDrainageDirection(dtm);
                // Drainage directions come from the bare DTM, while depressions are searched on
                // the elevation that includes buildings.
                var depressions = FindDepressions(elevation, drainageDirection);
                foreach (var depression in depressions)
                {
                    // Only assume a place to a street inlet if there is no other one near (1/2 average length)
                    if (streetInlets.Values[depression.CenterPoint.I, depression.CenterPoint.J] >= averageLength / 2)
                    {
                        continue;
                    }

                    // Here the value is set, not added. With averageLength 10, a centre holding 4
                    // becomes 10, while one holding 5 or more was skipped above.
                    streetInlets.Values[depression.CenterPoint.I, depression.CenterPoint.J] = averageLength;
                }
            }

            progress?.Report(new Tuple<int, string>(90, "Saving file..."));
            // The file holds the street-driven sums plus any depression inlets.
            streetInlets.SaveAs(outputFile);
        }

        /// <summary>
        /// Same as the line-based method, except each input point adds averageLength once to the
        /// lowest mapped cell around it, with no simplifying or densifying.
        /// </summary>
        public static void CreateStreetInletsFileFromPoints(GridData dtm, string outputFile, IList<string> pointInputFiles, double averageLength, bool placeInDepressions, GridData buildings, IProgress<Tuple<int, string>> progress)
        {
            progress?.Report(new Tuple<int, string>(0, "Starting Task..."));

            ProjectionInfo dtmProjection = null;
            if (!string.IsNullOrEmpty(dtm.Grid.ProjProjectionString))
            {
                dtmProjection = ProjectionInfo.FromProj4String(dtm.Grid.ProjProjectionString);
            }

            progress?.Report(new Tuple<int, string>(5, "Creating Matrix..."));

            var streetInlets = GridDataFactory.CreateBaseMatrix(dtm, RiverNodeElev, 0);

            progress?.Report(new Tuple<int, string>(10, "Creating Surface Elevation..."));
            GridData elevation;
            if (buildings == null)
            {
                // The DTM object is used directly and only read.
                elevation = dtm;
            }
            else
            {
                // A separate grid holds DTM plus building height, so the DTM is not changed.
                elevation = GridDataFactory.CreateBaseMatrix(dtm, RiverNodeElev, 0);

                for (int i = 0; i < dtm.Grid.IUB; i++)
                {
                    for (int j = 0; j < dtm.Grid.JUB; j++)
                    {
                        if (dtm.Mapping[i, j])
                        {
                            elevation.Values[i, j] = dtm.Values[i, j] + buildings.Values[i, j];
                        }
                    }
                }
            }

            var inputPoints = new List<IPoint>();

            double streetShapeIndex = 1;
            double streetShapeCount = pointInputFiles.Count;
            foreach (var streetShpFile in pointInputFiles)
            {
                // Connect to the data source
                using (var streetShape = new ShapeFile(streetShpFile))
                {
                    progress?.Report(new Tuple<int, string>(Convert.ToInt32((10 + (streetShapeIndex / streetShapeCount * 50))), $"Processing {streetShpFile}..."));

                    streetShape.Open();

                    // Determine connection between projection of provider and the desired one
                    ProjectionInfo streetShapeProjection = null;
                    if (streetShape.CoordinateSystem != null)
                    {
                        streetShapeProjection = streetShape.CoordinateSystem;
                    }

                    // Apply coordinate transform path if shapeFile has another projection from DTMGrid
                    CoordinateTransformation coordinateTransformation = null;
                    if (dtmProjection != null && streetShapeProjection != null && dtmProjection.ToProj4String() != streetShapeProjection.ToProj4String())
                    {
                        coordinateTransformation = new CoordinateTransformation { Target = dtmProjection, Source = streetShapeProjection };
                    }

                    // The query box is the DTM envelope, carried into the shapefile's projection
                    // when a transformation is needed.
                    var envelope = dtm.Grid.Envelope;
                    if (coordinateTransformation != null)
                    {
                        envelope = DotSpatial.Projections.GeometryTransform.TransformBox(envelope, coordinateTransformation.Target, coordinateTransformation.Source);
                    }

                    // Return all features from first table in layer
                    var featureDataSet = new FeatureDataSet();
                    streetShape.ExecuteIntersectionQuery(envelope, featureDataSet);

                    // Add to list inputPoints
                    foreach (FeatureDataRow row in featureDataSet.Tables[0].Rows)
                    {
                        if (coordinateTransformation == null)
                        {
                            // The as-cast gives null for any geometry that is not a point.
                            inputPoints.Add(row.Geometry as IPoint);
                        }
                        else
                        {
                            inputPoints.Add(DotSpatial.Projections.GeometryTransform.TransformGeometry(row.Geometry, coordinateTransformation.Source, coordinateTransformation.Target, coordinateTransformation.SourceFactory) as IPoint);
                        }
                    }

                    streetShape.Close();
                }
            }

            // Set inlets where a point intersects a DTM Node
            progress?.Report(new Tuple<int, string>(70, "Setting inlets..."));
            foreach (var streetPoint in inputPoints)
            {
                // The point goes straight to the grid lookup. A null result means it lies outside
                // every cell.
                var dtmPoint = streetInlets.Grid.GetGridPoint(streetPoint);
                if (dtmPoint == null)
                {
                    continue;
                }

                GridDataPoint lower = null;
                // Same clamped 3×3 search for the lowest mapped cell as the line-based method.
                for (var i = Math.Max(dtmPoint.I - 1, 0); i <= Math.Min(dtmPoint.I + 1, dtmPoint.Grid.IUB - 1); i++)
                {
                    for (var j = Math.Max(dtmPoint.J - 1, 0); j <= Math.Min(dtmPoint.J + 1, dtmPoint.Grid.JUB - 1); j++)
                    {
                        if (!elevation.Mapping[i, j])
                        {
                            continue;
                        }

                        if (lower == null || elevation.Values[i, j] < lower.Value)
                        {
                            lower = elevation.GetGridDataPoint(i, j);
                        }
                    }
                }

                if (lower != null)
                {
                    // Several points draining to one cell add up. For example, two points with
                    // averageLength 30 give 60.
                    streetInlets.Values[lower.I, lower.J] += averageLength;
                }
            }

            if (placeInDepressions)
            {
                progress?.Report(new Tuple<int, string>(80, "Processing depressions..."));

                // Create Street Inlets in Depressions
                var drainageDirection = CalculateDrainageDirection(dtm);
                // Depressions are found on the building-raised elevation, but directions come from
                // the bare DTM.
                var depressions = FindDepressions(elevation, drainageDirection);
                foreach (var depression in depressions)
                {
                    // Only assume a place to a street inlet if there is no other one near (1/2 average length)
                    if (streetInlets.Values[depression.CenterPoint.I, depression.CenterPoint.J] >= averageLength / 2)
                    {
                        continue;
                    }

                    // A depression centre with less than half of averageLength is raised to
                    // exactly averageLength.
                    streetInlets.Values[depression.CenterPoint.I, depression.CenterPoint.J] = averageLength;
                }
            }

            progress?.Report(new Tuple<int, string>(90, "Saving file..."));
            // Writes the inlet grid to the output path.
            streetInlets.SaveAs(outputFile);
        }

        /// <summary>
        /// Builds two grids. Impermeable fraction is the summed share of each mapped cell covered
        /// by building polygons and buffered streets, clamped to 0 to 1. Building height is set to
        /// the given height wherever a single building covers more than 0.75 of a cell. The
        /// building height grid goes to buildsHeightPath and the fraction grid to
        /// impermeableFractionPath.
        /// </summary>
        public static void CreateImpermeableFractionFromBuildingsAreaAndStreets(GridData dtm, string buildsHeightPath, string impermeableFractionPath, IList<string> streetsShapeFiles, double streetBuffer, double height, IList<string> buildingsShapefiles, IProgress<Tuple<int, string>> progress = null)
        {
            progress?.Report(new Tuple<int, string>(0, "Starting Task..."));

            ProjectionInfo dtmProjection = null;
            if (!string.IsNullOrEmpty(dtm.Grid.ProjProjectionString))
            {
                dtmProjection = ProjectionInfo.FromProj4String(dtm.Grid.ProjProjectionString);
            }

            progress?.Report(new Tuple<int, string>(5, "Creating Matrixes..."));

            // Both grids are filled by adding shares or setting heights on top of the factory base
            // values.
            GridData impermeableFraction = GridDataFactory.CreateBaseMatrix(dtm, RiverNodeElev, 0);
            GridData buildingHeight = GridDataFactory.CreateBaseMatrix(dtm, RiverNodeElev, 0);

            // Create list with buildingPolygons
            var buildingPolygons = new List<IGeometry>();
            double bsIndex = 1;
            double bsCount = buildingsShapefiles.Count;
            foreach (var bShapefile in buildingsShapefiles)
            {
                // Connect to the data source and determine coordinate transformation if any
                using (var bShape = new ShapeFile(bShapefile))
                {
                    // Building files take progress from 10 towards 50.
                    progress?.Report(new Tuple<int, string>(Convert.ToInt32((10 + (bsIndex / bsCount * 40))), $"Processing {bShapefile}..."));

                    bShape.Open();

                    // Determine connection between projection of provider and the desired one
                    ProjectionInfo bShapeProjection = null;
                    if (bShape.CoordinateSystem != null)
                    {
                        bShapeProjection = bShape.CoordinateSystem;
                    }

                    // Apply coordinate transform path if shapeFile has another projection from DTMGrid
                    CoordinateTransformation coordinateTransformation = null;
                    // Reprojection is used only when both projections are known and differ.
                    if (dtmProjection != null && bShapeProjection != null && dtmProjection.ToProj4String() != bShapeProjection.ToProj4String())
                    {
                        coordinateTransformation = new CoordinateTransformation { Target = dtmProjection, Source = bShapeProjection };
                    }

                    // Return all features from first table in layer
                    var featureDataSet = new FeatureDataSet();

                    if (coordinateTransformation == null)
                    {
                        bShape.ExecuteIntersectionQuery(impermeableFraction.Grid.Envelope, featureDataSet);
                    }
                    else
                    {
                        // The envelope is queried in the shapefile's own projection, so only
                        // features near the grid are loaded.
                        bShape.ExecuteIntersectionQuery(DotSpatial.Projections.GeometryTransform.TransformBox(impermeableFraction.Grid.Envelope, coordinateTransformation.Target, coordinateTransformation.Source), featureDataSet);
                    }

                    // Add to list buildingPolygons
                    foreach (FeatureDataRow row in featureDataSet.Tables[0].Rows)
                    {
                        if (coordinateTransformation == null)
                        {
                            // Only polygons and multipolygons are kept; other geometry types are
                            // dropped. Multipolygon parts are stored one by one so each part is
                            // searched against its own envelope.
                            if (row.Geometry is IPolygon)
                            {
                                buildingPolygons.Add((row.Geometry as IPolygon));
                            }
                            else if (row.Geometry is IMultiPolygon)
                            {
                                foreach (var polygon in (row.Geometry as IMultiPolygon).Geometries)
                                {
                                    buildingPolygons.Add(polygon);
                                }
                            }
                        }
                        else
                        {
                            if (row.Geometry is IPolygon)
                            {
                                buildingPolygons.Add((DotSpatial.Projections.GeometryTransform.TransformGeometry(row.Geometry, coordinateTransformation.Source, coordinateTransformation.Target, coordinateTransformation.SourceFactory) as IPolygon));
                            }
                            else if (row.Geometry is IMultiPolygon)
                            {
                                foreach (var polygon in (row.Geometry as IMultiPolygon).Geometries)
                                {
                                    // Each part is reprojected on its own. The as-cast gives null
                                    // if a part does not come back as a polygon.
                                    buildingPolygons.Add((DotSpatial.Projections.GeometryTransform.TransformGeometry(polygon, coordinateTransformation.Source, coordinateTransformation.Target, coordinateTransformation.SourceFactory) as IPolygon));
                                }
                            }
                        }
                    }

                    bShape.Close();
                }
            }

            // Create quadTree with dtm GridDataPoints
            var dtmQuadTree = BuildQuadTreeForMappedGridDataPoints(dtm);

            // Find DTM Points inside every buildingPolygon
            if (buildingPolygons.Count > 0)
            {
                // Polygons are handled in parallel but write to the same grids, so every write
                // goes through this lock.
                var locker = new object();
                Parallel.ForEach(buildingPolygons, (buildingPolygon) =>
                {
                    // The envelope search returns cells whose boxes overlap the polygon's box. The
                    // real share comes from the exact intersection below.
                    var queryResult = dtmQuadTree.Search(buildingPolygon.EnvelopeInternal);

                    // Set buildings to corresponding impermeable fraction DTM Point
                    foreach (var dtmPointId in queryResult)
                    {
                        // The ID maps back to the cell because the tree numbered items in list
                        // order.
                        var dtmPoint = dtm.MappedGridDataPoints[(int)dtmPointId];

                        // Share of the cell covered by this polygon. For example, an overlap of 80
                        // on a cell of area 100 gives 0.8.
                        var ipfPart = buildingPolygon.Intersection(dtmPoint.Polygon).Area / dtmPoint.Polygon.Area;

                        // Adding to a shared array cell is a read then a write, so parallel
                        // polygons must not interleave here.
                        lock (locker)
                        {
                            impermeableFraction.Values[dtmPoint.I, dtmPoint.J] += ipfPart;
                            // The test uses this polygon's share alone, not the running total. Two
                            // buildings each covering 0.5 give a fraction of 1 but set no height.
                            if (ipfPart > 0.75)
                            {
                                buildingHeight.Values[dtmPoint.I, dtmPoint.J] = height;
                            }
                        }
                    }
                });
            }

            // Create list with streetPolygons
            var streetPolygons = new List<IGeometry>();
            foreach (var sShapefile in streetsShapeFiles)
            {
                using (var sShape = new ShapeFile(sShapefile))
                {
                    // Street files report progress starting at 50.
                    progress?.Report(new Tuple<int, string>(Convert.ToInt32((50 + (bsIndex / streetsShapeFiles.Count * 40))), $"Processing {sShapefile}..."));

                    sShape.Open();

                    // Determine connection between projection of provider and the desired one
                    ProjectionInfo sShapeProjection = null;
                    if (sShape.CoordinateSystem != null)
                    {
                        sShapeProjection = sShape.CoordinateSystem;
                    }

                    // Apply coordinate transform path if shapeFile has another projection from DTMGrid
                    CoordinateTransformation coordinateTransformation = null;
                    if (dtmProjection != null && sShapeProjection != null && dtmProjection.ToProj4String() != sShapeProjection.ToProj4String())
                    {
                        coordinateTransformation = new CoordinateTransformation { Target = dtmProjection, Source = sShapeProjection };
                    }

                    // Return all features from first table in layer
                    var featureDataSet = new FeatureDataSet();

                    if (coordinateTransformation == null)
                    {
                        sShape.ExecuteIntersectionQuery(impermeableFraction.Grid.Envelope, featureDataSet);
                    }
                    else
                    {
                        sShape.ExecuteIntersectionQuery(DotSpatial.Projections.GeometryTransform.TransformBox(impermeableFraction.Grid.Envelope, coordinateTransformation.Target, coordinateTransformation.Source), featureDataSet);
                    }

                    // Create buffers and add to list streetPolygons
                    foreach (FeatureDataRow row in featureDataSet.Tables[0].Rows)
                    {
                        // A multi-part street is buffered whole; parts that lie apart give a
                        // multipolygon.
                        IGeometry street;
                        if (coordinateTransformation == null)
                        {
                            street = row.Geometry;
                        }
                        else
                        {
                            street = DotSpatial.Projections.GeometryTransform.TransformGeometry(row.Geometry, coordinateTransformation.Source, coordinateTransformation.Target, coordinateTransformation.SourceFactory);
                        }

                        IGeometry streetPolygon;
                        if (impermeableFraction.Grid.GeographicCoordinates)
                        {
                            // On a geographic grid, the buffer distance is divided by 100000, as
                            // with the street spacing.
                            streetPolygon = street.Buffer(streetBuffer / 100000);
                        }
                        else
                        {
                            // The buffer extends the given distance on every side of the line. A
                            // street without a transformation is buffered in the shapefile's
                            // coordinates.
                            streetPolygon = street.Buffer(streetBuffer);
                        }

                        streetPolygons.Add(streetPolygon);
                    }

                    sShape.Close();
                }
            }

            // Find DTM Points inside every streetPolygon
            if (streetPolygons.Count > 0)
            {
                var locker = new object();
                Parallel.ForEach(streetPolygons, (streetPolygon) =>
                {
                    // Candidate cells come from the same mapped-cell tree as the building pass.
                    var queryResult = dtmQuadTree.Search(streetPolygon.EnvelopeInternal);

                    // Set streets to corresponding dtm impermeable fraction DTM Point
                    foreach (var dtmPointId in queryResult)
                    {
                        var dtmPoint = dtm.MappedGridDataPoints[(int)dtmPointId];

                        var ipfPart = streetPolygon.Intersection(dtmPoint.Polygon).Area / dtmPoint.Polygon.Area;

                        lock (locker)
                        {
                            // Street shares are added on top of building shares. Overlaps can push
                            // a cell above 1, which the final pass clamps.
                            impermeableFraction.Values[dtmPoint.I, dtmPoint.J] += ipfPart;
                        }
                    }
                });
            }

            progress?.Report(new Tuple<int, string>(95, "Finishing"));
            // Each row is handled by one task and touches only its own cells, so no lock is
            // needed.
            Parallel.For(0, impermeableFraction.Grid.IUB, i =>
            {
                for (int j = 0; j < impermeableFraction.Grid.JUB; j++)
                {
                    // Only mapped cells are clamped. Unmapped cells keep their base value.
                    if (dtm.Mapping[i, j])
                    {
                        // Never allow more than 100%
                        if (impermeableFraction.Values[i, j] > 1)
                        {
                            impermeableFraction.Values[i, j] = 1;
                        }

                        if (impermeableFraction.Values[i, j] < 0)
                        {
                            impermeableFraction.Values[i, j] = 0;
                        }
                    }
                }
            });

            // The two grids go to different paths and are written at the same time.
            var saveImpermeableFractionTask = Task.Run(() => { impermeableFraction.SaveAs(impermeableFractionPath); });
            var saveBuildingHeightTask = Task.Run(() => { buildingHeight.SaveAs(buildsHeightPath); });

            // Returns only after both writes finish. A failure in either task surfaces here as an
            // AggregateException.
            Task.WaitAll(saveImpermeableFractionTask, saveBuildingHeightTask);
        }

        /// <summary>
        /// Builds a quad tree over the given points' cell envelopes. Item IDs are positions in
        /// gridDataPoints, not in the grid's own lists.
        /// </summary>
        public static QuadTree BuildQuadTreeForSelectedGridDataPoints(GridData gridData, IList<GridDataPoint> gridDataPoints)
        {
            var quadTree = QuadTree.CreateRootNode(gridData.Grid.Envelope);

            // Depth limit is log2 of the point count, rounded up. For example, 1000 points gives
            // about 9.97, which rounds up to 10.
            var heuristic = new Heuristic
            {
                maxdepth = (int)Math.Ceiling(Math.Log(gridDataPoints.Count, 2)),
                minerror = 10, tartricnt = 5, mintricnt = 2,
            };

            // IDs start at 0 and rise by one per point, so a search hit is an index into the same
            // list.
            uint id = 0;

            foreach (var dtmPoint in gridDataPoints)
            {
                var newItem = new QuadTree.BoxObjects
                {
                    Box = dtmPoint.Polygon.EnvelopeInternal,
                    ID = id,
                };

                // Each cell is stored by its bounding box only, so searches return box overlaps,
                // not exact intersections.
                quadTree.AddNode(newItem, heuristic);

                id++;
            }

            return quadTree;
        }

        /// <summary>
        /// Same construction over every mapped cell. IDs index MappedGridDataPoints, which the
        /// impermeable-fraction code depends on.
        /// </summary>
        public static QuadTree BuildQuadTreeForMappedGridDataPoints(GridData gridData)
        {
            var quadTree = QuadTree.CreateRootNode(gridData.Grid.Envelope);

            var heuristic = new Heuristic
            {
                maxdepth = (int)Math.Ceiling(Math.Log(gridData.MappedGridDataPoints.Count, 2)),
                minerror = 10, tartricnt = 5, mintricnt = 2,
            };

            uint id = 0;

            // The order of MappedGridDataPoints fixes the IDs, so it must not change between
            // building the tree and looking up hits.
            foreach (var dtmPoint in gridData.MappedGridDataPoints)
            {
                var newItem = new QuadTree.BoxObjects
                {
                    Box = dtmPoint.Polygon.EnvelopeInternal,
                    ID = id,
                };

                quadTree.AddNode(newItem, heuristic);

                id++;
            }

            return quadTree;
        }

        /// <summary>
        /// Same construction over every grid point, with IDs indexing grid.GridPoints. It reads no
        /// data values.
        /// </summary>
        public static QuadTree BuildQuadTreeForGridPoints(Grid grid)
        {
            var quadTree = QuadTree.CreateRootNode(grid.Envelope);

            // Depth limit follows the grid point count the same way. For example, 4096 points
            // gives exactly 12.
            var heuristic = new Heuristic
            {
                maxdepth = (int)Math.Ceiling(Math.Log(grid.GridPoints.Count, 2)),
                minerror = 10, tartricnt = 5, mintricnt = 2,
            };

            uint id = 0;

            foreach (var gridPoint in grid.GridPoints)
            {
                var newItem = new QuadTree.BoxObjects
                {
                    Box = gridPoint.Polygon.EnvelopeInternal,
                    ID = id,
                };

                quadTree.AddNode(newItem, heuristic);

                id++;
            }

            return quadTree;
        }
    }
}

/*
 * Grid-data operations in several groups: copying values between grids by cell-centre lookup,
 * clipping scalar and vector grids to an index range or to a nested grid, filling unmapped cells
 * by triangulation, box-filter smoothing, denoising through an external MDenoise.exe run, choosing
 * UTM projections, snapping lines onto chains of grid-cell centres, and computing cell areas. The
 * grid-based clip overloads share GetGridBorderNesting, which turns the nested grid's corner nodes
 * into index offsets in the larger grid. Smoothing and denoising both work on a copy, so the
 * values they read stay fixed while new values are written. Denoising uses two fixed file names,
 * DenoiseIn.xyz and DenoiseOut.xyz, in the application temp folder. It matches output lines back
 * to grid cells purely by their order in those files.
 */
using CalviNor.Shared.Domain;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalviNor.Utils;
using CalviNor.Utils.Triangulator;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using DotSpatial.Projections;

namespace CalviNor.Shared.Business
{
    public static partial class GridDataHandler
    {
        /// <summary>
        /// For each cell of the new grid, finds the original cell that contains the new cell's
        /// centre and copies all KUB layers of mapping and value from it. New cells whose centre
        /// lies outside the original grid keep whatever they already held. The new data must have
        /// at least originalGridData.KUB layers.
        /// </summary>
        public static void ApplyMappingAndValuesToNewGridData(GridData3D originalGridData, GridData3D newGridData)
        {
            int iUB = newGridData.Grid.IUB;
            int jUB = newGridData.Grid.JUB;
            for (int iReal = 0; iReal < iUB; iReal++)
            {
                for (int j = 0; j < jUB; j++)
                {
                    GridPoint originalPointLocation = originalGridData.Grid.GetGridPoint(newGridData.Grid.CenterPoint(iReal, j));
                    if (originalPointLocation != null)
                    {
                        int kUB = originalGridData.KUB;
                        for (int k = 0; k < kUB; k++)
                        {
                            // Mapping and values are copied together so a copied value is never
                            // left flagged as unmapped, or the reverse.
                            newGridData.Mapping[iReal, j, k] = originalGridData.Mapping[originalPointLocation.I, originalPointLocation.J, k];
                            newGridData.Values[iReal, j, k] = originalGridData.Values[originalPointLocation.I, originalPointLocation.J, k];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clip bounds are inclusive. With clipilb = 10 and clipiub = 19 the new data has 10 rows,
        /// i = 0..9, taken from original rows 10..19. The row count is capped at the original IUB,
        /// and columns are capped the same way at JUB.
        /// </summary>
        public static GridData ClipGridData(GridData originalGridData, int clipilb, int clipiub, int clipjlb, int clipjub)
        {
            Grid newGrid = originalGridData.Grid.ClipGrid(clipilb, clipiub, clipjlb, clipjub);
            GridData newGridData = new GridData(newGrid);

            int iUB = Math.Min(clipiub - clipilb + 1, originalGridData.Grid.IUB);
            int newjub = Math.Min(clipjub - clipjlb + 1, originalGridData.Grid.JUB);

            // Each parallel iteration writes only its own row i of the new arrays, so no two
            // iterations write the same element.
            Parallel.For(0, iUB, i =>
            {
                for (int j = 0; j < newjub; j++)
                {
                    newGridData.Values[i, j] = originalGridData.Values[clipilb + i, clipjlb + j];
                    newGridData.Mapping[i, j] = originalGridData.Mapping[clipilb + i, clipjlb + j];
                }
            });
            return newGridData;
        }

        /// <summary>
        /// Uses only the lower offsets from GetGridBorderNesting and then walks the whole IUB x JUB
        /// extent of newGrid. The new grid therefore has to fit inside the original grid starting
        /// at that offset. If either corner of newGrid falls outside the original grid, no values
        /// are copied, and the data keeps what the GridData constructor gave it.
        /// </summary>
        public static GridData ClipGridData(GridData originalGridData, Grid newGrid)
        {
            GridData newGridData = new GridData(newGrid);
            int? clipilb;
            int? clipiub;
            int? clipjlb;
            int? clipjub;
            GetGridBorderNesting(originalGridData.Grid, newGrid, out clipilb, out clipiub, out clipjlb, out clipjub);

            if (clipilb != null && clipjlb != null)
            {
                Parallel.For(0, newGrid.IUB, i =>
                {
                    for (int j = 0; j < newGrid.JUB; j++)
                    {
                        newGridData.Values[i, j] = originalGridData.Values[clipilb.Value + i, clipjlb.Value + j];
                        newGridData.Mapping[i, j] = originalGridData.Mapping[clipilb.Value + i, clipjlb.Value + j];
                    }
                });
            }
            return newGridData;
        }

        /// <summary>
        /// Locates the father cells that contain the son's first corner node (0,0) and its last
        /// corner node (IUB,JUB). ConnectionX and ConnectionY are indexed up to IUB and JUB, one
        /// more node than cells in each direction. All four outputs are set to null when either
        /// corner lies outside the father grid, so callers need to test only one of them.
        /// </summary>
        private static void GetGridBorderNesting(Grid fatherGrid, Grid sonGrid, out int? fatherilb, out int? fatheriub, out int? fatherjlb, out int? fatherjub)
        {
            GridPoint fatherStartPoint = fatherGrid.GetGridPoint(new Coordinate(sonGrid.ConnectionX[0, 0], sonGrid.ConnectionY[0, 0]));
            GridPoint fatherEndPoint = fatherGrid.GetGridPoint(new Coordinate(sonGrid.ConnectionX[sonGrid.IUB, sonGrid.JUB], sonGrid.ConnectionY[sonGrid.IUB, sonGrid.JUB]));
            if (fatherStartPoint != null && fatherEndPoint != null)
            {
                fatherilb = fatherStartPoint.I;
                fatherjlb = fatherStartPoint.J;
                fatheriub = fatherEndPoint.I;
                fatherjub = fatherEndPoint.J;
            }
            else
            {
                fatherilb = null;
                fatherjlb = null;
                fatheriub = null;
                fatherjub = null;
            }
        }

        /// <summary>
        /// Index-range clip for vector fields. It follows the same inclusive bounds and capping as
        /// ClipGridData, copying the X and Y components and the shared mapping.
        /// </summary>
        public static GridVectorField ClipGridVector(GridVectorField originalGridVector, int clipilb, int clipiub, int clipjlb, int clipjub)
        {
            Grid newGrid = originalGridVector.Grid.ClipGrid(clipilb, clipiub, clipjlb, clipjub);
            GridVectorField newGridVector = new GridVectorField(newGrid);

            int iUB = Math.Min(clipiub - clipilb + 1, originalGridVector.Grid.IUB);
            int newjub = Math.Min(clipjub - clipjlb + 1, originalGridVector.Grid.JUB);

            Parallel.For(0, iUB, i =>
            {
                for (int j = 0; j < newjub; j++)
                {
                    newGridVector.X[i, j] = originalGridVector.X[clipilb + i, clipjlb + j];
                    newGridVector.Y[i, j] = originalGridVector.Y[clipilb + i, clipjlb + j];
                    newGridVector.Mapping[i, j] = originalGridVector.Mapping[clipilb + i, clipjlb + j];
                }
            });
            return newGridVector;
        }

        /// <summary>
        /// The X and Y components are first split into two scalar GridData objects on the original
        /// grid, each carrying a copy of the vector mapping. Both are then clipped with the same
        /// offsets from GetGridBorderNesting and recombined into a field on newGrid.
        /// </summary>
        public static GridVectorField ClipGridVector(GridVectorField originalVector, Grid newGrid)
        {
            GridData originalVectorX = new GridData(originalVector.Grid);
            GridData originalVectorY = new GridData(originalVector.Grid);
            Parallel.For(0, originalVectorX.Grid.IUB, i =>
            {
                for (int j = 0; j < originalVectorX.Grid.JUB; j++)
                {
                    originalVectorX.Values[i, j] = originalVector.X[i, j];
                    originalVectorY.Values[i, j] = originalVector.Y[i, j];
                    originalVectorX.Mapping[i, j] = originalVector.Mapping[i, j];
                    originalVectorY.Mapping[i, j] = originalVector.Mapping[i, j];
                }
            });


            GridData newVectorX = new GridData(newGrid);
            GridData newVectorY = new GridData(newGrid);
            int? clipilb;
            int? clipiub;
            int? clipjlb;
            int? clipjub;

            GetGridBorderNesting(originalVector.Grid, newGrid, out clipilb, out clipiub, out clipjlb, out clipjub);

            if (clipilb != null && clipjlb != null)
            {
                // As in ClipGridData(GridData, Grid), only the lower offsets are used, and nothing
                // is copied when the son's corners are not both inside the original grid.
                Parallel.For(0, newVectorX.Grid.IUB, i =>
                {
                    for (int j = 0; j < newVectorX.Grid.JUB; j++)
                    {
                        newVectorX.Values[i, j] = originalVectorX.Values[clipilb.Value + i, clipjlb.Value + j];
                        newVectorY.Values[i, j] = originalVectorY.Values[clipilb.Value + i, clipjlb.Value + j];
                        newVectorX.Mapping[i, j] = originalVectorX.Mapping[clipilb.Value + i, clipjlb.Value + j];
                        newVectorY.Mapping[i, j] = originalVectorY.Mapping[clipilb.Value + i, clipjlb.Value + j];
                    }
                });
            }
            return new GridVectorField(newGrid, newVectorX, newVectorY);
        }

        public static void ReInterpolateUndefinedGridPoints(GridData gridData, string outputFileName)
        {
            // The triangulation is built from the defined cells before any value is changed, so
            // filled cells never feed one another.
            Triangulator inputTriang = new Triangulator(gridData.DefinedGridDataPoints.Select(x => new CoordinateZ(x.CenterPoint.X, x.CenterPoint.Y, x.Value)).ToList<Coordinate>(), Double.NaN);

            // Every undefined cell is marked as mapped and given the triangulated value at its
            // centre. The input gridData is changed in place as well as saved to outputFileName.
            foreach (GridDataPoint gridPoint in gridData.UndefinedGridDataPoints)
            {
                gridData.Mapping[gridPoint.I, gridPoint.J] = true;
                gridData.Values[gridPoint.I, gridPoint.J] = inputTriang.InterpolatePoint(gridPoint.CenterPoint.Coordinate);
            }
            gridData.SaveAs(outputFileName);
        }

        public static void ReInterpolateUndefinedGridPoints(string fileName, string outputFileName)
        {
            // Loads the grid data from fileName and delegates. The source file itself is not
            // overwritten unless outputFileName names it.
            ReInterpolateUndefinedGridPoints(new GridData(fileName), outputFileName);
        }

        public static void SmoothGridData(string fileName, string outputFileName, int filterRadius, double filterFactor, IList<IPolygon> polygons = null)
        {
            SmoothGridData(new GridData(fileName), outputFileName, filterRadius, filterFactor, polygons);
        }

        /// <summary>
        /// Values are read from the unchanged gridData and written to the copy, so a smoothed cell
        /// never feeds its neighbours' averages. When polygons overlap, cells in the overlap are
        /// recomputed from the same source values and get the same result again. Without polygons,
        /// every mapped cell is smoothed.
        /// </summary>
        public static void SmoothGridData(GridData gridData, string outputFileName, int filterRadius, double filterFactor, IList<IPolygon> polygons = null)
        {
            GridData newGridData = GridDataFactory.CopyGridData(gridData);

            if (polygons == null)
            {
                reinterpolatePoints(gridData, filterRadius, filterFactor, newGridData.MappedGridDataPoints, newGridData);
            }
            else
            {
                foreach (var polygon in polygons)
                {
                    // Cells are selected when their centre lies inside the polygon. Cells outside
                    // every polygon keep their copied values.
                    var points = newGridData.MappedGridDataPoints.Where(x => polygon.Contains(x.CenterPoint)).ToList();
                    reinterpolatePoints(gridData, filterRadius, filterFactor, points, newGridData);
                }
            }
            newGridData.SaveAs(outputFileName);
        }

        /// <summary>
        /// Applies a square box filter of side 2 * filterRadius + 1 around each target cell,
        /// averaging only mapped cells that lie inside the grid. It then blends that mean with the
        /// cell's own value; filterFactor = 1 keeps the original and 0 gives the plain mean.
        /// </summary>
        private static void reinterpolatePoints(GridData gridData, int filterRadius, double filterFactor, IList<GridDataPoint> pointsToRedefine, GridData newGridData)
        {
            foreach (var point in pointsToRedefine)
            {                
                double sum = 0;
                double nSum = 0;
                for (int k = point.I - filterRadius; k <= point.I + filterRadius; k++)
                {
                    for (int l = point.J - filterRadius; l <= point.J + filterRadius; l++)
                    {
                        // Cells outside the grid or unmapped are skipped, so cells near an edge
                        // average over fewer cells. With filterRadius = 1, a corner cell has only
                        // 4 in-grid cells in its window.
                        if (k >= 0 && k < gridData.Grid.IUB && l >= 0 && l < gridData.Grid.JUB && gridData.Mapping[k, l])
                        {
                            nSum++;
                            sum += gridData.Values[k, l];
                        }
                    }
                }
                // Example with filterFactor = 0.5 and an own value of 10: if the mapped window
                // cells, the cell itself included, are 10, 14 and 18, the mean is 14 and the new
                // value is 0.5 * 10 + 0.5 * 14 = 12.
                newGridData.Values[point.I, point.J] = filterFactor * gridData.Values[point.I, point.J] + (1 - filterFactor) * sum / nSum;
            }
        }

        /// <summary>
        /// O programa denoiseXYZ faz uma regressão local dos pontos (x,y) de um 
        /// ficheiro em formato XYZ sobre um polinómio quadrático. 
        /// Os valores ajustados dos "z"s são escritos num ficheiro de saída XYZ.
        /// Os pontos cujo resíduo seja superior a um certo valor t são eliminados 
        /// da lista de pontos (x,y). 
        /// Por defeito t(default) = 0.25 n(default) = 3. 
        /// n é o número de vizinhos em cada direcção que fazem parte da regressão. 
        /// O algoritmo é iterativo e elimina outliers através de sucessivas regressões 
        /// até não haver mais pontos consideradas outliers de acordo com o critério do resíduo.
        /// A baixa complexidade do algoritmo permite testar rapidamente diversos valores de n e de t.
        /// </summary>
        /// <param name="original"></param>
        /// <param name="outputFileName"></param>
        /// <param name="nValue"></param>
        /// <param name="tValue"></param>
        public static void DenoiseGridData(GridData original, string outputFileName, int nValue, double tValue, IList<IPolygon> polygons = null)
        {
            // For grids in geographic coordinates, points are reprojected from the grid's own
            // proj4 definition to the UTM zone of the grid envelope's centre. The tool therefore
            // receives metric X and Y values.
            CoordinateTransformation transformation = null;
            if (original.Grid.GeographicCoordinates)
            {
                ProjectionInfo utmProj = UtmFromLatLon(original.Grid.Envelope.Centre);
                transformation = new CoordinateTransformation();
                transformation.Source = ProjectionInfo.FromProj4String(original.Grid.ProjProjectionString);
                transformation.Target = utmProj;
            }

            // Both temp files are deleted first, so a result left by an earlier run cannot be read
            // back as this run's output.
            string inputFile = Path.Combine(ConfigurationBase.ApplicationTempFolder, "DenoiseIn.xyz");
            if (File.Exists(inputFile))
            {
                File.Delete(inputFile);
            }

            string outputFile = Path.Combine(ConfigurationBase.ApplicationTempFolder, "DenoiseOut.xyz");
            if (File.Exists(outputFile))
            {
                File.Delete(outputFile);
            }

            // With polygons, the union of mapped cells whose centres fall in any polygon is built
            // without duplicates. The order is by polygon first, then by cell. List.Contains makes
            // this check linear per point, so its cost grows with the square of the selected
            // count.
            IList<GridDataPoint> pointsInPolygons;
            if (polygons == null)
            {
                pointsInPolygons = original.MappedGridDataPoints;
            }
            else
            {
                pointsInPolygons = new List<GridDataPoint>();
                foreach (var polygon in polygons)
                {
                    var pointsInPolygon = original.MappedGridDataPoints.Where(x => polygon.Contains(x.CenterPoint));
                    foreach (var point in pointsInPolygon)
                    {
                        if (!pointsInPolygons.Contains(point))
                        {
                            pointsInPolygons.Add(point);
                        }
                    }
                }
            }

            // writtenPoints holds exactly the points written, in file order, because reprojected
            // points can be skipped. It is the only link from an output line back to its grid
            // cell.
            List<GridDataPoint> writtenPoints = new List<GridDataPoint>();
            using (StreamWriter sw = File.CreateText(inputFile))
            {
                if (transformation == null)
                {
                    foreach (GridDataPoint point in pointsInPolygons)
                    {
                        // X and Y are written with 2 decimals and the value with 3, separated by
                        // two spaces. roundedValue formats with the invariant culture, so the
                        // decimal separator is always a point.
                        sw.WriteLine(roundedValue(point.CenterPoint.X, 2) + "  " + roundedValue(point.CenterPoint.Y, 2) + "  " + roundedValue(point.Value, 3));
                        writtenPoints.Add(point);
                    }
                }
                else
                {
                    foreach (GridDataPoint point in pointsInPolygons)
                    {
                        IPoint xyz = DotSpatial.Projections.GeometryTransform.TransformPoint(point.CenterPoint, transformation.Source, transformation.Target, NetTopologySuite.Geometries.GeometryFactory.Default);
                        // Points whose reprojection gives null or NaN are left out of the file and
                        // out of writtenPoints, and so keep their stored value.
                        if (xyz != null && !double.IsNaN(xyz.X) && !double.IsNaN(xyz.Y) && !double.IsNaN(xyz.Z))
                        {
                            sw.WriteLine(roundedValue(xyz.X, 2) + "  " + roundedValue(xyz.Y, 2) + "  " + roundedValue(point.Value, 3));
                            writtenPoints.Add(point);
                        }
                    }
                }

                sw.Close();
            }

            using (Process p = new Process())
            {
                p.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MohidExe", "x86", "MDenoise.exe");
                p.StartInfo.WorkingDirectory = ConfigurationBase.ApplicationTempFolder;

                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                // The bare file names resolve against WorkingDirectory, the temp folder where both
                // files live.
                p.StartInfo.Arguments = @"-i " + "DenoiseIn.xyz" + " -n " + nValue + " -t " + tValue + " -o " + "DenoiseOut.xyz";

                p.Start();
                // Both redirected streams are drained asynchronously before waiting. Otherwise the
                // child could block on a full output pipe and never exit.
                Task<string> standardOutput = p.StandardOutput.ReadToEndAsync();
                Task<string> standardError = p.StandardError.ReadToEndAsync();
                // The tool gets 60 seconds. After that it is killed and waited on, and ExitCode
                // then decides whether its output is read.
                if (!p.WaitForExit(60000))
                {
                    p.Kill();
                    p.WaitForExit();
                }

                if (p.ExitCode == 0)
                {
                    // The result starts from the grid file on disk, not from the in-memory values
                    // of original. Cells not written to the tool keep their stored values.
                    GridData newGridData = new GridData(original.FileName);
                    // The i-th output line is matched to the i-th point in writtenPoints. This
                    // relies on the tool writing one line per input line, in the same order.
                    string[] pointRepostionValues = File.ReadAllLines(outputFile);
                    int i = 0;
                    foreach (GridDataPoint point in writtenPoints)
                    {
                        // Only the third space-separated token is used as the new value. The X and
                        // Y the tool writes are ignored, and the cell position comes from
                        // writtenPoints.
                        string[] repositionedPoint = pointRepostionValues[i].Split(' ');
                        newGridData.Values[point.I, point.J] = EnterData.ConvertToDouble(repositionedPoint[2]);
                        i++;
                    }
                    newGridData.SaveAs(outputFileName);
                }
                else
                {
                    // On failure, standard output is drained first, and the error text from
                    // standard error is put into the exception message.
                    standardOutput.Wait();
                    throw new InvalidOperationException("MDenoise.exe exited with code " + p.ExitCode + ": " + standardError.Result);
                }
            }
        }

        /// <summary>
        /// The double is converted to decimal before rounding, so the text shows the rounded
        /// decimal digits rather than binary float artefacts. Math.Round on decimal rounds half to
        /// even, so 2.345 with 2 decimals gives 2.34. NaN, infinity or very large values make
        /// Convert.ToDecimal throw.
        /// </summary>
        private static string roundedValue(double value, int nDecimal)
        {
            return Math.Round(Convert.ToDecimal(value), nDecimal).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The zone is the ceiling of (180 + longitude) / 6. For longitude -9.1, a = 28.48, the
        /// floor is 28, and because a &gt; 28 the zone becomes 29. For longitude 0, a = 30 exactly
        /// and the zone stays 30. Latitude must be strictly positive for a northern zone; a
        /// latitude of exactly 0 gives the south variant.
        /// </summary>
        public static ProjectionInfo UtmFromLatLon(Coordinate coordinate)
        {
            int zone = 0;
            double a = (180 + coordinate.X) / 6;
            zone = Convert.ToInt32(Math.Floor(Convert.ToDecimal(a)));
            if (a > zone)
            {
                zone++;
            }
            string utmProjString;
            if (coordinate.Y > 0)
            {
                utmProjString = "+proj=utm +zone=" + zone + " +north +ellps=WGS84 +datum=WGS84 +units=m +no_defs ";
            }
            else
            {
                utmProjString = "+proj=utm +zone=" + zone + " +south +ellps=WGS84 +datum=WGS84 +units=m +no_defs ";
            }

            return ProjectionInfo.FromProj4String(utmProjString);
        }

        /// <summary>
        /// Takes one sample per segment, at the segment's midpoint, and keeps each cell containing
        /// a midpoint once, in line order. Cells a segment crosses away from its midpoint are not
        /// returned. Midpoints outside the grid are skipped, and a line with fewer than two
        /// coordinates gives an empty list.
        /// </summary>
        public static IList<GridPoint> GetGridDataPointsAlongLine(IGeometry line, GridData dtm)
        {
            IList<GridPoint> gridPoints = new List<GridPoint>();
            for (int i = 1; i < line.Coordinates.Count(); i++)
            {
                Coordinate coordinate = new Coordinate((line.Coordinates[i - 1].X + line.Coordinates[i].X) / 2, (line.Coordinates[i - 1].Y + line.Coordinates[i].Y) / 2);
                GridPoint gridPoint = dtm.Grid.GetGridPoint(coordinate);
                if (gridPoint != null && !gridPoints.Contains(gridPoint))
                {
                    gridPoints.Add(gridPoint);
                }
            }
            return gridPoints;
        }

        public static NamedGeometryCollection AdjustLinesToCenterGridPoints(NamedGeometryCollection inputLines, Grid grid)
        {
            // Names are carried over to the adjusted lines. Lines that cannot be adjusted, because
            // the result is null, are dropped, so the output can hold fewer entries than the
            // input.
            NamedGeometryCollection multiLine = new NamedGeometryCollection();
            foreach (NamedGeometry namedLineString in inputLines.NamedGeometries)
            {
                ILineString adjustedLineString = AdjustLineToCenterGridPoints(namedLineString.Geometry as ILineString, grid);
                if (adjustedLineString != null)
                {
                    multiLine.AddNamedGeometry(new NamedGeometry(namedLineString.Name, adjustedLineString));
                }
            }
            return multiLine;
        }

        /// <summary>
        /// Given a set of a multiline string, creates a new MultiLineString which is placed along the center of the grid points involved.
        /// </summary>
        /// <param name="inputLines"></param>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static IMultiLineString AdjustLinesToCenterGridPoints(IMultiLineString inputLines, Grid grid)
        {
            IList<ILineString> newLines = new List<ILineString>();
            // Only LineString members are adjusted. Other geometries in the collection, and lines
            // that adjust to null, are left out of the result.
            foreach (var lineString in inputLines.Geometries.Where(x => x is LineString))
            {
                ILineString adjustedLineString = AdjustLineToCenterGridPoints((ILineString)lineString, grid);

                if (adjustedLineString != null)
                {
                    newLines.Add(adjustedLineString);
                }
            }
            return NetTopologySuite.Geometries.GeometryFactory.Default.CreateMultiLineString(newLines.ToArray());
        }

        public static ILineString AdjustLineToCenterGridPoints(ILineString inputLine, Grid grid)
        {
            // The line is clipped to the grid boundary first. If the clip yields anything other
            // than a single LineString, for example separate pieces when the line leaves and
            // re-enters the grid, the cast gives null and no line is returned.
            ILineString lineString = inputLine.Intersection(grid.BoundaryPolygon) as ILineString;
            if (lineString == null || lineString.IsEmpty)
            {
                return null;
            }
            IList<GridPoint> mustBeChecked = new List<GridPoint>();

            // Scans every cell of the grid and collects, as candidates for the walk, those whose
            // polygon intersects the clipped line.
            for (int i = 0; i < grid.IUB; i++)
            {
                for (int j = 0; j < grid.JUB; j++)
                {
                    if (grid.GetPolygon(i, j) != null && grid.GetPolygon(i, j).Intersects(lineString))
                    {
                        mustBeChecked.Add(grid.GetGridPoint(grid.GetCenter(i, j)));
                    }
                }
            }

            IList<GridPoint> finalGridPoints = new List<GridPoint>();

            // The walk runs from the cell holding the clipped line's first coordinate to the cell
            // holding its last coordinate.
            GridPoint startGridPoint = grid.GetGridPoint(lineString.Coordinates[0]);
            GridPoint endGridPoint = grid.GetGridPoint(lineString.Coordinates[lineString.Coordinates.Count() - 1]);

            GridPoint currentGridPoint = startGridPoint;
            finalGridPoints.Add(currentGridPoint);
            mustBeChecked.Remove(currentGridPoint);

            while (!currentGridPoint.Equals(endGridPoint))
            {

                // Only candidates adjacent to the current cell, as judged by IsNearNeighbor, are
                // eligible for the next step.
                List<GridPoint> neighbors = mustBeChecked.Where(x => currentGridPoint.IsNearNeighbor(x)).ToList();

                if (neighbors.Count > 0)
                {
                    GridPoint previousPoint = currentGridPoint;
                    // The next cell is the neighbour whose centre is nearest the line. Ties go to
                    // the neighbour whose centre is nearest the previous cell.
                    currentGridPoint = neighbors.OrderBy(x => lineString.Distance(x.CenterPoint)).ThenBy(x => x.CenterPoint.Distance(previousPoint.CenterPoint)).First();
                    finalGridPoints.Add(currentGridPoint);                    

                    ILineString segment = NetTopologySuite.Geometries.GeometryFactory.Default.CreateLineString(new Coordinate[] { previousPoint.CenterPoint.Coordinate, currentGridPoint.CenterPoint.Coordinate });
                    // Neighbours whose polygon the new step segment crosses are removed from the
                    // candidates, so the walk does not come back through cells it has already cut
                    // across.
                    foreach (var neighborToDelete in neighbors.Where(x => x.Polygon.Crosses(segment)))
                    {
                        mustBeChecked.Remove(neighborToDelete);
                    }                    
                }
                else
                {
                    // At a dead end, the current cell is removed from both the candidates and the
                    // path, and the walk steps back to the previous path cell. If the path becomes
                    // empty, the walk jumps straight to the end cell, which ends the loop.
                    mustBeChecked.Remove(currentGridPoint);
                    finalGridPoints.Remove(currentGridPoint);
                    if (finalGridPoints.Any())
                    {
                        currentGridPoint = finalGridPoints.Last();
                    }
                    else
                    {
                        currentGridPoint = endGridPoint;
                    }
                }
            }
            finalGridPoints.Add(endGridPoint);

            // When backtracking emptied the path, the list holds only the end cell and null is
            // returned.
            if (finalGridPoints.Count > 1)
            {
                return NetTopologySuite.Geometries.GeometryFactory.Default.CreateLineString(finalGridPoints.Select(x => x.CenterPoint.Coordinate).ToArray());
            }
            else
            {
                return null;
            }
        }

        public static GridData GetCellArea(GridData bathymetry)
        {
            // Only mapped cells are overwritten below. Unmapped cells keep the values of the base
            // matrix built from bathymetry.
            GridData areas = GridDataFactory.CreateBaseMatrix(bathymetry, 0, RiverNodeElev);
            CoordinateTransformation transformation = null;
            if (bathymetry.Grid.GeographicCoordinates)
            {
                double x = bathymetry.Grid.BoundaryPolygon.Centroid.X;
                double a = (180 + x) / 6;
                // Convert.ToInt32 rounds to the nearest integer, but together with the increment
                // it still gives the ceiling of a. For example, 28.48 becomes 28 and then 29,
                // while 28.67 becomes 29 and stays 29. The result is the same zone rule as
                // UtmFromLatLon, here taken at the boundary centroid. The source system is fixed
                // to WGS 1984, not read from the grid.
                int zone = Convert.ToInt32(a);
                if(a > zone)
                {
                    zone++;
                }
                string pole;
                if(bathymetry.Grid.BoundaryPolygon.Centroid.Y > 0)
                {
                    pole = "N";
                }
                else
                {
                    pole = "S";
                }
                string utmEPSGName = "WGS1984UTMZone"+zone.ToString()+pole;
                transformation = new CoordinateTransformation();
                transformation.Source = KnownCoordinateSystems.Geographic.World.WGS1984;
                transformation.Target = KnownCoordinateSystems.Projected.UtmWgs1984.GetProjection(utmEPSGName);
            }
            for (int i = 0; i < bathymetry.Grid.IUB; i++)
            {
                for (int j = 0; j < bathymetry.Grid.JUB; j++)
                {
                    if (bathymetry.Mapping[i, j])
                    {
                        // The corner nodes of cell (i,j) are nodes (i,j), (i,j+1), (i+1,j) and
                        // (i+1,j+1) of the connection arrays, which hold one more node than cells
                        // in each direction.
                        Coordinate bottomLeft = new Coordinate(bathymetry.Grid.ConnectionX[i, j], bathymetry.Grid.ConnectionY[i, j]);
                        Coordinate topLeft = new Coordinate(bathymetry.Grid.ConnectionX[i, j + 1], bathymetry.Grid.ConnectionY[i, j + 1]);
                        Coordinate bottomRight = new Coordinate(bathymetry.Grid.ConnectionX[i + 1, j], bathymetry.Grid.ConnectionY[i + 1, j]);
                        Coordinate topRight = new Coordinate(bathymetry.Grid.ConnectionX[i + 1, j + 1], bathymetry.Grid.ConnectionY[i + 1, j + 1]);

                        IList<Coordinate> coordinates;
                        if(transformation != null)
                        {
                            coordinates = new List<Coordinate>() { GeometryTransform.TransformCoordinate(bottomLeft, transformation.Source, transformation.Target),
                                                                    GeometryTransform.TransformCoordinate(topLeft, transformation.Source, transformation.Target),
                                                                    GeometryTransform.TransformCoordinate(topRight, transformation.Source, transformation.Target),
                                                                    GeometryTransform.TransformCoordinate(bottomRight, transformation.Source, transformation.Target),
                                                                    GeometryTransform.TransformCoordinate(bottomLeft, transformation.Source, transformation.Target)};
                        }
                        else
                        {
                            // The ring runs bottom-left, top-left, top-right, bottom-right and
                            // repeats bottom-left, because a polygon ring must be closed.
                            coordinates = new List<Coordinate>() { bottomLeft,
                                                                   topLeft,
                                                                   topRight,
                                                                   bottomRight,
                                                                   bottomLeft };
                        }                        

                        IPolygon polygon = NetTopologySuite.Geometries.GeometryFactory.Default.CreatePolygon(coordinates.ToArray());
                        // NetTopologySuite returns a non-negative area whichever way the ring
                        // winds. For reprojected cells the area is in square metres; otherwise it
                        // is in the grid's own units squared.
                        areas.Values[i,j] = polygon.Area;
                    }
                }
            }
            return areas;
        }
    }
}

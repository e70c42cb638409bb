/*
 * Fills two-dimensional GridData value matrices from scattered XYZ points, from other grids or
 * from raster layers. It also builds blank 2D and 3D matrices that copy a grid's mapping, reads
 * and patches ASCII grid files with a six-line header, and cuts a vertical section out of layered
 * 3D data. The Mapping mask is the shared rule: each fill writes only cells whose Mapping entry is
 * true and leaves the rest as they were. The triangulation and bilinear fills mark cells they
 * cannot resolve with -55 (or undefinedPointValue). They then fill those cells through
 * FillGridDataByIWD on a fresh base matrix, using the cells already filled as sources.
 * getInterpolationMapping gives the IWD, triangulation and nearest fills a 0/1 eligibility matrix
 * built from optional restriction polygons.
 */
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using CalviNor.Utils.Triangulator;
using CSharpIDW;
using SharpMap.Data;
using SharpMap.Layers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using CalviNor.Shared.Business.Views;
using DotSpatial.Projections;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using System.Threading.Tasks;

namespace CalviNor.Shared.Business
{
    /// <summary>
    /// Construção e inicialização de grelhas a partir de pontos
    /// </summary>
    public static class GridDataFactory
    {
        /// <summary>
        /// Algoritmos de interpolação disponíveis
        /// </summary>
        public enum GridInterpolationMethods
        {
            /// <summary>
            /// Explicit numbers fix the integer each member converts to, so reordering the members
            /// does not change the value any of them stands for.
            /// </summary>
            Average = 0,
            InverseWeightedDistance = 1,
            Triangulation = 2,
            Bilinear = 3,
            AverageNestedGrid = 4,
            Minimum = 5
        }

        /// <summary>
        /// Preenche os dados da grelha indicada com base num conjunto de pontos indicados, recorrendo à interpolação por Inverse Weighted Distance
        /// </summary>
        /// <param name="gridData">Matriz de dados da grelha</param>
        /// <param name="sourcePoints">Pontos fonte para interpolação</param>
        /// <param name="gcPolygons">Poligonos de restrição à interpolação, apenas são preenchidas as células dentro dos polígonos</param>
        public static void FillGridDataByIWD(GridData gridData, IList<Coordinate> sourcePoints, IGeometryCollection gcPolygons = null)
        {
            // The interpolator works in two dimensions, X and Y, and each query point is the
            // centre of a grid cell.
            var dimensions = 2;
            // Eligibility matrix from getInterpolationMapping: a cell is written only when it is
            // mapped in gridData and its value here is above zero. With no polygons, every mapped
            // cell qualifies.
            var gridDataPointsForInterpolation = getInterpolationMapping(gridData, gcPolygons);

            IList<CSharpIDW.Point> idwPoints = new List<CSharpIDW.Point>();

            // Each source coordinate becomes an IDW point with Z first, followed by X and Y, so Z
            // is the value spread over the grid and X and Y place it.
            for (var i = 0; i < sourcePoints.Count; i++)
                idwPoints.Add(new CSharpIDW.Point(sourcePoints[i].Z, sourcePoints[i].X, sourcePoints[i].Y));

            // The last argument is capped by the number of source points: 4 sources give 4, 20
            // sources give 6, and an empty list gives 0.
            var interpolator = new IdwInterpolator(dimensions, 2, Math.Min(6, sourcePoints.Count));
            interpolator.AddPointRange(idwPoints);
            // Rows run sequentially here, unlike the parallel loops elsewhere in this class. Cells
            // that are unmapped or not eligible keep whatever value they held before the call.
            for (var i = 0; i < gridData.Grid.IUB; i++)
                for (var j = 0; j < gridData.Grid.JUB; j++)
                    if (gridData.Mapping[i, j] && gridDataPointsForInterpolation.Values[i, j] > 0)
                    {
                        var points = new double[dimensions];
                        points[0] = gridData.Grid.GetCenter(i, j).X;
                        points[1] = gridData.Grid.GetCenter(i, j).Y;
                        // A cell centre with a NaN coordinate cannot be used as a query point, so
                        // that cell receives the grid's FillValue instead; on a base matrix built
                        // with fillValue -99 that means -99.
                        if (!double.IsNaN(points[0]) && !double.IsNaN(points[1]))
                            gridData.Values[i, j] = interpolator.Interpolate(new[] { points[0], points[1] }).Value;
                        else
                            gridData.Values[i, j] = gridData.FillValue;
                    }
        }
        /// <summary>
        /// Preenche os dados da grelha indicada com base num conjunto de pontos indicados, recorrendo à interpolação por triangulação
        /// </summary>
        /// <param name="gridData">Matriz de dados da grelha</param>
        /// <param name="sourcePoints">Pontos fonte para interpolação</param>
        /// <param name="undefinedPointValue">valor da variável quando não está definida</param>
        /// <param name="tolerance">tolerância de triangulação</param>
        public static void FillGridDataByTriangulation(GridData gridData, IList<Coordinate> sourcePoints, double undefinedPointValue, double tolerance = double.NaN, string triangleFile = null, bool extrapolate = false, IGeometryCollection gcPolygons = null)
        {
            // The triangulation is built once from all source points, with the tolerance passed
            // through unchanged (NaN by default), and is then shared by every cell query below.
            var triangulator = new Triangulator(sourcePoints, tolerance);
            // Eligibility matrix as in FillGridDataByIWD: only mapped cells whose value here is
            // above zero are triangulated.
            var gridDataPointsForInterpolation = getInterpolationMapping(gridData, gcPolygons);
            // When a file path is given, the triangles are saved with the grid's projection string
            // before any cell is filled, so the saved mesh is the same one the fill uses.
            if (!string.IsNullOrEmpty(triangleFile))
                NamedGeometryCollection.SaveNTSGeometryCollection(triangulator.Triangles, gridData.Grid.ProjProjectionString, triangleFile);

            // Bounding box of the whole triangle set, used as a cheap first test. Centres outside
            // it skip InterpolatePoint entirely. Centres inside the box but outside every triangle
            // still reach InterpolatePoint, and a NaN result is treated as a miss.
            var geometryEnvelope = triangulator.Triangles.Envelope.EnvelopeInternal;

            // This flag is shared by all threads of the loop below. Every writer stores true, so
            // concurrent writes never disagree.
            var extrapolationNeeded = false;
            // Rows are split across threads. Each iteration writes only row i of gridData.Values,
            // so no two threads write the same cell.
            Parallel.For(0, gridData.Grid.IUB, i =>
            {
                for (var j = 0; j < gridData.Grid.JUB; j++)
                    if (gridData.Mapping[i, j] && gridDataPointsForInterpolation.Values[i, j] > 0)
                    {
                        var gridPoint = gridData.Grid.GetCenter(i, j);
                        if (geometryEnvelope.Contains(gridPoint))
                        {
                            var z = triangulator.InterpolatePoint(gridPoint);
                            if (!double.IsNaN(z))
                                gridData.Values[i, j] = z;
                            else
                            {
                                // -55 marks a cell the triangulation could not resolve; the
                                // extrapolation pass below looks for exactly this value.
                                gridData.Values[i, j] = -55;
                                extrapolationNeeded = true;
                            }
                        }
                        else
                        {
                            // Centres outside the triangle envelope get the same -55 marker.
                            gridData.Values[i, j] = -55;
                            extrapolationNeeded = true;
                        }
                    }
            });

            // Extrapolation runs only when at least one cell missed and the caller passed
            // extrapolate true. Otherwise the -55 markers stay in the output.
            if (extrapolationNeeded & extrapolate)
            {
                // Scratch matrix on the same grid and mapping: mapped cells start at 0 and
                // unmapped cells at -99. IWD then overwrites every mapped cell whose centre is
                // finite.
                var nonInterPolatedPoints = CreateBaseMatrix(gridData, -99, 0);
                // Only mapped cells whose value exceeds -55 become IDW sources, so the marked
                // cells are excluded and the resolved cells act as known points. Example: mapped
                // values 12, -55 and 8 yield two sources carrying 12 and 8.
                var coordinates = gridData.MappedGridDataPoints.Where(x => x.Value > -55).Select(x => new CoordinateZ(x.CenterPoint.X, x.CenterPoint.Y, x.Value)).ToList<Coordinate>();
                // No polygons are passed, so every mapped cell of the scratch matrix is
                // interpolated, including cells that already triangulated. Only the marked cells
                // are copied back.
                FillGridDataByIWD(nonInterPolatedPoints, coordinates);

                Parallel.For(0, gridData.Grid.IUB, i =>
                {
                    for (var j = 0; j < gridData.Grid.JUB; j++)
                        if (gridData.Mapping[i, j] && gridDataPointsForInterpolation.Values[i, j] > 0 && Math.Abs(gridData.Values[i, j] - -55) < 0.0000000001)
                        {
                            gridData.Values[i, j] = nonInterPolatedPoints.Values[i, j];
                        }
                });
            }
        }

        /// <summary>
        /// Preenche os dados da grelha indicada com base num conjunto de pontos indicados, recorrendo à interpolação por triangulação, mantendo os pontos que serão preenchidos mais a frente
        /// </summary>
        /// <param name="gridData"></param>
        /// <param name="sourcePoints"></param>
        /// <param name="undefinedPointValue"></param>
        /// <param name="tolerance"></param>
        public static void FillGridDataByTriangulationInUndefined(GridData gridData, IList<Coordinate> sourcePoints, double undefinedPointValue, double tolerance = double.NaN, string triangleFile = null, bool extrapolate = false)
        {
            // Same flow as FillGridDataByTriangulation, but the targets are the cells currently
            // holding undefinedPointValue instead of a polygon eligibility set, so cells that
            // already have a value are preserved.
            var triangulator = new Triangulator(sourcePoints, tolerance);
            if (!string.IsNullOrEmpty(triangleFile))
                NamedGeometryCollection.SaveNTSGeometryCollection(triangulator.Triangles, gridData.Grid.ProjProjectionString, triangleFile);

            var geometryEnvelope = triangulator.Triangles.Envelope.EnvelopeInternal;

            var extrapolationNeeded = false;
            Parallel.For(0, gridData.Grid.IUB, i =>
            {
                for (var j = 0; j < gridData.Grid.JUB; j++)
                    if (gridData.Mapping[i, j] && Math.Abs(gridData.Values[i, j] - undefinedPointValue) < 0.0000000001)
                    {
                        var gridPoint = gridData.Grid.GetCenter(i, j);
                        if (geometryEnvelope.Contains(gridPoint))
                        {
                            var z = triangulator.InterpolatePoint(gridPoint);
                            if (!double.IsNaN(z))
                                gridData.Values[i, j] = z;
                            else
                            {
                                // A miss keeps undefinedPointValue, which also serves as the
                                // marker the extrapolation pass searches for.
                                gridData.Values[i, j] = undefinedPointValue;
                                extrapolationNeeded = true;
                            }
                        }
                        else
                        {
                            gridData.Values[i, j] = undefinedPointValue;
                            extrapolationNeeded = true;
                        }
                    }
            });

            // Extrapolation needs both a miss and extrapolate true; otherwise missed cells keep
            // undefinedPointValue.
            if (extrapolationNeeded & extrapolate)
            {
                var nonInterPolatedPoints = CreateBaseMatrix(gridData, -99, 0);
                // Sources are mapped cells strictly above undefinedPointValue. This covers cells
                // that were defined before the call as well as those just triangulated.
                var coordinates = gridData.MappedGridDataPoints.Where(x => x.Value > undefinedPointValue).Select(x => new CoordinateZ(x.CenterPoint.X, x.CenterPoint.Y, x.Value)).ToList<Coordinate>();
                FillGridDataByIWD(nonInterPolatedPoints, coordinates);

                Parallel.For(0, gridData.Grid.IUB, i =>
                {
                    for (var j = 0; j < gridData.Grid.JUB; j++)
                        if (gridData.Mapping[i, j] && Math.Abs(gridData.Values[i, j] - undefinedPointValue) < 0.0000000001)
                        {
                            gridData.Values[i, j] = nonInterPolatedPoints.Values[i, j];
                        }
                });
            }
        }

        /// <summary>
        /// Obtém uma grelha contendo apenas os pontos passíveis de interpolação de acordo com os parâmetros definidos
        /// </summary>
        /// <param name="gridData">Grelha com dados</param>
        /// <param name="gcPolygons">Polígonos de restrição à interpolação, os pontos dentro desta área serão marcados como aptos para interpolação</param>
        /// <returns></returns>
        private static GridData getInterpolationMapping(GridData gridData, IGeometryCollection gcPolygons)
        {
            GridData pointsForInterplolation;
            // With polygons, every mapped cell starts at 0 and only cells touching a polygon are
            // raised to 1. Unmapped cells hold -99 in both branches, so the callers'
            // greater-than-zero test rejects them.
            if (gcPolygons != null)
            {
                pointsForInterplolation = CreateBaseMatrix(gridData, -99, 0);
                IList<GridDataPoint> interpolationPoints = new List<GridDataPoint>();
                foreach (var item in gcPolygons)
                {
                    // Geometries in the collection that are not IPolygon are skipped and restrict
                    // nothing.
                    if (item is IPolygon)
                    {                        
                        var interpolationPolygon = item as IPolygon;
                        // A cell qualifies when its own polygon intersects the restriction
                        // polygon, so cells only partly inside still count. Cells whose Polygon is
                        // null never qualify. Union merges the matches of successive polygons into
                        // a single list.
                        interpolationPoints = interpolationPoints.Union(pointsForInterplolation.DefinedGridDataPoints.Where(gdp => gdp.Polygon != null && interpolationPolygon.Intersects(gdp.Polygon))).ToList();
                    }
                }
                // Writing 1 gives the same result however many polygons matched the cell.
                foreach (var point in interpolationPoints)
                    pointsForInterplolation.Values[point.I, point.J] = 1;
            }
            else
                pointsForInterplolation = CreateBaseMatrix(gridData, -99, 1);
            return pointsForInterplolation;
        }

        /// <summary>
        /// Preenche os dados da grelha indicada com base num conjunto de pontos indicados, recorrendo à interpolação pelo mais próximo
        /// </summary>
        /// <param name="gridData">Matriz de dados da grelha</param>
        /// <param name="sourcePoints">Pontos fonte para interpolação</param>
        /// <param name="gcPolygons">Poligonos de restrição à interpolação, apenas são preenchidas as células dentro dos polígonos</param>
        public static void FillGridDataByNearest(GridData gridData, IList<Coordinate> sourcePoints, IGeometryCollection gcPolygons = null)
        {
            // Same eligibility rule as the other point-based fills.
            var gridDataPointsForInterpolation = getInterpolationMapping(gridData, gcPolygons);
            // Rows run in parallel, and each thread writes only its own row.
            Parallel.For(0, gridData.Grid.IUB, i =>
            {
                for (var j = 0; j < gridData.Grid.JUB; j++)
                    if (gridData.Mapping[i, j] && gridDataPointsForInterpolation.Values[i, j] > 0)
                    {
                        var gridPoint = gridData.Grid.GetCenter(i, j);
                        // Each cell sorts the whole source list by distance to its centre and
                        // takes the first Z, so the cost grows with the number of cells times n
                        // log n. OrderBy is stable, so among equally distant points the earliest
                        // in the list wins. An empty source list makes First throw
                        // InvalidOperationException.
                        gridData.Values[i, j] = sourcePoints.OrderBy(x => x.Distance(gridPoint)).First().Z;
                    }
            });
        }

        /// <summary>
        /// Cria uma matriz de dados de grelha em que todos os elementos passíveis de picagem estão a 1 e os restantes a zero.
        /// </summary>
        /// <param name="GridData">Matriz de dados de grelha</param>
        /// <param name="fillValue">Valor para célula indevida de ser utilizada</param>
        /// <param name="defaultValue">Valor para célula utilizável</param>
        /// <returns></returns>
        public static GridData CreateBaseMatrix(GridData GridData, double fillValue, double defaultValue)
        {
            // The new GridData shares the same Grid object. Only Mapping, Values and FillValue are
            // set here.
            var result = new GridData(GridData.Grid);

            for (var i = 0; i < GridData.Grid.IUB; i++)
                for (var j = 0; j < GridData.Grid.JUB; j++)
                {
                    // The mapping is copied entry by entry rather than by assigning the array, so
                    // the result keeps the source's mask without sharing the array.
                    result.Mapping[i, j] = GridData.Mapping[i, j];
                    if (GridData.Mapping[i, j])
                        result.Values[i, j] = defaultValue;
                    else
                        result.Values[i, j] = fillValue;
                }
            // FillValue records the value used for unmapped cells. When this matrix is passed to
            // FillGridDataByIWD, a cell with a NaN centre receives this value, for example -99.
            result.FillValue = fillValue;

            return result;
        }

        /// <summary>
        /// Marks every cell of the grid as mapped, regardless of any existing data, and sets each
        /// to defaultValue. FillValue is not assigned here.
        /// </summary>
        public static GridData CreateAllOpenBaseMatrix(Grid grid, double defaultValue)
        {
            var result = new GridData(grid);

            for (var i = 0; i < grid.IUB; i++)
                for (var j = 0; j < grid.JUB; j++)
                {
                    result.Mapping[i, j] = true;
                    result.Values[i, j] = defaultValue;
                }

            return result;
        }


        /// <summary>
        /// Cria uma matriz de dados de grelha 3D em que todos os elementos passíveis de picagem estão a 1 e os restantes a zero.
        /// </summary>
        /// <param name="GridData">Matriz de dados de grelha</param>
        /// <param name="fillValue">Valor para célula indevida de ser utilizada</param>
        /// <param name="defaultValue">Valor para célula utilizável</param>
        /// <param name="numberOfLayers"></param>
        /// <returns></returns>
        public static GridData3D CreateBaseMatrix3D(GridData GridData, double fillValue, double defaultValue, int numberOfLayers)
        {
            // 3D matrix on the same grid with numberOfLayers layers.
            var result = new GridData3D(GridData.Grid, numberOfLayers);
            result.Grid = GridData.Grid;

            for (var i = 0; i < GridData.Grid.IUB; i++)
                for (var j = 0; j < GridData.Grid.JUB; j++)
                    for (var k = 0; k < result.KUB; k++)
                    {
                        // The 2D mapping is repeated down every layer: a mapped column is mapped
                        // at all k, and an unmapped column at none.
                        result.Mapping[i, j, k] = GridData.Mapping[i, j];

                        if (GridData.Mapping[i, j])
                            result.Values[i, j, k] = defaultValue;
                        else
                            result.Values[i, j, k] = fillValue;
                    }

            // Unmapped cells in every layer hold fillValue, and FillValue records it.
            result.FillValue = fillValue;
            return result;
        }

        /// <summary>
        /// Cria uma matriz de dados de grelha 3D em que todos os elementos passíveis de picagem estão a 1 e os restantes a zero.
        /// </summary>
        /// <param name="GridData">Matriz de dados de grelha</param>
        /// <param name="fillValue">Valor para célula indevida de ser utilizada</param>
        /// <param name="defaultValue">Valor para célula utilizável</param>
        /// <param name="numberOfLayers"></param>
        /// <returns></returns>
        public static GridData3D CreateBaseMatrix3D(GridData GridData, double fillValue, double defaultValue, int numberOfLayers, bool[,,] mapping)
        {
            // The layer count comes from numberOfLayers, while the mask comes from the supplied
            // array.
            var result = new GridData3D(GridData.Grid, numberOfLayers);
            result.Grid = GridData.Grid;
            // The array is assigned directly, so the result and the caller share it. Its
            // dimensions must cover IUB, JUB and KUB, or the indexing below throws
            // IndexOutOfRangeException.
            result.Mapping = mapping;

            for (var i = 0; i < result.Grid.IUB; i++)
                for (var j = 0; j < result.Grid.JUB; j++)
                    for (var k = 0; k < result.KUB; k++)
                    {
                        if (result.Mapping[i, j, k])
                            result.Values[i, j, k] = defaultValue;
                        else
                            result.Values[i, j, k] = fillValue;
                    }

            result.FillValue = fillValue;
            return result;
        }

        /// <summary>
        /// Cria uma matriz de dados de grelha 3D em que todos os elementos passíveis de picagem estão a 1 e os restantes a zero, baseado numa grelha 3D
        /// </summary>
        /// <param name="GridData">Matriz de dados de grelha</param>
        /// <param name="fillValue">Valor para célula indevida de ser utilizada</param>
        /// <param name="defaultValue">Valor para célula utilizável</param>
        /// <returns></returns>
        public static GridData3D CreateBaseMatrix3D(GridData3D GridData, double fillValue, double defaultValue)
        {
            // Layer count and mapping are taken from the 3D source, so the result has the same
            // shape and mask.
            var result = new GridData3D(GridData.Grid, GridData.KUB);
            result.Grid = GridData.Grid;

            for (var i = 0; i < GridData.Grid.IUB; i++)
                for (var j = 0; j < GridData.Grid.JUB; j++)
                    for (var k = 0; k < result.KUB; k++)
                    {
                        result.Mapping[i, j, k] = GridData.Mapping[i, j, k];
                        if (GridData.Mapping[i, j, k])
                            result.Values[i, j, k] = defaultValue;
                        else
                            result.Values[i, j, k] = fillValue;
                    }

            result.FillValue = fillValue;
            return result;
        }

        /// <summary>
        /// Copia os dados de uma GridData
        /// </summary>
        /// <param name="GridData"></param>
        /// <returns></returns>
        public static GridData CopyGridData(GridData GridData)
        {
            // Copies Values and Mapping entry by entry into a new GridData over the same Grid.
            // FillValue and Instant are carried over too, so the copy differs from the source only
            // in identity.
            GridData result = new GridData(GridData.Grid);

            for (var i = 0; i < GridData.Grid.IUB; i++)
                for (var j = 0; j < GridData.Grid.JUB; j++)
                {
                    result.Mapping[i, j] = GridData.Mapping[i, j];
                    result.Values[i, j] = GridData.Values[i, j];
                }

            result.FillValue = GridData.FillValue;
            result.Instant = GridData.Instant;
            return result;
        }

        /// <summary>
        /// Inicializa grelha media
        /// </summary>
        /// <param name="gridData">grelha de dados a inicializar com valores medios</param>
        /// <param name="xyz">Listagem de pontos para preenchimento. as coordenadas devem estar no sistema de coordenadas da grelha</param>
        /// <param name="nonValueValue">valor a utilizar para pontos sem informação</param>
        public static void FillGridDataByAverage(GridData gridData, IList<Coordinate> xyz, double nonValueValue)
        {
            // Two scratch matrices accumulate per-cell sums and point counts. Only mapped cells
            // are reset to zero here.
            GridData result = new GridData(gridData.Grid);
            GridData contador = new GridData(gridData.Grid);
            for (var i = 0; i < gridData.Grid.IUB; i++)
                for (var j = 0; j < gridData.Grid.JUB; j++)
                {
                    if (gridData.Mapping[i, j])
                    {
                        result.Values[i, j] = 0;
                        contador.Values[i, j] = 0;
                    }
                }

            // Each point is binned into the cell that GetGridPoint returns, and points for which
            // it returns null are dropped. Example: Z values 2, 4 and 9 falling in one cell add up
            // to 15 with a count of 3.
            foreach (var coordinate in xyz.OrderBy(x => x.X))
            {
                var gridPoint = gridData.Grid.GetGridPoint(coordinate);

                if (gridPoint != null)
                {
                    // Points that fall into unmapped cells are still accumulated in the scratch
                    // matrices, but the final pass never reads those cells.
                    result.Values[gridPoint.I, gridPoint.J] += coordinate.Z;
                    contador.Values[gridPoint.I, gridPoint.J] += 1;
                }
            }

            for (var i = 0; i < gridData.Grid.IUB; i++)
                for (var j = 0; j < gridData.Grid.JUB; j++)
                {
                    // Mapped cells with at least one point get the sum divided by the count (15 /
                    // 3 = 5 in the example). Mapped cells with no points get nonValueValue.
                    // Unmapped cells of gridData are not written at all.
                    if (gridData.Mapping[i, j])
                        if (contador.Values[i, j] > 0)
                        {
                            gridData.Values[i, j] = result.Values[i, j] / contador.Values[i, j];
                        }
                        else
                        {
                            gridData.Values[i, j] = nonValueValue;
                        }
                }

        }

        /// <summary>
        /// Inicializa grelha com os valores mínimos
        /// </summary>
        /// <param name="gridData">grelha de dados a inicializar com valores mínimos</param>
        /// <param name="xyz">Listagem de pontos para preenchimento. as coordenadas devem estar no sistema de coordenadas da grelha</param>
        /// <param name="nonValueValue">valor a utilizar para pontos sem informação</param>
        public static void FillGridDataByMinimum(GridData gridData, IList<Coordinate> xyz, double nonValueValue)
        {
            // Same binning as FillGridDataByAverage, but each mapped cell starts at
            // double.MaxValue and keeps a running minimum.
            GridData result = new GridData(gridData.Grid);
            GridData contador = new GridData(gridData.Grid);
            for (var i = 0; i < gridData.Grid.IUB; i++)
                for (var j = 0; j < gridData.Grid.JUB; j++)
                {
                    if (gridData.Mapping[i, j])
                    {
                        result.Values[i, j] = double.MaxValue;
                        contador.Values[i, j] = 0;
                    }
                }

            foreach (var coordinate in xyz.OrderBy(x => x.X))
            {
                var gridPoint = gridData.Grid.GetGridPoint(coordinate);

                if (gridPoint != null)
                {
                    // Example: Z values 7, 3 and 5 in one cell leave 3.
                    result.Values[gridPoint.I, gridPoint.J] = Math.Min(result.Values[gridPoint.I, gridPoint.J],
                        coordinate.Z);
                    // The count only separates cells that received a point from those that did
                    // not, so a cell with no points never shows double.MaxValue.
                    contador.Values[gridPoint.I, gridPoint.J] += 1;
                }
            }

            for (var i = 0; i < gridData.Grid.IUB; i++)
                for (var j = 0; j < gridData.Grid.JUB; j++)
                {
                    if (gridData.Mapping[i, j])
                        if (contador.Values[i, j] > 0)
                        {
                            gridData.Values[i, j] = result.Values[i, j];
                        }
                        else
                        {
                            // Mapped cells with no points get nonValueValue, and unmapped cells
                            // are untouched.
                            gridData.Values[i, j] = nonValueValue;
                        }
                }

        }

        /// <summary>
        /// Preenche uma grelha com resolução baixa com base numa grelha de alta-resolução usando um método bilinear.
        /// A grelha de origem tem de ter maior resolução do que a grelha de destino. Não é afetado a estrutura da grelha de destino
        /// </summary>
        /// <param name="originalGridData">Grelha de origem</param>
        /// <param name="newGridData">Grelha de destino</param>
        public static void FillGridDataByBilinearInterpolation(GridData originalGridData, GridData newGridData)
        {
            // Set when any mapped target cell could not be computed from four source neighbours;
            // it triggers the IDW refill at the end.
            var needsRefill = false;
            // Both average spacings of the target must be strictly smaller than the source's,
            // meaning the target is finer. Equal or coarser spacing in either direction reaches
            // the throw below.
            if (newGridData.Grid.AverageGridSpacingX < originalGridData.Grid.AverageGridSpacingX &
                newGridData.Grid.AverageGridSpacingY < originalGridData.Grid.AverageGridSpacingY)
            {
                for (int i = 0; i < newGridData.Grid.IUB; i++)
                    for (int j = 0; j < newGridData.Grid.JUB; j++)
                    {
                        if (newGridData.Mapping[i, j])
                        {
                            // Source cell that contains the target cell's centre, or null when the
                            // centre lies outside the source grid.
                            var gp = originalGridData.Grid.GetGridPoint(newGridData.Grid.CenterPoint(i, j));
                            if (gp != null && originalGridData.Mapping[gp.I, gp.J])
                            {

                                // Four source values around the target centre, taken on the side
                                // of the source cell's centre where the target centre lies.
                                var cornersValues = getCornersValuesFromPoint(newGridData.Grid.CenterPoint(i, j),
                                originalGridData.Grid.CenterPoint(gp.I, gp.J), originalGridData, gp.I, gp.J);

                                if (cornersValues != null)
                                {
                                    // Signed offset of the target centre from the source centre,
                                    // as a fraction of the source cell's width between column
                                    // faces gp.J and gp.J + 1. It is negative when the target
                                    // centre lies left of the source centre. Example: width 10
                                    // with the target centre 3 units left gives -0.3.
                                    var newX =
                                    (newGridData.Grid.CenterPoint(i, j).X - originalGridData.Grid.CenterPoint(gp.I, gp.J).X) /
                                    (originalGridData.Grid.ConnectionX[gp.I, gp.J + 1] -
                                     originalGridData.Grid.ConnectionX[gp.I, gp.J]);

                                    // Same fraction in Y, using the source cell's height between
                                    // row faces gp.I and gp.I + 1.
                                    var newY =
                                    (newGridData.Grid.CenterPoint(i, j).Y - originalGridData.Grid.CenterPoint(gp.I, gp.J).Y) / (originalGridData.Grid.ConnectionY[gp.I + 1, gp.J] - originalGridData.Grid.ConnectionY[gp.I, gp.J]);

                                    // Continuing the example, BiLinearInterpolation turns -0.3
                                    // into 0.7. That is the offset from the left neighbour's
                                    // centre when both cells are 10 wide, which matches the
                                    // left-side corner order from getCornersValuesFromPoint.
                                    newGridData.Values[i, j] = BiLinearInterpolation(cornersValues[0], cornersValues[1],
                                    cornersValues[2], cornersValues[3], newX, newY);
                                }
                                else
                                {
                                    // -55 marks the cell for the IDW refill below.
                                    needsRefill = true;
                                    newGridData.Values[i, j] = -55;

                                }
                            }
                            else
                            {
                                // The centre falls outside the source grid or on an unmapped
                                // source cell, so the cell is marked the same way.
                                needsRefill = true;
                                newGridData.Values[i, j] = -55;
                            }
                        }
                    }
            }
            else
                throw new Exception(
                    "Not implemented Bilinear Interpolation for reducing resolution. Please use Average or IWD methods");

            // The refill follows the same pattern as the triangulation extrapolation: IDW from the
            // cells already filled, copied only into cells still at -55.
            if (needsRefill)
            {
                var nonInterPolatedPoints = CreateBaseMatrix(newGridData, -99, 0);
                var coordinates = newGridData.MappedGridDataPoints.Where(x => x.Value > -55).Select(x => new CoordinateZ(x.CenterPoint.X, x.CenterPoint.Y, x.Value)).ToList<Coordinate>();
                FillGridDataByIWD(nonInterPolatedPoints, coordinates);
                Parallel.For(0, newGridData.Grid.IUB, i =>
                {
                    for (var j = 0; j < newGridData.Grid.JUB; j++)
                        if (newGridData.Mapping[i, j] && Math.Abs(newGridData.Values[i, j] - -55) < 0.0000000001)
                            newGridData.Values[i, j] = nonInterPolatedPoints.Values[i, j];
                });
            }
        }

        /// <summary>
        /// Obtém os valores dos cantos para interpolar bilinearmente
        /// </summary>
        /// <param name="p"></param>
        /// <param name="gridData"></param>
        /// <returns></returns>
        private static double[] getCornersValuesFromPoint(IPoint p, IPoint Center, GridData gridData, int i, int j)
        {
            // The neighbour column and row are chosen on the side of the source centre where the
            // point lies: the higher index when p is at or beyond the centre, the lower index
            // otherwise. Example: p.X >= Center.X and p.Y < Center.Y give jNext = j + 1 and iNext
            // = i - 1.
            int jNext = p.X >= Center.X ? j + 1 : j - 1, iNext = p.Y >= Center.Y ? i + 1 : i - 1;
            // Any neighbour index outside 0..JUB-1 or 0..IUB-1 returns null. This check runs
            // before any Mapping lookup, so the indexing below stays inside the arrays.
            if (jNext < 0 || jNext >= gridData.Grid.JUB || iNext < 0 || iNext >= gridData.Grid.IUB)
                return null;
            // Each branch returns the corners in the order lower row and lower column, lower row
            // and higher column, higher row and lower column, higher row and higher column. This
            // matches p00, p01, p10 and p11 of BiLinearInterpolation.
            if (p.X >= Center.X)
            {
                // If any of the needed neighbours is unmapped or off the grid, the method returns
                // null and the caller falls back to the refill.
                if (!gridData.Mapping[i, j + 1])
                    return null;

                if (p.Y >= Center.Y)
                {
                    if (!gridData.Mapping[i + 1, j] || !gridData.Mapping[i + 1, j + 1])
                        return null;
                    else
                        return new[]
                        {
                            gridData.Values[i, j], gridData.Values[i, j + 1], gridData.Values[i + 1, j], gridData.Values[i + 1, j + 1]
                        };
                }
                else
                {
                    // With the point below the centre, row i - 1 becomes the lower row, so the
                    // source cell's own values move into the higher-row slots.
                    if (!gridData.Mapping[i - 1, j] || !gridData.Mapping[i - 1, j + 1])
                        return null;

                    return new[]
                    {
                            gridData.Values[i - 1, j], gridData.Values[i - 1, j + 1],gridData.Values[i, j], gridData.Values[i, j + 1]
                        };


                }
            }
            else
            {
                // With the point left of the centre, column j - 1 becomes the lower column. The
                // caller's X fraction is then negative, and BiLinearInterpolation folds it back
                // into 0..1.
                if (!gridData.Mapping[i, j - 1])
                    return null;

                if (p.Y >= Center.Y)
                {
                    if (!gridData.Mapping[i + 1, j] || !gridData.Mapping[i + 1, j - 1])
                        return null;

                    return new[]
                    {
                            gridData.Values[i, j - 1], gridData.Values[i, j],gridData.Values[i + 1, j - 1] , gridData.Values[i + 1, j]
                        };

                }
                else
                {
                    if (!gridData.Mapping[i - 1, j] || !gridData.Mapping[i - 1, j - 1])
                        return null;

                    return new[]
                    {
                            gridData.Values[i - 1, j - 1], gridData.Values[i - 1, j],gridData.Values[i, j - 1], gridData.Values[i, j]
                        };
                }

            }
        }

        /// <summary>
        /// Preenche uma grelha de resolução mais baixa com base numa grelha de boa resolução. A grelha destino tem de ter valores mais baixos que a grelha de origem
        /// Não altera a mappingd a grelha de destino
        /// </summary>
        /// <param name="sonGrid">Grelha de origem, com alta resolução</param>
        /// <param name="fatherGrid">Grelha de destino, com baixa resolução</param>
        public static void FillFatherGridDataBySonAverage(GridData sonGrid, GridData fatherGrid)
        {
            // Block size in son cells per father cell, for each direction. Example: 100 son
            // columns over 25 father columns gives blocks 4 wide.
            var columnsAreaFraction = Math.Floor(Convert.ToDouble(sonGrid.Grid.JUB / fatherGrid.Grid.JUB));
            var rowsAreaFraction = Math.Floor(Convert.ToDouble(sonGrid.Grid.IUB / fatherGrid.Grid.IUB));

            double sum;
            int count;

            // Block origin in the son grid. It advances by one block per father column and resets
            // to column 0 at each new father row.
            var sonIStart = 0;
            var sonJStart = 0;

            for (int fatherI = 0; fatherI < fatherGrid.Grid.IUB; fatherI++)
            {
                for (int fatherJ = 0; fatherJ < fatherGrid.Grid.JUB; fatherJ++)
                {

                    // Unmapped father cells are skipped, but the block origin below still
                    // advances, so later blocks stay aligned with their father cells.
                    if (fatherGrid.Mapping[fatherI, fatherJ])
                    {
                        sum = 0;
                        count = 0;
                        // Each father cell averages a block of rowsAreaFraction by
                        // columnsAreaFraction son cells, starting at sonIStart and sonJStart.
                        for (int sonI = sonIStart; sonI < sonIStart + rowsAreaFraction; sonI++)
                        {
                            for (int sonJ = sonJStart; sonJ < sonJStart + columnsAreaFraction; sonJ++)
                            {
                                // Only mapped son cells enter the average.
                                if (sonGrid.Mapping[sonI, sonJ])
                                {
                                    sum = sum + sonGrid.Values[sonI, sonJ];
                                    count++;
                                }
                            }
                        }
                        // A father cell whose block has no mapped son cell is unmapped, and its
                        // value is left as it was. Example: a 4 by 4 block with three mapped son
                        // values 1, 2 and 6 gives 3.
                        if (count > 0)
                            fatherGrid.Values[fatherI, fatherJ] = sum / count;
                        else
                            fatherGrid.Mapping[fatherI, fatherJ] = false;
                    }

                    // Moves to the next block column, including after an unmapped father cell.
                    sonJStart = sonJStart + (int)columnsAreaFraction;
                }
                // The next father row starts one block further down the son rows and back at son
                // column 0.
                sonIStart = sonIStart + (int)rowsAreaFraction;
                sonJStart = 0;
            }
        }

        /// <summary>
        /// Preenche uma grelha de resolução mais baixa com base numa grelha de boa resolução. A grelha destino tem de ter valores mais baixos que a grelha de origem
        /// Altera a mappingd a grelha de destino
        /// </summary>
        /// <param name="sonGrid">Grelha de origem, com alta resolução</param>
        /// <param name="fatherGrid">Grelha de destino, com baixa resolução</param>
        public static void FillFatherGridDataValuesAndMappingBySonAverage(GridData sonGrid, GridData fatherGrid)
        {
            // Same block layout as FillFatherGridDataBySonAverage, but the father mapping is
            // rebuilt from the son grid rather than respected.
            var columnsAreaFraction = Math.Floor(Convert.ToDouble(sonGrid.Grid.JUB / fatherGrid.Grid.JUB));
            var rowsAreaFraction = Math.Floor(Convert.ToDouble(sonGrid.Grid.IUB / fatherGrid.Grid.IUB));

            double sum;
            int count;

            var sonIStart = 0;
            var sonJStart = 0;
            int num;

            for (int fatherI = 0; fatherI < fatherGrid.Grid.IUB; fatherI++)
            {
                for (int fatherJ = 0; fatherJ < fatherGrid.Grid.JUB; fatherJ++)
                {
                    sum = 0;
                    count = 0;
                    // Every father cell starts unmapped and is switched on only if its block
                    // passes the test below.
                    fatherGrid.Mapping[fatherI, fatherJ] = false;

                    num = 0;
                    for (int sonI = sonIStart; sonI < sonIStart + rowsAreaFraction; sonI++)
                    {
                        for (int sonJ = sonJStart; sonJ < sonJStart + columnsAreaFraction; sonJ++)
                        {
                            if (sonGrid.Mapping[sonI, sonJ])
                            {
                                num++;

                                sum = sum + sonGrid.Values[sonI, sonJ];
                                count++;
                            }
                        }
                    }
                    // More than half of the block's son cells must be mapped. In a 4 by 4 block, 8
                    // mapped cells are not enough and 9 are. Rejected cells stay unmapped and keep
                    // their previous value.
                    if (count > 0 && num > columnsAreaFraction * rowsAreaFraction * 0.5)
                    {
                        fatherGrid.Mapping[fatherI, fatherJ] = true;
                        fatherGrid.Values[fatherI, fatherJ] = sum / count;
                    }

                    sonJStart = sonJStart + (int)columnsAreaFraction;
                }
                sonIStart = sonIStart + (int)rowsAreaFraction;
                sonJStart = 0;
            }
        }


        /// <summary>
        /// Cria uma grelha com base num ficheiro .asc
        /// </summary>
        /// <param name="ascGridFileName"></param>
        /// <param name="spacingFactor"></param>
        /// <returns></returns>
        public static GridData CreateFromASCIIGrid(string ascGridFileName, int coordinateSystem = 5, double spacingFactor = 1.0, double minValid = double.MinValue, double maxValid = double.MaxValue)
        {

            // The whole file is read into memory. The first six lines are the header, and row data
            // starts at line index 6.
            var content = File.ReadAllLines(ascGridFileName);

            // Each header line is split on spaces and only its second token is parsed, so the
            // keyword text is not checked. The lines must come in the order columns, rows, X
            // origin, Y origin, cell size and no-data value. Convert parses with the current
            // culture.
            var split = content[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var gridWidth = Convert.ToInt32(split[1]);

            split = content[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var gridHeigth = Convert.ToInt32(split[1]);

            split = content[2].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var gridX = Convert.ToDouble(split[1]);

            split = content[3].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var gridY = Convert.ToDouble(split[1]);

            split = content[4].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Cell size is scaled by spacingFactor: a cell size of 25 with factor 2 gives 50 for
            // both DX and DY.
            var cellSize = Convert.ToDouble(split[1]) * spacingFactor;

            split = content[5].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var nodataValue = Convert.ToDouble(split[1]);

            // Values are held as [row, column] with gridHeigth rows.
            var outputValues = new double[gridHeigth, gridWidth];

            for (int i = 0; i < gridHeigth; i++)
            {
                split = content[i + 6].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < gridWidth; j++)
                {
                    var value = Convert.ToDouble(split[j]);

                    // Values outside minValid..maxValid are replaced by the no-data value, so they
                    // end up unmapped below.
                    if (value >= minValid && value <= maxValid)
                        outputValues[gridHeigth - 1 - i, j] = value;
                    else
                        outputValues[gridHeigth - 1 - i, j] = nodataValue;
                }
            }

            // A temporary keyword file describing a regular grid is written and then passed to the
            // Grid constructor, which builds the grid geometry from it.
            var datFile = Path.GetTempFileName();

            var enterData = new EnterData(datFile, FileAccess.Write, true);
            enterData.WriteLine("COMENT1", "Test");
            enterData.WriteLine("COMENT2", "Test");
            enterData.WriteLine("LATITUDE", "0.0");
            enterData.WriteLine("LONGITUDE", "0.0");
            // coordinateSystem is written as COORD_TIP, with 5 as the default.
            enterData.WriteLine("COORD_TIP", coordinateSystem);
            // Index bounds in the keyword file start at 1: ILB_IUB runs from 1 to the row count
            // and JLB_JUB from 1 to the column count.
            enterData.WriteLine("ILB_IUB", "1 " + gridHeigth);
            enterData.WriteLine("JLB_JUB", "1 " + gridWidth);
            // The ASCII header's X and Y become the ORIGIN, formatted with the current culture.
            enterData.WriteLine("ORIGIN", gridX.ToString() + " " + gridY.ToString());
            enterData.WriteLine("GRID_ANGLE", "0.0");
            // Constant spacing flags are set, and DX and DY both equal the scaled cell size, so
            // the cells are square.
            enterData.WriteLine("CONSTANT_SPACING_X", 1);
            enterData.WriteLine("CONSTANT_SPACING_Y", 1);
            enterData.WriteLine("DX", cellSize.ToString());
            enterData.WriteLine("DY", cellSize.ToString());
            enterData.Save(true);

            // The grid's dimensions come from the keyword file, and the copy loop below reads
            // outputValues as if they match gridHeigth by gridWidth.
            var grid = new Grid(datFile);
            var outputData = new GridData(grid);
            for (int i = 0; i < grid.IUB; i++)
                for (int j = 0; j < grid.JUB; j++)
                {
                    outputData.Values[i, j] = outputValues[i, j];
                    // Cells within 1e-5 of the no-data value are unmapped, but the value itself is
                    // still stored in Values.
                    if (Math.Abs(outputValues[i, j] - nodataValue) < 0.00001)
                    {
                        outputData.Mapping[i, j] = false;
                    }
                    else
                    {
                        outputData.Mapping[i, j] = true;
                    }
                }
            // FillValue records the file's no-data value.
            outputData.FillValue = nodataValue;
            return outputData;
        }

        public static void CorrectAsciiGridFromIPMA(string inputFile, string ouputFile)
        {
            var content = File.ReadAllLines(inputFile);

            var sb = new StringBuilder();

            var split = content[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            sb.AppendLine(content[0]);

            var gridWidth = Convert.ToInt32(split[1]);

            split = content[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            sb.AppendLine(content[1]);

            var gridHeigth = Convert.ToInt32(split[1]);
            sb.AppendLine(content[2]);
            sb.AppendLine(content[3]);
            sb.AppendLine(content[4]);
            sb.AppendLine(content[5]);

            for (int i = 0; i < gridHeigth; i++)
            {
                split = content[i + 6].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Rows that already have gridWidth tokens are copied verbatim.
                if (split.Count() == gridWidth)
                {
                    sb.AppendLine(content[i + 6]);
                }
                else
                {
                    // In a row whose token count differs from gridWidth, every token longer than
                    // 10 characters is replaced by two 0.000 tokens, so each such token adds one
                    // column.
                    IEnumerable<string> IPMACollon = split.Where(x => x.Length > 10);
                    IList<string> splitt = split.ToList();

                    foreach (var coll in IPMACollon)
                    {
                        // IndexOf finds the first matching token in the list being edited.
                        // Inserting after it shifts the positions of every later token.
                        int val = splitt.IndexOf(coll);

                        splitt[val] = "0.000";
                        splitt.Insert(val + 1, "0.000");
                    }

                    // The rebuilt row is joined with single spaces and ends with a trailing space.
                    string final = "";

                    foreach (var col in splitt)
                    {
                        final += col + " ";
                    }

                    sb.AppendLine(final);

                }
            }

            // The output uses ASCII encoding, and WriteAllText overwrites any existing file.
            File.WriteAllText(ouputFile, sb.ToString(), Encoding.ASCII);
        }

        /// <summary>
        /// Extrai uma grelha vertical ao longo do eixo de uma grelha horizontal
        /// </summary>
        /// <param name="config"></param>
        /// <param name="dtm">grelha de leitura, com a topografia</param>
        /// <param name="dataMatrix">matriz de dados a utilizar</param>
        /// <param name="dataFactor"></param>
        /// <returns></returns>
        public static GridData ExtractVerticalGridDataAlongGridAxis(VerticalCutConfiguration config, GridData dtm, GridData3D verticalZ, GridData3D dataMatrix, double dataFactor = 1)
        {
            // Corner arrays of the section. Rows are layer faces and columns are faces along the
            // cut. ConnectionsX holds the horizontal position and ConnectionsY the vertical
            // coordinate.
            double[,] ConnectionsX;
            double[,] ConnectionsY;

            CoordinateTransformation transform = null;
            // For geographic input, horizontal positions are projected from WGS 1984 to Web
            // Mercator before being used along the cut.
            if (config.Geographic)
            {
                transform = new CoordinateTransformation();
                transform.Source = KnownCoordinateSystems.Geographic.World.WGS1984;
                transform.Target = KnownCoordinateSystems.Projected.World.WebMercator;
            }
            // AxisX cuts along grid row StartI - 1. Config indices start at 1, hence the -1
            // throughout.
            if (config.CutDirection == VerticalCutConfiguration.VerticalCutDirections.AxisX)
            {
                // Each dimension has one more face than cells: StartK 1, EndK 4, StartJ 3, EndJ 5
                // give 5 by 4 corners around 4 by 3 cells.
                ConnectionsX = new double[config.EndK - config.StartK + 2, config.EndJ - config.StartJ + 2];
                ConnectionsY = new double[config.EndK - config.StartK + 2, config.EndJ - config.StartJ + 2];



                // Running extremes of the section's vertical coordinate, compared after
                // multiplying by InversionFactor, so a negative factor swaps which end counts as
                // the minimum. They feed the fallback ramp for faces with no data.
                var coordYmin = double.MaxValue * config.InversionFactor;
                var coordYmax = double.MinValue * config.InversionFactor;

                for (int j = config.StartJ - 1; j < config.EndJ; j++)
                {

                    // verticalZ is read at layer index KUB, one past the last dataMatrix layer, so
                    // it must hold KUB + 1 faces. The top face counts only when the top layer is
                    // mapped.
                    if (dataMatrix.Mapping[config.StartI - 1, j, dataMatrix.KUB - 1] && verticalZ.Values[config.StartI - 1, j, dataMatrix.KUB] * config.InversionFactor > coordYmax * config.InversionFactor)
                        coordYmax = verticalZ.Values[config.StartI - 1, j, dataMatrix.KUB];


                    for (int k = 0; k < dataMatrix.KUB; k++)
                    {
                        // Lowest mapped face in each column, over all layers.
                        if (dataMatrix.Mapping[config.StartI - 1, j, k] && verticalZ.Values[config.StartI - 1, j, k] * config.InversionFactor < coordYmin * config.InversionFactor)
                            coordYmin = verticalZ.Values[config.StartI - 1, j, k];
                    }
                }

                // Every layer face in a column shares the same horizontal position, taken from the
                // DTM's X connection at that column face.
                for (int j = config.StartJ - 1; j < config.EndJ + 1; j++)
                {
                    for (int k = config.StartK - 1; k < config.EndK + 1; k++)
                    {
                        if (transform == null)
                            ConnectionsX[k - config.StartK + 1, j - config.StartJ + 1] = dtm.Grid.ConnectionX[config.StartI - 1, j];
                        else
                        {

                            // Both DTM coordinates are transformed, and only the resulting X is
                            // kept.
                            var coord = GeometryTransform.TransformCoordinate(new Coordinate(dtm.Grid.ConnectionX[config.StartI - 1, j], dtm.Grid.ConnectionY[config.StartI - 1, j]), transform.Source, transform.Target);
                            ConnectionsX[k - config.StartK + 1, j - config.StartJ + 1] = coord.X;
                        }
                    }
                }

                for (int j = config.StartJ - 1; j < config.EndJ + 1; j++)
                {

                    for (int k = config.StartK - 1; k < config.EndK + 1; k++)
                    {
                        // Face index k can reach KUB, one past the last layer, so the mapping
                        // lookup is clamped to the top layer while verticalZ is read at k itself.
                        var kMatrix = Math.Min(k, dataMatrix.KUB - 1);
                        // The first face of the cut takes the first column's value, or NaN when
                        // unmapped so the fill pass can handle it.
                        if (j == config.StartJ - 1)
                        {
                            if (dataMatrix.Mapping[config.StartI - 1, j, kMatrix])
                                ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = verticalZ.Values[config.StartI - 1, j, k] * config.InversionFactor;
                            else
                                ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = double.NaN;
                        }
                        else if (j == config.EndJ)
                        {
                            if (dataMatrix.Mapping[config.StartI - 1, j - 1, kMatrix])
                                ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = verticalZ.Values[config.StartI - 1, j - 1, k] * config.InversionFactor;
                            else
                                ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = double.NaN;
                        }
                        else if (dataMatrix.Mapping[config.StartI - 1, j - 1, kMatrix] && dataMatrix.Mapping[config.StartI - 1, j, kMatrix])
                            ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = (verticalZ.Values[config.StartI - 1, j - 1, k] + verticalZ.Values[config.StartI - 1, j, k]) / 2 * config.InversionFactor;
                        else if (dataMatrix.Mapping[config.StartI - 1, j - 1, kMatrix])
                            ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = verticalZ.Values[config.StartI - 1, j - 1, k] * config.InversionFactor;
                        else if (dataMatrix.Mapping[config.StartI - 1, j, kMatrix])
                            ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = verticalZ.Values[config.StartI - 1, j, k] * config.InversionFactor;
                        else
                            ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = double.NaN;

                    }
                }

                // Fill pass for NaN faces, searching within the same layer-face row.
                for (int k = config.StartK - 1; k < config.EndK + 1; k++)
                {
                    for (int j = config.StartJ - 1; j < config.EndJ + 1; j++)
                    {
                        if (double.IsNaN(ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1]))
                        {
                            var kMin = int.MinValue;
                            var jMin = int.MaxValue;
                            // Nearest non-NaN face to the left. Faces to the left were already
                            // handled earlier in this pass, so filled values count too. kMin stays
                            // int.MinValue when none is found.
                            for (int j1 = j - 1; j1 >= config.StartJ - 1; j1--)
                            {
                                if (!double.IsNaN(ConnectionsY[k - config.StartK + 1, j1 - config.StartJ + 1]))
                                {
                                    kMin = k - config.StartK + 1;
                                    jMin = j1 - config.StartJ + 1;
                                    break;
                                }
                            }

                            var kMax = int.MinValue;
                            var jMax = int.MaxValue;
                            // Nearest non-NaN face to the right. kMax stays int.MinValue when none
                            // is found.
                            for (int j1 = j + 1; j1 < config.EndJ + 1; j1++)
                            {
                                if (!double.IsNaN(ConnectionsY[k - config.StartK + 1, j1 - config.StartJ + 1]))
                                {
                                    kMax = k - config.StartK + 1;
                                    jMax = j1 - config.StartJ + 1;
                                    break;
                                }
                            }
                            // With neighbours on both sides, the value is interpolated linearly
                            // over the horizontal positions. Example: a left face at x 0 with 10
                            // and a right face at x 4 with 20 give 12.5 at x 1.
                            if (kMin != int.MinValue && kMax != int.MinValue)
                                ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = LinearInterpolation(ConnectionsX[kMin, jMin], ConnectionsY[kMin, jMin],
                                 ConnectionsX[kMax, jMax], ConnectionsY[kMax, jMax],
                                 ConnectionsX[k - config.StartK + 1, j - config.StartJ + 1]);
                            else
                            if (kMin != int.MinValue)
                                ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = ConnectionsY[kMin, jMin];
                            else if (kMax != int.MinValue)
                                ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = ConnectionsY[kMax, jMax];
                            else
                                ConnectionsY[k - config.StartK + 1, j - config.StartJ + 1] = (coordYmin + (coordYmax - coordYmin) * k / dataMatrix.KUB) * config.InversionFactor;
                        }
                    }

                }
            }
            else if (config.CutDirection == VerticalCutConfiguration.VerticalCutDirections.AxisY)
            {
                // AxisY mirrors AxisX along grid column StartJ - 1. Rows StartI..EndI run along
                // the cut, and the DTM's Y connection gives the position.
                ConnectionsX = new double[config.EndK - config.StartK + 2, config.EndI - config.StartI + 2];
                ConnectionsY = new double[config.EndK - config.StartK + 2, config.EndI - config.StartI + 2];

                var coordYmin = double.MaxValue * config.InversionFactor;
                var coordYmax = double.MinValue * config.InversionFactor;
                for (int i = config.StartI - 1; i < config.EndI; i++)
                {

                    // Same extremes as the AxisX branch, collected down the fixed column.
                    if (dataMatrix.Mapping[i, config.StartJ - 1, dataMatrix.KUB - 1] && verticalZ.Values[i, config.StartJ - 1, dataMatrix.KUB] * config.InversionFactor > coordYmax * config.InversionFactor)
                        coordYmax = verticalZ.Values[i, config.StartJ - 1, dataMatrix.KUB];


                    for (int k = 0; k < dataMatrix.KUB; k++)
                    {
                        if (dataMatrix.Mapping[i, config.StartJ - 1, k] && verticalZ.Values[i, config.StartJ - 1, k] * config.InversionFactor < coordYmin * config.InversionFactor)
                            coordYmin = verticalZ.Values[i, config.StartJ - 1, k];
                    }
                }

                for (int i = config.StartI - 1; i < config.EndI + 1; i++)
                {

                    for (int k = config.StartK - 1; k < config.EndK + 1; k++)
                    {
                        if (transform == null)
                            ConnectionsX[k - config.StartK + 1, i - config.StartI + 1] = dtm.Grid.ConnectionY[i, config.StartJ - 1];
                        else
                        {
                            var coord = GeometryTransform.TransformCoordinate(new Coordinate(dtm.Grid.ConnectionX[i, config.StartJ - 1], dtm.Grid.ConnectionY[i, config.StartJ - 1]), transform.Source, transform.Target);
                            // The transformed Y is kept as the position along the cut.
                            ConnectionsX[k - config.StartK + 1, i - config.StartI + 1] = coord.Y;
                        }
                    }
                }

                for (int i = config.StartI - 1; i < config.EndI + 1; i++)
                {

                    for (int k = config.StartK - 1; k < config.EndK + 1; k++)
                    {
                        var kMatrix = Math.Min(k, dataMatrix.KUB - 1);
                        if (i == config.StartI - 1)
                        {
                            if (dataMatrix.Mapping[i, config.StartJ - 1, kMatrix])
                                ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = verticalZ.Values[i, config.StartJ - 1, k] * config.InversionFactor;
                            else
                                ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = (coordYmin + (coordYmax - coordYmin) * k / dataMatrix.KUB) * config.InversionFactor;
                        }
                        else if (i == config.EndI)
                        {
                            if (dataMatrix.Mapping[i - 1, config.StartJ - 1, kMatrix])
                                ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = verticalZ.Values[i - 1, config.StartJ - 1, k] * config.InversionFactor;
                            else
                                ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = (coordYmin + (coordYmax - coordYmin) * k / dataMatrix.KUB) * config.InversionFactor;
                        }
                        else if (dataMatrix.Mapping[i - 1, config.StartJ - 1, kMatrix] && dataMatrix.Mapping[i, config.StartJ - 1, kMatrix])
                            ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = (verticalZ.Values[i - 1, config.StartJ - 1, k] + verticalZ.Values[i, config.StartJ - 1, k]) / 2 * config.InversionFactor;
                        else if (dataMatrix.Mapping[i - 1, config.StartJ - 1, kMatrix])
                            ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = verticalZ.Values[i - 1, config.StartJ - 1, k] * config.InversionFactor;
                        else if (dataMatrix.Mapping[i, config.StartJ - 1, kMatrix])
                            ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = verticalZ.Values[i, config.StartJ - 1, k] * config.InversionFactor;
                        else
                            ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = (coordYmin + (coordYmax - coordYmin) * k / dataMatrix.KUB) * config.InversionFactor;

                    }
                }

                // NaN faces are filled with the same left and right search and fallbacks as in the
                // AxisX branch.
                for (int k = config.StartK - 1; k < config.EndK + 1; k++)
                    for (int i = config.StartI - 1; i < config.EndI + 1; i++)
                    {
                        if (double.IsNaN(ConnectionsY[k - config.StartK + 1, i - config.StartI + 1]))
                        {
                            var kMin = int.MinValue;
                            var iMin = int.MaxValue;
                            for (int i1 = i - 1; i1 >= config.StartI - 1; i1--)
                            {
                                if (!double.IsNaN(ConnectionsY[k - config.StartK + 1, i1 - config.StartI + 1]))
                                {
                                    kMin = k - config.StartK + 1;
                                    iMin = i1 - config.StartI + 1;
                                    break;
                                }
                            }

                            var kMax = int.MinValue;
                            var iMax = int.MaxValue;
                            for (int i1 = i + 1; i1 < config.EndI + 1; i1++)
                            {
                                if (!double.IsNaN(ConnectionsY[k - config.StartK + 1, i1 - config.StartI + 1]))
                                {
                                    kMax = k - config.StartK + 1;
                                    iMax = i1 - config.StartI + 1;
                                    break;
                                }
                            }
                            if (kMin != int.MinValue && kMax != int.MinValue)
                                ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = LinearInterpolation(ConnectionsX[kMin, iMin], ConnectionsY[kMin, iMin],
                                 ConnectionsX[kMax, iMax], ConnectionsY[kMax, iMax],
                                 ConnectionsX[k - config.StartK + 1, i - config.StartI + 1]);
                            else
                            if (kMin != int.MinValue)
                                ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = ConnectionsY[kMin, iMin];
                            else if (kMax != int.MinValue)
                                ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = ConnectionsY[kMax, iMax];
                            else
                                ConnectionsY[k - config.StartK + 1, i - config.StartI + 1] = (coordYmin + (coordYmax - coordYmin) * k / dataMatrix.KUB) * config.InversionFactor;
                        }
                    }
            }
            else
                throw new InvalidOperationException("Wrong parameter for vertical cut");

            // The section grid is built from the corner arrays and then distorted using
            // config.VerticalDistortion.
            var grid = Grid.BuildVariableGridFromConnections(ConnectionsX, ConnectionsY, 5);
            grid.DistortGrid(1, config.VerticalDistortion);
            // Result rows are layers (k - StartK + 1), and columns are positions along the cut.
            var resultData = new GridData(grid);
            if (config.CutDirection == VerticalCutConfiguration.VerticalCutDirections.AxisX)
            {
                for (int j = config.StartJ - 1; j < config.EndJ; j++)
                {
                    for (int k = config.StartK - 1; k < config.EndK; k++)
                    {
                        // Mapped cells copy the data scaled by dataFactor, so 0.5 with factor 100
                        // gives 50. Unmapped cells get -99 and are left unmapped.
                        if (dataMatrix.Mapping[config.StartI - 1, j, k])
                        {
                            resultData.Values[k - config.StartK + 1, j - config.StartJ + 1] = dataMatrix.Values[config.StartI - 1, j, k] * dataFactor;
                            resultData.Mapping[k - config.StartK + 1, j - config.StartJ + 1] = true;
                        }
                        else
                        {
                            resultData.Values[k - config.StartK + 1, j - config.StartJ + 1] = -99;
                            resultData.Mapping[k - config.StartK + 1, j - config.StartJ + 1] = false;
                        }
                    }
                }
            }
            else if (config.CutDirection == VerticalCutConfiguration.VerticalCutDirections.AxisY)
            {
                for (int i = config.StartI - 1; i < config.EndI; i++)
                {
                    for (int k = config.StartK - 1; k < config.EndK; k++)
                    {
                        // Same copy for AxisY, reading down the fixed column StartJ - 1.
                        if (dataMatrix.Mapping[i, config.StartJ - 1, k])
                        {
                            resultData.Values[k - config.StartK + 1, i - config.StartI + 1] = dataMatrix.Values[i, config.StartJ - 1, k] * dataFactor;
                            resultData.Mapping[k - config.StartK + 1, i - config.StartI + 1] = true;
                        }
                        else
                        {
                            resultData.Values[k - config.StartK + 1, i - config.StartI + 1] = -99;
                            resultData.Mapping[k - config.StartK + 1, i - config.StartI + 1] = false;
                        }
                    }
                }
            }

            return resultData;
        }

        /// <summary>
        /// Obtem o valor de Y de x atraves de uma interpolacao linear 
        /// </summary>
        /// <param name="x0">Coordenada x do primeiro ponto</param>
        /// <param name="y0">Coordenada y do primeiro ponto</param>
        /// <param name="x1">Coordenada x do segundo ponto</param>
        /// <param name="y1">Coordenada y do segundo ponto</param>
        /// <param name="x">Coordenada x de onde se pretende obter a coordenada y</param>
        /// <returns>Coordenada y da nova interpolacao</returns>
        public static double LinearInterpolation(double x0, double y0, double x1, double y1, double x)
        {
            // Algebraically y0 + (x - x0)(y1 - y0) / (x1 - x0). Example: (0, 10) and (4, 20) at x
            // 1 give 12.5. x1 must differ from x0, and an x outside the two points extrapolates
            // along the same line.
            return y0 + ((x - x0) * y1 - (x - x0) * y0) / (x1 - x0);
        }

        /// <summary>
        /// interpola um valor com base num ponto x e y, com base nos valores dos cantos
        ///  000     001     100     101
        ///  010     011     110     111
        /// </summary>
        /// <param name="p00">valor no ponto 0 0 0</param>
        /// <param name="p01">valor do ponto 0 0 1</param>
        /// <param name="p10">valor no ponto 1 0 0</param>
        /// <param name="p11">valor do ponto 1 0 1</param>
        /// <param name="x">ponto x interpolado</param>
        /// <param name="y">ponto y interpolado</param>
        /// <returns>valor interpolado</returns>
        public static double BiLinearInterpolation(double p00, double p01, double p10, double p11, double x, double y)
        {
            // Negative fractions are folded into 0..1, so -0.3 becomes 0.7. This pairs with
            // getCornersValuesFromPoint, which puts the lower-index neighbour first when the point
            // lies below or left of the source centre.
            if (x < 0)
                x = 1 - Math.Abs(x);
            if (y < 0)
                y = 1 - Math.Abs(y);
            // The complements weight the lower-index corners.
            var x1 = 1 - x;
            var y1 = 1 - y;

            // x weights the higher column (p01, p11) and y the higher row (p10, p11). Example:
            // corners 0, 10, 20 and 30 at x 0.5, y 0.5 give r2 25, r1 5 and a result of 15.
            var r2 = x * p11 + x1 * p10;
            var r1 = x * p01 + x1 * p00;

            return r2 * y + r1 * y1;
        }

        /// <summary>
        /// 1 - KRIG trian. nearest point, NPOIN=6, 2 - KRIG trian. in quadrants (max trian=2**nx), 3 - Kriging using octants... (max 8*2**nx trian.)
        /// </summary>
        /// <param name="interpolationMethod"></param>
        /// <param name="nx"></param>
        /// <param name="nq"></param>
        /// <param name="nw"></param>
        public static void GetInterpolationParamenter(int interpolationMethod, int nx, out int nq, out int nw)
        {
            // Any method other than 0, 1 or 2 leaves both outputs at -99.
            nq = -99;
            nw = -99;

            switch (interpolationMethod)
            {
                case 0:
                    nq = 3;
                    nw = 3;
                    break;
                case 1:
                    // Example with nx 2: max(4.5, 5) = 5, so nq is 5 and nw is 10.
                    nq = (int)Math.Ceiling(Math.Max(1.5 * (1 + nx), Math.Pow(2, nx) + 1));
                    nw = 2 * nq;
                    break;
                case 2:
                    // The first argument of Max evaluates to 0, so nq is 2^nx + 1. For nx 2 that
                    // gives nq 5 and nw 5.
                    nq = Math.Max(0 * (nx + 1), (int)(Math.Pow(2, nx) + 1));
                    nw = 2 * nx + 1;
                    break;
                default:
                    break;
            }
        }

        public static void FillGridDataFromRaster(GridData gd, LayerGroup rasterGroup, double minimumValue)
        {
            // foreach casts each layer to GdalRasterLayerCachingProxy, so a layer of any other
            // type throws InvalidCastException. Layers are applied in order, and a later layer
            // overwrites values written by an earlier one.
            foreach (GdalRasterLayerCachingProxy item in rasterGroup.Layers)
            {
                // Reprojection is used only when both projection strings are present and differ.
                // Otherwise the raster is queried directly in grid coordinates.
                if (!string.IsNullOrEmpty(item.Proj4Projection) && !string.IsNullOrEmpty(gd.Grid.ProjProjectionString) && item.Proj4Projection != gd.Grid.ProjProjectionString)
                {
                    // Source is the raster's projection and Target is the grid's.
                    var coordinateTransformation = new CoordinateTransformation();
                    coordinateTransformation.Source = ProjectionInfo.FromProj4String(item.Proj4Projection);
                    coordinateTransformation.Target = ProjectionInfo.FromProj4String(gd.Grid.ProjProjectionString);

                    for (var i = 0; i < gd.Grid.IUB; i++)
                        for (var j = 0; j < gd.Grid.JUB; j++)
                        {
                            if (gd.Mapping[i, j])
                            {
                                // Target and Source are passed in that order, so the cell centre
                                // is carried from the grid projection into the raster's before the
                                // point query.
                                var coordinates = GeometryTransform.TransformCoordinate(gd.Grid.GetCenter(i, j), coordinateTransformation.Target, coordinateTransformation.Source);
                                var featureDataSet = new FeatureDataSet();
                                item.InnerLayer.ExecuteIntersectionQuery(new NetTopologySuite.Geometries.Point(coordinates), featureDataSet);
                                // A returned table counts as a hit. Without one, the cell keeps
                                // its previous value.
                                if (featureDataSet.Tables.Count > 0)
                                {
                                    // The value is read from the third item of the first returned
                                    // row.
                                    var value = Convert.ToDouble(featureDataSet.Tables[0].Rows[0].ItemArray[2]);

                                    // Values below minimumValue leave the cell's previous value in
                                    // place.
                                    if (value >= minimumValue)
                                        gd.Values[i, j] = value;
                                }
                            }
                        }
                }
                else
                {
                    for (var i = 0; i < gd.Grid.IUB; i++)
                        for (var j = 0; j < gd.Grid.JUB; j++)
                        {
                            if (gd.Mapping[i, j])
                            {
                                var featureDataSet = new FeatureDataSet();
                                // Without reprojection, the query uses the bounding box of the
                                // cell polygon instead of its centre point.
                                var envelope = new Envelope(gd.Grid.GetPolygon(i, j).EnvelopeInternal);
                                
                                item.InnerLayer.ExecuteIntersectionQuery(new Envelope(envelope), featureDataSet);

                                if (featureDataSet.Tables.Count > 0)
                                {
                                    var value = Convert.ToDouble(featureDataSet.Tables[0].Rows[0].ItemArray[2]);

                                    if (value >= minimumValue)
                                        gd.Values[i, j] = value;
                                }
                            }
                        }
                }
            }
        }
    }
}

/*
 * Bins Lagrangian particles into the cells of a 3D grid, and reads time series at one grid point
 * from grid-based HDF results. The particle routines find the particles whose position intersects
 * a cell's horizontal polygon. They then split those particles into layers by comparing each
 * particle's Z with the interface heights in verticalZ: layer k runs from Values[k+1] (inclusive)
 * up to Values[k] (exclusive). The compute methods go through rows with Parallel.For, and each
 * iteration writes only its own i row of a fresh result matrix. The cache fields and lock object
 * are static, so every caller in the process shares them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Dynamic;
using System.Runtime.Caching;
using HDF5DotNet;
using CalviNor.Utils.NetCDF;
using CalviNor.Utils;
using CalviNor.Shared.Domain;
using CalviNor.Shared.Business.Views;
using DotSpatial.Projections;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using Point = NetTopologySuite.Geometries.Point;

namespace CalviNor.Shared.Business
{
    public static partial class HDFFileHandler
    {
        #region Private Fields

        /// <summary>
        /// Named MemoryCache instances held in static fields, so their entries outlive any single
        /// call and are visible to all threads.
        /// </summary>
        private static MemoryCache _openedGridBasedHDFFiles = new MemoryCache("Opened Grid Based HDF Files");
        private static MemoryCache _loadedGridBasedHDFFiles = new MemoryCache("Loaded Grid Based HDF Files");
        private static MemoryCache _loadedNetworkBasedHDFFiles = new MemoryCache("Loaded Network Based HDF Files");
        /// <summary>
        /// Readonly, so every lock taken on it uses the same instance.
        /// </summary>
        private static readonly object _cacheLocker = new object();

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Builds points for a vertical section: the horizontal coordinate is the particle's X or
        /// Y, the vertical is Z scaled by VerticalDistortion and InversionFactor, and the point's Z
        /// carries ParticleProperty. A particle intersecting two cell polygons, for example on a
        /// shared edge, is added once for each.
        /// </summary>
        public static IList<IPoint> ExtractParticlesAlongGridAxis(VerticalCutConfiguration config,IList<GridDataPoint> gridDataPoints, GridData3D verticalZ, ConcurrentBag<LagrangianParticle> lagrangianParticles)
        {
            IList<IPoint> particles = new List<IPoint>();

            CoordinateTransformation transformation = null;

            // Geographic input is projected from WGS84 to Web Mercator, so the horizontal axis
            // comes out in metres rather than degrees.
            if (config.Geographic)
            {
                transformation = new CoordinateTransformation();
                transformation.Source = KnownCoordinateSystems.Geographic.World.WGS1984;
                transformation.Target = KnownCoordinateSystems.Projected.World.WebMercator;
            }

            foreach (GridDataPoint gdp in gridDataPoints)
            {
                // Scans the whole bag for every grid point; a grid point with a null polygon gets
                // no particles.
                IList<LagrangianParticle> particlesInGridPoint = lagrangianParticles.Where(lp => gdp.Polygon != null && gdp.Polygon.Intersects(lp.ParticlePosition)).ToList();

                if (particlesInGridPoint.Any())
                {
                    // Stops at KUB-2 because layer k also reads interface k+1; with KUB 4 the
                    // layers are 0, 1 and 2, bounded by Values 0 to 3.
                    for (int k = 0; k < verticalZ.KUB - 1; k++)
                    {
                        if (verticalZ.Mapping[gdp.I, gdp.J, k])
                        {
                            // With interfaces 0, -5, -10, a particle at Z -5 falls in layer 0 (-5
                            // < 0 and -5 >= -5), not layer 1, and one at exactly Z 0 falls in no
                            // layer.
                            IList<LagrangianParticle> particlesInLayer = particlesInGridPoint.Where(x => x.ParticlePosition.Z < verticalZ.Values[gdp.I, gdp.J, k] && x.ParticlePosition.Z >= verticalZ.Values[gdp.I, gdp.J, k + 1]).ToList();

                            if (particlesInLayer.Any())
                            {
                                foreach (LagrangianParticle p in particlesInLayer)
                                {
                                    IPoint particle;

                                    // Example: VerticalDistortion 10, InversionFactor -1 and Z -3
                                    // give a vertical coordinate of 30.
                                    if (config.CutDirection == VerticalCutConfiguration.VerticalCutDirections.AxisX)
                                    {
                                        // The full X,Y pair is projected, but only the component
                                        // along the cut axis is kept.
                                        if (transformation != null)
                                            particle = new Point(GeometryTransform.TransformCoordinate(new Coordinate(p.ParticlePosition.X, p.ParticlePosition.Y), transformation.Source, transformation.Target).X,
                                                             p.ParticlePosition.Z * config.VerticalDistortion * config.InversionFactor, p.ParticleProperty);
                                        else
                                            particle = new Point(p.ParticlePosition.X, p.ParticlePosition.Z * config.VerticalDistortion * config.InversionFactor, p.ParticleProperty);
                                    }
                                    else
                                    {
                                        if (transformation != null)
                                            particle = new Point(GeometryTransform.TransformCoordinate(new Coordinate(p.ParticlePosition.X, p.ParticlePosition.Y), transformation.Source, transformation.Target).Y,
                                                             p.ParticlePosition.Z * config.VerticalDistortion * config.InversionFactor, p.ParticleProperty);
                                        else
                                            particle = new Point(p.ParticlePosition.Y, p.ParticlePosition.Z * config.VerticalDistortion * config.InversionFactor, p.ParticleProperty);
                                    }

                                    particles.Add(particle);
                                }
                            }
                        }
                    }
                }
            }

            return particles;
        }

        /// <summary>
        /// Returns one TimeSeries per parameter, holding one value per matching dataset, each
        /// interpolated at the grid point's centre.
        /// </summary>
        public static IList<TimeSeries> ExtractTimeSeriesFromHdf(string hdfFileName, GridPoint gridPoint, int slice = -99, IList<Parameter> parameterList = null)
        {
            IList<TimeSeries> timeSeriesList = new List<TimeSeries>();

            GridBasedHDFFile hdfFile = LoadGridBasedHDFFile(hdfFileName, "/Results", true);

            // Any negative slice, including the default -99, is replaced by the file's
            // NumberOfLayers.
            if (slice < 0)
            {
                slice = hdfFile.NumberOfLayers;
            }

            Dictionary<string, GridData> gridDataByPath = new Dictionary<string, GridData>();

            // A null list means every parameter found in the file.
            if (parameterList == null)
            {
                parameterList = hdfFile.ParameterInFile;
            }

            // The centre point gets Z 0, and the same point is used both as the series location
            // and for interpolation.
            IPoint point = new Point(gridPoint.CenterPoint.X, gridPoint.CenterPoint.Y, 0);

            foreach (Parameter parameter in parameterList)
            {
                TimeSeries timeSeries = new TimeSeries(parameter, point, "temp domain");

                foreach (HDFDataSet dataSet in hdfFile.GetDataSetByParameter(parameter))
                {
                    GridData gridData;

                    // Grids are kept by dataset path, so a path returned for several parameters is
                    // read from the file only once per call.
                    if (gridDataByPath.ContainsKey(dataSet.FullDataSetPath))
                    {
                        gridData = gridDataByPath[dataSet.FullDataSetPath];
                    }
                    else
                    {
                        // Reads with the first mapping element and the chosen slice.
                        gridData = hdfFile.GetGridData(dataSet.FullDataSetPath, hdfFile.MappingElements[0], slice, null);
                        gridDataByPath.Add(dataSet.FullDataSetPath, gridData);
                    }

                    double value = gridData.GetInterpolatedValue(point, gridPoint);

                    timeSeries.AddSeriesValue(new TimeSeriesValue(dataSet.DataSetInstant, value));
                }

                timeSeriesList.Add(timeSeries);
            }

            return timeSeriesList;
        }

        /// <summary>
        /// Z of ParticlePosition is the vertical coordinate compared with verticalZ; ParticleVolume
        /// is the weight in the volume-based averages.
        /// </summary>
        public class LagrangianParticle
        {
            #region Public Properties

            public IPoint ParticlePosition { get; set; }
            public double ParticleVolume { get; set; }
            public double ParticleProperty { get; set; }

            #endregion
        }

        public enum DifferenceTypes
        {
            OneMinus2 = 0,
            PercentageChange = 1
        }

        /// <summary>
        /// Result starts as a copy of the volumes layout built with the factory's -99 and 0
        /// arguments; cells with no particles keep that starting value. Because k runs to KUB-1 and
        /// reads k+1, verticalZ must hold at least KUB+1 values in k.
        /// </summary>
        private static GridData3D computePropertyMaxTracer(GridData3D volumes, GridData3D verticalZ, ConcurrentBag<LagrangianParticle> lagrangianParticles)
        {
            GridData3D propertyResult = GridDataFactory.CreateBaseMatrix3D(volumes, -99, 0);

            // Each iteration owns one i row of propertyResult, so rows are written without shared
            // cells.
            Parallel.For(0, propertyResult.Grid.IUB, i =>
            {
                for (int j = 0; j < propertyResult.Grid.JUB; j++)
                {
                    // A column is processed only when its cell at k = KUB-1 is mapped.
                    if (propertyResult.Mapping[i, j, propertyResult.KUB - 1])
                    {
                        GridPoint gp = new GridPoint(propertyResult.Grid, i, j);

                        IList<LagrangianParticle> particlesInGridPoint = lagrangianParticles.Where(particle => gp.Polygon != null && gp.Polygon.Intersects(particle.ParticlePosition)).ToList();

                        if (particlesInGridPoint.Any())
                        {
                            for (int k = 0; k < propertyResult.KUB; k++)
                            {
                                if (propertyResult.Mapping[i, j, k])
                                {
                                    IList<LagrangianParticle> particlesInLayer = particlesInGridPoint.Where(x => x.ParticlePosition.Z < verticalZ.Values[i, j, k] && x.ParticlePosition.Z >= verticalZ.Values[i, j, k + 1]).ToList();

                                    if (particlesInLayer.Any())
                                    {
                                        // Particles with properties 2, 5 and 3 give 5.
                                        propertyResult.Values[i, j, k] = particlesInLayer.Select(particle => particle.ParticleProperty).Max();
                                    }
                                }
                            }
                        }
                    }
                }
            });

            return propertyResult;
        }

        /// <summary>
        /// Only the layout of gridProperty is used; its values are not read here.
        /// </summary>
        private static GridData3D computeMaximumPropertyWithAmbient(GridData3D gridProperty, GridData3D volumes, GridData3D verticalZ, ConcurrentBag<LagrangianParticle> lagrangianParticles)
        {
            GridData3D propertyResult = GridDataFactory.CreateBaseMatrix3D(gridProperty, -99, 0);

            Parallel.For(0, propertyResult.Grid.IUB, i =>
            {
                for (int j = 0; j < propertyResult.Grid.JUB; j++)
                {
                    if (propertyResult.Mapping[i, j, propertyResult.KUB - 1])
                    {
                        GridPoint gp = new GridPoint(propertyResult.Grid, i, j);

                        IList<LagrangianParticle> particlesInGridPoint = lagrangianParticles.Where(particle => gp.Polygon != null && gp.Polygon.Intersects(particle.ParticlePosition)).ToList();

                        if (particlesInGridPoint.Any())
                        {
                            for (int k = 0; k < propertyResult.KUB; k++)
                            {
                                if (propertyResult.Mapping[i, j, k])
                                {
                                    IList<LagrangianParticle> particlesInLayer = particlesInGridPoint.Where(x => x.ParticlePosition.Z < verticalZ.Values[i, j, k] && x.ParticlePosition.Z >= verticalZ.Values[i, j, k + 1]).ToList();

                                    if (particlesInLayer.Any())
                                    {
                                        double gv = volumes.Values[i, j, k];

                                        // vc is the volume-weighted property total and vp is the
                                        // particles' combined volume.
                                        double vc = particlesInLayer.Select(particle => particle.ParticleProperty * particle.ParticleVolume).Sum();
                                        double vp = particlesInLayer.Select(particle => particle.ParticleVolume).Sum();

                                        // Takes the larger of the value diluted over the cell
                                        // volume and the particle average. Example: particles
                                        // (property 10, volume 2) and (4, 3) give vc 32 and vp 5.
                                        // With cell volume 8, that is max(4, 6.4) = 6.4. The
                                        // cell-volume term wins only when vp exceeds gv.
                                        propertyResult.Values[i, j, k] = Math.Max(vc / gv, vc / vp);
                                    }
                                }
                            }
                        }
                    }
                }
            });

            return propertyResult;
        }

        /// <summary>
        /// Every mapped cell is written, including cells without particles. Particle volume that
        /// does not fill the cell is topped up with the ambient value from gridProperty.
        /// </summary>
        private static GridData3D computeAveragePropertyWithAmbient(GridData3D gridProperty, GridData3D volumes, GridData3D verticalZ, ConcurrentBag<LagrangianParticle> lagrangianParticles)
        {
            GridData3D propertyResult = GridDataFactory.CreateBaseMatrix3D(gridProperty, -99, 0);

            Parallel.For(0, propertyResult.Grid.IUB, i =>
            {
                for (int j = 0; j < propertyResult.Grid.JUB; j++)
                {
                    // The GridPoint and the particle scan are repeated for every mapped k, not
                    // once per column.
                    for (int k = 0; k < propertyResult.KUB; k++)
                    {
                        if (propertyResult.Mapping[i, j, k])
                        {
                            GridPoint gp = new GridPoint(propertyResult.Grid, i, j);

                            IList<LagrangianParticle> particlesInGridPoint = lagrangianParticles.Where(particle => gp.Polygon != null && gp.Polygon.Intersects(particle.ParticlePosition)).ToList();

                            double volume = volumes.Values[i, j, k];

                            double weightedPropertySum = 0;
                            double sumVolume = 0;

                            if (particlesInGridPoint.Any())
                            {
                                IList<LagrangianParticle> particlesInLayer = particlesInGridPoint.Where(x => x.ParticlePosition.Z < verticalZ.Values[i, j, k] && x.ParticlePosition.Z >= verticalZ.Values[i, j, k + 1]).ToList();

                                if (particlesInLayer.Any())
                                {
                                    weightedPropertySum = particlesInLayer.Select(particle => particle.ParticleProperty * particle.ParticleVolume).Sum();
                                    sumVolume = particlesInLayer.Select(particle => particle.ParticleVolume).Sum();
                                }
                            }

                            // Example: volume 10, ambient 1, particle volume 4 and weighted sum 20
                            // give (6·1 + 20)/10 = 2.6. With no particles this yields the ambient
                            // value.
                            if (sumVolume < volume)
                            {
                                propertyResult.Values[i, j, k] = ((volume - sumVolume) * gridProperty.Values[i, j, k] + weightedPropertySum) / volume;
                            }
                            else
                            {
                                // Particles fill or exceed the cell, so the plain weighted average
                                // is used. A zero-volume cell with no particles gives 0/0, which
                                // is NaN.
                                propertyResult.Values[i, j, k] = weightedPropertySum / sumVolume;
                            }
                        }
                    }
                }
            });

            return propertyResult;
        }

        #endregion Public Methods
    }
}

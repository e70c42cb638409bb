/*
 * Maps Lagrangian particle results onto a refined grid and writes them to a grid-based HDF file.
 * First it refines a water-properties file, or the Lagrangian file itself when none is given, into
 * a "_refined.hdf5" file, then loads both files. For each instant of the selected particle
 * datasets it reads particle positions and volumes, that instant's layer interfaces and open-cell
 * matrix, and the cell volumes. It then bins the particles into cells with the compute method
 * chosen for each dataset. All results are gathered per parameter and written in one call at the
 * end, and any failure is returned as its message text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using CalviNor.Shared.Domain;
using CalviNor.Shared.DAL;
using CalviNor.Utils;
using GeoAPI.Geometries;
using System.Threading.Tasks;

namespace CalviNor.Shared.Business
{
    /// <summary>
    /// Class responsible for handling HDF file's interactions, its instances (datasets) and its values/attributes.
    /// </summary>
    public static partial class HDFFileHandler
    {
        #region InterpolateLagrangianToNewGrid
        /// <summary>
        /// Interpolates the lagrangian points.
        /// </summary>
        /// <param name="inputLagrangianHdf">The input lagrangian HDF.</param>
        /// <param name="inputWaterPropertiesHdf">The input water properties HDF.</param>
        /// <param name="outputHdf">The output HDF.</param>
        /// <param name="datasetPathDic">The dataset path dic.</param>
        /// <param name="refinedGrid">The refined grid.</param>
        /// <param name="useLatLon">if set to <c>true</c> [use latutide longitude].</param>
        /// <param name="gridPropertyMethod">The grid property method.</param>
        /// <param name="computeMaxTracer">if set to <c>true</c> [compute maximum tracer].</param>
        /// <param name="progress">The progress.</param>
        /// <param name="ct">The ct.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public static string InterpolateLagrangianToNewGrid(string inputLagrangianHdf, string inputWaterPropertiesHdf,
            string outputHdf, IDictionary<string, string> datasetPathDic, Grid refinedGrid, int verticalRefinementStep, 
            int kMinRefinement, int kMaxRefinement,
            bool useLatLon, string gridPropertyMethod, bool computeMaxTracer, 
            IProgress<Tuple<int, string>> progress, CancellationToken ct)
        {
            // Returned at the end; it stays empty unless an exception is caught, so callers can
            // treat an empty string as success.
            var errorMessage = "";

            // Any exception thrown inside, whatever its type, is reduced to its message by the
            // catch below, and the stack trace is dropped.
            try
            {
                //create
                var integratedValuesPerDatasetParameter = new Dictionary<Parameter, IList<GridData3D>>();
                // Filled only when computeMaxTracer is true, otherwise it reaches the writer
                // empty.
                var computedMaximumTracerIntegratedValuesPerDatasetParameter = new Dictionary<Parameter, IList<GridData3D>>();
                // Holds, per dataset, the raw particle property values as an array and is filled
                // whether or not computeMaxTracer is set.
                var computedMaximumTracerPositionsPerDatasetParameter = new Dictionary<Parameter, IList<double[]>>();
                // One entry is added per processed particle dataset, not per instant, so when
                // several datasets share an instant the same position list is added several times.
                var lagrangianPositions = new List<IList<IPoint>>();
                // Gets one entry per instant group, in group order, kept parallel with
                // cellOpenMatrix3Ds.
                var verticalZmatrix3D = new List<GridData3D>();
                var cellOpenMatrix3Ds = new List<bool[,,]>();    

                //Get grid to be computed
                var gridData = new GridData();

                //Start refinement
                string refinedWaterPropertiesHdf = null;
                // Report is called unconditionally here and below, so progress must not be null.
                progress.Report(new Tuple<int, string>(0, "Starting Refinement to new Grid"));
                // With a water-properties file the refinement is written beside it, otherwise the
                // Lagrangian file is refined into the temp folder.
                if (!string.IsNullOrEmpty(inputWaterPropertiesHdf))
                {
                    // Example: "C:\run\water.hdf5" becomes "C:\run\water_refined.hdf5", and the
                    // refinement uses the caller's dataset path map.
                    refinedWaterPropertiesHdf =
                        Path.Combine(Path.GetDirectoryName(inputWaterPropertiesHdf),
                            Path.GetFileNameWithoutExtension(inputWaterPropertiesHdf)) + "_refined.hdf5";

                    //refine with water properties HDF File
                   RefineHDFFileInNewNestedGrid(
                        inputWaterPropertiesHdf, refinedGrid, verticalRefinementStep,
                        kMinRefinement, kMaxRefinement, refinedWaterPropertiesHdf, progress, ct,
                        datasetPathDic);
                }
                else
                {
                    // Example: "particles.hdf5" becomes
                    // "<temp>\RefineGrid\particles_refined.hdf5".
                    refinedWaterPropertiesHdf =
                        Path.Combine(ConfigurationBase.ApplicationTempFolder, "RefineGrid",
                            Path.GetFileNameWithoutExtension(inputLagrangianHdf)) + "_refined.hdf5";
                    // The RefineGrid subfolder is created on demand and any earlier output is
                    // deleted, so refinement starts with no file at that path, which the other
                    // branch does not do.
                    var path = Path.GetDirectoryName(refinedWaterPropertiesHdf);
                    if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                    if (File.Exists(refinedWaterPropertiesHdf)) File.Delete(refinedWaterPropertiesHdf);

                    // An empty path map is passed here instead of datasetPathDic.
                    RefineHDFFileInNewNestedGrid(
                            inputLagrangianHdf, refinedGrid, verticalRefinementStep, kMinRefinement, kMaxRefinement,
                            refinedWaterPropertiesHdf, progress, ct, new Dictionary<string, string>());
                 }
                                
                // Percentage is reset to 0 for the second phase.
                progress.Report(new Tuple<int, string>(0, "Starting Computing Lagrangian Grid Results"));

                var lagrangianFile = LoadParticleBasedHDFFile(inputLagrangianHdf, "/Results", useLatLon, true);

                var refinedFile = LoadGridBasedHDFFile(refinedWaterPropertiesHdf, "/Results", useLatLon);

                // Kept as doubles so the percentage division is floating point; the denominator
                // counts keys in datasetPathDic, so keys with no matching dataset keep the
                // reported percentage below 100.
                double numberOfDataSetsSoFar = 0;
                double numberOfDataSetsToProcess = datasetPathDic.Keys.Count;

                #region Load Grid From Res
                // The refined file is opened only to probe for the water-points mask;
                // WaterPoints2D is preferred, and if neither exists gridData stays the empty
                // instance created above.
                using (var hdfReader = new HDFReader(refinedWaterPropertiesHdf))
                {
                    if (hdfReader.CheckIfDataSetExists("/Grid/WaterPoints2D"))
                    {
                        gridData = refinedFile.GetGridData("/Grid/Bathymetry", "WaterPoints2D");

                    }
                    else if (hdfReader.CheckIfDataSetExists("/Grid/WaterPoints3D"))
                    {
                        gridData = refinedFile.GetGridData("/Grid/Bathymetry", "WaterPoints3D");
                    }
                }
                #endregion

                // Only datasets whose full path is a key of datasetPathDic are processed.
                var lagrangianDatasets = lagrangianFile.HDFDataSets
                    .Where(x => datasetPathDic.ContainsKey(x.FullDataSetPath)).ToList();

                // One result list per distinct parameter is created up front, so the First()
                // lookups in the dataset loop always find an entry; Distinct keeps Dictionary.Add
                // from throwing on a repeated parameter.
                foreach (var parameter in lagrangianDatasets.Select(dataset => dataset.Parameter).Distinct().ToList()
                    )
                {
                    IList<GridData3D> integratedValuesPerDataset = new List<GridData3D>();
                    var auxIntegratedValuesPerDataset = new List<GridData3D>();
                    var positionsMaximumValuesPerDataset = new List<double[]>();

                    integratedValuesPerDatasetParameter.Add(parameter, integratedValuesPerDataset);
                    computedMaximumTracerPositionsPerDatasetParameter.Add(parameter, positionsMaximumValuesPerDataset);

                    if (computeMaxTracer)
                    {
                        computedMaximumTracerIntegratedValuesPerDatasetParameter.Add(parameter, auxIntegratedValuesPerDataset);
                    }

                }

                // Grouping by instant lets the positions, volumes, layer interfaces and cell
                // volumes be read once and shared by every dataset of that instant.
                foreach (var particleDataSetsToProcessInInstant in
                    lagrangianDatasets.GroupBy(x => x.DataSetInstant).ToList())
                {
                    // Searches all datasets in the file, not just the selected ones; First throws
                    // if no "Z Position" or "Volume" dataset exists for the instant, and that ends
                    // the whole run through the catch.
                    var zPositionDataSet = lagrangianFile.HDFDataSets.First(x =>
                        x.Parameter.Name == "Z Position" &&
                        x.DataSetInstant == particleDataSetsToProcessInInstant.Key);

                    var volumeDataSet = lagrangianFile.HDFDataSets.First(x =>
                        x.Parameter.Name == "Volume" &&
                        x.DataSetInstant == particleDataSetsToProcessInInstant.Key);

                    // The Z component of each point returned here serves as the particle depth
                    // when it is later compared with the layer interfaces.
                    var particlesPosition = lagrangianFile.GetParticles(zPositionDataSet.FullDataSetPath,
                        zPositionDataSet.Parameter.Name, useLatLon);
                       
                    // Only the Z component of each point from the volume dataset is kept, as the
                    // particle's volume.
                    var particlesVolume = lagrangianFile.GetParticles(volumeDataSet.FullDataSetPath,
                        volumeDataSet.Parameter.Name, useLatLon).Select(particle => particle.Z).ToList();

                    // These instants map the group's instant to a 1-based index used in the
                    // per-instant grid paths.
                    var instants = refinedFile.Instants.ToList();

                    // Without a water-properties file, or when no selected dataset names an
                    // ambient dataset, the index is taken from the Lagrangian file's instants
                    // instead.
                    if (string.IsNullOrEmpty(inputWaterPropertiesHdf) ||
                        datasetPathDic.Values.All(x => x == null))
                    {
                        instants = lagrangianFile.Instants.ToList();
                    }

                    // A missing instant becomes an exception, which the catch turns into the
                    // returned message.
                    var instantIndex = instants.FindIndex(x => x.Equals(particleDataSetsToProcessInInstant.Key));
                    if (instantIndex < 0)
                    {
                        throw new Exception("Could not find the instant " +
                                            particleDataSetsToProcessInInstant.Key.ToString() +
                                            " in file " + refinedFile.Path);
                    }

                    // Example: index 0 gives "/Grid/VerticalZ/Vertical_00001" and index 12 gives
                    // "Vertical_00013".
                    var refinedVerticalPath = "/Grid/VerticalZ/Vertical_" + (instantIndex + 1).ToString("00000");

                    // The layer interfaces for this instant are read with the first 3D mapping
                    // element as mask.
                    var verticalZ = refinedFile.GetGridData3D(refinedVerticalPath,
                        refinedFile.MappingElements3D.First());

                    verticalZmatrix3D.Add(verticalZ);

                    // A mapping name containing "Open" is treated as time-varying, so the
                    // per-instant child is read, e.g. "/Grid/<name>/<name>_00001" for index 0;
                    // otherwise "/Grid/<name>" is read as is.
                    var mappingElement = refinedFile.MappingElements3D.First();
                    var cellOpenMatrixPath = "/Grid/" + mappingElement;

                    if (mappingElement.Contains("Open"))
                    {
                        cellOpenMatrixPath = cellOpenMatrixPath + "/" + mappingElement + "_" + (instantIndex + 1).ToString("00000");
                    }

                    bool[,,] cellOpenMatrix3D;
                    // A separate reader is opened and disposed for each instant just to read this
                    // boolean matrix.
                    using (var hdfReader = new HDFReader(refinedWaterPropertiesHdf))
                    {
                        cellOpenMatrix3D = hdfReader.ReadDataSet3D_B(cellOpenMatrixPath);

                    }
                    // Added in the same order as verticalZmatrix3D so the writer can pair them by
                    // position.
                    cellOpenMatrix3Ds.Add(cellOpenMatrix3D);

                    //Volume matrix3d
                    var volumes = GridDataFactory.CreateBaseMatrix3D(gridData, 0, -99, refinedFile.NumberOfLayers,
                        cellOpenMatrix3D);

                    // Fills volumes in place through ref, using this instant's interfaces and
                    // grid.
                    GetCellVolume(verticalZ, gridData, particleDataSetsToProcessInInstant.Key, useLatLon, ref volumes);

                    foreach (var particleDs in particleDataSetsToProcessInInstant)
                    {
                        // Property values come, like the volumes, from the Z component of the
                        // returned points.
                        var particlesPropertyComputed = lagrangianFile.GetParticles(
                            particleDs.FullDataSetPath,
                            particleDs.Parameter.Name, useLatLon).Select(particle => particle.Z).ToList();

                        // The key is always present because of the filter above, so a null here
                        // means the map entry itself has no ambient dataset.
                        var dataSetNameForAmbient = "";
                        datasetPathDic.TryGetValue(particleDs.FullDataSetPath, out dataSetNameForAmbient);

                        GridData3D ambient = null;
                        if (dataSetNameForAmbient != null)
                        {
                            ambient = refinedFile.GetGridData3D(dataSetNameForAmbient, refinedFile.MappingElements3D.First());
                        }

                        // The three lists are paired by particle index, so they must have equal
                        // length or the loop below throws.
                        var lagrangianParticles = new ConcurrentBag<LagrangianParticle>();

                        // Particles are built in parallel into a thread-safe bag; bag order is
                        // unspecified, but each particle keeps its own position, volume and
                        // property together.
                        Parallel.For(0, particlesPropertyComputed.Count, iParticle =>
                        {
                            //First create the object that will have all other properties
                            var particle = new LagrangianParticle();

                            // Adding before the fields are set is harmless, because the bag is
                            // only read after Parallel.For has finished.
                            lagrangianParticles.Add(particle);

                            particle.ParticlePosition = particlesPosition[iParticle];
                            particle.ParticleVolume = particlesVolume[iParticle];
                            particle.ParticleProperty = particlesPropertyComputed[iParticle];
                        });

                        GridData3D integratedValuePerDataset = null;
                        GridData3D maxTracerPerDataset = null;
                        //For now oil based properties are maximum while HNS based are average
                        if (particleDs.DataSetName.Contains("amount_"))
                        {
                            // A dataset name containing "amount_" takes precedence over any
                            // ambient dataset and over gridPropertyMethod.
                            integratedValuePerDataset = computeOilAndHNSProperty(volumes, verticalZ, lagrangianParticles);
                        }
                        else if (dataSetNameForAmbient == null)
                        {
                            // With no ambient dataset the volume-weighted computation below is
                            // used.
                            integratedValuePerDataset = computePropertyWithoutAmbient(volumes, verticalZ, lagrangianParticles);
                        }
                        else switch (gridPropertyMethod)
                            {
                                // Matching is exact and case-sensitive; any other value leaves
                                // integratedValuePerDataset null, so the Instant assignment below
                                // throws and the run ends with that message.
                                case "Maximum":
                                    integratedValuePerDataset = computeMaximumPropertyWithAmbient(ambient, volumes, verticalZ,
                                        lagrangianParticles);
                                    break;
                                case "Average":
                                    integratedValuePerDataset = computeAveragePropertyWithAmbient(ambient, volumes, verticalZ,
                                        lagrangianParticles);
                                    break;
                            }

                        if (computeMaxTracer)
                        {
                            // The max-tracer grid is computed for every dataset when requested,
                            // independent of the method chosen above.
                            maxTracerPerDataset = computePropertyMaxTracer(volumes, verticalZ, lagrangianParticles);
                        }

                        // Example: after 3 of 12 datasets the report shows 25 percent.
                        numberOfDataSetsSoFar++;

                        progress.Report(new Tuple<int, string>(
                            Convert.ToInt32((numberOfDataSetsSoFar / numberOfDataSetsToProcess) * 100),
                            "Computed integrated result at instant  " + particleDs.DataSetInstant +
                            "\nProperty : " + particleDs.Parameter.Name));

                        // Stamps the result with its instant so the writer can place it in time.
                        integratedValuePerDataset.Instant = particleDs.DataSetInstant;

                        //Fill in dictionary the value for the parameter specified in the loop
                        integratedValuesPerDatasetParameter.Where(dicElement => dicElement.Key == particleDs.Parameter)
                            .Select(dicElement => dicElement.Value).First().Add(integratedValuePerDataset);

                        // Stores this dataset's raw particle values under its parameter.
                        computedMaximumTracerPositionsPerDatasetParameter.Where(dicElement => dicElement.Key == particleDs.Parameter)
                            .Select(dicElement => dicElement.Value).First().Add(particlesPropertyComputed.ToArray());

                        //Fill in dictionary the value for the parameter specified in the loop
                        lagrangianPositions.Add(particlesPosition);

                        // The max-tracer grid is stored under the parameter only when it was
                        // computed.
                        if (computeMaxTracer)
                        {
                            //Fill in dictionary the value for the parameter specified in the loop
                            computedMaximumTracerIntegratedValuesPerDatasetParameter
                                .Where(dicElement => dicElement.Key == particleDs.Parameter)
                                .Select(dicElement => dicElement.Value).First().Add(maxTracerPerDataset);
                        }
                    }
                }

                // An empty per-instant dictionary is passed, so only the per-dataset results carry
                // grid values.
                Dictionary<Parameter, IList<GridData>> integratedValuesPerInstantParameter =
                    new Dictionary<Parameter, IList<GridData>>();
                // Everything is written in one call after all instants are processed, so a failure
                // anywhere earlier leaves no output file from this method.
                WriteGridBasedHDFFile(outputHdf, integratedValuesPerInstantParameter, integratedValuesPerDatasetParameter,
                    gridData,
                    verticalZmatrix3D,
                    cellOpenMatrix3Ds, computedMaximumTracerPositionsPerDatasetParameter, lagrangianPositions,
                    computedMaximumTracerIntegratedValuesPerDatasetParameter);

                progress.Report(new Tuple<int, string>(100, "Finished computing properties"));
            }
            catch (Exception e)
            {
                // Only the message is kept, and the method returns normally instead of rethrowing.
                errorMessage = e.Message;
            }

            //return a string with the error message
            return errorMessage;
        }

        /// <summary>
        /// Computes the oil and HNS based property as the particles' total amount per cell volume.
        /// </summary>
        /// <param name="volumes"></param>
        /// <param name="verticalZ"></param>
        /// <param name="lagrangianParticles"></param>
        /// <returns></returns>
        private static GridData3D computeOilAndHNSProperty(GridData3D volumes, GridData3D verticalZ,
            ConcurrentBag<LagrangianParticle> lagrangianParticles)
        {
            // The result has the same shape and mapping as volumes; cells without particles keep
            // the base value.
            var propertyResult = GridDataFactory.CreateBaseMatrix3D(volumes, -99, 0);

            // Each parallel iteration owns one row i and writes only cells in that row, so no two
            // threads write the same cell.
            Parallel.For(0, propertyResult.Grid.IUB, i =>
            {
                for (var j = 0; j < propertyResult.Grid.JUB; j++)
                {
                    // Only columns open in the top layer (KUB - 1) are searched. The layer loop
                    // reads verticalZ at k + 1, so verticalZ needs KUB + 1 interfaces.
                    if (propertyResult.Mapping[i, j, propertyResult.KUB - 1])
                    {
                        //find all particles inside the cell in 2D
                        var gp = new GridPoint(propertyResult.Grid, i, j);
                        // Every particle is tested against each open column's polygon, so cost
                        // grows with columns times particles; columns without a polygon match
                        // nothing.
                        var particlesInGridPoint =
                            lagrangianParticles.Where(
                                particle => gp.Polygon != null && gp.Polygon.Intersects(particle.ParticlePosition))
                                .ToList();

                        if (particlesInGridPoint.Any())
                        {
                            // The layer loop reads verticalZ at k + 1, so verticalZ needs KUB + 1
                            // interfaces.
                            for (var k = 0; k < propertyResult.KUB; k++)
                            {
                                // Closed layers inside an open column are skipped and keep the
                                // base value.
                                if (propertyResult.Mapping[i, j, k])
                                {
                                    //of those particles obtained in 2D,find those present between the cell's upper and lower limit
                                    //vertical dimension
                                    var particlesInVerticalDimension = particlesInGridPoint.Where(x =>
                                        x.ParticlePosition.Z < verticalZ.Values[i, j, k] &&
                                        x.ParticlePosition.Z >= verticalZ.Values[i, j, k + 1]).ToList();

                                    // A particle belongs to layer k when its Z is at or above
                                    // interface k + 1 and below interface k; with interfaces -2 at
                                    // k and -5 at k + 1, a particle at -5 counts and one at -2
                                    // does not.
                                    if (particlesInVerticalDimension.Any())
                                    {
                                        var cellVolume = volumes.Values[i, j, k];

                                        var totalMass =
                                            particlesInVerticalDimension.Sum(particle => particle.ParticleProperty);

                                        // Plain sum of properties over cell volume: three
                                        // particles with 2, 3 and 5 in a cell of 100 give 0.1.
                                        propertyResult.Values[i, j, k] = totalMass / cellVolume;
                                    }
                                }
                            }
                        }
                    }
                }
            });

            // The returned grid is stamped with its instant by the caller.
            return propertyResult;
        }

        /// <summary>
        /// Computes the property without ambient.
        /// </summary>
        /// <param name="volumes">The volumes.</param>
        /// <param name="verticalZ">The vertical z.</param>
        /// <param name="lagrangianParticles">The lagrangian particles.</param>
        /// <returns></returns>
        private static GridData3D computePropertyWithoutAmbient(GridData3D volumes, GridData3D verticalZ,
            ConcurrentBag<LagrangianParticle> lagrangianParticles)
        {
            // Uses the same column and layer search as the oil and HNS method; only the summed
            // quantity differs.
            var propertyResult = GridDataFactory.CreateBaseMatrix3D (volumes, -99, 0);
            
            Parallel.For(0, propertyResult.Grid.IUB, i =>
            {
                for (var j = 0; j < propertyResult.Grid.JUB; j++)
                {
                    // Columns are chosen by the open flag of the top layer, KUB - 1.
                    if (propertyResult.Mapping[i, j, propertyResult.KUB - 1])
                    {
                        //find all particles inside the cell in 2D
                        var gp = new GridPoint(propertyResult.Grid, i, j);
                        var particlesInGridPoint =
                            lagrangianParticles.Where(
                                particle => gp.Polygon != null && gp.Polygon.Intersects(particle.ParticlePosition))
                                .ToList();


                        if (particlesInGridPoint.Any())
                        {
                            for (var k = 0; k < propertyResult.KUB; k++)
                            {
                                if (propertyResult.Mapping[i, j, k])
                                {
                                    //of those particles obtained in 2D,find those present between the cell's upper and lower limit
                                    //vertical dimension
                                    var particlesInVerticalDimension = particlesInGridPoint.Where(x =>
                                        x.ParticlePosition.Z < verticalZ.Values[i, j, k] &&
                                        x.ParticlePosition.Z >= verticalZ.Values[i, j, k + 1]).ToList();

                                    if (particlesInVerticalDimension.Any())
                                    {
                                        var cellVolume = volumes.Values[i, j, k];

                                        // Each particle's property is weighted by its own volume:
                                        // particles (property 10, volume 2) and (20, 3) give 80,
                                        // and in a cell of 40 the value is 2.
                                        var totalMass =
                                            particlesInVerticalDimension.Sum(
                                                particle => particle.ParticleProperty * particle.ParticleVolume);

                                        propertyResult.Values[i, j, k] = totalMass / cellVolume;
                                    }
                                }
                            }
                        }
                    }
                }
            });

            // Cells that received no particles keep the base value from the factory.
            return propertyResult;
        }
        #endregion
    }
}

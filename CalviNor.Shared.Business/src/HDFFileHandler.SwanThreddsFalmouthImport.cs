/*
 * Converts gridded NetCDF model output into grid-based HDF5 files, and derives vertical sections
 * and vertical extents from existing HDF5 results. Each converter reads the flat "lon" and "lat"
 * vectors into two-dimensional tables and builds a Grid from them. It then builds a reference
 * GridData, opens an HDFWriter, and for every requested parameter and time instant fills a fresh
 * GridData and appends it under a 1-based index before closing the writer. Values come from the
 * reader's selected array in storage order, so each loop must visit the cells in the order they
 * are stored and consume exactly one grid's worth of values per instant. The remaining methods
 * load a grid-based HDF5 file under "/Results" and walk its "/Grid/VerticalZ/Vertical_…" data
 * sets, which are paired to result data sets by their name suffix.
 */
using CalviNor.Shared.Business.Views;
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using CalviNor.Utils.NetCDF;
using GeoAPI.Geometries;
using MathNet.Numerics.LinearAlgebra.Double;
using NetTopologySuite.Densify;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GeometryFactory = NetTopologySuite.Geometries.GeometryFactory;

namespace CalviNor.Shared.Business
{
    /// <summary>
    /// Helper methods to handle HDF files
    /// </summary>
    public static partial class HDFFileHandler
    {
        #region Convert file into HDF5

        /// <summary>
        /// converts meteo galiza file into hdf5
        /// </summary>
        /// <param name="originCorner">Where the matrix origin is located: possible values are: "LowerLeft","UpperLeft","UpperRight","LowerRight"</param>
        /// <param name="inputFile">netcdf with variables on options</param>
        /// <param name="outputFile">hdf5 file</param>
        /// <param name="variablesToProcess"></param>
        /// <param name="progressIndicator"></param>
        /// <param name="cancellationToken"></param>
        public static void ConvertMeteoGalizaToHDF5SWAN(string originCorner, string inputFile, string outputFile,
            IDictionary<string, Parameter> variablesToProcess, IProgress<Tuple<int, string>> progressIndicator,
            CancellationToken cancellationToken)
        {
            // Filled by GetTimesFromNetcdfFile further down; each entry becomes one output instant
            // per parameter, so its count decides how many grid blocks are read per variable.
            IList<DateTime> times = new List<DateTime>();

            Grid defaultGrid = null;
            int[] dimensions = null;
            using (NetCDFReader reader = new NetCDFReader(inputFile))
            {
                
                // The shape of "lon" sets the table size: dimensions[0] is the i extent and
                // dimensions[1] the j extent. The coordinate vectors are read flat and must hold
                // at least dimensions[0]*dimensions[1] entries.
                dimensions = reader.GetVariableShape("lon");
                IList<double> longitudes = reader.GetVariableVector("lon");
                IList<double> latitudes = reader.GetVariableVector("lat");

                double[,] longitudesTables = new double[dimensions[0], dimensions[1]];
                double[,] latitudesTables = new double[dimensions[0], dimensions[1]];

                // The corner option only decides which table cell receives each flat entry, and
                // the comparison ignores case. For a 3 by 2 grid with "upperleft", flat entries 0
                // and 1 land in [2,0] and [2,1], then entries 2 and 3 in row 1, and so on down to
                // row 0.
                if (originCorner.ToLower() == "lowerleft")
                {
                    int dimCount = 0;
                    for (int i = 0; i < dimensions[0]; i++)
                    {
                        for (int j = 0; j < dimensions[1]; j++)
                        {
                            longitudesTables[i, j] = longitudes[dimCount];
                            latitudesTables[i, j] = latitudes[dimCount];
                            dimCount++;
                        }
                    }
                }
                else if (originCorner.ToLower() == "upperleft")
                {
                    int dimCount = 0;
                    // Rows are filled from the top index down, so the first stored row ends up at
                    // the highest i.
                    for (int i = dimensions[0] - 1; i >= 0; i--)
                    {
                        for (int j = 0; j < dimensions[1]; j++)
                        {
                            longitudesTables[i, j] = longitudes[dimCount];
                            latitudesTables[i, j] = latitudes[dimCount];
                            dimCount++;
                        }
                    }
                }
                else if (originCorner.ToLower() == "upperright")
                {
                    int dimCount = 0;
                    // Both axes run backwards here, so flat entry 0 lands in [dimensions[0]-1,
                    // dimensions[1]-1].
                    for (int i = dimensions[0] - 1; i >= 0; i--)
                    {
                        for (int j = dimensions[1] - 1; j >= 0; j--)
                        {
                            longitudesTables[i, j] = longitudes[dimCount];
                            latitudesTables[i, j] = latitudes[dimCount];
                            dimCount++;
                        }
                    }
                }
                else if (originCorner.ToLower() == "lowerright")
                {
                    int dimCount = 0;
                    // Rows run upward as in "lowerleft", but each row is filled from its last
                    // column back to column 0.
                    for (int i = 0; i < dimensions[0]; i++)
                    {
                        for (int j = dimensions[1]-1; j >=0 ; j--)
                        {
                            longitudesTables[i, j] = longitudes[dimCount];
                            latitudesTables[i, j] = latitudes[dimCount];
                            dimCount++;
                        }
                    }
                }
                else
                {
                    // Any other corner string stops the conversion before any grid or output file
                    // is created. The later corner branches therefore need no else case of their
                    // own.
                    throw new Exception("Unknown SWAN OriginCorner option");
                }

                // The coordinate tables become cell centres of a grid with variable spacing; the
                // value 4 is passed through unchanged.
                defaultGrid = Grid.BuildVariableGridGeneric(longitudesTables, latitudesTables, 4);

                GetTimesFromNetcdfFile(reader, times);

                // The "hs" field is read once to build the reference mapping that the output file
                // starts from. Any value strictly above 1e+36 counts as missing, so a value of
                // exactly 1e+36 stays mapped.
                string bathymetryVariableName = "hs";
                double fillValue = 1e+36;


                // Selecting the array restarts value reading for "hs". Only the first IUB*JUB
                // values are consumed here, one grid block in the same order as the coordinates.
                reader.SelectArrayIterator(bathymetryVariableName);

                GridData gridData = new GridData(defaultGrid);
                // The reference grid's FillValue is -99, while missing cells are detected by the
                // 1e+36 threshold rather than by this value.
                gridData.FillValue = -99;

                // The same corner traversal as for the coordinates is repeated, so each value sits
                // in the cell whose coordinates came from the same flat position.
                if (originCorner.ToLower() == "lowerleft")
                {
                    for (int i = 0; i < gridData.Grid.IUB; i++)
                    {
                        for (int j = 0; j < gridData.Grid.JUB; j++)
                        {
                            gridData.Values[i, j] = reader.GetNextValue();
                            if (gridData.Values[i, j] > fillValue)
                            {
                                gridData.Mapping[i, j] = false;
                            }
                            else
                            {
                                gridData.Mapping[i, j] = true;
                            }
                        }
                    }
                }
                else if (originCorner.ToLower() == "upperleft")
                {
                    for (int i = gridData.Grid.IUB - 1; i >= 0; i--)
                    {
                        for (int j = 0; j < gridData.Grid.JUB; j++)
                        {
                            gridData.Values[i, j] = reader.GetNextValue();
                            if (gridData.Values[i, j] > fillValue)
                            {
                                gridData.Mapping[i, j] = false;
                            }
                            else
                            {
                                gridData.Mapping[i, j] = true;
                            }
                        }
                    }
                }
                else if (originCorner.ToLower() == "upperright")
                {
                    for (int i = gridData.Grid.IUB - 1; i >= 0; i--)
                    {
                        for (int j = gridData.Grid.JUB - 1; j >= 0; j--)
                        {
                            gridData.Values[i, j] = reader.GetNextValue();
                            if (gridData.Values[i, j] > fillValue)
                            {
                                gridData.Mapping[i, j] = false;
                            }
                            else
                            {
                                gridData.Mapping[i, j] = true;
                            }
                        }
                    }
                }
                else if (originCorner.ToLower() == "lowerright")
                {
                    for (int i = 0; i < gridData.Grid.IUB; i++)
                    {
                       
                        for (int j = gridData.Grid.JUB - 1; j >= 0;j--)
                        {
                            gridData.Values[i, j] = reader.GetNextValue();
                            if (gridData.Values[i, j] > fillValue)
                            {
                                gridData.Mapping[i, j] = false;
                            }
                            else
                            {
                                gridData.Mapping[i, j] = true;
                            }
                        }
                    }
                }


                // The "hs" grid serves as both arguments when the file is started, so its values
                // and mapping form the file's initial grid content.
                HDFWriter writer = StartGridBasedHDFFile(outputFile, gridData,gridData);

                // Each key is both the NetCDF variable name to read and the lookup into
                // variablesToProcess for the Parameter written to the file. Reselecting the array
                // per key starts its values from the beginning.
                foreach (var parameter in variablesToProcess.Keys)
                {
                    reader.SelectArrayIterator(parameter);

                    
                    // The index restarts at 1 for every parameter, so the k-th instant of each
                    // variable gets index k.
                    int actualIndex = 1;
                    foreach (var instant in times)
                    {
                        // A new GridData per instant keeps one step's mapping and values from
                        // leaking into the next one.
                        GridData actualGridData = new GridData(defaultGrid);
                        actualGridData.Instant = instant;
                        // On cancel, the writer is closed before the method returns.
                        if (cancellationToken.IsCancellationRequested) { CloseWriter(writer); return; }

                        // Unlike the reference grid, missing cells here are unmapped and have
                        // their value set to 1e+36 itself. For example, a stored 9.9e36 becomes
                        // 1e+36 with Mapping false.
                        if (originCorner.ToLower() == "lowerleft")
                        {
                            for (int i = 0; i < actualGridData.Grid.IUB; i++)
                            {
                                for (int j = 0; j < actualGridData.Grid.JUB; j++)
                                {
                                    actualGridData.Values[i, j] = reader.GetNextValue();
                                    if (actualGridData.Values[i, j] > fillValue)
                                    {
                                        actualGridData.Mapping[i, j] = false;
                                        actualGridData.Values[i, j] = fillValue;
                                    }
                                    else
                                    {
                                        actualGridData.Mapping[i, j] = true;
                                    }
                                }
                            }
                        }
                        else if (originCorner.ToLower() == "upperleft")
                        {
                            // These branches take their bounds from gridData.Grid, while the
                            // values go into actualGridData; both objects are built from
                            // defaultGrid.
                            for (int i = gridData.Grid.IUB - 1; i >= 0; i--)
                            {
                                for (int j = 0; j < gridData.Grid.JUB; j++)
                                {
                                    actualGridData.Values[i, j] = reader.GetNextValue();
                                    if (actualGridData.Values[i, j] > fillValue)
                                    {
                                        actualGridData.Mapping[i, j] = false;
                                        actualGridData.Values[i, j] = fillValue;
                                    }
                                    else
                                    {
                                        actualGridData.Mapping[i, j] = true;
                                    }
                                }
                            }
                        }
                        else if (originCorner.ToLower() == "upperright")
                        {
                            for (int i = gridData.Grid.IUB - 1; i >= 0; i--)
                            {
                                for (int j = gridData.Grid.JUB - 1; j >= 0; j--)
                                {
                                    actualGridData.Values[i, j] = reader.GetNextValue();
                                    if (actualGridData.Values[i, j] > fillValue)
                                    {
                                        actualGridData.Mapping[i, j] = false;
                                        actualGridData.Values[i, j] = fillValue;
                                    }
                                    else
                                    {
                                        actualGridData.Mapping[i, j] = true;
                                    }
                                }
                            }
                        }
                        else if (originCorner.ToLower() == "lowerright")
                        {
                            for (int i = 0; i < gridData.Grid.IUB; i++)
                            {

                                for (int j = gridData.Grid.JUB - 1; j >= 0;j--)
                                {
                                    actualGridData.Values[i, j] = reader.GetNextValue();
                                    if (actualGridData.Values[i, j] > fillValue)
                                    {
                                        actualGridData.Mapping[i, j] = false;
                                        actualGridData.Values[i, j] = fillValue;
                                    }
                                    else
                                    {
                                        actualGridData.Mapping[i, j] = true;
                                    }
                                }
                            }
                        }



                        // Writing happens only after the whole block for this instant has been
                        // read, so a cancel between instants leaves whole blocks in the file.
                        AddGridDataToGridBaseHDFFile(writer, actualGridData, variablesToProcess[parameter], actualIndex);
                        actualIndex++;
                    }
                }


                // The writer is closed inside the using block, while the reader is still open, and
                // only after every parameter and instant has been written.
                CloseWriter(writer);
                



            }

        }

    /// <summary>
        /// Converts Mohid netCDF Thredds file into HDF5 format
        /// </summary>
        /// <param name="inputFile">Mohid netCDF Thredds file as input</param>
        /// <param name="outputFile">hdf5 file as output</param>
        /// <param name="variablesToProcess"></param>
        /// <param name="imax"></param>
        /// <param name="jmax"></param>
        /// <returns></returns>
        public static void ConvertMohidThreddsToHdf5(string inputFile, string outputFile,
            IDictionary<string, Parameter> variablesToProcess,
            int imax, int jmax)
        {
            // Grid size comes from imax and jmax instead of the file, and the flat "lon" and "lat"
            // vectors are read row by row with i outer. They need at least imax*jmax entries, and
            // no corner option is applied.
            IList<DateTime> times = new List<DateTime>();
            using (NetCDFReader reader = new NetCDFReader(inputFile))
            {
                IList<double> longitudes = reader.GetVariableVector("lon");
                IList<double> latitudes = reader.GetVariableVector("lat");

                double[,] longitudesTables = new double[imax, jmax];
                double[,] latitudesTables = new double[imax, jmax];

                int dimCount = 0;
                for (int i = 0; i < imax; i++)
                {
                    for (int j = 0; j < jmax; j++)
                    {
                        longitudesTables[i, j] = longitudes[dimCount];
                        latitudesTables[i, j] = latitudes[dimCount];
                        dimCount++;
                    }
                }

                // This grid is built by BuildVariableGrid rather than the generic builder used for
                // the corner-based conversion.
                Grid defaultGrid = Grid.BuildVariableGrid(longitudesTables, latitudesTables, 4);

                // The "mask" variable decides water and land. A value above 0.5 gives a mapped
                // cell with value 1, and anything else, for example 0.4 or 0, gives an unmapped
                // cell with -99.
                reader.SelectArrayIterator("mask");
                GridData gridData = new GridData(defaultGrid);

                dimCount = 0;
                for (int i = 0; i < gridData.Grid.IUB; i++)
                {
                    for (int j = 0; j < gridData.Grid.JUB; j++)
                    {
                        if (reader.GetNextValue() > 0.5)
                        {
                            gridData.Values[i, j] = 1;
                            gridData.Mapping[i, j] = true;
                        }
                        else
                        {
                            gridData.Values[i, j] = -99.0;
                            gridData.Mapping[i, j] = false;
                        }

                        dimCount++;
                    }
                }

                reader.SelectArrayIterator("bathymetry");
                // The bathymetry grid starts as a copy of the mask grid, so it shares the mask's
                // mapping.
                GridData bathymetryGridData = GridDataFactory.CopyGridData(gridData);

                dimCount = 0;
                for (int i = 0; i < gridData.Grid.IUB; i++)
                {
                    for (int j = 0; j < gridData.Grid.JUB; j++)
                    {
                        // A value is read for every cell, land included, to keep the reader
                        // aligned with the grid. Only water cells keep it, and land cells get -99
                        // whatever the file holds.
                        var value = reader.GetNextValue();
                        if (gridData.Mapping[i, j])
                        {
                            bathymetryGridData.Values[i, j] = value;
                        }
                        else
                        {
                            bathymetryGridData.Values[i, j] = -99.0;
                        }
                        dimCount++;
                    }
                }

                // The bathymetry file sits beside the output with every ".hdf5" in the path
                // replaced by ".dat". An existing file of that name is kept, not rewritten.
                string bathymetryFile = outputFile.Replace(".hdf5", ".dat");

                if (!File.Exists(bathymetryFile))
                {
                    bathymetryGridData.SaveAs(bathymetryFile);
                }


                // The mask grid and the bathymetry grid are both handed to the writer when the
                // file is started.
                HDFWriter writer = StartGridBasedHDFFile(outputFile, gridData, bathymetryGridData);

                // The "units" attribute of "time" is split on spaces: token 2 must be
                // year-month-day and token 3 hour:minute:second. With fewer than four tokens an
                // index exception is thrown, and a seconds field with a fraction makes
                // Convert.ToInt32 throw a FormatException.
                IList<double> timeInterval = reader.GetVariableVector("time");
                string startTimeString = reader.GetAttribute("time", "units") as string;
                char[] charSeparator = new char[] { ' ' };
                string[] splitValue = startTimeString.Split(charSeparator, StringSplitOptions.RemoveEmptyEntries);
                char[] charSeparator2 = new char[] { '-' };
                string[] splitDateString = splitValue[2].Split(charSeparator2, StringSplitOptions.RemoveEmptyEntries);
                char[] charSeparator3 = new char[] { ':' };
                string[] splitTimeString = splitValue[3].Split(charSeparator3, StringSplitOptions.RemoveEmptyEntries);

                DateTime startTime = new DateTime(Convert.ToInt32(splitDateString[0]),
                    Convert.ToInt32(splitDateString[1]),
                    Convert.ToInt32(splitDateString[2]),
                    Convert.ToInt32(splitTimeString[0]),
                    Convert.ToInt32(splitTimeString[1]),
                    Convert.ToInt32(splitTimeString[2]));

                // In this converter each time value is an offset in seconds from the parsed start
                // instant.
                foreach (double timeOffset in timeInterval)
                {
                    times.Add(startTime.AddSeconds(timeOffset));
                }

                foreach (string param in variablesToProcess.Keys)
                {
                    reader.SelectArrayIterator(param);

                    // Only the exact names "temp" and "sst" are shifted from kelvin to degrees
                    // Celsius; for example, 288.15 becomes 15.0. All other variables are written
                    // as read.
                    double kelvinOffset = 0.0;
                    if (param == "temp" || param == "sst") kelvinOffset = -273.15;
                    dimCount = 0;
                    int actualIndex = 1;
                    foreach (var instant in times)
                    {
                        GridData actualGridData = new GridData(defaultGrid);
                        actualGridData.Instant = instant;

                        // No cancellation check or progress report is made in this loop, so the
                        // conversion runs to the end once started.
                        for (int i = 0; i < actualGridData.Grid.IUB; i++)
                        {
                            for (int j = 0; j < actualGridData.Grid.JUB; j++)
                            {
                                actualGridData.Values[i, j] = reader.GetNextValue() + kelvinOffset;
                                // The cut-off applies after the kelvin shift. A raw 0 for "temp"
                                // becomes -273.15 and is then clamped to -99 and unmapped, and an
                                // exact -99 passes unchanged. Cells are only ever marked unmapped
                                // here; the others keep the Mapping that a new GridData starts
                                // with.
                                if (actualGridData.Values[i, j] < -99)
                                {
                                    actualGridData.Values[i, j] = -99.0;
                                    actualGridData.Mapping[i, j] = false;
                                }

                                dimCount++;
                            }
                        }

                        AddGridDataToGridBaseHDFFile(writer, actualGridData, variablesToProcess[param], actualIndex);
                        actualIndex++;
                    }
                }

                CloseWriter(writer);
            }
        }







        /// <summary>
        /// Converts Fallmouth netCDF file into HDF5 format
        /// </summary>
        /// <param name="inputFile">Mohid netCDF Thredds file as input</param>
        /// <param name="outputFile">hdf5 file as output</param>
        /// <param name="variablesToProcess"></param>
        /// <returns></returns>
        public static void ConvertFalmouthDataToHDF5(string inputFile, string outputFile,
            IDictionary<string, Parameter> variablesToProcess, IProgress<Tuple<int, string>> progressIndicator,
            CancellationToken cancellationToken)
        {
            // Falmouth input is handled as a fixed 243 by 197 grid, so the flat "lon" and "lat"
            // vectors need at least 47871 entries. Only NaN coordinates are tolerated.
            IList<DateTime> times = new List<DateTime>();
            using (NetCDFReader reader = new NetCDFReader(inputFile))
            {
                IList<double> longitudes = reader.GetVariableVector("lon");
                IList<double> latitudes = reader.GetVariableVector("lat");

                int imax = 243;
                int jmax = 197;


                double[,] longitudesTables = new double[imax, jmax];
                double[,] latitudesTables = new double[imax, jmax];

                // Corner ("connection") tables are one larger in each direction, 244 by 198,
                // because every cell has a corner on each side.
                double[,] longitudesConections = new double[imax + 1, jmax + 1];
                double[,] latitudesConections = new double[imax + 1, jmax + 1];


                int dimCount = 0;
                for (int i = 0; i < imax; i++)
                {
                    for (int j = 0; j < jmax; j++)
                    {
                        // NaN coordinates become -9e15 so they can be told apart later. Any value
                        // above -4.5e15 is treated as a real coordinate.
                        longitudesTables[i, j] = Double.IsNaN(longitudes[dimCount])
                                                     ? -9000000000000000.0
                                                     : longitudes[dimCount];
                        latitudesTables[i, j] = Double.IsNaN(latitudes[dimCount])
                                                    ? -9000000000000000.0
                                                    : latitudes[dimCount];
                        dimCount++;
                    }
                }

                // Each corner (i,j) averages the valid centres of the up to four cells [i-1..i,
                // j-1..j]. Corner (1,1) averages [0,0], [0,1], [1,0] and [1,1], corner (0,0) uses
                // only [0,0], and corner (243,197) uses only [242,196].
                for (int i = 0; i <= imax; i++)
                {
                    for (int j = 0; j <= jmax; j++)
                    {
                        double actualLon = 0.0;
                        double actualLat = 0.0;
                        int contLon = 0;
                        int contLat = 0;
                        for (int k = -1; k <= 0; k++)
                        {
                            for (int l = -1; l <= 0; l++)
                            {
                                // Neighbours outside the centre table (index -1, imax or jmax)
                                // are skipped.
                                if (i + k >= 0 && j + l >= 0 && i + k < imax && j + l < jmax)
                                {
                                    // Longitude and latitude are counted apart, so a cell with a
                                    // NaN longitude but a real latitude still adds to the latitude
                                    // average. With no valid neighbour, the corner gets -9e15.
                                    if (longitudesTables[i + k, j + l] > -4500000000000000.0)
                                    {
                                        actualLon += longitudesTables[i + k, j + l];
                                        contLon += 1;
                                    }
                                    if (latitudesTables[i + k, j + l] > -4500000000000000.0)
                                    {
                                        actualLat += latitudesTables[i + k, j + l];
                                        contLat += 1;
                                    }
                                }
                            }
                        }

                        longitudesConections[i, j] = contLon > 0
                                                         ? actualLon / contLon
                                                         : -9000000000000000.0;
                        latitudesConections[i, j] = contLat > 0 ? actualLat / contLat : -9000000000000000.0;
                        dimCount++;
                    }
                }


                // The grid is built from corner positions here, unlike the other converters, which
                // pass cell centres.
                Grid defaultGrid = Grid.BuildVariableGridFromConnections(longitudesConections, latitudesConections, 4);
                // A copy of the grid is saved under the fixed name "TestGrid.grd" in the
                // application temp folder on every run.
                defaultGrid.FileName = Path.Combine(ConfigurationBase.ApplicationTempFolder, "TestGrid.grd");
                defaultGrid.Save();




                IList<double> timeInterval = reader.GetVariableVector("time");


                // This GridData only carries the grid into StartGridBasedHDFFile. No mapping or
                // values are read from the file for it.
                GridData gridData = new GridData(defaultGrid);


                HDFWriter writer = StartGridBasedHDFFile(outputFile, gridData);

                string startTimeString = reader.GetAttribute("time", "units") as string;
                char[] charSeparator = new char[] { ' ' };
                string[] splitValue = startTimeString.Split(charSeparator, StringSplitOptions.RemoveEmptyEntries);
                char[] charSeparator2 = new char[] { '-' };
                string[] splitDateString = splitValue[2].Split(charSeparator2, StringSplitOptions.RemoveEmptyEntries);
                char[] charSeparator3 = new char[] { ':' };
                string[] splitTimeString = splitValue[3].Split(charSeparator3, StringSplitOptions.RemoveEmptyEntries);

                // Time values are counted in hours from the start instant of the units string.
                DateTime startTime = new DateTime(Convert.ToInt32(splitDateString[0]),
                    Convert.ToInt32(splitDateString[1]),
                    Convert.ToInt32(splitDateString[2]),
                    Convert.ToInt32(splitTimeString[0]),
                    Convert.ToInt32(splitTimeString[1]),
                    Convert.ToInt32(splitTimeString[2]));

                foreach (double timeOffset in timeInterval)
                {
                    times.Add(startTime.AddHours(timeOffset));
                }

                // Reading, the kelvin shift and the 1-based index per parameter follow the same
                // pattern as the Mohid converter.
                foreach (string param in variablesToProcess.Keys)
                {
                    reader.SelectArrayIterator(param);

                    double kelvinOffset = 0.0;
                    if (param == "temp" || param == "sst") kelvinOffset = -273.15;

                    dimCount = 0;
                    int actualIndex = 1;
                    foreach (var instant in times)
                    {
                        GridData actualGridData = new GridData(defaultGrid);
                        actualGridData.Instant = instant;
                        // Cancellation is checked before any value of the instant is read; the
                        // writer is closed and nothing more is written.
                        if (cancellationToken.IsCancellationRequested) { CloseWriter(writer); return; }

                        for (int i = 0; i < actualGridData.Grid.IUB; i++)
                        {
                            for (int j = 0; j < actualGridData.Grid.JUB; j++)
                            {
                                // NaN plus the kelvin offset is still NaN, so the check after the
                                // shift still catches missing values and stores -99. Mapping is
                                // not changed for them.
                                var actualValue = reader.GetNextValue() + kelvinOffset;
                                actualGridData.Values[i, j] = double.IsNaN(actualValue) ? -99.0 : actualValue;

                                dimCount++;
                            }
                        }

                        AddGridDataToGridBaseHDFFile(writer, actualGridData, variablesToProcess[param], actualIndex);
                        actualIndex++;
                    }
                }


                CloseWriter(writer);
             
            }
        }

        #endregion

        public static bool ValidateHdfStartDateEndDateParameter(string filename, DateTime startDate, DateTime endDate, string parameterName)
        {
            // The file counts as valid only if its first instant is at or before startDate, its
            // last instant is at or after endDate, and a parameter with exactly parameterName is
            // present. Equal bounds pass. Otherwise the request is logged at debug level and false
            // is returned.
            bool valid = false;
            
            GridBasedHDFFile hdfFile = LoadGridBasedHDFFile(filename, "/Results", true);

            if (hdfFile.StartInstant <= startDate && hdfFile.FinalInstant >= endDate &&
                hdfFile.ParameterInFile.Any(x => x.Name == parameterName))
            {
                valid = true;
            }
            else
            {
                Common.Logging.ILog logger = Common.Logging.LogManager.GetLogger(typeof(HDFFileHandler));
                logger.Debug("HDF File Handler: Validate HDF Dates and Parameters - The file don't contain values for:\n" +
                                  "\tStart Date: " + startDate.ToString("yyyy-MM-dd HH:mm:ss") + "\n" +
                                  "\tEnd Date:" + endDate.ToString("yyyy-MM-dd HH:mm:ss") + "\n" +
                                  "\tParameter name: " + parameterName + "\n" +
                                  "\tFilename: " + filename);
            }

            return valid;

        }

        #region Generate vertical view

        /// <summary>
        /// Generates an HDF file to vertical view along a grid axis
        /// </summary>
        /// <param name="outputFileName"></param>
        /// <param name="config"></param>
        /// <param name="sourceFileColor"></param>
        /// <param name="parameterName"></param>
        /// <param name="sourceFileArrow"></param>
        /// <param name="arrowParameterName"></param>
        public static void CreateVerticalFileAlongGridAxis(string outputFileName, VerticalCutConfiguration config, string sourceFileColor, string parameterName,
            string sourceFileArrow, string arrowParameterName, IProgress<Tuple<int, string>> progress, CancellationToken cts)
        {
            // The writer is created from the first slice produced, whether that comes from the
            // color phase or the arrow phase, so that slice's grid defines the output file.
            HDFWriter writer = null;
            if (!string.IsNullOrEmpty(sourceFileColor))
            {
                int actualIndex = 1;
                // Color data sets are those whose parameter name equals parameterName, taken in
                // the order the file lists them.
                GridBasedHDFFile hdfFile = LoadGridBasedHDFFile(sourceFileColor, "/Results", config.Geographic);
                GridData baseGridWater = hdfFile.GetGridData("/Grid/Bathymetry", "WaterPoints3D");
                IList<HDFDataSet> dataSets = hdfFile.HDFDataSets.Where(x => x.Parameter.Name == parameterName).ToList();

                foreach (HDFDataSet hdfDataSet in dataSets)
                {
                    // The matching vertical layer data set shares the suffix from the last "_" of
                    // the data set name: "Name_00003" maps to "/Grid/VerticalZ/Vertical_00003". A
                    // name without "_" makes Substring(-1) throw.
                    string verticalDataSet = "/Grid/VerticalZ/Vertical" + hdfDataSet.DataSetName.Substring(hdfDataSet.DataSetName.LastIndexOf("_"));
                    GridData3D verticalGridData = hdfFile.GetGridData3D(verticalDataSet, "WaterPoints3D");
                    GridData3D valuesGridData = hdfFile.GetGridData3D(hdfDataSet.FullDataSetPath, "WaterPoints3D");

                    // The color slice is extracted with the last argument set to 1, while the
                    // arrow W slices further down get config.VerticalDistortion.
                    GridData returnData = GridDataFactory.ExtractVerticalGridDataAlongGridAxis(config, baseGridWater, verticalGridData, valuesGridData, 1);
                    returnData.Instant = hdfDataSet.DataSetInstant;
                    if (writer == null)
                    {
                        writer = StartGridBasedHDFFile(outputFileName, returnData);
                    }
                    AddGridDataToGridBaseHDFFile(writer, returnData, hdfDataSet.Parameter, actualIndex);
                    actualIndex++;
                    // actualIndex has already been incremented, so with 10 data sets the reports
                    // run from 10 to 55.
                    int actualProgress = (Convert.ToInt32(Convert.ToDouble(actualIndex) / Convert.ToDouble(dataSets.Count) * 50));
                    progress.Report(new Tuple<int, string>(actualProgress, "Interpolating Color"));
                    // Cancellation is checked after each slice has been written, so the file
                    // closes with whole slices only.
                    if (cts.IsCancellationRequested)
                    {
                        HDFFileHandler.CloseWriter(writer);
                        return;
                    }
                }

            }

            if (!string.IsNullOrEmpty(sourceFileArrow))
            {
                int actualIndex = 1;
                progress.Report(new Tuple<int, string>(60, "Loading Arows"));
                GridBasedHDFFile hdfFile = LoadGridBasedHDFFile(sourceFileArrow, "/Results", config.Geographic);

                GridData baseGridWater = hdfFile.GetGridData("/Grid/Bathymetry", "WaterPoints3D");


                string uParam;
                string  vParam;
                // The arrow name is split into its U and V component names. The third name
                // replaces the last character of the U name with "W" when it ends in "U", and with
                // "Z" otherwise; for example, "abcU" gives "abcW" and "abcX" gives "abcZ".
                ParameterManager.Instance.TranslateXYNames(arrowParameterName, out uParam, out vParam);
                string wParam;
                if (uParam.EndsWith("U"))
                    wParam = uParam.Substring(0, uParam.Length - 1) + "W";
                else
                    wParam = uParam.Substring(0, uParam.Length - 1) + "Z";

                var dataSetsU = hdfFile.GetDataSetByParameter(ParameterManager.Instance.GetByName(uParam));

                var dataSetsV = hdfFile.GetDataSetByParameter(ParameterManager.Instance.GetByName(vParam));
                var dataSetsW = hdfFile.GetDataSetByParameter(ParameterManager.Instance.GetByName(wParam));



                // U, V and W data sets are paired by list position and the loop runs over the U
                // count. The V and W lists therefore need at least as many entries, in the same
                // time order.
                for (int i = 0; i < dataSetsU.Count; i++)
                {
                    var dataSetU = dataSetsU[i];
                    var dataSetV = dataSetsV[i];
                    var dataSetW = dataSetsW[i];
                    string verticalDataSet = "/Grid/VerticalZ/Vertical" + dataSetU.DataSetName.Substring(dataSetU.DataSetName.LastIndexOf("_"));
                    GridData3D verticalGridData = hdfFile.GetGridData3D(verticalDataSet, "WaterPoints3D");

                    GridData returnData;
                    GridData returnData2;
                    // AxisX pairs the U component with W, AxisY pairs V with W, and any other
                    // direction throws NotImplementedException.
                    if (config.CutDirection == VerticalCutConfiguration.VerticalCutDirections.AxisX)
                    {
                        GridData3D valuesGridDataU = hdfFile.GetGridData3D(dataSetU.FullDataSetPath, "WaterPoints3D");
                        GridData3D valuesGridDataW = hdfFile.GetGridData3D(dataSetW.FullDataSetPath, "WaterPoints3D");
                        returnData = GridDataFactory.ExtractVerticalGridDataAlongGridAxis(config, baseGridWater,
                            verticalGridData, valuesGridDataU, 1);
                        returnData2 = GridDataFactory.ExtractVerticalGridDataAlongGridAxis(config, baseGridWater,
                            verticalGridData, valuesGridDataW, config.VerticalDistortion);
                    }
                    else if (config.CutDirection == VerticalCutConfiguration.VerticalCutDirections.AxisY)
                    {
                        GridData3D valuesGridDataV = hdfFile.GetGridData3D(dataSetV.FullDataSetPath, "WaterPoints3D");
                        GridData3D valuesGridDataW = hdfFile.GetGridData3D(dataSetW.FullDataSetPath, "WaterPoints3D");
                        returnData = GridDataFactory.ExtractVerticalGridDataAlongGridAxis(config, baseGridWater,
                            verticalGridData, valuesGridDataV, 1);
                        returnData2 = GridDataFactory.ExtractVerticalGridDataAlongGridAxis(config, baseGridWater,
                            verticalGridData, valuesGridDataW, config.VerticalDistortion);
                    }
                    else
                    {
                        throw new NotImplementedException("Invalid Cut Direction");
                    }

                    // Both slices take the instant of the U data set.
                    returnData.Instant = dataSetU.DataSetInstant;
                    returnData2.Instant = dataSetU.DataSetInstant;
                    if (writer == null)
                    {
                        writer = StartGridBasedHDFFile(outputFileName, returnData);
                    }
                    // The horizontal slice is stored under the U parameter and the W slice under
                    // the V parameter, at the same index. The output thus holds each section pair
                    // as a U and V vector.
                    AddGridDataToGridBaseHDFFile(writer, returnData, ParameterManager.Instance.GetByName(uParam), actualIndex);
                    AddGridDataToGridBaseHDFFile(writer, returnData2, ParameterManager.Instance.GetByName(vParam), actualIndex);
                    actualIndex++;
                    // The arrow phase uses the same formula shifted by 50, so its reports start
                    // above the color phase range.
                    int actualProgress = (Convert.ToInt32(Convert.ToDouble(actualIndex) / Convert.ToDouble(dataSetsU.Count) * 50)) +
                                         50;
                    progress.Report(new Tuple<int, string>(actualProgress, "Interpolating Arrows"));
                    if (cts.IsCancellationRequested)
                    {
                        CloseWriter(writer);
                        return;
                    }

                }



            }
            progress.Report(new Tuple<int, string>(99, "Finishing"));

            // Closing happens here only when neither phase was cancelled; the cancel paths close
            // the writer themselves and return.
            HDFFileHandler.CloseWriter(writer);




        }

        /// <summary>
        /// Gets the top and bottom values for hdf domain
        /// </summary>
        /// <param name="fileName">HDF 5 File</param>
        /// <param name="geographic">Is file geographic?</param>
        /// <param name="topValue">result top value</param>
        /// <param name="bottomValue">result bottom value</param>
        public static void GetDomainTopAndBottomValue(string fileName, bool geographic, out double topValue, out double bottomValue)
        {

            // Only the data sets of the file's first parameter are used, in index order, to locate
            // the vertical layer data sets. Their own values are never read.
            GridBasedHDFFile hdfFile = LoadGridBasedHDFFile(fileName, "/Results", geographic);
            List<HDFDataSet> dataSets = hdfFile.HDFDataSets.Where(x => x.Parameter == hdfFile.ParameterInFile[0]).OrderBy(x => x.DataSetIndex).ToList();
            // The starting values are the opposite extremes. If no column has a mapped layer,
            // topValue stays double.MaxValue and bottomValue stays double.MinValue.
            topValue = double.MaxValue;
            bottomValue = double.MinValue;

            foreach (HDFDataSet hdfDataSet in dataSets)
            {
                string verticalDataSet = "/Grid/VerticalZ/Vertical" + hdfDataSet.DataSetName.Substring(hdfDataSet.DataSetName.LastIndexOf("_"));
                GridData3D verticalGridData = hdfFile.GetGridData3D(verticalDataSet, "WaterPoints3D");

                for (int i = 0; i < verticalGridData.Grid.IUB; i++)
                {
                    for (int j = 0; j < verticalGridData.Grid.JUB; j++)
                    {

                        // The first mapped k counting up from 0 gives the column's bottom value,
                        // and the largest such value over all columns and times is kept. For
                        // example, -30 and -12 give -12. Index KUB-1 is never tested here.
                        for (int k = 0; k < verticalGridData.KUB - 1; k++)
                        {

                            //The corresponding ones needs k

                            if (verticalGridData.Mapping[i, j, k])
                            {
                                bottomValue = Math.Max(bottomValue, verticalGridData.Values[i, j, k]);
                                break;
                            }

                        }
                        // The top value is read at KUB-1 but only when layer KUB-2 is mapped, and
                        // the smallest over all columns and times is kept. For example, 0.5 and
                        // 0.3 give 0.3.
                        if (verticalGridData.Mapping[i, j, verticalGridData.KUB - 2])
                        {
                            topValue = Math.Min(topValue, verticalGridData.Values[i, j, verticalGridData.KUB - 1]);
                        }



                    }
                }


            }
        }

        /// <summary>
        /// Gets the top and bottom values for hdf on a line
        /// </summary>
        /// <param name="fileName">HDF 5 File</param>
        /// <param name="geographic">Is file geographic?</param>
        /// <param name="cutLine">line to analyze</param>
        /// <param name="densifyFactor">Densify Factor</param>
        /// <param name="topValue">result top value</param>
        /// <param name="bottomValue">result bottom value</param>
        public static void GetLineTopAndBottomValues(string fileName, bool geographic, IGeometry cutLine, double densifyFactor, out double topValue, out double bottomValue)
        {
            // The bathymetry grid supplies the grid spacing and the cell lookup for the cut line.
            GridBasedHDFFile hdfFile = LoadGridBasedHDFFile(fileName, "/Results", geographic);
            GridData auxGridData = hdfFile.GetGridData("/Grid/Bathymetry", "WaterPoints3D");
            double minGridSpacing = auxGridData.Grid.MinGridSpacing;
            // The line gets extra vertices so no segment is longer than the minimum grid spacing
            // divided by densifyFactor. For example, a spacing of 100 and a factor of 4 give
            // segments of at most 25, so the cells crossed along the line are sampled.
            IList<GridPoint> gridPoints = GridDataHandler.GetGridDataPointsAlongLine(Densifier.Densify(cutLine, minGridSpacing / densifyFactor), auxGridData);




            // From here the search matches GetDomainTopAndBottomValue but covers only the grid
            // cells found along the line.
            List<HDFDataSet> dataSets = hdfFile.HDFDataSets.Where(x => x.Parameter == hdfFile.ParameterInFile[0]).OrderBy(x => x.DataSetIndex).ToList();
            topValue = double.MaxValue;
            bottomValue = double.MinValue;

            foreach (HDFDataSet hdfDataSet in dataSets)
            {
                string verticalDataSet = "/Grid/VerticalZ/Vertical" + hdfDataSet.DataSetName.Substring(hdfDataSet.DataSetName.LastIndexOf("_"));
                GridData3D verticalGridData = hdfFile.GetGridData3D(verticalDataSet, "WaterPoints3D");


                // Cells met more than once along the line are checked again, which leaves the
                // minimum and maximum unchanged.
                foreach (var gridPoint in gridPoints)
                {
                    for (int k = 0; k < verticalGridData.KUB - 1; k++)
                    {

                        //The corresponding ones needs k

                        if (verticalGridData.Mapping[gridPoint.I, gridPoint.J, k])
                        {
                            bottomValue = Math.Max(bottomValue, verticalGridData.Values[gridPoint.I, gridPoint.J, k]);
                            break;
                        }

                    }
                    if (verticalGridData.Mapping[gridPoint.I, gridPoint.J, verticalGridData.KUB - 2])
                    {
                        topValue = Math.Min(topValue, verticalGridData.Values[gridPoint.I, gridPoint.J, verticalGridData.KUB - 1]);
                    }
                }

            }
        }

        #endregion


    }
}

/*
 * Converts gridded NetCDF model output into grid-based HDF5 files, with one static method per
 * input layout. Each converter opens the input with NetCDFReader, builds a Grid from the
 * coordinate variables, reads the time axis through GetTimesFromNetcdfFile and builds a mask grid
 * of valid cells from a chosen variable. It then starts the output with StartGridBasedHDFFile and
 * appends grids with AddGridDataToGridBaseHDFFile or its 3D counterpart, numbering time steps from
 * 1. It finishes with CloseWriter. All reading goes through the reader's selected-array iterator:
 * after SelectArrayIterator, each GetNextValue call returns the next stored value, so the nested
 * loop order must match the variable's storage order in the file.
 */
namespace CalviNor.Shared.Business
{
    using CalviNor.Shared.DAL;
    using CalviNor.Shared.Domain;
    using CalviNor.Utils;
    using CalviNor.Utils.NetCDF;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public static partial class HDFFileHandler
    {
        /// <summary>
        /// Reads a ROMS-style file with longitude, latitude and depth axes. It writes bathymetry,
        /// every file variable whose name is a key of variablesToProcess, and a velocity modulus
        /// built from the grids whose parameter name is "velocity U" or "velocity V". Failures are
        /// not thrown: the message of any exception is stored in errorCode, which stays empty on
        /// success, and the writer is closed in finally whenever it was started.
        /// </summary>
        public static void ConvertOOMToHDF5ROMS(
            string inputFile,
            string outputFile,
            IDictionary<string, Parameter> variablesToProcess,
            ref string errorCode)
        {
            // Filled by GetTimesFromNetcdfFile. Its count is also the number of grids read per
            // variable, so it must match the file's time dimension.
            IList<DateTime> instants = new List<DateTime>();
            HDFWriter writer = null;
            errorCode = string.Empty;
            try
            {
                using (var netCdfReader = new NetCDFReader(inputFile))
                {
                    var longitudes = netCdfReader.GetVariableVector("longitude");
                    var latitudes = netCdfReader.GetVariableVector("latitude");
                    var depths = netCdfReader.GetVariableVector("depth");

                    // The axis is sorted ascending before the grid is built, so longitudes[0]
                    // below is the smallest value.
                    longitudes = longitudes.OrderBy(x => x).ToList();

                    // Only an axis lying wholly past 180 is wrapped. An axis across 180, such as
                    // 170, 190, is kept as it is: wrapped, it would no longer be ascending.
                    var wholeAxisPast180 = longitudes[0] > 180;
                    for (var i = 0; i < longitudes.Count; i++)
                    {
                        // Maps 0..360 longitudes onto -180..180; for example 190 becomes -170.
                        if (wholeAxisPast180)
                        {
                            longitudes[i] = longitudes[i] - 360;
                        }
                    }

                    // Latitudes are sorted ascending like the longitudes.
                    latitudes = latitudes.OrderBy(x => x).ToList();

                    // Builds the horizontal grid from cell-centre coordinates. The bathymetry grid
                    // and every data grid written below share this grid.
                    var landGrid = Grid.BuildFromCenterCoordinates(longitudes, latitudes, 4, null);

                    // Must run before the variable loop, which reads one grid per instant.
                    GetTimesFromNetcdfFile(netCdfReader, instants);

                    // A file with a single depth level, or none, is handled as 2D. With two or
                    // more levels, the layered path and the 3D writer setup are used.
                    var is2D = true;
                    var layersCount = depths.Count();
                    if (layersCount > 1)
                    {
                        is2D = false;
                    }

                    // "h" is read as one IUB-by-JUB slice, with i in the outer loop and j in the
                    // inner loop. Cells at or below the variable's _FillValue are masked out and
                    // set to -99, the grid's fill value.
                    netCdfReader.SelectArrayIterator("h");
                    var bathymetryGridData = new GridData(landGrid) { FillValue = -99 };
                    // The fill value is a threshold, not an exact match: any value at or below it
                    // counts as missing.
                    var bathymetryFillValue = (double)netCdfReader.GetAttribute("h", "_FillValue");
                    for (var i = 0; i < bathymetryGridData.Grid.IUB; i++)
                    {
                        for (var j = 0; j < bathymetryGridData.Grid.JUB; j++)
                        {
                            bathymetryGridData.Values[i, j] = netCdfReader.GetNextValue();
                            if (bathymetryGridData.Values[i, j] <= bathymetryFillValue)
                            {
                                bathymetryGridData.Mapping[i, j] = false;
                                bathymetryGridData.Values[i, j] = bathymetryGridData.FillValue;
                            }
                            else
                            {
                                bathymetryGridData.Mapping[i, j] = true;
                            }
                        }
                    }

                    // Layered files also need a 3D mask and layer-face depths before the writer
                    // can be started.
                    if (!is2D)
                    {
                        GridData3D bathymetryGridData3D = null;
                        var bathymetry3DVariable = string.Empty;
                        // The 3D mask comes from the first variable whose rank is greater than 3,
                        // for example time, depth, latitude, longitude. Only its first layersCount
                        // by IUB by JUB values are read, which is the first time step in that
                        // layout.
                        foreach (var variable in netCdfReader.GetVariableNames())
                        {
                            if (netCdfReader.GetVariableShape(variable).Length > 3)
                            {
                                bathymetry3DVariable = variable;
                                break;
                            }
                        }

                        netCdfReader.SelectArrayIterator(bathymetry3DVariable);
                        var grid3D = new GridData3D(landGrid, layersCount) { FillValue = -9.9e+15 };
                        bathymetryFillValue = (double)netCdfReader.GetAttribute(bathymetry3DVariable, "_FillValue");
                        for (var k = 0; k < layersCount; k++)
                        {
                            for (var i = 0; i < grid3D.Grid.IUB; i++)
                            {
                                for (var j = 0; j < grid3D.Grid.JUB; j++)
                                {
                                    // Depth levels are stored with the index reversed. With
                                    // layersCount 3, file level 0 goes to index 2 and file level 2
                                    // goes to index 0, so index layersCount - 1 holds the first
                                    // depth level in the file.
                                    var kMapped = layersCount - 1 - k;
                                    grid3D.Values[i, j, kMapped] = netCdfReader.GetNextValue();
                                    if (grid3D.Values[i, j, kMapped] <= bathymetryFillValue)
                                    {
                                        grid3D.Mapping[i, j, kMapped] = false;
                                        // Masked layer cells get -99 here, not the 3D grid's own
                                        // FillValue.
                                        grid3D.Values[i, j, kMapped] = -99;
                                    }
                                    else
                                    {
                                        grid3D.Mapping[i, j, kMapped] = true;
                                    }
                                }
                            }
                        }

                        // bathymetry by layer
                        var bathymetriesByLayer = new double[layersCount + 1];
                        // Fills faces 1 to layersCount with the depths in reverse order, so face
                        // layersCount holds depths[0]. Example: with depths 0, 5, 10, faces 1, 2
                        // and 3 get 10, 5 and 0.
                        for (var k = layersCount; k > 0; k--)
                        {
                            bathymetriesByLayer[k] = depths[layersCount - k];
                        }
                        // Face 0 extends below the last level by the last spacing. With depths 0,
                        // 5, 10 it is 10 + (10 - 5) = 15, giving faces 15, 10, 5, 0. This needs at
                        // least two levels, which the layered branch guarantees.
                        bathymetriesByLayer[0] = depths[layersCount - 1] + (depths[layersCount - 1] - depths[layersCount - 2]);

                        // Holds one face more than there are layers, so layer k lies between faces
                        // k and k + 1.
                        bathymetryGridData3D = new GridData3D(landGrid, layersCount + 1);

                        var fillValue = -9.9e+15;
                        for (var j = 0; j < bathymetryGridData3D.Grid.JUB; j++)
                        {
                            for (var i = 0; i < bathymetryGridData3D.Grid.IUB; i++)
                            {
                                // A column is filled only if its top layer, the first depth level
                                // in the file, is valid. Its top face then gets the surface depth,
                                // and each lower face takes its layer depth or the fill value,
                                // depending on that layer's mask. For masked columns only the top
                                // face is set to the fill value; their lower faces are not
                                // assigned here.
                                if (grid3D.Mapping[i, j, layersCount - 1])
                                {
                                    bathymetryGridData3D.Values[i, j, layersCount] = bathymetriesByLayer[layersCount];
                                    for (var k = layersCount; k > 0; k--)
                                    {
                                        if (grid3D.Mapping[i, j, k - 1])
                                        {
                                            bathymetryGridData3D.Values[i, j, k - 1] = bathymetriesByLayer[k - 1];
                                        }
                                        else
                                        {
                                            bathymetryGridData3D.Values[i, j, k - 1] = fillValue;
                                        }
                                    }
                                }
                                else
                                {
                                    bathymetryGridData3D.Values[i, j, layersCount] = fillValue;
                                }
                            }
                        }

                        // Wrapped in a one-item list, the form StartGridBasedHDFFile takes for
                        // layer-face depths.
                        var bathymetriesByLayer3D = new List<GridData3D>(new[] { bathymetryGridData3D });

                        // The number of time steps is passed to the writer as fixedKGridDim.
                        int? fixedKGridDim = instants.Count();

                        // Starts the output with the 3D mask grid, the 2D bathymetry and the
                        // layer-face depths.
                        writer = StartGridBasedHDFFile(outputFile, grid3D, bathymetryGridData, bathymetriesByLayer3D, fixedKGridDim);
                    }
                    else
                    {
                        // The same bathymetry grid is passed for both grid arguments.
                        writer = StartGridBasedHDFFile(outputFile, bathymetryGridData, bathymetryGridData);
                    }

                    // Velocity grids are kept in time order, so U and V of the same step share an
                    // index in the modulus pass below.
                    IList<GridData> u2ds = new List<GridData>();
                    IList<GridData> v2ds = new List<GridData>();
                    IList<GridData3D> u3ds = new List<GridData3D>();
                    IList<GridData3D> v3ds = new List<GridData3D>();

                    // Variables are visited in file order. The dictionary only filters them and
                    // supplies the parameter whose name is used below.
                    foreach (var variable in netCdfReader.GetVariableNames())
                    {
                        if (!variablesToProcess.TryGetValue(variable, out Parameter parameter))
                        {
                            continue;
                        }

                        netCdfReader.SelectArrayIterator(variable);
                        _ = (string)netCdfReader.GetAttribute(variable, "units");
                        // Each variable's own _FillValue decides which cells are masked. Masked
                        // cells become -99.
                        var fillValue = (double)netCdfReader.GetAttribute(variable, "_FillValue");

                        // In a layered file, rank-3 variables (time, latitude, longitude) are read
                        // as 2D grids and all others as layered grids. In a 2D file, every
                        // variable is read as 2D.
                        var use2DVariable = is2D ? true : netCdfReader.GetVariableShape(variable).Length == 3;
                        var dbName = parameter.Name;
                        var timeStep = 1;
                        // The iterator is not reselected per instant. Each pass therefore consumes
                        // the next IUB by JUB values (or layersCount by IUB by JUB values), so
                        // time steps come out in file order, numbered from 1.
                        foreach (var instant in instants)
                        {
                            if (use2DVariable)
                            {
                                var grid = new GridData(landGrid)
                                {
                                    FillValue = -99,
                                    Instant = instant
                                };

                                for (var i = 0; i < grid.Grid.IUB; i++)
                                {
                                    for (var j = 0; j < grid.Grid.JUB; j++)
                                    {
                                        grid.Values[i, j] = netCdfReader.GetNextValue();

                                        if (grid.Values[i, j] <= fillValue)
                                        {
                                            grid.Mapping[i, j] = false;
                                            grid.Values[i, j] = grid.FillValue;
                                        }
                                        else
                                        {
                                            grid.Mapping[i, j] = true;
                                        }
                                    }
                                }

                                // The parameter is fetched again by name through ParameterManager;
                                // the Parameter object from the dictionary is not written.
                                AddGridDataToGridBaseHDFFile(writer, grid, ParameterManager.Instance.GetByName(dbName), timeStep);

                                // Names are compared exactly. parameter.Name, not the file's
                                // variable name, decides whether a grid counts as a velocity
                                // component.
                                if (dbName == "velocity U")
                                {
                                    u2ds.Add(grid);
                                }

                                if (dbName == "velocity V")
                                {
                                    v2ds.Add(grid);
                                }
                            }
                            else
                            {
                                GridData3D grid = new GridData3D(landGrid, layersCount)
                                {
                                    FillValue = -99,
                                    Instant = instant
                                };
                                for (var k = 0; k < layersCount; k++)
                                {
                                    for (var i = 0; i < grid.Grid.IUB; i++)
                                    {
                                        for (var j = 0; j < grid.Grid.JUB; j++)
                                        {
                                            // Uses the same level reversal as the 3D mask: file
                                            // level 0 lands at index layersCount - 1.
                                            var kMapped = layersCount - 1 - k;
                                            grid.Values[i, j, kMapped] = netCdfReader.GetNextValue();

                                            if (grid.Values[i, j, kMapped] <= fillValue)
                                            {
                                                grid.Mapping[i, j, kMapped] = false;
                                                grid.Values[i, j, kMapped] = grid.FillValue;
                                            }
                                            else
                                            {
                                                grid.Mapping[i, j, kMapped] = true;
                                            }
                                        }
                                    }
                                }

                                // Each step's layered grid is written with the same 1-based step
                                // number as in the 2D branch.
                                AddGridData3DToGridBaseHDFFile(writer, grid, ParameterManager.Instance.GetByName(dbName), timeStep);

                                if (dbName == "velocity U")
                                {
                                    u3ds.Add(grid);
                                }

                                if (dbName == "velocity V")
                                {
                                    v3ds.Add(grid);
                                }
                            }

                            timeStep++;
                        }
                    }

                    // The modulus is computed only for the file's own layout. In a layered file,
                    // 2D velocity grids collected in u2ds are not combined.
                    if (is2D)
                    {
                        // calculate velocity modulus
                        for (var g = 0; g < u2ds.Count; g++)
                        {
                            // The modulus grid takes U's grid, instant and mask. V is paired with
                            // U by index, so both lists need the same length and order; otherwise
                            // the indexing throws and the message ends up in errorCode.
                            var vel2D = new GridData(u2ds[g].Grid)
                            {
                                Instant = u2ds[g].Instant,
                                Mapping = u2ds[g].Mapping,
                            };

                            for (var i = 0; i < vel2D.Grid.IUB; i++)
                            {
                                for (var j = 0; j < vel2D.Grid.JUB; j++)
                                {
                                    if (vel2D.Mapping[i, j])
                                    {
                                        // Example: U = 3 and V = 4 give sqrt(9 + 16) = 5. Cells
                                        // masked in U are skipped and keep their initial value.
                                        vel2D.Values[i, j] = Math.Sqrt((u2ds[g].Values[i, j] * u2ds[g].Values[i, j]) + (v2ds[g].Values[i, j] * v2ds[g].Values[i, j]));
                                    }
                                }
                            }

                            // Written as time step g + 1, matching the 1-based steps used for U
                            // and V.
                            AddGridDataToGridBaseHDFFile(writer, vel2D, ParameterManager.Instance.GetByName("velocity modulus"), g + 1);
                        }
                    }
                    else
                    {
                        // calculate velocity modulus
                        for (var g = 0; g < u3ds.Count; g++)
                        {
                            // Takes U's layer count and mask. Layers and steps are paired with
                            // v3ds by index, as in the 2D case.
                            var vel3D = new GridData3D(u3ds[g].Grid, u3ds[g].KUB)
                            {
                                Instant = u3ds[g].Instant,
                                Mapping = u3ds[g].Mapping,
                            };

                            for (var i = 0; i < vel3D.Grid.IUB; i++)
                            {
                                for (var j = 0; j < vel3D.Grid.JUB; j++)
                                {
                                    for (var k = 0; k < vel3D.KUB; k++)
                                    {
                                        if (vel3D.Mapping[i, j, k])
                                        {
                                            vel3D.Values[i, j, k] = Math.Sqrt((u3ds[g].Values[i, j, k] * u3ds[g].Values[i, j, k]) + (v3ds[g].Values[i, j, k] * v3ds[g].Values[i, j, k]));
                                        }
                                    }
                                }
                            }

                            AddGridData3DToGridBaseHDFFile(writer, vel3D, ParameterManager.Instance.GetByName("velocity modulus"), g + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept and the exception is not rethrown, so callers must
                // check errorCode.
                errorCode = ex.Message;
            }
            finally
            {
                // The writer is still null if the failure happened before StartGridBasedHDFFile.
                if (writer != null)
                {
                    CloseWriter(writer);
                }
            }
        }

        /// <summary>
        /// Appends one DateTime per value of the time axis, which is read from time_counter or, if
        /// that vector is empty, from time. The units must read "&lt;unit&gt; since YYYY-MM-DD",
        /// optionally followed by "HH:MM:SS". The unit must be hours, day, days or a word
        /// containing "second"; any other unit throws "Invalid Time Units". A clock time with fewer
        /// than three parts fails while parsing. Exceptions are not caught here.
        /// </summary>
        private static void GetTimesFromNetcdfFile(NetCDFReader netCdfReader, IList<DateTime> instants)
        {
            var timeVars = netCdfReader.GetVariableVector("time_counter");
            if (timeVars.Count == 0)
            {
                timeVars = netCdfReader.GetVariableVector("time");
            }

            // The units attribute is looked up on time_counter first. A null or non-string result
            // falls back to time, whichever vector was chosen above.
            var timeAtt = netCdfReader.GetAttribute("time_counter", "units") as string;
            if (timeAtt == null)
            {
                timeAtt = netCdfReader.GetAttribute("time", "units") as string;
            }

            // has the following structure:  'hours since 2015-08-27 00:00:00'
            var timeAttSplitted = timeAtt.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Token 2 is the date after the unit and "since". It is split on '-' into year, month
            // and day.
            var timeRef = timeAttSplitted[2].Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime date;
            // A fourth token, if present, is the clock time, split on ':' into hours, minutes and
            // seconds.
            if (timeAttSplitted.Count() > 3)
            {
                var time = timeAttSplitted[3].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                date = new DateTime(Convert.ToInt32(timeRef[0]), Convert.ToInt32(timeRef[1]), Convert.ToInt32(timeRef[2]), Convert.ToInt32(time[0]), Convert.ToInt32(time[1]), Convert.ToInt32(time[2]));
            }
            else
            {
                date = new DateTime(Convert.ToInt32(timeRef[0]), Convert.ToInt32(timeRef[1]), Convert.ToInt32(timeRef[2]));
            }

            // Unit matching ignores case. Example: "days since 2000-01-01" with a value of 1.5
            // gives 2000-01-02 12:00.
            if (timeAttSplitted[0].ToLower() == "hours")
            {
                foreach (var timeValue in timeVars)
                {
                    instants.Add(date.AddHours(timeValue));
                }
            }
            else if (timeAttSplitted[0].ToLower() == "days" || timeAttSplitted[0].ToLower() == "day")
            {
                foreach (var timeValue in timeVars)
                {
                    instants.Add(date.AddDays(timeValue));
                }
            }
            else if (timeAttSplitted[0].ToLower().Contains("second"))
            {
                foreach (var timeValue in timeVars)
                {
                    instants.Add(date.AddSeconds(timeValue));
                }
            }
            else
            {
                throw new Exception("Invalid Time Units");
            }
        }

        /// <summary>
        /// Merges several input files into one HDF5 file. The grid and the mask come from
        /// inputFiles[0]. Each file, including the first, then contributes one grid per variable,
        /// stamped with the first instant of its time axis and written at a step number equal to
        /// its position in inputFiles plus one. Errors are reported through errorCode, as in the
        /// ROMS converter.
        /// </summary>
        public static void ConvertPuertosDelEstadoToHDF5(IList<string> inputFiles, string outputFile, out string errorCode)
        {
            HDFWriter writer = null;
            errorCode = string.Empty;

            try
            {
                Grid grid = null;
                // The shape and grid from the first file are reused for every later file, so all
                // files must share that layout.
                int[] puertosShape = null;

                using (var netCdfReaderPue = new NetCDFReader(inputFiles[0]))
                {
                    // The rank of longitude selects the grid type: 1 for separate axes, 2 for full
                    // coordinate arrays. For any other rank, grid stays null.
                    puertosShape = netCdfReaderPue.GetVariableShape("longitude");
                    var longitudes = netCdfReaderPue.GetVariableVector("longitude");
                    var latitudes = netCdfReaderPue.GetVariableVector("latitude");

                    if (puertosShape.Length == 1)
                    {
                        longitudes = longitudes.OrderBy(x => x).ToList();
                        latitudes = latitudes.OrderBy(x => x).ToList();

                        grid = Grid.BuildFromCenterCoordinates(longitudes, latitudes, 4, null);
                    }
                    else if (puertosShape.Length == 2)
                    {
                        // Flattened coordinates are unpacked row by row with the row order
                        // reversed: with 3 rows, file row 0 goes to row 2. The data loops below
                        // apply the same reversal, keeping values aligned with their coordinates.
                        double[,] lons = new double[puertosShape[0], puertosShape[1]];
                        double[,] lats = new double[puertosShape[0], puertosShape[1]];
                        int k = 0;
                        for (var i = 0; i < puertosShape[0]; i++)
                        {
                            for (int j = 0; j < puertosShape[1]; j++)
                            {
                                lons[puertosShape[0] - i - 1, j] = longitudes[k];
                                lats[puertosShape[0] - i - 1, j] = latitudes[k];
                                k++;
                            }
                        }

                        grid = Grid.BuildVariableGrid(lons, lats, 4);
                    }

                    // The mask is read from the first variable in the file, but its fill value
                    // always comes from VHM0. Single throws if VHM0 is absent.
                    netCdfReaderPue.SelectArrayIterator(netCdfReaderPue.GetVariableNames()[0]);

                    var landGridDataPuertos = new GridData(grid)
                    {
                        FillValue = -9.9e+15
                    };

                    var puertosFillValue = (double)netCdfReaderPue.GetAttribute(netCdfReaderPue.GetVariableNames().Single(x => x == "VHM0"), "_FillValue");
                    if (puertosShape.Length == 1)
                    {
                        for (var i = 0; i < landGridDataPuertos.Grid.IUB; i++)
                        {
                            for (var j = 0; j < landGridDataPuertos.Grid.JUB; j++)
                            {
                                landGridDataPuertos.Values[i, j] = netCdfReaderPue.GetNextValue();
                                // Cells at or below half the fill value are masked out. Their
                                // values are kept as read, unlike in the data grids below.
                                if (landGridDataPuertos.Values[i, j] <= puertosFillValue / 2)
                                {
                                    landGridDataPuertos.Mapping[i, j] = false;
                                }
                                else
                                {
                                    landGridDataPuertos.Mapping[i, j] = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (var i = 0; i < landGridDataPuertos.Grid.IUB; i++)
                        {
                            for (var j = 0; j < landGridDataPuertos.Grid.JUB; j++)
                            {
                                // Uses a reversed row index, matching the coordinate unpacking
                                // above.
                                landGridDataPuertos.Values[landGridDataPuertos.Grid.IUB - i - 1, j] = netCdfReaderPue.GetNextValue();
                                if (landGridDataPuertos.Values[landGridDataPuertos.Grid.IUB - i - 1, j] <= puertosFillValue / 2)
                                {
                                    landGridDataPuertos.Mapping[landGridDataPuertos.Grid.IUB - i - 1, j] = false;
                                }
                                else
                                {
                                    landGridDataPuertos.Mapping[landGridDataPuertos.Grid.IUB - i - 1, j] = true;
                                }
                            }
                        }
                    }

                    // The mask grid is passed for both grid arguments.
                    writer = StartGridBasedHDFFile(outputFile, landGridDataPuertos, landGridDataPuertos);
                }

                // Counts one step per input file, so the files must be supplied in time order.
                var timeStep = 1;
                foreach (var inputFile in inputFiles)
                {
                    using (var netCdfReader = new NetCDFReader(inputFile))
                    {
                        IList<DateTime> instants = new List<DateTime>();
                        // Only instants[0] is used; any further times in a file are not read.
                        GetTimesFromNetcdfFile(netCdfReader, instants);

                        foreach (var variable in netCdfReader.GetVariableNames())
                        {
                            // Every variable except the two coordinates is read as a data grid and
                            // must carry scale_factor, standard_name and _FillValue.
                            if (variable == "longitude" || variable == "latitude")
                            {
                                continue;
                            }
                            else
                            {
                                netCdfReader.SelectArrayIterator(variable);
                                var scale = (double)netCdfReader.GetAttribute(variable, "scale_factor");
                                var stdName = (string)netCdfReader.GetAttribute(variable, "standard_name");
                                var fillValue = (double)netCdfReader.GetAttribute(variable, "_FillValue");

                                // Known CF standard names are renamed to the parameter names used
                                // with ParameterManager. Other names are passed on unchanged.
                                if (stdName == "sea_surface_primary_swell_significant_wave_height")
                                {
                                    stdName = "significant wave height";
                                }
                                else if (stdName == "sea_surface_wave_mean_period_spectral_second_frequency_moment")
                                {
                                    stdName = "mean wave period";
                                }
                                else if (stdName == "sea_surface_wave_from_mean_direction")
                                {
                                    stdName = "mean wave direction";
                                }

                                // A new grid is created for each variable of each file and stamped
                                // with that file's first time.
                                var gridData = new GridData(grid);
                                gridData.FillValue = -9.9e+15;
                                gridData.Instant = instants[0];

                                if (puertosShape.Length == 1)
                                {
                                    for (var i = 0; i < gridData.Grid.IUB; i++)
                                    {
                                        for (var j = 0; j < gridData.Grid.JUB; j++)
                                        {
                                            gridData.Values[i, j] = netCdfReader.GetNextValue();

                                            // The fill test uses the raw packed value. Only kept
                                            // cells are multiplied by scale_factor; for example,
                                            // 250 with a scale of 0.01 becomes 2.5.
                                            if (gridData.Values[i, j] <= fillValue)
                                            {
                                                gridData.Mapping[i, j] = false;
                                                gridData.Values[i, j] = gridData.FillValue;
                                            }
                                            else
                                            {
                                                gridData.Mapping[i, j] = true;
                                                gridData.Values[i, j] = gridData.Values[i, j] * scale;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    for (var i = 0; i < gridData.Grid.IUB; i++)
                                    {
                                        for (var j = 0; j < gridData.Grid.JUB; j++)
                                        {
                                            gridData.Values[gridData.Grid.IUB - i - 1, j] = netCdfReader.GetNextValue();

                                            if (gridData.Values[gridData.Grid.IUB - i - 1, j] <= fillValue)
                                            {
                                                gridData.Mapping[gridData.Grid.IUB - i - 1, j] = false;
                                                gridData.Values[gridData.Grid.IUB - i - 1, j] = gridData.FillValue;
                                            }
                                            else
                                            {
                                                gridData.Mapping[gridData.Grid.IUB - i - 1, j] = true;
                                                gridData.Values[gridData.Grid.IUB - i - 1, j] = gridData.Values[gridData.Grid.IUB - i - 1, j] * scale;
                                            }
                                        }
                                    }
                                }

                                // Only one IUB by JUB grid is read per variable, the first slice
                                // in storage order.
                                AddGridDataToGridBaseHDFFile(writer, gridData, ParameterManager.Instance.GetByName(stdName), timeStep);
                            }
                        }
                    }

                    // Incremented per file, not per variable, so all variables of one file share a
                    // step.
                    timeStep++;
                }
            }
            catch (Exception ex)
            {
                errorCode = ex.Message;
            }
            finally
            {
                if (writer != null)
                {
                    CloseWriter(writer);
                }
            }
        }

        /// <summary>
        /// Converts Meteo Galiza file to an optimized HDF5 format.
        /// </summary>
        /// <param name="inputFile">Input NetCDF file path.</param>
        /// <param name="outputFile">Output HDF5 file path.</param>
        /// <param name="variablesToProcess">Variables to process.</param>
        /// <param name="progressIndicator">Progress indicator.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public static void ConvertMeteoGalizaToHDF5WRF(
            string inputFile,
            string outputFile,
            IDictionary<string, Parameter> variablesToProcess,
            IProgress<Tuple<int, string>> progressIndicator,
            CancellationToken cancellationToken,
            bool filterNegativeRain = false)
        {
            // Unlike the two converters above, this method has no try/catch, so exceptions
            // propagate to the caller. Every key of variablesToProcess must name a variable in the
            // file, and its Parameter value is written directly. It reads lon and lat as 2D
            // coordinate arrays, builds a mask from topo and writes one grid per key and time
            // step.
            IList<DateTime> instants = new List<DateTime>();
            Grid grid = null;

            using (var netCdfReader = new NetCDFReader(inputFile))
            {
                // lon and lat are 2D. Their flattened values are unpacked row by row without row
                // reversal, unlike the rank-2 path of the converter above.
                var lonShape = netCdfReader.GetVariableShape("lon");
                var longitudes = netCdfReader.GetVariableVector("lon");
                var latitudes = netCdfReader.GetVariableVector("lat");

                double[,] lons = new double[lonShape[0], lonShape[1]];
                double[,] lats = new double[lonShape[0], lonShape[1]];
                int k = 0;
                for (var i = 0; i < lonShape[0]; i++)
                {
                    for (int j = 0; j < lonShape[1]; j++)
                    {
                        lons[i, j] = longitudes[k];
                        lats[i, j] = latitudes[k];
                        k++;
                    }
                }

                // Builds a variable grid from the full coordinate arrays.
                grid = Grid.BuildVariableGrid(lons, lats, 4);

                GetTimesFromNetcdfFile(netCdfReader, instants);

                var landVariable = "topo";
                // A fixed fill value is used for the mask and for every data variable; no
                // _FillValue attribute is read.
                var landFillValue = -9.9e+15;
                netCdfReader.SelectArrayIterator(landVariable);
                var landGridData = new GridData(grid) { FillValue = -99 };
                for (var i = 0; i < landGridData.Grid.IUB; i++)
                {
                    for (var j = 0; j < landGridData.Grid.JUB; j++)
                    {
                        landGridData.Values[i, j] = netCdfReader.GetNextValue();
                        // topo cells at or below half of -9.9e+15 are masked out, and their values
                        // are kept as read.
                        if (landGridData.Values[i, j] <= landFillValue / 2)
                        {
                            landGridData.Mapping[i, j] = false;
                        }
                        else
                        {
                            landGridData.Mapping[i, j] = true;
                        }
                    }
                }

                // The writer is started only after the mask is built, and all data grids are
                // appended to it.
                var writer = StartGridBasedHDFFile(outputFile, landGridData, landGridData);
                foreach (var variable in variablesToProcess.Keys)
                {
                    netCdfReader.SelectArrayIterator(variable);

                    // Subtracts 273.15 from temp and sst, the kelvin-to-Celsius offset, so 300
                    // becomes 26.85. The offset is added before the fill test, and a raw value
                    // near -9.9e+15 stays below the threshold after the shift.
                    double offset = variable == "temp" || variable == "sst" ? -273.15 : 0;

                    bool filter = false;
                    // Negative values are clamped only when filterNegativeRain is set and the
                    // variable is named prec.
                    if (filterNegativeRain && variable == "prec")
                    {
                        filter = true;
                    }

                    var timeStep = 1;
                    foreach (var instant in instants)
                    {
                        var gridData = new GridData(grid) { Instant = instant };

                        // Cancellation is checked once per time step, before reading. The writer
                        // is then closed and the method returns, leaving the steps already written
                        // in the file.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            CloseWriter(writer);
                            return;
                        }

                        for (var i = 0; i < gridData.Grid.IUB; i++)
                        {
                            for (var j = 0; j < gridData.Grid.JUB; j++)
                            {
                                gridData.Values[i, j] = netCdfReader.GetNextValue() + offset;

                                // Masked cells get the fixed fill value. This grid's FillValue
                                // property is not set.
                                if (gridData.Values[i, j] <= landFillValue)
                                {
                                    gridData.Mapping[i, j] = false;
                                    gridData.Values[i, j] = landFillValue;
                                }
                                else
                                {
                                    gridData.Mapping[i, j] = true;

                                    if (filter)
                                    {
                                        // Example: -0.2 becomes 0. Masked cells are never clamped.
                                        gridData.Values[i, j] = Math.Max(gridData.Values[i, j], 0);
                                    }
                                }
                            }
                        }

                        // The Parameter comes straight from the dictionary value, not from
                        // ParameterManager.
                        AddGridDataToGridBaseHDFFile(writer, gridData, variablesToProcess[variable], timeStep);

                        timeStep++;
                    }
                }

                // Reached only when every variable completed without cancellation.
                CloseWriter(writer);
            }
        }

        /// <summary>
        /// Converts Meteo Galiza file to an optimized HDF5 format.
        /// </summary>
        /// <param name="inputFile">Input NetCDF file path.</param>
        /// <param name="outputFile">Output HDF5 file path.</param>
        /// <param name="variablesToProcess">Variables to process.</param>
        /// <param name="progressIndicator">Progress indicator.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public static void ConvertMeteoGalizaToHDF5WW3(
            string inputFile,
            string outputFile,
            IDictionary<string, Parameter> variablesToProcess,
            IProgress<Tuple<int, string>> progressIndicator,
            CancellationToken cancellationToken)
        {
            // Reads a file on a regular grid with 1D lon and lat axes, builds a mask from hs, and
            // writes one grid per requested variable and time step. As in the method above,
            // exceptions propagate to the caller and cancellation closes the writer early.
            IList<DateTime> instants = new List<DateTime>();
            Grid grid = null;

            using (var netCdfReader = new NetCDFReader(inputFile))
            {
                var longitudes = netCdfReader.GetVariableVector("lon");
                var latitudes = netCdfReader.GetVariableVector("lat");
                // Both axes are sorted ascending. No longitude wrap is applied, unlike the ROMS
                // path.
                var sortedLongitudes = longitudes.OrderBy(x => x).ToList();
                latitudes = latitudes.OrderBy(x => x).ToList();

                grid = Grid.BuildFromCenterCoordinates(sortedLongitudes, latitudes, 4, null);

                GetTimesFromNetcdfFile(netCdfReader, instants);

                var landVariable = "hs";
                // The mask uses hs's own _FillValue with the half-value threshold.
                var fillValue = (double)netCdfReader.GetAttribute(landVariable, "_FillValue");
                netCdfReader.SelectArrayIterator(landVariable);
                var landGridData = new GridData(grid) { FillValue = -99 };
                for (var i = 0; i < landGridData.Grid.IUB; i++)
                {
                    for (var j = 0; j < landGridData.Grid.JUB; j++)
                    {
                        landGridData.Values[i, j] = netCdfReader.GetNextValue();
                        if (landGridData.Values[i, j] <= fillValue / 2)
                        {
                            landGridData.Mapping[i, j] = false;
                        }
                        else
                        {
                            landGridData.Mapping[i, j] = true;
                        }
                    }
                }

                // The mask grid is passed for both grid arguments.
                var writer = StartGridBasedHDFFile(outputFile, landGridData, landGridData);
                foreach (var variable in variablesToProcess.Keys)
                {
                    netCdfReader.SelectArrayIterator(variable);
                    // The fill value is reread for each variable, and masked cells get that value
                    // itself, not -99.
                    fillValue = (double)netCdfReader.GetAttribute(variable, "_FillValue");

                    var timeStep = 1;

                    // Each instant consumes the next IUB by JUB values of the selected variable.
                    foreach (var instant in instants)
                    {
                        var gridData = new GridData(grid) { Instant = instant };

                        if (cancellationToken.IsCancellationRequested)
                        {
                            CloseWriter(writer);
                            return;
                        }

                        for (var i = 0; i < gridData.Grid.IUB; i++)
                        {
                            for (var j = 0; j < gridData.Grid.JUB; j++)
                            {
                                gridData.Values[i, j] = netCdfReader.GetNextValue();
                                if (gridData.Values[i, j] <= fillValue)
                                {
                                    gridData.Mapping[i, j] = false;
                                    gridData.Values[i, j] = fillValue;
                                }
                                else
                                {
                                    gridData.Mapping[i, j] = true;
                                }
                            }
                        }

                        AddGridDataToGridBaseHDFFile(writer, gridData, variablesToProcess[variable], timeStep);

                        timeStep++;
                    }
                }

                // Reached only when every variable completed without cancellation.
                CloseWriter(writer);
            }
        }
    }
}

/*
 * Converts NetCDF ocean-model output into a grid-based HDF5 file, using the HDFWriter helpers of
 * this partial class. ConvertMyOceanToHDF5 combines one variable from each of several files. It
 * takes the grid, time axis and land mask from the first file and requires every later file to
 * have the same grid size and time values. ConvertCmemsToHDF5 reads every variable of a single
 * file and treats it as a 2D or a layered 3D model depending on how many depth values there are.
 * It writes a mask (and, for 3D, layer face depths) when the output is opened, then each variable
 * per instant, then a velocity modulus from any collected U and V fields. Both methods read values
 * in sequence from the reader's selected array iterator, report failure through errorCode instead
 * of throwing, and close the writer in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using CalviNor.Utils.NetCDF;

namespace CalviNor.Shared.Business
{
    public static partial class HDFFileHandler
    {
        #region Public Methods

        /// <summary>
        /// Keys of fileParameterMapping are variable names and values are NetCDF paths, so each
        /// file supplies one variable. errorCode is empty on success and holds the exception
        /// message on failure. A cancellation returns early with errorCode still empty, after the
        /// finally block has closed what was written. progress receives a percentage and the
        /// instant's date as yy-MM-dd.
        /// </summary>
        public static void ConvertMyOceanToHDF5(IDictionary<string, string> fileParameterMapping, string outputFile, IProgress<Tuple<int, string>> progress, System.Threading.CancellationToken cts, ref string errorCode)
        {
            // The raw time axis of the first file, kept as the reference that each later file's
            // time vector must match.
            IList<double> valuesTime = null;
            // Built once from the first file's time units, then used as the instant loop for every
            // file, so all variables are written for the same instants.
            IList<DateTime> dateTimeValues = new List<DateTime>();
            // we assume that for the given application the grid is constant for all files
            Grid grid = null;
            // Holds only the first IUB×JUB values of the first file's variable; its Mapping is the
            // wet/dry mask reused when filling missing values in every later field.
            GridData3D data = null;
            HDFWriter writer = null;
            // Cleared first so that an empty string after the call means success.
            errorCode = string.Empty;
            try
            {
                /* 
                 * In order to ensure that spatial coincindence between layers, the grid is only read from the
                 * first file and passed to the following ones. It is assumed that all layer files are defined
                 * in the same grid.
                 */
                var total = fileParameterMapping.Count;
                // Counts instants written across all files; it is a double so that it / total
                // below is not integer division.
                double it = 0.0;
                foreach (KeyValuePair<string, string> fileNames in fileParameterMapping)
                {
                    // The using block disposes each reader before the next file is opened.
                    using (NetCDFReader reader = new NetCDFReader(fileNames.Value))
                    {
                        //get the longitude centers
                        IList<double> longValues = reader.GetVariableVector("longitude");
                        //get the latitude centers
                        IList<double> latValues = reader.GetVariableVector("latitude");
                        //if not exsting get the longitude centers
                        if (longValues.Count == 0)
                            longValues = reader.GetVariableVector("lon");
                        //if not exsting get the latitude centers
                        if (latValues.Count == 0)
                            latValues = reader.GetVariableVector("lat");
                        // Only the coordinate vectors are sorted; the data values read later keep
                        // the order in which the file stores them.
                        longValues = longValues.OrderBy(x => x).ToList();
                        latValues = latValues.OrderBy(x => x).ToList();
                        Grid tempGrid = Grid.BuildFromCenterCoordinates(longValues, latValues, 4, null);
                        //get the time values
                        IList<double> tempValuesTime = reader.GetVariableVector("time_counter");
                        // time_counter is tried first and time is the fallback, the same order
                        // used for the units attribute below.
                        if (tempValuesTime.Count == 0)
                            tempValuesTime = reader.GetVariableVector("time");
                        //first iteration
                        if (grid == null)
                        {
                            // The first file fixes the reference grid and time axis for all later
                            // files.
                            grid = tempGrid;
                            valuesTime = tempValuesTime;
                            //construct the grid object
                            data = new GridData3D(grid, 1);

                            // This pass reads only the first IUB×JUB values of the variable to
                            // build the mask; the variable is selected again before its time steps
                            // are written.
                            reader.SelectArrayIterator(fileNames.Key);
                            // Unboxing with (double) needs the attribute to be stored as a double;
                            // a missing attribute or a float value throws, and the catch turns
                            // that into errorCode.
                            double fillValue = (double)reader.GetAttribute(fileNames.Key, "_FillValue");

                            //init mapping
                            for (int i = 0; i < data.Grid.IUB; i++)
                            {
                                for (int j = 0; j < data.Grid.JUB; j++)
                                {
                                    data.Values[i, j, 0] = reader.GetNextValue();
                                    // Values at or below the fill value count as dry. With fill
                                    // -32767, the values -32767 and -40000 are dry and 12.3 is
                                    // wet.
                                    if (data.Values[i, j, 0] <= fillValue)
                                        data.Mapping[i, j, 0] = false;
                                    else
                                        data.Mapping[i, j, 0] = true;
                                }
                            }

                            //open writer
                            writer = StartGridBasedHDFFile(outputFile, data);
                            //parse time units
                            string timeUnit = reader.GetAttribute("time_counter", "units") as string;
                            // If neither time variable has a units attribute, timeUnit stays null
                            // and Split throws, which ends up in errorCode.
                            if (timeUnit == null)
                                timeUnit = reader.GetAttribute("time", "units") as string;
                            // A CF-style unit such as "days since 1950-01-01 00:00:00" gives
                            // units[0] = "days" and units[2] = "1950-01-01", split into year,
                            // month and day. Any time of day after the date is not read, so the
                            // start is midnight of that date.
                            string[] units = timeUnit.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            string[] parts = units[2].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                            //start date
                            DateTime firstTime = new DateTime(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2]));
                            //generate date time values using time step
                            if (units[0].ToLower() == "hours")
                            {
                                // Hour offsets may be fractional: v = 36 gives firstTime plus one
                                // day and twelve hours.
                                foreach (double v in valuesTime)
                                    dateTimeValues.Add(firstTime.AddHours(v));
                            }
                            else if (units[0].ToLower() == "days")
                            {
                                // v = 1.5 days gives firstTime plus 36 hours.
                                foreach (double v in valuesTime)
                                    dateTimeValues.Add(firstTime.AddDays(v));
                            }
                            else if (units[0].ToLower() == "seconds")
                            {
                                // Any other unit word, compared in lower case, throws "Invalid
                                // Time Units".
                                foreach (double v in valuesTime)
                                    dateTimeValues.Add(firstTime.AddSeconds(v));
                            }
                            else
                                throw new Exception("Invalid Time Units");
                        }
                        else
                        {
                            //check that grid is the same
                            if (grid.IUB != tempGrid.IUB || grid.JUB != tempGrid.JUB)
                                throw new Exception("Inconsistent Model Grids");
                            //check for time list
                            if (tempValuesTime.Count != valuesTime.Count)
                                throw new Exception("Inconsistent Number of Time Values");
                            // Every time value must agree within 1e-10, so the files must share
                            // the same instants and not just the same count.
                            for (int i = 0; i < tempValuesTime.Count; i++)
                            {
                                if (Math.Abs(tempValuesTime[i] - valuesTime[i]) > 1e-10)
                                    throw new Exception("Inconsistent Time Values");
                            }
                        }

                        //read values
                        var varNames = reader.GetVariableNames();
                        // force2D chooses between writing a GridData and a single-layer GridData3D
                        // for the variable.
                        bool force2D = false;
                        foreach (string name in varNames)
                        {
                            // Only the variable whose name equals the mapping key is written. If
                            // no variable matches, that file contributes nothing and no error is
                            // raised.
                            if (fileNames.Key == name)
                            {
                                // All reads below come from GetNextValue in sequence, so loop
                                // order decides which cell and instant each value fills.
                                reader.SelectArrayIterator(name);
                                string paramName = fileNames.Key;
                                // Known variable names are renamed to the parameter names looked
                                // up in ParameterManager; any other name is looked up unchanged.
                                if (fileNames.Key == "u" || fileNames.Key == "uo")
                                {
                                    paramName = "velocity U";
                                    force2D = false;
                                }
                                else if (fileNames.Key == "v" || fileNames.Key == "vo")
                                {
                                    paramName = "velocity V";
                                    force2D = false;
                                }
                                else if (fileNames.Key == "ssh" || fileNames.Key == "zos")
                                {
                                    paramName = "water level";
                                    // Water level is the only known parameter that is always
                                    // written as 2D.
                                    force2D = true;
                                }
                                else if (fileNames.Key == "so")
                                {
                                    paramName = "salinity";
                                    force2D = false;
                                }
                                else if (fileNames.Key == "thetao")
                                {
                                    paramName = "temperature";
                                    force2D = false;
                                }
                                else if (reader.GetDimensionNames().Count == 3)
                                {
                                    // For unknown names the choice uses the file's dimension count
                                    // rather than the variable's: three dimensions (for example
                                    // time, lat, lon) gives 2D, and any other count leaves force2D
                                    // false.
                                    force2D = true;
                                }
                                //offset adjustment
                                object offsetObj = reader.GetAttribute(name, "add_offset");
                                // Defaults of offset 0 and scale 1 leave raw values unchanged when
                                // the attributes are absent.
                                double offset = 0;
                                if (offsetObj != null)
                                    offset = (double)offsetObj;
                                //scale adjustment
                                object scaleObj = reader.GetAttribute(name, "scale_factor");
                                double scale = 1;
                                if (scaleObj != null)
                                    scale = (double)scaleObj;
                                //get units
                                string unit = (string)reader.GetAttribute(name, "units");
                                //get fillvalue
                                double fillValue = (double)reader.GetAttribute(name, "_FillValue");
                                //correct offset according to units
                                double offsetCorrection = 0.0;
                                // Kelvin values become Celsius after scale and offset: raw 2900
                                // with scale 0.1 gives 290, then 16.85.
                                if (unit == "K" || unit == "kelvin")
                                    offsetCorrection = -273.15;
                                //for each time generate a gridata
                                int cnt = 0;
                                // iTime is the 1-based instant index passed to the writer and
                                // restarts at 1 for each variable.
                                int iTime = 1;
                                // total becomes files × instants. For 2 files with 3 instants,
                                // total is 6 and after it = 3 the report is 50.
                                total = fileParameterMapping.Count * dateTimeValues.Count;
                                foreach (DateTime dtt in dateTimeValues)
                                {
                                    // Progress is reported before an instant is written, so the
                                    // last report is below 100: with total 6 the final one is 5/6,
                                    // rounded to 83.
                                    progress.Report(new Tuple<int, string>(Convert.ToInt32((it / total) * 100), $"{dtt.ToString("yy-MM-dd")}"));

                                    // Fill in the data
                                    if (force2D)
                                    {
                                        GridData gd2D = new GridData(grid);
                                        gd2D.FillValue = -9.9E15;
                                        gd2D.Instant = dtt;
                                        // Cancellation is checked once per instant; the return
                                        // still runs the finally block, which closes the writer.
                                        if (cts.IsCancellationRequested)
                                            return;
                                        // i is the outer loop and j the inner one, matching the
                                        // sequential order in which GetNextValue delivers the
                                        // file's values.
                                        for (int i = 0; i < gd2D.Grid.IUB; i++)
                                        {
                                            for (int j = 0; j < gd2D.Grid.JUB; j++)
                                            {
                                                gd2D.Values[i, j] = reader.GetNextValue();
                                                // A missing value in a cell that is dry in the
                                                // first-file mask becomes the output fill -9.9E15.
                                                // In a wet cell it becomes 0. Other values get value
                                                // * scale + offset + offsetCorrection.
                                                if (gd2D.Values[i, j] <= fillValue)
                                                {
                                                    if (!data.Mapping[i, j, 0])
                                                        gd2D.Values[i, j] = -9.9E15;
                                                    else
                                                        gd2D.Values[i, j] = 0;
                                                }
                                                else
                                                    gd2D.Values[i, j] = (gd2D.Values[i, j] * scale) + offset + offsetCorrection;
                                                cnt++;
                                            }
                                        }
                                        // The parameter object returned by ParameterManager is
                                        // passed straight to the writer together with the 1-based
                                        // instant index.
                                        AddGridDataToGridBaseHDFFile(writer, gd2D, ParameterManager.Instance.GetByName(paramName), iTime);
                                    }
                                    else
                                    {
                                        // Same filling rules as the 2D branch, stored in a
                                        // one-layer GridData3D and written with the 3D helper.
                                        GridData3D gd3D = new GridData3D(grid, 1);
                                        gd3D.FillValue = -9.9E15;
                                        gd3D.Instant = dtt;
                                        if (cts.IsCancellationRequested)
                                            return;
                                        for (int i = 0; i < gd3D.Grid.IUB; i++)
                                        {
                                            for (int j = 0; j < gd3D.Grid.JUB; j++)
                                            {
                                                gd3D.Values[i, j, 0] = reader.GetNextValue();
                                                // As in the 2D branch, missing values use the first
                                                // file's mask to pick either fill or 0.
                                                if (gd3D.Values[i, j, 0] <= fillValue)
                                                {
                                                    if (!data.Mapping[i, j, 0])
                                                        gd3D.Values[i, j, 0] = -9.9E15;
                                                    else
                                                        gd3D.Values[i, j, 0] = 0;
                                                }
                                                else
                                                    gd3D.Values[i, j, 0] = (gd3D.Values[i, j, 0] * scale) + offset + offsetCorrection;
                                                cnt++;
                                            }
                                        }
                                        AddGridData3DToGridBaseHDFFile(writer, gd3D, ParameterManager.Instance.GetByName(paramName), iTime, null);
                                    }
                                    // Both counters advance once per instant: iTime for the writer
                                    // index and it for progress.
                                    iTime++;
                                    it++;
                                }
                            }
                        }
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                // Any exception from reading, parsing or writing is reported only through
                // errorCode.
                errorCode = ex.Message;
                return;
            }
            finally
            {
                // Runs after success, after an early return on cancellation, and after an
                // exception, so a started output file is always closed.
                if (writer != null)
                    CloseWriter(writer);
            }
        }

        #region Read CMEMS Data

        /// <summary>
        /// Converts a single NetCDF file that holds all variables. It uses the same errorCode
        /// convention as the method above but has no progress or cancellation.
        /// </summary>
        public static void ConvertCmemsToHDF5(string inputFile, string outputFile, ref string errorCode)
        {
            IList<DateTime> dateTimeValues = new List<DateTime>();
            HDFWriter writer = null;
            errorCode = string.Empty;

            try
            {

                using (NetCDFReader reader = new NetCDFReader(inputFile))
                {
                    //get the longitude centers
                    IList<double> longValues = reader.GetVariableVector("longitude");
                    //get the latitude centers
                    IList<double> latValues = reader.GetVariableVector("latitude");
                    //if not exsting get the longitude centers
                    if (longValues.Count == 0)
                    {
                        // lon and lat are used as a pair only when longitude is missing.
                        longValues = reader.GetVariableVector("lon");
                        latValues = reader.GetVariableVector("lat");
                    }
                    //get depth values
                    IList<double> deptValues = reader.GetVariableVector("depth");
                    //sort for order increasing
                    longValues = longValues.OrderBy(x => x).ToList();
                    latValues = latValues.OrderBy(x => x).ToList();
                    //create grid
                    Grid grid = Grid.BuildFromCenterCoordinates(longValues, latValues, 4, null);

                    // The instants read here set how many fields are written for each variable.
                    GetTimesFromNetcdfFile(reader, dateTimeValues);

                    // a single depth level means a 2D model
                    bool is2DModel = true;
                    // Zero or one depth value means a 2D model; two or more means a layered 3D
                    // model.
                    int depthValuesCount = deptValues.Count();
                    if (depthValuesCount > 1)
                    {
                        is2DModel = false;
                    }
                    
                    //init mapping
                    GridData gridData = null;
                    GridData3D gridData3D = null;
                    if (is2DModel)
                    {
                        // The 2D mask comes from the first variable in the reader's name list and
                        // from the first IUB×JUB values it delivers.
                        reader.SelectArrayIterator(reader.GetVariableNames()[0]);
                        gridData = new GridData(grid);
                        gridData.FillValue = -9.9E15;
                        double fillValue = (double)reader.GetAttribute(reader.GetVariableNames()[0], "_FillValue");

                        for (int i = 0; i < gridData.Grid.IUB; i++)
                        {
                            for (int j = 0; j < gridData.Grid.JUB; j++)
                            {
                                gridData.Values[i, j] = reader.GetNextValue();
                                // Here a value is dry when it lies within 1 of the fill value.
                                // With fill -32767, -32766.5 is dry and -32765 is wet.
                                if (Math.Abs(gridData.Values[i, j] - fillValue) < 1)
                                {
                                    gridData.Mapping[i, j] = false;
                                    // The mask grid stores markers, -99 for dry and 1 for wet,
                                    // instead of data values.
                                    gridData.Values[i, j] = -99;
                                }
                                else
                                {
                                    gridData.Mapping[i, j] = true;
                                    gridData.Values[i, j] = 1;
                                }
                            }
                        }
                        //create HDF grid based file
                        writer = StartGridBasedHDFFile(outputFile, gridData, gridData);
                    }
                    else
                    {
                        //find the variable with 3d dim [time, 'depth', lat, lon] (e.g., thetao)
                        string var3dName = "";
                        // The first variable whose _CoordinateAxes contains "depth" supplies the
                        // 3D mask. A variable without that attribute makes the string cast yield
                        // null and Contains throw.
                        foreach (var varName in reader.GetVariableNames())
                        {
                            //if var is 3d it should have depth coordinate e.g., "_CoordinateAxes" "time lat lon depth "
                            if (((string)reader.GetAttribute(varName, "_CoordinateAxes")).Contains("depth"))
                            {
                                var3dName = varName;
                                break;
                            }
                        }

                        reader.SelectArrayIterator(var3dName);
                        // gridData3D holds one layer per depth value, and gridData will hold the
                        // 2D mask plus the column depth computed below.
                        gridData3D = new GridData3D(grid, depthValuesCount);
                        gridData = new GridData(grid); // gridData save 2d mapping grid, e.g., for wind or velocities
                        gridData3D.FillValue = -9.9E15;
                        // The fill value comes from the 3D variable chosen above.
                        double fillValue = (double)reader.GetAttribute(var3dName, "_FillValue");

                        // Layers are read in file order with kl as the outermost loop, so each
                        // full IUB×JUB layer is consumed before the next.
                        for (int kl = 0; kl < depthValuesCount; kl++)
                        {
                            for (int i = 0; i < gridData3D.Grid.IUB; i++)
                            {
                                for (int j = 0; j < gridData3D.Grid.JUB; j++)
                                {
                                    //depth order is reversed to match index increasing from bottom to surface
                                    int kSWAP = depthValuesCount - 1 - kl;

                                    // With 3 depth values, kl = 0 fills k = 2, kl = 1 fills k = 1
                                    // and kl = 2 fills k = 0. The first layer in the file ends at
                                    // the highest k.
                                    gridData3D.Values[i, j, kSWAP] = reader.GetNextValue();

                                    // Only the mask is needed from this pass, so values are left
                                    // raw.
                                    if (Math.Abs(gridData3D.Values[i, j, kSWAP] - fillValue) < 1)
                                    {
                                        gridData3D.Mapping[i, j, kSWAP] = false;
                                    }
                                    else
                                    {
                                        gridData3D.Mapping[i, j, kSWAP] = true;
                                    }

                                    //2d mapping is taken from the surface layer (first layer read)
                                    if (kl == 0)
                                    {
                                        // The 2D mask copies layer k = depthValuesCount - 1, which
                                        // is the first layer in the file.
                                        gridData.Mapping[i, j] = gridData3D.Mapping[i, j, kSWAP];
                                    }
                                }
                            }
                        }

                        GridData3D gd3DtopLayer = null;
                        if (deptValues != null)
                        {
                            //Generate layer face depths and surface grid data with -99 where there is no water

                            //create  zFacesDepth  array
                            double[] zFacesDepth = new double[depthValuesCount + 1];
                            // Face depths run from index 0 at the bottom to index depthValuesCount
                            // at the surface, which is set to 0.
                            zFacesDepth[depthValuesCount] = 0;  //ocean surface
                            for (int kl = depthValuesCount; kl > 0; kl--)
                            {
                                // Each centre depth is treated as the midpoint of its layer. For
                                // centres 0.5, 1.5, 2.6 the faces are z[2] = 1.0, z[1] = 2.0 and
                                // z[0] = 3.2.
                                zFacesDepth[kl - 1] = zFacesDepth[kl] + (deptValues[depthValuesCount - kl] - zFacesDepth[kl]) * 2;
                            }

                            // There is one more face than there are layers, hence depthValuesCount
                            // + 1 levels.
                            gd3DtopLayer = new GridData3D(grid, depthValuesCount + 1);
                            double topLayerFillValue = -9.9E15;
                            for (int i = 0; i < gd3DtopLayer.Grid.IUB; i++)
                            {
                                for (int j = 0; j < gd3DtopLayer.Grid.JUB; j++)
                                {
                                    // A column counts as water only when its top layer, the
                                    // highest k, is wet.
                                    if (gridData3D.Mapping[i, j, depthValuesCount - 1])
                                    {
                                        // The surface face gets depth 0, and valBelow tracks the
                                        // deepest wet face found so far.
                                        gd3DtopLayer.Values[i, j, depthValuesCount] = zFacesDepth[depthValuesCount];
                                        double valBelow = gd3DtopLayer.Values[i, j, depthValuesCount];
                                        // A column wet down to the bottom layer is as deep as the bottom face.
                                        gridData.Values[i, j] = zFacesDepth[0];
                                        // The loop walks downward from the top layer. With faces
                                        // 3.2, 2.0, 1.0, 0 and only k = 0 dry, k = 2 gets 1.0, k =
                                        // 1 gets 2.0, and k = 0 gets fill while the column depth
                                        // becomes 2.0.
                                        for (int kl = depthValuesCount; kl > 0; kl--)
                                        {
                                            if (gridData3D.Mapping[i, j, kl - 1])
                                            {
                                                //assign Z-face depth
                                                gd3DtopLayer.Values[i, j, kl - 1] = zFacesDepth[kl - 1];
                                                valBelow = gd3DtopLayer.Values[i, j, kl - 1];
                                            }
                                            else
                                            {
                                                // A dry layer sets the column depth to the last wet
                                                // face above it and gives its own face the fill
                                                // value.
                                                gridData.Values[i, j] = valBelow;
                                                gd3DtopLayer.Values[i, j, kl - 1] = topLayerFillValue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //mapping false
                                        gridData.Values[i, j] = -99;
                                        // A column with a dry top layer is marked -99 in the 2D
                                        // grid, and its surface face gets the fill value.
                                        gd3DtopLayer.Values[i, j, depthValuesCount] = topLayerFillValue;
                                    }
                                }
                            }
                        }

                        // The face-depth grid goes to the writer as a one-element list, together
                        // with the number of instants.
                        IList<GridData3D> topLayers = gd3DtopLayer == null ? null : new List<GridData3D> { gd3DtopLayer };
                        int? instantsCount = gd3DtopLayer != null ? dateTimeValues.Count() : (int?)null;

                        //create HDF grid based file
                        writer = StartGridBasedHDFFile(outputFile, gridData3D, gridData, topLayers, instantsCount);
                    }

                    // U and V fields are kept in time order so that matching indices pair the same
                    // instant when the modulus is computed.
                    List<GridData> lstGdU = new List<GridData>();
                    List<GridData> lstGdV = new List<GridData>();
                    List<GridData3D> lstGd3dU = new List<GridData3D>();
                    List<GridData3D> lstGd3dV = new List<GridData3D>();

                    //read values
                    foreach (string varName in reader.GetVariableNames())
                    {
                        // Every variable in the file is written. Its values are read in sequence:
                        // for each instant, then for each layer, then i, then j.
                        reader.SelectArrayIterator(varName);
                        //offset adjustment
                        object offsetObj = reader.GetAttribute(varName, "add_offset");
                        double offset = 0;
                        if (offsetObj != null)
                            offset = (double)offsetObj;
                        //scale adjustment
                        object scaleObj = reader.GetAttribute(varName, "scale_factor");
                        double scale = 1;
                        if (scaleObj != null)
                            scale = (double)scaleObj;
                        //get units
                        string unit = (string)reader.GetAttribute(varName, "units");
                        //get fillvalue
                        double fillValue = (double)reader.GetAttribute(varName, "_FillValue");
                        //correct offset according to units
                        double offsetCorrection = 0.0;
                        // Same Kelvin-to-Celsius step as in the first method, applied after scale
                        // and offset.
                        if (unit == "K" || unit == "kelvin")
                            offsetCorrection = -273.15;

                        bool is2Dvariable;
                        if (is2DModel)
                        {
                            // In a 2D model every variable is written as 2D.
                            is2Dvariable = is2DModel;
                        }
                        else
                        {
                            // In a 3D model a variable without "depth" in _CoordinateAxes, such as
                            // a surface elevation, is written as 2D. A variable lacking that
                            // attribute throws.
                            is2Dvariable = !((string)reader.GetAttribute(varName, "_CoordinateAxes")).Contains("depth");
                        }

                        string paramName = varName;
                        
                        // Known names, including the wave variables, are mapped to parameter
                        // names; all other names are looked up unchanged.
                        if (varName == "u" || varName == "uo")
                            paramName = "velocity U";
                        else if (varName == "v" || varName == "vo")
                            paramName = "velocity V";
                        else if (varName == "ssh" || varName == "zos")
                            paramName = "water level";
                        else if (varName == "thetao")
                            paramName = "temperature";
                        else if (varName == "so")
                            paramName = "salinity";
                        else if (varName == "VHM0")
                            paramName = "significant wave height";
                        else if (varName == "VTM10")
                            paramName = "mean wave period";
                        else if (varName == "VMDR")
                            paramName = "mean wave direction";

                        //iTime is the instant count by iteration
                        int iTime = 1;
                        // iTime restarts at 1 for each variable, so all variables share the same
                        // 1-based instant indices.
                        foreach (DateTime dtt in dateTimeValues)
                        {
                            // check if it is 2D or 3D data according to "_CoordinateAxes" attribute.
                            // Fill in the data
                            if (is2Dvariable)
                            {
                                GridData gridDataVariable = new GridData(grid);
                                gridDataVariable.FillValue = -9.9E15;
                                gridDataVariable.Instant = dtt;

                                for (int i = 0; i < gridDataVariable.Grid.IUB; i++)
                                {
                                    for (int j = 0; j < gridDataVariable.Grid.JUB; j++)
                                    {
                                        gridDataVariable.Values[i, j] = reader.GetNextValue();
                                        // Values within 1 of the fill value become the output fill
                                        // and are marked dry. Other values are scaled, offset and
                                        // corrected.
                                        if (Math.Abs(gridDataVariable.Values[i, j] - fillValue) < 1)
                                        {
                                            gridDataVariable.Mapping[i, j] = false;
                                            gridDataVariable.Values[i, j] = -9.9E15;
                                        }
                                        else
                                        {
                                            gridDataVariable.Mapping[i, j] = true;
                                            gridDataVariable.Values[i, j] = (gridDataVariable.Values[i, j] * scale) + offset + offsetCorrection;
                                        }
                                    }
                                }
                                // Each instant is written as soon as it is read.
                                AddGridDataToGridBaseHDFFile(writer, gridDataVariable, ParameterManager.Instance.GetByName(paramName), iTime);

                                // 2D velocity fields are kept for the 2D modulus. In a 3D model
                                // these lists are not used below.
                                if (paramName == "velocity U")
                                {
                                    lstGdU.Add(gridDataVariable);
                                }
                                if (paramName == "velocity V")
                                {
                                    lstGdV.Add(gridDataVariable);
                                }
                            }
                            else
                            {
                                // Each instant of a 3D variable gets a fresh grid with one layer
                                // per depth value.
                                GridData3D gridData3DVariable = new GridData3D(grid, depthValuesCount);
                                gridData3DVariable.FillValue = -9.9E15;
                                gridData3DVariable.Instant = dtt;

                                //fill 3d data layers
                                for (int kl = 0; kl < depthValuesCount; kl++)
                                {
                                    for (int i = 0; i < gridData3DVariable.Grid.IUB; i++)
                                    {
                                        for (int j = 0; j < gridData3DVariable.Grid.JUB; j++)
                                        {
                                            // Same layer reversal as the mask pass, so k increases
                                            // from the bottom layer to the surface.
                                            int kSWAP = depthValuesCount - 1 - kl;
                                            gridData3DVariable.Values[i, j, kSWAP] = reader.GetNextValue();
                                            if (Math.Abs(gridData3DVariable.Values[i, j, kSWAP] - fillValue) < 1)
                                            {
                                                gridData3DVariable.Mapping[i, j, kSWAP] = false;
                                                gridData3DVariable.Values[i, j, kSWAP] = -9.9E15;
                                            }
                                            else
                                            {
                                                gridData3DVariable.Mapping[i, j, kSWAP] = true;
                                                gridData3DVariable.Values[i, j, kSWAP] = (gridData3DVariable.Values[i, j, kSWAP] * scale) + offset + offsetCorrection;
                                            }
                                        }
                                    }
                                }

                                // The last argument is null here, as in every 3D write in this
                                // file.
                                AddGridData3DToGridBaseHDFFile(writer, gridData3DVariable, ParameterManager.Instance.GetByName(paramName), iTime, null);

                                if (paramName == "velocity U")
                                {
                                    lstGd3dU.Add(gridData3DVariable);
                                }
                                if (paramName == "velocity V")
                                {
                                    lstGd3dV.Add(gridData3DVariable);
                                }
                            }
                            // The instant index advances once per time step for this variable.
                            iTime++;
                        }

                    }

                    // The modulus is computed from the lists that match the model type: 2D lists
                    // for a 2D model, 3D lists otherwise.
                    if (is2DModel == true)
                    {
		                //Calculate Velocity Modulus
                        for (int l=0; l<lstGdU.Count; l++)
                        {
                            //calculate modulus of the velocity components
                            GridData gridDataVmod = new GridData(lstGdU[l].Grid);
                            // The modulus takes its instant and mask from the U field; the V field
                            // at the same list index is assumed to be the same instant.
                            gridDataVmod.Instant = lstGdU[l].Instant;
                            gridDataVmod.Mapping = lstGdU[l].Mapping;
                            for (int i = 0; i < gridDataVmod.Grid.IUB; i++)
                            {
                                for (int j = 0; j < gridDataVmod.Grid.JUB; j++)
                                {
                                     // Only cells wet in U are computed, as sqrt(u² + v²): u = 3
                                     // and v = 4 give 5. If there are fewer V fields than U
                                     // fields, the indexing throws and the error goes to
                                     // errorCode.
                                     if (gridDataVmod.Mapping[i, j])
                                    {
                                        gridDataVmod.Values[i, j] = Math.Sqrt(lstGdU[l].Values[i, j] * lstGdU[l].Values[i, j] + lstGdV[l].Values[i, j] * lstGdV[l].Values[i, j]);
                                    }
                                }
                            }

                            // l + 1 matches the 1-based instant index used when the U field at
                            // position l was written.
                            AddGridDataToGridBaseHDFFile(writer, gridDataVmod, ParameterManager.Instance.GetByName("velocity modulus"), l+1);

                        }
                    }
                    else
                    {
                        //calculate Velocity Modulus 3D
                        for (int l = 0; l < lstGd3dU.Count; l++)
                        {
                            //calculate modulus of the velocity components
                            GridData3D gridData3DVmod = new GridData3D(lstGd3dU[l].Grid, lstGd3dU[l].KUB);
                            // Instant and mask come from the U field at the same index, layer for
                            // layer.
                            gridData3DVmod.Instant = lstGd3dU[l].Instant;
                            gridData3DVmod.Mapping = lstGd3dU[l].Mapping;
                            for (int i = 0; i < gridData3DVmod.Grid.IUB; i++)
                            {
                                for (int j = 0; j < gridData3DVmod.Grid.JUB; j++)
                                {
                                    for (int k = 0; k < gridData3DVmod.KUB; k++)
                                    {
                                        // sqrt(u² + v²) is computed per layer, only where the U
                                        // mask is wet.
                                        if (gridData3DVmod.Mapping[i, j, k])
                                        {
                                            gridData3DVmod.Values[i, j, k] = Math.Sqrt(lstGd3dU[l].Values[i, j, k] * lstGd3dU[l].Values[i, j, k] + lstGd3dV[l].Values[i, j, k] * lstGd3dV[l].Values[i, j, k]);
                                        }
                                    }
                                }
                            }

                            // The 3D modulus is written with the same 1-based instant numbering as
                            // the U fields.
                            AddGridData3DToGridBaseHDFFile(writer, gridData3DVmod, ParameterManager.Instance.GetByName("velocity modulus"), l + 1, null);
                        }

                    }
                    

                }
                return;
            }
            catch (Exception ex)
            {
                // As in the first method, failures are returned only as the exception message in
                // errorCode.
                errorCode = ex.Message;
                return;
            }
            finally
            {
                //close writer
                if (writer != null)
                    CloseWriter(writer);
            }
        }

        #endregion

        #endregion
    }
}

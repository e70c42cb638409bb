using System;
using System.Collections.Generic;
using System.Linq;
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using HDF5DotNet;
using System.IO;
using CalviNor.Utils;
using GeoAPI.Geometries;
using MathNet.Numerics;

namespace CalviNor.Shared.Business
{
    /// <summary>
    /// En klasse der styrer filhåndtering i HDF filer
    /// </summary>
    public static partial class HDFFileHandler
    {
        /// <summary>
        /// Metode der skriver et gridBased hdfFile
        /// </summary>
        /// <param name="fileName"></param>
        public static void WriteGridBasedHDFFile(string fileName, IDictionary<Parameter, IList<GridData>> gridDataDic2D, IDictionary<Parameter, IList<GridData3D>> gridDataDic3D, GridData bathymetry = null, IList<GridData3D> verticalZGridDatas = null, IList<bool[, ,]> openPointsGridDatas = null, IDictionary<Parameter, IList<double[]>> particlePropDic1D = null, IList<IList<IPoint>> particlePosList1D = null, IDictionary<Parameter, IList<GridData3D>> gridDataMaxTracerDic3D = null)
        {
            // The using block disposes the writer even if a write throws; the explicit Close calls
            // on the two exit paths run before that disposal.
            using (HDFWriter writer = new HDFWriter(fileName))
            {
                // The root groups are created first, because every later write addresses "Grid",
                // "Results" or "Time" as a parent.
                writer.CreateGroup("/", "Grid");
                writer.CreateGroup("/", "Results");
                writer.CreateGroup("/", "Time");
                Grid grid = null;
                IList<DateTime> instants = null;
                // The grid and the time axis come from the first item of the first 2D parameter,
                // so all parameters are assumed to share one grid and one list of instants;
                // Instant.Value throws if an item of that first list has no instant.
                if (gridDataDic2D.Count > 0)
                {
                    grid = gridDataDic2D.First().Value[0].Grid;
                    instants = gridDataDic2D.First().Value.Select(x => x.Instant.Value).ToList();
                }
                else if (gridDataDic3D.Count > 0)
                {
                    grid = gridDataDic3D.First().Value[0].Grid;
                    instants = gridDataDic3D.First().Value.Select(x => x.Instant.Value).ToList();
                }
                else if (bathymetry != null)
                {
                    // A file with bathymetry only gets the grid datasets but an empty Time group,
                    // because the instant list is empty.
                    grid = bathymetry.Grid;
                    instants = new List<DateTime>();
                }
                else
                {
                    // With no 2D results, no 3D results and no bathymetry there is no grid to
                    // write, so the file keeps only the three empty root groups.
                    writer.Close();
                    return;
                }

                writer.WriteDataSet("Grid", "ConnectionX", grid.ConnectionX);
                writer.WriteDataSet("Grid", "ConnectionY", grid.ConnectionY);
                // Longitude and Latitude receive the same arrays as ConnectionX and ConnectionY.
                writer.WriteDataSet("Grid", "Longitude", grid.ConnectionX);
                writer.WriteDataSet("Grid", "Latitude", grid.ConnectionY);
                // The water mask is taken from the first item of the first parameter only, in the
                // same way as the grid.
                if (gridDataDic2D.Count > 0)
                    writer.WriteDataSet("Grid", "WaterPoints2D", gridDataDic2D.First().Value[0].Mapping);
                if (gridDataDic3D.Count > 0)
                    writer.WriteDataSet("Grid", "WaterPoints3D", gridDataDic3D.First().Value[0].Mapping);

                if (bathymetry != null)
                {
                    writer.WriteDataSet("Grid", "Bathymetry", bathymetry.Values);
                    // The bathymetry mapping is used as WaterPoints2D only when no 2D results
                    // supplied one, so the dataset is written at most once.
                    if (gridDataDic2D.Count == 0)
                    {
                        writer.WriteDataSet("Grid", "WaterPoints2D", bathymetry.Mapping);
                    }
                }

                // In the same way, the first open-points mask stands in for WaterPoints3D only
                // when there are no 3D results.
                if (openPointsGridDatas != null && openPointsGridDatas.Count > 0 && gridDataDic3D.Count == 0)
                {
                    writer.WriteDataSet("Grid", "WaterPoints3D", openPointsGridDatas.First());
                }

                for (int i = 0; i < instants.Count; i++)
                {
                    // Time datasets are numbered from 1: for i = 0 the name is "Time_00001", for i
                    // = 41 it is "Time_00042".
                    writer.WriteDataSet("Time", "Time_" + (i + 1).ToString("00000"), TimeFunctions.FloatFromTime(instants[i]));
                }
                                                
                foreach (var param in gridDataDic2D.Keys)
                {
                    IList<GridData> gridDatas = gridDataDic2D[param];
                    // A name without a slash maps to a single group directly under /Results.
                    if (!param.Name.Contains("/"))
                    {
                        writer.CreateGroup("/Results", param.Name);
                    }
                    else
                    {
                        // A slashed name becomes nested groups, for example "Velocity/U" creates
                        // /Results/Velocity and then /Results/Velocity/U; a part that already
                        // exists in writer.Groups is skipped, so sibling parameters share their
                        // parent group.
                        string[] nameParts = param.Name.Split('/');
                        string parent = "/Results";
                        foreach (var p in nameParts)
                        {
                            if (!writer.Groups.Contains(parent + "/" + p))
                            {
                                writer.CreateGroup(parent, p);
                            }
                            parent = parent + "/" + p;
                        }
                    }
                    string name = param.Name;
                    if (param.Name.Contains("/"))
                    {
                        // Only the last path segment names the datasets, so "Velocity/U" gives
                        // U_00001, U_00002 and so on inside /Results/Velocity/U.
                        name = param.Name.Substring(param.Name.LastIndexOf('/') + 1);
                    }
                    // gridId counts list items rather than instants, so dataset N lines up with
                    // Time_N only when every parameter's list is in the same order as the instants
                    // taken above.
                    int gridId = 1;
                    foreach (var gridData in gridDatas)
                    {
                        writer.WriteDataSet("/Results/" + param.Name, name + "_" + gridId.ToString("00000"), gridData.Values);
                        ++gridId;
                    }
                }

                // 3D results use the same group nesting and dataset naming as the 2D results,
                // under the same /Results root.
                foreach (var param in gridDataDic3D.Keys)
                {
                    IList<GridData3D> gridDatas = gridDataDic3D[param];
                    if (!param.Name.Contains("/"))
                    {
                        writer.CreateGroup("/Results", param.Name);
                    }
                    else
                    {
                        string[] nameParts = param.Name.Split('/');
                        string parent = "/Results";
                        foreach (var p in nameParts)
                        {
                            if (!writer.Groups.Contains(parent + "/" + p))
                            {
                                writer.CreateGroup(parent, p);
                            }
                            parent = parent + "/" + p;
                        }
                    }

                    string name = param.Name;
                    if (param.Name.Contains("/"))
                    {
                        name = param.Name.Substring(param.Name.LastIndexOf('/') + 1);
                    }
                    int gridId = 1;
                    foreach (var gridData in gridDatas)
                    {
                        writer.WriteDataSet("/Results/" + param.Name, name + "_" + gridId.ToString("00000"), gridData.Values);
                        ++gridId;
                    }
                }

                if (gridDataMaxTracerDic3D != null)
                {
                    foreach (var param in gridDataMaxTracerDic3D.Keys)
                    {
                        IList<GridData3D> gridDatas = gridDataMaxTracerDic3D[param];
                        // The suffix is added to the full name, so max-tracer results get their
                        // own group beside the ordinary result of the same parameter.
                        string maxTracerSuffix = "_MaxTracer";
                        if (!param.Name.Contains("/"))
                        {
                            writer.CreateGroup("/Results", param.Name + maxTracerSuffix);
                        }
                        else
                        {
                            // The suffix attaches to the last segment, for example "Tracer/A"
                            // splits into "Tracer" and "A_MaxTracer".
                            string[] nameParts = (param.Name + maxTracerSuffix).Split('/');
                            string parent = "/Results";
                            foreach (var p in nameParts)
                            {
                                if (!writer.Groups.Contains(parent + "/" + p))
                                {
                                    writer.CreateGroup(parent, p);
                                }
                                parent = parent + "/" + p;
                            }
                        }

                        string name = param.Name + maxTracerSuffix;
                        if (param.Name.Contains("/"))
                        {
                            // The cut position is found in param.Name, which is a prefix of the
                            // suffixed name, so it points to the same slash: for "Tracer/A" the
                            // slash is at 6 and the substring from 7 of "Tracer/A_MaxTracer" is
                            // "A_MaxTracer".
                            name = (param.Name + maxTracerSuffix).Substring(param.Name.LastIndexOf('/') + 1);
                        }
                        int gridId = 1;
                        foreach (var gridData in gridDatas)
                        {
                            writer.WriteDataSet("/Results/" + param.Name + maxTracerSuffix, name + "_" + gridId.ToString("00000"), gridData.Values);
                            ++gridId;
                        }
                    }
                }

                // Each vertical layer grid becomes one dataset, Vertical_00001, Vertical_00002 and
                // so on, in list order.
                if (verticalZGridDatas != null && verticalZGridDatas.Count > 0)
                {
                    writer.CreateGroup("/Grid", "VerticalZ");                    
                    int i = 1;
                    foreach (var gridData in verticalZGridDatas)
                    {
                        writer.WriteDataSet("/Grid/VerticalZ", "Vertical_" + i.ToString("00000"), gridData.Values);
                        ++i;
                    }
                }

                // Every open-points mask is written here, including the first one, which may also
                // have been written above as WaterPoints3D.
                if (openPointsGridDatas != null && openPointsGridDatas.Count > 0)
                {
                    
                    writer.CreateGroup("/Grid", "OpenPoints");
                    int i = 1;
                    foreach (var gridData in openPointsGridDatas)
                    {
                        writer.WriteDataSet("/Grid/OpenPoints", "OpenPoints_" + i.ToString("00000"), gridData);
                        ++i;
                    }
                    
                }

                // Particle output is written only when both the property dictionary and the
                // position list are given; supplying only one of them writes nothing for
                // particles.
                if (particlePropDic1D != null && particlePosList1D != null)
                {
                    // This is the same guarded sequence of group creations as
                    // AddParticleStructureToFile, so each particle group is created only if it is
                    // not already present.
                    if (!writer.Groups.Contains("/Results"))
                    {
                        writer.CreateGroup("/", "Results");
                    }
                    if (!writer.Groups.Contains("/Results/Group_1"))
                    {
                        writer.CreateGroup("/Results", "Group_1");
                    }
                    if (!writer.Groups.Contains("/Results/Group_1/Data_1D"))
                    {
                        writer.CreateGroup("/Results/Group_1", "Data_1D");
                    }
                    if (!writer.Groups.Contains("/Results/Group_1/Data_1D/Latitude"))
                    {
                        writer.CreateGroup("/Results/Group_1/Data_1D", "Latitude");
                    }
                    if (!writer.Groups.Contains("/Results/Group_1/Data_1D/Longitude"))
                    {
                        writer.CreateGroup("/Results/Group_1/Data_1D", "Longitude");
                    }
                    if (!writer.Groups.Contains("/Results/Group_1/Data_1D/X Pos"))
                    {
                        writer.CreateGroup("/Results/Group_1/Data_1D", "X Pos");
                    }
                    if (!writer.Groups.Contains("/Results/Group_1/Data_1D/Y Pos"))
                    {
                        writer.CreateGroup("/Results/Group_1/Data_1D", "Y Pos");
                    }
                    if (!writer.Groups.Contains("/Results/Group_1/Data_1D/Z Pos"))
                    {
                        writer.CreateGroup("/Results/Group_1/Data_1D", "Z Pos");
                    }
                    int i = 1;
                    // Each entry of particlePosList1D holds the positions of all particles at one
                    // step, and i numbers these steps from 1.
                    foreach (var posList in particlePosList1D)
                    {
                        IList<double> lats = new List<double>();
                        IList<double> lons = new List<double>();
                        IList<double> deps = new List<double>();                        
                        // The points are split into three parallel arrays with one element per
                        // particle, in the order of the points.
                        foreach (var p in posList)
                        {
                            lats.Add(p.X);
                            lons.Add(p.Y);
                            deps.Add(p.Z);
                        }
                        // The X values are written to both Longitude and X Pos, the Y values to
                        // both Latitude and Y Pos, and the Z values to Z Pos, all under the same
                        // index i.
                        writer.WriteDataSet("/Results/Group_1/Data_1D/Longitude", "Longitude_" + i.ToString("00000"), lats.ToArray());
                        writer.WriteDataSet("/Results/Group_1/Data_1D/X Pos", "X Position_" + i.ToString("00000"), lats.ToArray());
                        writer.WriteDataSet("/Results/Group_1/Data_1D/Latitude", "Latitude_" + i.ToString("00000"), lons.ToArray());
                        writer.WriteDataSet("/Results/Group_1/Data_1D/Y Pos", "Y Position_" + i.ToString("00000"), lons.ToArray());
                        writer.WriteDataSet("/Results/Group_1/Data_1D/Z Pos", "Z Position_" + i.ToString("00000"), deps.ToArray());                        
                        ++i;
                    }

                    // Particle properties use the same slash-based group nesting as the grid
                    // results, but rooted at /Results/Group_1/Data_1D.
                    foreach (var param in particlePropDic1D.Keys)
                    {
                        IList<double[]> gridDatas = particlePropDic1D[param];
                        if (!param.Name.Contains("/"))
                        {
                            writer.CreateGroup("/Results/Group_1/Data_1D", param.Name);
                        }
                        else
                        {
                            string[] nameParts = param.Name.Split('/');
                            string parent = "/Results/Group_1/Data_1D";
                            foreach (var p in nameParts)
                            {
                                if (!writer.Groups.Contains(parent + "/" + p))
                                {
                                    writer.CreateGroup(parent, p);
                                }
                                parent = parent + "/" + p;
                            }
                        }
                        string name = param.Name;
                        if (param.Name.Contains("/"))
                        {
                            name = param.Name.Substring(param.Name.LastIndexOf('/') + 1);
                        }
                        int gridId = 1;
                        foreach (var gridData in gridDatas)
                        {
                            writer.WriteDataSet("/Results/Group_1/Data_1D/" + param.Name, name + "_" + gridId.ToString("00000"), gridData);
                            ++gridId;
                        }
                    }
                }
                                
                // Close runs before the using block disposes the writer.
                writer.Close();
            }
        }

        /// <summary>
        /// Starts a 2D file step by step: only the grid and the WaterPoints2D mask are taken from
        /// mappingData, and its values are not written. The writer is returned open, so the caller
        /// passes it to the Add methods and must finish with CloseWriter.
        /// </summary>
        public static HDFWriter StartGridBasedHDFFile(string fileName, GridData mappingData, GridData bathymetryData = null)
        {
            HDFWriter writer = new HDFWriter(fileName);
            writer.CreateGroup("/", "Grid");
            writer.CreateGroup("/", "Results");
            writer.CreateGroup("/", "Time");

            writer.WriteDataSet("Grid", "ConnectionX", mappingData.Grid.ConnectionX);
            writer.WriteDataSet("Grid", "ConnectionY", mappingData.Grid.ConnectionY);
            writer.WriteDataSet("Grid", "Longitude", mappingData.Grid.ConnectionX);
            writer.WriteDataSet("Grid", "Latitude", mappingData.Grid.ConnectionY);
            writer.WriteDataSet("Grid", "WaterPoints2D", mappingData.Mapping);

            if (bathymetryData != null)
            {
                writer.WriteDataSet("Grid", "Bathymetry", bathymetryData.Values);
            }

            return writer;
        }

        /// <summary>
        /// Builds the particle group tree, with each group created only if it is missing, so
        /// calling it twice is harmless. AddParticleDataToGridBaseHDFFile creates groups beneath
        /// /Results/Group_1/Data_1D but not that path itself, so this method is expected to run
        /// first.
        /// </summary>
        public static void AddParticleStructureToFile(HDFWriter writer)
        {
            if (!writer.Groups.Contains("/Results"))
            {
                writer.CreateGroup("/", "Results");
            }
            if (!writer.Groups.Contains("/Results/Group_1"))
            {
                writer.CreateGroup("/Results", "Group_1");
            }
            if (!writer.Groups.Contains("/Results/Group_1/Data_1D"))
            {
                writer.CreateGroup("/Results/Group_1", "Data_1D");
            }
            if (!writer.Groups.Contains("/Results/Group_1/Data_1D/Latitude"))
            {
                writer.CreateGroup("/Results/Group_1/Data_1D", "Latitude");
            }
            if (!writer.Groups.Contains("/Results/Group_1/Data_1D/Longitude"))
            {
                writer.CreateGroup("/Results/Group_1/Data_1D", "Longitude");
            }
            if (!writer.Groups.Contains("/Results/Group_1/Data_1D/X Pos"))
            {
                writer.CreateGroup("/Results/Group_1/Data_1D", "X Pos");
            }
            if (!writer.Groups.Contains("/Results/Group_1/Data_1D/Y Pos"))
            {
                writer.CreateGroup("/Results/Group_1/Data_1D", "Y Pos");
            }
            if (!writer.Groups.Contains("/Results/Group_1/Data_1D/Z Pos"))
            {
                writer.CreateGroup("/Results/Group_1/Data_1D", "Z Pos");
            }
        }
        
        /// <summary>
        /// Metode der skal kaldes som de fxrste for at lave en hdf file striptease foldet ud. Metoden returnere en HDFWriter som skal bruges som input til de andre metoder der tilføjer til hdf-filen
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="baseGridData"></param>
        public static HDFWriter StartGridBasedHDFFile(string fileName, GridData3D baseGridData, GridData bathymetryData = null, IList<GridData3D> verticalZ = null, int? numberOfInstants = null)
        {
            // The 3D start writes the WaterPoints3D mask from baseGridData's mapping, where the 2D
            // start writes WaterPoints2D.
            HDFWriter writer = new HDFWriter(fileName);
            writer.CreateGroup("/", "Grid");
            writer.CreateGroup("/", "Results");
            writer.CreateGroup("/", "Time");

            writer.WriteDataSet("Grid", "ConnectionX", baseGridData.Grid.ConnectionX);
            writer.WriteDataSet("Grid", "ConnectionY", baseGridData.Grid.ConnectionY);
            writer.WriteDataSet("Grid", "Longitude", baseGridData.Grid.ConnectionX);
            writer.WriteDataSet("Grid", "Latitude", baseGridData.Grid.ConnectionY);
            writer.WriteDataSet("Grid", "WaterPoints3D", baseGridData.Mapping);
                        
            if (bathymetryData != null)
            {
                writer.WriteDataSet("Grid", "Bathymetry", bathymetryData.Values);
            }

            // Without numberOfInstants, each verticalZ grid becomes its own Vertical_NNNNN
            // dataset.
            if (verticalZ != null && !numberOfInstants.HasValue)
            {
                writer.CreateGroup("/Grid", "VerticalZ");                
                int i = 1;
                foreach (var gridData in verticalZ)
                {
                    writer.WriteDataSet("/Grid/VerticalZ", "Vertical_" + i.ToString("00000"), gridData.Values);
                    ++i;
                }
            }
            else if (verticalZ != null && verticalZ.Count() == 1 && numberOfInstants.HasValue)
            {
                writer.CreateGroup("/Grid", "VerticalZ");
                int i = 1;
                for (int j = 0; j < numberOfInstants.Value; j++)
                {
                    writer.WriteDataSet("/Grid/VerticalZ", "Vertical_" + i.ToString("00000"), verticalZ[0].Values);
                    ++i;
                }
            }
            return writer;
        }

        public static HDFWriter StartHDFFileWriter(string sourceFile, string targetFile)
        {
            // Any existing target is deleted first, so the writer always starts from a new file.
            if (File.Exists(targetFile))
            {
                File.Delete(targetFile);
            }
            HDFWriter writer = new HDFWriter(targetFile);
            HDFReader reader = new HDFReader(sourceFile);
                        
            writer.CreateGroup("/", "Grid");
            writer.CreateGroup("/", "Results");
            writer.CreateGroup("/", "Time");
            // The source is read under the static HdfLocker, which serializes this read with other
            // code that takes the same lock.
            lock (HDFReader.HdfLocker)
            {
                // Only /Grid is copied here; /Results and /Time stay empty for the Add methods to
                // fill.
                copySubDataSets(writer, reader, "/Grid", false);
            }            
            
            // The reader is released once the copy is done, while the writer stays open for the
            // caller.
            reader.Dispose();

            return writer;
        }

        public static HDFWriter StartHDFFileWriterCopy(string sourceFile, string targetFile)
        {
            if (File.Exists(targetFile))
            {
                File.Delete(targetFile);
            }
            HDFWriter writer = new HDFWriter(targetFile);
            HDFReader reader = new HDFReader(sourceFile);

            writer.CreateGroup("/", "Grid");
            writer.CreateGroup("/", "Results");
            writer.CreateGroup("/", "Time");
            lock (HDFReader.HdfLocker)
            {
                // Unlike StartHDFFileWriter, all three root groups are copied, and true is passed
                // instead of false.
                copySubDataSets(writer, reader, "/Grid", true);
                copySubDataSets(writer, reader, "/Results", true);
                copySubDataSets(writer, reader, "/Time", true);
            }

            reader.Dispose();

            return writer;
        }

        /// <summary>
        /// Appends one 2D step; the caller picks idx, and it should be 1-based to match the
        /// numbering used elsewhere in the file.
        /// </summary>
        public static void AddGridDataToGridBaseHDFFile(HDFWriter writer, GridData gridData, Parameter parameter, int idx)
        {
            // The parameter's groups are built only on the first call for that parameter; later
            // calls find the path in writer.Groups and go straight to the write.
            if (!writer.Groups.Contains("/Results/" + parameter.Name))
            {
                if (!parameter.Name.Contains("/"))
                {
                    writer.CreateGroup("/Results", parameter.Name);
                }
                else
                {
                    string[] nameParts = parameter.Name.Split('/');
                    string parent = "/Results";
                    foreach (var p in nameParts)
                    {
                        if (!writer.Groups.Contains(parent + "/" + p))
                        {
                            writer.CreateGroup(parent, p);
                        }
                        parent = parent + "/" + p;
                    }
                }
            }

            string name = parameter.Name;
            if (parameter.Name.Contains("/"))
            {
                name = parameter.Name.Substring(parameter.Name.LastIndexOf('/') + 1);
            }
            // The same idx names both the result dataset and any time dataset, which keeps results
            // and time stamps matched by number.
            writer.WriteDataSet("Results/" + parameter.Name, name + "_" + idx.ToString("00000"), gridData.Values);
            
            // A time entry is written once per distinct instant, for example writing parameters A
            // and B at the same instant with idx 4 gives A_00004, B_00004 and a single Time_00004.
            if (gridData.Instant.HasValue)
            {
                if (!writer.Instants.Contains(gridData.Instant.Value))
                {
                    writer.Instants.Add(gridData.Instant.Value);
                    writer.WriteDataSet("Time", "Time_" + idx.ToString("00000"), TimeFunctions.FloatFromTime(gridData.Instant.Value));
                }
            }
        }

        /// <summary>
        /// Appends one 3D step; the optional verticalZ is the layer geometry for that step.
        /// </summary>
        public static void AddGridData3DToGridBaseHDFFile(HDFWriter writer, GridData3D gridData, Parameter parameter, int idx, double[, ,] verticalZ = null)
        {
            if (!writer.Groups.Contains("/Results/" + parameter.Name))
            {
                if (!parameter.Name.Contains("/"))
                {
                    writer.CreateGroup("/Results", parameter.Name);
                }
                else
                {
                    string[] nameParts = parameter.Name.Split('/');
                    string parent = "/Results";
                    foreach (var p in nameParts)
                    {
                        if (!writer.Groups.Contains(parent + "/" + p))
                        {
                            writer.CreateGroup(parent, p);
                        }
                        parent = parent + "/" + p;
                    }
                }
            }

            string name = parameter.Name;
            if (parameter.Name.Contains("/"))
            {
                name = parameter.Name.Substring(parameter.Name.LastIndexOf('/') + 1);
            }
            writer.WriteDataSet("Results/" + parameter.Name, name + "_" + idx.ToString("00000"), gridData.Values);

            if (gridData.Instant.HasValue)
            {
                if (!writer.Instants.Contains(gridData.Instant.Value))
                {
                    writer.Instants.Add(gridData.Instant.Value);
                    writer.WriteDataSet("Time", "Time_" + idx.ToString("00000"), TimeFunctions.FloatFromTime(gridData.Instant.Value));
                    // The layer geometry is written only for a new instant, so it is stored once
                    // per step and named with the same idx as Time, not once per parameter.
                    if (verticalZ != null)
                    {
                        writer.WriteDataSet("/Grid/VerticalZ", "VerticalZ_" + idx.ToString("00000"), verticalZ);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one particle property array for one step; unlike the grid methods, the instant
        /// is not nullable, so every call goes through the time check.
        /// </summary>
        public static void AddParticleDataToGridBaseHDFFile(HDFWriter writer, double[] values, DateTime instant, Parameter parameter, int idx)
        {
            if (!writer.Groups.Contains("/Results/Group_1/Data_1D/" + parameter.Name))
            {
                if (!parameter.Name.Contains("/"))
                {
                    writer.CreateGroup("/Results/Group_1/Data_1D", parameter.Name);
                }
                else
                {
                    string[] nameParts = parameter.Name.Split('/');
                    string parent = "/Results/Group_1/Data_1D";
                    foreach (var p in nameParts)
                    {
                        if (!writer.Groups.Contains(parent + "/" + p))
                        {
                            writer.CreateGroup(parent, p);
                        }
                        parent = parent + "/" + p;
                    }
                }
            }

            string name = parameter.Name;
            if (parameter.Name.Contains("/"))
            {
                name = parameter.Name.Substring(parameter.Name.LastIndexOf('/') + 1);
            }
            // The dataset goes into the parameter's group under Data_1D and is named with its last
            // path segment and idx.
            writer.WriteDataSet("/Results/Group_1/Data_1D/" + parameter.Name, name + "_" + idx.ToString("00000"), values);

            // As in the grid methods, writer.Instants ensures that each instant gets only one Time
            // dataset.
            if (!writer.Instants.Contains(instant))
            {
                writer.Instants.Add(instant);
                writer.WriteDataSet("Time", "Time_" + idx.ToString("00000"), TimeFunctions.FloatFromTime(instant));
            }
        }

        /// <summary>
        /// Ends a file started by one of the Start methods, calling Close first and then Dispose.
        /// </summary>
        public static void CloseWriter(HDFWriter writer)
        {
            writer.Close();
            writer.Dispose();
        }
    }
}

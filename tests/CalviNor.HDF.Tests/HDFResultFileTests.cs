/*
 * Writes small MOHID-layout HDF5 files with HDFWriter and checks what the grid-, network-,
 * particle- and polygon-based file classes read back from them. Each test gets a fresh path from
 * NewFile. StartFile adds the Results and Time groups with two time data sets, so every instant
 * list read back can be compared with T1 and T2. The using blocks dispose the writer before the
 * reader classes open the file.
 */
using System;
using System.IO;
using System.Linq;
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using Xunit;

namespace CalviNor.HDF.Tests
{
    /// <summary>
    /// MOHID-layout HDF5 files (/Grid, /Results/param/param_0000n, /Time/Time_0000n) written with
    /// HDFWriter and read back through the domain's HDF file classes.
    /// </summary>
    public class HDFResultFileTests
    {
        static readonly DateTime T1 = new DateTime(2020, 3, 1, 6, 0, 0);
        /// <summary>
        /// T2 carries 15 seconds, so the instant comparisons also cover the seconds through
        /// TimeFunctions.FloatFromTime and back.
        /// </summary>
        static readonly DateTime T2 = new DateTime(2020, 3, 1, 6, 30, 15);

        static string NewFile()
        {
            // A directory named with a new GUID gives each test its own file, so no test reads
            // another's results.
            string dir = Path.Combine(Path.GetTempPath(), "hdftests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "results.hdf5");
        }

        static HDFWriter StartFile(string file)
        {
            var writer = new HDFWriter(file);
            writer.CreateGroup("/", "Results");
            writer.CreateGroup("/", "Time");
            writer.WriteDataSet("Time", "Time_00001", TimeFunctions.FloatFromTime(T1));
            writer.WriteDataSet("Time", "Time_00002", TimeFunctions.FloatFromTime(T2));
            return writer;
        }

        static Grid Grid2x3()
        {
            // The connection arrays are 3 by 4, one more in each direction than the 2 by 3 value
            // and mapping arrays the grid tests write.
            return new Grid { ConnectionX = new double[3, 4], ConnectionY = new double[3, 4] };
        }

        [Fact]
        public void GridBasedHDFFile_ReadsValuesAndMapping()
        {
            string file = NewFile();
            var values = new double[,] { { 1, 2, 3 }, { 4, 5, 6 } };
            // True and false are mixed here, so comparing the mapping that is read back shows that
            // each cell keeps its own position.
            var mapping = new bool[,] { { true, false, true }, { true, true, false } };
            using (var writer = StartFile(file))
            {
                writer.CreateGroup("/", "Grid");
                writer.WriteDataSet("Grid", "WaterPoints2D", mapping);
                writer.CreateGroup("/Results", "water level");
                writer.WriteDataSet("Results/water level", "water level_00001", values);
            }

            var hdf = new GridBasedHDFFile { Path = file, Grid = Grid2x3() };
            GridData data = hdf.GetGridData("/Results/water level/water level_00001", "WaterPoints2D");

            Assert.Equal(values, data.Values);
            Assert.Equal(mapping, data.Mapping);
            // Row 1, column 2 of values is 6.
            Assert.Equal(6, hdf.GetGridDataValue("/Results/water level/water level_00001", 1, 2));

            // One data set at T1: a vector at T1 reads it for both components, none is found at T2.
            hdf.MappingElements.Add("WaterPoints2D");
            hdf.AddHDFDataSet(new HDFDataSet(new Parameter("water level"), "water level_00001", "/Results/water level", 1, 2, T1));
            // The Y component comes from the same data set, read back as the float 6 at row 1,
            // column 2.
            Assert.Equal(6f, hdf.GetInterpolatedGridVectorFieldForInstant("water level", "water level", T1).Y[1, 2]);
            Assert.Null(hdf.GetInterpolatedGridVectorFieldForInstant("water level", "water level", T2));
        }

        [Fact]
        public void GridBasedHDFFile_SliceOf3DResultWithOpenPointsMapping()
        {
            string file = NewFile();
            var values = new double[2, 3, 2];
            var open = new bool[2, 3, 2];
            values[1, 2, 0] = 7;
            values[1, 2, 1] = 9;
            // Each slice is given one open point at a different cell, so the mapping asserts show
            // which slice was read.
            open[0, 1, 0] = true;
            open[1, 1, 1] = true;
            using (var writer = StartFile(file))
            {
                writer.CreateGroup("/", "Grid");
                writer.CreateGroup("/Grid", "OpenPoints");
                // The mapping is the numbered data set OpenPoints_00001 inside /Grid/OpenPoints,
                // yet the reads below name it only as "OpenPoints".
                writer.WriteDataSet("/Grid/OpenPoints", "OpenPoints_00001", open);
                writer.CreateGroup("/Results", "temperature");
                writer.WriteDataSet("/Results/temperature", "temperature_00001", values);
            }

            var hdf = new GridBasedHDFFile { Path = file, Grid = Grid2x3() };
            // Layer 1 reads the slice at last index 0 (values[1, 2, 0] = 7, open[0, 1, 0]). With
            // no layer given, the slice at last index 1 is read (9 and open[1, 1, 1]), as the
            // asserts show.
            GridData bottom = hdf.GetGridData("/Results/temperature/temperature_00001", "OpenPoints", 1);
            GridData top = hdf.GetGridData("/Results/temperature/temperature_00001", "OpenPoints");

            Assert.Equal(7, bottom.Values[1, 2]);
            Assert.True(bottom.Mapping[0, 1]);
            Assert.False(bottom.Mapping[1, 1]);
            Assert.Equal(9, top.Values[1, 2]);
            Assert.True(top.Mapping[1, 1]);
            Assert.False(top.Mapping[0, 1]);
            // GetGridData3D returns the whole 2 by 3 by 2 array unchanged.
            Assert.Equal(values, hdf.GetGridData3D("/Results/temperature/temperature_00001", "OpenPoints").Values);
        }

        [Fact]
        public void NetworkBasedHDFFile_ReadsNetworkDataAndInstants()
        {
            string file = NewFile();
            using (var writer = StartFile(file))
            {
                writer.CreateGroup("/Results", "flow");
                // Only instant 2 has flow data. The instants below still come from the Time group,
                // so both T1 and T2 are expected.
                writer.WriteDataSet("/Results/flow", "flow_00002", new[] { 1.5, -2.0, 3.25 });
            }

            var hdf = new NetworkBasedHDFFile { Path = file };

            Assert.Equal(new[] { 1.5, -2.0, 3.25 }, hdf.GetNetworkData("/Results/flow/flow_00002").DataValues);
            Assert.Equal(new[] { T1, T2 }, hdf.GetInstantsInFileInstant());
        }

        [Fact]
        public void NetworkBasedHDFFile_WithoutTimeGroup_Throws()
        {
            string file = NewFile();
            // Only the Results group is written. With no Time group, reading the instants must
            // throw an ApplicationException whose message names the file.
            using (var writer = new HDFWriter(file))
                writer.CreateGroup("/", "Results");

            var ex = Assert.Throws<ApplicationException>(() => new NetworkBasedHDFFile { Path = file }.GetInstantsInFileInstant());
            Assert.Contains(file, ex.Message);
        }

        [Fact]
        public void ParticleBasedHDFFile_ReadsParticlesAndInstants()
        {
            string file = NewFile();
            using (var writer = StartFile(file))
            {
                writer.CreateGroup("/Results", "Group_1");
                writer.CreateGroup("/Results/Group_1", "Data_1D");
                // Each particle property gets its own group under Data_1D, holding its numbered
                // data set.
                foreach (string name in new[] { "Longitude", "Latitude", "concentration" })
                    writer.CreateGroup("/Results/Group_1/Data_1D", name);
                writer.WriteDataSet("/Results/Group_1/Data_1D/Longitude", "Longitude_00001", new[] { -8.5, -8.6 });
                writer.WriteDataSet("/Results/Group_1/Data_1D/Latitude", "Latitude_00001", new[] { 41.1, 41.2 });
                writer.WriteDataSet("/Results/Group_1/Data_1D/concentration", "concentration_00001", new[] { 10.0, 20.0 });
            }

            var hdf = new ParticleBasedHDFFile { Path = file };
            var particles = hdf.GetParticles("/Results/Group_1/Data_1D/concentration/concentration_00001", "concentration", true);

            Assert.Equal(2, particles.Count);
            // The asserts show Longitude read as X, Latitude as Y and the named property
            // (concentration) as Z, per particle in file order.
            Assert.Equal(-8.6, particles[1].X);
            Assert.Equal(41.2, particles[1].Y);
            Assert.Equal(20.0, particles[1].Z);
            Assert.Equal(new[] { T1, T2 }, hdf.GetInstantsInFileInstant());
        }

        [Fact]
        public void PolygonBasedHDFFile_ReadsPolygonsValuesAndInstants()
        {
            string file = NewFile();
            using (var writer = StartFile(file))
            {
                writer.CreateGroup("/", "Polygons");
                // B is written before A and is shifted 10 in x. The asserts show GetPolygons
                // returns them in name order, A then B, with the group name as UserData.
                foreach (string name in new[] { "B", "A" })
                {
                    double offset = name == "A" ? 0 : 10;
                    writer.CreateGroup("/Polygons", name);
                    writer.WriteDataSet("/Polygons/" + name, "X", new[] { offset, offset + 1, offset + 1, offset });
                    // The ring (0,0), (1,0), (1,1), (0,0) is a closed right triangle of area 0.5,
                    // which the assert on polygon A checks.
                    writer.WriteDataSet("/Polygons/" + name, "Y", new[] { 0.0, 0.0, 1.0, 0.0 });
                }
                writer.CreateGroup("/Results", "volume");
                writer.WriteDataSet("/Results/volume", "volume_00001", new[] { 5.0, 6.0 });
            }

            var hdf = new PolygonBasedHDFFile { Path = file };
            var polygons = hdf.GetPolygons();

            Assert.Equal(new object[] { "A", "B" }, polygons.Select(p => p.UserData).ToArray());
            Assert.Equal(0.5, polygons[0].Area, 10);
            Assert.Equal(10, polygons[1].Coordinates[0].X);
            // One value per polygon, returned in file order.
            Assert.Equal(new[] { 5.0, 6.0 }, hdf.GetPolygonValues("/Results/volume/volume_00001"));
            Assert.Equal(new[] { T1, T2 }, hdf.GetInstantsInFileInstant());
        }
    }
}

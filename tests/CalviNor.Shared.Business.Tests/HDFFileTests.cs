/*
 * Round-trip tests for HDF5 result files. Each test writes grid, particle or polygon data through
 * HDFFileHandler or a raw HDFWriter, then reads it back through the handler's loaders and checks.
 * Grid files are written either in one call from a list of steps or step by step with a writer
 * that is started, fed and closed before any read. The Mohid validity check depends on the group
 * layout: a file without a Time group fails it. Every test keeps its files inside one TestFiles
 * scope and gets their paths through its indexer.
 */
using System;
using System.Linq;
using CalviNor.Shared.Domain;
using Xunit;

namespace CalviNor.Shared.Business.Tests
{
    public class HDFFileTests
    {
        /// <summary>
        /// Shared base instant; each step below is this instant plus a whole number of hours.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2020, 1, 1, 0, 0, 0);

        [Fact]
        public void WrittenGridFileIsReadBack()
        {
            using (var files = new TestFiles())
            {
                var grid = TestFiles.MakeGrid(3, 4);
                var p = ParameterManager.Instance.GetByName("temperature");
                // Each step encodes its cell indices as i * 10 + j, and the second step adds 100.
                // Cell (2,3) of that step must therefore read 123 and cell (0,0) 100, which checks
                // both index order and step selection.
                var steps = new[]
                {
                    TestFiles.MakeGridData(grid, (i, j) => i * 10 + j, T0),
                    TestFiles.MakeGridData(grid, (i, j) => 100 + i * 10 + j, T0.AddHours(1)),
                };
                string path = files["a.hdf5"];
                HDFFileHandler.WriteGridBasedHDFFile(path, p, steps);

                Assert.True(HDFFileHandler.IsValidMohidHDFFile(path));
                Assert.Equal(new[] { "Results" }, HDFFileHandler.GetRootGroups(path));

                var file = HDFFileHandler.LoadGridBasedHDFFile(path, "/Results");
                Assert.Equal(2, file.HDFDataSets.Count);
                Assert.Equal(new[] { T0, T0.AddHours(1) }, file.HDFDataSets.Select(d => d.DataSetInstant));

                // The lookup by parameter and instant picks the second step, because its instant
                // is one hour past T0.
                var second = HDFFileHandler.GetGridDataFromHDFFile(path, p, T0.AddHours(1));
                Assert.Equal(123, second.Values[2, 3], 6);
                Assert.Equal(100, second.Values[0, 0], 6);
            }
        }

        [Fact]
        public void StepByStepWriterAddsTimeOncePerInstant()
        {
            using (var files = new TestFiles())
            {
                var grid = TestFiles.MakeGrid(2, 2);
                var u = ParameterManager.Instance.GetByName("velocity U");
                var v = ParameterManager.Instance.GetByName("velocity V");
                string path = files["b.hdf5"];

                // The writer is opened with zero-valued grid data on the same grid. Steps then
                // follow through AddGridDataToGridBaseHDFFile with a 1-based index k.
                var writer = HDFFileHandler.StartGridBasedHDFFile(path, TestFiles.MakeGridData(grid, (i, j) => 0));
                for (int k = 1; k <= 3; k++)
                {
                    // U and V share the instant and index for each k, so three instants carry six
                    // datasets. The Time group must still count three, so a second parameter at an
                    // instant already written adds no time entry.
                    HDFFileHandler.AddGridDataToGridBaseHDFFile(writer, TestFiles.MakeGridData(grid, (i, j) => k, T0.AddHours(k)), u, k);
                    HDFFileHandler.AddGridDataToGridBaseHDFFile(writer, TestFiles.MakeGridData(grid, (i, j) => -k, T0.AddHours(k)), v, k);
                }
                HDFFileHandler.CloseWriter(writer);

                using (var reader = new CalviNor.Utils.HDFReader(path))
                    Assert.Equal(3, HDFFileHandler.GetInstantsFromFile(reader).Count);
                var file = HDFFileHandler.LoadGridBasedHDFFile(path, "/Results");
                Assert.Equal(6, file.HDFDataSets.Count);
                // With both U and V components in the file, the loader must list a vector
                // parameter named velocity.
                Assert.Contains(file.VectorParameterInFile, x => x.Name == "velocity");
            }
        }

        [Fact]
        public void FileWithoutTimeIsNotMohid()
        {
            using (var files = new TestFiles())
            {
                // Only Results and Grid are created and there is no Time group, which is enough
                // for the validity check to reject the file.
                string path = files["c.hdf5"];
                using (var w = new CalviNor.Utils.HDFWriter(path))
                {
                    w.CreateGroup("/", "Results");
                    w.CreateGroup("/", "Grid");
                    w.Close();
                }
                Assert.False(HDFFileHandler.IsValidMohidHDFFile(path));
                // A path that was never written also yields false, not an exception.
                Assert.False(HDFFileHandler.IsValidMohidHDFFile(files["missing.hdf5"]));
            }
        }
        [Fact]
        public void ParticleAndPolygonFilesListTheirDataSets()
        {
            using (var files = new TestFiles())
            {
                var grid = TestFiles.MakeGrid(2, 2);
                string particles = files["p.hdf5"];
                var writer = HDFFileHandler.StartGridBasedHDFFile(particles, TestFiles.MakeGridData(grid, (i, j) => 0));
                // The particle structure is added before any particle data goes in through the
                // same writer.
                HDFFileHandler.AddParticleStructureToFile(writer);
                for (int k = 1; k <= 2; k++)
                {
                    // Two position parameters at two instants give four 1D datasets, each an array
                    // of three particles.
                    HDFFileHandler.AddParticleDataToGridBaseHDFFile(writer, new[] { 1.0 * k, 2, 3 }, T0.AddHours(k), ParameterManager.Instance.GetByName("X Pos"), k);
                    HDFFileHandler.AddParticleDataToGridBaseHDFFile(writer, new[] { 4.0 * k, 5, 6 }, T0.AddHours(k), ParameterManager.Instance.GetByName("Y Pos"), k);
                }
                HDFFileHandler.CloseWriter(writer);

                var particleFile = HDFFileHandler.LoadParticleBasedHDFFile(particles, "/Results");
                Assert.Equal(4, particleFile.HDFDataSets.Count);
                Assert.All(particleFile.HDFDataSets, d => Assert.Contains("Data_1D", d.FullDataSetPath));
                Assert.Equal(T0.AddHours(2), particleFile.HDFDataSets.Max(d => d.DataSetInstant));

                string polygons = files["poly.hdf5"];
                // The polygon file is built by hand: a Time group with one instant, a Results
                // group holding one parameter group, and a Polygons group.
                using (var w = new CalviNor.Utils.HDFWriter(polygons))
                {
                    w.CreateGroup("/", "Time");
                    w.CreateGroup("/", "Results");
                    w.CreateGroup("/", "Polygons");
                    w.CreateGroup("/Results", "mass");
                    // The instant is stored in TimeFunctions' float form, and the loader must turn
                    // it back into exactly T0.
                    w.WriteDataSet("Time", "Time_00001", CalviNor.Utils.TimeFunctions.FloatFromTime(T0));
                    w.WriteDataSet("/Results/mass", "mass_00001", new[] { 1.0, 2.0 });
                    w.Close();
                }
                var polygonFile = HDFFileHandler.LoadPolygonBasedHDFFile(polygons, "/Results");
                // Unlike the file in FileWithoutTimeIsNotMohid, this one has a Time group and
                // passes the check.
                Assert.True(HDFFileHandler.IsValidMohidHDFFile(polygons));
                Assert.Equal("mass", polygonFile.HDFDataSets.Single().Parameter.Name);
                Assert.Equal(T0, polygonFile.HDFDataSets.Single().DataSetInstant);
            }
        }
    }
}

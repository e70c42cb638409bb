/*
 * Per-test scratch folder for the import tests, meant to be used in a using block so Dispose
 * removes it. The indexer maps a file name to a path inside the folder. NetCDF writes CDL text and
 * runs the external ncgen tool to produce a .nc file. The static helpers each open a fresh
 * HDFReader on a result file to read data sets, instants or existence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CalviNor.Utils;
using Xunit;

namespace CalviNor.Shared.Business.ImportTests
{
    /// <summary>
    /// A temp folder per test: netCDF inputs made by ncgen from CDL text, and the MOHID HDF5 output read back.
    /// </summary>
    public sealed class ImportFiles : IDisposable
    {
        /// <summary>
        /// The "N" format gives the GUID as 32 hex digits without dashes, so each instance gets its
        /// own folder name under the temp path.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "csbi_" + Guid.NewGuid().ToString("N"));

        public ImportFiles()
        {
            Directory.CreateDirectory(Folder);
        }

        /// <summary>
        /// Only joins the path; it neither creates nor checks the file.
        /// </summary>
        public string this[string name] => Path.Combine(Folder, name);

        /// <summary>Writes the CDL text and turns it into name.nc with ncgen.</summary>
        public string NetCDF(string name, string cdl)
        {
            // Wraps the body in the "netcdf name { … }" block that CDL needs. The same name gives
            // the .cdl and .nc file names below.
            File.WriteAllText(this[name + ".cdl"], "netcdf " + name + " {\n" + cdl + "\n}\n");
            // ncgen runs with Folder as its working directory, so the relative -o and input names
            // resolve there; the tool must be found on the PATH.
            var ncgen = Process.Start(new ProcessStartInfo("ncgen", "-o " + name + ".nc " + name + ".cdl") { WorkingDirectory = Folder, UseShellExecute = false });
            ncgen.WaitForExit();
            // A nonzero exit fails the test here, rather than later when the .nc file turns out to
            // be missing.
            Assert.Equal(0, ncgen.ExitCode);
            return this[name + ".nc"];
        }

        public static double[,] Read2D(string hdf, string dataSet)
        {
            // Each helper opens and disposes its own reader, so the calls need no shared state or
            // order.
            using (var reader = new HDFReader(hdf))
                return reader.ReadDataSet2D_D(dataSet);
        }

        public static double[,,] Read3D(string hdf, string dataSet)
        {
            using (var reader = new HDFReader(hdf))
                return reader.ReadDataSet3D_D(dataSet);
        }

        public static IList<DateTime> Instants(string hdf)
        {
            using (var reader = new HDFReader(hdf))
                return HDFFileHandler.GetInstantsFromFile(reader);
        }

        public static bool Exists(string hdf, string dataSet)
        {
            using (var reader = new HDFReader(hdf))
                return reader.CheckIfDataSetExists(dataSet);
        }

        public void Dispose()
        {
            // Only IO and access errors are ignored, so the folder may be left behind, but cleanup
            // cannot fail a test that passed.
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}

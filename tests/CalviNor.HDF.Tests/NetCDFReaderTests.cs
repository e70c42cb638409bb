/*
 * Tests NetCDFReader on a small file built at run time. The CDL text is written to a temporary
 * folder and the netCDF ncgen tool converts it, so ncgen must be on the path. The test reads
 * names, shapes, vectors and attributes, then walks the packed air variable value by value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CalviNor.Utils.NetCDF;
using Xunit;

namespace CalviNor.HDF.Tests
{
    /// <summary>NetCDFReader on a small file that netCDF's own ncgen makes from CDL text.</summary>
    public class NetCDFReaderTests
    {
        /// <summary>
        /// air holds 2 × 2 × 3 = 12 shorts with a scale factor of 0.5 and -999 as fill value; its
        /// last element is a fill.
        /// </summary>
        const string Cdl = @"netcdf air {
dimensions:
  time = 2 ; lat = 2 ; lon = 3 ;
variables:
  double time(time) ; time:units = ""hours since 2000-01-01 00:00:00"" ;
  float lat(lat) ; float lon(lon) ;
  short air(time, lat, lon) ; air:scale_factor = 0.5f ; air:units = ""degK"" ; air:_FillValue = -999s ;
data:
  time = 0, 6 ; lat = 10, 20 ; lon = 100, 190, 200 ;
  air = 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, -999 ;
}";

        static string MakeFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nctests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "air.cdl"), Cdl);
            // Runs in the temporary folder, so the relative file names in the arguments resolve
            // there.
            var ncgen = Process.Start(new ProcessStartInfo("ncgen", "-o air.nc air.cdl") { WorkingDirectory = dir, UseShellExecute = false });
            ncgen.WaitForExit();
            // A failed conversion stops the test here rather than inside the reader.
            Assert.Equal(0, ncgen.ExitCode);
            return Path.Combine(dir, "air.nc");
        }

        [Fact]
        public void ReadsVariablesAttributesAndValuesInOrder()
        {
            using (var reader = new NetCDFReader(MakeFile()))
            {
                // Only air is listed; the coordinate variables time, lat and lon, each named after
                // its dimension, are not.
                Assert.Equal(new[] { "air" }, reader.GetVariableNames());
                Assert.Equal(3, reader.GetDimensionNames().Count);
                Assert.Equal(new[] { 2, 2, 3 }, reader.GetVariableShape("air"));
                Assert.Equal(new[] { 100.0, 190, 200 }, reader.GetVariableVector("lon"));
                // An unknown variable gives an empty vector rather than an exception.
                Assert.Empty(reader.GetVariableVector("latitude"));
                Assert.Equal("hours since 2000-01-01 00:00:00", reader.GetAttribute("time", "units"));
                Assert.Equal(0.5, (double)reader.GetAttribute("air", "scale_factor"));
                Assert.Equal(-999.0, (double)reader.GetAttribute("air", "_FillValue"));
                // A missing attribute and an attribute of an unknown variable both give null.
                Assert.Null(reader.GetAttribute("air", "add_offset"));
                Assert.Null(reader.GetAttribute("time_counter", "units"));

                reader.SelectArrayIterator("air");
                // 12 values read in the CDL's row-major order: time, then lat, then lon.
                var values = Enumerable.Range(0, 12).Select(i => reader.GetNextValue()).ToArray();
                // Values come back as stored: they are not multiplied by the 0.5 scale factor, and
                // the fill value -999 is not masked.
                Assert.Equal(new[] { 1.0, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, -999 }, values);
            }
        }
    }
}

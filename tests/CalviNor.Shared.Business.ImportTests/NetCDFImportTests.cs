/*
 * Runs each NetCDF importer of HDFFileHandler on a small file built from CDL text through the
 * ImportFiles helper, then reads back the HDF5 it writes. The tests check the instants, the corner
 * grids in /Grid/ConnectionX and ConnectionY, the bathymetry mask and result values. Each expected
 * number is traced from the packed integers, scale factors, offsets and fill values in the CDL.
 * Importers take a file or list of files, some also a map from source variable to parameter, and
 * several report through a ref or out error string that is empty on success. Two importers are
 * first run with a cancelled token and then run again over the same file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalviNor.Shared.Domain;
using Xunit;

namespace CalviNor.Shared.Business.ImportTests
{
    /// <summary>Each NetCDF importer of HDFFileHandler on a small file that ncgen writes.</summary>
    public class NetCDFImportTests
    {
        /// <summary>
        /// A Progress with no handler, so progress reports go nowhere.
        /// </summary>
        static readonly IProgress<Tuple<int, string>> NoProgress = new Progress<Tuple<int, string>>();

        [Fact]
        public void NcepGlobalGridIsShiftedToMinus180AndUnpacked()
        {
            using (var files = new ImportFiles())
            {
                // Longitudes 0, 120, 240 (= -120); latitudes north to south; packed Kelvin.
                string nc = files.NetCDF("air", @"dimensions: time = 2 ; lat = 2 ; lon = 3 ;
variables:
  double time(time) ; time:units = ""hours since 2000-01-01 00:00:00"" ;
  float lat(lat) ; float lon(lon) ;
  short air(time, lat, lon) ; air:scale_factor = 0.5 ; air:add_offset = 300. ; air:units = ""degK"" ;
data:
  time = 0, 6 ; lat = 40, 30 ; lon = 0, 120, 240 ;
  air = 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 ;");
                string hdf = files["ncep.hdf5"], error = null;
                // The dictionary maps each file to the parameter name its values are written
                // under.
                HDFFileHandler.ConvertNcepToHDF5(new Dictionary<string, string> { { nc, "air temperature" } }, hdf, NoProgress, CancellationToken.None, ref error);

                Assert.Equal("", error);
                // Hours 0 and 6 after 2000-01-01 give the two instants.
                Assert.Equal(new[] { new DateTime(2000, 1, 1), new DateTime(2000, 1, 1, 6, 0, 0) }, ImportFiles.Instants(hdf));
                var x = ImportFiles.Read2D(hdf, "/Grid/ConnectionX");
                var y = ImportFiles.Read2D(hdf, "/Grid/ConnectionY");
                // Three 120-degree columns have four corners, from -180 to 180. Latitudes 40 and
                // 30 are 10 degrees apart, so the corners run 25, 35, 45 from south to north.
                Assert.Equal(-180, x[0, 0], 6);
                Assert.Equal(180, x[0, 3], 6);
                Assert.Equal(25, y[0, 0], 6);
                Assert.Equal(45, y[2, 0], 6);
                var second = ImportFiles.Read2D(hdf, "/Results/air temperature/air temperature_00002");
                // Row 1 is 40N (first in the file); column 0 is -120 (240), column 1 is 0.
                Assert.Equal(9 * 0.5 + 300 - 273.15, second[1, 0], 6);
                Assert.Equal(7 * 0.5 + 300 - 273.15, second[1, 1], 6);
                // Values are unpacked as packed × 0.5 + 300 in kelvin and then turned into
                // Celsius: 9 gives 304.5 K, or 31.35 °C. The 30N row of the second instant holds
                // 10, 11, 12 at 0, 120, 240, so column 2 (120) is 11.
                Assert.Equal(11 * 0.5 + 300 - 273.15, second[0, 2], 6);
            }
        }
        [Fact]
        public void EraInterimWindComponentsBecomeWindVelocity()
        {
            using (var files = new ImportFiles())
            {
                string nc = files.NetCDF("era", @"dimensions: longitude = 2 ; latitude = 2 ; time = 1 ;
variables:
  float longitude(longitude) ; float latitude(latitude) ;
  int time(time) ; time:units = ""hours since 1900-01-01 00:00:00.0"" ;
  short u10(time, latitude, longitude) ; u10:scale_factor = 0.1 ; u10:add_offset = 1. ; u10:units = ""m s**-1"" ;
  short v10(time, latitude, longitude) ; v10:scale_factor = 0.1 ; v10:add_offset = 0. ; v10:units = ""m s**-1"" ;
data:
  longitude = -9, -8 ; latitude = 42, 41 ; time = 1000000 ;
  u10 = 10, 20, 30, 40 ; v10 = -10, -20, -30, -40 ;");
                string hdf = files["era.hdf5"], error = null;
                // u10 and v10 are written as wind velocity X and Y.
                HDFFileHandler.ConvertERAInterimToHDF5(new[] { nc }, hdf, NoProgress, CancellationToken.None, ref error);

                Assert.Equal("", error);
                // Time 1000000 is counted in hours from 1900-01-01.
                Assert.Equal(new[] { new DateTime(1900, 1, 1).AddHours(1000000) }, ImportFiles.Instants(hdf));
                // Row 0 is the south row (41N). Cell [1,0] is 42N at -9: 10 × 0.1 + 1 = 2.0; cell
                // [0,1] of v10 is 41N at -8: -40 × 0.1 = -4.0.
                Assert.Equal(2.0, ImportFiles.Read2D(hdf, "/Results/wind velocity X/wind velocity X_00001")[1, 0], 6);
                Assert.Equal(-4.0, ImportFiles.Read2D(hdf, "/Results/wind velocity Y/wind velocity Y_00001")[0, 1], 6);
            }
        }

        [Fact]
        public void MyOceanMissingValueIsZeroInWaterAndFillOnLand()
        {
            using (var files = new ImportFiles())
            {
                string nc = files.NetCDF("myocean", @"dimensions: time_counter = 2 ; lat = 2 ; lon = 2 ;
variables:
  double time_counter(time_counter) ; time_counter:units = ""seconds since 2015-01-01 00:00:00"" ;
  float lat(lat) ; float lon(lon) ;
  short thetao(time_counter, lat, lon) ; thetao:_FillValue = -32767s ; thetao:scale_factor = 0.01 ; thetao:add_offset = 10. ; thetao:units = ""degrees_C"" ;
data:
  time_counter = 0, 3600 ; lat = 38, 39 ; lon = -9, -8 ;
  thetao = _, 100, 200, 300, _, _, 250, 350 ;");
                string hdf = files["myocean.hdf5"], error = null;
                // This importer's dictionary maps the variable name to the file, the reverse of
                // the NCEP one; thetao is written as temperature.
                HDFFileHandler.ConvertMyOceanToHDF5(new Dictionary<string, string> { { "thetao", nc } }, hdf, NoProgress, CancellationToken.None, ref error);

                Assert.Equal("", error);
                Assert.Equal(new[] { new DateTime(2015, 1, 1), new DateTime(2015, 1, 1, 1, 0, 0) }, ImportFiles.Instants(hdf));
                var first = ImportFiles.Read3D(hdf, "/Results/temperature/temperature_00001");
                var second = ImportFiles.Read3D(hdf, "/Results/temperature/temperature_00002");
                // Latitudes ascend here, so row 0 is 38N; cell (0,1) at the first instant is 100 ×
                // 0.01 + 10 = 11.
                Assert.Equal(11, first[0, 1, 0], 6);
                // Cell (0,0) is missing at both instants and comes out as -9.9e15. Cell (0,1) had
                // a value at the first instant and comes out as 0 when missing at the second. Cell
                // (1,1) is 350 × 0.01 + 10 = 13.5.
                Assert.Equal(-9.9e15, second[0, 0, 0]);
                Assert.Equal(0, second[0, 1, 0]);
                Assert.Equal(13.5, second[1, 1, 0], 6);
            }
        }

        [Fact]
        public void CmemsWritesComponentsAndVelocityModulus()
        {
            using (var files = new ImportFiles())
            {
                string nc = files.NetCDF("cmems", @"dimensions: time = 1 ; latitude = 2 ; longitude = 2 ;
variables:
  float longitude(longitude) ; float latitude(latitude) ;
  double time(time) ; time:units = ""hours since 2020-01-01 00:00:00"" ;
  short uo(time, latitude, longitude) ; uo:_FillValue = -32767s ; uo:scale_factor = 0.01 ;
  short vo(time, latitude, longitude) ; vo:_FillValue = -32767s ; vo:scale_factor = 0.01 ;
data:
  longitude = -9, -8 ; latitude = 38, 39 ; time = 12 ;
  uo = _, 300, 0, 30 ; vo = _, 400, 0, 40 ;");
                string hdf = files["cmems.hdf5"], error = null;
                // No variable map is passed; the CMEMS importer takes the components from the file
                // itself.
                HDFFileHandler.ConvertCmemsToHDF5(nc, hdf, ref error);

                Assert.Equal("", error);
                Assert.Equal(new[] { new DateTime(2020, 1, 1, 12, 0, 0) }, ImportFiles.Instants(hdf));
                // The cell missing in both components is masked in the bathymetry as -99.
                Assert.Equal(-99, ImportFiles.Read2D(hdf, "/Grid/Bathymetry")[0, 0]);
                Assert.Equal(4, ImportFiles.Read2D(hdf, "/Results/velocity V/velocity V_00001")[0, 1], 6);
                var modulus = ImportFiles.Read2D(hdf, "/Results/velocity modulus/velocity modulus_00001");
                // At 38N, -8: u = 3 and v = 4 give a modulus of 5; at 39N, -8: 0.3 and 0.4 give
                // 0.5.
                Assert.Equal(5, modulus[0, 1], 6);
                Assert.Equal(0.5, modulus[1, 1], 6);
            }
        }

        [Fact]
        public void CmemsWithDepthLevelsWritesLayersBottomFirstAndWaterColumnDepth()
        {
            using (var files = new ImportFiles())
            {
                // Depth centres 0.5 and 1.5 give faces 0, 1 and 2; cell (0,1) is wet at the surface only.
                string nc = files.NetCDF("cmems3d", @"dimensions: time = 1 ; depth = 2 ; latitude = 2 ; longitude = 2 ;
variables:
  float depth(depth) ; float longitude(longitude) ; float latitude(latitude) ;
  double time(time) ; time:units = ""hours since 2020-01-01 00:00:00"" ;
  short zos(time, latitude, longitude) ; zos:_FillValue = -32767s ; zos:scale_factor = 0.001 ; zos:_CoordinateAxes = ""time latitude longitude"" ;
  short thetao(time, depth, latitude, longitude) ; thetao:_FillValue = -32767s ; thetao:scale_factor = 0.01 ; thetao:_CoordinateAxes = ""time depth latitude longitude"" ;
data:
  depth = 0.5, 1.5 ; longitude = -9, -8 ; latitude = 38, 39 ; time = 0 ;
  zos = _, 100, 200, 300 ;
  thetao = _, 1500, 1600, 1700, _, _, 1200, 1300 ;");
                string hdf = files["cmems3d.hdf5"], error = null;
                HDFFileHandler.ConvertCmemsToHDF5(nc, hdf, ref error);

                Assert.Equal("", error);
                var bathymetry = ImportFiles.Read2D(hdf, "/Grid/Bathymetry");
                Assert.Equal(-99, bathymetry[0, 0]);
                // Cell (0,1) has temperature only in the top layer, giving depth 1; cell (1,1) has
                // both layers, giving depth 2.
                Assert.Equal(1, bathymetry[0, 1], 6);
                Assert.Equal(2, bathymetry[1, 1], 6);
                var z = ImportFiles.Read3D(hdf, "/Grid/VerticalZ/Vertical_00001");
                // The vertical faces of cell (1,1) run from the bottom at 2 up to the surface at
                // 0.
                Assert.Equal(new[] { 2.0, 1, 0 }, new[] { z[1, 1, 0], z[1, 1, 1], z[1, 1, 2] });
                var temperature = ImportFiles.Read3D(hdf, "/Results/temperature/temperature_00001");
                // Layer 0 is the bottom: 1300 × 0.01 = 13 at depth 1.5, and the surface 1700 gives
                // 17. The missing bottom layer of cell (0,1) comes out as -9.9e15.
                Assert.Equal(13, temperature[1, 1, 0], 6);
                Assert.Equal(17, temperature[1, 1, 1], 6);
                Assert.Equal(-9.9e15, temperature[0, 1, 0]);
                // zos at 39N, -8 is 300 × 0.001 = 0.3.
                Assert.Equal(0.3, ImportFiles.Read2D(hdf, "/Results/water level/water level_00001")[1, 1], 6);
            }
        }

        [Fact]
        public void NcepFilesOnDifferentGridsReportAnError()
        {
            using (var files = new ImportFiles())
            {
                // $n, $v and $lon are replaced per file, so the air file has two longitudes and
                // the rain file three.
                const string cdl = @"dimensions: time = 1 ; lat = 2 ; lon = $n ;
variables:
  double time(time) ; time:units = ""hours since 2000-01-01 00:00:00"" ;
  float lat(lat) ; float lon(lon) ; float $v(time, lat, lon) ;
data:
  time = 0 ; lat = 40, 30 ; lon = $lon ;";
                string air = files.NetCDF("air", cdl.Replace("$n", "2").Replace("$v", "air").Replace("$lon", "0, 10"));
                string rain = files.NetCDF("rain", cdl.Replace("$n", "3").Replace("$v", "prate").Replace("$lon", "0, 10, 20"));
                string hdf = files["ncep.hdf5"], error = null;
                HDFFileHandler.ConvertNcepToHDF5(new Dictionary<string, string> { { air, "air temperature" }, { rain, "precipitation" } }, hdf, NoProgress, CancellationToken.None, ref error);

                // The grid mismatch is reported as an error, while results already written for air
                // temperature stay in the file.
                Assert.Equal("Inconsistent Model Grids", error);
                Assert.True(ImportFiles.Exists(hdf, "/Results/air temperature/air temperature_00001"));
            }
        }

        [Theory]
        [InlineData("-9, -8", -9.5)]
        [InlineData("179.5, 180.5", 179)] // a 0..360 axis across 180
        public void RomsWritesChosenVariablesOnBathymetryMask(string longitudes, double westEdge)
        {
            using (var files = new ImportFiles())
            {
                string nc = files.NetCDF("roms", @"dimensions: time = 1 ; latitude = 2 ; longitude = 2 ;
variables:
  float longitude(longitude) ; float latitude(latitude) ;
  double time(time) ; time:units = ""days since 2018-06-01 00:00:00"" ;
  float h(latitude, longitude) ; h:_FillValue = -999.f ;
  float u(time, latitude, longitude) ; u:_FillValue = -999.f ; u:units = ""m/s"" ;
  float v(time, latitude, longitude) ; v:_FillValue = -999.f ;
  float temp(time, latitude, longitude) ; temp:_FillValue = -999.f ;
data:
  longitude = $lon ; latitude = 38, 39 ; time = 1.5 ;
  h = _, 10, 20, 30 ; u = _, 0.3, 0.6, 1.2 ; v = _, 0.4, 0.8, 0.5 ; temp = _, 1, 2, 3 ;".Replace("$lon", longitudes));
                // Only u and v are requested; temp is in the file but is not written.
                var variables = new Dictionary<string, Parameter>
                {
                    { "u", ParameterManager.Instance.GetByName("velocity U") },
                    { "v", ParameterManager.Instance.GetByName("velocity V") },
                };
                string hdf = files["roms.hdf5"], error = null;
                HDFFileHandler.ConvertOOMToHDF5ROMS(nc, hdf, variables, ref error);

                Assert.Equal("", error);
                // 1.5 days after 2018-06-01 is 2 June at 12:00.
                Assert.Equal(new[] { new DateTime(2018, 6, 2, 12, 0, 0) }, ImportFiles.Instants(hdf));
                var x = ImportFiles.Read2D(hdf, "/Grid/ConnectionX");
                // One-degree centres give corners half a degree out: -9, -8 give -9.5, -8.5, -7.5,
                // and 179.5, 180.5 give 179, 180, 181.
                Assert.Equal(new[] { westEdge, westEdge + 1, westEdge + 2 }, new[] { x[0, 0], x[0, 1], x[0, 2] });
                var bathymetry = ImportFiles.Read2D(hdf, "/Grid/Bathymetry");
                Assert.Equal(-99, bathymetry[0, 0]);
                // h is missing at (0,0), masked as -99; at 39N, -8 it is 30.
                Assert.Equal(30, bathymetry[1, 1], 6);
                var modulus = ImportFiles.Read2D(hdf, "/Results/velocity modulus/velocity modulus_00001");
                Assert.Equal(0.5, modulus[0, 1], 6);
                // At 38N, -8: 0.3 and 0.4 give 0.5; at 39N, -8: 1.2 and 0.5 give 1.3.
                Assert.Equal(1.3, modulus[1, 1], 6);
                Assert.False(ImportFiles.Exists(hdf, "/Results/temp/temp_00001"));
            }
        }

        [Fact]
        public void PuertosDelEstadoTakesOneInstantPerFile()
        {
            using (var files = new ImportFiles())
            {
                const string cdl = @"dimensions: time = 1 ; latitude = 2 ; longitude = 3 ;
variables:
  float longitude(longitude) ; float latitude(latitude) ;
  double time(time) ; time:units = ""hours since 2021-03-01 00:00:00"" ;
  short VHM0(time, latitude, longitude) ; VHM0:_FillValue = -32767s ; VHM0:scale_factor = 0.01 ;
    VHM0:standard_name = ""sea_surface_primary_swell_significant_wave_height"" ;
data:
  longitude = -9, -8.5, -8 ; latitude = 43, 44 ; time = $t ;
  VHM0 = _, $v, 150, 200, 250, 300 ;";
                // Each file holds one instant, at hours 0 and 1, and they differ only in the value
                // at 43N, -8.5.
                var inputs = new[]
                {
                    files.NetCDF("pde1", cdl.Replace("$t", "0").Replace("$v", "100")),
                    files.NetCDF("pde2", cdl.Replace("$t", "1").Replace("$v", "110")),
                };
                string hdf = files["pde.hdf5"], error;
                HDFFileHandler.ConvertPuertosDelEstadoToHDF5(inputs, hdf, out error);

                Assert.Equal("", error);
                Assert.Equal(new[] { new DateTime(2021, 3, 1), new DateTime(2021, 3, 1, 1, 0, 0) }, ImportFiles.Instants(hdf));
                var second = ImportFiles.Read2D(hdf, "/Results/significant wave height/significant wave height_00002");
                // In the second file, the 43N row holds missing, 110, 150 and the 44N row 200,
                // 250, 300. So [0,1] is 1.1, [0,0] is -9.9e15 and [1,2] is 300 × 0.01 = 3.
                Assert.Equal(1.1, second[0, 1], 6);
                Assert.Equal(-9.9e15, second[0, 0]);
                Assert.Equal(3, second[1, 2], 6);
            }
        }

        [Fact]
        public void PuertosDelEstadoCurvilinearKeepsLongitudesWithTheirLatitudes()
        {
            using (var files = new ImportFiles())
            {
                // North row first in the file; its longitudes differ from the south row's.
                string nc = files.NetCDF("pdec", @"dimensions: time = 1 ; y = 2 ; x = 3 ;
variables:
  double time(time) ; time:units = ""hours since 2021-03-01 00:00:00"" ;
  short VHM0(time, y, x) ; VHM0:_FillValue = -32767s ; VHM0:scale_factor = 0.01 ;
    VHM0:standard_name = ""sea_surface_primary_swell_significant_wave_height"" ;
  float longitude(y, x) ; float latitude(y, x) ;
data:
  time = 0 ; VHM0 = 100, 200, 300, 400, 500, 600 ;
  longitude = -9, -8.5, -8, -10, -9.5, -9 ; latitude = 44, 44, 44, 43, 43, 43 ;");
                string hdf = files["pdec.hdf5"], error;
                HDFFileHandler.ConvertPuertosDelEstadoToHDF5(new[] { nc }, hdf, out error);

                Assert.Equal("", error);
                // Row 0 is the south row: its first corner lies half a cell west of -10.
                Assert.Equal(-10.25, ImportFiles.Read2D(hdf, "/Grid/ConnectionX")[0, 0], 6);
            }
        }

        [Fact]
        public void MeteoGaliciaWrfConvertsKelvinAndDropsNegativeRain()
        {
            using (var files = new ImportFiles())
            {
                string nc = files.NetCDF("wrf", @"dimensions: time = 2 ; y = 2 ; x = 3 ;
variables:
  double time(time) ; time:units = ""hours since 2022-05-01 00:00:00"" ;
  float lon(y, x) ; float lat(y, x) ; float topo(y, x) ;
  float temp(time, y, x) ; float prec(time, y, x) ;
data:
  time = 0, 1 ;
  lon = -9, -8.9, -8.8, -9, -8.9, -8.8 ; lat = 42, 42, 42, 42.1, 42.1, 42.1 ;
  topo = 0, 10, 20, 30, 40, 50 ;
  temp = 280, 281, 282, 283, 284, 285, 286, 287, 288, 289, 290, 291 ;
  prec = -0.5, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 ;");
                var variables = new Dictionary<string, Parameter>
                {
                    { "temp", ParameterManager.Instance.GetByName("air temperature") },
                    { "prec", ParameterManager.Instance.GetByName("precipitation") },
                };
                string hdf = files["wrf.hdf5"];
                // The temperature and precipitation of the file are mapped to the named
                // parameters.
                HDFFileHandler.ConvertMeteoGalizaToHDF5WRF(nc, hdf, variables, NoProgress, CancellationToken.None, true);

                Assert.Equal(2, ImportFiles.Instants(hdf).Count);
                // Longitudes 0.1 apart put the west corner at -9 - 0.05.
                Assert.Equal(-9.05, ImportFiles.Read2D(hdf, "/Grid/ConnectionX")[0, 0], 4);
                // At the second instant the 42.1N row holds 289, 290, 291, so [1,2] is 291 K, or
                // 17.85 °C.
                Assert.Equal(291 - 273.15, ImportFiles.Read2D(hdf, "/Results/air temperature/air temperature_00002")[1, 2], 4);
                // The -0.5 of the first cell at the first instant is written as 0.
                Assert.Equal(0, ImportFiles.Read2D(hdf, "/Results/precipitation/precipitation_00001")[0, 0]);
            }
        }

        [Fact]
        public void MeteoGaliciaWw3KeepsTheFileFillValueOnLand()
        {
            using (var files = new ImportFiles())
            {
                string nc = files.NetCDF("ww3", @"dimensions: time = 1 ; lat = 2 ; lon = 2 ;
variables:
  double time(time) ; time:units = ""seconds since 2022-05-01 00:00:00"" ;
  float lon(lon) ; float lat(lat) ;
  float hs(time, lat, lon) ; hs:_FillValue = -999.f ;
  float tp(time, lat, lon) ; tp:_FillValue = -999.f ;
data:
  time = 1800 ; lon = -9, -8 ; lat = 42, 43 ;
  hs = _, 1, 2, 3 ; tp = _, 8, 9, 10 ;");
                var variables = new Dictionary<string, Parameter>
                {
                    { "hs", ParameterManager.Instance.GetByName("significant wave height") },
                    { "tp", ParameterManager.Instance.GetByName("peak period") },
                };
                string hdf = files["ww3.hdf5"];
                HDFFileHandler.ConvertMeteoGalizaToHDF5WW3(nc, hdf, variables, NoProgress, CancellationToken.None);

                // 1800 seconds after midnight is 00:30.
                Assert.Equal(new[] { new DateTime(2022, 5, 1, 0, 30, 0) }, ImportFiles.Instants(hdf));
                var tp = ImportFiles.Read2D(hdf, "/Results/peak period/peak period_00001");
                // The missing land cell keeps the file's fill value -999; cell [1,1] at 43N, -8 is
                // 10.
                Assert.Equal(-999, tp[0, 0]);
                Assert.Equal(10, tp[1, 1]);
            }
        }

        [Fact]
        public void SwanUpperLeftOriginPutsTheFirstRowNorth()
        {
            using (var files = new ImportFiles())
            {
                string nc = files.NetCDF("swan", @"dimensions: time = 1 ; y = 2 ; x = 3 ;
variables:
  double time(time) ; time:units = ""hours since 2022-01-01 00:00:00"" ;
  float lon(y, x) ; float lat(y, x) ; float hs(time, y, x) ;
data:
  time = 3 ;
  lon = -9, -8.9, -8.8, -9, -8.9, -8.8 ; lat = 43, 43, 43, 42, 42, 42 ;
  hs = 1, 2, 3, 4, 5, 2e36 ;");
                var variables = new Dictionary<string, Parameter> { { "hs", ParameterManager.Instance.GetByName("significant wave height") } };
                string hdf = files["swan.hdf5"];
                // A cancelled run closes its file, so the run can be made again over it.
                HDFFileHandler.ConvertMeteoGalizaToHDF5SWAN("UpperLeft", nc, hdf, variables, NoProgress, new CancellationToken(true));
                HDFFileHandler.ConvertMeteoGalizaToHDF5SWAN("UpperLeft", nc, hdf, variables, NoProgress, CancellationToken.None);

                Assert.Equal(new[] { new DateTime(2022, 1, 1, 3, 0, 0) }, ImportFiles.Instants(hdf));
                var hs = ImportFiles.Read2D(hdf, "/Results/significant wave height/significant wave height_00001");
                // With the upper-left origin, the file's first row (43N) becomes output row 1, and
                // the 42N row becomes row 0.
                Assert.Equal(1, hs[1, 0], 6);
                Assert.Equal(4, hs[0, 0], 6);
                // The large value of the south-east cell is written as 1e36 rather than its stored
                // 2e36.
                Assert.Equal(1e36, hs[0, 2]);
                // The top corner row lies north of the 43N centres.
                Assert.True(ImportFiles.Read2D(hdf, "/Grid/ConnectionY")[2, 0] > 43);
            }
        }

        [Fact]
        public void MohidThreddsWritesBathymetryFileAndCelsius()
        {
            using (var files = new ImportFiles())
            {
                string nc = files.NetCDF("thredds", @"dimensions: time = 2 ; y = 2 ; x = 3 ;
variables:
  double time(time) ; time:units = ""seconds since 2019-07-01 00:00:00"" ;
  float lon(y, x) ; float lat(y, x) ; float mask(y, x) ; float bathymetry(y, x) ;
  float temp(time, y, x) ;
data:
  time = 0, 7200 ;
  lon = -9, -8.9, -8.8, -9, -8.9, -8.8 ; lat = 42, 42, 42, 42.1, 42.1, 42.1 ;
  mask = 0, 1, 1, 1, 1, 1 ; bathymetry = 5, 6, 7, 8, 9, 10 ;
  temp = -1e20, 281, 282, 283, 284, 285, -1e20, 287, 288, 289, 290, 291.5 ;");
                var variables = new Dictionary<string, Parameter> { { "temp", ParameterManager.Instance.GetByName("temperature") } };
                string hdf = files["thredds.hdf5"];
                // The 2 and 3 passed match the file's y and x dimensions.
                HDFFileHandler.ConvertMohidThreddsToHdf5(nc, hdf, variables, 2, 3);

                // A .dat file named after the HDF5 is written in the same folder.
                Assert.True(System.IO.File.Exists(files["thredds.dat"]));
                Assert.Equal(new[] { new DateTime(2019, 7, 1), new DateTime(2019, 7, 1, 2, 0, 0) }, ImportFiles.Instants(hdf));
                var bathymetry = ImportFiles.Read2D(hdf, "/Grid/Bathymetry");
                // Mask 0 in the first cell gives -99 in both the bathymetry and the results.
                Assert.Equal(-99, bathymetry[0, 0]);
                Assert.Equal(10, bathymetry[1, 2], 6);
                var second = ImportFiles.Read2D(hdf, "/Results/temperature/temperature_00002");
                Assert.Equal(-99, second[0, 0]);
                // At the second instant cell [1,2] is 291.5 K, or 18.35 °C.
                Assert.Equal(18.35, second[1, 2], 4);
            }
        }

        [Fact]
        public void FalmouthBuildsCornersFromItsFixedCentreTable()
        {
            using (var files = new ImportFiles())
            {
                // The importer reads a fixed table of 243 x 197 centres.
                var cdl = new System.Text.StringBuilder(@"dimensions: time = 1 ; y = 243 ; x = 197 ;
variables:
  double time(time) ; time:units = ""hours since 2014-06-01 00:00:00"" ;
  double lon(y, x) ; double lat(y, x) ; double temp(time, y, x) ;
data:
  time = 5 ;");
                // k runs over the cells row by row, so k % 197 is the column and k / 197 the row.
                var ij = System.Linq.Enumerable.Range(0, 243 * 197).ToList();
                // InvariantCulture keeps a decimal point in the CDL whatever the machine's culture
                // is.
                cdl.Append("\n  lon = ").Append(string.Join(",", ij.Select(k => (-5 + (k % 197) * 0.01).ToString(System.Globalization.CultureInfo.InvariantCulture)))).Append(" ;");
                cdl.Append("\n  lat = ").Append(string.Join(",", ij.Select(k => (50 + (k / 197) * 0.01).ToString(System.Globalization.CultureInfo.InvariantCulture)))).Append(" ;");
                // Only the first cell is NaN; every other cell is 280 K.
                cdl.Append("\n  temp = NaN").Append(string.Concat(Enumerable.Repeat(",280", 243 * 197 - 1))).Append(" ;");
                string nc = files.NetCDF("falmouth", cdl.ToString());
                var variables = new Dictionary<string, Parameter> { { "temp", ParameterManager.Instance.GetByName("temperature") } };
                string hdf = files["falmouth.hdf5"];
                // The cancelled run is followed by a full run over the same file.
                HDFFileHandler.ConvertFalmouthDataToHDF5(nc, hdf, variables, NoProgress, new CancellationToken(true));
                HDFFileHandler.ConvertFalmouthDataToHDF5(nc, hdf, variables, NoProgress, CancellationToken.None);

                Assert.Equal(new[] { new DateTime(2014, 6, 1, 5, 0, 0) }, ImportFiles.Instants(hdf));
                var x = ImportFiles.Read2D(hdf, "/Grid/ConnectionX");
                // 243 centre rows give 244 corner rows.
                Assert.Equal(244, x.GetLength(0));
                // Corner [1,1] is halfway between the centres -5 and -4.99, while corner [0,0] is
                // -5.
                Assert.Equal(-4.995, x[1, 1], 6);
                Assert.Equal(-5, x[0, 0], 6);
                var temp = ImportFiles.Read2D(hdf, "/Results/temperature/temperature_00001");
                Assert.Equal(-99, temp[0, 0]);
                // The NaN cell is written as -99, and 280 K is 6.85 °C.
                Assert.Equal(6.85, temp[100, 100], 6);
            }
        }
    }
}

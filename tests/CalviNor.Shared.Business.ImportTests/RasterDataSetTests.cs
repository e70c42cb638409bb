/*
 * Tests of GlobalDataSetHandler turning ETOPO text, HGT points and raster groups into xyz files,
 * and of GridDataFactory filling grid cells from rasters. Rasters are small ESRI ASCII grids
 * written by AsciiRaster into an ImportFiles folder and opened with GdalRasterLayerCachingProxy
 * inside a LayerGroup. XyzLines pulls the point rows between the xyz markers so each test can
 * compare exact "x y z" text. The worked numbers in each test follow from the row order of the
 * ASCII grid, where the first text row is the top one.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using SharpMap.Layers;
using Xunit;

namespace CalviNor.Shared.Business.ImportTests
{
    /// <summary>Global data sets to xyz (GlobalDataSetHandler) and grid values from rasters (GridDataFactory).</summary>
    public class RasterDataSetTests
    {
        /// <summary>
        /// A Progress with no handler, so progress reports are dropped.
        /// </summary>
        static readonly IProgress<Tuple<int, string>> NoProgress = new Progress<Tuple<int, string>>();

        /// <summary>An ESRI ASCII grid read by GDAL; the first text row is the northern one. With wkt, a .prj beside it.</summary>
        static string AsciiRaster(ImportFiles files, string name, double x0, double y0, double cell, string rows, string wkt = null)
        {
            // Rows are separated by "|" and values by spaces; ncols is taken from the count in the
            // first row.
            var lines = rows.Split('|');
            // The invariant culture keeps a decimal point in header values such as 0.5 and -9.5.
            File.WriteAllText(files[name + ".asc"], string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "ncols {0}\nnrows {1}\nxllcorner {2}\nyllcorner {3}\ncellsize {4}\nNODATA_value -9999\n{5}\n",
                lines[0].Split(' ').Length, lines.Length, x0, y0, cell, string.Join("\n", lines)));
            if (wkt != null)
                File.WriteAllText(files[name + ".prj"], wkt);
            return files[name + ".asc"];
        }

        static string[] XyzLines(string path)
        {
            var lines = File.ReadAllLines(path);
            // The rows strictly between the begin and end markers are the point lines.
            int begin = Array.IndexOf(lines, "<begin_xyz>"), end = Array.IndexOf(lines, "<end_xyz>");
            return lines.Skip(begin + 1).Take(end - begin - 1).ToArray();
        }

        [Fact]
        public void EtopoKeepsPointsInsideTheAreaAsDepths()
        {
            using (var files = new ImportFiles())
            {
                // Lines use both space and comma separators. With x from -9.5 to -8.5 and y from
                // 38 to 40, only (-9, 39) and (-8.5, 39.5) are kept; the second lies on the x
                // edge.
                File.WriteAllLines(files["etopo.xyz"], new[] { "-10 40 100", "-9,39,-250", "-8.5 39.5 30", "-8 41 7" });
                string xyz = files["area.xyz"];
                GlobalDataSetHandler.ExtractDataFromETOPO_v1(files["etopo.xyz"], xyz, new Envelope(-9.5, -8.5, 38, 40), true, NoProgress, CancellationToken.None);

                Assert.StartsWith("PROJ4_STRING", File.ReadAllLines(xyz)[0]);
                Assert.Contains("+proj=longlat", File.ReadAllLines(xyz)[0]);
                var points = XYZPoints.CreateFromFile(xyz);
                // The sign is flipped, so -250 becomes a depth of 250 and 30 becomes -30.
                Assert.Equal(new[] { 250.0, -30 }, points.Geometries.Select(p => ((Point)p).Z));
                Assert.Equal(new[] { -9, -8.5 }, points.Geometries.Select(p => ((Point)p).X));
            }
        }

        [Fact]
        public void HgtPointsAreSavedWithInvertedHeights()
        {
            using (var files = new ImportFiles())
            {
                var points = new XYZPoints(new[] { new Point(new CoordinateZ(-9, 39, 120)), new Point(new CoordinateZ(-8.99, 39, 0.5)) });
                string xyz = files["hgt.xyz"];
                // Both points lie inside the envelope, and each height is saved negated.
                GlobalDataSetHandler.ExtractDataFromHGT(points, xyz, new Envelope(-10, -8, 38, 40), true, NoProgress, CancellationToken.None);

                Assert.Equal(new[] { -120, -0.5 }, XYZPoints.CreateFromFile(xyz).Geometries.Select(p => ((Point)p).Z));
            }
        }

        [Fact]
        public void RasterGroupWritesCellCentresAtOrAboveTheMinimumInsideTheArea()
        {
            using (var files = new ImportFiles())
            using (var layer = new GdalRasterLayerCachingProxy("dem", AsciiRaster(files, "dem", 0, 0, 10, "1 2 3|4 5 6")))
            {
                var group = new LayerGroup("dems") { Proj4Projection = "+proj=utm +zone=29 +datum=WGS84 +units=m +no_defs" };
                group.Layers.Add(layer);
                string xyz = files["dem.xyz"];
                // Pixel centres: bottom row (5,5)=4, (15,5)=5, (25,5)=6; top row (5,15)=1,
                // (15,15)=2, (25,15)=3. Inside x 10 to 30 only the centres at x 15 and 25 remain,
                // and (15,15)=2 is dropped for being below 3.
                string result = GlobalDataSetHandler.ExtractDataFromRasterGroup(group, xyz, 3, new Envelope(10, 30, 0, 20), NoProgress, CancellationToken.None);

                Assert.Equal("", result);
                // The header line carries the group's Proj4Projection.
                Assert.Equal("PROJ4_STRING : +proj=utm +zone=29 +datum=WGS84 +units=m +no_defs", File.ReadAllLines(xyz)[0]);
                // Points are written bottom row first, then left to right.
                Assert.Equal(new[] { "15 5 5", "25 5 6", "25 15 3" }, XyzLines(xyz));
            }
        }

        [Fact]
        public void RasterGroupAreaOneCellWideKeepsItsColumn()
        {
            using (var files = new ImportFiles())
            using (var layer = new GdalRasterLayerCachingProxy("dem", AsciiRaster(files, "dem", 100, 200, 10, "1 2 3|4 5 6|7 8 9")))
            {
                var group = new LayerGroup("dems");
                group.Layers.Add(layer);
                string xyz = files["dem.xyz"];
                // The area is one cell wide (x 110 to 120), so only the centre at x 115 is kept,
                // going up from 8 to 5 to 2; a minimum of 0 drops none of them.
                string result = GlobalDataSetHandler.ExtractDataFromRasterGroup(group, xyz, 0, new Envelope(110, 120, 200, 230), NoProgress, CancellationToken.None);

                Assert.Equal("", result);
                Assert.Equal(new[] { "115 205 8", "115 215 5", "115 225 2" }, XyzLines(xyz));
            }
        }

        [Fact]
        public void FillGridDataFromRasterTakesThePixelUnderEachMappedCell()
        {
            using (var files = new ImportFiles())
            using (var layer = new GdalRasterLayerCachingProxy("dem", AsciiRaster(files, "dem", 0, 0, 10, "1 2 3|4 5 6")))
            {
                var group = new LayerGroup("dems");
                group.Layers.Add(layer);
                // Every cell starts at -1. Cell [i, j] reads the pixel in row i counted from the
                // bottom and column j, so [0,0] gets 4 and [1,2] gets 3.
                var gd = new GridData(Grid.BuildConstantGrid(0, 0, 0, 10, 10, 3, 2, 5, null), -1.0);
                // An unmapped cell is skipped and keeps -1 instead of 6.
                gd.Mapping[0, 2] = false;
                GridDataFactory.FillGridDataFromRaster(gd, group, 2);

                Assert.Equal(4, gd.Values[0, 0]);
                Assert.Equal(5, gd.Values[0, 1]);
                Assert.Equal(-1, gd.Values[0, 2]);
                // Cell [1,0], over the pixel of value 1, also stays at -1 with the 2 passed here.
                Assert.Equal(-1, gd.Values[1, 0]);
                Assert.Equal(3, gd.Values[1, 2]);
            }
        }

        [Fact]
        public void FillGridDataFromRasterLooksUpCellCentresInTheRasterProjection()
        {
            // A WGS84 geographic definition, written to a .prj file so the raster's coordinates
            // are read in degrees.
            const string wgs84 = "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"Degree\",0.0174532925199433]]";
            using (var files = new ImportFiles())
            using (var layer = new GdalRasterLayerCachingProxy("dem", AsciiRaster(files, "geo", -9.5, 38.5, 0.5, "10 20|30 40", wgs84)))
            {
                var group = new LayerGroup("dems");
                group.Layers.Add(layer);
                // Two 1 km cells either side of -9 (the central meridian of UTM 29) at about 38.75 N.
                var gd = new GridData(Grid.BuildConstantGrid(499000, 4289000, 0, 1000, 1000, 2, 1, 5, "+proj=utm +zone=29 +datum=WGS84 +units=m +no_defs"), 0.0);
                GridDataFactory.FillGridDataFromRaster(gd, group, 0);

                // The west cell's centre falls west of -9, in the 30 pixel, and the east cell's
                // centre in the 40 pixel.
                Assert.Equal(30, gd.Values[0, 0]);
                Assert.Equal(40, gd.Values[0, 1]);
            }
        }
    }
}

// Stand-in for SharpMap's SharpMap.Layers.GdalRasterLayer: a raster file opened through Debian's
// libgdal; a query at a point gives the pixel's band values.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SharpMap.Data;

namespace SharpMap.Layers
{
    public class GdalRasterLayer : Layer, IDisposable
    {
        private static readonly object GdalLock = new object();
        private static bool registered;

        private IntPtr dataset;
        private readonly double[] geoTransform = new double[6];
        private readonly int xSize;
        private readonly int ySize;
        private readonly int bands;

        public GdalRasterLayer(string layerName, string imageFilename) : base(layerName)
        {
            lock (GdalLock)
            {
                if (!registered)
                {
                    Gdal.GDALAllRegister();
                    registered = true;
                }
                dataset = Gdal.GDALOpen(imageFilename, 0);
                if (dataset == IntPtr.Zero)
                    throw new FileNotFoundException("GDAL could not open the raster", imageFilename);
                Gdal.GDALGetGeoTransform(dataset, geoTransform);
                xSize = Gdal.GDALGetRasterXSize(dataset);
                ySize = Gdal.GDALGetRasterYSize(dataset);
                bands = Gdal.GDALGetRasterCount(dataset);
                Proj4Projection = Gdal.WktToProj4(Marshal.PtrToStringAnsi(Gdal.GDALGetProjectionRef(dataset)));
            }

            double x1 = geoTransform[0], x2 = geoTransform[0] + geoTransform[1] * xSize;
            double y1 = geoTransform[3], y2 = geoTransform[3] + geoTransform[5] * ySize;
            Envelope = new Envelope(x1, x2, y1, y2);
        }

        /// <summary>The raster's extent in its own coordinates.</summary>
        public Envelope Envelope { get; private set; }

        /// <summary>Ground sample distance: the pixel width.</summary>
        public double GSD
        {
            get { return Math.Abs(geoTransform[1]); }
        }

        /// <summary>Queries the pixel at the centre of box.</summary>
        public void ExecuteIntersectionQuery(Envelope box, FeatureDataSet ds)
        {
            ExecuteIntersectionQuery(box.Centre, ds);
        }

        /// <summary>Queries the pixel at the centre of the geometry's envelope (a point's own position).</summary>
        public void ExecuteIntersectionQuery(IGeometry geometry, FeatureDataSet ds)
        {
            ExecuteIntersectionQuery(geometry.EnvelopeInternal.Centre, ds);
        }

        /// <summary>
        /// Adds a table with one row: columns "X", "Y" and one value column per band ("Value Band 1", ...).
        /// Adds nothing when the point lies outside the raster.
        /// </summary>
        public void ExecuteIntersectionQuery(Coordinate pt, FeatureDataSet ds)
        {
            int col = (int)Math.Floor((pt.X - geoTransform[0]) / geoTransform[1]);
            int row = (int)Math.Floor((pt.Y - geoTransform[3]) / geoTransform[5]);
            if (col < 0 || row < 0 || col >= xSize || row >= ySize)
                return;

            var table = new FeatureDataTable(LayerName);
            table.Columns.Add("X", typeof(double));
            table.Columns.Add("Y", typeof(double));
            for (int b = 1; b <= bands; b++)
                table.Columns.Add("Value Band " + b, typeof(double));

            var fdr = table.NewRow();
            fdr[0] = pt.X;
            fdr[1] = pt.Y;
            var value = new double[1];
            lock (GdalLock)
            {
                for (int b = 1; b <= bands; b++)
                {
                    if (Gdal.GDALRasterIO(Gdal.GDALGetRasterBand(dataset, b), 0, col, row, 1, 1, value, 1, 1, 7, 0, 0) != 0)
                        throw new IOException("GDAL could not read the raster");
                    fdr[1 + b] = value[0];
                }
            }
            fdr.Geometry = new NetTopologySuite.Geometries.Point(pt.X, pt.Y);
            table.Rows.Add(fdr);
            ds.Tables.Add(table);
        }

        public void Dispose()
        {
            lock (GdalLock)
            {
                if (dataset != IntPtr.Zero)
                {
                    Gdal.GDALClose(dataset);
                    dataset = IntPtr.Zero;
                }
            }
        }
    }
}

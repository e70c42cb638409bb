// The few GDAL/OGR C functions the raster layer and shapefile stand-ins call, from Debian's libgdal (Mono maps
// "gdal" to libgdal.so).
using System;
using System.Runtime.InteropServices;

namespace SharpMap.Layers
{
    internal static class Gdal
    {
        private const string Lib = "gdal";

        [DllImport(Lib)]
        public static extern void GDALAllRegister();

        [DllImport(Lib)]
        public static extern IntPtr GDALOpen(string fileName, int access);

        [DllImport(Lib)]
        public static extern void GDALClose(IntPtr dataset);

        [DllImport(Lib)]
        public static extern int GDALGetRasterXSize(IntPtr dataset);

        [DllImport(Lib)]
        public static extern int GDALGetRasterYSize(IntPtr dataset);

        [DllImport(Lib)]
        public static extern int GDALGetRasterCount(IntPtr dataset);

        [DllImport(Lib)]
        public static extern int GDALGetGeoTransform(IntPtr dataset, [Out] double[] transform);

        [DllImport(Lib)]
        public static extern IntPtr GDALGetProjectionRef(IntPtr dataset);

        [DllImport(Lib)]
        public static extern IntPtr GDALGetRasterBand(IntPtr dataset, int band);

        /// <summary>GF_Read = 0, GDT_Float64 = 7.</summary>
        [DllImport(Lib)]
        public static extern int GDALRasterIO(IntPtr band, int rwFlag, int xOff, int yOff, int xSize, int ySize,
            [Out] double[] buffer, int bufXSize, int bufYSize, int bufType, int pixelSpace, int lineSpace);

        [DllImport(Lib)]
        public static extern IntPtr OSRNewSpatialReference(string wkt);

        [DllImport(Lib)]
        public static extern int OSRExportToProj4(IntPtr srs, out IntPtr proj4);

        [DllImport(Lib)]
        public static extern void OSRDestroySpatialReference(IntPtr srs);

        [DllImport(Lib)]
        public static extern void VSIFree(IntPtr p);

        /// <summary>The PROJ.4 text of a WKT projection, or "" when there is none.</summary>
        public static string WktToProj4(string wkt)
        {
            if (string.IsNullOrEmpty(wkt))
                return string.Empty;
            IntPtr srs = OSRNewSpatialReference(wkt);
            if (srs == IntPtr.Zero)
                return string.Empty;
            try
            {
                if (OSRExportToProj4(srs, out IntPtr p) != 0 || p == IntPtr.Zero)
                    return string.Empty;
                string proj4 = Marshal.PtrToStringAnsi(p);
                VSIFree(p);
                return proj4.Trim();
            }
            finally
            {
                OSRDestroySpatialReference(srs);
            }
        }
    }
}

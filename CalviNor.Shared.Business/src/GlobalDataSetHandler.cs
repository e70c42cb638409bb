/*
 * Turns elevation sources into plain-text point files of "x y value" lines, framed by a
 * PROJ4_STRING header, a <begin_xyz> marker and an <end_xyz> marker. The ETOPO reader streams a
 * delimited text file and keeps only the rows inside an envelope. The raster reader samples every
 * layer of a group on a grid of cell centres. The HGT path negates heights in an already loaded
 * point set and hands the writing to that set's SaveAs. Progress goes out through IProgress as a
 * percentage and a message, and the two readers poll the CancellationToken, closing their output
 * before they stop early.
 */
using CalviNor.Shared.Domain;
using DotSpatial.Projections;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using SharpMap.Data;
using SharpMap.Layers;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace CalviNor.Shared.Business
{
    public static class GlobalDataSetHandler
    {
        /// <summary>
        /// Each line is split on spaces and commas, so "lon lat height" and "lon,lat,height" both
        /// parse, and the first three fields are read as longitude, latitude and height. The header
        /// always names WGS 84 geographic coordinates, so env must be given in degrees. Latitude
        /// and height are parsed only after the preceding range test passes.
        /// </summary>
        public static void ExtractDataFromETOPO_v1(string etopoXYZFile, string xyzFile, IEnvelope env, bool invertAxis, IProgress<Tuple<int, string>> progress, CancellationToken cts)
        {
            StreamReader sr = new StreamReader(etopoXYZFile);

            FileStream fs = new FileStream(xyzFile, FileMode.Create, FileAccess.Write, FileShare.None);
            StreamWriter sw = new StreamWriter(fs, Encoding.Default);

            sw.WriteLine("PROJ4_STRING  : " + KnownCoordinateSystems.Geographic.World.WGS1984.ToProj4String());
            sw.WriteLine("<begin_xyz>");

            // count groups input lines into batches, so cancellation and progress are checked once
            // per 1000 lines rather than on every line. itemCount counts the written points so
            // that an empty output can be removed on cancel.
            int count = 0;
            int itemCount = 0;
            while (!sr.EndOfStream)
            {
                var parts = sr.ReadLine().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                double lon = CalviNor.Utils.EnterData.ConvertToDouble(parts[0]);

                if (lon >= env.MinX && lon <= env.MaxX)
                {
                    double lat = CalviNor.Utils.EnterData.ConvertToDouble(parts[1]);
                    if (lat >= env.MinY && lat <= env.MaxY)
                    {
                        double height = CalviNor.Utils.EnterData.ConvertToDouble(parts[2]);

                        if (invertAxis)
                        {
                            // With invertAxis set, heights become depths: an elevation of -250 is
                            // written as 250.
                            height = height * (-1);
                        }

                        sw.WriteLine(lon + " " + lat + " " + height);
                        itemCount++;
                    }
                }

                count++;
                if (count == 1000)
                {
                    if (cts.IsCancellationRequested)
                    {
                        // On cancel the file still gets its <end_xyz> marker and is closed, so it
                        // stays well formed. It is deleted only when no point was written.
                        sw.WriteLine("<end_xyz>");
                        sw.Close();
                        sw.Dispose();
                        fs.Close();
                        fs.Dispose();
                        sr.Close();
                        sr.Dispose();

                        if (itemCount == 0)
                        {
                            File.Delete(xyzFile);
                        }

                        return;
                    }
                    else
                    {
                        // The percentage is the byte position over the file length, so 512 MB read
                        // of 2048 MB reports 25.
                        progress.Report(new Tuple<int, string>(Convert.ToInt32((double)sr.BaseStream.Position / sr.BaseStream.Length * 100.0), "Reading..."));
                        count = 0;
                    }
                }
            }

            sw.WriteLine("<end_xyz>");
            sw.Close();
            sw.Dispose();
            fs.Close();
            fs.Dispose();
            sr.Close();
            sr.Dispose();
        }

        /// <summary>
        /// Works on points already held in memory. Cancellation is checked only once, before
        /// anything changes, so a cancel requested later has no effect. Progress jumps straight to
        /// 60 and then 80.
        /// </summary>
        public static void ExtractDataFromHGT(XYZPoints points, string xyzFile, IEnvelope env, bool invertAxis, IProgress<Tuple<int, string>> progress, CancellationToken cts)
        {
            if (cts.IsCancellationRequested)
            {
                return;
            }

            if (invertAxis)
            {
                progress.Report(new Tuple<int, string>(60, "Inverting Axis"));
                foreach (IGeometry p in points.Geometries)
                {
                    ((IPoint)p).Z = ((IPoint)p).Z * (-1);
                }
            }

            progress.Report(new Tuple<int, string>(80, "Saving file"));
            points.SaveAs(xyzFile);
        }

        /// <summary>
        /// Returns an empty string on success, "Canceled" when stopped, or the exception text if
        /// anything throws, so callers inspect the string instead of catching. AutoFlush is off, so
        /// output is buffered until the writer closes. Samples below minValue are dropped.
        /// </summary>
        public static string ExtractDataFromRasterGroup(LayerGroup rasterGroup, string xyzFile, double minValue, Envelope envelope, IProgress<Tuple<int, string>> progress, CancellationToken cts)
        {
            string result = string.Empty;
            progress.Report(new Tuple<int, string>(0, "Starting..."));
            StreamWriter sw = File.CreateText(xyzFile);
            sw.AutoFlush = false;

            sw.WriteLine("PROJ4_STRING : " + rasterGroup.Proj4Projection);
            sw.WriteLine("<begin_xyz>");

            try
            {
                foreach (GdalRasterLayerCachingProxy layer in rasterGroup.Layers)
                {
                    // Samples sit at cell centres, offset by half a ground sample distance. With a
                    // GSD of 30 and xmin of 0, x runs 15, 45, 75 and so on.
                    double offset = layer.GSD / 2d;
                    double xmin;
                    double xmax;
                    double ymin;
                    double ymax;
                    if (envelope == null)
                    {
                        xmin = layer.Envelope.MinX;
                        xmax = layer.Envelope.MaxX;
                        ymin = layer.Envelope.MinY;
                        ymax = layer.Envelope.MaxY;
                    }
                    else
                    {
                        // When an envelope is given, only its overlap with the layer is sampled.
                        // If the two do not overlap, the minimum exceeds the maximum and the loops
                        // run zero times.
                        xmin = Math.Max(layer.Envelope.MinX, envelope.MinX);
                        xmax = Math.Min(layer.Envelope.MaxX, envelope.MaxX);
                        ymin = Math.Max(layer.Envelope.MinY, envelope.MinY);
                        ymax = Math.Min(layer.Envelope.MaxY, envelope.MaxY);
                    }

                    for (double x = xmin + offset; x <= xmax - offset; x = x + layer.GSD)
                    {
                        for (double y = ymin + offset; y <= ymax - offset; y = y + layer.GSD)
                        {
                            FeatureDataSet fds = new FeatureDataSet();
                            Point p = new Point(x, y);
                            layer.InnerLayer.ExecuteIntersectionQuery(p, fds);

                            if (fds.Tables.Count > 0)
                            {
                                // The sampled value is the third item of the first row in the
                                // first table that the point query returns.
                                double value = Convert.ToDouble((fds.Tables[0] as FeatureDataTable).Rows[0].ItemArray[2]);
                                if (value >= minValue)
                                {
                                    sw.WriteLine(x + " " + y + " " + value);
                                }
                            }
                        }

                        // The percentage is the share of the area's width done within the current
                        // layer, so it restarts for each layer.
                        progress.Report(new Tuple<int, string>(Convert.ToInt32(((x + offset - xmin) / (xmax - xmin)) * 100.0), "Processing data"));

                        // Cancellation is checked once after each column of x values.
                        if (cts.IsCancellationRequested)
                        {
                            result = "Canceled";
                            sw.WriteLine("<end_xyz>");
                            sw.Close();
                            sw.Dispose();

                            return result;
                        }
                    }
                }

                sw.WriteLine("<end_xyz>");
                sw.Close();
                sw.Dispose();
            }
            catch (Exception ex)
            {
                // The exception's message and stack trace become the return value.
                return ex.ToString();
            }

            return result;
        }
    }
}

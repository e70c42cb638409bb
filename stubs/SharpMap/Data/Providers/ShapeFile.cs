// Stand-in for SharpMap's SharpMap.Data.Providers.ShapeFile: reads an ESRI shapefile (.shp/.shx/.dbf,
// optional .prj) through NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Data;
using System.IO;
using DotSpatial.Projections;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;

namespace SharpMap.Data.Providers
{
    public class ShapeFile : IProvider, IDisposable
    {
        private readonly string filename;
        private ShapefileReader reader;

        public ShapeFile(string filename)
        {
            this.filename = filename;
        }

        /// <summary>The projection in the .prj file beside the shapefile; null when there is none.</summary>
        public ProjectionInfo CoordinateSystem
        {
            get
            {
                string prj = Path.ChangeExtension(filename, ".prj");
                if (!File.Exists(prj))
                    return null;
                string proj4 = SharpMap.Layers.Gdal.WktToProj4(File.ReadAllText(prj).Trim());
                return proj4.Length == 0 ? null : ProjectionInfo.FromProj4String(proj4);
            }
        }

        public bool IsOpen
        {
            get { return reader != null; }
        }

        public void Open()
        {
            if (reader == null)
                reader = Shapefile.OpenRead(filename);
        }

        public void Close()
        {
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>The extent stored in the .shp header.</summary>
        public Envelope GetExtents()
        {
            if (reader != null)
                return reader.BoundingBox;
            using (var r = Shapefile.OpenRead(filename))
                return r.BoundingBox;
        }

        /// <summary>Adds a table of the features whose bounding box intersects box.</summary>
        public void ExecuteIntersectionQuery(Envelope box, FeatureDataSet ds)
        {
            ds.Tables.Add(Query(box, null));
        }

        /// <summary>Adds a table of the features whose geometry intersects geom.</summary>
        public void ExecuteIntersectionQuery(IGeometry geom, FeatureDataSet ds)
        {
            ds.Tables.Add(Query(geom.EnvelopeInternal, geom));
        }

        private FeatureDataTable Query(Envelope box, IGeometry geom)
        {
            if (reader == null)
                throw new InvalidOperationException("An attempt was made to read from a closed datasource");

            var table = new FeatureDataTable(Path.GetFileNameWithoutExtension(filename));
            for (int i = 0; i < reader.Fields.Count; i++)
                table.Columns.Add(reader.Fields[i].Name, typeof(object));

            // A fresh reader for each query (the package's Restart does not rewind the .dbf).
            reader.Dispose();
            reader = Shapefile.OpenRead(filename);
            while (reader.Read(out bool deleted))
            {
                var g = reader.Geometry;
                // As SharpMap reads them: a one-part polyline or polygon is a LineString or Polygon.
                if ((g is IMultiLineString || g is IMultiPolygon) && g.NumGeometries == 1)
                    g = g.GetGeometryN(0);
                if (deleted || g == null || g.IsEmpty || !box.Intersects(g.EnvelopeInternal))
                    continue;
                if (geom != null && !geom.Intersects(g))
                    continue;

                var row = table.NewRow();
                for (int i = 0; i < reader.Fields.Count; i++)
                    row[i] = reader.Fields[i].Value ?? DBNull.Value;
                row.Geometry = g;
                table.Rows.Add(row);
            }
            return table;
        }
    }
}

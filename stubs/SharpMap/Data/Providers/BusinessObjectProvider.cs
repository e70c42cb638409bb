// Stand-in for SharpMap's BusinessObjectProvider<T>: a vector data source over a list of objects
// that carry their shape in a public Geometry property.
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using SharpMap.Data;

namespace SharpMap.Data.Providers
{
    public class BusinessObjectProvider<T> : IProvider where T : class
    {
        private static readonly PropertyInfo GeometryProperty = typeof(T).GetProperty("Geometry");

        private readonly IList<T> businessObjects;

        public BusinessObjectProvider(BindingList<T> businessObjects)
        {
            this.businessObjects = businessObjects;
        }

        private IGeometry GetGeometry(T item)
        {
            return GeometryProperty == null ? null : GeometryProperty.GetValue(item) as IGeometry;
        }

        public Envelope GetExtents()
        {
            var extents = new Envelope();
            foreach (var item in businessObjects)
            {
                var g = GetGeometry(item);
                if (g != null)
                    extents.ExpandToInclude(g.EnvelopeInternal);
            }
            return extents;
        }

        public void ExecuteIntersectionQuery(Envelope box, FeatureDataSet ds)
        {
            var table = new FeatureDataTable(typeof(T).Name);
            table.Columns.Add("Object", typeof(T));
            foreach (var item in businessObjects)
            {
                var g = GetGeometry(item);
                if (g == null || !box.Intersects(g.EnvelopeInternal))
                    continue;
                var row = table.NewRow();
                row[0] = item;
                row.Geometry = g;
                table.Rows.Add(row);
            }
            ds.Tables.Add(table);
        }
    }
}

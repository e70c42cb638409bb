// The program's own NHibernate user type (009 maps
// WaterBaseElement.Geometry with it): stores a geometry as its WKT text in one text column.
using System;
using System.Data;
using System.Data.Common;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NHibernate;
using NHibernate.Engine;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;

namespace PT.FrameworkIntegration.DAL
{
    /// <summary>
    /// NHibernate gets the geometry back from one text column through WKTReader and writes it
    /// through WKTWriter. Because IsMutable is true, NHibernate keeps a DeepCopy snapshot of the
    /// loaded value and detects changes by comparing it with the current value through Equals.
    /// </summary>
    public class GeometryWKTMapper : IUserType
    {
        public SqlType[] SqlTypes
        {
            get { return new SqlType[] { new StringClobSqlType() }; }
        }

        public Type ReturnedType
        {
            get { return typeof(Geometry); }
        }

        public bool IsMutable
        {
            get { return true; }
        }

        public new bool Equals(object x, object y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            // EqualsExact compares vertices in order, so the same shape stored with a different
            // starting vertex counts as changed, and the row is written again on flush.
            return ((Geometry)x).EqualsExact((Geometry)y);
        }

        public int GetHashCode(object x)
        {
            return x.GetHashCode();
        }

        public object NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, object owner)
        {
            object text = NHibernateUtil.StringClob.NullSafeGet(rs, names[0], session);
            return text == null ? null : new WKTReader().Read((string)text);
        }

        public void NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session)
        {
            // WKTWriter(3) writes three ordinates, so the z values of the geometry survive the
            // trip through the text column.
            object text = value == null ? null : new WKTWriter(3).Write((Geometry)value);
            NHibernateUtil.StringClob.NullSafeSet(cmd, text, index, session);
        }

        public object DeepCopy(object value)
        {
            // A real copy keeps NHibernate's snapshot apart from the entity's geometry, so an
            // in-place edit of the coordinates still shows up as dirty.
            return value == null ? null : ((Geometry)value).Copy();
        }

        public object Replace(object original, object target, object owner)
        {
            return DeepCopy(original);
        }

        public object Assemble(object cached, object owner)
        {
            return DeepCopy(cached);
        }

        public object Disassemble(object value)
        {
            return DeepCopy(value);
        }
    }
}

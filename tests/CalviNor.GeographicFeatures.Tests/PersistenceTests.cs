/*
 * Saves a GeoReferenceBase and a RasterMapCollection holding two RasterMap items through the
 * shared DAL manager's session scope, then reads them back in a second scope. First it builds an
 * NHibernate configuration from this assembly's mapping attributes and runs SchemaUpdate against
 * the same PostgreSQL connection string, so the tables exist. Because the first scope commits
 * before the second opens, the reads come from the database and not from the first session's
 * cache.
 */
using System.Linq;
using CalviNor.BDManager;
using CalviNor.GeographicFeatures.Domain;
using NetTopologySuite.Geometries;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.Attributes;
using NHibernate.Tool.hbm2ddl;
using PT.FrameworkIntegration.DAL;
using Xunit;
using Types = CalviNor.GeographicFeatures.Domain.GeoReferenceBase.GeoReferenceBaseTypes;

namespace CalviNor.GeographicFeatures.Tests
{
    public class PersistenceTests
    {
        [Fact]
        public void FeaturesAndRasterMapsSaveAndLoadThroughTheDALManager()
        {
            // The tables of this assembly, created when missing (other parts' tables are left alone).
            Configuration cfg = new Configuration();
            // The PostgreSQL dialect and the Npgsql driver match the connection string taken from
            // BDManagerBaseClassNH.
            cfg.SetProperty(Environment.Dialect, typeof(PostgreSQL83Dialect).AssemblyQualifiedName);
            cfg.SetProperty(Environment.ConnectionDriver, typeof(NpgsqlDriver).AssemblyQualifiedName);
            cfg.SetProperty(Environment.ConnectionString, BDManagerBaseClassNH.ConnectionString);
            // HbmSerializer turns the NHibernate.Mapping.Attributes on the assembly's classes into
            // mapping XML.
            cfg.AddInputStream(HbmSerializer.Default.Serialize(typeof(GeoReferenceBase).Assembly));
            // Execute(false, true) prints no script and applies the changes to the database.
            new SchemaUpdate(cfg).Execute(false, true);

            BDManagerBaseClass.CompanyType = BDManagerBaseClass.CompanyTypes.ActionModulers;
            object geoId, collectionId;
            using (ISessionScope scope = BDManagerBaseClass.Instance.NewISessionScope(true))
            {
                // Session.Save returns the generated identifier, which is kept for Get in the
                // second scope.
                geoId = scope.Session.Save(new GeoReferenceBase("Tagus", "river", Types.WaterBodies, new Point(1, 2)));
                var collection = new RasterMapCollection("Ortho") { MaxVisibility = 5000 };
                collection.AddRasterMap(new RasterMap("/maps/a.tif"));
                collection.AddRasterMap(new RasterMap("/maps/b.tif"));
                collectionId = scope.Session.Save(collection);
                scope.CommitAndClose();
            }
            using (ISessionScope scope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                var geoRef = scope.Session.Get<GeoReferenceBase>(geoId);
                // The name joined with the type's enum name.
                Assert.Equal("Tagus (WaterBodies)", geoRef.UniqueName);
                Assert.Equal("river", geoRef.Description);
                // EqualsExact compares coordinates, since the loaded geometry is a different
                // object.
                Assert.True(geoRef.Geometry.EqualsExact(new Point(1, 2)));

                var collection = scope.Session.Get<RasterMapCollection>(collectionId);
                Assert.Equal(5000, collection.MaxVisibility);
                // Sorted because the order of the loaded collection is not asserted.
                Assert.Equal(new[] { "/maps/a.tif", "/maps/b.tif" }, collection.RasterMaps.Select(r => r.Path).OrderBy(p => p));
                // Within one session NHibernate gives one object per row, so the back reference is
                // the same collection instance.
                Assert.Same(collection, collection.RasterMaps[0].RasterMapCollection);
            }
        }
    }
}

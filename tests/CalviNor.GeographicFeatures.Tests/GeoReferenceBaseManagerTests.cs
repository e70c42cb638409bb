/*
 * Tests GeoReferenceBaseManager writing its provider list to an XML config file and loading it
 * back, then answering type, envelope and name queries across every provider. Save writes the
 * config, Load builds a new manager from it, and the queries read the shapefiles that the loaded
 * providers point at. A missing or malformed config yields a manager with no providers rather than
 * an exception.
 */
using System.IO;
using System.Linq;
using CalviNor.GeographicFeatures.Business;
using CalviNor.GeographicFeatures.Domain;
using Xunit;
using ProviderTypes = CalviNor.GeographicFeatures.Domain.GeoReferenceBaseProviderInfo.ProviderTypes;
using Types = CalviNor.GeographicFeatures.Domain.GeoReferenceBase.GeoReferenceBaseTypes;

namespace CalviNor.GeographicFeatures.Tests
{
    public class GeoReferenceBaseManagerTests
    {
        [Fact]
        public void SavesLoadsAndQueriesItsProviders()
        {
            string dir = Shapefiles.NewFolder();
            var manager = new GeoReferenceBaseManager();
            // Roads: R1 at (0, 0) and R2 at (10, 10).
            manager.AddProvider(new GeoReferenceBaseProviderInfo(Shapefiles.Write(dir, "roads", "R1", "R2"), "DESC", "NAME", null, Types.Roads, ProviderTypes.ESRIShapeFile));
            // Schools typed Education: S1 at (0, 0) and a second R1 at (10, 10), so the name R1
            // exists under two types.
            manager.AddProvider(new GeoReferenceBaseProviderInfo(Shapefiles.Write(dir, "schools", "S1", "R1"), "NAME", Types.Education, ProviderTypes.ESRIShapeFile, 0, false));
            string config = Path.Combine(dir, "GeoReferenceBaseManager.config");
            manager.Save(config);
            // The type is written by its enum name.
            Assert.Contains("<Type>Education</Type>", File.ReadAllText(config));

            var loaded = GeoReferenceBaseManager.Load(config);

            Assert.Equal(2, loaded.Providers.Count);
            Assert.Equal(new[] { "R1", "R2" }, loaded.GetByType(Types.Roads).Select(g => g.Name));
            // The box 5 to 15 holds only R2 among the roads.
            Assert.Equal(new[] { "R2" }, loaded.GetByTypeInEnvelope(Types.Roads, Shapefiles.Box(5, 15, 5, 15)).Select(g => g.Name));
            // A box round the origin picks the first point of each file, one from each provider.
            Assert.Equal(new[] { "R1", "S1" }, loaded.GetInEnvelope(Shapefiles.Box(-1, 1, -1, 1)).Select(g => g.Name));
            var byName = loaded.GetByTypeAndByName(Types.Education, "R1");
            Assert.Equal(Types.Education, byName.Single().GeoReferenceBaseType);
            // An X of 10 shows this is the Education R1, not the road R1 at the origin.
            Assert.Equal(10, ((IPoint)byName[0].Geometry).X);
        }

        [Fact]
        public void LoadOfAMissingOrBrokenFileGivesAnEmptyManager()
        {
            string dir = Shapefiles.NewFolder();
            string broken = Path.Combine(dir, "broken.config");
            // Unclosed elements make this XML malformed.
            File.WriteAllText(broken, "<GeoReferenceBaseManager><Providers>");

            Assert.Empty(GeoReferenceBaseManager.Load(Path.Combine(dir, "missing.config")).Providers);
            Assert.Empty(GeoReferenceBaseManager.Load(broken).Providers);
        }
    }
}

/*
 * Tests ESRIShapeFileProvider on point shapefiles from the Shapefiles helper, in which feature i
 * lies at (i*10, i*10). One test reads all features, maps the NAME and DESC columns onto names and
 * descriptions, and filters by an envelope. The other rewrites the file between reads to show that
 * a caching provider keeps returning its first list while an uncached one reads the file again.
 */
using System.Linq;
using CalviNor.GeographicFeatures.Domain;
using Xunit;
using Types = CalviNor.GeographicFeatures.Domain.GeoReferenceBase.GeoReferenceBaseTypes;

namespace CalviNor.GeographicFeatures.Tests
{
    public class ESRIShapeFileProviderTests
    {
        [Fact]
        public void ReadsAllFeaturesAndThoseInAnEnvelopeFromTheNamedColumns()
        {
            string shp = Shapefiles.Write(Shapefiles.NewFolder(), "roads", "A1", "A2", "A3");
            // Names come from NAME and descriptions from DESC, as the assertions below show, and
            // every feature gets the type Roads.
            var provider = new ESRIShapeFileProvider(new GeoReferenceBaseProviderInfo(shp, "DESC", "NAME", null,
                Types.Roads, GeoReferenceBaseProviderInfo.ProviderTypes.ESRIShapeFile));

            var all = provider.GetAll();
            Assert.Equal(new[] { "A1", "A2", "A3" }, all.Select(g => g.Name));
            Assert.Equal("A2 desc", all[1].Description);
            Assert.All(all, g => Assert.Equal(Types.Roads, g.GeoReferenceBaseType));
            // The second feature is the point at (10, 10).
            Assert.Equal(10, ((IPoint)all[1].Geometry).X);

            // The box 5 to 25 on both axes holds the points at (10, 10) and (20, 20) but not the
            // one at (0, 0).
            var inBox = provider.GetAllInEnvelope(Shapefiles.Box(5, 25, 5, 25));
            Assert.Equal(new[] { "A2", "A3" }, inBox.Select(g => g.Name));
        }

        [Fact]
        public void CachedProviderKeepsItsFirstReadAndUncachedRereadsTheFile()
        {
            string dir = Shapefiles.NewFolder();
            string shp = Shapefiles.Write(dir, "farms", "F1");
            // The last argument turns caching on here and off for the other provider.
            var cached = new ESRIShapeFileProvider(new GeoReferenceBaseProviderInfo(shp, "NAME", Types.Farm,
                GeoReferenceBaseProviderInfo.ProviderTypes.ESRIShapeFile, 0, true));
            var uncached = new ESRIShapeFileProvider(new GeoReferenceBaseProviderInfo(shp, "NAME", Types.Farm,
                GeoReferenceBaseProviderInfo.ProviderTypes.ESRIShapeFile, 0, false));
            var first = cached.GetAll();
            Assert.Single(uncached.GetAll());
            // No description column configured: descriptions stay empty.
            Assert.Equal("", first[0].Description);

            // Overwrites the file with two features.
            Shapefiles.Write(dir, "farms", "F1", "F2");

            // The cached provider returns the very list object it read first.
            Assert.Same(first, cached.GetAll());
            Assert.Single(cached.GetAll());
            Assert.Equal(2, uncached.GetAll().Count);
        }
    }
}

/*
 * Tests the static type helpers of GeoReferenceBase, the name check of ObjectValidator, and
 * UniqueName, which joins the name with the type in parentheses.
 */
using CalviNor.GeographicFeatures.Business;
using CalviNor.GeographicFeatures.Domain;
using Xunit;
using Types = CalviNor.GeographicFeatures.Domain.GeoReferenceBase.GeoReferenceBaseTypes;

namespace CalviNor.GeographicFeatures.Tests
{
    public class GeoReferenceBaseTests
    {
        [Fact]
        public void TypeLabelsComeFromTheResources()
        {
            Assert.Equal("Roads", GeoReferenceBase.GetTypeDescription(Types.Roads));
            // Labels need not match enum names: WaterBodies is shown as Water Points.
            Assert.Equal("Water Points", GeoReferenceBase.GetTypeDescription(Types.WaterBodies));
            // There are 18 categories in all.
            Assert.Equal(18, GeoReferenceBase.GetAllTypesValues().Count);
            // The lookup goes by label, not by enum name.
            Assert.Equal(Types.IrrigationZones, GeoReferenceBase.GetTypeByString("Irrigation Zones"));
            // Text of no category falls back to the first one.
            Assert.Equal(Types.Buildings, GeoReferenceBase.GetTypeByString("Nothing"));
        }

        [Fact]
        public void ValidatorRejectsAnEmptyName()
        {
            // The validator returns a message for a bad object and an empty string for a valid
            // one.
            Assert.Equal("No name given", ObjectValidator.ValidateGeoReferenceBase(new GeoReferenceBase(""), null));
            Assert.Equal("", ObjectValidator.ValidateGeoReferenceBase(new GeoReferenceBase("Lisbon"), null));
        }

        [Fact]
        public void UniqueNameFollowsNameAndType()
        {
            var geoRef = new GeoReferenceBase("Lisbon", "", Types.Roads, null);
            Assert.Equal("Lisbon (Roads)", geoRef.UniqueName);
            // UniqueName follows the current type, so it changes when the type does.
            geoRef.GeoReferenceBaseType = Types.Farm;
            Assert.Equal("Lisbon (Farm)", geoRef.UniqueName);
        }
    }
}

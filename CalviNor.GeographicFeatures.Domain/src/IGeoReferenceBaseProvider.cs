/*
 * Contract for sources that return geographic features, either all of them or only those
 * intersecting a given geometry.
 */
using System.Collections.Generic;
using GeoAPI.Geometries;

namespace CalviNor.GeographicFeatures.Domain
{
    public interface IGeoReferenceBaseProvider
    {
        IList<GeoReferenceBase> GetAll();
        IList<GeoReferenceBase> GetAllInEnvelope(IGeometry envelope);
    }
}

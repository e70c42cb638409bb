/*
 * Checks a georeference entry and returns an error message, or an empty string when it passes.
 */
using System.Collections.Generic;
using CalviNor.GeographicFeatures.Domain;

namespace CalviNor.GeographicFeatures.Business
{
    public static class ObjectValidator
    {
        /// <summary>
        /// Only the name is checked; the list argument is never read.
        /// </summary>
        public static string ValidateGeoReferenceBase(GeoReferenceBase geoRef,IList<GeoReferenceBase> geoReferenceBases)
        {
            if (string.IsNullOrEmpty(geoRef.Name))
                return "No name given";
            return string.Empty;

        }
    }
}

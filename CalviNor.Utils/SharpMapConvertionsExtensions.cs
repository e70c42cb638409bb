// GeoJSON text through NetTopologySuite.IO.GeoJSON.
using System.IO;
using NetTopologySuite.IO;
using Newtonsoft.Json;

namespace CalviNor.Utils
{
    public static class SharpMapConvertionsExtensions
    {
        public static string ToGeoJSON(this IGeometry geometry)
        {
            var writer = new GeoJsonWriter();
            return writer.Write(geometry);
        }

        /// <summary>The geometry of a GeoJSON text; null for null or empty text.</summary>
        public static IGeometry ToGeoAPIGeometry(this string geoJson)
        {
            if (string.IsNullOrEmpty(geoJson)) return null;
            var reader = new GeoJsonReader();
            return reader.Read<IGeometry>(geoJson);
        }
    }
}

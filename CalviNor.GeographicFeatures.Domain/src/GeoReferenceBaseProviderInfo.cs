/*
 * Settings describing one source of geographic features: the file or dataset to read, the
 * attribute columns that hold names and descriptions, the category the features get, the provider
 * kind, a spatial reference ID and whether results are cached. ESRIShapeFileProvider reads
 * FileName, NameProperty, DescriptionProperty, Type and CacheObjects from it.
 */
using System;
using System.Xml.Serialization;

namespace CalviNor.GeographicFeatures.Domain
{
    [Serializable]
    public class GeoReferenceBaseProviderInfo
    {
        public enum ProviderTypes
        {
            ESRIShapeFile,
            ESRIGeoDataBase,
            PortugalDB,
        }

        public string FileName { get; set; }
        public string DatasetPath { get; set; }
        public string DescriptionProperty { get; set; }
        public string NameProperty { get; set; }
        public GeoReferenceBase.GeoReferenceBaseTypes Type { get; set; }
        public GeoReferenceBaseProviderInfo.ProviderTypes ProviderType { get; set; }
        /// <summary>
        /// Holds the live provider object, which is left out of XML serialization, so only the
        /// plain settings are written.
        /// </summary>
        [XmlIgnore()]
        public IGeoReferenceBaseProvider GeoReferenceBaseProvider { get; set; }
        public int SRID { get; set; }
        public bool CacheObjects { get; set; }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor; this one leaves CacheObjects false and
        /// every string null.
        /// </summary>
        public GeoReferenceBaseProviderInfo()
        { }

        public GeoReferenceBaseProviderInfo(string FileName, string DescriptionProperty, string NameProperty, string TypeProperty,
            GeoReferenceBase.GeoReferenceBaseTypes GeoType, GeoReferenceBaseProviderInfo.ProviderTypes ProviderType)
        {
            this.FileName = FileName;
            this.DescriptionProperty = DescriptionProperty;
            this.NameProperty = NameProperty;
            this.Type = GeoType;
            this.ProviderType = ProviderType;
            // Caching is on by default in this constructor and the next.
            this.CacheObjects = true;
        }

        public GeoReferenceBaseProviderInfo(string FileName, string DatasetPath, string DescriptionProperty,
            string NameProperty, string TypeProperty, GeoReferenceBase.GeoReferenceBaseTypes GeoType,
            GeoReferenceBaseProviderInfo.ProviderTypes ProviderType)
        {
            this.FileName = FileName;
            this.DatasetPath = DatasetPath;
            this.DescriptionProperty = DescriptionProperty;
            this.NameProperty = NameProperty;
            this.Type = GeoType;
            this.ProviderType = ProviderType;
            this.CacheObjects = true;
        }

        /// <summary>
        /// Takes caching and SRID explicitly and leaves DescriptionProperty null, so a shapefile
        /// provider built from these settings gives empty descriptions.
        /// </summary>
        public GeoReferenceBaseProviderInfo(string fileName, string nameProperty, GeoReferenceBase.GeoReferenceBaseTypes geoType, ProviderTypes providerType, int srid, bool cacheObj)
        {
            FileName = fileName;
            NameProperty = nameProperty;
            Type = geoType;
            ProviderType = providerType;
            SRID = srid;
            this.CacheObjects = cacheObj;
        }
    }
}

/*
 * Persisted record of one raster map file path, owned by a RasterMapCollection through a required
 * many-to-one link.
 */
using NHibernate.Mapping.Attributes;

namespace CalviNor.GeographicFeatures.Domain
{
    [ClassAttribute(DynamicUpdate = true)]
    public class RasterMap
    {
        [IdAttribute(Name = "ID")]
        [GeneratorAttribute(1, Class = "native")]
        public virtual long ID { get; set; }

        [PropertyAttribute]
        public virtual string Path { get; set; }

        /// <summary>
        /// NotNull means a map must be attached to a collection before it is saved, for example
        /// through RasterMapCollection.AddRasterMap.
        /// </summary>
        [ManyToOneAttribute(Name = "RasterMapCollection", Column = "RASTERMAPCOLLECTION_ID", NotNull = true)]
        public virtual RasterMapCollection RasterMapCollection { get; set; }

        public RasterMap()
        { }

        public RasterMap(string path):this()
        {
            this.Path = path;
        }
    }
}

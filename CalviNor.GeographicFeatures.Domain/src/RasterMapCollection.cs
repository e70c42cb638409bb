/*
 * Persisted named group of raster maps with a minimum and maximum visibility value. The collection
 * owns its maps, and adding a map sets both sides of the link.
 */
using System.Collections.Generic;
using NHibernate.Mapping.Attributes;

namespace CalviNor.GeographicFeatures.Domain
{
    [ClassAttribute(DynamicUpdate = true)]
    public class RasterMapCollection
    {
        [IdAttribute(Name = "ID")]
        [GeneratorAttribute(1, Class = "native")]
        public virtual long ID { get; set; }

        [PropertyAttribute]
        public virtual string CollectionName { get; set; }

        [PropertyAttribute]
        public virtual double MinVisibility { get; set; }

        [PropertyAttribute]
        public virtual double MaxVisibility { get; set; }

        /// <summary>
        /// Inverse=true leaves the foreign key to the RasterMap side, and all-delete-orphan deletes
        /// any map removed from this list.
        /// </summary>
        [BagAttribute(Name = "RasterMaps", Inverse = true, Cascade = "all-delete-orphan")]
        [KeyAttribute(1, Column = "RASTERMAPCOLLECTION_ID")]
        [OneToManyAttribute(2, ClassType = typeof(RasterMap))]
        public virtual IList<RasterMap> RasterMaps { get; set; }

        public RasterMapCollection()
        {
            RasterMaps = new List<RasterMap>();
            this.MinVisibility = 0;
            // A new collection spans the widest non-negative range, from 0 to double.MaxValue.
            this.MaxVisibility = double.MaxValue;
        }

        public RasterMapCollection(string name)
            : this()
        {
            this.CollectionName = name;
        }

        public virtual void AddRasterMap(RasterMap rm)
        {
            RasterMaps.Add(rm);
            // The back reference must be set, because the inverse bag does not write the foreign
            // key itself.
            rm.RasterMapCollection = this;
        }
    }
}

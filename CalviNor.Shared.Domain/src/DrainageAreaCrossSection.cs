using System;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;


namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// A DrainageArea CrossSection Object
    /// </summary>
    [Serializable]
    public class DrainageAreaCrossSection
    {

        /// <summary>
        /// A parameterless constructor is needed for serialization; it leaves DrainageArea at 0 and
        /// CrossSection at null.
        /// </summary>
        public DrainageAreaCrossSection()
        {
        }
        /// <summary>
        /// A DrainageArea CrossSection Object Constructor
        /// </summary>
        /// <param name="area">The Drainage Area</param>
        /// <param name="section">The CrossSection Instance</param>
        public DrainageAreaCrossSection(double area, CrossSection section)
        {
            this.DrainageArea = area;
            this.CrossSection = section;
        }

        /// <summary>
        /// Gets or sets the drainage area.
        /// </summary>
        public double DrainageArea { get; set; }

        /// <summary>
        /// Gets or sets the cross section.
        /// </summary>
        public CrossSection CrossSection { get; set; }
    }
}

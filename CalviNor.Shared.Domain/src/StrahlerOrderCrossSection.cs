using System;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Relates Strahler order with a 1D CrossSection
    /// </summary>
    [Serializable]
    public class StrahlerOrderCrossSection
    {
        /// <summary>
        /// Creates an empty StrahlerOrderCrossSectionInstance
        /// </summary>
        public StrahlerOrderCrossSection()
        {
        }
        /// <summary>
        /// Creates a StrahlerOrderCrossSectionInstance with order and cross section
        /// </summary>
        /// <param name="order">The strahler order</param>
        /// <param name="section">The cross section</param>
        public StrahlerOrderCrossSection(int order, CrossSection section)
        {
            // Simple value pair. The order and the section are stored as given, with no check.
            this.StrahlerOrder = order;
            this.CrossSection = section;
        }

        /// <summary>
        /// Gets or sets the strahler order
        /// </summary>
        public int StrahlerOrder { get; set; }
        /// <summary>
        /// Gets or sets the cross section
        /// </summary>
        public CrossSection CrossSection { get; set; }
    }
}

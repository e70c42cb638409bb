using System.Collections;
using System.Collections.Generic;

namespace CalviNor.HydraulicStructures.Domain
{
    /// <summary>
    /// XData and YData are separate lists that start null. Nothing here pairs them or checks that
    /// they have equal length.
    /// </summary>
    public class DataCurve
    {
        /// <summary>
        /// Maps to the SWMM_CURVE field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual string CurveName { get; set; }

        /// <summary>
        /// Maps to the SWMM_XDATA field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public IList<double> XData { get; set; }

        /// <summary>
        /// Maps to the SWMM_YDATA field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public IList<double> YData { get; set; }
    }
}

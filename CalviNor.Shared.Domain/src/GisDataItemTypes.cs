using System;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Contains the different file types that Enjoy  your IKM Desktop Project  can open.
    /// </summary>
    public enum GisDataItemTypes
    {
        /// <summary>
        /// Grid type
        /// </summary>
        Grid,
        /// <summary>
        /// Grid data type
        /// </summary>
        GridData,
        /// <summary>
        /// Drainade network type
        /// </summary>
        DrainageNetwork,
        /// <summary>
        /// Measured Cross Section
        /// </summary>
        MeasuredCrossSection,
        /// <summary>
        /// Points in 3D (XYZ)
        /// </summary>
        XYZPoints,
        /// <summary>
        /// Polygons of PLA language
        /// </summary>
        [Obsolete]
        ASCIIPolygons,
        /// <summary>
        /// HDF Grid data
        /// </summary>
        HDFGridData,
        /// <summary>
        /// ESRI shape file
        /// </summary>
        ShapeFile,
        /// <summary>
        /// Vector based file
        /// </summary>
        NamedGeometryLayer
    }
}

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Contains the different file types that Visual Hydrodynamics can open or import.
    /// </summary>
    public enum FileTypes
    {
        /// <summary>
        /// No specific file type
        /// </summary>
        None,
        /// <summary>
        /// <para>ASCII file format containing the bathymetry values</para>
        /// </summary>
        XYZFile,
        /// <summary>
        /// <para>ASCII file format containing the coostruction of the mesh, including geographical coordinates and connectivities</para>
        /// <para>It is the preferred way to define a mesh in CalviNor 9 Seas Flow.</para>
        /// </summary>
        GridFile,
        /// <summary>
        /// <para>ASCII file for defining the data of a mesh and/or the solution of the problem.</para>
        /// <para>It must be used in combination with GridFile</para>
        /// </summary>
        GridDataFile,
        /// <summary>
        /// <para>ASCII file for defining the drainage network for calculating the cross-shore transport in rivers due to floodings</para>
        /// <para>This file allows to reuse previously generated river-networks</para>
        /// </summary>
        DrainageNetwork,

        /// <summary>
        /// <para>Bianary file which stores data in a hierarchical structure. The internal structure is represented as file system</para>
        /// </summary>
        HDFFile = 7,

        /// <summary>
        /// XML file
        /// </summary>
        XMLFile,

        /// <summary>
        /// Data file
        /// </summary>
        DataFile,

        /// <summary>
        /// Spatial Data
        /// </summary>
        ShapeFile,

        /// <summary>
        /// Manages timeseries information
        /// </summary>
        TimeSeries,
        /// <summary>
        /// These members carry no explicit values, so they continue from HDFFile = 7.
        /// ZippedSolution is therefore 12 and InternetLink is 16. Inserting a member above them
        /// shifts every stored value.
        /// </summary>
        ZippedSolution,
        PDFFile,
        PowerPointShow,
        Video,
        InternetLink,
    }
}

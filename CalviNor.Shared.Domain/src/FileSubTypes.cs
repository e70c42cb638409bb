namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// In order to recognize the type of file reader we have a file type for 
    /// different readers and an enum for sub type
    /// </summary>
    public enum FileSubTypes
    {
        /// <summary>
        /// Values are implicit from 0 in declaration order, so reordering or inserting members
        /// changes any stored numbers.
        /// </summary>
        None,
        HDFGridData,
        HDFVectorField,
        HDFNetworkData,
        HDFNetworkVector,
        HDFParticle,
        HDFPolygons,
        NamedPoints,
        NamedLines,
        NamedPolygons,
    }
}

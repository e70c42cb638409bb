namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Data item that is backed by a file. Save writes to FileName.
    /// </summary>
    public interface IGisDataItem
    {
        /// <summary>
        /// Gets the full pathname to the instance file
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// Get the GisDataItemType
        /// </summary>
        GisDataItemTypes GisDataItemType { get; }

        /// <summary>
        /// Saves the instance in the corresponding Fileformat
        /// </summary>
        void Save();
    }
}

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Represents a HDF data group
    /// </summary>
    public class HDFDataGroup
    {
        /// <summary>
        /// Gets or sets the hdf file
        /// </summary>
        public HDFFile HdfFile { get; set; }
        /// <summary>
        /// Gets or sets the group name
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Creates an uninitialized HDFDataGroup
        /// </summary>
        public HDFDataGroup()
        {
        }
        /// <summary>
        /// Creates a HDFDataGroup with a group name
        /// </summary>
        /// <param name="newGroupName">The HDF group name</param>
        public HDFDataGroup(string newGroupName)
        {
            // HdfFile stays null until it is assigned separately.
            this.GroupName = newGroupName;
        }
    }
}

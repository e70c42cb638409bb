using System;
using NHibernate.Mapping.Attributes;
using System.Drawing;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Represents a list of recent files used by the application
    /// </summary>
    [Class(DynamicUpdate = true)]
    public class RecentFile
    {
        #region constructors

        /// <summary>
        /// Creates an uninitializedRecentFile
        /// </summary>
        public RecentFile() 
        {
        }

        /// <summary>
        /// Creates a RecentFile with a full path and Filetype
        /// </summary>
        /// <param name="fullPath">The file full path</param>
        /// <param name="fileType">The file type</param>
        public RecentFile(string fullPath, FileTypes fileType)
        {
            // LastAccessTime is not set here and keeps the default DateTime value.
            this.FullPath = fullPath;
            this.FileType = fileType;
        }

        /// <summary>
        /// Creates a RecentFile with a full path, Filetype and file sub type
        /// </summary>
        /// <param name="fullPath">The file full path</param>
        /// <param name="fileType">The file type</param>
        /// <param name="subType">The file sub type</param>
        public RecentFile(string fullPath, FileTypes fileType, FileSubTypes subType) 
            : this(fullPath,fileType) 
        {
            // Chains to the two-argument constructor so that the path and type are set first.
            this.FileSubType = subType;
        }
        #endregion

        #region public NH mapped properties

        /// <summary>
        /// Gets or sets the recent file instance database id
        /// </summary>
        [Id(1, Name = "ID")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        /// <summary>
        /// Gets or sets the full path to the file
        /// </summary>
        [Property]
        public virtual string FullPath { get; set; }
        
        /// <summary>
        /// Gets or sets the file type
        /// </summary>
        [Property]
        public virtual FileTypes FileType { get; set; }

        /// <summary>
        /// Gets or sets the file sub type
        /// </summary>
        [Property]
        public virtual FileSubTypes FileSubType { get; set; }

        /// <summary>
        /// Gets or sets the file last acess tiem date
        /// </summary>
        [Property]
        public virtual DateTime LastAccessTime { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets the file icon
        /// </summary>
        public virtual Image Icon { get; set; }
    }
}

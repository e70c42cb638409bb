/*
 * Maps a FileTypes value to a file-dialog filter string of "label|pattern" pairs, with an
 * all-files pair always last.
 */
namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Retrieves helpful information about the file types used in the system
    /// </summary>
    public static class FileTypeHelper
    {
        /// <summary>
        /// Any value without its own case, including ones added to FileTypes later, gets only the
        /// all-files filter.
        /// </summary>
        public static string GetDefaultFileFilter(FileTypes fileType)
        {
            switch (fileType)
            {
                case FileTypes.XYZFile:
                    return "XYZ Files|*.xyz|All Files|*.*";
                case FileTypes.GridFile:
                    return "Grid Files|*.grd|All Files|*.*";
                // GridDataFile and DataFile both match *.dat and differ only in their labels.
                case FileTypes.GridDataFile:
                    return "Grid Data Files|*.dat|All Files|*.*";
                case FileTypes.DrainageNetwork:
                    return "Drainage Network Files|*.dnt|All Files|*.*";
                case FileTypes.HDFFile:
                    return "HDF Files|*.hdf5|All Files|*.*";
                case FileTypes.XMLFile:
                    return "XML Files|*.xml|All Files|*.*";
                case FileTypes.DataFile:
                    return "Dat Files|*.dat|All Files|*.*";
				case FileTypes.ShapeFile:
					return "Shape Files|*.shp|All Files|*.*";
				// The wildcard matches any extension that begins with "sr".
				case FileTypes.TimeSeries:
					return "Time Series Files|*.sr*|All Files|*.*";
				case FileTypes.ZippedSolution:
					return "Zipped Solution|*.zip|All Files|*.*";
                // This is the all-files pair that every other case also ends with.
                default:
                    return "All Files|*.*";
            }
        }
    }
}

using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Represents the time series source used to define the values of a property
    /// </summary>
    [TypeConverter(typeof(Generic.ListExpandableConverter))]
    public class TimeSeriesInformation
    {
        /// <summary>
        /// Gets or sets the default value for a certain property, used if no file is defined
        /// </summary>
        /// <remarks>
        /// If a timeseries file is not defined uses this default value for the entire simulation
        /// </remarks>
        public virtual double DefaultValue { get; set; }
        /// <summary>
        /// Gets or sets the file path to the time series file
        /// </summary>
        [DisplayName("TimeSeries File")]
        [Description("A timeSeries file defining the values for this proerty")]
        [Generic.Interfaces.PathEditor.OfdParams("SRM Files (*.sr*)|*.sr*", "Select the TimeSeries file")]
        [Editor(typeof(Generic.Interfaces.PathEditor.PathEditor), typeof(UITypeEditor))]
        public virtual string TimeSeriesFilePath { get; set; }

        /// <summary>
        /// Gets or sets the column number to read from the timeseries file
        /// </summary>
        public virtual int ColumnNumber { get; set; }

    }
}

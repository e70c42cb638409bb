/*
 * Wraps one moving time series value for display, formatting its date, value and depth as strings;
 * only the parameterised constructor sets the wrapped value.
 */
using CalviNor.Shared.Domain;

using CalviNor.Utils;

namespace CalviNor.Shared.Business.Views
{
    public class MovingTimeSeriesValuesView
    {
        public string SeriesName { get; private set; }
        private MovingTimeSeriesValue movingTimeSeriesValue;

        public string InstantFormatted
        {
            get { return DateTimeManager.FormattedDate(movingTimeSeriesValue.DateTime, DateTimeManager.DateTimeFormats.FullDateWithDayOfWeek); }
        }

        public string ValueFormatted
        {
            // double.MinValue marks a value shown as "<LQ" instead of a number; any other value
            // uses two decimals in the PT number format.
            get { return movingTimeSeriesValue.Value != double.MinValue ? movingTimeSeriesValue.Value.ToString("N2", CultureManager.PTNumberFormat()) : "<LQ"; }
        }

        public string Depth
        {
            get { return movingTimeSeriesValue.Depth.ToString("N2"); }
        }

        public MovingTimeSeriesValuesView()
        {

        }

        public MovingTimeSeriesValuesView(MovingTimeSeriesValue movingTimeSeriesValue)
        {
            this.movingTimeSeriesValue = movingTimeSeriesValue;
        }
    }
}

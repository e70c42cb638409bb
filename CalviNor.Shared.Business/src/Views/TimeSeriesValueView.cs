/*
 * Display wrapper for one time series value: the constructor copies series name, parameter name,
 * numeric format and units from the value's series and parameter, and the getters format the
 * instant and the value when read.
 */
using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;
using CalviNor.Utils;

namespace CalviNor.Shared.Business.Views
{
    public class TimeSeriesValueView
    {
        public string SeriesName { get; private set; }
        private readonly TimeSeriesValue timeSeriesValue;
        private readonly bool showDetectionLimit;

        public string InstantFormatted
        {
            get { return DateTimeManager.FormattedDate(timeSeriesValue.Instant, DateTimeManager.DateTimeFormats.Datetime); }
        }

        public string ValueFormatted
        {
            // With detection limits on, GetLimitValueAndText builds the text from the value and
            // the parameter format and renders it in the PT culture; with them off,
            // GetLimitValue's result is formatted with NumericDisplayFormat alone.
            get { return showDetectionLimit 
                ? TimeSeriesValue.GetLimitValueAndText(timeSeriesValue.Value, NumericDisplayFormat).ToString(CultureManager.PTNumberFormat()) 
                : TimeSeriesValue.GetLimitValue(timeSeriesValue.Value).ToString(NumericDisplayFormat); }
        }

        public double Value
        {
            get { return timeSeriesValue.Value; }
        }

        public System.DateTime Instant
        {
            get { return timeSeriesValue.Instant; }
        }

        public string ParameterName { get; private set; }
        public string NumericDisplayFormat { get; private set; }
        public string Units { get; private set; }
        public string UnitsWithParenteses { get; private set; }
        
        /// <summary>
        /// Leaves every field unset, so reading InstantFormatted, ValueFormatted, Value or Instant
        /// on such an instance throws a NullReferenceException.
        /// </summary>
        public TimeSeriesValueView()
        {

        }

        public TimeSeriesValueView(TimeSeriesValue timeSeriesValue, bool showDetectionLimit)
        {   
            this.timeSeriesValue = timeSeriesValue;
            SeriesName = this.timeSeriesValue.TimeSeries.NameWithoutParameter;
            ParameterName = this.timeSeriesValue.TimeSeries.Parameter.DisplayName;
            NumericDisplayFormat = this.timeSeriesValue.TimeSeries.Parameter.NumericDisplayFormat;
            Units = this.timeSeriesValue.TimeSeries.Parameter.Units;
            this.showDetectionLimit = showDetectionLimit;

            // UnitsWithParenteses stays null when units are empty: units "mg/L" give "(mg/L)",
            // while "" gives null.
            if (!string.IsNullOrEmpty(Units))
            {
                UnitsWithParenteses = "(" + this.timeSeriesValue.TimeSeries.Parameter.Units + ")";
            }
        }
    }
}

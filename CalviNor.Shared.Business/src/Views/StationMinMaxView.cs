/*
 * Formats one station's minimum and maximum time-series values as display strings. The constructor
 * stores the series, both extreme values, the parameter, the numeric format and the
 * detection-limit flag. Each property then builds its text on every read: coordinates to four
 * decimals, instants in DateTimeManager's date-time format, and values either with detection-limit
 * text or with the display format plus units.
 */
using CalviNor.Shared.Domain;
using CalviNor.Utils;

namespace CalviNor.Shared.Business.Views
{
    /// <summary>
    /// Classe de suporte usada na apresentação dos resultados do min/max
    /// </summary>
    public class StationMinMaxView
    {
        CalviNor.Shared.Domain.Parameter parameter;
        TimeSeries ts;
        TimeSeriesValue minValue, maxValue;
        bool showDetectionLimit;

        public string StationName { get; private set; }
        /// <summary>
        /// "N4" gives four decimal places with group separators in the current culture.
        /// </summary>
        public string Latitude { get { return ts.Latitude.ToString("N4"); } }
        public string Longitude { get { return ts.Longitude.ToString("N4"); } }
        public string MinInstant { get { return DateTimeManager.FormattedDate(minValue.Instant, DateTimeManager.DateTimeFormats.Data_hora); } }
        public bool ShowDetectionLimit { private get; set; }
        public string NumericDisplayFormat { get; private set; }

        public string MinValue
        {
            get
            {
                var unitsText = "";
                // The suffix is only built for non-empty units, so units "mg/L" give " (mg/L)" and
                // null or "" give nothing.
                if (parameter.Units != null && parameter.Units.Length > 0)
                    unitsText = " (" + parameter.Units + ")";

                // The flag tested is the field set by the constructor. When it is true,
                // GetLimitValueAndText's result is formatted with the Portuguese number format and
                // no units suffix is added. Otherwise GetLimitValue's number uses
                // NumericDisplayFormat and is followed by the suffix.
                if (showDetectionLimit)
                    return TimeSeriesValue.GetLimitValueAndText(minValue.Value, NumericDisplayFormat).
                   ToString(CultureManager.PTNumberFormat());
                else
                    return TimeSeriesValue.GetLimitValue(minValue.Value).ToString(NumericDisplayFormat) + unitsText ;
            }
        }
        
        public string MaxInstant { get { return DateTimeManager.FormattedDate(maxValue.Instant, DateTimeManager.DateTimeFormats.Data_hora); } }
        /// <summary>
        /// Mirrors MinValue but reads maxValue, with the same units and detection-limit rules.
        /// </summary>
        public string MaxValue
        {
            get {
                var unitsText = "";
                if (parameter.Units != null && parameter.Units.Length > 0)
                    unitsText = " (" + parameter.Units + ")";

                if (showDetectionLimit)
                    return TimeSeriesValue.GetLimitValueAndText(maxValue.Value, NumericDisplayFormat).
                        ToString(CultureManager.PTNumberFormat());
                else
                    return TimeSeriesValue.GetLimitValue(maxValue.Value).ToString(NumericDisplayFormat) + unitsText;
            }
        }

        public StationMinMaxView()
        {
        }

        public StationMinMaxView(TimeSeries ts, TimeSeriesValue minValue, TimeSeriesValue maxValue, 
            Parameter p, string numericDisplayFormat, bool showDetectionLimit)
        {
            this.ts = ts;
            this.minValue = minValue;
            this.maxValue = maxValue;

            parameter = p;
            // The station name is copied once here, while the coordinates are read from the series
            // on each access.
            StationName = ts.NameWithoutParameter;
            NumericDisplayFormat = numericDisplayFormat;
            this.showDetectionLimit = showDetectionLimit;
        }
    }
}

/*
 * Turns a date into one of a fixed set of text layouts. All but the full form use the invariant
 * culture, so separators and digits do not change with the machine's culture.
 */
using System;
using System.Globalization;

namespace CalviNor.Utils
{
    public static class DateTimeManager
    {
        public enum DateTimeFormats
        {
            /// <summary>2020-03-01 14:30:00</summary>
            yyyy_MM_dd_HH_mm_ss,
            /// <summary>01-03-2020 14:30</summary>
            DateTime,
            /// <summary>01-03-2020 14:30</summary>
            Datetime,
            /// <summary>01/03/2020 14:30:00</summary>
            Data_hora,
            /// <summary>domingo, 1 de março de 2020 14:30</summary>
            FullDateWithDayOfWeek
        }

        public static string FormattedDate(DateTime date, DateTimeFormats format)
        {
            switch (format)
            {
                case DateTimeFormats.yyyy_MM_dd_HH_mm_ss:
                    return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case DateTimeFormats.Data_hora:
                    return date.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                case DateTimeFormats.FullDateWithDayOfWeek:
                    // Day and month names come from pt-PT, giving the Portuguese full form.
                    return date.ToString("dddd, d 'de' MMMM 'de' yyyy HH:mm", CultureManager.PTCulture);
                // DateTime and Datetime both land here, as does any other value, giving dd-MM-yyyy
                // HH:mm.
                default:
                    return date.ToString("dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture);
            }
        }
    }
}

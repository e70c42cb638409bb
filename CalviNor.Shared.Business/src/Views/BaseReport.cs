/*
 * Base report model that holds the reporting window and two logos; subclasses override
 * CalculateModel, call this base version first so StartInstant and FinalInstant are set, then load
 * their own data for that window.
 */
using System;
using CalviNor.Utils;

namespace CalviNor.Shared.Business.Views
{
    public class BaseReport
    {
        public DateTime StartInstant { get; set; }
        public DateTime FinalInstant { get; set; }
        public byte[] ApplicationLogo { get; set; }
        public byte[] ClientLogo { get; set; }

        /// <summary>
        /// Shared by all reports; CalculateModel copies the array references these hold at call
        /// time into the instance logos, so assigning a new array here later does not reach a
        /// report that was already calculated.
        /// </summary>
        public static byte[] ApplicationLogoStatic;
        public static byte[] ClientLogoStatic;

        public string StartInstantFormatted
        {
            get
            {
                // Dates on or before 1900-01-01, such as an unset DateTime (0001-01-01), show as
                // "Not defined".
                return StartInstant > new DateTime(1900, 1, 1)
                    ? DateTimeManager.FormattedDate(StartInstant, DateTimeManager.DateTimeFormats.Datetime)
                    : "Not defined";
            }
        }

        public string FinalInstantFormatted
        {
            get
            {
                // Mirrors the start check: dates on or after 2100-01-01, such as
                // DateTime.MaxValue, show as "Not defined".
                return FinalInstant < new DateTime(2100, 1, 1)
                    ? DateTimeManager.FormattedDate(FinalInstant, DateTimeManager.DateTimeFormats.Datetime)
                    : "Not defined";
            }
        }

        public BaseReport()
        {
        }

        public virtual void CalculateModel(DateTime startInstant, DateTime endInstant)
        {
            StartInstant = startInstant;
            FinalInstant = endInstant;
            ApplicationLogo = ApplicationLogoStatic;
            ClientLogo = ClientLogoStatic;
        }
    }
}

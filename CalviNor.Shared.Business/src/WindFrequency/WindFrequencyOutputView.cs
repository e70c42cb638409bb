/*
 * Reads a wind frequency output file into wind rose values and characteristic periods.
 * LoadFromFile has EnterData isolate the lines between <begin_windrose> and <end_windrose>, parses
 * each one, and releases that block. It then does the same for the wind analysis block. The two
 * blocks are always read in this order from a file opened for reading.
 */
using System;

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CalviNor.Utils;

namespace CalviNor.Shared.Business.WindFrequency
{
    public class WindFrequencyOutputView
    {
        public IList<WindRoseValue> WindRoseValues { get; set; }
        public IList<WindCaracteristicPeriod> WindCaracteristicPeriods { get; set; }

        public WindFrequencyOutputView()
        {
            WindRoseValues = new List<WindRoseValue>();
            WindCaracteristicPeriods = new List<WindCaracteristicPeriod>();
        }

        public static WindFrequencyOutputView LoadFromFile(string fileName)
        {
            var windFrequencyOutputView = new WindFrequencyOutputView();

            var enterData = new EnterData(fileName, FileAccess.Read, true);

            enterData.ExtractBlock("<begin_windrose>", "<end_windrose>");
            // Each windrose line holds whitespace-separated direction, percentage and average
            // velocity, for example "NNE 12.5 3.2"; extra columns are ignored, and fewer than
            // three throw IndexOutOfRangeException.
            for (var i = enterData.GetReadingLimits().StartLine; i <= enterData.GetReadingLimits().EndLine; i++)
            {
                var line = enterData.GetFullLine(i).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var windRose = new WindRoseValue(line[0], EnterData.ConvertToDouble(line[1]),
                    EnterData.ConvertToDouble(line[2]));
                windFrequencyOutputView.WindRoseValues.Add(windRose);
            }
            enterData.ReleaseBlock();

            enterData.ExtractBlock("<begin_wind_analysis>", "<end_wind_analysis>");
            for (var i = enterData.GetReadingLimits().StartLine; i <= enterData.GetReadingLimits().EndLine; i++)
            {
                var infoSplit = enterData.GetFullLine(i).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var startDate = DateTime.ParseExact(infoSplit[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                var startHour = DateTime.ParseExact(infoSplit[1], "HH:mm:ss", CultureInfo.InvariantCulture);
                var endDate = DateTime.ParseExact(infoSplit[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                var endHour = DateTime.ParseExact(infoSplit[3], "HH:mm:ss", CultureInfo.InvariantCulture);
                var averageFrequency = EnterData.ConvertToDouble(infoSplit[4]);

                // Date and time are parsed separately, so the time's TimeOfDay is added to the
                // date part: a start date plus 06:30:00 gives that day at 06:30.
                var windCaracteristicPeriod = new WindCaracteristicPeriod(
                    startDate.Add(startHour.TimeOfDay), endDate.Add(endHour.TimeOfDay), averageFrequency);

                windFrequencyOutputView.WindCaracteristicPeriods.Add(windCaracteristicPeriod);
            }

            return windFrequencyOutputView;
        }
    }
}

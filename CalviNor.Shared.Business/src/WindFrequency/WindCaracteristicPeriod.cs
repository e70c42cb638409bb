/*
 * Holds one wind period with its start, end and average frequency; neither constructor sets
 * UseForAnalysis, so it starts false.
 */
using System;

namespace CalviNor.Shared.Business.WindFrequency
{
    public class WindCaracteristicPeriod
    {
        public DateTime StartInstant { get; set; }
        public DateTime EndInstant { get; set; }
        public double AverageFrequency { get; set; }
        public bool UseForAnalysis { get; set; }

        public WindCaracteristicPeriod()
        {

        }
        public WindCaracteristicPeriod(DateTime startInstant, DateTime endInstant, double averageFrequency)
        {
            StartInstant = startInstant;
            EndInstant = endInstant;
            AverageFrequency = averageFrequency;
        }

        public override string ToString()
        {
            // Both ends use the yyyy-MM-dd HH:mm pattern and are joined by a hyphen, so seconds
            // are dropped.
            return StartInstant.ToString("yyyy-MM-dd HH:mm") + "-" + EndInstant.ToString("yyyy-MM-dd HH:mm");
        }
    }
}

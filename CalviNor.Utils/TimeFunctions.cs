// MOHID time arrays, the
// six values year, month, day, hour, minute, second that MOHID HDF5 files keep under /Time.
using System;

namespace CalviNor.Utils
{
    public static class TimeFunctions
    {
        public static float[] FloatFromTime(DateTime time)
        {
            return new float[] { time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second + time.Millisecond / 1000f };
        }

        public static DateTime MohidToDotNetTime(float[] time)
        {
            return new DateTime((int)time[0], (int)time[1], (int)time[2], (int)time[3], (int)time[4], 0).AddSeconds(time[5]);
        }
    }
}

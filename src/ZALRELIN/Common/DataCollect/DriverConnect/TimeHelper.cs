/*
 * Estimates the local boot time by subtracting the time since boot from the current time.
 */
using System;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    public static class TimeHelper
    {
        public static DateTime GetBeginBootTime()
        {
            // Masking clears the sign bit so the value stays non-negative after TickCount wraps.
            int tick = Environment.TickCount & Int32.MaxValue;
            TimeSpan elapsedSpan = new TimeSpan(tick * TimeSpan.TicksPerMillisecond);
            return DateTime.Now.AddDays(-elapsedSpan.Days).AddHours(-elapsedSpan.Hours)
             .AddMinutes(-elapsedSpan.Minutes).AddSeconds(-elapsedSpan.Seconds);
        }
    }
}

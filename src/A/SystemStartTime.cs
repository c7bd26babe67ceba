/*
 * Estimates boot time as now minus Environment.TickCount, with the tick count masked to a
 * non-negative value and truncated to whole seconds.
 */
namespace A
{
    using System;

    public static class SystemStartTime
    {
        public static DateTime GetStartTime()
        {
            int tickCount = Environment.TickCount & int.MaxValue;
            TimeSpan span = new TimeSpan(tickCount * TimeSpan.TicksPerMillisecond);
            return DateTime.Now.AddDays(-span.Days).AddHours(-span.Hours).AddMinutes(-span.Minutes).AddSeconds(-span.Seconds);
        }
    }
}

namespace A
{
    using System;

    public static class SystemStartTime
    {
        public static DateTime GetStartTime()
        {
            // Masking keeps the tick count non-negative after it wraps, which happens about every
            // 24.9 days. Milliseconds times 10,000 gives ticks.
            int tickCount = Environment.TickCount & 0x7fffffff; 
            TimeSpan span = new TimeSpan(Convert.ToInt64((Convert.ToInt64(tickCount) * 10L) * 1000L));
            // Only whole days through seconds are subtracted, so the result keeps the current
            // time's fraction of a second.
            return DateTime.Now.AddDays((double) -span.Days).AddHours((double) -span.Hours).AddMinutes((double) -span.Minutes).AddSeconds((double) -span.Seconds);
        }
    }
}

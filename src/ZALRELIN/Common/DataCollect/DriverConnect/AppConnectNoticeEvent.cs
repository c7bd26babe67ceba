/*
 * Carries the result of one connection report, as the argument of the notice event raised when a
 * summary is due. Success gives the outcome, and Info holds the device's counters at that moment.
 * Both are set once in the constructor, and ToString joins them into one line.
 */
using System;
using System.Diagnostics;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    public class AppConnectNoticeEvent : EventArgs
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IDeviceReprortInfo info;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool success;

        public AppConnectNoticeEvent(bool success, IDeviceReprortInfo info)
        {
            Info = info;
            Success = success;
        }

        public override string ToString()
        {
            // Every field except Result is read from Info. A null Info therefore makes this call
            // throw.
            return string.Format("DataReported:[PSN:{0}, Result:{1}, DurationOfE2E:{2}, TotalCount:{3}, SessionCount:{4}, FailCount:{5}]",
                                  Info.PSN,
                                  Success,
                                  Info.LastConnectDuration,
                                  Info.TotalConnectCount,
                                  Info.SessionConnectCount,
                                  Info.TryFailCount);
        }

        public IDeviceReprortInfo Info
        {
            get { return info; }
            private set { info = value; }
        }

        public bool Success
        {
            get { return success; }
            private set { success = value; }
        }
    }
}

/*
 * Data sent with a connect report raised by the recorder: an estimated connect time, the fail
 * count and the platform, all taken from the report info.
 */
namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using System;
    using ZALRELIN.UI.DataCollectUtil;

    public class ConnectReportInfo : CollectDataBase
    {
        public ConnectReportInfo(IDeviceReprortInfo info)
        {
            // A null info leaves the defaults DateTime.MinValue, 0 and null.
            if (info != null)
            {
                // The estimate is midnight on 1 January 1970 plus the duration; 90 seconds gives
                // 00:01:30 that day.
                DateTime time = new DateTime(1970, 1, 1);
                this.Connect_Time_Estimate = time.AddTicks(info.LastConnectDuration.Ticks);
                this.Connect_TryFail_Count = info.TryFailCount;
                this.Device_Platform = info.DeviceOSPlatform;
            }
        }

        public DateTime Connect_Time_Estimate { get; private set; }

        public int Connect_TryFail_Count { get; private set; }

        public string Device_Platform { get; private set; }
    }
}

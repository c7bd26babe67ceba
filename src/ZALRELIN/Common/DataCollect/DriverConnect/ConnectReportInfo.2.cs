using System;
using ZALRELIN.Device;
using ZALRELIN.UI.DataCollectUtil;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    /// <summary>
    /// Summary of a connection attempt; a null info leaves every property at its default.
    /// </summary>
    public class ConnectReportInfo : CollectDataBase
    {
        public ConnectReportInfo(IDeviceReprortInfo info)
        {
            if (info != null)
            {
                DateTime baseDt = new DateTime(1970, 1, 1);
                // The duration is stored as an offset from 1970-01-01, so a 5-second connect reads
                // as 1970-01-01 00:00:05.
                this.Connect_Time_Estimate = baseDt.AddTicks(info.LastConnectDuration.Ticks);
                this.Connect_TryFail_Count = info.TryFailCount;
                Device_Platform = info.DeviceOSPlatform;
            }
        }

        public DateTime Connect_Time_Estimate { get; private set; }
        public int Connect_TryFail_Count { get; private set; }
        public string Device_Platform { get; private set; }
    }
}

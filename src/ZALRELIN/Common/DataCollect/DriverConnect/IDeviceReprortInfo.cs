using System;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    /// <summary>
    /// What a connection report carries about one device record.
    /// </summary>
    public interface IDeviceReprortInfo
    {
        string PSN { get; }
        int TotalConnectCount { get; }
        int SessionConnectCount { get; }
        TimeSpan LastConnectDuration { get; }
        int TryFailCount { get; }
        string DeviceOSPlatform { get; }
    }
}

/*
 * Data sent with the driver-install-fail packet. It exposes four driver version parts and an
 * install command line, and the constructor passes the INF path to Init.
 */
namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using ZALRELIN.Device;
    using ZALRELIN.Utility;
    using System;
    using System.IO;
    using ZALRELIN.UI.DataCollectUtil;

    internal partial class DeviceInstallFailInfo : CollectDataBase
    {
        public DeviceInstallFailInfo(IMobileDevice device, string driverInfFilePath)
        {
            this.Init(driverInfFilePath);
        }

        public int Driver_Version_Code_Major { get; private set; }

        public int Driver_Version_Code_Minor { get; private set; }

        public int Driver_Version_Code_Revision { get; private set; }

        public int Driver_Version_Code_Build { get; private set; }

        /// <summary>
        /// Unlike the version parts, the command line has a public setter.
        /// </summary>
        public string Driver_Install_Command_Line { get; set; }
    }
}

/*
 * Fills a connection-failure record with the host's operating system details and, when a device
 * with a connection is present, with its connection mode and status, driver state and USB node
 * identifiers. Init reads the device field, so that field must be set before Init runs; if it is
 * null or has no connection, only the OS fields are filled.
 */
using System;
using ZALRELIN.Common.DataCollect;
using ZALRELIN.Device;
using ZALRELIN.Utility;
using ZALRELIN.UI.DataCollectUtil;
using System.Globalization;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    public partial class ConnectFailInfo : CollectDataBase
    {
        void Init()
        {
            this.User_OS_Type = 1;
            this.OS_Name_String = OSUtils.OSVersion.ToString();
            Version osVer = Environment.OSVersion.Version;
            this.OS_Version_Code_Major = osVer.Major;
            this.OS_Version_Code_Minor = osVer.Minor;
            this.OS_Version_Code_Revision = osVer.Revision;
            this.OS_Version_Code_Build = osVer.Build;
            this.OS_Language = CultureInfo.CurrentCulture.Name;
            // Maps the bitness enum to 16, 32 or 64, and any other value to 0.
            this.OS_BITS = (OSUtils.OSBits == OSBits.X16 ? 16 : (OSUtils.OSBits == OSBits.X32 ? 32 : (OSUtils.OSBits == OSBits.X64 ? 64 : 0)));
            if (device != null && device.Connection != null)
            {
                // The connection and node fields are copied only when the device info is USB base
                // info; otherwise they stay unset.
                IUSBDeviceBaseInfo devBaseInfo = device.Connection.DeviceInfo as IUSBDeviceBaseInfo;
                if (devBaseInfo != null)
                {
                    // The expected interface status is used only in ADB mode; in any other mode
                    // the status cast from 0 is recorded as text.
                    DeviceNodeStatus expectStatus = (device.Connection.Mode == DeviceConnectionMode.AndroidADB ? devBaseInfo.ExpectInterfaceStatus : 0);
                    this.Connect_Type = device.Connection.Mode.ToString();
                    this.Connect_Status = device.Connection.Status.ToString();
                    this.Driver_Install_State = devBaseInfo.DriverInstallState.ToString();
                    this.Driver_Node_Status = expectStatus.ToString();
                    this.Device_VID = devBaseInfo.DeviceNode.VID;
                    this.Device_PID = devBaseInfo.DeviceNode.PID;
                    this.Deviece_ID = devBaseInfo.DeviceNode.Id;
                    this.Device_Friend_Name = devBaseInfo.DeviceNode.WpdName;
                    this.Device_Platform = devBaseInfo.OSPlatform.ToString();
                }
            }
        }
    }
}

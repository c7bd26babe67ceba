using ZALRELIN.Device;
using ZALRELIN.UI.DataCollectUtil;
using ZALRELIN.Utility;
using ZALRELIN.Configuration;
using EmbeddedLoader;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    /// <summary>
    /// Snapshot of the device node taken when a connection starts.
    /// </summary>
    public class ConnectStartInfo : CollectDataBase
    {
        IMobileDevice device;

        public string Connect_Type;
        public int Device_VID;
        public int Device_PID;
        public string Device_ID;
        public string Dev_Class_GUID;
        public string Device_Description;
        public string Device_WpdName;
        public string Device_BUS_Description;
        public string Dev_Manufacturer;
        public string Dev_Friend_Name;
        public string Device_Platform;

        public ConnectStartInfo(IMobileDevice device)
        {
            this.device = device;
            Init();
        }

        void Init()
        {
            if (this.device != null)
            {
                // This checks device.DeviceInfo, but the next line reads
                // device.Connection.DeviceInfo, so the check does not cover Connection being null.
                if (this.device.DeviceInfo != null)
                {
                    IUSBDeviceBaseInfo devBaseInfo = this.device.Connection.DeviceInfo as IUSBDeviceBaseInfo;
                    if (devBaseInfo != null)
                    {
                        this.Device_VID = devBaseInfo.DeviceNode.VID;
                        this.Device_PID = devBaseInfo.DeviceNode.PID;
                        this.Device_ID = devBaseInfo.DeviceNode.Id;
                        // FriendlyName fills both Device_Description and Dev_Friend_Name.
                        this.Device_Description = devBaseInfo.DeviceNode.FriendlyName;
                        this.Device_WpdName = devBaseInfo.DeviceNode.WpdName;
                        this.Device_BUS_Description = devBaseInfo.DeviceNode.Product;
                        this.Dev_Manufacturer = devBaseInfo.Manufacturer;
                        this.Dev_Friend_Name = devBaseInfo.DeviceNode.FriendlyName;
                        // The class GUID is read from the registry by the device's own Id rather
                        // than the node Id.
                        this.Dev_Class_GUID = DevicePropertyReader.RegistryPropertyValue(devBaseInfo.Id, DevicePropertyReader.DeviceProperty.ClassGUID);
                        this.Connect_Type = device.Connection.Mode.ToString();
                        this.Device_Platform = devBaseInfo.OSPlatform.ToString();
                    }
                }
            }
        }
    }
        

    /// <summary>
    /// Records the mode and platform once a connection succeeds; both stay null when the device or
    /// its DeviceInfo is null.
    /// </summary>
    public class ConnectSuccessInfo : CollectDataBase
    {
        IMobileDevice device;
        public ConnectSuccessInfo(IMobileDevice device)
        {
            this.device = device;
            Init();
        }

        void Init()
        {
            if (this.device != null)
            {
                if (this.device.DeviceInfo != null)
                {
                    this.Connect_Type = device.Connection.Mode.ToString();
                    this.Device_Platform = device.DeviceInfo.OSPlatform.ToString();
                }
            }
        }

        public string Connect_Type { get; private set; }
        public string Device_Platform { get; private set; }
    }
}

/*
 * Data sent with the connect-begin packet, gathered once in the constructor from the device's
 * connection. Init reads USB identity, description and manufacturer values from the connection's
 * DeviceInfo, the class GUID through DevicePropertyReader, and the connection mode.
 */
namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using ZALRELIN.Device;
    using ZALRELIN.UI.DataCollectUtil;
    using ZALRELIN.Utility;
    using ZALRELIN.Configuration;
    using EmbeddedLoader;

    public class ConnectStartInfo : CollectDataBase
    {
        private IMobileDevice device;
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
            this.Init();
        }

        /// <summary>
        /// Every field keeps its default when the device or its DeviceInfo is null, or when the
        /// connection's DeviceInfo is no IUSBDeviceBaseInfo.
        /// </summary>
        private void Init()
        {
            if (this.device != null)
            {
                if (this.device.DeviceInfo == null)
                {
                    return;
                }
                IUSBDeviceBaseInfo devBaseInfo = this.device.Connection.DeviceInfo as IUSBDeviceBaseInfo;
                if (devBaseInfo != null)
                {
                    // VID, PID, Id, the names and the product come from the USB info's device
                    // node, while manufacturer and platform come from the USB info itself.
                    this.Device_VID = devBaseInfo.DeviceNode.VID;
                    this.Device_PID = devBaseInfo.DeviceNode.PID;
                    this.Device_ID = devBaseInfo.DeviceNode.Id;
                    // Device_Description and Dev_Friend_Name both hold FriendlyName.
                    this.Device_Description = devBaseInfo.DeviceNode.FriendlyName;
                    this.Device_WpdName = devBaseInfo.DeviceNode.WpdName;
                    this.Device_BUS_Description = devBaseInfo.DeviceNode.Product;
                    this.Dev_Manufacturer = devBaseInfo.Manufacturer;
                    this.Dev_Friend_Name = devBaseInfo.DeviceNode.FriendlyName;
                    // The class GUID is read through DevicePropertyReader for the USB info's own
                    // Id, not the device node's Id.
                    this.Dev_Class_GUID = DevicePropertyReader.RegistryPropertyValue(devBaseInfo.Id, DevicePropertyReader.DeviceProperty.ClassGUID);
                    // Connect_Type is the text of the connection Mode, so it stays null whenever
                    // the USB info is missing.
                    this.Connect_Type = this.device.Connection.Mode.ToString();
                    this.Device_Platform = devBaseInfo.OSPlatform.ToString();
                }
            }
        }
    }
}

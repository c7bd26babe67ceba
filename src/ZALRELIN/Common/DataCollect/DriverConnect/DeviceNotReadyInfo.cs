/*
 * Data sent with the device-not-ready packet: the driver services and lower filters registered for
 * the device, read once in the constructor.
 */
namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using ZALRELIN.Device;
    using ZALRELIN.Common.DataCollect;
    using ZALRELIN.Common;
    using ZALRELIN.Utility;
    using ZALRELIN.UI.DataCollectUtil;
    using EmbeddedLoader;

    public class DeviceNotReadyInfo : CollectDataBase
    {
        private IMobileDevice device;
        /// <summary>
        /// Both fields are public and filled once, so later changes to the device are not
        /// reflected.
        /// </summary>
        public string Driver_Services;
        public string Driver_Lower_Filter;

        public DeviceNotReadyInfo(IMobileDevice device)
        {
            this.device = device;
            this.Init();
        }

        /// <summary>
        /// Both strings stay null for a null device or DeviceInfo. Otherwise both are read
        /// for the connection's DeviceInfo Id through DevicePropertyReader.
        /// </summary>
        private void Init()
        {
            if ((this.device == null) || (this.device.DeviceInfo == null))
            {
                return;
            }
            // Service and LowerFilters are read separately for the same DeviceInfo Id of the
            // connection.
            this.Driver_Services = DevicePropertyReader.RegistryPropertyValue(this.device.Connection.DeviceInfo.Id, DevicePropertyReader.DeviceProperty.Service);
            this.Driver_Lower_Filter = DevicePropertyReader.RegistryPropertyValue(this.device.Connection.DeviceInfo.Id, DevicePropertyReader.DeviceProperty.LowerFilters);
        }
    }
}

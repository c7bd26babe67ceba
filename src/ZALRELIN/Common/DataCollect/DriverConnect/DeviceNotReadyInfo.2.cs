using ZALRELIN.Device;
using ZALRELIN.Common.DataCollect;
using ZALRELIN.Common;
using ZALRELIN.Utility;
using ZALRELIN.UI.DataCollectUtil;
using EmbeddedLoader;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    /// <summary>
    /// Captures driver service and lower filter registry values when a device is not ready.
    /// </summary>
    public class DeviceNotReadyInfo : CollectDataBase
    {
        IMobileDevice device;
        public string Driver_Services;
        public string Driver_Lower_Filter;
        
        public DeviceNotReadyInfo(IMobileDevice device)
        {
            this.device = device;
            Init();
        }

        void Init()
        {
            // The guard checks device.DeviceInfo, but the lookups below go through
            // device.Connection.DeviceInfo.
            if (this.device == null || this.device.DeviceInfo == null)
            {
                return;
            }
            this.Driver_Services = DevicePropertyReader.RegistryPropertyValue(this.device.Connection.DeviceInfo.Id, DevicePropertyReader.DeviceProperty.Service);
            this.Driver_Lower_Filter = DevicePropertyReader.RegistryPropertyValue(this.device.Connection.DeviceInfo.Id, DevicePropertyReader.DeviceProperty.LowerFilters);
        }
    }
}

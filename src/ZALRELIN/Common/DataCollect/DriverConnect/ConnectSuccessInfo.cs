namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using ZALRELIN.Device;
    using ZALRELIN.UI.DataCollectUtil;

    public class ConnectSuccessInfo : CollectDataBase
    {
        private IMobileDevice device;

        public ConnectSuccessInfo(IMobileDevice device)
        {
            this.device = device;
            this.Init();
        }

        /// <summary>
        /// Both properties stay null when the device or its DeviceInfo is null.
        /// </summary>
        private void Init()
        {
            if (this.device != null)
            {
                if (this.device.DeviceInfo == null)
                {
                    return;
                }
                this.Connect_Type = this.device.Connection.Mode.ToString();
                // The platform comes from DeviceInfo here, whereas ConnectStartInfo reads it from
                // the connection's IUSBDeviceBaseInfo.
                this.Device_Platform = this.device.DeviceInfo.OSPlatform.ToString();
            }
        }

        public string Connect_Type { get; private set; }

        public string Device_Platform { get; private set; }
    }
}

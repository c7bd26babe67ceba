namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using A;
    using ZALRELIN.UI.DataCollectUtil;

    public class ConnectSuccessInfo : CollectDataBase
    {
        private LMH device;

        public ConnectSuccessInfo(LMH device)
        {
            this.device = device;
            this.Init();
        }

        /// <summary>
        /// Both properties stay null when the device or its NC is null.
        /// </summary>
        private void Init()
        {
            if (this.device != null)
            {
                if (this.device.NC == null)
                {
                    return;
                }
                this.Connect_Type = this.device.AC.GD.ToString();
                // The platform comes from NC here, whereas ConnectStartInfo reads it from the
                // OSC.I lookup.
                this.Device_Platform = this.device.NC.DR.ToString();
            }
        }

        public string Connect_Type { get; private set; }

        public string Device_Platform { get; private set; }
    }
}

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using A;
    using ZALRELIN.UI.DataCollectUtil;

    public class DeviceNotReadyInfo : CollectDataBase
    {
        private LMH device;
        public string Driver_Services;
        public string Driver_Lower_Filter;

        public DeviceNotReadyInfo(LMH device)
        {
            this.device = device;
            this.Init();
        }

        /// <summary>
        /// Both strings stay null for a null device or NC. Otherwise both are read from the
        /// device's WC through NCE.I.
        /// </summary>
        private void Init()
        {
            if ((this.device == null) || (this.device.NC == null))
            {
                return;
            }
            this.Driver_Services = NCE.I(this.device.AC.ZD.WC, NCE.JCE.OP);
            this.Driver_Lower_Filter = NCE.I(this.device.AC.ZD.WC, NCE.JCE.AQ);
        }
    }
}

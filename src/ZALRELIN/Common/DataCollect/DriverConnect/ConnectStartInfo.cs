namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using A;
    using ZALRELIN.UI.DataCollectUtil;

    public class ConnectStartInfo : CollectDataBase
    {
        private LMH device;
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

        public ConnectStartInfo(LMH device)
        {
            this.device = device;
            this.Init();
        }

        /// <summary>
        /// Every field keeps its default when the device or its NC is null, or when OSC.I returns
        /// null.
        /// </summary>
        private void Init()
        {
            if (this.device != null)
            {
                if (this.device.NC == null)
                {
                    return;
                }
                DGE dge = OSC.I(this.device.AC.ZD);
                if (dge != null)
                {
                    this.Device_VID = dge.XU.WB;
                    this.Device_PID = dge.XU.XB;
                    this.Device_ID = dge.XU.EB;
                    this.Device_Description = dge.XU.PB;
                    this.Device_WpdName = dge.XU.NB;
                    this.Device_BUS_Description = dge.XU.JB;
                    this.Dev_Manufacturer = dge.LU;
                    // The friendly name reuses the same source as Device_Description.
                    this.Dev_Friend_Name = dge.XU.PB;
                    this.Dev_Class_GUID = NCE.I(dge.WC, NCE.JCE.IP);
                    // Connect type and platform are set only inside this block, so they stay null
                    // whenever the lookup yields nothing.
                    this.Connect_Type = this.device.AC.GD.ToString();
                    this.Device_Platform = dge.DR.ToString();
                }
            }
        }
    }
}

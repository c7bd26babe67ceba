/*
 * Data object sent with the connect-fail packet. The constructor keeps the device, stores the
 * stage code text that DriverConnectCollector.ConnectFail passes as Failure_Description, and then
 * calls Init. The public fields cover connection, driver, operating system and device details.
 */
namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using System;
    using ZALRELIN.Common.DataCollect;
    using ZALRELIN.Device;
    using ZALRELIN.Utility;
    using ZALRELIN.UI.DataCollectUtil;
    using System.Globalization;

    public partial class ConnectFailInfo : CollectDataBase
    {
        private IMobileDevice device;
        public string Connect_Type;
        public string Connect_Status;
        public string Driver_Install_State;
        public string Driver_Node_Status;
        public int User_OS_Type;
        public string OS_Name_String;
        public int OS_Version_Code_Major;
        public int OS_Version_Code_Minor;
        public int OS_Version_Code_Revision;
        public int OS_Version_Code_Build;
        public string OS_Language;
        public int OS_BITS;
        public int Device_VID;
        public int Device_PID;
        public string Deviece_ID;
        public string Device_Friend_Name;
        public string Failure_Description;
        public string Device_Platform;

        public ConnectFailInfo(IMobileDevice device, string stageCode)
        {
            this.device = device;
            // stageCode arrives as StageCode.ToString(), that is, the enum member's name, such as
            // Driver_Install_Fail.
            this.Failure_Description = stageCode;
            this.Init();
        }
    }
}

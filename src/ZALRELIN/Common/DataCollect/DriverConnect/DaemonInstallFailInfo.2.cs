using ZALRELIN.Device;
using ZALRELIN.UI.DataCollectUtil;
using ZALRELIN.Utility;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    /// <summary>
    /// Records a helper install error. The device argument is accepted but not stored.
    /// </summary>
    public class DaemonInstallFailInfo : CollectDataBase
    {
        public DaemonInstallFailInfo(IMobileDevice device, string errorCode, string errorText)
        {
            this.ADB_Error_Code = errorCode;
            this.ADB_Error_Text = errorText;
        }

        public string ADB_Error_Code { get; private set; }
        public string ADB_Error_Text { get; private set; }
    }
}

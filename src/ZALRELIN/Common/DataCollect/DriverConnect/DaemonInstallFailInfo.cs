/*
 * Data sent with the daemon-install-fail packet, holding the error code and error text it is
 * given.
 */
namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using ZALRELIN.Device;
    using ZALRELIN.UI.DataCollectUtil;
    using ZALRELIN.Utility;

    public class DaemonInstallFailInfo : CollectDataBase
    {
        public DaemonInstallFailInfo(IMobileDevice device, string errorCode, string errorText)
        {
            this.ADB_Error_Code = errorCode;
            this.ADB_Error_Text = errorText;
        }

        /// <summary>
        /// Both strings are kept exactly as passed in, null included.
        /// </summary>
        public string ADB_Error_Code { get; private set; }

        public string ADB_Error_Text { get; private set; }
    }
}

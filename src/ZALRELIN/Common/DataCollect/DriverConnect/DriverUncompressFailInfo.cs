/*
 * Data sent with the driver-uncompress-fail packet, holding only the target path it is given.
 */
namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using ZALRELIN.UI.DataCollectUtil;
    using ZALRELIN.Device;

    public class DriverUncompressFailInfo : CollectDataBase
    {
        public DriverUncompressFailInfo(IMobileDevice device, string filePath)
        {
            this.Uncompress_Target_Path = filePath;
        }
        public string Uncompress_Target_Path { get; private set; }
    }
}

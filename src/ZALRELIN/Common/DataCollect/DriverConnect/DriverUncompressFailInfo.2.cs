using ZALRELIN.UI.DataCollectUtil;
using ZALRELIN.Device;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    /// <summary>
    /// Records the target path of a failed driver unpack; the device argument is not kept.
    /// </summary>
    public class DriverUncompressFailInfo : CollectDataBase
    {
        public DriverUncompressFailInfo(IMobileDevice device, string filePath)
        {
            Uncompress_Target_Path = filePath;
        }
        public string Uncompress_Target_Path { get; private set; }
    }
}

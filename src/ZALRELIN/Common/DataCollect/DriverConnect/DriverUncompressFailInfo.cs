namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using A;
    using ZALRELIN.UI.DataCollectUtil;

    public class DriverUncompressFailInfo : CollectDataBase
    {
        /// <summary>
        /// Only the target path is kept for the report, and it is not checked.
        /// </summary>
        public DriverUncompressFailInfo(LMH device, string filePath)
        {
            this.Uncompress_Target_Path = filePath;
        }
        public string Uncompress_Target_Path { get; private set; }
    }
}

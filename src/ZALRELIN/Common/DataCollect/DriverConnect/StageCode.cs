namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    /// <summary>
    /// The stage at which a connection attempt failed; None until a stage is recorded.
    /// </summary>
    public enum StageCode
    {
        None,
        ADB_Interface_Not_Found,
        Driver_Not_Ready,
        Driver_Uncompress_Fail,
        Driver_Install_Fail,
        Daemon_Install_Fail
    }
}

// Stand-in for the host program's device layer (the phone and its USB connection), which is not
// rebuilt here. Plain settable properties, so that a host or a test can describe a device.
using ZALRELIN.Device;

namespace ZALRELIN.Device
{
    public enum DeviceConnectionMode { Unknown, AndroidADB }

    public enum DeviceNodeStatus { Unknown, Ready }

    public interface IMobileDevice
    {
        DeviceInfo DeviceInfo { get; }
        DeviceConnection Connection { get; }
    }

    public interface IUSBDeviceBaseInfo
    {
        string Id { get; }
        ZALRELIN.Common.Platform OSPlatform { get; }
        DeviceNode DeviceNode { get; }
        string Manufacturer { get; }
        DeviceNodeStatus ExpectInterfaceStatus { get; }
        string DriverInstallState { get; }
    }

    public class DeviceInfo
    {
        public string Id { get; set; }
        public ZALRELIN.Common.Platform OSPlatform { get; set; }
    }

    public class USBDeviceInfo : DeviceInfo, IUSBDeviceBaseInfo
    {
        public DeviceNode DeviceNode { get; set; }
        public string Manufacturer { get; set; }
        public DeviceNodeStatus ExpectInterfaceStatus { get; set; }
        public string DriverInstallState { get; set; }
    }

    public class DeviceNode
    {
        public int VID { get; set; }
        public int PID { get; set; }
        public string Id { get; set; }
        public string FriendlyName { get; set; }
        public string WpdName { get; set; }
        public string Product { get; set; }
    }

    public class DeviceConnection
    {
        public DeviceInfo DeviceInfo { get; set; }
        public DeviceConnectionMode Mode { get; set; }
        public string Status { get; set; }
        public object Interface { get; set; }
        public ZALRELIN.Common.Platform Platform { get; set; }
    }
}

namespace ZALRELIN.Common
{
    public enum Platform { Unknown, Android }

    public class AndroidDevice
    {
        public static readonly AndroidDevice UnknownDevice = new AndroidDevice();
        public string Model { get; set; }
    }

    public class ADBInterface
    {
        public string PSN { get; set; }
        public string SerialNumber { get; set; }
        public bool Existed { get; set; }

        public bool InterfaceAlreadyExisted()
        {
            return Existed;
        }
    }

    public class MobileEntity : IMobileDevice
    {
        public AndroidDevice Device { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public DeviceConnection Connection { get; set; }
    }
}

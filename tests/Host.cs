using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Common.DataCollect.DriverConnect;
using ZALRELIN.Device;

// XMLData.Instance, the recorders' default versions and CollectData are static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DriverConnect.Tests
{
    /// <summary>
    /// Plays the host's part: record folders, devices, registry values, and the posts read back
    /// from standard output.
    /// </summary>
    internal static class Host
    {
        public static readonly Version ModelVersion = new Version(3, 0, 0, 0);

        /// <summary>
        /// A new record folder with XMLData placed in it and CollectData started. The folder is
        /// left in place, since the recorders save to it again from their finalizers.
        /// </summary>
        public static string Start()
        {
            string folder = Path.Combine(Path.GetTempPath(), "driverconnect-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            XMLData.Create(folder, ModelVersion);
            CollectData.PostDriverVersion(ModelVersion);
            return folder;
        }

        public static MobileEntity Phone(string psn, bool interfaceExisted = true, string id = null)
        {
            USBDeviceInfo info = new USBDeviceInfo
            {
                Id = id ?? @"USB\VID_18D1&PID_4EE7\" + psn, OSPlatform = Platform.Android, Manufacturer = "Google",
                DriverInstallState = "Installed", ExpectInterfaceStatus = DeviceNodeStatus.Ready,
                DeviceNode = new DeviceNode { VID = 0x18D1, PID = 0x4EE7, Id = "node", FriendlyName = "ADB Interface", WpdName = "Pixel", Product = "Android" }
            };
            return new MobileEntity
            {
                Device = new AndroidDevice { Model = "Pixel" }, DeviceInfo = info,
                Connection = new DeviceConnection
                {
                    DeviceInfo = info, Mode = DeviceConnectionMode.AndroidADB, Status = "Connected", Platform = Platform.Android,
                    Interface = new ADBInterface { PSN = psn, SerialNumber = "serial-" + psn, Existed = interfaceExisted }
                }
            };
        }

        /// <summary>Writes the device's values where the host system keeps them.</summary>
        public static void Register(MobileEntity device, params object[] nameValues)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\" + device.DeviceInfo.Id))
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                {
                    key.SetValue((string)nameValues[i], nameValues[i + 1]);
                }
            }
        }

        /// <summary>The lines that the data-collection stand-in writes while the action runs.</summary>
        public static List<string> Posts(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static string Post(List<string> posts, string key)
        {
            return Assert.Single(posts, p => p.StartsWith("DataCollect.DriverConnect." + key + ": "));
        }

        public static XmlDocument Saved(string folder, string fileName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(folder, fileName));
            return document;
        }

        /// <summary>The device element that XMLData keeps for a PSN, as last saved.</summary>
        public static XmlElement Record(string folder, string psn)
        {
            XMLData.Instance.Save();
            return (XmlElement)Saved(folder, XMLData.FileName).SelectSingleNode("/DataCollectMap/DataCollectMap[@PSN='" + psn + "']");
        }
    }
}

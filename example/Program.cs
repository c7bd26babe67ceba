/*
 * Plays out one connection story against the collectors. It creates the XML record store and the
 * duplicate-report config in the folder given as the first argument. It then writes the phone's
 * driver values under the machine's USB enum key and describes one Android phone. Next it posts a
 * failed attempt and a successful one through CollectData, raises the pending reports, and walks
 * ConnectDuplicateReport from program begin to program end. PostDriverVersion must come before the
 * other CollectData calls, because until it runs they record and post nothing.
 */
using System;
using System.IO;
using Microsoft.Win32;
using ZALRELIN.Common;
using ZALRELIN.Common.DataCollect.DriverConnect;
using ZALRELIN.Device;

namespace Example
{
    /// <summary>
    /// Plays the host program's part: places the records, describes one Android phone, and reports
    /// a failed and then a successful connection through CollectData and ConnectDuplicateReport.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Example.exe <record folder> <driver INF file>");
                return;
            }
            Version version = new Version(3, 0, 0);
            XMLData.Create(args[0], version);
            ConnectDuplicateReport report = ConnectDuplicateReport.CreateConfig(args[0], version);

            string id = @"USB\VID_18D1&PID_4EE7\0123456789ABCDEF";
            // Writing under HKEY_LOCAL_MACHINE needs administrator rights. The posts read these
            // values back: ClassGUID as Dev_Class_GUID at connection start, and Service and
            // LowerFilters as Driver_Services and Driver_Lower_Filter when the device is not
            // ready.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\" + id))
            {
                key.SetValue("ClassGUID", "{3f966bd9-fa04-4ec5-991c-d326973b5128}");
                key.SetValue("Service", "WinUSB");
                key.SetValue("LowerFilters", new[] { "adbfilter" }, RegistryValueKind.MultiString);
            }

            // The posts print VID 0x18D1 and PID 0x4EE7 in decimal, as 6353 and 20199.
            USBDeviceInfo info = new USBDeviceInfo
            {
                Id = id, OSPlatform = Platform.Android, Manufacturer = "Google", DriverInstallState = "Installed",
                ExpectInterfaceStatus = DeviceNodeStatus.Ready,
                DeviceNode = new DeviceNode { VID = 0x18D1, PID = 0x4EE7, Id = id, FriendlyName = "Android ADB Interface", WpdName = "Pixel", Product = "Android" }
            };
            // Existed is left false, so the ADB interface counts as missing.
            ADBInterface adb = new ADBInterface { PSN = "0123456789ABCDEF", SerialNumber = "0123456789ABCDEF" };
            MobileEntity device = new MobileEntity
            {
                Device = new AndroidDevice { Model = "Pixel" }, DeviceInfo = info,
                Connection = new DeviceConnection { DeviceInfo = info, Mode = DeviceConnectionMode.AndroidADB, Status = "Connected", Interface = adb, Platform = Platform.Android }
            };

            CollectData.PostDriverVersion(version);
            CollectData.PostConnectionStart(device);
            // The first stage after a start wins, so Driver_Not_Ready holds through the next three
            // calls. The failure post then describes it rather than the missing interface.
            CollectData.PostDeviceNotReady(device);
            CollectData.PostDriverUncompressFail(device, Path.Combine(args[0], "driver"));
            CollectData.PostDriverInstallFail(device, args[1]);
            CollectData.PostDaemonInstallFail(device, "-1", "adb start-server failed");
            CollectData.PostConnectionFailure(device);
            CollectData.PostConnectionStart(device);
            CollectData.PostConnectionSuccess(device);
            CollectData.PostDataInDevice();

            report.DuplicateCommitHandler += (sender, e) => Console.WriteLine("ConnectDuplicateReport: " + e);
            report.UpdateOnProgramBegin(version);
            report.RecordBeginConnectTime(adb.PSN, info.OSPlatform.ToString());
            report.CheckCommitCollectIf(false, adb.PSN, TimeSpan.FromHours(1));
            report.RecordBeginConnectTime(adb.PSN, info.OSPlatform.ToString());
            // With a fresh config, neither check reports because each side is on its first end.
            // UpdateOnProgramEnd then raises the pending reports through the handler.
            report.CheckCommitCollectIf(true, adb.PSN, TimeSpan.FromMinutes(30));
            report.UpdateOnProgramEnd();
        }
    }
}

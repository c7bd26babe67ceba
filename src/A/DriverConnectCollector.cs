/*
 * Static entry points that the connection code calls at each stage of connecting a device. Each
 * one checks initialization and the device, updates the stage code or the connection recorder, and
 * sends a packet named by a resource string together with a data object for that stage.
 * InitializeConnect must run first, and until then every other method returns without doing
 * anything. ConnectStart resets the stage code, the failure stages set it once, and ConnectFail
 * sends it, while reports raised by the recorder go out through OnConnectReported.
 */
namespace A
{
    using System;
    using ZALRELIN.Common.DataCollect.DriverConnect;

    public class DriverConnectCollector
    {
        /// <summary>
        /// Stage reached by the current attempt; CurrentStageCode explains why only the first value
        /// after a reset sticks.
        /// </summary>
        private static ZALRELIN.Common.DataCollect.DriverConnect.StageCode stageCode;
        private static bool initialized;

        private static readonly string connectBeginPacket = ResourceStrings.Get(0x322);
        private static readonly string connectFailPacket = ResourceStrings.Get(0x353);
        private static readonly string connectSuccessPacket = ResourceStrings.Get(0x37a);
        private static readonly string deviceNotReadyPacket = ResourceStrings.Get(0x3a7);
        private static readonly string driverUncompressFailPacket = ResourceStrings.Get(0x3c8);
        private static readonly string driverInstallFailPacket = ResourceStrings.Get(0x3f5);
        private static readonly string daemonInstallFailPacket = ResourceStrings.Get(0x41c);
        private static readonly string connectSuccessReportPacket = ResourceStrings.Get(0x445);
        private static readonly string connectFailReportPacket = ResourceStrings.Get(0x47c);

        /// <summary>
        /// Passed to EndConnect as checkInterval: one hour for failures, 30 minutes for successes.
        /// </summary>
        private static readonly TimeSpan failCheckInterval = new TimeSpan(1, 0, 0);
        private static readonly TimeSpan successCheckInterval = new TimeSpan(0, 30, 0);

        /// <summary>
        /// Resets the session counts and version in the recorder returned by Instance, subscribes
        /// once to its reports, and enables the other entry points.
        /// </summary>
        public static void InitializeConnect(Version clientVersion)
        {
            DeviceConnectRecorder.Instance.ResetSession(clientVersion);
            DriverConnectCollector.SubscribeEvents();
            initialized = true;
        }

        /// <summary>
        /// Saves the recorder file, then raises any reports still pending at exit; the changes
        /// CommitPendingExits makes stay in memory until a later Save.
        /// </summary>
        public static void EndOfApplication()
        {
            if (!DriverConnectCollector.IsInitialized())
            {
                return;
            }
            DeviceConnectRecorder.Instance.Save();
            DeviceConnectRecorder.Instance.CommitPendingExits();
        }

        public static void ConnectStart(LMH device)
        {
            if (!DriverConnectCollector.IsInitialized())
            {
                return;
            }

            // Reset before the device check, so each attempt starts from None even when the device
            // is invalid.
            DriverConnectCollector.stageCode = StageCode.None;
            if (DriverConnectCollector.IsInvalidDevice(device))
            {
                return;
            }
            HIH node = device.NC;
            DeviceConnectRecorder.Instance.BeginConnect(DriverConnectCollector.GetDevicePsn(device), node.DR.ToString());
            UTD.I(connectBeginPacket, new ConnectStartInfo(device));
        }

        /// <summary>
        /// Ends the attempt as a success with the 30-minute interval; the success packet is sent
        /// whether or not the recorder raised a report.
        /// </summary>
        public static void ConnectSuccess(LMH device)
        {
            if (DriverConnectCollector.IsInvalidDevice(device) || !DriverConnectCollector.IsInitialized())
            {
                return;
            }

            bool flag = DeviceConnectRecorder.Instance.EndConnect(true, DriverConnectCollector.GetDevicePsn(device), successCheckInterval);
            UTD.I(connectSuccessPacket, new ConnectSuccessInfo(device));
        }

        /// <summary>
        /// Unlike the other handlers, an invalid device still gets the fail packet with the stage
        /// code as it stands; only valid devices are recorded, with the one-hour interval.
        /// </summary>
        public static void ConnectFail(LMH device)
        {
            if (!DriverConnectCollector.IsInitialized())
            {
                return;
            }
            if (!DriverConnectCollector.IsInvalidDevice(device))
            {
                DGE info = OSC.I(device.AC.ZD);
                if ((info != null) && !info.BV())
                {
                    // Takes effect only if no earlier stage was set during this attempt, since the
                    // setter ignores later values.
                    DriverConnectCollector.CurrentStageCode = StageCode.ADB_Interface_Not_Found;
                }
                bool local2 = DeviceConnectRecorder.Instance.EndConnect(false, DriverConnectCollector.GetDevicePsn(device), failCheckInterval);
            }
            UTD.I(connectFailPacket, new ConnectFailInfo(device, DriverConnectCollector.CurrentStageCode.ToString()));
        }

        public static void DeviceNotReady(LMH device)
        {
            if (DriverConnectCollector.IsInvalidDevice(device) || !DriverConnectCollector.IsInitialized())
            {
                return;
            }
            // Like the other failure stages, this takes effect only when no stage has been set
            // since ConnectStart.
            DriverConnectCollector.CurrentStageCode = StageCode.Driver_Not_Ready;
            UTD.I(deviceNotReadyPacket, new DeviceNotReadyInfo(device));
        }
        
        public static void DriverUncompressFail(LMH device, string filePath)
        {
            if (DriverConnectCollector.IsInvalidDevice(device) || !DriverConnectCollector.IsInitialized())
            {
                return;
            }
            DriverConnectCollector.CurrentStageCode = StageCode.Driver_Uncompress_Fail;
            UTD.I(driverUncompressFailPacket, new DriverUncompressFailInfo(device, filePath));
        }

        public static void DriverInstallFail(LMH device, string driverInfFilePath)
        {
            if (DriverConnectCollector.IsInvalidDevice(device) || !DriverConnectCollector.IsInitialized())
            {
                return;
            }
            DriverConnectCollector.CurrentStageCode = StageCode.Driver_Install_Fail;
            UTD.I(driverInstallFailPacket, new DeviceInstallFailInfo(device, driverInfFilePath));
        }

        public static void DaemonInstallFail(LMH device, string errorCode, string errorText)
        {
            if (DriverConnectCollector.IsInvalidDevice(device) || !DriverConnectCollector.IsInitialized())
            {
                return;
            }
            DriverConnectCollector.CurrentStageCode = StageCode.Daemon_Install_Fail;
            UTD.I(daemonInstallFailPacket, new DaemonInstallFailInfo(device, errorCode, errorText));
        }

        /// <summary>
        /// Uses WC for Wifi connections and GU otherwise. With no DGE or an empty value it falls
        /// back to a single resource string, so all such devices share one record in the recorder.
        /// </summary>
        private static string GetDevicePsn(LMH device)
        {
            DGE dge = OSC.I(device.AC.ZD);
            if (dge == null)
            {
                return ResourceStrings.Get(0x313);
            }
            string str = (device.AC.GD != YYD.Wifi) ? dge.GU : dge.WC;
            return (!string.IsNullOrEmpty(str) ? str : ResourceStrings.Get(0x313));
        }

        /// <summary>
        /// A null device, or one whose NC equals FTC.I, is skipped by every handler.
        /// </summary>
        private static bool IsInvalidDevice(LMH device)
        {
            return ((device == null) || (device.NC == FTC.I));
        }

        private static bool IsInitialized()
        {
            return initialized;
        }

        /// <summary>
        /// Removing first keeps repeated InitializeConnect calls from subscribing twice; delegates
        /// for the same static method compare equal, so the new delegate removes the old one.
        /// </summary>
        private static void SubscribeEvents()
        {
            DeviceConnectRecorder.Instance.ConnectReported -= new EventHandler<DeviceConnectEventArgs>(DriverConnectCollector.OnConnectReported);
            DeviceConnectRecorder.Instance.ConnectReported += new EventHandler<DeviceConnectEventArgs>(DriverConnectCollector.OnConnectReported);
        }

        private static void OnConnectReported(object sender, DeviceConnectEventArgs e)
        {
            UTD.I(e.Success ? connectSuccessReportPacket : connectFailReportPacket, new ConnectReportInfo(e.Info));
        }

        /// <summary>
        /// The setter stores a value only while the current one is None. Example: after
        /// ConnectStart, DriverUncompressFail stores Driver_Uncompress_Fail, a later
        /// DriverInstallFail is ignored, and ConnectFail sends Driver_Uncompress_Fail.
        /// </summary>
        public static StageCode CurrentStageCode
        {
            get
            {
                return stageCode;
            }
            set
            {
                if (stageCode == StageCode.None)
                {
                    stageCode = value;
                }
            }
        }
    }
}

/*
 * Static entry point that turns the stages of a driver connection into stream-data posts and keeps
 * per-device connection counters through XMLData. PostDriverVersion has to run first: it passes
 * the version to XMLData and subscribes to its NoticeUser event, and only then sets the enabled
 * flag. Until then every other Post method returns at once. PostConnectionStart clears the shared
 * stage code, the not-ready and install methods record a failure stage in it, and
 * PostConnectionFailure posts whichever stage came first. Report events raised by XMLData come
 * back through connectReportCallback as their own posts.
 */
using System;
using ZALRELIN.UI.DataCollectUtil;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    public class CollectData
    {
        /// <summary>
        /// Holds the first failure stage seen since the last PostConnectionStart. It is written
        /// only through CurrentConnectionStatus, which ignores writes unless it is None.
        /// </summary>
        private static StageCode connectionStatus;
        /// <summary>
        /// Stays false until PostDriverVersion has finished its setup.
        /// </summary>
        private static bool enabled;
        
        private static readonly string ConnectStartKey = "DataCollect.DriverConnect.ConnectStart";
        private static readonly string ConnectFailKey = "DataCollect.DriverConnect.ConnectFail";
        private static readonly string ConnectSuccessKey = "DataCollect.DriverConnect.ConnectSuccess";
        private static readonly string DeviceNotReadyKey = "DataCollect.DriverConnect.DeviceNotReady";
        private static readonly string ReportFailKey = "DataCollect.DriverConnect.ConnectReport";
        private static readonly string DriverUncompressFailKey = "DataCollect.DriverConnect.UninstallDrive";
        private static readonly string DriverInstallFailKey = "DataCollect.DriverConnect.InstallDrive";
        private static readonly string DaemonInstallFailKey = "DataCollect.DriverConnect.InstallDaemon";
        private static readonly string ReportSuccessKey = "DataCollect.DriverConnect.UninstallDaemon";
        /// <summary>
        /// Minimum gaps between two reports of the same outcome, passed as checkInterval: one hour
        /// for failures, thirty minutes for successes.
        /// </summary>
        private static readonly TimeSpan FailReportDateSpan = new TimeSpan(1, 0, 0);
        private static readonly TimeSpan SuccessReportDateSpan = new TimeSpan(0, 30, 0);
        
        public static void PostDriverVersion( Version version)
        {
            XMLData.Instance.InitModelVersion(version);
            // Removing before adding leaves a single subscription of this handler, even when
            // PostDriverVersion runs more than once.
            CheckConnectReportCallback();
            enabled = true;
        }
        
        public static void PostDataInDevice()
        {
            if (!IsEnabled())
            {
                return;
            }
            
            // Saving comes first. ExitCommit flags cleared by CheckStatusForReport stay in memory
            // until the next Save.
            XMLData.Instance.Save();
            XMLData.Instance.CheckStatusForReport();
        }
        
        public static void PostConnectionStart( MobileEntity device)
        {
            if (!IsEnabled())
            {
                return;
            }
            
            // The reset comes before the device check, so even an invalid device starts the
            // attempt with a clean stage.
            connectionStatus = StageCode.None;
            
            if (IsInvalidDevice(device))
            {
                return;
            }
            
            AndroidDevice android = device.Device;
            // Creates the device's XML entry if it is missing and stamps its begin time. Total and
            // session counts are only raised later, when SaveEndTimeAndReport records the outcome.
            XMLData.Instance.IncTotalConnectCountAndBeginTime(GetDevicePSN(device), android.Model.ToString());
            DataCollectManager.PostStreamData(ConnectStartKey, new ConnectStartInfo(device));
        }

        public static void PostConnectionSuccess( MobileEntity device)
        {
            if (IsInvalidDevice(device) || !IsEnabled())
            {
                return;
            }

            // May raise NoticeUser if the thirty-minute success window has passed since the last
            // success report.
            XMLData.Instance.SaveEndTimeAndReport(true, GetDevicePSN(device), SuccessReportDateSpan);
            DataCollectManager.PostStreamData(ConnectSuccessKey, new ConnectSuccessInfo(device));
        }

        public static void PostConnectionFailure( MobileEntity device)
        {
            if (!IsEnabled())
            {
                return;
            }
            
            // For a null or unknown device the stored counters are left alone, but the failure is
            // still posted with the current stage.
            if (!IsInvalidDevice(device))
            {
                ADBInterface adb = device.Connection.Interface as ADBInterface;
                if (adb != null)
                {
                    if (!adb.InterfaceAlreadyExisted())
                    {
                        // Takes effect only if no earlier stage was recorded in this attempt.
                        CurrentConnectionStatus = StageCode.ADB_Interface_Not_Found;
                    }
                }
                
                XMLData.Instance.SaveEndTimeAndReport(false, GetDevicePSN(device), FailReportDateSpan);
            }
            
            // Posts None when no stage was recorded since PostConnectionStart.
            DataCollectManager.PostStreamData(ConnectFailKey, new ConnectFailInfo(device, CurrentConnectionStatus.ToString()));
        }

        public static void PostDeviceNotReady( MobileEntity device)
        {
            if (IsInvalidDevice(device) || !IsEnabled())
            {
                return;
            }
            
            // Like the other stage setters below, this is first-wins. For example, after
            // Driver_Not_Ready is set, a later Driver_Install_Fail leaves it unchanged until the
            // next PostConnectionStart.
            CurrentConnectionStatus = StageCode.Driver_Not_Ready;
            DataCollectManager.PostStreamData(DeviceNotReadyKey, new DeviceNotReadyInfo(device));
        }

        public static void PostDriverUncompressFail( MobileEntity device,  string deviceDesc)
        {
            if ( IsInvalidDevice(device) || !IsEnabled())
            {
                return;
            }
            
            CurrentConnectionStatus = StageCode.Driver_Uncompress_Fail;
            DataCollectManager.PostStreamData(DriverUncompressFailKey, new DriverUncompressFailInfo(device, deviceDesc));
        }

        public static void PostDriverInstallFail( MobileEntity device,  string deviceDesc)
        {
            if (IsInvalidDevice(device) || !IsEnabled())
            {
                return;
            }
            
            CurrentConnectionStatus = StageCode.Driver_Install_Fail;
            DataCollectManager.PostStreamData(DriverInstallFailKey, new DeviceInstallFailInfo(device, deviceDesc));
        }

        public static void PostDaemonInstallFail( MobileEntity device,  string workPath,  string commandLine)
        {
            if (IsInvalidDevice(device) || !IsEnabled())
            {
                return;
            }
            
            CurrentConnectionStatus = StageCode.Daemon_Install_Fail;
            DataCollectManager.PostStreamData(DaemonInstallFailKey, new DaemonInstallFailInfo(device, workPath, commandLine));
        }

        private static string GetDevicePSN( MobileEntity device)
        {
            ADBInterface adb = device.Connection.Interface as ADBInterface;
            if (adb == null)
            {
                // Connections without an ADB interface, or with an empty serial, all map to the
                // single "NA" entry in the XML store.
                return "NA";
            }
            
            // Android devices are keyed by PSN, other platforms by SerialNumber.
            string psn = (device.Connection.Platform == Platform.Android) ? adb.PSN : adb.SerialNumber;
            
            return !string.IsNullOrEmpty(psn) ? psn : "NA";
        }

        private static bool IsInvalidDevice( MobileEntity device)
        {
            return device == null || device.Device == AndroidDevice.UnknownDevice;
        }

        private static bool IsEnabled()
        {
            return enabled;
        }

        private static void CheckConnectReportCallback()
        {
            XMLData.Instance.NoticeUser -= connectReportCallback;
            XMLData.Instance.NoticeUser += connectReportCallback;
        }

        private static void connectReportCallback( object sender,  AppConnectNoticeEvent e)
        {
            // A false Success is posted under ReportFailKey, a true one under ReportSuccessKey.
            DataCollectManager.PostStreamData(!e.Success ? ReportFailKey : ReportSuccessKey, new ConnectReportInfo(e.Info));
        }

        public static StageCode CurrentConnectionStatus
        {
            get { return connectionStatus; }
            set
            {
                if (connectionStatus == StageCode.None)
                    connectionStatus = value;
            }
        }
    }
}

/*
 * Checks CollectData end to end. Each test takes the folder from Start and phones from Phone, runs
 * calls inside Posts to capture the texts they post, and reads the saved record back with Record.
 * CollectData keeps static state that every test shares: the enabled flag, CurrentConnectionStatus
 * and the XMLData instance. A test that disables the calls must therefore enable them again. The
 * tests pin the post texts field by field, the per-device counts on the fail and success sides,
 * the first-stage-wins rule, the choice of record key, and what an invalid device or an absent
 * registry value yields.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Common.DataCollect.DriverConnect;
using ZALRELIN.Device;
using static DriverConnect.Tests.Host;

namespace DriverConnect.Tests
{
    public class CollectDataTests
    {
        [Fact]
        public void PostDriverVersionEnablesTheCallsAndZeroesEachSessionCount()
        {
            string folder = Start();
            MobileEntity phone = Phone("J1");
            Posts(() => { CollectData.PostConnectionStart(phone); CollectData.PostConnectionFailure(phone); });
            // A start does not count, so it is the failure ending the session that raises
            // SessionConnectCount to 1.
            Assert.Equal("1", Record(folder, "J1").GetAttribute("SessionConnectCount"));

            // Reloading the store before PostDriverVersion mirrors a program restart. The new
            // version zeroes the session count but keeps the record.
            XMLData.Create(folder, ModelVersion);
            CollectData.PostDriverVersion(new Version(3, 1, 0));
            Assert.Equal("0", Record(folder, "J1").GetAttribute("SessionConnectCount"));
            // A single post shows the calls are enabled again.
            Assert.Single(Posts(() => CollectData.PostConnectionStart(phone)));
        }

        [Fact]
        public void NothingIsRecordedOrPostedBeforePostDriverVersion()
        {
            string folder = Start();
            // Reflection clears the private static enabled flag to recreate the state before
            // PostDriverVersion. The finally block calls PostDriverVersion again so later tests
            // find the calls enabled.
            typeof(CollectData).GetField("enabled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            MobileEntity phone = Phone("R1");
            try
            {
                // An invalid device still has its failure posted. A disabled collector posts
                // nothing at all and writes no record.
                Assert.Empty(Posts(() => { PostEachCall(phone); CollectData.PostDataInDevice(); }));
                Assert.Null(Record(folder, "R1"));
            }
            finally
            {
                CollectData.PostDriverVersion(ModelVersion);
            }
        }

        [Fact]
        public void PostConnectionStartRecordsTheBeginAndPostsTheDevice()
        {
            string folder = Start();
            MobileEntity phone = Phone("J2");
            Register(phone, "ClassGUID", "{guid}");
            // Seeds a stage as if left from an earlier attempt, which the start must clear back to
            // None.
            CollectData.CurrentConnectionStatus = StageCode.Driver_Not_Ready;
            string post = Post(Posts(() => CollectData.PostConnectionStart(phone)), "ConnectStart");
            Assert.Equal(StageCode.None, CollectData.CurrentConnectionStatus);
            // Ids are posted in decimal. Device_ID is the device node's Id, and Dev_Class_GUID is
            // the ClassGUID value registered for the device.
            Assert.Contains("Connect_Type=AndroidADB, Device_VID=6353, Device_PID=20199, Device_ID=node, Dev_Class_GUID={guid}, Device_Description=ADB Interface", post);
            Assert.Contains("Dev_Manufacturer=Google, Dev_Friend_Name=ADB Interface, Device_Platform=Android", post);
            // The start stamps BeginConnectTime but leaves TotalConnectCount at 0, because only an
            // ended attempt counts.
            AssertRecorded(Record(folder, "J2"), "TotalConnectCount", "0");
        }

        [Fact]
        public void PostConnectionSuccessRecordsTheEndAndPostsTheMode()
        {
            string folder = Start();
            MobileEntity phone = Phone("J3");
            string post = Post(Posts(() => { CollectData.PostConnectionStart(phone); CollectData.PostConnectionSuccess(phone); }), "ConnectSuccess");
            // A success post carries only the connection mode and the platform.
            Assert.EndsWith(": Connect_Type=AndroidADB, Device_Platform=Android", post);
            AssertRecorded(Record(folder, "J3"), "TotalConnectCount", "1");
            // Times are stored as DateTime text, so an end never set still reads as the text of
            // DateTime.MinValue.
            Assert.NotEqual(DateTime.MinValue.ToString(), Record(folder, "J3")["SuccessConnect"].GetAttribute("LastEndConnectTime"));
        }

        [Fact]
        public void PostConnectionFailureCountsOnBothSidesAndPostsTheSystemAndStage()
        {
            string folder = Start();
            // With no stage set and the ADB interface missing, the failure is described as
            // ADB_Interface_Not_Found.
            MobileEntity phone = Phone("J4", interfaceExisted: false);
            string post = Post(Posts(() => { CollectData.PostConnectionStart(phone); CollectData.PostConnectionFailure(phone); }), "ConnectFail");
            // User_OS_Type=1 is posted for invalid devices too, so it does not come from the
            // device.
            Assert.Contains("Connect_Type=AndroidADB, Connect_Status=Connected, Driver_Install_State=Installed, Driver_Node_Status=Ready, User_OS_Type=1", post);
            // The expected values are read from Environment when the test runs, so it holds on
            // either bitness and any OS version.
            Assert.Contains("OS_BITS=" + (Environment.Is64BitOperatingSystem ? 64 : 32), post);
            Assert.Contains("OS_Version_Code_Major=" + Environment.OSVersion.Version.Major, post);
            Assert.Contains("Deviece_ID=node, Device_Friend_Name=Pixel, Failure_Description=ADB_Interface_Not_Found, Device_Platform=Android", post);
            // One failure counts on both sides of the record: TryFailCount is 1 under FailConnect
            // and under SuccessConnect.
            Assert.Equal("1", Record(folder, "J4")["FailConnect"].GetAttribute("TryFailCount"));
            Assert.Equal("1", Record(folder, "J4")["SuccessConnect"].GetAttribute("TryFailCount"));
        }

        [Fact]
        public void PostDeviceNotReadyPostsTheDriverServiceAndFilters()
        {
            Start();
            MobileEntity phone = Phone("J5");
            // LowerFilters is written as several strings, and the post joins them with a comma and
            // no space.
            Register(phone, "Service", "WinUSB", "LowerFilters", new[] { "first", "second" });
            Posts(() => CollectData.PostConnectionStart(phone));
            string post = Post(Posts(() => CollectData.PostDeviceNotReady(phone)), "DeviceNotReady");
            Assert.EndsWith(": Driver_Services=WinUSB, Driver_Lower_Filter=first,second", post);
            // The not-ready post also sets the stage that a later failure post will describe.
            Assert.Equal(StageCode.Driver_Not_Ready, CollectData.CurrentConnectionStatus);
        }

        [Fact]
        public void PostDriverUncompressFailPostsTheTargetPath()
        {
            Start();
            MobileEntity phone = Phone("J6");
            Posts(() => CollectData.PostConnectionStart(phone));
            // The uncompress failure is posted under the name UninstallDrive with the path
            // unchanged, and it sets the stage Driver_Uncompress_Fail.
            Assert.EndsWith(": Uncompress_Target_Path=C:\\drivers\\adb", Post(Posts(() => CollectData.PostDriverUncompressFail(phone, "C:\\drivers\\adb")), "UninstallDrive"));
            Assert.Equal(StageCode.Driver_Uncompress_Fail, CollectData.CurrentConnectionStatus);
        }

        [Fact]
        public void PostDriverInstallFailPostsTheFirstParsableDriverVer()
        {
            string folder = Start();
            MobileEntity phone = Phone("J7");
            string inf = Path.Combine(folder, "android.INF");
            // The first DriverVer value, 1.0, has no date part and yields no version, so the later
            // entry is used. That entry sits under a lower-case [version] header with spaces
            // around the key and the equals sign. Its value is a date and then a version:
            // 6.1.7600.16385 gives major 6, minor 1, build 7600 and revision 16385, and the post
            // lists Revision before Build.
            File.WriteAllText(inf, "[Strings]\r\nDriverVer=1.0\r\n; comment=x\r\n[version]\r\n DriverVer = 06/21/2006,6.1.7600.16385,7.0\r\n");
            Posts(() => CollectData.PostConnectionStart(phone));
            string post = Post(Posts(() => CollectData.PostDriverInstallFail(phone, inf)), "InstallDrive");
            Assert.Contains(": Driver_Version_Code_Major=6, Driver_Version_Code_Minor=1, Driver_Version_Code_Revision=16385, Driver_Version_Code_Build=7600,", post);
            Assert.Equal(StageCode.Driver_Install_Fail, CollectData.CurrentConnectionStatus);
        }

        [Fact]
        public void PostDriverInstallFailPostsZerosWithoutAParsableVersion()
        {
            string folder = Start();
            MobileEntity phone = Phone("R7");
            // Each of four inputs posts all zeros. One has a word where the version should be. Two
            // have a bare 6.1 with no date, one under [Strings] and one in a .txt file. The fourth
            // does not exist, so a missing file posts zeros rather than throwing.
            string noVersion = Path.Combine(folder, "none.inf"), noValue = Path.Combine(folder, "empty.inf"), text = Path.Combine(folder, "driver.txt");
            File.WriteAllText(noVersion, "[Version]\nDriverVer=06/21/2006,release\n");
            File.WriteAllText(noValue, "[Strings]\nDriverVer=6.1\n");
            File.WriteAllText(text, "[Version]\nDriverVer=6.1\n");
            foreach (string inf in new[] { noVersion, noValue, text, Path.Combine(folder, "missing.inf") })
            {
                Assert.Contains(": Driver_Version_Code_Major=0, Driver_Version_Code_Minor=0, Driver_Version_Code_Revision=0, Driver_Version_Code_Build=0,",
                                Post(Posts(() => CollectData.PostDriverInstallFail(phone, inf)), "InstallDrive"));
            }
        }

        [Fact]
        public void PostDaemonInstallFailPostsTheCodeAndText()
        {
            Start();
            MobileEntity phone = Phone("J8");
            Posts(() => CollectData.PostConnectionStart(phone));
            // The daemon failure posts the error code and text unchanged and sets the stage
            // Daemon_Install_Fail.
            Assert.EndsWith(": ADB_Error_Code=-5, ADB_Error_Text=adb start-server failed", Post(Posts(() => CollectData.PostDaemonInstallFail(phone, "-5", "adb start-server failed")), "InstallDaemon"));
            Assert.Equal(StageCode.Daemon_Install_Fail, CollectData.CurrentConnectionStatus);
        }

        [Fact]
        public void PostDataInDeviceRaisesEachPendingReportOnce()
        {
            Start();
            MobileEntity phone = Phone("J9");
            Posts(() =>
            {
                CollectData.PostConnectionStart(phone);
                CollectData.PostConnectionFailure(phone);
                CollectData.PostConnectionStart(phone);
                CollectData.PostConnectionSuccess(phone);
            });
            // After a failed and a successful session, two reports are pending. UninstallDaemon
            // carries fail count 1 and the Unix epoch as its estimated connect time, and
            // ConnectReport carries the count reset to 0. In both, Device_Platform holds the
            // model. A second call finds nothing pending.
            var reports = Posts(CollectData.PostDataInDevice);
            Assert.Equal(2, reports.Count);
            Assert.Contains(": Connect_Time_Estimate=" + new DateTime(1970, 1, 1) + ", Connect_TryFail_Count=1, Device_Platform=Pixel", Post(reports, "UninstallDaemon"));
            Assert.Contains(", Connect_TryFail_Count=0, Device_Platform=Pixel", Post(reports, "ConnectReport"));
            Assert.Empty(Posts(CollectData.PostDataInDevice));
        }

        [Fact]
        public void AnInvalidDeviceIsSkippedButItsFailureIsPosted()
        {
            string folder = Start();
            // A null device and the shared UnknownDevice are both skipped. Of the seven calls only
            // the failure posts, with empty text fields, zero ids and Failure_Description None,
            // and no NA record is written.
            MobileEntity unknown = new MobileEntity { Device = AndroidDevice.UnknownDevice };
            foreach (MobileEntity device in new[] { null, unknown })
            {
                string post = Assert.Single(Posts(() => PostEachCall(device)));
                Assert.Contains("ConnectFail: Connect_Type=, Connect_Status=, Driver_Install_State=, Driver_Node_Status=, User_OS_Type=1", post);
                Assert.Contains("Device_VID=0, Device_PID=0, Deviece_ID=, Device_Friend_Name=, Failure_Description=None, Device_Platform=", post);
            }
            Assert.Null(Record(folder, "NA"));
        }

        [Fact]
        public void TheFirstStageWinsUntilTheNextStart()
        {
            Start();
            MobileEntity phone = Phone("R3", interfaceExisted: false);
            // With the mode not AndroidADB, the failure posts Driver_Node_Status=Unknown instead
            // of the expected Ready.
            phone.Connection.Mode = DeviceConnectionMode.Unknown;
            var posts = Posts(() =>
            {
                CollectData.PostConnectionStart(phone);
                // Not-ready comes first, so its stage survives the daemon failure. The failure is
                // described as Driver_Not_Ready even though the interface is also missing.
                CollectData.PostDeviceNotReady(phone);
                CollectData.PostDaemonInstallFail(phone, "1", "text");
                CollectData.PostConnectionFailure(phone);
            });
            Assert.Contains("Driver_Node_Status=Unknown", Post(posts, "ConnectFail"));
            Assert.Contains("Failure_Description=Driver_Not_Ready", Post(posts, "ConnectFail"));

            ((ADBInterface)phone.Connection.Interface).Existed = true;
            // The next start clears the stage, and with the interface now present the failure has
            // nothing to describe.
            posts = Posts(() => { CollectData.PostConnectionStart(phone); CollectData.PostConnectionFailure(phone); });
            Assert.Contains("Failure_Description=None", Post(posts, "ConnectFail"));
        }

        [Fact]
        public void TheDeviceKeyIsThePsnOnAndroidTheSerialNumberElseAndNAWithoutAdb()
        {
            string folder = Start();
            MobileEntity android = Phone("R4"), other = Phone("R4other"), noPsn = Phone(""), noAdb = Phone("R4none");
            other.Connection.Platform = Platform.Unknown;
            noAdb.Connection.Interface = null;
            // On Android the record is keyed by the PSN, and on another platform by the serial
            // number, which Phone gives as serial-R4other.
            Posts(() => { foreach (MobileEntity phone in new[] { android, other }) CollectData.PostConnectionStart(phone); });
            Assert.NotNull(Record(folder, "R4"));
            Assert.NotNull(Record(folder, "serial-R4other"));
            Assert.Null(Record(folder, "R4other"));

            // An empty PSN and a connection without an ADB interface both fall back to the shared
            // NA key. The start leaves its count at 0, and the failure raises it to 1.
            Posts(() => CollectData.PostConnectionStart(noPsn));
            AssertRecorded(Record(folder, "NA"), "TotalConnectCount", "0");
            Posts(() => CollectData.PostConnectionFailure(noAdb));
            AssertRecorded(Record(folder, "NA"), "TotalConnectCount", "1");
        }

        [Fact]
        public void RegistryValuesThatAreAbsentPostNothing()
        {
            Start();
            // The second phone's id names a registry key that does not exist.
            MobileEntity registered = Phone("R5"), unregistered = Phone("R5", id: @"USB\VID_0000&PID_0000\absent");
            Register(registered, "Service", "WinUSB");
            var posts = Posts(() =>
            {
                CollectData.PostConnectionStart(registered);
                CollectData.PostDeviceNotReady(registered);
                CollectData.PostDeviceNotReady(unregistered);
            });
            // An absent value posts as empty text, whether the value is missing from an existing
            // key or the whole key is missing.
            Assert.Contains("Dev_Class_GUID=, ", Post(posts, "ConnectStart"));
            // Each post is the name DataCollect.DriverConnect.<name>, a colon, then the fields,
            // compared here as whole strings.
            Assert.Equal("DataCollect.DriverConnect.DeviceNotReady: Driver_Services=WinUSB, Driver_Lower_Filter=", posts[1]);
            Assert.Equal("DataCollect.DriverConnect.DeviceNotReady: Driver_Services=, Driver_Lower_Filter=", posts[2]);
        }

        /// <summary>
        /// Runs every device call once, with the start first so that the stage calls follow it.
        /// </summary>
        private static void PostEachCall(MobileEntity device)
        {
            CollectData.PostConnectionStart(device);
            CollectData.PostDeviceNotReady(device);
            CollectData.PostDriverUncompressFail(device, "path");
            CollectData.PostDriverInstallFail(device, "driver.inf");
            CollectData.PostDaemonInstallFail(device, "1", "text");
            CollectData.PostConnectionSuccess(device);
            CollectData.PostConnectionFailure(device);
        }

        private static void AssertRecorded(XmlElement record, string name, string value)
        {
            // BeginConnectTime must have been stamped. It is checked against the text of
            // DateTime.MinValue because the record stores times as text.
            Assert.NotNull(record);
            Assert.Equal(value, record.GetAttribute(name));
            Assert.NotEqual(DateTime.MinValue.ToString(), record.GetAttribute("BeginConnectTime"));
        }
    }
}

/*
 * Persists per-device connection statistics in an XML file under the application-data folder and
 * decides when a success or failure summary is due. Access goes through one shared instance, which
 * Instance creates on first use and Create replaces; it owns a single XmlDocument. Each device is
 * a child element of the root, keyed by its PSN attribute, and holds counters, begin and end
 * times, and one subelement each for success and fail info. Callers read a DeviceNode from its
 * element, change it and write it back into the same element. The document reaches disk only
 * through Save, and summaries go out through the NoticeUser event.
 */
using System;
using System.Xml;
using System.IO;
using System.Diagnostics;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    public class XMLData
    {
        public static XMLData Instance
        {
            get
            {
                if (instance == null)
                {
                    // The first access loads or creates the file at the default path.
                    instance = new XMLData("");
                }
                return instance;
            }
        }

        private static XMLData instance;
        private XmlDocument document;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string storedFilePath;

        public string FilePath
        {
            get { return storedFilePath; }
            private set { storedFilePath = value; }
        }

        public static readonly string FileName = "DataCollect.DriverConnect.xml";

        private XMLData(string filePath = "")
        {
            if (string.IsNullOrEmpty(filePath))
            {
                // The default location is a fixed subfolder chain under the roaming
                // application-data folder. A non-empty filePath replaces that whole folder, and
                // FileName is appended in both cases.
                FilePath = Path.Combine(
                    Path.Combine(
                       Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                                    "WinMultiMobileManager"),
                                    "DriverConnect"),
                     FileName);
            }
            else
            {
                FilePath = Path.Combine(filePath, FileName);
            }
            FileLoadOrCreate();
        }

        private static readonly string RootName = "DataCollectMap";

        public static XMLData Create(string filePath = "",  Version ModuleVersion = null)
        {
            // The replaced instance's finalizer would later write its older document over the file.
            if (instance != null)
            {
                GC.SuppressFinalize(instance);
            }
            instance = new XMLData(filePath);
            
            if (ModuleVersion != null)
            {
                // DefaultVersion is static and is what CheckSameVersion compares stored versions
                // against, so it changes the check for every device.
                XMLData.DeviceConnectNode.DefaultVersion = ModuleVersion;
            }
            
            return instance;
        }

        public event EventHandler<AppConnectNoticeEvent> NoticeUser;

        public void InitModelVersion( Version ModuleVersion)
        {
            if (document == null || string.IsNullOrEmpty(FilePath))
            {
                return;
            }
            
            // Starts a new session: each device's SessionConnectCount drops to 0. The change
            // reaches disk only at the next Save.
            XMLData.DeviceConnectNode.DefaultVersion = ModuleVersion;
            XmlElement rootElement = document.DocumentElement;
            if (rootElement == null)
            {
                return;
            }
            
            for (int i = rootElement.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlElement device = rootElement.ChildNodes[i] as XmlElement;
                // AddTotalConnectCountAndReturnDeviceNode moves the found element to the end of
                // the root, so the loop runs backward to visit each element once. For example,
                // with children A, B, C: C moves (A, B, C), then B (A, C, B), then A (C, B, A).
                DeviceNode deviceNode = AddTotalConnectCountAndReturnDeviceNode(device.GetAttribute(XMLData.DeviceNode.PSNName));
                deviceNode.SessionConnectCount = 0;
                deviceNode.Write(device);
            }
        }

        public void IncTotalConnectCountAndBeginTime( string psn,  string devicePlatform)
        {
            // Despite its name, this call does not raise any counter here; it only finds or
            // creates the device element.
            DeviceNode deviceNode = AddTotalConnectCountAndReturnDeviceNode(psn, devicePlatform);
            deviceNode.BeginConnectTime = DateTime.Now;
            deviceNode.Write(FindConnectInfo(psn));
        }

        public bool SaveEndTimeAndReport( bool connectSuccess,  string psn,  TimeSpan checkInterval)
        {
            if (string.IsNullOrEmpty(psn))
            {
                return false;
            }
            
            DeviceNode deviceNode = AddTotalConnectCountAndReturnDeviceNode(psn);
            deviceNode.EndConnectTime = DateTime.Now;
            // Only the record for this outcome takes part in the version and reboot checks.
            DeviceConnectNode dNode = !connectSuccess ? deviceNode.FailInfo : deviceNode.SuccessInfo;
            
            // The && stops early, so a version mismatch skips the reboot check. A failed check
            // resets the record's time and makes reportEvent false. For example, the first outcome
            // ever has LastEndConnectTime at MinValue, which is before boot, so it only stamps the
            // time and does not report.
            bool reportEvent = dNode.CheckSameVersion() && dNode.CheckSystemContinueRun() ? deviceNode.CheckStatusContinue(connectSuccess, checkInterval)
                                                                                                            : false;
                                                                                                            
            // Failures are counted on both records so that either one carries the run of failures
            // since the last reported success.
            if (!connectSuccess)
            {
                deviceNode.FailInfo.TryFailCount += 1;
                deviceNode.SuccessInfo.TryFailCount += 1;
            }
            // Counters are raised after the check but before the upload, so the event includes
            // this attempt.
            deviceNode.TotalConnectCount += 1;
            deviceNode.SessionConnectCount += 1;

            if (reportEvent)
            {
                UploadConnectInfo(connectSuccess, deviceNode);
            }
            
            // Each outcome is written back and saved right away, whether or not a report was
            // raised.
            deviceNode.Write(FindConnectInfo(psn));
            Save();
            return reportEvent;
        }

        public bool CheckStatusForReport()
        {
            if (document == null || string.IsNullOrEmpty(FilePath))
                return false;
            XmlElement rootElement = document.DocumentElement;
            if (rootElement == null)
                return false;
            bool SaveFile = false;
            // Runs backward for the same reason as in InitModelVersion: each lookup moves the
            // element to the end of the root.
            for (int i = rootElement.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlElement device = rootElement.ChildNodes[i] as XmlElement;
                DeviceNode deviceNode = AddTotalConnectCountAndReturnDeviceNode(device.GetAttribute(XMLData.DeviceNode.PSNName));
                // Raises the pending summary of each record still marked ExitCommit, such as one
                // left by a version change or a reboot.
                SaveFile |= CheckAndUploadConnectSaveInfo(deviceNode, deviceNode.SuccessInfo);
                SaveFile |= CheckAndUploadConnectSaveInfo(deviceNode, deviceNode.FailInfo);
                // SaveFile is never reset inside the loop, so once any device has reported, every
                // device visited after it is also rewritten with the values just read.
                if (SaveFile)
                {
                    deviceNode.Write(device);
                }
            }
            // Reports whether any summary was raised. The document itself is not saved here.
            return SaveFile;
        }
        
        private bool CheckAndUploadConnectSaveInfo(XMLData.DeviceNode deviceNode, XMLData.DeviceConnectNode checkNode)
        {
            // Without subscribers nothing is raised, and ExitCommit stays set for a later call.
            if (checkNode.ExitCommit && NoticeUser != null)
            {
                // A record that was never stamped still holds MinValue and has no summary to send.
                if (checkNode.LastEndConnectTime != DateTime.MinValue)
                {
                    UploadConnectInfo(checkNode == deviceNode.SuccessInfo, deviceNode);
                    checkNode.ExitCommit = false;
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// The finalizer saves the document, and drops a save error, since nothing could catch it.
        /// The document may already be finalized when this runs.
        /// </summary>
        ~XMLData()
        {
            try
            {
                Save();
            }
            catch { }
        }
        
        private bool FileLoadOrCreate()
        {
            document = new XmlDocument();
            // ReloadXMLFile deletes a file it cannot parse, so a missing or broken file is rebuilt
            // with only the declaration and an empty root, losing any stored counters.
            if (!File.Exists(FilePath) || !ReloadXMLFile(FilePath))
            {
                document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", "yes"));
                document.AppendChild(document.CreateElement(RootName));
                // Creates the folder chain before the first save to a new location.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                Save();
            }
            else
            {
                document.Load(FilePath);
            }
            return true;
        }

        private bool ReloadXMLFile(string mapFilePath)
        {
            document = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities.
            document.XmlResolver = null;
            try
            {
                document.Load(FilePath);
                return true;
            }
            catch(Exception)
            {
                // Deletes the unreadable file so that FileLoadOrCreate can write a fresh one in
                // its place.
                File.Delete(FilePath);
                return false;
            }
        }
        
        public bool Save()
        {
            if (document == null || string.IsNullOrEmpty(FilePath))
                return false;
            document.Save(FilePath);
            return true;
        }

        private XmlElement FindConnectInfo( string psn)
        {
            if (document == null || string.IsNullOrEmpty(psn))
            {
                return null;
            }
            // Device elements carry the same name as the root, so the path matches DataCollectMap
            // children of the root DataCollectMap whose PSN attribute equals psn. It returns null
            // when none match.
            return document.SelectSingleNode(string.Format("DataCollectMap/{0}[@{1}='{2}']",
                                                        XMLData.DeviceNode.NodeName,
                                                        XMLData.DeviceNode.PSNName,
                                                        psn)) as XmlElement;
        }

        private DeviceNode AddTotalConnectCountAndReturnDeviceNode( string psn,  string devicePlatform = "Android")
        {
            XmlElement device = FindConnectInfo(psn);
            XMLData.DeviceNode dNode = new XMLData.DeviceNode(psn, devicePlatform);
            // A new device is written with zero counters and empty records before being appended.
            // An existing element is read, and AppendChild then moves it to the end of the root.
            document.DocumentElement.AppendChild(device == null
                ? dNode.Write(document.CreateElement(XMLData.DeviceNode.NodeName))
                : dNode.Read(device));
            return dNode;
        }

        private void UploadConnectInfo( bool connectSuccess,  DeviceNode deviceNode)
        {
            // Copying the delegate means the null check and the call use the same subscriber list.
            EventHandler<AppConnectNoticeEvent> handler = NoticeUser;
            
            if (handler != null)
            {
                XMLData.DeviceConnectNode node = !connectSuccess ? deviceNode.FailInfo : deviceNode.SuccessInfo;
                // The event carries the failure run of the reported outcome. On success it is read
                // before the reset below, so three failures followed by a reported success send a
                // TryFailCount of 3 and then zero both records.
                deviceNode.TryFailCount = node.TryFailCount;

                if (connectSuccess)
                {
                    deviceNode.FailInfo.TryFailCount = 0;
                    deviceNode.SuccessInfo.TryFailCount = 0;
                }

                handler(this, new AppConnectNoticeEvent(connectSuccess, deviceNode));
            }
        }
        /// <summary>
        /// Holds the state of one device element: PSN, total and session counts, begin and end
        /// times, platform, and one success and one fail record. Read and Write map these values to
        /// and from the attributes and subelements of that element.
        /// </summary>
        internal class DeviceNode : IDeviceReprortInfo
        {
            public DeviceNode( string psn,  string devicePlatform)
            {
                PSN = psn;
                TotalConnectCount = 0;
                SessionConnectCount = 0;
                SuccessInfo = new DeviceConnectNode();
                FailInfo = new DeviceConnectNode();
                DeviceOSPlatform = devicePlatform;
            }
            
            public static readonly string NodeName = "DataCollectMap";
            public static readonly string PSNName = "PSN";
            private static readonly string TotalConnectCountName = "TotalConnectCount";
            private static readonly string SessionConnectCountName = "SessionConnectCount";
            private static readonly string BeginConnectTimeName = "BeginConnectTime";
            private static readonly string EndConnectTimeName = "EndConnectTime";
            private static readonly string DeviceOSPlatformName = "DeviceOSPlatform";

            /// <summary>
            /// The record of this outcome is the host, and the other outcome's record is the
            /// comparison. A report is due only when the host's last stamp is at least
            /// checkInterval old and no later than the other record's stamp.
            /// </summary>
            public bool CheckStatusContinue( bool connectSuccess,  TimeSpan checkInterval)
            {
                DeviceConnectNode host = !connectSuccess ? FailInfo : SuccessInfo;
                DeviceConnectNode other = !connectSuccess ? SuccessInfo : FailInfo;
                bool checkTimeOk = host.LastEndConnectTime + checkInterval <= DateTime.Now;
                bool isNewConnect = host.LastEndConnectTime >= other.LastEndConnectTime;
                
                // The stamp is refreshed both when a report goes out and when the other outcome
                // happened more recently, so a switch of outcome restarts the window. For example,
                // with a success interval of 30 minutes, a success stamp at 10:00 and a fail stamp
                // at 10:10, a success at 10:20 moves the stamp to 10:20 and reports nothing.
                if (checkTimeOk || !isNewConnect)
                {
                    host.UpdateLastEndConnectTime();
                }
                
                if (checkTimeOk)
                {
                    if (isNewConnect)
                    {
                        host.ExitCommit = false;
                    }
                }
                
                return checkTimeOk && isNewConnect;
            }
            
            private TimeSpan GetLastConnectDuration()
            {
                // Prefers end minus begin. If that is negative, because a new attempt began after
                // the last end, it falls back to a record's last stamp minus begin, and finally
                // clamps to zero. For example, begin 10:00:00 and end 10:00:05 give 5 seconds.
                TimeSpan current = EndConnectTime - BeginConnectTime;
                TimeSpan success = SuccessInfo.LastEndConnectTime - BeginConnectTime;
                TimeSpan fail = FailInfo.LastEndConnectTime - BeginConnectTime;
                TimeSpan duration = current >= TimeSpan.Zero ? current
                                                             : (fail >= TimeSpan.Zero ? fail : (success > fail) ? success : fail);
                
                return duration >= TimeSpan.Zero ? duration : TimeSpan.Zero;
            }
            
            public XmlElement Read( XmlElement thisNode)
            {
                if (thisNode == null)
                {
                    return thisNode;
                }
                
                PSN = thisNode.GetAttribute(PSNName);
                
                int i = 0;
                // A missing or unparsable count reads as 0.
                int.TryParse(thisNode.GetAttribute(TotalConnectCountName), out i);
                TotalConnectCount = i;
                
                i = 0;
                int.TryParse(thisNode.GetAttribute(SessionConnectCountName), out i);
                SessionConnectCount = i;
                
                FailInfo.Read(IsConnectSubNodeExist(thisNode, DeviceConnectNode.FailNodeName));
                SuccessInfo.Read(IsConnectSubNodeExist(thisNode, DeviceConnectNode.SuccessNodeName));
                
                DateTime tempTime = DateTime.Now;
                // DateTime.TryParse sets its out value to MinValue on failure, so a missing time
                // becomes MinValue, not the DateTime.Now set above.
                DateTime.TryParse(thisNode.GetAttribute(BeginConnectTimeName), out tempTime);
                BeginConnectTime = tempTime;
                
                tempTime = DateTime.Now;
                DateTime.TryParse(thisNode.GetAttribute(EndConnectTimeName), out tempTime);
                EndConnectTime = tempTime;
                
                string devicePlatform = thisNode.GetAttribute(DeviceOSPlatformName);
                
                // Without a stored platform the constructor's value, "Android" by default, is
                // kept.
                if (!string.IsNullOrEmpty(devicePlatform))
                {
                    DeviceOSPlatform = devicePlatform;
                }
                return thisNode;
            }
            
            public XmlElement Write(XmlElement thisNode)
            {
                if (thisNode == null)
                {
                    return thisNode;
                }
                
                thisNode.SetAttribute(PSNName, PSN);
                thisNode.SetAttribute(TotalConnectCountName, TotalConnectCount.ToString());
                thisNode.SetAttribute(SessionConnectCountName, SessionConnectCount.ToString());
                FailInfo.Write(CheckCreateConnectSubNode(thisNode, DeviceConnectNode.FailNodeName));
                SuccessInfo.Write(CheckCreateConnectSubNode(thisNode, DeviceConnectNode.SuccessNodeName));
                // Times are written with DateTime.ToString() in the current culture, with no
                // fraction of a second, and read back with DateTime.TryParse in the same culture.
                thisNode.SetAttribute(BeginConnectTimeName, BeginConnectTime.ToString());
                thisNode.SetAttribute(EndConnectTimeName, EndConnectTime.ToString());
                thisNode.SetAttribute(DeviceOSPlatformName, DeviceOSPlatform);
                return thisNode;
            }

            private XmlElement IsConnectSubNodeExist( XmlElement thisNode,  string nodeName)
            {
                if (thisNode == null || string.IsNullOrEmpty(nodeName))
                {
                    return null;
                }
                // Subnodes are direct children, as CheckCreateConnectSubNode appends them.
                return thisNode.SelectSingleNode(string.Format("./{0}", nodeName)) as XmlElement;
            }

            private XmlElement CheckCreateConnectSubNode( XmlElement thisNode,  string nodeName)
            {
                XmlElement node = IsConnectSubNodeExist(thisNode, nodeName);
                if (node == null)
                {
                    // New subelements are appended as direct children, which is where
                    // IsConnectSubNodeExist looks for them.
                    node = thisNode.AppendChild(thisNode.OwnerDocument.CreateElement(nodeName)) as XmlElement;
                }
                return node;
            }

            public string PSN { get; private set; }

            public int TotalConnectCount { get; set; }

            public int SessionConnectCount { get; set; }

            public DeviceConnectNode SuccessInfo { get; private set; }

            public DeviceConnectNode FailInfo { get; private set; }

            public DateTime BeginConnectTime { get; set; }

            public DateTime EndConnectTime { get; set; }

            public TimeSpan LastConnectDuration
            {
                get { return GetLastConnectDuration(); }
            }

            public int TryFailCount { get; set; }

            public string DeviceOSPlatform { get; private set; }
        }

        /// <summary>
        /// Success or fail record of one device: the last time this outcome started a report
        /// window, the program version it was stamped under, the ExitCommit flag for a pending
        /// summary, and the failure run.
        /// </summary>
        internal class DeviceConnectNode
        {
            public DeviceConnectNode()
            {
                LastEndConnectTime = DateTime.MinValue;
                ModelVersion = DefaultVersion;
                // A new record starts with ExitCommit set but LastEndConnectTime at MinValue,
                // which CheckAndUploadConnectSaveInfo skips.
                ExitCommit = true;
            }
            
            public static readonly string SuccessNodeName = "SuccessConnect";
            public static readonly string FailNodeName = "FailConnect";
            private static readonly string LastEndConnectTimeName = "LastEndConnectTime";
            private static readonly string TryFailCountName = "TryFailCount";
            private static readonly string ProgramVersionName = "ProgramVersion";
            private static readonly string CommitName = "Commit";
            /// <summary>
            /// Shared by all records and set through Create or InitModelVersion. The default is
            /// version 0.0.
            /// </summary>
            public static Version DefaultVersion = new Version();
            
            public XmlElement Read( XmlElement thisNode)
            {
                if (thisNode == null)
                {
                    return thisNode;
                }
                
                DateTime endTime = DateTime.MinValue;
                DateTime.TryParse(thisNode.GetAttribute(LastEndConnectTimeName), out endTime);
                LastEndConnectTime = endTime;
                
                try
                {
                    // A missing or malformed attribute makes the Version constructor throw, and
                    // the record then falls back to version 0.0.
                    ModelVersion = new Version(thisNode.GetAttribute(ProgramVersionName));
                }
                catch
                {
                    ModelVersion = new Version();
                }
                
                bool commit = true;
                // bool.TryParse sets its out value to false on failure, so a missing Commit
                // attribute reads as false.
                bool.TryParse(thisNode.GetAttribute(CommitName), out commit);
                ExitCommit = commit;
                
                int count = 0;
                int.TryParse(thisNode.GetAttribute(TryFailCountName), out count);
                TryFailCount = count;
                
                return thisNode;
            }
            
            public XmlElement Write( XmlElement thisNode)
            {
                if (thisNode == null)
                {
                    return thisNode;
                }
                
                try
                {
                    thisNode.SetAttribute(LastEndConnectTimeName, LastEndConnectTime.ToString());
                    // Every part is written, so the version reads back equal to DefaultVersion.
                    thisNode.SetAttribute(ProgramVersionName, ModelVersion.ToString());
                    thisNode.SetAttribute(CommitName, ExitCommit.ToString());
                    thisNode.SetAttribute(TryFailCountName, TryFailCount.ToString());
                }
                catch { }
                
                return thisNode;
            }
            
            public bool CheckSameVersion()
            {
                bool isSame = ModelVersion == DefaultVersion;
                
                if (!isSame)
                {
                    // After a version change the record adopts the current version, restarts its
                    // window now and marks a pending summary for CheckStatusForReport.
                    ExitCommit = true;
                    ModelVersion = DefaultVersion;
                    UpdateLastEndConnectTime();
                }
                return isSame;
            }
            
            public bool CheckSystemContinueRun()
            {
                // A stamp older than the estimated boot time means the system restarted. The
                // window restarts, and a pending summary is marked as after a version change.
                bool isFind = LastEndConnectTime >= TimeHelper.GetBeginBootTime();
                
                if (!isFind)
                {
                    ExitCommit = true;
                    UpdateLastEndConnectTime();
                }
                return isFind;
            }
            
            public void UpdateLastEndConnectTime()
            {
                LastEndConnectTime = DateTime.Now;
            }
            
            public DateTime LastEndConnectTime { get; private set; }
            public Version ModelVersion { get; private set; }
            public bool ExitCommit { get; set; }
            public int TryFailCount { get; set; }
        }
    }
}

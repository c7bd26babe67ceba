/*
 * Keeps a history of connection attempts for each device in an XML file and raises ConnectReported
 * when an attempt's outcome should be reported. Each public operation looks up a device element by
 * PSN and loads it into a DeviceNode, which has one DeviceConnectNode for success and one for
 * failure. It then changes counters and times and writes the node back into the same element. The
 * document lives in memory and reaches the file only through Save, which EndConnect and the
 * finalizer call. DeviceConnectNode.DefaultVersion is static state shared by all nodes and set
 * through Create and ResetSession.
 */
namespace A
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Xml;

    public class DeviceConnectRecorder
    {
        /// <summary>
        /// Shared instance returned by Instance; Create replaces it.
        /// </summary>
        private static DeviceConnectRecorder instance;
        /// <summary>
        /// In-memory copy of the file; every change lands here first and reaches the disk only
        /// through Save.
        /// </summary>
        private XmlDocument document;
        /// <summary>
        /// Backing delegate for ConnectReported, changed only through the compare-exchange loops in
        /// the event accessors.
        /// </summary>
        private EventHandler<DeviceConnectEventArgs> connectReported;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string filePath;
        public static readonly string FileName = ResourceStrings.Get(0x9f);
        /// <summary>
        /// Name of the root element created for a new or unreadable file.
        /// </summary>
        private static readonly string RootNodeName = ResourceStrings.Get(0xd0);

        /// <summary>
        /// Without a directory, the file goes two folder levels below the user's ApplicationData
        /// folder. Loading or creating the document happens right away, so construction touches the
        /// disk.
        /// </summary>
        private DeviceConnectRecorder(string saveDirectory = "")
        {
            if (string.IsNullOrEmpty(saveDirectory))
            {
                this.FilePath = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ResourceStrings.Get(0x77)), ResourceStrings.Get(0x8e)), FileName);
            }
            else
            {
                this.FilePath = Path.Combine(saveDirectory, FileName);
            }
            this.LoadDocument();
        }

        /// <summary>
        /// Builds a new instance even when one exists, so every call reads the file again.
        /// DefaultVersion is replaced only when the SSC.I check on modelVersion passes, and
        /// otherwise keeps its current value.
        /// </summary>
        public static DeviceConnectRecorder Create(string saveDirectory = "", Version modelVersion = null)
        {
            // The replaced instance's finalizer would later write its older document over the file.
            if (instance != null)
            {
                GC.SuppressFinalize(instance);
            }
            instance = new DeviceConnectRecorder(saveDirectory);
            if (SSC.I(modelVersion, RSC.I))
            {
                DeviceConnectNode.DefaultVersion = modelVersion;
            }
            return instance;
        }

        /// <summary>
        /// Creates an instance under the default directory on first use if Create has not made one.
        /// </summary>
        public static DeviceConnectRecorder Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DeviceConnectRecorder(string.Empty);
                }
                return instance;
            }
        }

        public event EventHandler<DeviceConnectEventArgs> ConnectReported
        {
            // Reads the current delegate, combines the new handler into it, and swaps the result
            // in only if the field has not changed meanwhile. Otherwise the loop retries with the
            // fresh value, so concurrent subscriptions are not lost.
            add
            {
                EventHandler<DeviceConnectEventArgs> handler2;
                EventHandler<DeviceConnectEventArgs> handler = this.connectReported;
                do
                {
                    handler2 = handler;
                    EventHandler<DeviceConnectEventArgs> handler3 = (EventHandler<DeviceConnectEventArgs>) Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler<DeviceConnectEventArgs>>(ref this.connectReported, handler3, handler2);
                }
                while (handler != handler2);
            }
            // Same retry loop as add, removing the handler instead; removing a handler that is not
            // subscribed leaves the delegate as it was.
            remove
            {
                EventHandler<DeviceConnectEventArgs> handler2;
                EventHandler<DeviceConnectEventArgs> handler = this.connectReported;
                do
                {
                    handler2 = handler;
                    EventHandler<DeviceConnectEventArgs> handler3 = (EventHandler<DeviceConnectEventArgs>) Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler<DeviceConnectEventArgs>>(ref this.connectReported, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        public string FilePath
        {
            get
            {
                return this.filePath;
            }
            private set
            {
                this.filePath = value;
            }
        }

        /// <summary>
        /// Zeroes SessionConnectCount for every device element and sets the version that new nodes
        /// will take. Nothing is saved here, so the reset reaches the file with the next Save.
        /// </summary>
        public void ResetSession(Version modelVersion)
        {
            if ((this.document == null) || string.IsNullOrEmpty(this.FilePath))
            {
                return;
            }
            // Set before the loop because GetDeviceNode builds DeviceConnectNode objects that take
            // DefaultVersion; a stored version attribute still overrides it in Read.
            DeviceConnectNode.DefaultVersion = modelVersion;
            XmlElement documentElement = this.document.DocumentElement;
            if (documentElement == null)
            {
                return;
            }
            // Walks backwards because GetDeviceNode moves each element it finds to the end of the
            // root. With children A, B, C the visits are C, B, A and the order ends as C, B, A, so
            // the indexes not yet visited never shift.
            for (int i = documentElement.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlElement node = TSC.I(documentElement.ChildNodes[i]);
                // An element with an empty PSN attribute is not found by FindDeviceElement, so
                // GetDeviceNode appends a new element for it, while the zeroed count is still
                // written to the original element.
                DeviceNode node2 = this.GetDeviceNode(node.GetAttribute(DeviceNode.PSNName), ResourceStrings.Get(0x2c));
                node2.SessionConnectCount = 0;
                XmlElement local2 = node2.Write(node);
            }
        }

        /// <summary>
        /// Records the attempt's start time in memory only, and the next Save, such as
        /// EndConnect's, persists it. With an empty PSN, Write receives null and nothing is stored,
        /// although GetDeviceNode has already appended a new element.
        /// </summary>
        public void BeginConnect(string device_psn, string device_platform)
        {
            DeviceNode node = this.GetDeviceNode(device_psn, device_platform);
            node.BeginConnectTime = DateTime.Now;
            XmlElement local1 = node.Write(this.FindDeviceElement(device_psn));
        }

        /// <summary>
        /// Closes an attempt: it updates times and counters, raises ConnectReported when all three
        /// checks pass and someone listens, writes the device element and saves the file. It
        /// returns false at once for an empty PSN and otherwise returns the result of the checks.
        /// </summary>
        public bool EndConnect(bool connectSuccess, string device_psn, TimeSpan checkInterval)
        {
            if (string.IsNullOrEmpty(device_psn))
            {
                return false;
            }
            DeviceNode node = this.GetDeviceNode(device_psn, ResourceStrings.Get(0x2c));
            node.EndConnectTime = DateTime.Now;
            // The checks run on the sub-node that matches this outcome: SuccessInfo for a success,
            // FailInfo for a failure.
            DeviceConnectNode node2 = !connectSuccess ? node.FailInfo : node.SuccessInfo;
            // The && chain stops early. When the version check fails it resets that sub-node, and
            // the system and status checks never run, so their changes to ExitCommit and
            // LastEndConnectTime are skipped too.
            bool flag = ((node2.CheckSameVersion() && node2.CheckSystemContinueRun()) && node.CheckStatusContinue(connectSuccess, checkInterval));
            // A failure counts against both sub-nodes, so whichever outcome is reported next
            // carries every failure since the last reset.
            if (!connectSuccess)
            {
                node.FailInfo.TryFailCount++;
                node.SuccessInfo.TryFailCount++;
            }
            // Both counters grow on every call that gets this far, success or failure;
            // ResetSession zeroes only the session counter.
            node.TotalConnectCount++;
            node.SessionConnectCount++;
            // Raised after the counts change so the report includes this attempt, and before Write
            // so that the fail counts zeroed by a reported success are written.
            if (flag)
            {
                this.RaiseConnectReported(connectSuccess, node);
            }
            XmlElement local4 = node.Write(this.FindDeviceElement(device_psn));
            bool local6 = this.Save();
            return flag;
        }

        /// <summary>
        /// Raises the deferred report for each sub-node still marked ExitCommit and clears the mark
        /// in memory. It returns false when there is no document, file path or root element, and
        /// also when nothing was reported. Nothing is saved here.
        /// </summary>
        public bool CommitPendingExits()
        {
            if ((this.document == null) || string.IsNullOrEmpty(this.FilePath))
            {
                return false;
            }
            XmlElement documentElement = this.document.DocumentElement;
            if (documentElement == null)
            {
                return false;
            }
            bool flag = false;
            // Runs backwards for the same reason as in ResetSession: GetDeviceNode moves each
            // visited element to the end of the root.
            for (int i = documentElement.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlElement node = TSC.I(documentElement.ChildNodes[i]);
                DeviceNode node2 = this.GetDeviceNode(node.GetAttribute(DeviceNode.PSNName), ResourceStrings.Get(0x2c));
                flag |= this.CommitPendingExit(node2, node2.SuccessInfo);
                flag |= this.CommitPendingExit(node2, node2.FailInfo);
                // flag accumulates over all devices, so once one device has reported, every
                // element visited after it is rewritten too.
                if (flag)
                {
                    XmlElement local3 = node2.Write(node);
                }
            }
            return flag;
        }

        /// <summary>
        /// Reports only while a handler is subscribed; with none, ExitCommit stays set and the
        /// report waits for a later call. The report counts as a success when Connect is the
        /// device's SuccessInfo.
        /// </summary>
        private bool CommitPendingExit(DeviceNode Device, DeviceConnectNode Connect)
        {
            if (Connect.ExitCommit && (this.connectReported != null) && USC.I(Connect.LastEndConnectTime, DateTime.MinValue))
            {
                this.RaiseConnectReported(Connect == Device.SuccessInfo, Device);
                // Cleared only after raising, so an exception from a handler leaves the mark set
                // in memory.
                Connect.ExitCommit = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves on finalization as well, so in-memory changes since the last Save can still reach
        /// the file. A save error is dropped, since nothing could catch it there.
        /// </summary>
        ~DeviceConnectRecorder()
        {
            try
            {
                bool local1 = this.Save();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true unless an exception escapes. XmlResolver is null, so loading resolves no
        /// external entities or DTDs. A missing or unparsable file is replaced by a declaration and
        /// an empty root element, and its folder is created before the first save.
        /// </summary>
        private bool LoadDocument()
        {
            this.document = new XmlDocument();
            this.document.XmlResolver = null;
            if (!File.Exists(this.FilePath) || !this.TryLoad(this.FilePath))
            {
                // TryLoad has just put a fresh document in place, so the declaration goes into an
                // empty document.
                XmlNode newChild = this.document.AppendChild(this.document.CreateXmlDeclaration(ResourceStrings.Get(0x3b), ResourceStrings.Get(0x42), ResourceStrings.Get(0x4d)));
                XmlNode node2 = this.document.AppendChild(this.document.CreateElement(RootNodeName));
                Directory.CreateDirectory(Path.GetDirectoryName(this.FilePath));
                bool local2 = this.Save();
            }
            else
            {
                // Loads the file again, replacing what TryLoad read into the document.
                this.document.Load(this.FilePath);
            }
            return true;
        }

        /// <summary>
        /// Loads FilePath into a fresh document without a resolver. On any load error the file is
        /// deleted and false is returned, so a corrupt file is discarded rather than repaired.
        /// </summary>
        private bool TryLoad(string filepath)
        {
            this.document = new XmlDocument();
            this.document.XmlResolver = null;
            try
            {
                this.document.Load(this.FilePath);
                return true;
            }
            catch
            {
                File.Delete(this.FilePath);
                return false;
            }
        }

        /// <summary>
        /// Writes the whole document over FilePath. Returns false only when there is no document or
        /// no path; IO errors from XmlDocument.Save reach the caller.
        /// </summary>
        public bool Save()
        {
            if ((this.document == null) || string.IsNullOrEmpty(this.FilePath))
            {
                return false;
            }
            this.document.Save(this.FilePath);
            return true;
        }

        /// <summary>
        /// Returns the first element matched by an XPath query built from the resource format
        /// string with the node name, the PSN attribute name and the PSN. Returns null when there
        /// is no document, the PSN is empty or nothing matches.
        /// </summary>
        private XmlElement FindDeviceElement(string device_psn)
        {
            if ((this.document == null) || string.IsNullOrEmpty(device_psn))
            {
                return null;
            }
            object[] args = new object[] { DeviceNode.NodeName, DeviceNode.PSNName, device_psn };
            return TSC.I(this.document.SelectSingleNode(string.Format(ResourceStrings.Get(0x54), args)));
        }

        /// <summary>
        /// Always yields a DeviceNode and leaves its element as the root's last child. An existing
        /// element is read into the node and moved to the end by AppendChild; a missing one is
        /// created from the node's defaults and appended. devicePlatform is kept only when the
        /// element has no platform attribute, and a root element must exist.
        /// </summary>
        private DeviceNode GetDeviceNode(string device_psn, string devicePlatform = "Android")
        {
            XmlElement xmlNode = this.FindDeviceElement(device_psn);
            DeviceNode node = new DeviceNode(device_psn, devicePlatform);
            XmlElement documentElement = this.document.DocumentElement;
            XmlElement element;
            if (xmlNode != null)
            {
                element = node.Read(xmlNode);
            }
            else
            {
                element = node.Write(this.document.CreateElement(DeviceNode.NodeName));
            }
            XmlNode local4 = documentElement.AppendChild(element);
            return node;
        }

        /// <summary>
        /// Takes a snapshot of the delegate so an unsubscribe between the null check and the call
        /// cannot clear it. When no handler is subscribed nothing happens, not even the reset of
        /// the fail counts.
        /// </summary>
        private void RaiseConnectReported(bool connect_success, DeviceNode node)
        {
            EventHandler<DeviceConnectEventArgs> handler = this.connectReported;
            DeviceConnectEventArgs args;
            if (handler != null)
            {
                DeviceConnectNode node2 = !connect_success ? node.FailInfo : node.SuccessInfo;
                // Copies the outcome's fail count onto the node, which is the TryFailCount the
                // event exposes; on success both sub-node counts are then zeroed. Example: three
                // failures and then a reported success report 3, and 0 and 0 are stored.
                node.TryFailCount = node2.TryFailCount;
                if (connect_success)
                {
                    node.SuccessInfo.TryFailCount = node.FailInfo.TryFailCount = 0;
                }
                args = new DeviceConnectEventArgs(connect_success, node);
                handler(this, args);
            }
        }

        /// <summary>
        /// In-memory form of one device element: PSN, total and session counts, begin and end times
        /// and platform as attributes, plus fail and success child elements handled by
        /// DeviceConnectNode.
        /// </summary>
        internal class DeviceNode : ZALRELIN.Common.DataCollect.DriverConnect.IDeviceReprortInfo
        {
            public DeviceNode(string psn, string devicePlatform)
            {
                this.PSN = psn;
                this.TotalConnectCount = 0;
                this.SessionConnectCount = 0;
                this.SuccessInfo = new DeviceConnectNode();
                this.FailInfo = new DeviceConnectNode();
                this.DeviceOSPlatform = devicePlatform;
            }
            /// <summary>
            /// Element and attribute names that FindDeviceElement also uses to build its XPath
            /// query.
            /// </summary>
            public static readonly string NodeName = ResourceStrings.Get(0xea);
            public static readonly string PSNName = ResourceStrings.Get(0xf7);
            private static readonly string TotalConnectCountName = ResourceStrings.Get(0xfe);
            private static readonly string SessionConnectCountName = ResourceStrings.Get(0x121);
            private static readonly string BeginConnectTimeName = ResourceStrings.Get(0x148);
            private static readonly string EndConnectTimeName = ResourceStrings.Get(0x169);
            private static readonly string DeviceOSPlatformName = ResourceStrings.Get(390);

            /// <summary>
            /// flag compares the outcome sub-node's last end time, offset by checkInterval, with
            /// now through ATC.I and BTC.I; flag2 compares it with the other sub-node's last end
            /// time through CTC.I. The time is refreshed when flag holds or flag2 fails, and only
            /// when both hold is ExitCommit cleared and true returned, so CommitPendingExit will
            /// not report this outcome again.
            /// </summary>
            public bool CheckStatusContinue(bool connectSuccess, TimeSpan checkInterval)
            {
                DeviceConnectNode node = !connectSuccess ? this.FailInfo : this.SuccessInfo;
                DeviceConnectNode node2 = !connectSuccess ? this.SuccessInfo : this.FailInfo;
                bool flag = BTC.I(ATC.I(node.LastEndConnectTime, checkInterval), DateTime.Now);
                bool flag2 = CTC.I(node.LastEndConnectTime, node2.LastEndConnectTime);
                if (flag || !flag2)
                {
                    node.UpdateLastEndConnectTime();
                }
                if (flag && flag2)
                {
                    node.ExitCommit = false;
                }
                return (flag && flag2);
            }

            /// <summary>
            /// Measures three spans from BeginConnectTime with WSC.I: to EndConnectTime, to the
            /// success sub-node's last end and to the fail sub-node's last end. It uses the
            /// end-time span if XSC.I accepts it against zero, otherwise the fail span if accepted,
            /// otherwise the one YSC.I picks. When ZSC.I holds against zero, the result becomes
            /// zero.
            /// </summary>
            private TimeSpan GetLastConnectDuration()
            {
                TimeSpan span = WSC.I(this.EndConnectTime, this.BeginConnectTime);
                TimeSpan span2 = WSC.I(this.SuccessInfo.LastEndConnectTime, this.BeginConnectTime);
                TimeSpan span3 = WSC.I(this.FailInfo.LastEndConnectTime, this.BeginConnectTime);
                TimeSpan span4 = XSC.I(span, TimeSpan.Zero) ? span : (XSC.I(span3, TimeSpan.Zero) ? span3 : (YSC.I(span2, span3) ? span2 : span3));
                return (ZSC.I(span4, TimeSpan.Zero) ? TimeSpan.Zero : span4);
            }

            /// <summary>
            /// Returns the element unchanged, and a null element leaves the constructor defaults.
            /// Unparsable counts read as 0 and unparsable times as DateTime.MinValue, because
            /// TryParse sets its output that way on failure and overwrites the DateTime.Now placed
            /// there first.
            /// </summary>
            public XmlElement Read(XmlElement thisNode)
            {
                if (thisNode == null)
                {
                    return thisNode;
                }
                this.PSN = thisNode.GetAttribute(PSNName);
                int result = 0;
                bool b1 = int.TryParse(thisNode.GetAttribute(TotalConnectCountName), out result);
                this.TotalConnectCount = result;
                result = 0;
                int.TryParse(thisNode.GetAttribute(SessionConnectCountName), out result);
                this.SessionConnectCount = result;
                // A missing child element reaches DeviceConnectNode.Read as null, so that sub-node
                // keeps its defaults.
                XmlElement local2 = this.FailInfo.Read(this.IsConnectSubNodeExist(thisNode, DeviceConnectRecorder.DeviceConnectNode.FailNodeName));
                XmlElement local4 = this.SuccessInfo.Read(this.IsConnectSubNodeExist(thisNode, DeviceConnectRecorder.DeviceConnectNode.SuccessNodeName));
                DateTime result1 = DateTime.Now;
                // Times are parsed in the current culture from the text that Write produced with
                // ToString, so they come back only to the second, and only while that culture
                // stays the same.
                bool b1_1 = DateTime.TryParse(thisNode.GetAttribute(BeginConnectTimeName), out result1);
                this.BeginConnectTime = result1;
                result1 = DateTime.Now;
                bool local5 = DateTime.TryParse(thisNode.GetAttribute(EndConnectTimeName), out result1);
                this.EndConnectTime = result1;
                // An empty platform attribute keeps the platform given to the constructor.
                string attribute = thisNode.GetAttribute(DeviceOSPlatformName);
                if (!string.IsNullOrEmpty(attribute))
                {
                    this.DeviceOSPlatform = attribute;
                }
                return thisNode;
            }

            /// <summary>
            /// Writes every field as an attribute or into the fail and success child elements,
            /// creating those children when they are missing; a null element is returned untouched.
            /// </summary>
            public XmlElement Write(XmlElement thisNode)
            {
                if (thisNode == null)
                {
                    return thisNode;
                }
                thisNode.SetAttribute(PSNName, this.PSN);
                thisNode.SetAttribute(TotalConnectCountName, this.TotalConnectCount.ToString());
                thisNode.SetAttribute(SessionConnectCountName, this.SessionConnectCount.ToString());
                XmlElement local2 = this.FailInfo.Write(this.CheckCreateConnectSubNode(thisNode, DeviceConnectRecorder.DeviceConnectNode.FailNodeName));
                XmlElement local5 = this.SuccessInfo.Write(this.CheckCreateConnectSubNode(thisNode, DeviceConnectRecorder.DeviceConnectNode.SuccessNodeName));
                thisNode.SetAttribute(BeginConnectTimeName, this.BeginConnectTime.ToString());
                thisNode.SetAttribute(EndConnectTimeName, this.EndConnectTime.ToString());
                thisNode.SetAttribute(DeviceOSPlatformName, this.DeviceOSPlatform);
                return thisNode;
            }

            /// <summary>
            /// Returns the child element matched by the XPath query built from the resource format
            /// string. Returns null for a null parent, an empty name or no match.
            /// </summary>
            private XmlElement IsConnectSubNodeExist(XmlElement thisNode, string nodeName)
            {
                if ((thisNode == null) || string.IsNullOrEmpty(nodeName))
                {
                    return null;
                }
                object[] args = new object[] { nodeName };
                return TSC.I(thisNode.SelectSingleNode(string.Format(ResourceStrings.Get(0xdf), args)));
            }

            /// <summary>
            /// Finds the named child or appends a new empty one, so Write always has a target when
            /// thisNode is not null.
            /// </summary>
            private XmlElement CheckCreateConnectSubNode(XmlElement thisNode, string nodeName)
            {
                XmlElement xmlElement = this.IsConnectSubNodeExist(thisNode, nodeName);
                if (xmlElement == null)
                {
                    XmlNode local1 = thisNode.AppendChild(thisNode.OwnerDocument.CreateElement(nodeName));
                    xmlElement = TSC.I(local1);
                }
                return xmlElement;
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
                get
                {
                    return this.GetLastConnectDuration();
                }
            }

            /// <summary>
            /// Set only by RaiseConnectReported; Read and Write never touch it, so it is not stored
            /// in the file.
            /// </summary>
            public int TryFailCount { get; set; }

            public string DeviceOSPlatform { get; private set; }
        }

        /// <summary>
        /// State for one outcome, success or failure, of a device: last end time, program version,
        /// the ExitCommit mark for a deferred report, and the fail count.
        /// </summary>
        internal class DeviceConnectNode
        {
            /// <summary>
            /// A fresh sub-node has a report pending (ExitCommit true) and takes the DefaultVersion
            /// current when it is built.
            /// </summary>
            public DeviceConnectNode()
            {
                this.LastEndConnectTime = DateTime.MinValue;
                this.ModelVersion = DefaultVersion;
                this.ExitCommit = true;
            }

            public static readonly string SuccessNodeName = ResourceStrings.Get(0x1a7);
            public static readonly string FailNodeName = ResourceStrings.Get(0x1c4);
            private static readonly string LastEndConnectTimeName = ResourceStrings.Get(0x1db);
            private static readonly string TryFailCountName = ResourceStrings.Get(0x200);
            private static readonly string ProgramVersionName = ResourceStrings.Get(0x219);
            private static readonly string CommitName = ResourceStrings.Get(0x232);
            /// <summary>
            /// Shared by all instances, and new Version() is 0.0. A change affects nodes built
            /// later and what CheckSameVersion compares against.
            /// </summary>
            public static Version DefaultVersion = new Version();

            /// <summary>
            /// On failure bool.TryParse sets its output to false, so a missing or invalid commit
            /// attribute reads as ExitCommit false despite the true preset. A missing or invalid
            /// version becomes 0.0, and a missing time becomes DateTime.MinValue.
            /// </summary>
            public XmlElement Read(XmlElement thisNode)
            {
                if (thisNode == null)
                {
                    return thisNode;
                }
                DateTime result = DateTime.MinValue;
                bool described_below = DateTime.TryParse(thisNode.GetAttribute(LastEndConnectTimeName), out result);
                this.LastEndConnectTime = result;
                try
                {
                    this.ModelVersion = new Version(thisNode.GetAttribute(ProgramVersionName));
                }
                catch
                {
                    this.ModelVersion = new Version();
                }
                bool commit = true;
                bool audited = bool.TryParse(thisNode.GetAttribute(CommitName), out commit);
                this.ExitCommit = commit;
                int failCount = 0;
                int.TryParse(thisNode.GetAttribute(TryFailCountName), out failCount);
                this.TryFailCount = failCount;
                return thisNode;
            }

            public XmlElement Write(XmlElement thisNode)
            {
                if (thisNode == null)
                {
                    return thisNode;
                }
                // Any exception while setting attributes is swallowed, and the attributes set
                // before it stay in place.
                try
                {
                    thisNode.SetAttribute(LastEndConnectTimeName, this.LastEndConnectTime.ToString());
                    // Every version part is written, so the version reads back unchanged.
                    thisNode.SetAttribute(ProgramVersionName, this.ModelVersion.ToString());
                    thisNode.SetAttribute(CommitName, this.ExitCommit.ToString());
                    thisNode.SetAttribute(TryFailCountName, this.TryFailCount.ToString());
                }
                catch
                {
                }
                return thisNode;
            }

            /// <summary>
            /// On a version mismatch it marks the sub-node for a deferred report, takes
            /// DefaultVersion and refreshes its time, then returns false so EndConnect skips the
            /// remaining checks.
            /// </summary>
            public bool CheckSameVersion()
            {
                bool flag = DTC.I(this.ModelVersion, DefaultVersion);
                if (!flag)
                {
                    this.ExitCommit = true;
                    this.ModelVersion = DefaultVersion;
                    this.UpdateLastEndConnectTime();
                }
                return flag;
            }

            /// <summary>
            /// Compares the last end time with the estimated system start through CTC.I; when that
            /// check fails, the sub-node is marked for a deferred report and its time refreshed.
            /// </summary>
            public bool CheckSystemContinueRun()
            {
                bool left = CTC.I(this.LastEndConnectTime, SystemStartTime.GetStartTime());
                if (!left)
                {
                    this.ExitCommit = true;
                    this.UpdateLastEndConnectTime();
                }
                return left;
            }

            public void UpdateLastEndConnectTime()
            {
                this.LastEndConnectTime = DateTime.Now;
            }

            public DateTime LastEndConnectTime { get; private set; }

            public Version ModelVersion { get; private set; }

            /// <summary>
            /// True means a report is still owed for this outcome; CommitPendingExits raises it and
            /// clears the mark.
            /// </summary>
            public bool ExitCommit { get; set; }

            public int TryFailCount { get; set; }
        }
    }
}

/*
 * Keeps a per-device XML record of connection attempts, split into success and fail sub-records,
 * and raises DuplicateCommitHandler when a device has held the same connection outcome for a given
 * interval, within one program version and one machine boot. A single shared
 * ConnectDuplicateReport loads or creates the file. Each device PSN is turned into a detached
 * DeviceNode by reading its element, changed in memory, and written back with Write. Callers are
 * expected to call UpdateOnProgramBegin first, RecordBeginConnectTime and CheckCommitCollectIf
 * around each connection, and UpdateOnProgramEnd last. Only CheckCommitCollectIf, Save and the
 * finalizer write the file to disk, and the static DeviceConnectNode.DefaultVersion is the version
 * every record is compared with.
 */
using System;
using System.IO;
using System.Xml;
///
///连接程序重复上报管理类
///
namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    /// 重复提交事件
    public class DuplicateCommitEventArgs : EventArgs
    {
        #region 构造函数
        // 构造函数
        public DuplicateCommitEventArgs(bool success, IDeviceReprortInfo info)
        {
            this.Info = info;
            this.Success = success;
        }
        // ToString
        public override string ToString()
        {
            // The TryFailCount shown here is the one Commit copies from the success or fail record
            // just before it raises the event, so Info must be non-null when this is called.
            return string.Format("Psn = {0}, Success = {1}, LastDuration = {2}, Total = {3} , Session = {4}, Fail = {5}",
                this.Info.PSN, this.Success, this.Info.LastConnectDuration,
                this.Info.TotalConnectCount, this.Info.SessionConnectCount, this.Info.TryFailCount);
        }
        #endregion
        #region 属性
        /// 连接设备信息
        public IDeviceReprortInfo Info { get; private set; }
        /// 是否提交成功
        public bool Success { get; private set; }
        #endregion
    }
    /// 程序使用的工具集合
    public static class ConnectDuplicateUtils
    {
        /// 系统启动时间
        public static DateTime SystemRunTime()
        {
            //系统启动时间
            int iTickCount = Environment.TickCount & int.MaxValue;
            // TickCount is milliseconds since boot. Masking with int.MaxValue clears the sign bit,
            // and multiplying by the long TicksPerMillisecond avoids int overflow. Only whole
            // days, hours, minutes and seconds are subtracted, so milliseconds are dropped: a
            // count of 90,061,500 is 1 day 1 h 1 min 1.5 s, and the result is now minus 1 day 1 h
            // 1 min 1 s.
            TimeSpan ts = new TimeSpan(iTickCount * TimeSpan.TicksPerMillisecond);
            DateTime runTime = DateTime.Now.AddDays(-ts.Days);
            runTime = runTime.AddHours(-ts.Hours);
            runTime = runTime.AddMinutes(-ts.Minutes);
            runTime = runTime.AddSeconds(-ts.Seconds);
            return runTime;
        }
    }
    /// 关联程序重复操作上报
    public class ConnectDuplicateReport
    {
        #region 数据成员
        // 连接Xml文档,定义驱动连接相关信息
        private XmlDocument mXmlDocument = null;
        private static ConnectDuplicateReport sInstance = null;
        private string mFilePath;
        // 保存文件名
        public static readonly string ConfigFileName = "ConnectDeviceReport.xml";
        /// 连接xml文件头
        private static readonly string RootNodeName = "DeviceConnect";
        #endregion
        #region 构造函数
        /// 私有构造函数
        private ConnectDuplicateReport(string fileSubPath = "")
        {
            // An empty sub path selects the user's roaming application data folder, giving
            // ApplicationData\Tools\DeviceManager\ConnectDeviceReport.xml. Any other value places
            // the file directly in the given folder.
            if (string.IsNullOrEmpty(fileSubPath))
            {
                this.FilePath = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Tools"),
                    "DeviceManager"), ConfigFileName);
            }
            else
            {
                this.FilePath = Path.Combine(fileSubPath, ConfigFileName);
            }
            // Loading happens in the constructor, so the document is already read from disk, or
            // freshly created and saved, before any other member runs.
            bool loaded = this.LoadOrCreate();
        }
        /// 创建模型
        public static ConnectDuplicateReport CreateConfig(string fileSubPath = "", Version modelVersion = null)
        {
            //被替换实例的析构函数会用旧文档覆盖文件
            if (sInstance != null)
            {
                GC.SuppressFinalize(sInstance);
            }
            sInstance = new ConnectDuplicateReport(fileSubPath);
            if (modelVersion != null)
            {
                // DefaultVersion is static, so setting it here changes the version that every
                // later DeviceConnectNode starts with and that every CheckSameVersion compares
                // against.
                DeviceConnectNode.DefaultVersion = modelVersion;
            }
            return sInstance;
        }
        /// 模型实例
        public static ConnectDuplicateReport Config
        {
            get
            {
                // Without an earlier CreateConfig, the first access builds an instance on the
                // default path.
                if (sInstance == null)
                {
                    sInstance = new ConnectDuplicateReport();
                }
                return sInstance;
            }
        }
        /// 事件
        ///   EventHandler&lt;DuplicateCommitEventArgs&gt; DuplicateCommitHandler
        public event EventHandler<DuplicateCommitEventArgs> DuplicateCommitHandler;
        /// 保存文件
        public string FilePath
        {
            get
            {
                return this.mFilePath;
            }
            private set
            {
                this.mFilePath = value;
            }
        }
        #endregion
        /// 程序开始更新处理,主要是判断所有设备版本是否一致，不一致则上报
        public void UpdateOnProgramBegin(Version version)
        {
            if (this.mXmlDocument == null || string.IsNullOrEmpty(this.FilePath))
            {
                return;
            }
            // This is set before the loop so that later CheckSameVersion calls compare stored
            // records against this program's version.
            DeviceConnectNode.DefaultVersion = version;
            //统计所有设备版本
            XmlElement xmlElement = this.mXmlDocument.DocumentElement;
            if (xmlElement == null)
            {
                return;
            }
            // Walks the root's children from last to first. GetDeviceNode appends each found
            // element to the root again, and appending an existing child moves it to the end of
            // the list.
            for (int i = xmlElement.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlElement element = xmlElement.ChildNodes[i] as XmlElement;
                var node = this.GetDeviceNode(element.GetAttribute(DeviceNode.PSNName), "");
                // Only the per-run counter is cleared; totals, times and commit flags are kept.
                // The change stays in memory until the next Save.
                node.SessionConnectCount = 0;
                var xml = node.Write(element);
            }
        }
        /// 记录开始连接时间
        public void RecordBeginConnectTime(string psn, string devicePlatform)
        {
            // An existing element keeps its stored platform unless that attribute is empty, so the
            // platform argument matters only for a new element.
            DeviceNode node = this.GetDeviceNode(psn, devicePlatform);
            node.BeginConnectTime = DateTime.Now;
            // For a non-empty psn, GetDeviceNode has already made sure the element exists, so this
            // lookup finds it and Write stores the new begin time. Nothing is saved to disk here.
            XmlElement xmlElement = node.Write(this.FindDeviceElement(psn));
        }
        /// 条件满足则提交信息
        public bool CheckCommitCollectIf(bool connectSuccess, string psn, TimeSpan checkInterval)
        {
            if (string.IsNullOrEmpty(psn))
            {
                return false;
            }
            DeviceNode node = this.GetDeviceNode(psn, "");
            node.EndConnectTime = DateTime.Now;
            // A failed attempt checks FailInfo and a successful one checks SuccessInfo. The three
            // checks below run in order and stop at the first false. The first two reset the
            // record's end time and ExitCommit when they fail, so after a version change or a
            // reboot the first attempt never commits and the interval starts again.
            DeviceConnectNode checkNode = connectSuccess ? node.SuccessInfo : node.FailInfo;
            //达到指定的时间，进行收集
            bool commitIf = checkNode.CheckSameVersion()
                && checkNode.CheckSystemContinueRun()
                && node.CheckStatusContinue(connectSuccess, checkInterval);
            //成功数据更新
            if (!connectSuccess)
            {
                // Both records count the failure, so the count is available whichever record
                // commits next. Commit clears both only after a success.
                node.FailInfo.TryFailCount++;
                node.SuccessInfo.TryFailCount++;
            }
            // The counters are raised after the checks, so they never affect whether this attempt
            // commits.
            node.TotalConnectCount++;
            node.SessionConnectCount++;
            // Commit runs before Write, so the TryFailCount reset it does on success is stored in
            // the element.
            if (commitIf)
            {
                //上报一次注册表相关统计数据
                this.Commit(connectSuccess, node);
            }
            XmlElement xmlElement = node.Write(this.FindDeviceElement(psn));
            // Unlike the other update methods, this one writes the file on every call. Exceptions
            // from XmlDocument.Save reach the caller.
            this.Save();
            return commitIf;
        }
        /// 程序结束处理，主要是判断是否存在异常要上报，正常的话不做上报
        public bool UpdateOnProgramEnd()
        {
            if (this.mXmlDocument == null || string.IsNullOrEmpty(this.FilePath))
            {
                return false;
            }
            XmlElement xmlElement = this.mXmlDocument.DocumentElement;
            if (xmlElement == null)
            {
                return false;
            }
            var check = false;
            //统计所有设备版本
            for (int i = xmlElement.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlElement element = xmlElement.ChildNodes[i] as XmlElement;
                DeviceNode node = this.GetDeviceNode(element.GetAttribute(DeviceNode.PSNName), "");
                // Both records are checked for every device. The flag accumulates across devices,
                // so once any record commits, every device visited after it is also written back.
                check |= this.CommitOnExit(node, node.SuccessInfo);
                check |= this.CommitOnExit(node, node.FailInfo);
                if (check)
                {
                    var xml = node.Write(element);
                }
            }
            // Returns true if any record committed. The updated elements stay in memory, and the
            // file is written only by a later Save or by the finalizer.
            return check;
        }

        /// 执行提交
        private bool CommitOnExit(DeviceNode deviceNode, DeviceConnectNode connectNode)
        {
            // A record is reported at exit only while it is still flagged and a handler is
            // attached. CheckStatusContinue clears ExitCommit when it commits, and the version and
            // reboot checks set it back to true.
            if (connectNode.ExitCommit && this.DuplicateCommitHandler != null)
            {
                // MinValue means the record has no end time, either from the constructor or
                // because the stored value did not parse, so there is nothing to report.
                if (connectNode.LastEndConnectTime != DateTime.MinValue)
                {
                    //异常结束，要提交
                    this.Commit(connectNode == deviceNode.SuccessInfo, deviceNode);
                    //标记提交
                    connectNode.ExitCommit = false;
                    return true;
                }
            }
            return false;
        }
        /// 连接设备信息析构函数
        ~ConnectDuplicateReport()
        {
            // Exceptions are swallowed here because an exception escaping a finalizer would end
            // the process.
            try
            {
                this.Save();
            }
            catch
            {

            }
        }
        #region 重复上报函数
        /// 加载创建一个默认连接文件
        private bool LoadOrCreate()
        {
            this.mXmlDocument = new XmlDocument();
            // The file is rebuilt when it is missing or when TryLoad fails; in the second case
            // TryLoad has already deleted the unreadable file.
            if (!File.Exists(this.FilePath) || !this.TryLoad(FilePath))
            {
                //创建模板
                XmlNode xmlNode = this.mXmlDocument.AppendChild(this.mXmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null));
                this.mXmlDocument.AppendChild(this.mXmlDocument.CreateElement(ConnectDuplicateReport.RootNodeName));
                // The folder chain may not exist on first run. CreateDirectory creates every
                // missing level and does nothing if the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(this.FilePath));
                bool saved = this.Save();
            }
            else
            {
                // TryLoad has already parsed the file into a fresh document. Loading again
                // replaces that document's contents with the same data.
                this.mXmlDocument.Load(FilePath);
            }
            // Always true; failures surface as exceptions from Load or Save.
            return true;
        }
        /// 加载驱动记录的信息文件
        private bool TryLoad(string filePath)
        {
            this.mXmlDocument = new XmlDocument();
            try
            {
                // Any exception, not only a parse error, deletes the file and returns false, so
                // the caller starts again from an empty root.
                this.mXmlDocument.Load(this.FilePath);
                return true;
            }
            catch
            {
                File.Delete(FilePath);
                return false;
            }
        }
        /// 保存
        public bool Save()
        {
            if (this.mXmlDocument == null || string.IsNullOrEmpty(this.FilePath))
            {
                return false;
            }
            // Writes the whole document over the file; file-system exceptions are not caught here.
            this.mXmlDocument.Save(this.FilePath);
            return true;
        }
        /// 查找psn指定的节点
        private XmlElement FindDeviceElement(string psn)
        {
            if (this.mXmlDocument == null || string.IsNullOrEmpty(psn))
            {
                return null;
            }
            // Searches the whole document for the first DeviceNode element whose PSN attribute
            // equals psn exactly. The psn is placed inside single quotes in the XPath text.
            return this.mXmlDocument.SelectSingleNode(string.Format("//{0}[@{1}='{2}']",
                DeviceNode.NodeName, DeviceNode.PSNName, psn)) as XmlElement;
        }
        /// 查找/创建psn指定的节点
        private DeviceNode GetDeviceNode(string psn, string devicePlatform = "Android")
        {
            XmlElement node = this.FindDeviceElement(psn);
            DeviceNode info = new DeviceNode(psn, devicePlatform);
            // The returned DeviceNode is always new and detached. For an existing element, Read
            // fills it from the attributes; for a new PSN, Write creates an element from the
            // constructor defaults. AppendChild then adds the new element to the root or moves the
            // existing one to the end. Later changes to the object reach the document only through
            // another Write.
            this.mXmlDocument.DocumentElement.AppendChild(null == node ? info.Write(this.mXmlDocument.CreateElement(DeviceNode.NodeName)) : info.Read(node));
            return info;
        }
        /// 提交
        private void Commit(bool success, DeviceNode deviceNode)
        {
            // The delegate is copied once so the check and the call use the same subscribers. With
            // no subscriber nothing happens at all, not even the counter reset.
            EventHandler<DuplicateCommitEventArgs> handler = this.DuplicateCommitHandler;
            if (handler != null)
            {
                DeviceConnectNode info = success ? deviceNode.SuccessInfo : deviceNode.FailInfo;
                // The event exposes the DeviceNode, so its TryFailCount is taken from the record
                // being reported. Example: after three failures and then a committing success,
                // both records hold 3, the event reports 3, and both are then set to 0.
                deviceNode.TryFailCount = info.TryFailCount;
                if (success)
                {
                    // Only a successful commit clears the failure counts; a failure commit lets
                    // them keep growing.
                    deviceNode.SuccessInfo.TryFailCount = deviceNode.FailInfo.TryFailCount = 0;
                }
                handler(this, new DuplicateCommitEventArgs(success, deviceNode));
            }
        }
        #endregion
        #region 应用类
        /// 设备节点操作类
        internal class DeviceNode : IDeviceReprortInfo
        {
            #region 静态成员
            /// DeviceNodeName
            public static readonly string NodeName = "DeviceNode";
            /// SessionConnect属性
            private static readonly string SessionConnectCountName = "SessionConntectCount";
            /// TotalConnect属性
            private static readonly string TotalConnectCountName = "TotalConnectCount";
            /// PSN属性
            public static readonly string PSNName = "PSN";
            /// 开始连接时间
            private static readonly string BeginConnectTimeName = "BegainConnectTime";
            /// 最后完成连接时间
            private static readonly string EndConnectTimeName = "EndCheckConnectTime";
            /// 设备OS平台
            private static readonly string DeviceOSPlatformName = "OSPlatform";
            #endregion
            #region 构造函数
            /// 构造函数
            public DeviceNode(string psn, string devicePlatform)
            {
                // A new node starts with zero counts and two records whose end time is MinValue.
                // Its begin and end times keep DateTime's default until Read or a caller sets
                // them.
                this.PSN = psn;
                this.TotalConnectCount = 0;
                this.SessionConnectCount = 0;
                this.SuccessInfo = new DeviceConnectNode();
                this.FailInfo = new DeviceConnectNode();
                this.DeviceOSPlatform = devicePlatform;
            }
            #endregion
            #region 校验处理
            /// 达到时间则返回true
            public bool CheckStatusContinue(bool connectSuccess, TimeSpan checkInterval)
            {
                // firstInfo is the record for this outcome and lastInfo the record for the
                // opposite outcome.
                DeviceConnectNode firstInfo = connectSuccess ? this.SuccessInfo : this.FailInfo;
                DeviceConnectNode lastInfo = connectSuccess ? this.FailInfo : this.SuccessInfo;
                var checkTimeOk = firstInfo.LastEndConnectTime + checkInterval <= DateTime.Now;
                // True when this outcome ended more recently than the opposite one, meaning the
                // status has not switched. If fail ended at 10:05 after a success at 10:00, a new
                // success gives false.
                var isNewConnect = firstInfo.LastEndConnectTime >= lastInfo.LastEndConnectTime;
                // The end time moves to now when the interval has passed or the status has
                // switched, so a switch restarts the interval from this attempt. A repeat inside
                // the interval leaves the time alone, so the interval keeps counting from the last
                // reset.
                if (checkTimeOk || !isNewConnect)
                {
                    //间隔或者状态不一致都更新结束时间
                    firstInfo.UpdateLastEndConnectTime();
                }
                if (checkTimeOk)
                {
                    if (isNewConnect)
                    {
                        // Clearing ExitCommit marks this record as reported, so UpdateOnProgramEnd
                        // does not report it again.
                        firstInfo.ExitCommit = false;
                    }
                }
                // With a 10-minute interval and the success record last reset at 10:00, successes
                // at 10:05 and 10:12 return false and then true. The 10:12 call also moves the
                // reset to 10:12.
                return checkTimeOk && isNewConnect;
            }

            /// 获取最后一次连接持续时间
            private TimeSpan GetLastConnectDuration()
            {
                // current spans the latest attempt from begin to end; the other two run from the
                // begin time to each record's last end time.
                TimeSpan current = this.EndConnectTime - this.BeginConnectTime;
                TimeSpan success = this.SuccessInfo.LastEndConnectTime - this.BeginConnectTime;
                TimeSpan fail = this.FailInfo.LastEndConnectTime - this.BeginConnectTime;
                // Example: begin 10:00:00 and end 10:00:05 give 5 s. If the end lies before the
                // begin, as after RecordBeginConnectTime without a later check, the fail span is
                // used when it is non-negative, otherwise the larger of the two spans.
                TimeSpan duration = current >= TimeSpan.Zero ? current :
                    (fail >= TimeSpan.Zero ? fail : (success > fail ? success : fail));
                // A negative result becomes zero, so a record that ended before the begin time
                // reports no duration.
                return duration < TimeSpan.Zero ? TimeSpan.Zero : duration;
            }
            #endregion
            #region Xml操作
            /// 读节点属性
            public XmlElement Read(XmlElement thisNode)
            {
                if (null == thisNode)
                {
                    return thisNode;
                }
                this.PSN = thisNode.GetAttribute(PSNName);// 读设备标识
                //读连接次数信息
                int data = 0;
                // A missing or non-numeric attribute gives 0, because TryParse sets its out value
                // to 0 on failure.
                var totalParsed = Int32.TryParse(thisNode.GetAttribute(TotalConnectCountName), out data);
                this.TotalConnectCount = data;
                data = 0;
                var sessionParsed = Int32.TryParse(thisNode.GetAttribute(SessionConnectCountName), out data);
                this.SessionConnectCount = data;
                //读子节点
                XmlElement fail = this.FailInfo.Read(this.IsConnectSubNodeExist(thisNode, DeviceConnectNode.FailNodeName));
                XmlElement sunnessInfo = this.SuccessInfo.Read(this.IsConnectSubNodeExist(thisNode, DeviceConnectNode.SuccessNodeName));
                //读连接时间
                DateTime dateTime = DateTime.Now;
                // TryParse always assigns its out value, so an unparsable time becomes
                // DateTime.MinValue, not the Now assigned before. Parsing uses the current
                // culture, as Write's ToString does.
                bool bRet = DateTime.TryParse(thisNode.GetAttribute(BeginConnectTimeName), out dateTime);
                this.BeginConnectTime = dateTime;
                dateTime = DateTime.Now;
                DateTime.TryParse(thisNode.GetAttribute(EndConnectTimeName), out dateTime);
                this.EndConnectTime = dateTime;
                var osPlatform = thisNode.GetAttribute(DeviceOSPlatformName);
                // Keeps the platform passed to the constructor when the file has none.
                if (!string.IsNullOrEmpty(osPlatform))
                {
                    this.DeviceOSPlatform = osPlatform;
                }
                return thisNode;
            }
            /// 写节点属性
            public XmlElement Write(XmlElement thisNode)
            {
                if (null == thisNode)
                {
                    return thisNode;
                }
                thisNode.SetAttribute(PSNName, this.PSN);//写设备标识
                thisNode.SetAttribute(TotalConnectCountName, this.TotalConnectCount.ToString());
                thisNode.SetAttribute(SessionConnectCountName, this.SessionConnectCount.ToString());
                //写子节点
                XmlElement fail = this.FailInfo.Write(
                    this.CheckCreateConnectSubNode(thisNode, DeviceConnectNode.FailNodeName));
                // CheckCreateConnectSubNode adds the Fail and Success children on the first write,
                // so later reads find them.
                XmlElement sunnessInfo = this.SuccessInfo.Write(
                    this.CheckCreateConnectSubNode(thisNode, DeviceConnectNode.SuccessNodeName));
                //写连接时间
                thisNode.SetAttribute(BeginConnectTimeName, this.BeginConnectTime.ToString());
                // ToString drops fractions of a second, so a time read back can be up to a second
                // earlier than the one stored.
                thisNode.SetAttribute(EndConnectTimeName, this.EndConnectTime.ToString());
                thisNode.SetAttribute(DeviceOSPlatformName, this.DeviceOSPlatform);
                return thisNode;
            }
            /// 节点是否存在
            private XmlElement IsConnectSubNodeExist(XmlElement thisNode, string nodeName)
            {
                if (thisNode == null || string.IsNullOrEmpty(nodeName))
                {
                    return null;
                }
                // "./name" matches only direct children and returns the first one.
                return thisNode.SelectSingleNode(string.Format("./{0}", nodeName)) as XmlElement;
            }
            /// 节点是否存在,不存在则创建
            private XmlElement CheckCreateConnectSubNode(XmlElement thisNode, string nodeName)
            {
                XmlElement element = this.IsConnectSubNodeExist(thisNode, nodeName);
                if (element == null)
                {
                    // The child is created through the owner document, so it belongs to the same
                    // document as thisNode.
                    element = thisNode.AppendChild(thisNode.OwnerDocument.CreateElement(nodeName)) as XmlElement;
                }
                return element;
            }
            #endregion
            #region 属性
            /// 设备标识
            public string PSN { get; private set; }
            /// 全流程连接次数
            public int TotalConnectCount { get; set; }
            /// 本次过程的连接次数
            public int SessionConnectCount { get; set; }
            /// 成功信息
            public DeviceConnectNode SuccessInfo { get; private set; }
            /// 失败信息
            public DeviceConnectNode FailInfo { get; private set; }
            /// 开始连接时间
            public DateTime BeginConnectTime { get; set; }
            /// 最后完成连接时间
            public DateTime EndConnectTime { get; set; }
            /// 文件中最后连接成功花的时间
            public TimeSpan LastConnectDuration
            {
                get
                {
                    // Recomputed from the current times on every read rather than stored.
                    return GetLastConnectDuration();
                }
            }
            /// <summary>
            /// Set only by Commit from the reported record; Read and Write never store it in the
            /// element.
            /// </summary>
            public int TryFailCount
            {
                get;
                set;
            }
            public string DeviceOSPlatform { get; private set; }
            #endregion
        }
        /// 设备连接类
        internal class DeviceConnectNode
        {
            #region 构造函数
            public DeviceConnectNode()
            {
                // MinValue marks a record with no end time yet. CommitOnExit skips such records,
                // and CheckSystemContinueRun treats them as older than the boot.
                this.LastEndConnectTime = DateTime.MinValue;
                // Takes the DefaultVersion current at construction, so the record keeps that value
                // until Read or CheckSameVersion replaces it.
                this.ModelVersion = DefaultVersion;
                // True means the record is still due to be reported at exit.
                this.ExitCommit = true;
            }
            #endregion
            #region 静态成员
            /// SuccessNode名
            public static readonly string SuccessNodeName = "Success";
            /// FailNode名
            public static readonly string FailNodeName = "Fail";
            /// LastEndCheckConnectTime属性
            private static readonly string LastEndConnectTimeName = "LastEndChConntTime";
            ///  重试失败次数
            private static readonly string TryFailCountName = "TryFailCount";
            /// ProgramVersion属性
            private static readonly string ProgramVersionName = "ProgVersion";
            /// 提交
            private static readonly string CommitName = "Commit";
            /// 默认版本信息
            public static Version DefaultVersion = new Version();
            #endregion
            #region Xml操作
            /// 读节点属性
            public XmlElement Read(XmlElement thisNode)
            {
                if (null == thisNode)
                {
                    return thisNode;
                }
                DateTime dateTime = DateTime.MinValue;
                // A missing or unparsable time becomes MinValue, the same as a record that was
                // never used.
                DateTime.TryParse(thisNode.GetAttribute(LastEndConnectTimeName), out dateTime);
                this.LastEndConnectTime = dateTime;
                try
                {
                    // The Version constructor throws on an empty or malformed string. Such records
                    // get 0.0 and then fail CheckSameVersion unless DefaultVersion is also 0.0.
                    this.ModelVersion = new Version(thisNode.GetAttribute(ProgramVersionName));
                }
                catch
                {
                    this.ModelVersion = new Version();
                }
                bool commit = true;
                // TryParse overwrites the initial true, so a missing or unparsable Commit
                // attribute reads as false.
                var parsed = Boolean.TryParse(thisNode.GetAttribute(CommitName), out commit);
                this.ExitCommit = commit;
                var tryFailCount = 0;
                parsed = Int32.TryParse(thisNode.GetAttribute(TryFailCountName), out tryFailCount);
                this.TryFailCount = tryFailCount;
                return thisNode;
            }
            /// 写节点属性
            public XmlElement Write(XmlElement thisNode)
            {
                if (null == thisNode)
                {
                    return thisNode;
                }
                // An attribute write that throws is ignored, and attributes already set before it
                // stay set.
                try
                {
                    thisNode.SetAttribute(LastEndConnectTimeName, this.LastEndConnectTime.ToString());// 写最后操作连接时间
                    thisNode.SetAttribute(ProgramVersionName, this.ModelVersion.ToString());// 写系统版本
                    thisNode.SetAttribute(CommitName, this.ExitCommit.ToString());
                    thisNode.SetAttribute(TryFailCountName, this.TryFailCount.ToString());
                }
                catch
                {

                }
                return thisNode;
            }
            /// 版本比较
            public bool CheckSameVersion()
            {
                // Version's == compares component values, so equal versions held in different
                // objects match.
                var sameVersion = this.ModelVersion == DefaultVersion;
                if (!sameVersion)
                {
                    //重置信息
                    this.ExitCommit = true;
                    // After a mismatch the record adopts the current version and restarts its
                    // interval now, so commits resume only after a full interval under the new
                    // version.
                    this.ModelVersion = DefaultVersion;
                    //重新赋值时间
                    this.UpdateLastEndConnectTime();
                }
                return sameVersion;
            }
            /// 系统是否重启
            public bool CheckSystemContinueRun()
            {
                var connectInfoTime = this.LastEndConnectTime;
                // A last end time before the computed boot time means the machine restarted since
                // the record was made. Booted today at 08:00 with a last end yesterday at 18:00
                // gives false, and the interval restarts from now.
                var continueRun = connectInfoTime >= ConnectDuplicateUtils.SystemRunTime();
                if (!continueRun)
                {
                    //重置信息
                    this.ExitCommit = true;
                    //重新赋值时间
                    this.UpdateLastEndConnectTime();
                }
                return continueRun;
            }
            /// 更新存在的时间
            public void UpdateLastEndConnectTime()
            {
                this.LastEndConnectTime = DateTime.Now;
            }
            #endregion
            #region 属性
            /// 最后完成连接时间
            public DateTime LastEndConnectTime { get; private set; }
            /// 程序版本
            public Version ModelVersion { get; private set; }
            /// 正常退出了
            public bool ExitCommit { get; set; }
            /// 失败重试次数
            public int TryFailCount { get; set; }
            #endregion
        }
        #endregion
    }
}

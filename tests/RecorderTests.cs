/*
 * Exercises the two recorders directly. XMLData keeps a DataCollectMap record per device key in an
 * XML file, and ConnectDuplicateReport keeps DeviceNode records in its config file. Both are
 * process-wide instances, XMLData.Instance and ConnectDuplicateReport.Config, and each Create or
 * CreateConfig replaces them, so the order of those calls decides which instance a test drives.
 * The tests cover reloaded and damaged files, the shared interval rule for raising reports, the
 * report texts and the boot-time estimates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Common.DataCollect.DriverConnect;
using static DriverConnect.Tests.Host;

namespace DriverConnect.Tests
{
    public class RecorderTests
    {
        private static string Sides(XmlElement record)
        {
            // Joins the outer XML of the record's children, the fail and success sides. This lets
            // records compare without root attributes such as SessionConnectCount, which
            // PostDriverVersion resets.
            return string.Join("", record.ChildNodes.Cast<XmlNode>().Select(n => n.OuterXml));
        }

        [Fact]
        public void TheRecordFileSurvivesARestartWithBothSides()
        {
            string folder = Start();
            MobileEntity phone = Phone("J10");
            Posts(() =>
            {
                CollectData.PostConnectionStart(phone);
                CollectData.PostConnectionFailure(phone);
                CollectData.PostConnectionStart(phone);
                CollectData.PostConnectionSuccess(phone);
            });
            XmlElement before = Record(folder, "J10");
            // One failure and one success leave exactly two sides, FailConnect and SuccessConnect.
            Assert.Equal(2, before.ChildNodes.Count);
            Assert.Equal("1", before["FailConnect"].GetAttribute("TryFailCount"));
            Assert.Equal("3.0.0.0", before["SuccessConnect"].GetAttribute("ProgramVersion"));

            // Reloading from disk and enabling again keeps both sides exactly as saved, and the
            // two pending reports are still raised.
            XMLData.Create(folder, ModelVersion);
            CollectData.PostDriverVersion(ModelVersion);
            Assert.Equal(Sides(before), Sides(Record(folder, "J10")));
            Assert.Equal(2, Posts(CollectData.PostDataInDevice).Count);
            // Running finalizers after an explicit save must leave the file's text exactly as
            // saved.
            XMLData.Instance.Save();
            string saved = File.ReadAllText(Path.Combine(folder, XMLData.FileName));
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(saved, File.ReadAllText(Path.Combine(folder, XMLData.FileName)));

            // After a version change, a single failure leaves the fail side with count 1 and
            // Commit True.
            CollectData.PostDriverVersion(new Version(3, 1));
            Posts(() => CollectData.PostConnectionFailure(phone));
            Assert.Equal("1", Record(folder, "J10")["FailConnect"].GetAttribute("TryFailCount"));
            Assert.Equal("True", Record(folder, "J10")["FailConnect"].GetAttribute("Commit"));
        }

        [Fact]
        public void AnUnreadableRecordFileIsReplacedByAnEmptyOne()
        {
            string folder = Start();
            // A truncated file cannot be parsed, so Create replaces it with an empty
            // DataCollectMap root and saves that.
            File.WriteAllText(Path.Combine(folder, XMLData.FileName), "<DataCollectMap><DataCollectMap PSN=");
            XMLData.Create(folder, ModelVersion);
            XmlElement root = Saved(folder, XMLData.FileName).DocumentElement;
            Assert.Equal("DataCollectMap", root.Name);
            Assert.False(root.HasChildNodes);

            // A folder not yet present also ends with an empty saved root.
            string firstRun = Path.Combine(folder, "first-run");
            XMLData.Create(firstRun, ModelVersion);
            Assert.False(Saved(firstRun, XMLData.FileName).DocumentElement.HasChildNodes);
        }

        /// <summary>
        /// The interval rule, the same through either recorder: a side's first end re-arms it without
        /// a report, a report needs the interval and the newest end, and it carries the side's fail
        /// count, which a success report resets on both sides.
        /// </summary>
        private static void AssertTheIntervalRule(Func<bool, TimeSpan, bool> end, List<string> reports)
        {
            // The first fail end only re-arms the side and returns false.
            Assert.False(end(false, TimeSpan.Zero));
            // The second fail end reports at once as False 2, carrying the two failures so far.
            Assert.True(end(false, TimeSpan.Zero));
            // A one-hour interval has not passed since that report, so this third failure stays
            // silent but still counts.
            Assert.False(end(false, TimeSpan.FromHours(1)));
            // Times are kept as DateTime text, to the second, so the pause makes the success ends
            // strictly newer than the fail ends.
            Thread.Sleep(1100);
            Assert.False(end(true, TimeSpan.Zero));
            // The success side reports as True 3, carrying all three failures.
            Assert.True(end(true, TimeSpan.Zero));
            // That success report reset the fail side, so the next failure only re-arms it.
            Assert.False(end(false, TimeSpan.Zero));
            Assert.Equal(new[] { "False 2", "True 3" }, reports);
        }

        [Fact]
        public void AReportNeedsTheIntervalAndTheNewestEndAndCarriesTheFailCount()
        {
            string folder = Start();
            XMLData recorder = XMLData.Instance;
            var reports = new List<string>();
            recorder.NoticeUser += (sender, e) => reports.Add(e.Success + " " + e.Info.TryFailCount);
            Posts(() => AssertTheIntervalRule((success, interval) => recorder.SaveEndTimeAndReport(success, "R8", interval), reports));
            // The last failure leaves count 1 on both sides.
            Assert.Equal("1", Record(folder, "R8")["FailConnect"].GetAttribute("TryFailCount"));
            Assert.Equal("1", Record(folder, "R8")["SuccessConnect"].GetAttribute("TryFailCount"));
        }

        [Fact]
        public void ARebootOrAVersionChangeReArmsASideWithoutAReport()
        {
            string folder = Start();
            // One success end creates the record. The file is then edited so that side's last end
            // is old and not committed, as if the machine had rebooted since.
            Posts(() => XMLData.Instance.SaveEndTimeAndReport(true, "R9", TimeSpan.Zero));
            XmlDocument document = Saved(folder, XMLData.FileName);
            XmlElement side = (XmlElement)document.SelectSingleNode("//DataCollectMap[@PSN='R9']/SuccessConnect");
            side.SetAttribute("LastEndConnectTime", new DateTime(2000, 1, 1).ToString());
            side.SetAttribute("Commit", "False");
            document.Save(Path.Combine(folder, XMLData.FileName));
            XMLData.Create(folder, ModelVersion);
            CollectData.PostDriverVersion(ModelVersion);

            // After the reload, the next end only re-arms and posts nothing, leaving an
            // UninstallDaemon report for PostDataInDevice.
            Assert.Empty(Posts(() => Assert.False(XMLData.Instance.SaveEndTimeAndReport(true, "R9", TimeSpan.Zero))));
            Post(Posts(CollectData.PostDataInDevice), "UninstallDaemon");

            // Once the side is re-armed, the next end reports at once with no interval.
            Assert.Single(Posts(() => Assert.True(XMLData.Instance.SaveEndTimeAndReport(true, "R9", TimeSpan.Zero))));
            // A new version re-arms the side the same way and again leaves an UninstallDaemon
            // report.
            CollectData.PostDriverVersion(new Version(3, 1, 0));
            Assert.Empty(Posts(() => Assert.False(XMLData.Instance.SaveEndTimeAndReport(true, "R9", TimeSpan.Zero))));
            Post(Posts(CollectData.PostDataInDevice), "UninstallDaemon");
        }

        [Fact]
        public void ConnectDuplicateReportRaisesItsPendingReportsOnce()
        {
            // A subfolder not yet present gives a fresh config.
            string folder = Path.Combine(Start(), "first-run");
            ConnectDuplicateReport report = ConnectDuplicateReport.CreateConfig(folder, ModelVersion);
            var reports = new List<string>();
            report.DuplicateCommitHandler += (sender, e) => reports.Add(e.Success + " " + e.Info.TryFailCount + " " + e.Info.DeviceOSPlatform);
            report.UpdateOnProgramBegin(ModelVersion);
            report.RecordBeginConnectTime("J11", "Android");
            // Both sides are on their first end, which re-arms without a report, whatever the
            // interval.
            Assert.False(report.CheckCommitCollectIf(false, "J11", TimeSpan.FromHours(1)));
            Assert.False(report.CheckCommitCollectIf(true, "J11", TimeSpan.FromMinutes(30)));
            // Program end raises the pending success report, carrying the one failure, then the
            // fail report with its count reset to 0. A second call finds nothing and returns
            // false.
            Assert.True(report.UpdateOnProgramEnd());
            Assert.False(report.UpdateOnProgramEnd());

            Assert.Equal(new[] { "True 1 Android", "False 0 Android" }, reports);
            XmlElement record = (XmlElement)Saved(folder, ConnectDuplicateReport.ConfigFileName).SelectSingleNode("/DeviceConnect/DeviceNode[@PSN='J11']");
            // The record counts both ends, giving TotalConnectCount 2, and keeps its two sides.
            Assert.Equal("2", record.GetAttribute("TotalConnectCount"));
            Assert.Equal(2, record.ChildNodes.Count);
        }

        [Fact]
        public void ConnectDuplicateReportNeedsTheIntervalAndTheNewestEndAndCarriesTheFailCount()
        {
            string folder = Start();
            ConnectDuplicateReport report = ConnectDuplicateReport.CreateConfig(folder, ModelVersion);
            var reports = new List<string>();
            report.DuplicateCommitHandler += (sender, e) => reports.Add(e.Success + " " + e.Info.TryFailCount);
            AssertTheIntervalRule((success, interval) => report.CheckCommitCollectIf(success, "R10", interval), reports);

            // A config for version 3.1 replaces Config, so the version change makes this success
            // end re-arm without reporting. Program end then raises True 1, carrying the failure
            // left over from the interval rule.
            ConnectDuplicateReport.CreateConfig(folder, new Version(3, 1, 0)).DuplicateCommitHandler += (sender, e) => reports.Add(e.Success + " " + e.Info.TryFailCount);
            Assert.False(ConnectDuplicateReport.Config.CheckCommitCollectIf(true, "R10", TimeSpan.Zero));
            Assert.True(ConnectDuplicateReport.Config.UpdateOnProgramEnd());
            Assert.Equal(new[] { "False 2", "True 3", "True 1" }, reports);
        }

        [Fact]
        public void TheReportTextsNameEachCount()
        {
            string folder = Start();
            var texts = new List<string>();
            // The expected strings are the text forms of the two recorders' event arguments,
            // filled with the reported duration. Two successes give total and session counts of 2.
            XMLData.Instance.NoticeUser += (sender, e) => texts.Add(string.Format(
                "DataReported:[PSN:J12, Result:True, DurationOfE2E:{0}, TotalCount:2, SessionCount:2, FailCount:0]", e.Info.LastConnectDuration) + "|" + e);
            ConnectDuplicateReport report = ConnectDuplicateReport.CreateConfig(folder, ModelVersion);
            report.DuplicateCommitHandler += (sender, e) => texts.Add(string.Format(
                "Psn = J12, Success = True, LastDuration = {0}, Total = 2 , Session = 2, Fail = 0", e.Info.LastConnectDuration) + "|" + e);
            Posts(() =>
            {
                XMLData.Instance.SaveEndTimeAndReport(true, "J12", TimeSpan.Zero);
                XMLData.Instance.SaveEndTimeAndReport(true, "J12", TimeSpan.Zero);
            });
            // The first end re-arms and the second reports, so each recorder contributes one text.
            report.CheckCommitCollectIf(true, "J12", TimeSpan.Zero);
            report.CheckCommitCollectIf(true, "J12", TimeSpan.Zero);
            Assert.Equal(2, texts.Count);
            // Each entry holds the expected text and the argument's own text, split at the bar.
            Assert.All(texts, t => Assert.Equal(t.Split('|')[0], t.Split('|')[1]));
        }

        [Fact]
        public void TheBootTimeEstimatesAreNowLessTheUptime()
        {
            // The first field of /proc/uptime is the number of seconds since boot.
            double uptime = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);
            // The uptime in milliseconds is kept to its low 31 bits. For 1.5 seconds of uptime,
            // the expected boot time is 1500 ms before now.
            DateTime expected = DateTime.Now.AddMilliseconds(-((long)(uptime * 1000) & int.MaxValue));
            // Each of the three estimates must fall within two seconds of now less the uptime.
            foreach (DateTime boot in new[] { TimeHelper.GetBeginBootTime(), ConnectDuplicateUtils.SystemRunTime(), A.SystemStartTime.GetStartTime() })
            {
                Assert.InRange(boot, expected.AddSeconds(-2), expected.AddSeconds(2));
            }
        }
    }
}

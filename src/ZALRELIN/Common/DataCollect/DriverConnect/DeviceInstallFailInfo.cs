namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    using A;
    using System;
    using System.IO;
    using ZALRELIN.UI.DataCollectUtil;

    internal class DeviceInstallFailInfo : CollectDataBase
    {
        public DeviceInstallFailInfo(LMH device, string driverInfFilePath)
        {
            this.Init(driverInfFilePath);
        }

        /// <summary>
        /// Any failed check returns early and leaves all four version fields at zero.
        /// </summary>
        private void Init(string driverInfFilePath)
        {
            if (!File.Exists(driverInfFilePath))
            {
                return;
            }
            FileInfo info = new FileInfo(driverInfFilePath);
            // The extension match ignores case because the third argument of string.Compare is
            // true.
            if (string.Compare(info.Extension, ResourceStrings.Get(1), true) != 0)
            {
                return;
            }
            BRC ini = new BRC(driverInfFilePath);
            string str = ini.Z(ResourceStrings.Get(10), ResourceStrings.Get(25), string.Empty);
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            // The array is filled with a comma after it is obtained, so the list splits on commas
            // only, and empty entries are dropped.
            char[] separator = PSC.I(1);
            separator[0] = ',';
            string[] strArray = str.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            if ((strArray == null) || (QSC.I(strArray) <= 0))
            {
                return;
            }
            Version y = RSC.I;
            // Takes the first entry that parses as a Version. Entries that fail are skipped, and
            // if none parse, y ends as RSC.I.
            foreach (string str2 in strArray)
            {
                try
                {
                    y = new Version(str2);
                }
                catch
                {
                    y = RSC.I;
                    continue;
                }
                break;
            }
            if (SSC.I(y, RSC.I))
            {
                this.Driver_Version_Code_Major = y.Major;
                this.Driver_Version_Code_Minor = y.Minor;
                // Version gives -1 for parts absent from the text, so "2.1" yields -1 for both
                // Revision and Build.
                this.Driver_Version_Code_Revision = y.Revision;
                this.Driver_Version_Code_Build = y.Build;
            }
        }

        public int Driver_Version_Code_Major { get; private set; }

        public int Driver_Version_Code_Minor { get; private set; }

        public int Driver_Version_Code_Revision { get; private set; }

        public int Driver_Version_Code_Build { get; private set; }

        public string Driver_Install_Command_Line { get; set; }
    }
}

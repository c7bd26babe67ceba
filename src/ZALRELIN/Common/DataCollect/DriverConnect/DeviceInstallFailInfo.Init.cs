/*
 * Reads a driver's version from its INF file and stores its parts on the record. Init returns
 * quietly, leaving the fields unchanged, when the file is missing, has another extension, has no
 * DriverVer value or has no comma-separated token that parses as a version.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Utility;
using ZALRELIN.UI.DataCollectUtil;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    partial class DeviceInstallFailInfo : CollectDataBase
    {
        void Init(string driverInfFilePath)
        {
            if (!System.IO.File.Exists(driverInfFilePath))
            {
                return;
            }
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(driverInfFilePath);
            // The comparison ignores case, so a file ending in .INF is accepted too.
            if (string.Compare(fileInfo.Extension, ".inf", true) != 0)
            {
                return;
            }
            ZALRELIN.Configuration.IniConfig config = new ZALRELIN.Configuration.IniConfig(driverInfFilePath);
            // The version is read from the DriverVer key in the Version section.
            string verStr = config.ReadValue("Version", "DriverVer", string.Empty);
            if (string.IsNullOrEmpty(verStr))
            {
                return;
            }
            // A DriverVer value normally holds a date token and then a version token; the date
            // fails to parse as a Version, so the loop below moves on to the next token.
            string[] verTokens = verStr.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (verTokens == null || verTokens.Length <= 0)
            {
                return;
            }

            Version validVer = null;
            // The first token that parses wins, and later tokens are not read.
            foreach (var verToken in verTokens)
            {
                try
                {
                    validVer = new Version(verToken);
                }
                catch
                {
                    validVer = null;
                    continue;
                }
                break;
            }

            if (validVer != null)
            {
                this.Driver_Version_Code_Major = validVer.Major;
                this.Driver_Version_Code_Minor = validVer.Minor;
                this.Driver_Version_Code_Revision = validVer.Revision;
                this.Driver_Version_Code_Build = validVer.Build;
            }
        }
    }
}

using System;
using System.IO;

namespace ZALRELIN.Configuration
{
    /// <summary>
    /// Reads values from an INI-style file such as a driver INF. Section and key names ignore case;
    /// lines starting with ';' are comments.
    /// </summary>
    public class IniConfig
    {
        private string filePath;

        public IniConfig(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// Returns the trimmed value of the first matching key in the section, or defaultValue when
        /// the file, the section or the key is missing.
        /// </summary>
        public string ReadValue(string section, string key, string defaultValue)
        {
            if (!File.Exists(filePath))
            {
                return defaultValue;
            }
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(filePath))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Compare(line.Substring(1, line.Length - 2).Trim(), section, true) == 0;
                    continue;
                }
                int equals = line.IndexOf('=');
                if (inSection && !line.StartsWith(";") && equals > 0
                    && string.Compare(line.Substring(0, equals).Trim(), key, true) == 0)
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return defaultValue;
        }
    }
}

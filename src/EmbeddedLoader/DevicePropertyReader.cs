using System;
using Microsoft.Win32;

namespace EmbeddedLoader
{
    /// <summary>
    /// Reads a device's values from its key under HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum.
    /// </summary>
    public static class DevicePropertyReader
    {
        public enum DeviceProperty
        {
            ClassGUID,
            Service,
            LowerFilters
        }

        /// <summary>
        /// Returns null when the key or the value is absent; a multi-string value is joined with
        /// commas.
        /// </summary>
        public static string RegistryPropertyValue(string id, DeviceProperty property)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + id))
            {
                object value = key == null ? null : key.GetValue(property.ToString());
                string[] values = value as string[];
                return values != null ? string.Join(",", values) : value as string;
            }
        }
    }
}

/*
 * Answers two questions about the running system from Environment: its version, and whether it is
 * 64-bit (X64) or not (X32).
 */
using System;

namespace ZALRELIN.Utility
{
    public enum OSBits
    {
        X16,
        X32,
        X64
    }

    /// <summary>
    /// Facts about the running operating system.
    /// </summary>
    public static class OSUtils
    {
        public static OperatingSystem OSVersion
        {
            get { return Environment.OSVersion; }
        }

        public static OSBits OSBits
        {
            get { return Environment.Is64BitOperatingSystem ? OSBits.X64 : OSBits.X32; }
        }
    }
}

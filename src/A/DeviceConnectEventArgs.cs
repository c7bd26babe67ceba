/*
 * Carries one connect report, made of whether the connection succeeded and the device's report
 * info, and renders it as text through a resource format string.
 */
namespace A
{
    using System;
    using System.Diagnostics;
    using ZALRELIN.Common.DataCollect.DriverConnect;

    public class DeviceConnectEventArgs : EventArgs
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IDeviceReprortInfo info;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool success;
        /// <summary>
        /// Both values are set once here, and the private setters keep them fixed afterwards.
        /// </summary>
        public DeviceConnectEventArgs(bool success, IDeviceReprortInfo info)
        {
            this.Info = info;
            this.Success = success;
        }

        /// <summary>
        /// Passes PSN, Success, LastConnectDuration, TotalConnectCount, SessionConnectCount and
        /// TryFailCount as arguments 0 to 5 of the resource format string, so that string's
        /// placeholders may use no index above 5.
        /// </summary>
        public override string ToString()
        {
            string format = ResourceStrings.Get(0x247);
            object[] args = ETC.I(6);
            args[0] = this.Info.PSN;
            args[1] = this.Success;
            args[2] = this.Info.LastConnectDuration;
            args[3] = this.Info.TotalConnectCount;
            args[4] = this.Info.SessionConnectCount;
            args[5] = this.Info.TryFailCount;
            return string.Format(format, args);
        }

        public IDeviceReprortInfo Info
        {
            get
            {
                return this.info;
            }
            private set
            {
                this.info = value;
            }
        }

        public bool Success
        {
            get
            {
                return this.success;
            }
            private set
            {
                this.success = value;
            }
        }
    }
}

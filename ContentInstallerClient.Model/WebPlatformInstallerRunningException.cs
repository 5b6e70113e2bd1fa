using System;
using System.Runtime.Serialization;

namespace ContentInstallerClient.Model
{
    /// <summary>
    /// Thrown when dependencies are to be installed while the Web Platform Installer program is
    /// running, so callers can tell the user to close it.
    /// </summary>
    [Serializable]
    public class WebPlatformInstallerRunningException : Exception
    {
        public WebPlatformInstallerRunningException() { }
        public WebPlatformInstallerRunningException(string message) : base(message) { }
        public WebPlatformInstallerRunningException(string message, Exception inner) : base(message, inner) { }
        protected WebPlatformInstallerRunningException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}

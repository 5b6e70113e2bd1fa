using System;
using System.Collections.Specialized;
using System.Net;

namespace ContentInstallerClient.Services
{
    /// <summary>
    /// Sends log entries to the telemetry service, one form post an entry.
    /// </summary>
    public class TelemetryService
    {
        private readonly Uri serviceUri;

        public TelemetryService(Uri serviceUri)
        {
            if (serviceUri == null) throw new ArgumentNullException("serviceUri");

            this.serviceUri = serviceUri;
        }

        /// <summary>
        /// Posts one entry: the application that wrote it, its category, its entry type and its
        /// message.
        /// </summary>
        public void SendEntry(string application, string category, string entryType, string message)
        {
            using (var client = new WebClient())
            {
                client.UploadValues(this.serviceUri, new NameValueCollection
                {
                    { "application", application },
                    { "category", category },
                    { "entryType", entryType },
                    { "message", message },
                });
            }
        }
    }
}

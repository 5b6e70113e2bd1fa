/*
 * Adapts IEventLog to TelemetryService: each WriteEntry makes one synchronous form post and sends
 * the entry type as its enum name, such as Error. When ConcurrentEventLog wraps it, that post runs
 * off the writer's thread.
 */
namespace ContentInstallerClient.Model
{
	using System;
	using System.Diagnostics;
	using ContentInstallerClient.Services;

	/// <summary>
	/// Sends each entry to the telemetry service, with the application's name.
	/// </summary>
	public class TelemetryEventLog : IEventLog
	{
		private readonly TelemetryService telemetryService;
		private readonly string applicationName;

		public TelemetryEventLog(TelemetryService telemetryService, string applicationName)
		{
			if (telemetryService == null)
			{
				throw new ArgumentNullException("telemetryService");
			}

			this.telemetryService = telemetryService;
			this.applicationName = applicationName;
		}

		public void WriteEntry(string message, EventLogEntryType type, string category)
		{
			this.telemetryService.SendEntry(this.applicationName, category, type.ToString(), message);
		}
	}
}

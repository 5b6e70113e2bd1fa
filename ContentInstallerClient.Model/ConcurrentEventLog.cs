namespace ContentInstallerClient.Model
{
	using System;
	using System.Collections.Concurrent;
	using System.Diagnostics;
	using System.Threading;

	/// <summary>
	/// Takes entries from any thread and hands them to the inner log on its own background
	/// thread, so no writer waits for the inner log.
	/// </summary>
	public class ConcurrentEventLog : IEventLog
	{
		private readonly IEventLog innerLog;
		private readonly BlockingCollection<Action> entries = new BlockingCollection<Action>();
		private Thread thread;

		public ConcurrentEventLog(IEventLog innerLog)
		{
			if (innerLog == null)
			{
				throw new ArgumentNullException("innerLog");
			}

			this.innerLog = innerLog;
		}

		public void WriteEntry(string message, EventLogEntryType type, string category)
		{
			this.entries.Add(() => this.innerLog.WriteEntry(message, type, category));
		}

		public void Start()
		{
			this.thread = new Thread(this.Process) { IsBackground = true };
			this.thread.Start();
		}

		/// <summary>
		/// Hands on what is still queued, then stops.
		/// </summary>
		public void ProcessAndStop()
		{
			this.entries.CompleteAdding();
			if (this.thread != null)
			{
				this.thread.Join();
			}
		}

		private void Process()
		{
			foreach (var writeEntry in this.entries.GetConsumingEnumerable())
			{
				try
				{
					writeEntry();
				}
				catch (Exception)
				{
					// An entry that the inner log can't take is dropped: the log must not end the
					// program.
				}
			}
		}
	}
}

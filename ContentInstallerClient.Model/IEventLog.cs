namespace ContentInstallerClient.Model
{
	using System.Diagnostics;

	/// <summary>
	/// A log of the program's operations and errors.
	/// </summary>
	public interface IEventLog
	{
		void WriteEntry(string message, EventLogEntryType type, string category);
	}
}

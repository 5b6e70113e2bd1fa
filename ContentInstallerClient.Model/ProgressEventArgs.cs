/*
 * Carries the overall progress that a ProcessItemsCommand reports through ProgressChanged.
 */
namespace ContentInstallerClient.Model
{
	using System;

	public class ProgressEventArgs : EventArgs
	{
		public ProgressEventArgs(decimal progress)
		{
			this.Progress = progress;
		}

		/// <summary>
		/// Progress from 0 to 100.
		/// </summary>
		public decimal Progress { get; private set; }
	}
}

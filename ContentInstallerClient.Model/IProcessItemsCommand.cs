namespace ContentInstallerClient.Model
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;

	/// <summary>
	/// A command that processes items and reports each item's progress, each item's completion,
	/// the overall progress and its own completion.
	/// </summary>
	public interface IProcessItemsCommand<TItem>
	{
		event EventHandler<ItemProgressEventArgs<TItem>> ItemProgressChanged;

		event EventHandler<ItemEventArgs<TItem>> ItemCompleted;

		event EventHandler<ProgressEventArgs> ProgressChanged;

		event AsyncCompletedEventHandler Completed;

		void Execute(TItem item);

		void Execute(IEnumerable<TItem> items);
	}
}

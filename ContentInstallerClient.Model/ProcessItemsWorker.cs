/*
 * Runs a command on a thread-pool thread against clones of the caller's items and replays its
 * events on the dispatcher of the thread that started the run. ExecuteAsync claims the single
 * in-progress slot and records that dispatcher. DoExecute clones the items, maps each clone to its
 * original, runs the command, pads short runs to a minimum duration and waits for the command's
 * Completed. Command events are translated through the map, copying progress or final values onto
 * the originals before re-raising them, and Completed is raised after IsInProgress is cleared.
 */
namespace ContentInstallerClient.Model
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Threading;
	using System.Windows.Threading;

	public abstract class ProcessItemsWorker<TItem> : IDisposable
	{
		/// <summary>
		/// Runs shorter than this are padded with a sleep.
		/// </summary>
		private static readonly TimeSpan DefaultMinimumExecuteDuration = new TimeSpan(0, 0, 0, 1);

		private readonly IProcessItemsCommand<TItem> command;
		/// <summary>
		/// Set by the command's Completed; DoExecute blocks on it because Execute can return while
		/// the command's work continues.
		/// </summary>
		private readonly AutoResetEvent completedEvent = new AutoResetEvent(false);
		private readonly object syncLock = new object();
		/// <summary>
		/// Maps each background clone to the caller's item; it is rebuilt on every run and is null
		/// before the first, when command events are ignored.
		/// </summary>
		private Dictionary<TItem, TItem> backgroundToForegroundItemMap;

		/// <summary>
		/// Set when a command error has already completed the run, so DoExecute skips its normal
		/// completion.
		/// </summary>
		private bool errorHandled;
		private volatile bool isInProgress;
		/// <summary>
		/// Dispatcher of the thread that last called ExecuteAsync or TriggerRefresh; events are
		/// raised on it.
		/// </summary>
		private Dispatcher dispatcher;

		protected ProcessItemsWorker(IProcessItemsCommand<TItem> command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			this.command = command;
			// Subscribed once for the worker's lifetime; the handlers filter events by the current
			// map.
			this.command.ItemProgressChanged += this.Command_ItemProgressChanged;
			this.command.ItemCompleted += this.Command_ItemCompleted;
			this.command.ProgressChanged += this.Command_ProgressChanged;
			this.command.Completed += this.Command_Completed;

			this.MinimumExecuteDuration = ProcessItemsWorker<TItem>.DefaultMinimumExecuteDuration;
		}

		public event EventHandler Started;

		public event EventHandler<ItemProgressEventArgs<TItem>> ItemProgressChanged;

		public event EventHandler<ItemEventArgs<TItem>> ItemCompleted;

		public event EventHandler<ProgressEventArgs> ProgressChanged;

		public event AsyncCompletedEventHandler Completed;

		public TimeSpan MinimumExecuteDuration
		{
			get;
			set;
		}

		public bool IsInProgress
		{
			get
			{
				return this.isInProgress;
			}

			private set
			{
				this.isInProgress = value;
			}
		}

		public void ExecuteAsync(IEnumerable<TItem> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			// Throws if a run is active; otherwise marks one in progress and records the calling
			// thread's dispatcher.
			this.InitializeAsync();
			try
			{
				Action<IEnumerable<TItem>, TimeSpan> asyncWork = this.DoExecute;
				// The delegate runs DoExecute on a thread-pool thread; if queuing it fails, the
				// run is released and Completed is raised here with the error.
				asyncWork.BeginInvoke(items, this.MinimumExecuteDuration, null, null);
			}
			catch (Exception ex)
			{
				lock (this.syncLock)
				{
					this.IsInProgress = false;
				}

				this.RaiseCompleted(ex);
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void TriggerRefresh()
		{
			// Raises Completed with no error without running the command; like ExecuteAsync it
			// throws while a run is in progress.
			this.InitializeAsync();
			this.CompleteAsync(null);
		}

		protected abstract TItem CloneItem(TItem item);

		protected abstract void CopyValuesTo(TItem source, TItem destination);

		protected abstract void CopyProgressTo(TItem source, TItem destination);

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.completedEvent != null)
				{
					this.completedEvent.Dispose();
				}
			}
		}

		private void DoExecute(IEnumerable<TItem> items, TimeSpan minimumDuration)
		{
			try
			{
				this.errorHandled = false;
				// Started is queued rather than awaited, since this runs off the dispatcher
				// thread.
				this.DispatchRaiseStarted();
				DateTime executeStartTime = DateTime.Now;

				this.backgroundToForegroundItemMap = new Dictionary<TItem, TItem>();
				List<TItem> backgroundItems = new List<TItem>();
				foreach (var item in items)
				{
					// The command works on clones so the background thread never writes to the
					// caller's items; those change only through the dispatcher calls below.
					var backgroundItem = this.CloneItem(item);
					backgroundItems.Add(backgroundItem);
					this.backgroundToForegroundItemMap.Add(backgroundItem, item);
				}

				this.command.Execute(backgroundItems);

				TimeSpan executeDuration = DateTime.Now - executeStartTime;
				// With the default of one second, an Execute taking 0.3 s is followed by a 0.7 s
				// sleep; the padding counts only the time until Execute returns, not the wait
				// below.
				if (executeDuration < minimumDuration)
				{
					Thread.Sleep(minimumDuration - executeDuration);
				}

				this.completedEvent.WaitOne();

				if (!this.errorHandled)
				{
					this.DispatchCompleteAsync(null);
				}
			}
			catch (Exception ex)
			{
				this.DispatchCompleteAsync(ex);
			}
		}

		private void Command_ItemProgressChanged(object sender, ItemProgressEventArgs<TItem> e)
		{
			var source = e.Item;
			// Events for items outside the current run's map, or before any map exists, are
			// dropped.
			if (this.backgroundToForegroundItemMap == null || !this.backgroundToForegroundItemMap.ContainsKey(source))
			{
				return;
			}

			var destination = this.backgroundToForegroundItemMap[source];
			this.DispatchCopyProgressTo(source, destination);
			this.DispatchRaiseItemProgressChanged(destination, e.Progress);
		}

		private void Command_ItemCompleted(object sender, ItemEventArgs<TItem> e)
		{
			var source = e.Item;
			if (this.backgroundToForegroundItemMap == null || !this.backgroundToForegroundItemMap.ContainsKey(source))
			{
				return;
			}

			var destination = this.backgroundToForegroundItemMap[source];
			// The values copy runs synchronously on the dispatcher, so the original holds its
			// final values before ItemCompleted is queued.
			this.DispatchCopyValuesTo(source, destination);
			this.DispatchRaiseItemCompleted(destination);
		}

		private void Command_ProgressChanged(object sender, ProgressEventArgs e)
		{
			this.DispatchRaiseProgressChanged(e.Progress);
		}

		private void Command_Completed(object sender, AsyncCompletedEventArgs e)
		{
			// A command error completes the run at once; the event is still set so DoExecute can
			// finish, and the flag stops it from raising Completed again.
			if (e.Error != null && !this.errorHandled)
			{
				this.errorHandled = true;
				this.DispatchCompleteAsync(e.Error);
			}

			this.completedEvent.Set();
		}

		private void InitializeAsync()
		{
			lock (this.syncLock)
			{
				if (this.IsInProgress)
				{
					throw new InvalidOperationException("There is already an asynchronous process items operation in progress.");
				}

				this.IsInProgress = true;
				this.dispatcher = Dispatcher.CurrentDispatcher;
			}
		}

		private void CompleteAsync(Exception ex)
		{
			lock (this.syncLock)
			{
				// Cleared before Completed is raised, so its handlers can start a new run.
				this.IsInProgress = false;
			}

			this.RaiseCompleted(ex);
		}

		private void DispatchRaiseStarted()
		{
			if (this.dispatcher.CheckAccess())
			{
				this.RaiseStarted();
			}
			else
			{
				this.dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.RaiseStarted));
			}
		}

		private void DispatchCopyValuesTo(TItem source, TItem destination)
		{
			if (this.dispatcher.CheckAccess())
			{
				this.CopyValuesTo(source, destination);
			}
			else
			{
				this.dispatcher.Invoke(DispatcherPriority.Send, new Action<TItem, TItem>(this.CopyValuesTo), source, destination);
			}
		}

		private void DispatchCopyProgressTo(TItem source, TItem destination)
		{
			if (this.dispatcher.CheckAccess())
			{
				this.CopyProgressTo(source, destination);
			}
			else
			{
				// NOTE: This is really important - if this operation is done synchronously, it will really bog it down
				this.dispatcher.BeginInvoke(DispatcherPriority.Render, new Action<TItem, TItem>(this.CopyProgressTo), source, destination);
			}
		}

		private void DispatchRaiseItemProgressChanged(TItem item, decimal progress)
		{
			if (this.dispatcher.CheckAccess())
			{
				this.RaiseItemProgressChanged(item, progress);
			}
			else
			{
				// Queued at the same Render priority as the progress copy, so the copy runs before
				// this raise in the dispatcher's order.
				this.dispatcher.BeginInvoke(DispatcherPriority.Render, new Action<TItem, decimal>(this.RaiseItemProgressChanged), item, progress);
			}
		}

		private void DispatchRaiseItemCompleted(TItem item)
		{
			if (this.dispatcher.CheckAccess())
			{
				this.RaiseItemCompleted(item);
			}
			else
			{
				this.dispatcher.BeginInvoke(DispatcherPriority.Render, new Action<TItem>(this.RaiseItemCompleted), item);
			}
		}

		private void DispatchRaiseProgressChanged(decimal progress)
		{
			// Before the first run no dispatcher has been recorded, so progress is dropped.
			if (this.dispatcher == null)
			{
				return;
			}

			if (this.dispatcher.CheckAccess())
			{
				this.RaiseProgressChanged(progress);
			}
			else
			{
				this.dispatcher.BeginInvoke(DispatcherPriority.Render, new Action<decimal>(this.RaiseProgressChanged), progress);
			}
		}

		private void DispatchCompleteAsync(Exception ex)
		{
			if (this.dispatcher.CheckAccess())
			{
				this.CompleteAsync(ex);
			}
			else
			{
				// Synchronous, so IsInProgress is cleared and Completed handled before DoExecute
				// returns.
				this.dispatcher.Invoke(DispatcherPriority.Render, new Action<Exception>(this.CompleteAsync), ex);
			}
		}

		private void RaiseStarted()
		{
			if (this.Started != null)
			{
				this.Started(this, EventArgs.Empty);
			}
		}

		private void RaiseItemProgressChanged(TItem item, decimal progress)
		{
			if (this.ItemProgressChanged != null)
			{
				this.ItemProgressChanged(this, new ItemProgressEventArgs<TItem>(item, progress));
			}
		}

		private void RaiseItemCompleted(TItem item)
		{
			if (this.ItemCompleted != null)
			{
				this.ItemCompleted(this, new ItemEventArgs<TItem>(item));
			}
		}

		private void RaiseProgressChanged(decimal progress)
		{
			if (this.ProgressChanged != null)
			{
				this.ProgressChanged(this, new ProgressEventArgs(progress));
			}
		}

		private void RaiseCompleted(Exception ex)
		{
			if (this.Completed != null)
			{
				// Cancelled is always false here; the exception, if any, is the only outcome
				// reported.
				this.Completed(this, new AsyncCompletedEventArgs(ex, false, null));
			}
		}
	}
}

namespace ContentInstallerClient.Model
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	/// <summary>
	/// Base of the commands: Execute hands the items to DoExecution, which processes each through
	/// ProcessItem; a command overrides whichever fits, and the Raise methods report to the
	/// listeners.
	/// </summary>
	public abstract class ProcessItemsCommand<TItem> : IProcessItemsCommand<TItem>
	{
		public event EventHandler<ItemProgressEventArgs<TItem>> ItemProgressChanged;

		public event EventHandler<ItemEventArgs<TItem>> ItemCompleted;

		public event EventHandler<ProgressEventArgs> ProgressChanged;

		public event AsyncCompletedEventHandler Completed;

		public virtual void Execute(TItem item)
		{
			this.Execute(new[] { item });
		}

		public virtual void Execute(IEnumerable<TItem> items)
		{
			this.DoExecution(items);
		}

		/// <summary>
		/// Processes the items one after another, reporting each item from 0 to 100 and the
		/// overall progress, then completes.
		/// </summary>
		protected virtual void DoExecution(IEnumerable<TItem> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			var itemList = items.ToList();
			this.RaiseProgressChanged(0);
			for (int i = 0; i < itemList.Count; i++)
			{
				this.RaiseItemProgressChanged(itemList[i], 0);
				this.ProcessItem(itemList[i]);
				this.RaiseItemProgressChanged(itemList[i], 100);
				this.RaiseItemCompleted(itemList[i]);
				this.RaiseProgressChanged(i + 1, itemList.Count);
			}

			this.RaiseCompleted();
		}

		protected virtual void ProcessItem(TItem item)
		{
		}

		protected void RaiseItemProgressChanged(TItem item, decimal progress)
		{
			var handler = this.ItemProgressChanged;
			if (handler != null)
			{
				handler(this, new ItemProgressEventArgs<TItem>(item, progress));
			}
		}

		protected void RaiseItemCompleted(TItem item)
		{
			var handler = this.ItemCompleted;
			if (handler != null)
			{
				handler(this, new ItemEventArgs<TItem>(item));
			}
		}

		protected void RaiseProgressChanged(decimal progress)
		{
			var handler = this.ProgressChanged;
			if (handler != null)
			{
				handler(this, new ProgressEventArgs(progress));
			}
		}

		/// <summary>
		/// Reports value as a percentage of max, and 0 where max is 0.
		/// </summary>
		protected void RaiseProgressChanged(decimal value, decimal max)
		{
			this.RaiseProgressChanged(max == 0 ? 0 : value * 100 / max);
		}

		protected void RaiseCompleted()
		{
			this.RaiseCompleted(null);
		}

		protected void RaiseCompleted(Exception error)
		{
			var handler = this.Completed;
			if (handler != null)
			{
				handler(this, new AsyncCompletedEventArgs(error, false, null));
			}
		}
	}
}

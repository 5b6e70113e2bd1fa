/*
 * Carries the one item that an item event is about.
 */
namespace ContentInstallerClient.Model
{
	using System;

	public class ItemEventArgs<TItem> : EventArgs
	{
		public ItemEventArgs(TItem item)
		{
			this.Item = item;
		}

		public TItem Item { get; private set; }
	}
}

namespace ContentInstallerClient.Model
{
	public class ItemProgressEventArgs<TItem> : ItemEventArgs<TItem>
	{
		public ItemProgressEventArgs(TItem item, decimal progress)
			: base(item)
		{
			this.Progress = progress;
		}

		/// <summary>
		/// The item's progress from 0 to 100.
		/// </summary>
		public decimal Progress { get; private set; }
	}
}

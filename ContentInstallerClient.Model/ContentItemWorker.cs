/*
 * Supplies ContentItem copying for the generic worker: a clone is a new item with the same Id, a
 * full copy moves the listed fields, and a progress copy moves only InstallProgress.
 */
namespace ContentInstallerClient.Model
{
	using System;

	public class ContentItemWorker : ProcessItemsWorker<ContentItem>
	{
		public ContentItemWorker(IProcessItemsCommand<ContentItem> command)
			: base(command)
		{
		}

		protected override ContentItem CloneItem(ContentItem item)
		{
			// Starting from the same Id keeps the Id check in CopyValuesTo passing for the clone.
			var result = new ContentItem(item.Id);
			this.CopyValuesTo(item, result);
			return result;
		}

		protected override void CopyValuesTo(ContentItem source, ContentItem destination)
		{
			// Both copy methods refuse items with different Ids, so a mismatched pairing throws
			// instead of overwriting another item's values.
			if (source.Id != destination.Id)
			{
				throw new ArgumentException("Destination ID does not match source ID.");
			}

			destination.Name = source.Name;
			destination.Description = source.Description;
			destination.ContentType = source.ContentType;
			destination.DownloadUri = source.DownloadUri;
			destination.DownloadSizeBytes = source.DownloadSizeBytes;
			destination.TemporaryDownloadLocation = source.TemporaryDownloadLocation;
			destination.InstallProgress = source.InstallProgress;
			destination.IsInstalled = source.IsInstalled;
			destination.InstalledLocation = source.InstalledLocation;
			destination.EulaLocation = source.EulaLocation;
		}

		protected override void CopyProgressTo(ContentItem source, ContentItem destination)
		{
			if (source.Id != destination.Id)
			{
				throw new ArgumentException("Destination ID does not match source ID.");
			}

			destination.InstallProgress = source.InstallProgress;
		}
	}
}

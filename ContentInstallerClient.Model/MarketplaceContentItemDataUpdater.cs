/*
 * Runs inside the base command's loop, one service call per item by its Id. An exception from the
 * service or the translator stops the loop, leaving the remaining items unprocessed, and no
 * Completed event is raised.
 */
namespace ContentInstallerClient.Model
{
	using System;
	using ContentInstallerClient.Services;

	/// <summary>
	/// Fills each item from the marketplace content of the same id.
	/// </summary>
	public class MarketplaceContentItemDataUpdater : ProcessItemsCommand<ContentItem>
	{
		private readonly IMarketplaceService marketplaceService;

		public MarketplaceContentItemDataUpdater(IMarketplaceService marketplaceService)
		{
			if (marketplaceService == null)
			{
				throw new ArgumentNullException("marketplaceService");
			}

			this.marketplaceService = marketplaceService;
		}

		protected override void ProcessItem(ContentItem item)
		{
			ContentItemTranslator.FromMarketplace(this.marketplaceService.GetContent(item.Id), item);
		}
	}
}

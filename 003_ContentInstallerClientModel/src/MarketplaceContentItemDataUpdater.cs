namespace ContentInstallerClient.Model
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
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

		protected override void DoExecution(IEnumerable<ContentItem> items)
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
				ContentItemTranslator.FromMarketplace(this.marketplaceService.GetContent(itemList[i].Id), itemList[i]);
				this.RaiseItemProgressChanged(itemList[i], 100);
				this.RaiseItemCompleted(itemList[i]);
				this.RaiseProgressChanged(i + 1, itemList.Count);
			}

			this.RaiseCompleted();
		}
	}
}

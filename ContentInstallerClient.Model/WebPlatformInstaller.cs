/*
 * Wraps a ProductManager loaded from the given product list. GetProductManager gives null until
 * Initialize has run, and each Initialize builds a fresh manager that replaces the old one only
 * after its Load returns.
 */
namespace ContentInstallerClient.Model
{
	using System;
	using Microsoft.Web.PlatformInstaller;

	public class WebPlatformInstaller : IWebPlatformInstaller
	{
		private readonly Uri productListUrl;
		private ProductManager productManager;

		public WebPlatformInstaller(Uri productListUrl)
		{
			if (productListUrl == null)
			{
				throw new ArgumentNullException("productListUrl");
			}

			this.productListUrl = productListUrl;
		}

		/// <summary>
		/// Loads the product list.
		/// </summary>
		public void Initialize()
		{
			var manager = new ProductManager();
			manager.Load(this.productListUrl);
			this.productManager = manager;
		}

		public ProductManager GetProductManager()
		{
			return this.productManager;
		}
	}
}

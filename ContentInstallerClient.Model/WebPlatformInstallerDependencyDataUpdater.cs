/*
 * Runs inside the base command's loop. Dependencies of other installer types pass through
 * unchanged, and a WebPI id missing from the catalog throws, which ends the loop before Completed
 * is raised.
 */
namespace ContentInstallerClient.Model
{
	using System;

	/// <summary>
	/// Fills each WebPI dependency's name, description and help link from its product.
	/// </summary>
	public class WebPlatformInstallerDependencyDataUpdater : ProcessItemsCommand<Dependency>
	{
		private readonly IWebPlatformInstaller installer;

		public WebPlatformInstallerDependencyDataUpdater(IWebPlatformInstaller installer)
		{
			if (installer == null)
			{
				throw new ArgumentNullException("installer");
			}

			this.installer = installer;
		}

		protected override void ProcessItem(Dependency item)
		{
			if (item.InstallerType == "WebPI")
			{
				// With WebPlatformInstaller, Initialize must have run first, because
				// GetProductManager gives null before that.
				var product = this.installer.GetProductManager().GetProduct(item.InstallerProductId);
				if (product == null)
				{
					throw new Exception(string.Format("Product '{0}' not found in the Web Platform Installer catalog.", item.InstallerProductId));
				}

				item.Name = product.Title;
				item.Description = product.Summary;
				item.HelpLink = product.Link;
			}
		}
	}
}

/*
 * Checks once, before any item, that no process named WebPlatformInstaller is running, then uses
 * the base loop, where each WebPI dependency's product is installed and IsInstalled is read back
 * from it. Dependencies of other types are skipped.
 */
namespace ContentInstallerClient.Model
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	/// <summary>
	/// Installs each WebPI dependency through the Web Platform Installer.
	/// </summary>
	public class WebPlatformInstallerDependencyInstaller : ProcessItemsCommand<Dependency>
	{
		private const string WebPlatformInstallerProcessName = "WebPlatformInstaller";

		private readonly IWebPlatformInstaller installer;

		public WebPlatformInstallerDependencyInstaller(IWebPlatformInstaller installer)
		{
			if (installer == null)
			{
				throw new ArgumentNullException("installer");
			}

			this.installer = installer;
		}

		/// <summary>
		/// The program and this API can't install at the same time.
		/// </summary>
		protected override void DoExecution(IEnumerable<Dependency> items)
		{
			// The check is by process name and runs only at the start of each Execute, so an
			// instance started during the loop is not seen.
			if (Process.GetProcessesByName(WebPlatformInstallerProcessName).Length > 0)
			{
				throw new WebPlatformInstallerRunningException("The Web Platform Installer is running.");
			}

			base.DoExecution(items);
		}

		protected override void ProcessItem(Dependency item)
		{
			if (item.InstallerType == "WebPI")
			{
				var product = this.installer.GetProductManager().GetProduct(item.InstallerProductId);
				if (product == null)
				{
					throw new Exception(string.Format("Product '{0}' not found in the Web Platform Installer catalog.", item.InstallerProductId));
				}

				product.Install();
				// Set only after Install returns; if Install throws, IsInstalled keeps its old
				// value and the loop stops without Completed.
				item.IsInstalled = product.IsInstalled(true);
			}
		}
	}
}

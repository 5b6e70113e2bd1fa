/*
 * Sets each dependency's installed flag by looking its product up in the Web Platform Installer
 * catalog, for one item or for a batch. Both Execute overloads send items through Check, which
 * reports per-item progress and queries the catalog only for installer type "WebPI". The product
 * manager is fetched on the first query and reused after that.
 */
namespace ContentInstallerClient.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class WebPlatformInstallerDependencyChecker : ProcessItemsCommand<Dependency>
    {
        private readonly IWebPlatformInstaller installer;
        private Microsoft.Web.PlatformInstaller.ProductManager productManager;

        public WebPlatformInstallerDependencyChecker(IWebPlatformInstaller installer)
        {
            if (installer == null)
            {
                throw new ArgumentNullException("installer");
            }

            this.installer = installer;
        }

        public override void Execute(Dependency item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            RaiseProgressChanged(0);

            Check(item);

            RaiseProgressChanged(100);
            RaiseCompleted();
        }

        public override void Execute(IEnumerable<Dependency> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            decimal progress = 0;
            // Counted first so each step reports done against total, e.g. 2 of 4 after the second
            // item; the sequence is enumerated twice.
            decimal numItems = items.Count();
            RaiseProgressChanged(progress, numItems);

            foreach (var item in items)
            {
                Check(item);
                progress++;
                RaiseProgressChanged(progress, numItems);
            }

            // The final 100 is sent even for an empty sequence, after the initial (0, 0) report.
            RaiseProgressChanged(100);
            RaiseCompleted();
        }

        private void Check(Dependency item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            RaiseItemProgressChanged(item, 0);

            // Other installer types leave IsInstalled untouched but still report progress and
            // completion.
            if (item.InstallerType == "WebPI")
            {
                item.IsInstalled = IsProductInstalled(item.InstallerProductId);
            }

            RaiseItemProgressChanged(item, 100);
            RaiseItemCompleted(item);
        }

        private bool IsProductInstalled(string productId)
        {
            if (this.productManager == null)
            {
                this.productManager = this.installer.GetProductManager();
            }

            var product = this.productManager.GetProduct(productId);
            if (product == null)
            {
                // An unknown product id throws, so in the batch path the loop stops with later
                // items unchecked and no completion raised.
                throw new Exception(string.Format("Product '{0}' not found in the Web Platform Installer catalog.", productId));
            }

            return product.IsInstalled(false);
        }
    }
}

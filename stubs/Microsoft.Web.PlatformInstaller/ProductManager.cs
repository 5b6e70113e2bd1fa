// Stand-in for the Web Platform Installer's API, a host program that can't run here: the members
// that this project calls, over a product list of the form
// <products><product id=".." title=".." summary=".." link=".." installed="false"/></products>.
namespace Microsoft.Web.PlatformInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    public class ProductManager
    {
        private readonly Dictionary<string, Product> products = new Dictionary<string, Product>();

        /// <summary>
        /// Reads the product list from a path or URL.
        /// </summary>
        public void Load(Uri productList)
        {
            foreach (var element in XDocument.Load(productList.ToString()).Root.Elements("product"))
            {
                var product = new Product((string)element.Attribute("id"), (bool?)element.Attribute("installed") ?? false)
                {
                    Title = (string)element.Attribute("title"),
                    Summary = (string)element.Attribute("summary"),
                    Link = (string)element.Attribute("link"),
                };
                this.products[product.ProductId] = product;
            }
        }

        /// <summary>
        /// The product of the given id, or null where the list has none.
        /// </summary>
        public Product GetProduct(string productId)
        {
            Product product;
            return productId != null && this.products.TryGetValue(productId, out product) ? product : null;
        }
    }

    public class Product
    {
        private bool installed;

        public Product(string productId, bool installed)
        {
            this.ProductId = productId;
            this.installed = installed;
        }

        public string ProductId { get; private set; }

        public string Title { get; set; }

        public string Summary { get; set; }

        public string Link { get; set; }

        public bool IsInstalled(bool reevaluate)
        {
            return this.installed;
        }

        /// <summary>
        /// Marks the product installed in the loaded list; nothing else is installed.
        /// </summary>
        public void Install()
        {
            this.installed = true;
        }
    }
}

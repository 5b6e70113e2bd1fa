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
                var product = new Product((string)element.Attribute("id"), (bool?)element.Attribute("installed") ?? false);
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
        private readonly bool installed;

        public Product(string productId, bool installed)
        {
            this.ProductId = productId;
            this.installed = installed;
        }

        public string ProductId { get; private set; }

        public bool IsInstalled(bool reevaluate)
        {
            return this.installed;
        }
    }
}

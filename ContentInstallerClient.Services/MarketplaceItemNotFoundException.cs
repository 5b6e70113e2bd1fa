/*
 * Marks a marketplace item as not found; MarketplaceService throws it in place of a data service
 * query exception whose response has status code 404.
 */
using System;
using System.Runtime.Serialization;

namespace ContentInstallerClient.Services
{
    [Serializable]
    public class MarketplaceItemNotFoundException : Exception
    {
        public MarketplaceItemNotFoundException() { }
        public MarketplaceItemNotFoundException(string message) : base(message) { }
        public MarketplaceItemNotFoundException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Rebuilds the exception from serialized data, as the Serializable attribute requires.
        /// </summary>
        protected MarketplaceItemNotFoundException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }


}

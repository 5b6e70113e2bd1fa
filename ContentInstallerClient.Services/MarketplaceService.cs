using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ContentInstallerClient.Services.Marketplace.V1;
using System.Net;
using System.Data.Services.Client;

namespace ContentInstallerClient.Services
{
    public class MarketplaceService : IMarketplaceService
    {
        private readonly MarketplaceContext context;
        private static char[] nameSearchDelimiters = new char[] { ' ' };

        public MarketplaceService(Uri serviceUri)
        {
            // The context cannot be built without a root address, so a null URI is rejected before
            // any request is attempted.
            if (serviceUri == null) throw new ArgumentNullException("serviceUri");

            // Create a context using the main marketplace service URI.
            context = new MarketplaceContext(serviceUri);

            // Attach the events necessary for client compression.
            context.SendingRequest += (o, e) =>
            {
                // The cast assumes the data service client sends plain HttpWebRequest objects; a
                // different request type would make this throw on every call.
                var request = (HttpWebRequest)e.Request;
                // Asking for gzip and deflate lets the server compress responses, and the request
                // unpacks them before the feed parser reads the body.
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            };
        }

        /// <summary>
        /// Returns the entire list of available technologies.
        /// </summary>
        /// <returns>Returns a list of available technologies names </returns>
        public IEnumerable<string> GetTechnologyNames()
        {
            // Casting to IEnumerable runs the query once on the server and projects the names in
            // memory, rather than sending the Select to the service.
            return ((IEnumerable<Technology>)context.Technologies).Select(x => x.Name).ToList();
        }

        /// <summary>
        /// Returns the entire list of available direct children of the content item type.
        /// </summary>
        /// <returns>Returns a list of names of direct children of content item.</returns>
        public IEnumerable<string> GetContentTypes()
        {
            // Sample and whitepaper types are hidden, compared case-insensitively. Each remaining
            // name gets a trailing "s" so it reads as a plural label, e.g. "Template" becomes
            // "Templates".
            return ((IEnumerable<ContentType>)context.ContentTypes)
                .Where(x => !x.Name.ToUpperInvariant().Equals("SAMPLE") && !x.Name.ToUpperInvariant().Equals("WHITEPAPER")).
                Select(x => x.Name + "s")
                .ToList();
        }

        /// <summary>
        /// Returns the entire list of available direct children of the content item type and the group type for each one.
        /// </summary>
        /// <returns>Returns a directory of content type name and a bool to describe the availability of content in the marketplace.</returns>
        public IDictionary<KeyValuePair<string, string>, bool> GetContentTypesVisualization()
        {
            try
            {
                // Built with the same filter and plural suffix as GetContentTypes, so the keys
                // here match the names that method returns.
                var contentTypes =
                    ((IEnumerable<ContentType>)context.ContentTypes).Where(
                        x => !x.Name.ToUpperInvariant().Equals("SAMPLE") && !x.Name.ToUpperInvariant().Equals("WHITEPAPER")).
                    Select(x => new { Name = x.Name + "s", x.Description }).ToList();


                IDictionary<KeyValuePair<string, string>, bool> result = new Dictionary<KeyValuePair<string, string>, bool>();
                foreach (var contentType in contentTypes)
                {
                    // The plural "s" added above is removed again to get back the server's type
                    // key, e.g. "Templates" becomes "Template".
                    string urlWithFilter = string.Format("ContentTypes('{0}')/Contents", EscapeLiteral(contentType.Name.Substring(0, contentType.Name.Length - 1)));
                    DataServiceQuery<Content> request = context.CreateQuery<Content>(urlWithFilter).Expand("ContentType, LatestVersion/Dependencies");
                    // The key pairs the plural name with its description. A missing description is
                    // replaced by a generated sentence, so the value is never null.
                    KeyValuePair<string, string> key = new KeyValuePair<string, string>(contentType.Name, contentType.Description ?? string.Format("There is not description for {0} Content Type", contentType.Name));
                    // Fetching at most 10 items is enough to learn whether any content exists
                    // without pulling the whole set. Add throws if two types produce the same name
                    // and description pair.
                    result.Add(key, request.Take(10).ToList().Count > 0);
                }
                return result;
            }
            catch (DataServiceQueryException e1)
            {
                // Only a 404 becomes MarketplaceItemNotFoundException, and the original exception
                // is not passed on as the inner one. Other query errors are rethrown unchanged.
                if (e1.Response != null && e1.Response.StatusCode == 404) { throw new MarketplaceItemNotFoundException(); }
                else { throw; }
            }
        }

        /// <summary>
        /// Returns the entire list of available technologies.
        /// </summary>
        /// <returns>Returns a directory of technology name and a bool to describe the availability of content in the marketplace.</returns>
        public IDictionary<KeyValuePair<string, string>, bool> GetTechnologiesVisualization()
        {
            try
            {
                var technologies =
                    ((IEnumerable<Technology>)context.Technologies).Select(t => new { t.Name, t.Description }).ToList();

                IDictionary<KeyValuePair<string, string>, bool> result = new Dictionary<KeyValuePair<string, string>, bool>();
                foreach (var technology in technologies)
                {
                    string urlWithFilter = string.Format("Technologies('{0}')/Contents", EscapeLiteral(technology.Name));
                    DataServiceQuery<Content> request = context.CreateQuery<Content>(urlWithFilter).Expand("ContentType, LatestVersion/Dependencies");
                    KeyValuePair<string, string> pair = new KeyValuePair<string, string>(technology.Name, technology.Description ?? string.Format("There is not description for {0} Technology", technology.Name));
                    // The result is true when the technology has at least one content item; only
                    // the first 10 are fetched to find out.
                    result.Add(pair, request.Take(10).ToList().Count > 0);
                }
                return result;
            }
            catch (DataServiceQueryException e1)
            {
                if (e1.Response != null && e1.Response.StatusCode == 404) { throw new MarketplaceItemNotFoundException(); }
                else { throw; }
            }
        }

        /// <summary>
        /// Returns a content item by its id.
        /// </summary>
        /// <param name="contentId">The content item id.</param>
        /// <returns>The content item.</returns>
        public Content GetContent(string contentId)
        {
            try
            {
                // SingleOrDefault returns null when no item has this id, and it throws when more
                // than one matches.
                return
                    context.CreateQuery<Content>("Contents").Expand(
                        "ContentType, LatestVersion/Dependencies").Where(c => c.Id.Equals(contentId)).
                        SingleOrDefault();
            }
            catch (DataServiceQueryException e1)
            {
                if (e1.Response != null && e1.Response.StatusCode == 404) { throw new MarketplaceItemNotFoundException(); }
                else { throw; }
            }
        }

        /// <summary>
        /// Returns a list of content by their ids.
        /// </summary>
        /// <param name="ids">The content ids.</param>
        /// <returns>The content items.</returns>
        public IEnumerable<Content> GetContent(IEnumerable<string> ids)
        {
            // Lazy: each id triggers its own GetContent request only when the result is
            // enumerated, and ids with no match yield null entries. ToList copies the ids first,
            // so later changes to the caller's collection do not affect the result.
            return ids.ToList().Select(GetContent);
        }


        /// <summary>
        /// Returns a list of content.
        /// </summary>
        /// <param name="top">The number of items to return.</param>
        /// <param name="skip">The number of items to skip.</param>
        /// <param name="searchText">The search string.</param>
        /// <returns>The content items.</returns>
        public IEnumerable<Content> GetContent(int top, int skip, string searchText)
        {
            // Unlike the other paging methods, this query has no $orderby, so the paging order is
            // whatever the server returns.
            DataServiceQuery<Content> result = context.CreateQuery<Content>("Contents").Expand("ContentType, LatestVersion/Dependencies");
                
            string filter = BuildSearchTextFilter(searchText);
            if (!string.IsNullOrEmpty(filter))
            {
                result = result.AddQueryOption("$filter", filter);
            }
            // Skip and Take become $skip and $top on the request. Nothing is fetched until ToList
            // runs.
            return result.Skip(skip).Take(top).ToList();
        }

        /// <summary>
        /// Returns a list of content for given technology.
        /// </summary>
        /// <param name="technology">The technology name.</param>
        /// <param name="top">The number of items to return.</param>
        /// <param name="skip">The number of items to skip.</param>
        /// <param name="searchText">The search string.</param>
        /// <returns>The content items filtered by technology.</returns>
        public IEnumerable<Content> GetContentByTechnology(string technology, int top, int skip, string searchText)
        {
            try
            {
                // Quotes are doubled so a name such as O'Neil stays inside the OData string
                // literal.
                string urlWithFilter = string.Format("Technologies('{0}')/Contents", EscapeLiteral(technology));
                DataServiceQuery<Content> result = context.CreateQuery<Content>(urlWithFilter).Expand("ContentType, LatestVersion/Dependencies").
                AddQueryOption("$orderby", "LatestVersion/PublishedDate desc");

                string filter = BuildSearchTextFilter(searchText);
                if (!string.IsNullOrEmpty(filter))
                {
                    result = result.AddQueryOption("$filter", filter);
                }
                return result.Skip(skip).Take(top).ToList();
            }
            catch (DataServiceQueryException e1)
            {
                if (e1.Response != null && e1.Response.StatusCode == 404) { throw new MarketplaceItemNotFoundException(); }
                else { throw; }
            }

        }

        /// <summary>
        /// Returns a list of content for given content type.
        /// </summary>
        /// <param name="contentType">The content type identifier.</param>
        /// <param name="top">The number of items to return.</param>
        /// <param name="skip">The number of items to skip.</param>
        /// <param name="searchText">The search string.</param>
        /// <returns>The content items filtered by content type.</returns>
        public IEnumerable<Content> GetContentByContentType(string contentType, int top, int skip, string searchText)
        {
            try
            {
                // The caller passes the plural name from GetContentTypes, and its last character
                // is dropped to get the server key. An empty string makes Substring throw
                // ArgumentOutOfRangeException.
                string urlWithFilter = string.Format("ContentTypes('{0}')/Contents", EscapeLiteral(contentType.Substring(0, contentType.Length - 1)));
                DataServiceQuery<Content> result = context.CreateQuery<Content>(urlWithFilter).Expand("ContentType, LatestVersion/Dependencies").
                AddQueryOption("$orderby", "LatestVersion/PublishedDate desc");

                string filter = BuildSearchTextFilter(searchText);
                if (!string.IsNullOrEmpty(filter))
                {
                    result = result.AddQueryOption("$filter", filter);
                }
                return result.Skip(skip).Take(top).ToList();
            }
            catch (DataServiceQueryException e1)
            {
                if (e1.Response != null && e1.Response.StatusCode == 404) { throw new MarketplaceItemNotFoundException(); }
                else { throw; }
            }
        }

        /// <summary>
        /// Returns a list of content filter by recency.
        /// </summary>
        /// <param name="onOrAfterDateTime">The content is after date time.</param>
        /// <param name="top">The number of items to return.</param>
        /// <param name="skip">The number of items to skip.</param>
        /// <param name="searchText">The search string.</param>
        /// <returns>The content items filtered by recency.</returns>
        public IEnumerable<Content> GetContentByRecency(DateTime onOrAfterDateTime, int top, int skip, string searchText)
        {
            try
            {
                // The cutoff is sent as seconds since 1970-01-01. DateTime.Kind is ignored, so a
                // local and a UTC time give the same number; for example 1970-01-02 00:00 becomes
                // 86400.
                double onOrAfterDateTimeSeconds = (onOrAfterDateTime - new DateTime(1970, 1, 1)).TotalSeconds;
                DataServiceQuery<Content> result = context.CreateQuery<Content>("Contents").Expand("ContentType, LatestVersion/Dependencies").
                    AddQueryOption("$orderby", "LatestVersion/PublishedDate desc");

                string filter = string.Empty;
                string searchFilter = BuildSearchTextFilter(searchText);
                if (!string.IsNullOrEmpty(searchFilter))
                {
                    // The search terms are parenthesised because they are joined with "or";
                    // without the brackets "and" would bind only to the last term.
                    filter += "(" + searchFilter + ") and ";
                }
                // The invariant culture keeps a dot as the decimal mark in fractional seconds,
                // whatever the machine's locale.
                filter += string.Format(CultureInfo.InvariantCulture, "LatestVersion/PublishedDate ge {0}", onOrAfterDateTimeSeconds);
                result = result.AddQueryOption("$filter", filter);
                return result.Skip(skip).Take(top).ToList();
            }
            catch (DataServiceQueryException e1)
            {
                if (e1.Response != null && e1.Response.StatusCode == 404) { throw new MarketplaceItemNotFoundException(); }
                else { throw; }
            }
        }


        /// <summary>
        /// Returns a content group with all its content by its id.
        /// </summary>
        /// <param name="contentGroupId">The content item id.</param>
        /// <returns>The content item.</returns>
        public ContentGroup GetContentGroup(string contentGroupId)
        {
            try
            {
                // The expand reaches through Contents, so each item in the group arrives with its
                // type and latest-version dependencies. The result is null when no group has this
                // id.
                return
                    context.CreateQuery<ContentGroup>("ContentGroups").Expand(
                        "Contents/ContentType, Contents/LatestVersion/Dependencies").Where(
                        cg => cg.Id.Equals(contentGroupId)).SingleOrDefault();
            }
            catch (DataServiceQueryException e1)
            {
                if (e1.Response != null && e1.Response.StatusCode == 404) { throw new MarketplaceItemNotFoundException(); }
                else { throw; }
            }
        }

        /// <summary>
        /// Returns the latest content version.
        /// </summary>
        /// <param name="contentId">The content identifier.</param>
        /// <returns>A content version.</returns>
        public ContentVersion GetLatestContentVersion(string contentId)
        {
            // This sorts newest first and keeps one row, so at most one version comes back. The
            // result is null when the content has no versions, and no 404 translation is done
            // here.
            return
                context.ContentVersions.Where(v => v.Content.Id.Equals(contentId)).OrderByDescending(
                    v => v.PublishedDate).Take(1).SingleOrDefault();
        }

        /// <summary>
        /// Splits the search text on spaces and joins one name-contains test per word with "or".
        /// For example, "foo bar" gives "indexof(Name, 'foo') ne -1 or indexof(Name, 'bar') ne -1".
        /// Null, empty or all-space input returns null, meaning no filter.
        /// </summary>
        private static string BuildSearchTextFilter(string searchText)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                var nameSearchTerms = searchText.Split(nameSearchDelimiters, StringSplitOptions.RemoveEmptyEntries);
                if (nameSearchTerms.Length > 0)
                {
                    var filterBuilder = new StringBuilder();
                    bool first = true;

                    foreach (var nameTerm in nameSearchTerms)
                    {
                        if (!first)
                        {
                            filterBuilder.Append(" or ");
                        }

                        filterBuilder.AppendFormat("indexof(Name, '{0}') ne -1", EscapeLiteral(nameTerm));
                        first = false;
                    }

                    return filterBuilder.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Doubles single quotes, as OData string literals require, and passes null through
        /// unchanged.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}

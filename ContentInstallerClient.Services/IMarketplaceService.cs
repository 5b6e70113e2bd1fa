/*
 * Declares what the client asks of the marketplace: technology and content type names, content by
 * one id or a list of ids, and pages of content chosen by top and skip with search text, either
 * overall or under a technology, content type or publish date. It also covers content groups and a
 * content's latest version. MarketplaceContentItemDataUpdater uses the single-id GetContent.
 */
using System;
using System.Collections.Generic;
using ContentInstallerClient.Services.Marketplace.V1;

namespace ContentInstallerClient.Services
{
    public interface IMarketplaceService
    {
        IEnumerable<string> GetTechnologyNames();
        IEnumerable<string> GetContentTypes();
        IDictionary<KeyValuePair<string, string>, bool> GetContentTypesVisualization();
        IDictionary<KeyValuePair<string, string>, bool> GetTechnologiesVisualization();
        Content GetContent(string contentId);
        IEnumerable<Content> GetContent(IEnumerable<string> ids);
        IEnumerable<Content> GetContent(int top, int skip, string searchText);
        IEnumerable<Content> GetContentByTechnology(string technology, int top, int skip, string searchText);
        IEnumerable<Content> GetContentByContentType(string contentType, int top, int skip, string searchText);
        IEnumerable<Content> GetContentByRecency(DateTime onOrAfterDateTime, int top, int skip, string searchText);
        ContentGroup GetContentGroup(string contentGroupId);
        ContentVersion GetLatestContentVersion(string contentId);
    }
}

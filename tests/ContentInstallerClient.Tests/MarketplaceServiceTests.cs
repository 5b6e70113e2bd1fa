/*
 * Checks MarketplaceService against the fixture's local server, whose marketplace data fixes every
 * expected list below. One service aims at the marketplace/ path, and each test asserts exact
 * sequences, so order counts as much as contents. The listing calls take a page size, a page index
 * and an optional search string, as the paging cases show. Unknown ids or names throw
 * MarketplaceItemNotFoundException rather than returning null or an empty result.
 */
namespace ContentInstallerClient.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ContentInstallerClient.Services;
    using Xunit;

    /// <summary>
    /// The StandInServer collection gives this class the one shared StandInServerFixture, and xUnit
    /// does not run classes of one collection in parallel, so the tests never race on the server.
    /// </summary>
    [Collection("StandInServer")]
    public class MarketplaceServiceTests
    {
        private readonly MarketplaceService service;

        public MarketplaceServiceTests(StandInServerFixture fixture)
        {
            this.service = new MarketplaceService(fixture.Url("marketplace/"));
        }

        [Fact]
        public void GetTechnologyNames_ListsEveryTechnology()
        {
            Assert.Equal(new[] { "ASP.NET", "Silverlight", "WCF", "Node's" }, this.service.GetTechnologyNames());
        }

        [Fact]
        public void GetContentTypes_HidesSampleAndWhitepaperAndAddsPluralS()
        {
            // Three entries only: the sample and whitepaper types are left out, though their items
            // appear in later tests, and each name shown gets a trailing s.
            Assert.Equal(new[] { "Templates", "Demos", "Modules" }, this.service.GetContentTypes());
        }

        [Fact]
        public void Visualizations_TellWhichHaveContentWithDescriptionOrGeneratedSentence()
        {
            // Keys pair a name with its description, and the value tells whether any content has
            // that type or technology. An entry without a description gets a sentence built from
            // its name, as Demos and Silverlight show.
            Assert.Equal(
                new Dictionary<KeyValuePair<string, string>, bool>
                {
                    { new KeyValuePair<string, string>("Templates", "Starter sites to build on."), true },
                    { new KeyValuePair<string, string>("Demos", "There is not description for Demos Content Type"), true },
                    { new KeyValuePair<string, string>("Modules", "Reusable parts."), false },
                },
                this.service.GetContentTypesVisualization());
            Assert.Equal(
                new Dictionary<KeyValuePair<string, string>, bool>
                {
                    { new KeyValuePair<string, string>("ASP.NET", "Web applications."), true },
                    { new KeyValuePair<string, string>("Silverlight", "There is not description for Silverlight Technology"), true },
                    { new KeyValuePair<string, string>("WCF", "Services."), false },
                    { new KeyValuePair<string, string>("Node's", "Server-side JavaScript."), true },
                },
                this.service.GetTechnologiesVisualization());
        }

        [Fact]
        public void GetContent_ById_ComesWithTypeLatestVersionAndDependencies()
        {
            var content = this.service.GetContent("TEMPLATE_Blog");

            Assert.Equal("Blog Starter Kit", content.Name);
            Assert.Equal("Template", content.ContentType.Name);
            Assert.Equal("V_Blog_2", content.LatestVersion.Id);
            Assert.Equal("http://localhost:8370/files/TEMPLATE_Blog.zip", content.LatestVersion.PackageLocation);
            Assert.Equal(1200, content.LatestVersion.DownloadSize);
            // Dependencies keep their order, which the index below relies on: index 1 is
            // DEP_SQLExpress.
            Assert.Equal(new[] { "DEP_IIS7", "DEP_SQLExpress" }, content.LatestVersion.Dependencies.Select(d => d.Id));
            var sqlExpress = content.LatestVersion.Dependencies[1];
            Assert.Equal("SQLExpress", sqlExpress.Value);
            Assert.True(sqlExpress.Optional && sqlExpress.EnableSkip);

            Assert.Throws<MarketplaceItemNotFoundException>(() => this.service.GetContent("TEMPLATE_Missing"));
            // The batch overload keeps the requested order and mixes content types, here a
            // template and a sample.
            Assert.Equal(new[] { "TEMPLATE_Shop", "SAMPLE_PhotoGallery" }, this.service.GetContent(new[] { "TEMPLATE_Shop", "SAMPLE_PhotoGallery" }).Select(c => c.Id));
        }

        [Fact]
        public void GetContent_PagesThroughSearch_EitherWordMatches()
        {
            // Search words are split on white space and an item matching any one word is kept; the
            // doubled space adds no extra match.
            Assert.Equal(new[] { "TEMPLATE_Shop", "SAMPLE_PhotoGallery" }, this.service.GetContent(10, 0, "Shop  Photo").Select(c => c.Id));
            // With a page size of 1, page index 1 skips the first match, TEMPLATE_Shop, and
            // returns only SAMPLE_PhotoGallery.
            Assert.Equal(new[] { "SAMPLE_PhotoGallery" }, this.service.GetContent(1, 1, "Shop Photo").Select(c => c.Id));
            Assert.Equal(new[] { "TEMPLATE_Shop", "SAMPLE_PhotoGallery" }, this.service.GetContent(2, 1, null).Select(c => c.Id));
        }

        [Fact]
        public void GetContentByTechnologyAndContentType_NewestFirst()
        {
            Assert.Equal(new[] { "TEMPLATE_Blog", "TEMPLATE_Shop", "WHITEPAPER_Caching" }, this.service.GetContentByTechnology("ASP.NET", 10, 0, null).Select(c => c.Id));
            Assert.Equal(new[] { "WHITEPAPER_Caching" }, this.service.GetContentByTechnology("ASP.NET", 10, 0, "Developer's").Select(c => c.Id));
            // Types are looked up by the plural name from GetContentTypes; page size 1, index 1
            // skips TEMPLATE_Blog and takes the second template.
            Assert.Equal(new[] { "TEMPLATE_Shop" }, this.service.GetContentByContentType("Templates", 1, 1, null).Select(c => c.Id));
            Assert.Empty(this.service.GetContentByContentType("Modules", 10, 0, null));
            // An unknown technology throws, also when its name holds an apostrophe.
            Assert.Throws<MarketplaceItemNotFoundException>(() => this.service.GetContentByTechnology("O'Missing", 10, 0, null));
        }

        [Fact]
        public void GetContentByRecency_KeepsContentPublishedOnOrAfterTheCutoff()
        {
            // The cutoff is that many seconds after the Unix epoch, as a DateTime of unspecified
            // kind.
            var cutoff = new DateTime(1970, 1, 1).AddSeconds(1750000000);

            Assert.Equal(new[] { "TEMPLATE_Blog", "TEMPLATE_Shop" }, this.service.GetContentByRecency(cutoff, 10, 0, null).Select(c => c.Id));
            // Search and cutoff combine: PhotoGallery matches a word but was left out by date
            // above, leaving only TEMPLATE_Shop.
            Assert.Equal(new[] { "TEMPLATE_Shop" }, this.service.GetContentByRecency(cutoff, 10, 0, "Shop Photo").Select(c => c.Id));
        }

        [Fact]
        public void GetContentGroupAndLatestContentVersion()
        {
            var group = this.service.GetContentGroup("GROUP_StarterSites");

            Assert.Equal(new[] { "TEMPLATE_Blog", "TEMPLATE_Shop" }, group.Contents.Select(c => c.Id));
            Assert.All(group.Contents, c => Assert.Equal("Template", c.ContentType.Name));
            Assert.Equal("V_Blog_2", this.service.GetLatestContentVersion("TEMPLATE_Blog").Id);
        }
    }
}

/*
 * Runs Session through its launch modes against the fixture's server. Each test calls Initialize
 * with command-line arguments, then Start, uses what the session exposes, and ends with Stop. The
 * last case checks that argument sets which break the mode rules throw
 * CommandLineArgumentException out of Initialize.
 */
namespace ContentInstallerClient.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using ContentInstallerClient.Model;
    using Xunit;

    /// <summary>
    /// The launches, through Session and CommandLineArgs as App and MainControl join them.
    /// </summary>
    [Collection("StandInServer")]
    public class SessionTests
    {
        private readonly StandInServerFixture fixture;

        public SessionTests(StandInServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void DependencyCheckerLaunch_ReadsTheDepFileAndChecksItsDependencies()
        {
            var session = new Session();
            // The dc mode takes the path of a .dep file after /depi:.
            session.Initialize(new[] { "/mode:dc", "/depi:" + Path.Combine(this.fixture.Server.DataFolder, "sample.dep") });
            session.Start();

            session.DependencyChecker.Execute(session.DepFileDependencies);
            session.Stop();

            Assert.Equal(ApplicationMode.DependencyChecker, session.ApplicationMode);
            Assert.Equal("Sample kit", session.DepFileTitle);
            // Four dependencies from the file, in file order; the null one is of a type the
            // checker does not look up.
            Assert.Equal(new bool?[] { true, false, false, null }, session.DepFileDependencies.Select(d => d.IsInstalled));
        }

        [Fact]
        public void SingleInstallLaunch_FillsTheItemAndInstallsToDocuments()
        {
            var session = new Session();
            session.Initialize(new[] { "/mode:si", "/content-id:TEMPLATE_Shop" });
            session.Start();

            var item = new ContentItem(session.SingleInstallContentId);
            session.ContentItemDataUpdater.Execute(item);
            session.Stop();

            Assert.Equal("Shop Template", item.Name);
            Assert.Equal(this.fixture.Url("files/TEMPLATE_Shop.zip"), item.DownloadUri);
            // A single install puts its content in the user's Personal folder.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), session.ShoppingCart.InstallLocation);
        }

        [Fact]
        public void ContentGroupLaunch_BringsTheGroupsContents()
        {
            var session = new Session();
            session.Initialize(new[] { "/mode:si", "/content-group-id:GROUP_StarterSites" });
            session.Start();

            // A group launch carries only the group id; its items come from the marketplace and
            // pass through ContentItemTranslator.
            var items = session.MarketplaceService.GetContentGroup(session.SingleInstallContentGroupId).Contents.Select(ContentItemTranslator.FromMarketplace).ToArray();
            session.Stop();

            Assert.Equal(new[] { "Blog Starter Kit", "Shop Template" }, items.Select(i => i.Name));
            Assert.Equal(new[] { "Template", "Template" }, items.Select(i => i.ContentType.Name));
            Assert.Equal(2, items[0].Dependencies.Count);
        }

        [Theory]
        [InlineData("/content-id:TEMPLATE_Shop")]
        [InlineData("/mode:dc")]
        [InlineData("/mode:si")]
        [InlineData("/mode:si", "/content-id:TEMPLATE_Shop", "/content-group-id:GROUP_StarterSites")]
        [InlineData("/mode:si", "/mode:si", "/content-id:TEMPLATE_Shop")]
        public void Initialize_RejectsCommandLinesThatBreakTheRules(params string[] args)
        {
            // The cases: a content id without a mode, dc without a .dep file, si without an id, si
            // with both an id and a group id, and a repeated mode.
            Assert.Throws<CommandLineArgumentException>(() => new Session().Initialize(args));
        }
    }
}

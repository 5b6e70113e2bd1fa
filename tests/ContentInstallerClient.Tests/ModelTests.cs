/*
 * Drives the model classes end to end against the fixture's server.
 * MarketplaceContentItemDataUpdater fills a ContentItem from the marketplace, and
 * ContentItemTranslator turns marketplace content into items. ContentItemInstaller downloads
 * packages and unpacks them under the install folder, and WebPlatformInstallerDependencyChecker
 * marks dependencies against a product list. The installer reports through Completed, so the
 * Install helper subscribes before Execute and blocks on a ManualResetEvent until the result
 * arrives. Every test gets its own temporary install folder, created by the constructor and
 * removed with its contents in Dispose.
 */
namespace ContentInstallerClient.Tests
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Windows.Threading;
    using ContentInstallerClient.Model;
    using ContentInstallerClient.Services;
    using Ionic.Zip;
    using Xunit;

    [Collection("StandInServer")]
    public class ModelTests : IDisposable
    {
        private readonly StandInServerFixture fixture;
        private readonly MarketplaceService service;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh random folder under
        /// the temp path.
        /// </summary>
        private readonly string installLocation = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ModelTests(StandInServerFixture fixture)
        {
            this.fixture = fixture;
            this.service = new MarketplaceService(fixture.Url("marketplace/"));
            Directory.CreateDirectory(this.installLocation);
        }

        public void Dispose()
        {
            Directory.Delete(this.installLocation, true);
        }

        [Fact]
        public void MarketplaceContentItemDataUpdater_FillsTheItemFromTheMarketplace()
        {
            // Execute runs to its end before returning: the events and the filled fields are
            // checked right after it, with no waiting.
            var updater = new MarketplaceContentItemDataUpdater(this.service);
            var events = new List<string>();
            updater.ItemCompleted += (s, e) => events.Add("item " + e.Item.Id);
            updater.Completed += (s, e) => events.Add("completed");
            var item = new ContentItem("TEMPLATE_Blog");

            updater.Execute(item);

            Assert.Equal(new[] { "item TEMPLATE_Blog", "completed" }, events);
            Assert.Equal("Blog Starter Kit", item.Name);
            Assert.Equal("A blog to start from, with themes.", item.Description);
            Assert.Equal("Template", item.ContentType.Name);
            Assert.Equal(this.fixture.Url("files/TEMPLATE_Blog.zip"), item.DownloadUri);
            Assert.Equal(1200, item.DownloadSizeBytes);
            Assert.Equal(3400, item.InstallationSizeBytes);
            // Each marketplace dependency becomes a WebPI entry keyed by its value, and only
            // SQLExpress carries the optional flag.
            Assert.Equal(new[] { "WebPI IIS7 False", "WebPI SQLExpress True" }, item.Dependencies.Select(d => d.InstallerType + " " + d.InstallerProductId + " " + d.IsOptional));
            // A missing id throws out of Execute itself instead of reaching Completed.
            Assert.Throws<MarketplaceItemNotFoundException>(() => updater.Execute(new ContentItem("TEMPLATE_Missing")));
        }

        [Fact]
        public void ContentItemInstaller_InstallsDownloadedPackagesUnderTheirContentType()
        {
            var blog = this.FromMarketplace("TEMPLATE_Blog");
            var shop = this.FromMarketplace("TEMPLATE_Shop");
            var progress = new List<decimal>();

            var result = this.Install(new[] { blog, shop }, progress);

            Assert.Null(result.Error);
            // Progress is reported as a percentage that reaches 100 once both packages are in.
            Assert.Equal(100, progress.Max());
            Assert.True(blog.IsInstalled && shop.IsInstalled);
            // The folder is the plural content type, then the id without its TEMPLATE_ prefix; the
            // display name Blog Starter Kit plays no part.
            Assert.Equal(Path.Combine(this.installLocation, "Templates", "Blog"), blog.InstalledLocation);
            Assert.Equal("Blog starter kit.\n", File.ReadAllText(Path.Combine(blog.InstalledLocation, "App_Data", "readme.txt")));
            Assert.True(File.Exists(Path.Combine(this.installLocation, "Templates", "Shop", "default.aspx")));
        }

        [Fact]
        public void ContentItemInstaller_Branches()
        {
            // A folder that exists already gets a numbered sibling.
            var first = this.FromMarketplace("TEMPLATE_Blog");
            var second = this.FromMarketplace("TEMPLATE_Blog");
            Assert.Null(this.Install(new[] { first }).Error);
            Assert.Null(this.Install(new[] { second }).Error);
            Assert.Equal(Path.Combine(this.installLocation, "Templates", "Blog (1)"), second.InstalledLocation);

            // The numbering follows the folder name, with its white space dropped and its
            // parentheses taken as they are.
            var spaced = Enumerable.Range(0, 3).Select(i => new ContentItem("TEMPLATE_My Blog (2)") { ContentType = new FilterItem { Name = "Template" }, DownloadUri = this.fixture.Url("files/TEMPLATE_Blog.zip") }).ToList();
            Assert.All(spaced, item => Assert.Null(this.Install(new[] { item }).Error));
            Assert.Equal(Path.Combine(this.installLocation, "Templates", "MyBlog(2) (2)"), spaced[2].InstalledLocation);

            // An item already installed is not downloaded: its package doesn't exist.
            var installed = new ContentItem("TEMPLATE_Gone") { ContentType = new FilterItem { Name = "Template" }, DownloadUri = this.fixture.Url("files/TEMPLATE_Gone.zip"), IsInstalled = true };
            var shop = this.FromMarketplace("TEMPLATE_Shop");
            Assert.Null(this.Install(new[] { installed, shop }).Error);
            Assert.True(shop.IsInstalled);
            // A skipped item keeps its null InstalledLocation.
            Assert.Null(installed.InstalledLocation);
            // With every item installed, the install completes at once.
            Assert.Null(this.Install(new[] { installed }).Error);

            // A package with an entry outside its folder writes nothing.
            string evilPackage = Path.Combine(this.fixture.Server.DataFolder, "TEMPLATE_Evil.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("inside.txt", "in");
                // From Templates/Evil this path climbs two levels, to the install folder itself,
                // which the last check below looks at.
                zip.AddEntry("../../outside.txt", "out");
                zip.Save(evilPackage);
            }

            var evil = new ContentItem("TEMPLATE_Evil") { ContentType = new FilterItem { Name = "Template" }, DownloadUri = this.fixture.Url("files/TEMPLATE_Evil.zip") };
            // The bad entry is reported through Completed as an InvalidDataException, not thrown
            // from Execute.
            Assert.IsType<InvalidDataException>(this.Install(new[] { evil }).Error);
            Assert.False(evil.IsInstalled);
            // Not even inside.txt is left behind: the whole package is refused, not just its bad
            // entry.
            Assert.False(Directory.Exists(Path.Combine(this.installLocation, "Templates", "Evil")));
            Assert.False(File.Exists(Path.Combine(this.installLocation, "outside.txt")));

            // A missing install location throws.
            var installer = new ContentItemInstaller { InstallLocation = Path.Combine(this.installLocation, "missing") };
            // Unlike download and package failures, a missing install folder throws out of Execute
            // at once.
            Assert.Throws<InvalidOperationException>(() => installer.Execute(this.FromMarketplace("TEMPLATE_Shop")));
        }

        [Fact]
        public void ContentItemInstaller_ReportsAFailedDownloadOnceWhileItsDispatcherRuns()
        {
            // The timeout timer ticks only on a running dispatcher: after an error it must not
            // report a timeout as well.
            var errors = new List<Exception>();
            var missing = new ContentItem("TEMPLATE_Missing") { ContentType = new FilterItem { Name = "Template" }, DownloadUri = this.fixture.Url("files/TEMPLATE_Missing.zip") };
            // The installer runs on a thread of its own, so the Dispatcher created there serves
            // only that thread; Join waits out the whole frame before the list is read.
            var thread = new Thread(() =>
            {
                var installer = new ContentItemInstaller { InstallLocation = this.installLocation };
                installer.Completed += (s, e) => errors.Add(e.Error);
                installer.Execute(missing);
                var frame = new DispatcherFrame();
                // The frame is pumped for 22 seconds, so a timeout firing in that window after the
                // error would add a second entry.
                var end = new DispatcherTimer { Interval = TimeSpan.FromSeconds(22) };
                end.Tick += (s, e) => frame.Continue = false;
                end.Start();
                Dispatcher.PushFrame(frame);
            });
            thread.Start();
            thread.Join();

            Assert.IsType<WebException>(Assert.Single(errors));
        }

        [Fact]
        public void WebPlatformInstallerDependencyChecker_ChecksWebPIDependenciesInTheProductList()
        {
            var installer = new WebPlatformInstaller(this.fixture.Url("files/webproductlist.xml"));
            installer.Initialize();
            var checker = new WebPlatformInstallerDependencyChecker(installer);
            var iis = new Dependency("DEP_IIS7") { InstallerType = "WebPI", Hint = "IIS7" };
            var sqlExpress = new Dependency("DEP_SQLExpress") { InstallerType = "WebPI", Hint = "SQLExpress" };
            var reader = new Dependency("DEP_Reader") { InstallerType = "Manual", Hint = "PdfReader" };

            // WebPI dependencies are looked up by Hint in the product list; the Manual one is left
            // unchecked, with IsInstalled still null.
            checker.Execute(new[] { iis, sqlExpress, reader });

            Assert.True(iis.IsInstalled);
            Assert.False(sqlExpress.IsInstalled);
            Assert.Null(reader.IsInstalled);
            // A WebPI hint missing from the product list throws instead of giving false.
            Assert.ThrowsAny<Exception>(() => checker.Execute(new Dependency("DEP_Unknown") { InstallerType = "WebPI", Hint = "Unknown" }));
        }

        private ContentItem FromMarketplace(string id)
        {
            return ContentItemTranslator.FromMarketplace(this.service.GetContent(id));
        }

        private AsyncCompletedEventArgs Install(IEnumerable<ContentItem> items, List<decimal> progress = null)
        {
            AsyncCompletedEventArgs result = null;
            // Completed may be raised on another thread, hence the wait handle; a missing report
            // fails the test after 30 seconds instead of hanging it.
            using (var completed = new ManualResetEvent(false))
            using (var installer = new ContentItemInstaller { InstallLocation = this.installLocation })
            {
                // Progress is optional: with no list, reports are dropped.
                installer.ProgressChanged += (s, e) => progress?.Add(e.Progress);
                installer.Completed += (s, e) =>
                {
                    result = e;
                    completed.Set();
                };
                installer.Execute(items);
                Assert.True(completed.WaitOne(TimeSpan.FromSeconds(30)), "The install did not complete.");
            }

            return result;
        }
    }
}

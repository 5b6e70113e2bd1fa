namespace ContentInstallerClient.Tests
{
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using ContentInstallerClient.Model;
    using Xunit;

    [Collection("StandInServer")]
    public class DependencyTests
    {
        private readonly StandInServerFixture fixture;
        private readonly WebPlatformInstaller installer;

        public DependencyTests(StandInServerFixture fixture)
        {
            this.fixture = fixture;
            // xUnit creates a new instance for each test, so every test gets a freshly initialized
            // installer and no state carries over from the one before.
            this.installer = new WebPlatformInstaller(fixture.Url("files/webproductlist.xml"));
            this.installer.Initialize();
        }

        [Fact]
        public void WebPlatformInstallerDependencyInstaller_InstallsWhatTheCheckFindsMissing()
        {
            // Here sample.dep is read through the server's URL, while
            // DepFile_ReadsTitleAndDependencies reads the same file by its local path in the data
            // folder.
            var dependencies = new DepFile(this.fixture.Url("files/sample.dep").ToString()).GetAllDependencies().ToList();
            var checker = new WebPlatformInstallerDependencyChecker(this.installer);
            checker.Execute(dependencies);
            var missing = dependencies.Where(d => d.IsInstalled == false).ToList();
            // The check leaves exactly two dependencies with IsInstalled false, and the assertion
            // also fixes their order.
            Assert.Equal(new[] { "SQLExpress", "URLRewrite" }, missing.Select(d => d.InstallerProductId));

            // Progress is keyed by the dependency object itself, and each event adds a space and
            // its value, so " 0 100" means exactly two events per item: 0 first, then 100.
            var progress = missing.ToDictionary(d => d, d => "");
            var dependencyInstaller = new WebPlatformInstallerDependencyInstaller(this.installer);
            dependencyInstaller.ItemProgressChanged += (s, e) => progress[e.Item] += " " + e.Progress;
            dependencyInstaller.Execute(missing);
            Assert.All(progress.Values, p => Assert.Equal(" 0 100", p));

            // IsInstalled is set back to null so that the second check decides it again. Of the
            // four dependencies in sample.dep order, the last is DEP_Reader, whose installer type
            // is Manual, and it stays null.
            dependencies.ForEach(d => d.IsInstalled = null);
            new WebPlatformInstallerDependencyChecker(this.installer).Execute(dependencies);
            Assert.Equal(new bool?[] { true, true, true, null }, dependencies.Select(d => d.IsInstalled));
        }

        [Fact]
        public void WebPlatformInstallerDependencyInstaller_RefusesWhileTheProgramRuns()
        {
            // A copy of /bin/sleep named WebPlatformInstaller runs for 30 seconds, so a process
            // with that name exists while Execute is called. The test needs a Unix /bin/sleep.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string program = Path.Combine(folder, "WebPlatformInstaller");
            File.Copy("/bin/sleep", program);
            using (var running = Process.Start(program, "30"))
            {
                try
                {
                    Assert.Throws<WebPlatformInstallerRunningException>(() => new WebPlatformInstallerDependencyInstaller(this.installer).Execute(new Dependency("DEP_URLRewrite") { InstallerType = "WebPI", Hint = "URLRewrite" }));
                }
                finally
                {
                    running.Kill();
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void WebPlatformInstallerDependencyDataUpdater_FillsFromTheProductList()
        {
            var dependency = new Dependency("DEP_IIS7") { InstallerType = "WebPI", Hint = "IIS7" };

            new WebPlatformInstallerDependencyDataUpdater(this.installer).Execute(dependency);

            Assert.Equal("IIS 7 Recommended Configuration", dependency.Name);
            Assert.Equal("The web server, with the features that most sites need.", dependency.Description);
            Assert.Equal("http://localhost:8370/files/help/iis7.html", dependency.HelpLink);
        }

        [Fact]
        public void DepFile_ReadsTitleAndDependencies()
        {
            var depFile = new DepFile(Path.Combine(this.fixture.Server.DataFolder, "sample.dep"));
            // The last dependency in the file is the manual PDF reader, whose fields are compared
            // below.
            var reader = depFile.GetAllDependencies().Last();

            Assert.Equal("Sample kit", depFile.GetTitle());
            Assert.Equal(new[] { "DEP_IIS7", "DEP_SQLExpress", "DEP_URLRewrite", "DEP_Reader" }, depFile.GetAllDependencies().Select(d => d.Id));
            Assert.Equal(
                new object[] { "PDF reader", "Manual", "PdfReader", "Reads the papers.", "http://localhost:8370/files/help/reader.html", true, false },
                new object[] { reader.Name, reader.InstallerType, reader.InstallerProductId, reader.Description, reader.HelpLink, reader.IsOptional, reader.EnableSkip });
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using ContentInstallerClient.Model;
using ContentInstallerClient.Services;
using ContentInstallerClient.Properties;

namespace ContentInstallerClient
{
    /// <summary>
    /// Holds the process-wide state for one run: the launch mode, the shopping cart and the
    /// services that Start creates. Controls reach it through Current.
    /// </summary>
    public class Session
    {
        #region Fields (2) 

        private string dependencyFileLocation;
        private ConcurrentEventLog log;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Static constructor.
        /// </summary>
        static Session()
        {
            // The static constructor creates the instance, so Current is never null when a control
            // first reads it. The service properties stay null until Start runs.
            Current = new Session();
        }

        /// <summary>
        /// Initializes a new instance of the Session class.
        /// </summary>
        public Session()
        {
            this.ShoppingCart = new ShoppingCart();
        }

        #endregion Constructors 

        #region Properties (14) 

        /// <summary>
        /// Gets the current session.
        /// </summary>
        public static Session Current { get; private set; }

        /// <summary>
        /// Gets the current application mode.
        /// </summary>
        public ApplicationMode ApplicationMode { get; private set; }

        /// <summary>
        /// Gets the current shopping cart.
        /// </summary>
        public ShoppingCart ShoppingCart { get;  private set; }

        /// <summary>
        /// Gets the content id to install in single mode.
        /// </summary>
        public string SingleInstallContentId { get; private set; }

        /// <summary>
        /// Gets the content group id to install in single mode.
        /// </summary>
        public string SingleInstallContentGroupId { get; private set; }

        /// <summary>
        /// Gets the marketplace service.
        /// </summary>
        public IMarketplaceService MarketplaceService { get; private set; }

        /// <summary>
        /// Gets an instance of a class that can retrieve content item data.
        /// </summary>
        public IProcessItemsCommand<ContentItem> ContentItemDataUpdater { get; private set; }

        /// <summary>
        /// Gets an instance of a class that can install content item data.
        /// </summary>
        public ContentItemInstaller ContentItemInstaller { get; private set; }

        /// <summary>
        /// Gets the title of dependency checker mode DEP file.
        /// </summary>
        public string DepFileTitle { get; private set; }

        /// <summary>
        /// Gets the dependency list from the dependency checker mode DEP file.
        /// </summary>
        public IEnumerable<Dependency> DepFileDependencies { get; private set; }

        /// <summary>
        /// Gets an instance of a class that can check dependencies.
        /// </summary>
        public IProcessItemsCommand<Dependency> DependencyChecker { get; private set; }

        /// <summary>
        /// Gets an instance of a class that can install dependencies.
        /// </summary>
        public IProcessItemsCommand<Dependency> DependencyInstaller { get; private set; }

        /// <summary>
        /// Gets an instance of a class that can retrieve dependency data.
        /// </summary>
        public IProcessItemsCommand<Dependency> DependencyDataUpdater { get; private set; }

        /// <summary>
        /// Gets the event log.
        /// </summary>
        public IEventLog Log
        {
            get
            {
                return this.log;
            }
        }

        #endregion Properties 

        #region Methods (6) 

        /// <summary>
        /// Initializes the session based on the specified 
        /// command line arguments.
        /// </summary>
        public void Initialize(IEnumerable<string> commandLineArgs)
        {
            // With null arguments nothing is parsed, ApplicationMode keeps its default and the
            // '/mode' check below is skipped, so no exception is thrown.
            if (commandLineArgs != null)
            {
                var options = new CommandLineArgs(commandLineArgs);

                // Application mode.
                this.ApplicationMode = options.ApplicationMode;

                this.dependencyFileLocation = options.DependencyFileLocation;
                this.SingleInstallContentId = options.SingleInstallContentId;
                this.SingleInstallContentGroupId = options.SingleInstallContentGroupId;

                // CommandLineArgs already checks the arguments each mode requires. A missing mode
                // can only be caught here.
                if (options.ApplicationMode == ApplicationMode.None)
                {
                    throw new CommandLineArgumentException("The '/mode' command line argument was not specified.");
                }
            }
        }
        /// <summary>
        /// Starts the session.
        /// </summary>
        public void Start()
        {
            // The log starts first, so if a later step throws, Stop still has a log to process.
            this.StartLog();
            this.StartMarketplace();
            this.StartWebPlatformInstaller();

            // The dependency file is read only when a location was given. Otherwise
            // DepFileDependencies and DepFileTitle stay null.
            if (!string.IsNullOrEmpty(this.dependencyFileLocation))
            {
                var depFile = new DepFile(this.dependencyFileLocation);
                // ToList enumerates the dependencies now, so any failure reading them comes out of
                // Start rather than from later consumers.
                this.DepFileDependencies = depFile.GetAllDependencies().ToList();
                this.DepFileTitle = depFile.GetTitle();
            }

            // The default install location is the user's Documents folder. This overwrites any
            // location set on the cart before Start.
            var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            this.ShoppingCart.InstallLocation = folder;
        }

        /// <summary>
        /// Stops the session.
        /// </summary>
        public void Stop()
        {
            // Safe to call before Start or after a failed StartLog, because the log is then still
            // null.
            if (this.log != null)
            {
                this.log.ProcessAndStop();
            }
        }

        /// <summary>
        /// Starts the log for the session.
        /// </summary>
        private void StartLog()
        {
            // The Uri constructor throws if the setting is not a valid absolute URI, which aborts
            // Start before any service exists.
            var telemetryServiceUrl = new Uri(Settings.Default.TelemetryServiceUrl);
            var telemetryService = new TelemetryService(telemetryServiceUrl);

            var telemetryEventLog = new TelemetryEventLog(telemetryService, "ContentInstaller");

            this.log = new ConcurrentEventLog(telemetryEventLog);
            this.log.Start();
        }

        /// <summary>
        /// Starts the Web Platform Installer for the session.
        /// </summary>
        private void StartWebPlatformInstaller()
        {
            var serviceUrl = new Uri(Settings.Default.WebPlatformInstallerProductListUrl);
            var webPlatformInstaller = new WebPlatformInstaller(serviceUrl);
            // One initialized instance is shared by the checker, installer and data updater built
            // below.
            webPlatformInstaller.Initialize();

            this.DependencyChecker = new WebPlatformInstallerDependencyChecker(webPlatformInstaller);
            this.DependencyInstaller = new WebPlatformInstallerDependencyInstaller(webPlatformInstaller);
            this.DependencyDataUpdater = new WebPlatformInstallerDependencyDataUpdater(webPlatformInstaller);
        }

        /// <summary>
        /// Starts the Marketplace for the session.
        /// </summary>
        private void StartMarketplace()
        {
            var serviceUrl = new Uri(Settings.Default.MarketplaceServiceUrl);
            var marketplaceService = new MarketplaceService(serviceUrl);

            this.MarketplaceService = marketplaceService;
            this.ContentItemDataUpdater = new MarketplaceContentItemDataUpdater(marketplaceService);
            this.ContentItemInstaller = new ContentItemInstaller();
        }

        #endregion Methods 
    }
}

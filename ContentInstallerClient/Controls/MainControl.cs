/*
 * Hosts the application's current screen. On Loaded, and only outside the designer, it queues
 * StartApplication on the dispatcher. That method starts the Session, chooses the first ViewName
 * from the session's ApplicationMode and builds the matching child control into View. After that,
 * the GoToNextStep command moves viewName one step along the single-install sequence and rebuilds
 * View, and every step's control is given the same Session.Current.ShoppingCart. The
 * ApplicationStates visual group moves from Loading to Ready only after start-up succeeds. A
 * start-up failure shows a message box and closes the host window, and closing the window stops
 * the session.
 */
namespace ContentInstallerClient.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ContentInstallerClient.Model;
    using ContentInstallerClient.Windows;

    [TemplateVisualState(GroupName = "ApplicationStates", Name = "Loading")]
    [TemplateVisualState(GroupName = "ApplicationStates", Name = "Ready")]
    public class MainControl : Control
    {
        /// <summary>
        /// Stays false until StartApplication has built the first view; UpdateVisualState reads it
        /// to choose between Loading and Ready.
        /// </summary>
        private bool isApplicationReady = false;
        /// <summary>
        /// Until StartApplication assigns it, this holds the enum's zero value,
        /// DependencyCheckerMode_InstallDependencies.
        /// </summary>
        private ViewName viewName;
        private ContentItem singleInstallContentItem;
        /// <summary>
        /// Becomes the shop view's ContentItemsSource. In the single-item case it is a one-element
        /// array around singleInstallContentItem.
        /// </summary>
        private ContentItem[] singleInstallContentItems;
        /// <summary>
        /// Holds the control that UpdateView builds for the current step. Each step replaces it
        /// with a new instance rather than reusing the previous one.
        /// </summary>
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", 
            typeof(Control), 
            typeof(MainControl), 
            new FrameworkPropertyMetadata(null));

        static MainControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MainControl), new FrameworkPropertyMetadata(typeof(MainControl)));
            // Class command bindings make every MainControl instance handle these commands without
            // per-instance bindings. The lambdas cast the sender back to MainControl to reach the
            // private handlers.
            ShowAbout = new RoutedCommand("ShowAbout", typeof(MainControl));
            CommandManager.RegisterClassCommandBinding(typeof(MainControl), new CommandBinding(ShowAbout, (s, e) => ((MainControl)s).ShowAbout_Executed(s, e), (s, ce) => ((MainControl)s).ShowAbout_CanExecute(s, ce)));

            GoToNextStep = new RoutedCommand("GoToNextStep", typeof(MainControl));
            CommandManager.RegisterClassCommandBinding(typeof(MainControl), new CommandBinding(GoToNextStep, (s, e) => ((MainControl)s).GoToNextStep_Executed(s, e), (s, ce) => ((MainControl)s).GoToNextStep_CanExecute(s, ce)));            
        }

        public MainControl()
        {
            this.Loaded += new RoutedEventHandler(MainControl_Loaded);
        }

        public Control View 
        {
            get
            {
                return (Control)GetValue(ViewProperty);
            }
            set
            {
                SetValue(ViewProperty, value);
            }
        }

        public static RoutedCommand ShowAbout { get; private set; }

        public static RoutedCommand GoToNextStep { get; private set; }

        private void ShowAbout_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled, so anything bound to ShowAbout stays clickable even during Loading.
            e.CanExecute = true;
        }

        private void ShowAbout_Executed(object sender, ExecutedRoutedEventArgs e)
        {            
            // The dialog's owner is the window that hosts this control, so the dialog opens
            // modally over that window.
            AboutWindow aboutWindow = new AboutWindow();
            aboutWindow.Owner = Window.GetWindow(this);
            aboutWindow.ShowDialog();
        }

        private void GoToNextStep_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always true, so the command stays enabled even on the last step, where executing it
            // changes nothing.
            e.CanExecute = true;
        }

        /// <summary>
        /// Each case advances exactly one step and rebuilds the view; for example, from
        /// InstallOptions it goes to InstallDependencies and shows a new
        /// InstallDependenciesControl. InstallSummary and the dependency-checker view have no case,
        /// so the command does nothing there.
        /// </summary>
        private void GoToNextStep_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            switch (this.viewName)
            {
                case ViewName.SingleInstallMode_SingleInstallShop:
                    {
                        this.viewName = ViewName.SingleInstallMode_InstallOverview;                       
                        this.UpdateView();
                        break;
                    }
                case ViewName.SingleInstallMode_InstallOverview:
                    {
                        this.viewName = ViewName.SingleInstallMode_InstallOptions;
                        this.UpdateView();
                        break;
                    }
                case ViewName.SingleInstallMode_InstallOptions:
                    {
                        this.viewName = ViewName.SingleInstallMode_InstallDependencies;
                        this.UpdateView();
                        break;
                    }
                case ViewName.SingleInstallMode_InstallDependencies:
                    {
                        this.viewName = ViewName.SingleInstallMode_InstallProgress;
                        this.UpdateView();
                        break;
                    }
                case ViewName.SingleInstallMode_InstallProgress:
                    {
                        this.viewName = ViewName.SingleInstallMode_InstallSummary;
                        this.UpdateView();
                        break;
                    }
            }
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs without transitions so a freshly applied template appears directly in its
            // current state, which is Loading before start-up finishes.
            UpdateVisualState(false);
        }

        private void UpdateVisualState(bool useTransitions)
        {
            string visualState = "Loading";

            if (isApplicationReady)
            {
                visualState = "Ready";
            }

            VisualStateManager.GoToState(this, visualState, useTransitions);
        }

        /// <summary>
        /// Runs once, queued from MainControl_Loaded. Both the mode decision and the first view
        /// depend on Session.Current having been started first.
        /// </summary>
        private void StartApplication()
        {
            try
            {
                // Start services
                Session.Current.Start();

                switch (Session.Current.ApplicationMode)
                {
                    case ApplicationMode.DependencyChecker:
                        {
                            this.viewName = ViewName.DependencyCheckerMode_InstallDependencies;
                            break;
                        }

                    case ApplicationMode.SingleInstall:
                        {
                            // The items, a group's contents or the one item filled in by the
                            // updater, are placed in the session cart before the shop view is
                            // built. The shop control then clears that cart and refills it from
                            // its own source.
                            if (!string.IsNullOrEmpty(Session.Current.SingleInstallContentGroupId))
                            {
                                // Group path: the group is fetched from the marketplace service,
                                // and each of its entries is converted with
                                // ContentItemTranslator.FromMarketplace into a new array.
                                this.singleInstallContentItems = Session.Current.MarketplaceService.GetContentGroup(Session.Current.SingleInstallContentGroupId).Contents.Select(ContentItemTranslator.FromMarketplace).ToArray();
                            }
                            else
                            {
                                // Single-item path: the item is created from the id alone, given a
                                // fixed DownloadUri, and then passed to the session's
                                // ContentItemDataUpdater to fill in its remaining data.
                                this.singleInstallContentItem = new ContentItem(Session.Current.SingleInstallContentId);
                                this.singleInstallContentItem.DownloadUri = new Uri("https://downloads.example/marketplace/DEMO_AdventureWorksRacingCommunityDemo.zip");
                                Session.Current.ContentItemDataUpdater.Execute(this.singleInstallContentItem);
                                this.singleInstallContentItems = new ContentItem[] { this.singleInstallContentItem };
                            }

                            foreach (ContentItem contentItem in this.singleInstallContentItems)
                            {
                                Session.Current.ShoppingCart.Add(contentItem);
                            }

                            this.viewName = ViewName.SingleInstallMode_SingleInstallShop;
                            break;
                        }

                    // Normal and None both reach the default branch and throw. The general catch
                    // below turns that exception into the ApplicationStartError message and then
                    // closes the window.
                    case ApplicationMode.Normal:
                    default:
                        {
                            throw new Exception("Normal mode not yet supported");
                        }
                }

                // Start UI
                this.UpdateView();
                // Set only after UpdateView returns, so any exception above leaves the control in
                // the Loading state.
                this.isApplicationReady = true;
                this.UpdateVisualState(true);
            }
            catch (CommandLineArgumentException ex)
            {
                string message = string.Format(ContentInstallerClient.Properties.Resources.CommandLineErrorMessageFormat, ex.Message);
                MessageBox.Show(message, ContentInstallerClient.Properties.Resources.ApplicationName, MessageBoxButton.OK);

                // Exit application
                Window mainWindow = Window.GetWindow(this);
                mainWindow.Close();
            }
            catch (Exception)
            {
                MessageBox.Show(ContentInstallerClient.Properties.Resources.ApplicationStartError, ContentInstallerClient.Properties.Resources.ApplicationName, MessageBoxButton.OK);

                // Exit application
                Window mainWindow = Window.GetWindow(this);
                mainWindow.Close();
            }
        }

        /// <summary>
        /// Builds a brand-new control for viewName on every call and assigns it to View, so no
        /// screen keeps state from an earlier visit.
        /// </summary>
        private void UpdateView()
        {
            switch (this.viewName)
            {
                case ViewName.DependencyCheckerMode_InstallDependencies:
                    {
                        InstallDependenciesControl dependenciesControl = new InstallDependenciesControl();
                        
                        // If the session has no DepFileDependencies, DependenciesSource is left
                        // unset on the new control.
                        if (Session.Current.ApplicationMode == ApplicationMode.DependencyChecker && Session.Current.DepFileDependencies != null)
                        {
                            dependenciesControl.DependenciesSource = Session.Current.DepFileDependencies;
                        }

                        this.View = dependenciesControl;                        
                        break;
                    }

                case ViewName.SingleInstallMode_SingleInstallShop:
                    {
                        SingleInstallShopControl singleInstallShopControl = new SingleInstallShopControl();
                        singleInstallShopControl.ShoppingCart = Session.Current.ShoppingCart;
                        singleInstallShopControl.ContentItemsSource = this.singleInstallContentItems;

                        this.View = singleInstallShopControl;
                        break;
                    }

                case ViewName.SingleInstallMode_InstallOverview:
                    {
                        InstallOverviewControl installOverviewControl = new InstallOverviewControl();
                        installOverviewControl.ShoppingCart = Session.Current.ShoppingCart;
                        this.View = installOverviewControl;

                        break;
                    }

                case ViewName.SingleInstallMode_InstallOptions:
                    {
                        InstallOptionsControl installOptionsControl = new InstallOptionsControl();
                        installOptionsControl.ShoppingCart = Session.Current.ShoppingCart;
                        this.View = installOptionsControl;

                        break;
                    }

                case ViewName.SingleInstallMode_InstallDependencies:
                    {
                        InstallDependenciesControl installDependenciesControl = new InstallDependenciesControl();
                        // This step reuses InstallDependenciesControl but restyles it with a keyed
                        // resource. FindResource searches up the element tree and application
                        // resources, and throws if the key is not found.
                        installDependenciesControl.Style = (Style)FindResource("InstallSingleContentItem.InstallDependencies");
                        installDependenciesControl.ShoppingCart = Session.Current.ShoppingCart;
                        this.View = installDependenciesControl;

                        break;
                    }

                case ViewName.SingleInstallMode_InstallProgress:
                    {
                        InstallProgressControl installProgressControl = new InstallProgressControl();
                        installProgressControl.ShoppingCart = Session.Current.ShoppingCart;
                        this.View = installProgressControl;

                        break;
                    }

                case ViewName.SingleInstallMode_InstallSummary:
                    {
                        InstallSummaryControl installSummaryControl = new InstallSummaryControl();
                        installSummaryControl.ShoppingCart = Session.Current.ShoppingCart;
                        this.View = installSummaryControl;

                        break;
                    }

                default:
                    {
                        // No ViewName member reaches this branch; it only handles values cast
                        // outside the enum.
                        this.View = null;
                        break;
                    }
            }
        }

        private void MainControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The design-mode check keeps the designer from starting session services or hooking
            // the window.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // BeginInvoke queues StartApplication to run after this handler returns, so the
                // template can show Loading before start-up work begins.
                Dispatcher.BeginInvoke(new Action(StartApplication), null);

                Window mainWindow = Window.GetWindow(this);
                mainWindow.Closing += new CancelEventHandler(Window_Closing);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Errors from Session.Stop are swallowed so the window still closes. Cancel is never
            // set, so closing is never blocked.
            try
            {
                if (Session.Current != null)
                {
                    Session.Current.Stop();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

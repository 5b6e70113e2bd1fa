/*
 * Backs the final summary step. It holds the bound shopping cart and registers two routed
 * commands: one opens an installed content item's location, and the other opens the cart's install
 * folder. Both commands are always enabled and check their input only when run. They do nothing
 * when the path is missing and show a message box when starting the process fails.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ContentInstallerClient.Model;

namespace ContentInstallerClient.Controls
{
    public class InstallSummaryControl : Control
    {
        #region Constructors (1) 

        /// <summary>
        /// Static constructor.
        /// </summary>
        static InstallSummaryControl()
        {
            // Apply default custom control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InstallSummaryControl),
                new FrameworkPropertyMetadata(typeof(InstallSummaryControl)));

            // Commands and class bindings are registered once in the static constructor. The
            // lambdas cast the sender back to this control, so each instance handles the commands
            // routed to it.
            ExploreContentItem = new RoutedCommand("ExploreContentItem", typeof(InstallSummaryControl));
            CommandManager.RegisterClassCommandBinding(typeof(InstallSummaryControl), new CommandBinding(ExploreContentItem,
                (s, e) => ((InstallSummaryControl)s).ExploreContentItem_Executed(s, e),
                (s, ce) => ((InstallSummaryControl)s).ExploreContentItem_CanExecute(s, ce)));

            ExploreInstallLocation = new RoutedCommand("ExploreInstallLocation", typeof(InstallSummaryControl));
            CommandManager.RegisterClassCommandBinding(typeof(InstallSummaryControl), new CommandBinding(ExploreInstallLocation,
                (s, e) => ((InstallSummaryControl)s).ExploreInstallLocation_Executed(s, e),
                (s, ce) => ((InstallSummaryControl)s).ExploreInstallLocation_CanExecute(s, ce)));
        }

        #endregion Constructors 

        #region Properties (3) 

        /// <summary>
        /// Gets the routed command to explore to a content item uri.
        /// </summary>
        public static RoutedCommand ExploreContentItem { get; private set; }

        /// <summary>
        /// Gets the routed command to explore to the install location.
        /// </summary>
        public static RoutedCommand ExploreInstallLocation { get; private set; }

        /// <summary>
        /// Gets or sets the shopping cart this control is bound to.
        /// </summary>
        [Category("Model")]
        public ShoppingCart ShoppingCart
        {
            get { return (ShoppingCart)GetValue(ShoppingCartProperty); }
            set { SetValue(ShoppingCartProperty, value); }
        }

        #endregion Properties 

        #region Fields (1) 

        public static readonly DependencyProperty ShoppingCartProperty =
           DependencyProperty.Register("ShoppingCart", typeof(ShoppingCart), typeof(InstallSummaryControl),
           new FrameworkPropertyMetadata((ShoppingCart)null));

        #endregion Fields 

        #region Methods (4) 

        private void ExploreContentItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled. The parameter is checked only in Executed, so a button with a wrong
            // or missing CommandParameter can be clicked but does nothing.
            e.CanExecute = true;
        }

        private void ExploreContentItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The target item arrives as the command parameter rather than from the cart, so
                // one command serves every item in a list. Anything that is not a ContentItem is
                // ignored.
                var contentItem = e.Parameter as ContentItem;
                if (contentItem != null && !string.IsNullOrEmpty(contentItem.InstalledLocation))
                {
                    // Opens the item's own folder, as ExploreInstallLocation opens the install
                    // folder.
                    Process.Start(new ProcessStartInfo() { FileName = contentItem.InstalledLocation });
                }
            }
            catch (Exception)
            {
                // This shows the same resource message as a failure in ExploreInstallLocation.
                MessageBox.Show(Properties.Resources.ExploreInstallLocationErrorMessage,
                    Properties.Resources.ApplicationName, MessageBoxButton.OK);
            }
        }

        private void ExploreInstallLocation_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Also always enabled, even with no cart bound. Executed repeats the null and empty
            // checks and simply returns when they fail.
            e.CanExecute = true;
        }

        private void ExploreInstallLocation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (this.ShoppingCart != null && !string.IsNullOrEmpty(this.ShoppingCart.InstallLocation))
                {
                    var startInfo = new ProcessStartInfo()
                    {
                        FileName = this.ShoppingCart.InstallLocation,
                    };
                    // A path that cannot be started makes Process.Start throw, and the catch below
                    // turns that into a message box.
                    Process.Start(startInfo);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.ExploreInstallLocationErrorMessage,
                    Properties.Resources.ApplicationName, MessageBoxButton.OK);
            }
        }

        #endregion Methods 
    }
}

/*
 * Lets the user pick the install folder for the bound shopping cart. A class-wide BrowseFolder
 * routed command opens a folder dialog seeded with the cart's current InstallLocation and writes
 * the chosen path back to the cart. The command is enabled only while a cart is bound.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ContentInstallerClient.Model;
using ContentInstallerClient.Properties;

namespace ContentInstallerClient.Controls
{
    public class InstallOptionsControl : Control
    {
        #region Constructors (1) 

        /// <summary>
        /// Static constructor.
        /// </summary>
        static InstallOptionsControl()
        {
            // Apply default custom control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InstallOptionsControl),
                new FrameworkPropertyMetadata(typeof(InstallOptionsControl)));

            // The command and its class binding are created once per type. The lambdas cast the
            // sender to this control, so the handlers run on whichever instance the command was
            // routed to.
            BrowseFolder = new RoutedCommand("BrowseFolder", typeof(InstallOptionsControl));
            CommandManager.RegisterClassCommandBinding(typeof(InstallOptionsControl), new CommandBinding(BrowseFolder,
                (s, e) => ((InstallOptionsControl)s).BrowseFolder_Executed(s, e),
                (s, ce) => ((InstallOptionsControl)s).BrowseFolder_CanExecute(s, ce)));
        }

        #endregion Constructors 

        #region Properties (2) 

        /// <summary>
        /// Gets the routed command to browse folder.
        /// </summary>
        public static RoutedCommand BrowseFolder { get; private set; }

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
            DependencyProperty.Register("ShoppingCart", typeof(ShoppingCart), typeof(InstallOptionsControl),
            new FrameworkPropertyMetadata((ShoppingCart)null));

        #endregion Fields 

        #region Methods (2) 

        private void BrowseFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Executed reads ShoppingCart without a null check of its own and relies on this
            // guard.
            e.CanExecute = this.ShoppingCart != null;
        }

        private void BrowseFolder_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var folderBrowser = new System.Windows.Forms.FolderBrowserDialog()
                {
                    Description = Properties.Resources.BrowseFolderDialogTitle,
                    ShowNewFolderButton = true,
                };
                // An empty location leaves the dialog at its own default start folder.
                if (!string.IsNullOrEmpty(this.ShoppingCart.InstallLocation))
                {
                    folderBrowser.SelectedPath = this.ShoppingCart.InstallLocation;
                }

                // Only OK writes back, so cancelling keeps the previous InstallLocation.
                if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.ShoppingCart.InstallLocation = folderBrowser.SelectedPath;
                }
            }
            catch (Exception)
            {
                // Any exception from creating or showing the dialog ends up in this message box
                // rather than propagating to the command source.
                MessageBox.Show(Properties.Resources.BrowseFolderErrorMessage,
                    Properties.Resources.ApplicationName, MessageBoxButton.OK);
            }
        }

        #endregion Methods 
    }
}

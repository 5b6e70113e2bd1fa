using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ContentInstallerClient.Model;

namespace ContentInstallerClient.Controls
{
    /// <summary>
    /// Starts installing the bound cart's items as soon as it loads and exposes the overall
    /// progress for its template.
    /// </summary>
    public class InstallProgressControl : Control
    {
        #region Fields (3) 

        private ContentItemWorker contentItemInstaller;

        #endregion Fields 

        public static readonly DependencyProperty ShoppingCartProperty =
           DependencyProperty.Register("ShoppingCart", typeof(ShoppingCart), typeof(InstallProgressControl),
           new FrameworkPropertyMetadata((ShoppingCart)null));

        /// <summary>
        /// Progress is a decimal starting at 0. Only the worker's ProgressChanged event moves it.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(decimal), typeof(InstallProgressControl),
            new FrameworkPropertyMetadata(0.0M));

        #region Constructors (2) 

        /// <summary>
        /// Static constructor.
        /// </summary>
        static InstallProgressControl()
        {
            // Apply default custom control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InstallProgressControl),
                new FrameworkPropertyMetadata(typeof(InstallProgressControl)));
        }

        /// <summary>
        /// Initializes a new instance of the InstallProgressControl class.
        /// </summary>
        public InstallProgressControl()
        {
            // Work starts on Loaded, not in the constructor, so the ShoppingCart binding has been
            // applied by then.
            Loaded += this.InstallProgressControl_Loaded;
        }

        #endregion Constructors 

        #region Properties (2) 

        /// <summary>
        /// Gets or sets the shopping cart this control is bound to.
        /// </summary>
        [Category("Model")]
        public ShoppingCart ShoppingCart
        {
            get { return (ShoppingCart)GetValue(ShoppingCartProperty); }
            set { SetValue(ShoppingCartProperty, value); }
        }

        /// <summary>
        /// Gets the progress of all current install content work.
        /// </summary>
        [Browsable(false)]
        public decimal Progress
        {
            get { return (decimal)GetValue(ProgressProperty); }
            private set { SetValue(ProgressProperty, value); }
        }

        #endregion Properties 

        #region Methods (2) 

        // Private Methods (2) 

        /// <summary>
        /// Handles the ProgressChanged event of the contentItemInstaller control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ContentInstallerClient.Model.ProgressEventArgs" /> instance containing the event data.</param>
        private void ContentItemInstaller_ProgressChanged(object sender, ProgressEventArgs e)
        {
            this.Progress = e.Progress;
        }

        /// <summary>
        /// Handles the Loaded event of the InstallProgressControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void InstallProgressControl_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer nothing is started, so design surfaces never touch Session or run an
            // install.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.contentItemInstaller =
                    new ContentItemWorker(Session.Current.ContentItemInstaller);
                // The handler is attached before ExecuteAsync, so no early progress report is
                // missed.
                this.contentItemInstaller.ProgressChanged += this.ContentItemInstaller_ProgressChanged;

                // Without a cart the worker is created but nothing runs, and Progress stays at 0.
                if (this.ShoppingCart != null)
                {
                    // The location is copied when the install starts. Later changes to the cart do
                    // not reach the running install.
                    Session.Current.ContentItemInstaller.InstallLocation = this.ShoppingCart.InstallLocation;
                    this.contentItemInstaller.ExecuteAsync(this.ShoppingCart.ContentItems);
                }
            }
        }

        #endregion Methods 
    }
}

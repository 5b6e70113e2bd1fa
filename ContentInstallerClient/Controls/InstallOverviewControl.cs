/*
 * Exposes the shopping cart as a bindable dependency property for display only. The control has no
 * logic of its own; its default style, keyed to the type in the static constructor, decides what
 * is shown from the cart.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ContentInstallerClient.Model;

namespace ContentInstallerClient.Controls
{
    public class InstallOverviewControl : Control
    {
        #region Constructors (1) 

        /// <summary>
        /// Static constructor.
        /// </summary>
        static InstallOverviewControl()
        {
            // Apply default custom control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InstallOverviewControl),
                new FrameworkPropertyMetadata(typeof(InstallOverviewControl)));
        }

        #endregion Constructors 

        #region Properties (1) 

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

        /// <summary>
        /// Defaults to null, so the style must cope with having no cart until one is assigned or
        /// bound.
        /// </summary>
        public static readonly DependencyProperty ShoppingCartProperty =
           DependencyProperty.Register("ShoppingCart", typeof(ShoppingCart), typeof(InstallOverviewControl),
           new FrameworkPropertyMetadata((ShoppingCart)null));

        #endregion Fields 
    }
}

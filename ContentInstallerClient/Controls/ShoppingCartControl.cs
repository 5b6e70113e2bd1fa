/*
 * Presents the session's shopping cart through its default style, keyed to the type in the static
 * constructor. The class adds only a bindable ShoppingCart property and no behavior.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ContentInstallerClient.Model;

namespace ContentInstallerClient.Controls
{
    public class ShoppingCartControl : Control
    {
        #region Constructors (1) 

        /// <summary>
        /// Static constructor.
        /// </summary>
        static ShoppingCartControl()
        {
            // Apply default custom control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShoppingCartControl),
                new FrameworkPropertyMetadata(typeof(ShoppingCartControl)));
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
        /// The value starts as null; a cart is present only once something sets or binds
        /// ShoppingCart on the instance.
        /// </summary>
        public static readonly DependencyProperty ShoppingCartProperty =
            DependencyProperty.Register("ShoppingCart", typeof(ShoppingCart), typeof(ShoppingCartControl),
            new FrameworkPropertyMetadata((ShoppingCart)null));

        #endregion Fields 
    }
}

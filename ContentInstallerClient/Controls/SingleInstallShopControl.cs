/*
 * Shows a set of ContentItems and keeps the given ShoppingCart filled with exactly those items.
 * Setting ContentItemsSource wraps it in a CollectionViewSource and publishes that view as
 * ContentItems. A change to either the source or the cart clears the cart and refills it from the
 * view. MainControl sets ShoppingCart first, which clears the cart and leaves it empty because
 * ContentItems is still null. It then sets ContentItemsSource, which performs the final fill.
 */
namespace ContentInstallerClient.Controls
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using ContentInstallerClient.Model;

    public class SingleInstallShopControl : Control
    {
        public static readonly DependencyProperty ContentItemsSourceProperty = DependencyProperty.Register(
            "ContentItemsSource",
            typeof(IEnumerable<ContentItem>),
            typeof(SingleInstallShopControl),
            new FrameworkPropertyMetadata(null, (d, e) => ((SingleInstallShopControl)d).OnContentItemsSourceChanged((IEnumerable<ContentItem>)e.OldValue, (IEnumerable<ContentItem>)e.NewValue)));

        /// <summary>
        /// Has only a private setter; the value is always the view of contentItemsViewSource, or
        /// null when there is no source.
        /// </summary>
        public static readonly DependencyProperty ContentItemsProperty = DependencyProperty.Register(
            "ContentItems",
            typeof(ICollectionView),
            typeof(SingleInstallShopControl),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ShoppingCartProperty = DependencyProperty.Register(
            "ShoppingCart", 
            typeof(ShoppingCart), 
            typeof(SingleInstallShopControl), 
            new FrameworkPropertyMetadata(null, (d, e) => ((SingleInstallShopControl)d).OnShoppingCartChanged((ShoppingCart)e.OldValue, (ShoppingCart)e.NewValue)));

        /// <summary>
        /// One CollectionViewSource serves for the whole life of the control; each source change
        /// swaps its Source and republishes its View.
        /// </summary>
        private CollectionViewSource contentItemsViewSource = new CollectionViewSource();

        static SingleInstallShopControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SingleInstallShopControl), new FrameworkPropertyMetadata(typeof(SingleInstallShopControl)));
        }

        public SingleInstallShopControl()
        {
            this.Loaded += new RoutedEventHandler(SingleInstallShopControl_Loaded);
        }

        [System.ComponentModel.Category("Model")]
        public IEnumerable<ContentItem> ContentItemsSource
        {
            get
            {
                return (IEnumerable<ContentItem>)GetValue(ContentItemsSourceProperty);
            }
            set
            {
                SetValue(ContentItemsSourceProperty, value);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public ICollectionView ContentItems
        {
            get
            {
                return (ICollectionView)GetValue(ContentItemsProperty);
            }
            private set
            {
                SetValue(ContentItemsProperty, value);
            }
        }

        [System.ComponentModel.Category("Model")]
        public ShoppingCart ShoppingCart
        {
            get
            {
                return (ShoppingCart)GetValue(ShoppingCartProperty);
            }
            set
            {
                SetValue(ShoppingCartProperty, value);
            }
        }

        private void OnContentItemsSourceChanged(IEnumerable<ContentItem> oldValue, IEnumerable<ContentItem> newValue)
        {
            // The view must be rebuilt before the cart is refilled, because AddAllToShoppingCart
            // reads ContentItems rather than ContentItemsSource.
            UpdateContentItems();
            AddAllToShoppingCart();
        }

        private void OnShoppingCartChanged(ShoppingCart oldValue, ShoppingCart newValue)
        {
            AddAllToShoppingCart();
        }

        /// <summary>
        /// With no cart, nothing happens. The cart is cleared first so items from an earlier source
        /// or fill are not kept. With a cart but no ContentItems, the cart ends up empty.
        /// </summary>
        private void AddAllToShoppingCart()
        {
            if (ShoppingCart != null)
            {
                ShoppingCart.Clear();

                if (ContentItems != null)
                {
                    foreach (ContentItem contentItem in ContentItems)
                    {
                        ShoppingCart.Add(contentItem);
                    }
                }
            }
        }

        private void UpdateContentItems()
        {
            // A null source also clears both the view source and ContentItems, so the next refill
            // empties the cart.
            if (ContentItemsSource != null)
            {
                contentItemsViewSource.Source = ContentItemsSource;
                ContentItems = contentItemsViewSource.View;
            }
            else
            {
                contentItemsViewSource.Source = null;
                ContentItems = null;
            }
        }

        private void SingleInstallShopControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}

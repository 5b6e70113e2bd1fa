/*
 * A template-driven WPF control that exposes one ContentItem as a dependency property so its
 * template can bind to it. The static constructor points the default style key at this type, so
 * the theme style keyed by ContentItemControl supplies its look.
 */
namespace ContentInstallerClient.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using ContentInstallerClient.Model;

    public class ContentItemControl : Control
    {
        /// <summary>
        /// The change callback casts both the old and new values to ContentItem and passes them to
        /// the instance method, so a value of another type fails at that cast.
        /// </summary>
        public static readonly DependencyProperty ContentItemProperty = DependencyProperty.Register(
            "ContentItem",
            typeof(ContentItem),
            typeof(ContentItemControl),
            new FrameworkPropertyMetadata(null, (d, e) => ((ContentItemControl)d).OnContentItemChanged((ContentItem)e.OldValue, (ContentItem)e.NewValue)));

        static ContentItemControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentItemControl), new FrameworkPropertyMetadata(typeof(ContentItemControl)));
        }

        public ContentItem ContentItem 
        {
            get
            {
                return (ContentItem)GetValue(ContentItemProperty);
            }
            set
            {
                SetValue(ContentItemProperty, value);
            }
        }

        private void OnContentItemChanged(ContentItem oldValue, ContentItem newValue)
        {
        }
    }
}

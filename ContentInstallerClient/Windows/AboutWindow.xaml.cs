/*
 * Code-behind for the About window; its constructor only loads the XAML.
 */
namespace ContentInstallerClient.Windows
{
    using System.Windows;

    public partial class AboutWindow : System.Windows.Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}

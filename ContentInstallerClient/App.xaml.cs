namespace ContentInstallerClient
{
    using System;
    using System.Windows;

    public partial class App : Application
    {
        /// <summary>
        /// Hands the command line to the session, then opens the main window; a command line
        /// error is shown and ends the program.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Session.Current.Initialize(e.Args);
                this.StartupUri = new Uri("pack://application:,,,/MainWindow.xaml");
            }
            catch (CommandLineArgumentException ex)
            {
                MessageBox.Show(string.Format(ContentInstallerClient.Properties.Resources.CommandLineErrorMessageFormat, ex.Message), ContentInstallerClient.Properties.Resources.ApplicationName, MessageBoxButton.OK);
                this.Shutdown();
            }
        }
    }
}

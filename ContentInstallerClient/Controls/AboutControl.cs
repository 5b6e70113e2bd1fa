using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ContentInstallerClient.Controls
{
    public class AboutControl : Control
    {
        #region Constructors (2) 

        /// <summary>
        /// Static constructor.
        /// </summary>
        static AboutControl()
        {
            // Apply default custom control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AboutControl),
                new FrameworkPropertyMetadata(typeof(AboutControl)));
        }

        /// <summary>
        /// Initializes a new instance of the AboutControl class.
        /// </summary>
        public AboutControl()
        {
            // The metadata is read on Loaded rather than here, so it happens once the control is
            // in a visual tree. Loaded can fire again when the control is re-added, and each time
            // the whole read runs again and overwrites the values.
            this.Loaded += this.AboutControl_Loaded;
        }

        #endregion Constructors 

        #region Properties (5) 

        /// <summary>
        /// Gets or sets the application copyright.
        /// </summary>
        /// <value>The application copyright.</value>
        public string ApplicationCopyright
        {
            get { return (string)GetValue(ApplicationCopyrightProperty); }
            set { SetValue(ApplicationCopyrightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the application description.
        /// </summary>
        /// <value>The application description.</value>
        public string ApplicationDescription
        {
            get { return (string)GetValue(ApplicationDescriptionProperty); }
            set { SetValue(ApplicationDescriptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the application company.
        /// </summary>
        /// <value>The application company.</value>
        public string ApplicationCompany
        {
            get { return (string)GetValue(ApplicationCompanyProperty); }
            set { SetValue(ApplicationCompanyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the application title.
        /// </summary>
        /// <value>The application title.</value>
        public string ApplicationTitle
        {
            get { return (string)GetValue(ApplicationTitleProperty); }
            set { SetValue(ApplicationTitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>The application version.</value>
        public string ApplicationVersion
        {
            get { return (string)GetValue(ApplicationVersionProperty); }
            set { SetValue(ApplicationVersionProperty, value); }
        }

        #endregion Properties 

        #region Fields (5) 

        /// <summary>
        /// All five properties default to null. That null stays for any attribute the entry
        /// assembly lacks, except the title, which falls back to the assembly name.
        /// </summary>
        public static readonly DependencyProperty ApplicationTitleProperty =
            DependencyProperty.Register("ApplicationTitle", typeof(string), typeof(AboutControl),
            new FrameworkPropertyMetadata((string)null));

        public static readonly DependencyProperty ApplicationDescriptionProperty =
            DependencyProperty.Register("ApplicationDescription", typeof(string), typeof(AboutControl),
            new FrameworkPropertyMetadata((string)null));

        public static readonly DependencyProperty ApplicationCompanyProperty =
            DependencyProperty.Register("ApplicationCompany", typeof(string), typeof(AboutControl),
            new FrameworkPropertyMetadata((string)null));

        public static readonly DependencyProperty ApplicationCopyrightProperty =
            DependencyProperty.Register("ApplicationCopyright", typeof(string), typeof(AboutControl),
            new FrameworkPropertyMetadata((string)null));

        public static readonly DependencyProperty ApplicationVersionProperty =
            DependencyProperty.Register("ApplicationVersion", typeof(string), typeof(AboutControl),
            new FrameworkPropertyMetadata((string)null));

        #endregion Fields 

        #region Methods (2) 

        // Private Methods (2) 

        /// <summary>
        /// Updates the application information.
        /// </summary>
        private void UpdateApplicationInformation()
        {
            try
            {
                // GetEntryAssembly can return null, for example when the process was started from
                // unmanaged code. The next call then throws, and the outer catch leaves every
                // property unchanged.
                Assembly application = Assembly.GetEntryAssembly();

                // Application properties.
                var customAttributes = application.GetCustomAttributes(true);
                foreach (var customAttribute in customAttributes)
                {
                    // This inner try isolates each attribute, so a failure on one attribute skips
                    // only that attribute and the loop goes on with the rest.
                    try
                    {
                        var titleAttribute = customAttribute as AssemblyTitleAttribute;
                        if (titleAttribute != null)
                        {
                            this.ApplicationTitle = titleAttribute.Title;
                            // Each continue moves straight to the next attribute once a type has
                            // matched, since an attribute can match only one of these casts.
                            continue;
                        }

                        var descriptionAttribute = customAttribute as AssemblyDescriptionAttribute;
                        if (descriptionAttribute != null)
                        {
                            this.ApplicationDescription = descriptionAttribute.Description;
                            continue;
                        }

                        var companyAttribute = customAttribute as AssemblyCompanyAttribute;
                        if (companyAttribute != null)
                        {
                            this.ApplicationCompany = companyAttribute.Company;
                            continue;
                        }

                        var copyrightAttribute = customAttribute as AssemblyCopyrightAttribute;
                        if (copyrightAttribute != null)
                        {
                            this.ApplicationCopyright = copyrightAttribute.Copyright;
                            continue;
                        }
                    }
                    catch (Exception)
                    { }
                }

                // Default information if not available.
                AssemblyName applicationName = application.GetName();
                if (string.IsNullOrEmpty(this.ApplicationTitle))
                {
                    this.ApplicationTitle = applicationName.Name;
                }

                // The version always comes from the assembly name rather than from an attribute,
                // so it is set even when the loop found nothing.
                this.ApplicationVersion = applicationName.Version.ToString();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Handles the Loaded event of the AboutControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void AboutControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateApplicationInformation();
        }

        #endregion Methods 
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using ContentInstallerClient.Properties;

namespace ContentInstallerClient
{
    /// <summary>
    /// Parses launch arguments after merging in application settings. A defined setting overrides
    /// the matching command line argument.
    /// </summary>
    public class CommandLineArgs
    {
        #region Constants (10) 

        /// <summary>
        /// Mode argument name.
        /// </summary>
        private const string ModeArgName = "/mode:";

        /// <summary>
        /// Dependency check mode argument name.
        /// </summary>
        private const string DependencyCheckModeArgName = "/mode:dc";

        /// <summary>
        /// Dependency file argument name.
        /// </summary>
        private const string DependencyFileArgName = "/depi:";

        /// <summary>
        /// Single install mode argument name.
        /// </summary>
        private const string SingleInstallModeArgName = "/mode:si";

        /// <summary>
        /// Content id argument name.
        /// </summary>
        private const string ContentIdArgName = "/content-id:";

        /// <summary>
        /// Content group id argument name.
        /// </summary>
        private const string ContentGroupIdArgName = "/content-group-id:";

        // Application settings.

        /// <summary>
        /// ContentId application setting name.
        /// </summary>
        private const string ContentIdSettingsName = "ContentId";

        /// <summary>
        /// ContentGroupId application setting name.
        /// </summary>
        private const string ContentGroupIdSettingsName = "ContentGroupId";

        /// <summary>
        /// Mode application setting name.
        /// </summary>
        private const string ModeSettingsName = "Mode";

        /// <summary>
        /// Dependency file location application setting name.
        /// </summary>
        private const string DependencyFileSettingsName = "Depi";

        #endregion Constants 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the CommandLineArgs class.
        /// </summary>
        public CommandLineArgs(IEnumerable<string> args)
        {
            // With null arguments the settings are not merged either, so every property stays at
            // its default.
            if (args != null)
            {
                this.Parse(args);
            }
        }

        #endregion Constructors 

        #region Properties (4) 

        /// <summary>
        /// Get the current application mode.
        /// </summary>
        public ApplicationMode ApplicationMode { get; private set; }

        /// <summary>
        /// Get the location of a dependency file.
        /// </summary>
        public string DependencyFileLocation { get; private set; }

        /// <summary>
        /// Get the content item id for single install mode.
        /// </summary>
        public string SingleInstallContentId { get; private set; }

        /// <summary>
        /// Get the content item group id for single install mode.
        /// </summary>
        public string SingleInstallContentGroupId { get; private set; }

        #endregion Properties 

        #region Methods (2) 

        // Private Methods (2) 

        /// <summary>
        /// Updates the given argument list based on the application settings.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>An updated list of arguments.</returns>
        private static IEnumerable<string> UpdateArgumentsFromSettings(IEnumerable<string> args)
        {
            // Maps each argument prefix to a setting name. The prefix is joined to the setting
            // value, e.g. Mode = "si" gives "/mode:si", which matches SingleInstallModeArgName.
            var settingsArgs = new Dictionary<string, string>{
                { ContentIdArgName, ContentIdSettingsName },
                { ContentGroupIdArgName, ContentGroupIdSettingsName },
                { ModeArgName, ModeSettingsName },
                { DependencyFileArgName, DependencyFileSettingsName },
            };

            var argsList = args.ToList();

            // For each possible setting arg name, if the application setting exists,
            // replace any existing arg of that name with the value from the settings.
            foreach (var match in settingsArgs)
            {
                // This tests only whether the setting is defined, not its value. An empty
                // ContentId yields "/content-id:", which Parse ignores because it carries no
                // value.
                if (Settings.Default.Properties[match.Value] != null)
                {
                    // SingleOrDefault throws InvalidOperationException when two arguments share a
                    // prefix. Because "/mode:" prefixes both "/mode:dc" and "/mode:si", two mode
                    // arguments fail here before Parse can report them.
                    string replacedArg =
                        argsList.Where(a => a.StartsWith(match.Key, StringComparison.InvariantCultureIgnoreCase)).
                        SingleOrDefault();
                    if (replacedArg != null)
                    {
                        argsList.Remove(replacedArg);
                    }

                    argsList.Add(string.Concat(match.Key, Settings.Default[match.Value]));
                }
            }

            return argsList;
        }

        /// <summary>
        /// Parses the given arguments.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        private void Parse(IEnumerable<string> args)
        {
            // First update with settings.
            args = UpdateArgumentsFromSettings(args);

            // Unrecognised arguments are ignored. For the valued arguments, a later occurrence
            // overwrites an earlier one.
            foreach (string arg in args)
            {
                if (!string.IsNullOrEmpty(arg))
                {
                    if (arg.Equals(DependencyCheckModeArgName, StringComparison.OrdinalIgnoreCase))
                    {
                        // A second mode argument is rejected, even when it names the same mode.
                        if (this.ApplicationMode != ApplicationMode.None)
                        {
                            throw new CommandLineArgumentException("The /mode: command line argument is set more than once.");
                        }
                        this.ApplicationMode = ApplicationMode.DependencyChecker;
                    }
                    else if (arg.Equals(SingleInstallModeArgName, StringComparison.OrdinalIgnoreCase))
                    {
                        if (this.ApplicationMode != ApplicationMode.None)
                        {
                            throw new CommandLineArgumentException("The /mode: command line argument is set more than once.");
                        }
                        this.ApplicationMode = ApplicationMode.SingleInstall;
                    }
                    else if (arg.StartsWith(DependencyFileArgName, StringComparison.OrdinalIgnoreCase) &&
                        arg.Length > DependencyFileArgName.Length)
                    {
                        this.DependencyFileLocation = arg.Substring(DependencyFileArgName.Length);
                    }
                    else if (arg.StartsWith(ContentIdArgName, StringComparison.OrdinalIgnoreCase) &&
                         arg.Length > ContentIdArgName.Length)
                    {
                        this.SingleInstallContentId = arg.Substring(ContentIdArgName.Length);
                    }
                    else if (arg.StartsWith(ContentGroupIdArgName, StringComparison.OrdinalIgnoreCase) &&
                         arg.Length > ContentGroupIdArgName.Length)
                    {
                        this.SingleInstallContentGroupId = arg.Substring(ContentGroupIdArgName.Length);
                    }
                }
            }

            // Verify the command line arguments required by the mode.
            switch (this.ApplicationMode)
            {
                case ApplicationMode.DependencyChecker:
                {
                    if (string.IsNullOrEmpty(this.DependencyFileLocation))
                    {
                        throw new CommandLineArgumentException(string.Format("The '{0}' command line argument is not specified. This argument must be specified with '{1}'.",
                            DependencyFileArgName, DependencyCheckModeArgName));
                    }
                    break;
                }
                case ApplicationMode.SingleInstall:
                {
                    // Exactly one of Id and Group Id must be specified
                    if (string.IsNullOrEmpty(this.SingleInstallContentId) && string.IsNullOrEmpty(this.SingleInstallContentGroupId))
                    {
                        throw new CommandLineArgumentException(string.Format("The '{0}' or '{1}' command line argument is not specified. One of these must be specified with '{2}'.",
                           ContentIdArgName, ContentGroupIdArgName, SingleInstallModeArgName));
                    }
                    if (!string.IsNullOrEmpty(this.SingleInstallContentId) && !string.IsNullOrEmpty(this.SingleInstallContentGroupId))
                    {
                        throw new CommandLineArgumentException(string.Format("Both '{0}' or '{1}' command line arguments are specified. Only one these can be specified with '{2}'.",
                            ContentIdArgName, ContentGroupIdArgName, SingleInstallModeArgName));
                    }
                    break;
                }
            }
        }

        #endregion Methods 
    }
}

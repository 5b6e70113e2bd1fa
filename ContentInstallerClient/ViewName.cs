/*
 * Names each screen that MainControl can show. The SingleInstallMode members are listed in the
 * order that GoToNextStep walks them, from shop to summary.
 */
namespace ContentInstallerClient
{
    public enum ViewName
    { 
        /// <summary>
        /// The only screen used in DependencyChecker mode; no step follows it.
        /// </summary>
        DependencyCheckerMode_InstallDependencies,
        SingleInstallMode_SingleInstallShop,
        SingleInstallMode_InstallOverview,
        SingleInstallMode_InstallOptions,
        SingleInstallMode_InstallDependencies,
        SingleInstallMode_InstallProgress,
        SingleInstallMode_InstallSummary
    }
}

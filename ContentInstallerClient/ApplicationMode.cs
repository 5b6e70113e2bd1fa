namespace ContentInstallerClient
{
    /// <summary>
    /// None means that no /mode: was given. Normal is rejected at start-up; only DependencyChecker
    /// and SingleInstall reach a view.
    /// </summary>
    public enum ApplicationMode { None, Normal, DependencyChecker, SingleInstall }
}

/*
 * Presents a list of dependencies and runs three background workers over it: one refreshes
 * dependency data, one checks which items are installed, and one installs them. When the control
 * loads, it creates the workers once and starts a data update. The update's completion starts a
 * check, and so does an install's completion. All four routed commands share
 * CanStartDependencyOperation, so none can start while any worker is busy or before the workers
 * exist. Each worker's Started and Completed events call UpdateVisualState, which maps the busy
 * worker and the combined IsInstalled values to template visual states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Diagnostics;
using ContentInstallerClient.Model;
using ContentInstallerClient.Services;

namespace ContentInstallerClient.Controls
{
    /// <summary>
    /// UpdateVisualState passes these exact names to VisualStateManager.GoToState, so the
    /// template's states must use the same names.
    /// </summary>
    [TemplateVisualState(GroupName = "AsyncOperationStates", Name = "None")]
    [TemplateVisualState(GroupName = "AllDependenciesInstalledStates", Name = "No")]
    [TemplateVisualState(GroupName = "AllDependenciesInstalledStates", Name = "Yes")]
    [TemplateVisualState(GroupName = "AsyncOperationStates", Name = "UpdatingDependenciesData")]
    [TemplateVisualState(GroupName = "AsyncOperationStates", Name = "CheckingDependencies")]
    [TemplateVisualState(GroupName = "AsyncOperationStates", Name = "InstallingDependencies")]
    [TemplateVisualState(GroupName = "AllDependenciesInstalledStates", Name = "Unknown")]
    public class InstallDependenciesControl : Control
    {
        /// <summary>
        /// A single view source is reused: UpdateDependencies swaps its Source and republishes its
        /// View through the Dependencies property.
        /// </summary>
        private CollectionViewSource dependenciesViewSource = new CollectionViewSource();
        /// <summary>
        /// All three workers stay null until the first Loaded outside design mode; while any is
        /// null, CanStartDependencyOperation returns false and every command is disabled.
        /// </summary>
        private ProcessItemsWorker<Dependency> dependencyDataUpdater;
        private ProcessItemsWorker<Dependency> dependencyChecker;
        private ProcessItemsWorker<Dependency> dependencyInstaller;

        public static readonly DependencyProperty ShoppingCartProperty =
            DependencyProperty.Register("ShoppingCart", typeof(ShoppingCart), typeof(InstallDependenciesControl),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Changing the source rebuilds the view and the count only; it neither starts a data
        /// update nor refreshes the visual states.
        /// </summary>
        public static readonly DependencyProperty DependenciesSourceProperty =
            DependencyProperty.Register("DependenciesSource", typeof(IEnumerable<Dependency>), typeof(InstallDependenciesControl),
            new FrameworkPropertyMetadata(null, (d, e) => ((InstallDependenciesControl)d).OnDependenciesSourceChanged((IEnumerable<Dependency>)e.OldValue, (IEnumerable<Dependency>)e.NewValue)));

        /// <summary>
        /// Read-only from outside through the private setter; it holds the collection view over
        /// DependenciesSource, or null when there is no source.
        /// </summary>
        public static readonly DependencyProperty DependenciesProperty =
            DependencyProperty.Register("Dependencies", typeof(ICollectionView), typeof(InstallDependenciesControl),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Item count of the view, recomputed only when DependenciesSource is assigned, so items
        /// added to the same collection later are not counted.
        /// </summary>
        public static readonly DependencyProperty DependenciesCountProperty =
            DependencyProperty.Register("DependenciesCount", typeof(int), typeof(InstallDependenciesControl),
            new FrameworkPropertyMetadata(0));

        [Category("Model")]
        public ShoppingCart ShoppingCart
        {
            get { return (ShoppingCart)GetValue(ShoppingCartProperty); }
            set { SetValue(ShoppingCartProperty, value); }
        }

        [Category("Model")]
        public IEnumerable<Dependency> DependenciesSource
        {
            get { return (IEnumerable<Dependency>)GetValue(DependenciesSourceProperty); }
            set { SetValue(DependenciesSourceProperty, value); }
        }

        [Browsable(false)]
        public ICollectionView Dependencies
        {
            get { return (ICollectionView)GetValue(DependenciesProperty); }
            private set { SetValue(DependenciesProperty, value); }
        }

        [Browsable(false)]
        public int DependenciesCount
        {
            get { return (int)GetValue(DependenciesCountProperty); }
            private set { SetValue(DependenciesCountProperty, value); }
        }

        /// <summary>
        /// Points the default style key at this type so the theme style for this control applies.
        /// It then creates the four routed commands and registers class-level bindings; each
        /// binding casts the sender back to the control, so every instance runs its own handlers.
        /// </summary>
        static InstallDependenciesControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InstallDependenciesControl), new FrameworkPropertyMetadata(typeof(InstallDependenciesControl)));

            InstallDependenciesControl.UpdateDependenciesData = new RoutedCommand("UpdateDependenciesData", typeof(InstallDependenciesControl));
            CommandManager.RegisterClassCommandBinding(typeof(InstallDependenciesControl),
                new CommandBinding(InstallDependenciesControl.UpdateDependenciesData, (s, e) => ((InstallDependenciesControl)s).UpdateDependenciesData_Executed(s, e), (s, ce) => ((InstallDependenciesControl)s).UpdateDependenciesData_CanExecute(s, ce)));

            InstallDependenciesControl.CheckDependencies = new RoutedCommand("CheckDependencies", typeof(InstallDependenciesControl));
            CommandManager.RegisterClassCommandBinding(typeof(InstallDependenciesControl),
                new CommandBinding(InstallDependenciesControl.CheckDependencies, (s, e) => ((InstallDependenciesControl)s).CheckDependencies_Executed(s, e), (s, ce) => ((InstallDependenciesControl)s).CheckDependencies_CanExecute(s, ce)));

            InstallDependenciesControl.InstallDependency = new RoutedCommand("InstallDependency", typeof(InstallDependenciesControl));
            CommandManager.RegisterClassCommandBinding(typeof(InstallDependenciesControl),
                new CommandBinding(InstallDependenciesControl.InstallDependency, (s, e) => ((InstallDependenciesControl)s).InstallDependency_Executed(s, e), (s, ce) => ((InstallDependenciesControl)s).InstallDependency_CanExecute(s, ce)));

            InstallDependenciesControl.InstallAllDependencies = new RoutedCommand("InstallAllDependencies", typeof(InstallDependenciesControl));
            CommandManager.RegisterClassCommandBinding(typeof(InstallDependenciesControl),
                new CommandBinding(InstallDependenciesControl.InstallAllDependencies, (s, e) => ((InstallDependenciesControl)s).InstallAllDependencies_Executed(s, e), (s, ce) => ((InstallDependenciesControl)s).InstallAllDependencies_CanExecute(s, ce)));
        }

        /// <summary>
        /// Workers are not created here but on Loaded, where Session.Current is read.
        /// </summary>
        public InstallDependenciesControl()
        {
            this.Loaded += InstallDependenciesControl_Loaded;
        }

        private void OnDependenciesSourceChanged(IEnumerable<Dependency> oldValue, IEnumerable<Dependency> newValue)
        {
            UpdateDependencies();
        }

        public static RoutedCommand UpdateDependenciesData { get; private set; }

        /// <summary>
        /// Enabled only with a source present and with every worker created and idle.
        /// </summary>
        private void UpdateDependenciesData_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DependenciesSource != null && CanStartDependencyOperation();
        }

        private void UpdateDependenciesData_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The test is repeated because RoutedCommand.Execute does not consult CanExecute
                // first.
                if (DependenciesSource != null && CanStartDependencyOperation())
                {
                    // The log lists every InstallerProductId joined by commas; for example, ids A
                    // and B give "Updating dependencies: A,B.".
                    string log = String.Format("[{0}] Updating dependencies: {1}.", Session.Current.DepFileTitle, String.Join(",", DependenciesSource.Select(x => x.InstallerProductId)));
                    Session.Current.Log.WriteEntry(log, EventLogEntryType.Information, "UpdatingDependencies");

                    // Both requery calls make WPF re-run every CanExecute handler, so command
                    // sources track the workers' IsInProgress around the start of the operation.
                    CommandManager.InvalidateRequerySuggested();
                    this.dependencyDataUpdater.ExecuteAsync(DependenciesSource);
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                // This catch covers exceptions thrown while starting; errors reported by the
                // worker arrive through DependencyDataUpdater_Completed instead.
                Session.Current.Log.WriteEntry(String.Format("[{0}] {1} {2}", Session.Current.DepFileTitle, Properties.Resources.UpdateDependenciesDataErrorMessage, ex.Message), EventLogEntryType.Error, "UpdatingDependencies");
                MessageBox.Show(Properties.Resources.UpdateDependenciesDataErrorMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK);
            }
        }

        public static RoutedCommand CheckDependencies { get; private set; }

        private void CheckDependencies_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DependenciesSource != null && CanStartDependencyOperation();
        }

        private void CheckDependencies_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (DependenciesSource != null && CanStartDependencyOperation())
                {
                    string log = String.Format("[{0}] Checking dependencies: {1}.", Session.Current.DepFileTitle, String.Join(",", DependenciesSource.Select(x => x.InstallerProductId)));
                    Session.Current.Log.WriteEntry(log, EventLogEntryType.Information, "CheckingDependencies");

                    // Each IsInstalled is cleared to null before the check starts, so while it
                    // runs the installed-state group resolves to Unknown instead of showing the
                    // previous results.
                    if (DependenciesSource != null)
                    {
                        foreach (Dependency d in DependenciesSource)
                        {
                            d.IsInstalled = null;
                        }
                    }

                    CommandManager.InvalidateRequerySuggested();
                    this.dependencyChecker.ExecuteAsync(DependenciesSource);
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                Session.Current.Log.WriteEntry(String.Format("[{0}] {1} {2}", Session.Current.DepFileTitle, Properties.Resources.CheckDependenciesErrorMessage, ex.Message), EventLogEntryType.Error, "CheckingDependencies");
                MessageBox.Show(Properties.Resources.CheckDependenciesErrorMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK);
            }
        }

        public static RoutedCommand InstallDependency { get; private set; }

        private void InstallDependency_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Dependency dependency = e.Parameter as Dependency;
            // The != true test admits both false and null, so a dependency whose state is unknown
            // can still be installed; a parameter that is not a Dependency disables the command.
            e.CanExecute = dependency != null && dependency.IsInstalled != true && CanStartDependencyOperation();
        }

        private void InstallDependency_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Dependency dependency = e.Parameter as Dependency;
                if (dependency != null && dependency.IsInstalled != true && CanStartDependencyOperation())
                {
                    string log = String.Format("[{0}] Installing dependencies: {1}.", Session.Current.DepFileTitle, dependency.InstallerProductId);
                    Session.Current.Log.WriteEntry(log, EventLogEntryType.Information, "InstallingDependencies");

                    CommandManager.InvalidateRequerySuggested();
                    // The single item is wrapped in an array so the same installer worker handles
                    // one or many dependencies.
                    this.dependencyInstaller.ExecuteAsync(new[] { dependency });
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                string log = String.Format("[{0}] {1} {2}", Session.Current.DepFileTitle, Properties.Resources.InstallDependenciesErrorMessage, ex.Message);
                Session.Current.Log.WriteEntry(log, EventLogEntryType.Error, "InstallingDependencies");
                MessageBox.Show(Properties.Resources.InstallDependenciesErrorMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK);
            }
        }

        public static RoutedCommand InstallAllDependencies { get; private set; }

        private void InstallAllDependencies_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Where is lazy, so the query is re-evaluated on each enumeration, and FirstOrDefault
            // serves as a non-empty test. It keeps items whose IsInstalled is false or null; for
            // values [true, null, false] two items remain and the command is enabled.
            IEnumerable<Dependency> notInstalledDependencies = DependenciesSource != null ? DependenciesSource.Where(x => x.IsInstalled != true) : null;
            e.CanExecute = notInstalledDependencies != null && notInstalledDependencies.FirstOrDefault() != null && CanStartDependencyOperation();
        }

        private void InstallAllDependencies_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // This is the same lazy query as in CanExecute. FirstOrDefault and String.Join
                // each re-run it against the current IsInstalled values, and the worker receives
                // the query itself rather than a fixed list.
                IEnumerable<Dependency> notInstalledDependencies = DependenciesSource != null ? DependenciesSource.Where(x => x.IsInstalled != true) : null;
                if (notInstalledDependencies != null && notInstalledDependencies.FirstOrDefault() != null && CanStartDependencyOperation())
                {
                    string log = String.Format("[{0}] Installing dependencies: {1}.", Session.Current.DepFileTitle, String.Join(",", notInstalledDependencies.Select(x => x.InstallerProductId)));
                    Session.Current.Log.WriteEntry(log, EventLogEntryType.Information, "InstallingDependencies");

                    CommandManager.InvalidateRequerySuggested();
                    this.dependencyInstaller.ExecuteAsync(notInstalledDependencies);
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                string log = String.Format("[{0}] {1} {2}", Session.Current.DepFileTitle, Properties.Resources.InstallDependenciesErrorMessage, ex.Message);
                Session.Current.Log.WriteEntry(log, EventLogEntryType.Error, "InstallingDependencies");
                MessageBox.Show(Properties.Resources.InstallDependenciesErrorMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// True only when all three workers exist and none is in progress. Since every ExecuteAsync
        /// call sits behind this test, update, check and install never start while another runs.
        /// </summary>
        private bool CanStartDependencyOperation()
        {
            return this.dependencyDataUpdater != null && this.dependencyDataUpdater.IsInProgress == false
                && this.dependencyChecker != null && this.dependencyChecker.IsInProgress == false
                && this.dependencyInstaller != null && this.dependencyInstaller.IsInProgress == false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Sets states without transitions, since the template's parts have just been created
            // and should show the current state immediately.
            UpdateVisualState(false);
        }

        /// <summary>
        /// Sets one state in each group: the running operation, and whether all dependencies are
        /// installed. Every worker Started and Completed handler calls it with transitions.
        /// </summary>
        private void UpdateVisualState(bool useTransitions)
        {
            // Later checks overwrite earlier ones, so if several workers report progress, the
            // installer wins over the checker and the checker wins over the updater.
            string asyncState = "None";
            if (this.dependencyDataUpdater != null && this.dependencyDataUpdater.IsInProgress == true)
            {
                asyncState = "UpdatingDependenciesData";
            }
            if (this.dependencyChecker != null && this.dependencyChecker.IsInProgress == true)
            {
                asyncState = "CheckingDependencies";
            }
            if (this.dependencyInstaller != null && this.dependencyInstaller.IsInProgress == true)
            {
                asyncState = "InstallingDependencies";
            }
            VisualStateManager.GoToState(this, asyncState, useTransitions);

            // Folds the items into one tri-state: any false gives false; otherwise any true gives
            // true; with no items or only null values it stays null. Items with null are ignored,
            // so [true, null] yields true, while [true, false, true] yields false because a later
            // true cannot replace an existing value.
            bool? isInstalledState = null;
            if (DependenciesSource != null)
            {
                foreach (Dependency d in DependenciesSource)
                {
                    if (d.IsInstalled == true && !isInstalledState.HasValue)
                    {
                        isInstalledState = true;
                    }
                    else if (d.IsInstalled == false)
                    {
                        isInstalledState = false;
                    }
                }
            }

            // In the AllDependenciesInstalledStates group, null maps to Unknown, true to Yes and
            // false to No.
            string showAllDependenciesInstalledPopup = "Unknown";
            if (isInstalledState == true)
            {
                showAllDependenciesInstalledPopup = "Yes";
            }
            else if (isInstalledState == false)
            {
                showAllDependenciesInstalledPopup = "No";
            }
            VisualStateManager.GoToState(this, showAllDependenciesInstalledPopup, useTransitions);
        }

        /// <summary>
        /// Passing this as the target routes the command to this control's class binding.
        /// CanExecute is checked first, so a chained check is skipped while any worker is busy or
        /// when there is no source.
        /// </summary>
        private void TryExecuteCheckDependencies()
        {
            if (CheckDependencies != null && CheckDependencies.CanExecute(null, this))
            {
                CheckDependencies.Execute(null, this);
            }
        }

        /// <summary>
        /// Runs the data update through its command so that its CanExecute rules apply.
        /// </summary>
        private void TryExecuteUpdateDependenciesData()
        {
            if (UpdateDependenciesData != null && UpdateDependenciesData.CanExecute(null, this))
            {
                UpdateDependenciesData.Execute(null, this);
            }
        }

        /// <summary>
        /// A null source clears both the view source and the view, which leaves DependenciesCount
        /// at 0.
        /// </summary>
        private void UpdateDependencies()
        {
            if (DependenciesSource != null)
            {
                this.dependenciesViewSource.Source = DependenciesSource;
                this.Dependencies = this.dependenciesViewSource.View;
            }
            else
            {
                this.dependenciesViewSource.Source = null;
                this.Dependencies = null;
            }
            UpdateDependenciesCount();
        }

        private void UpdateDependenciesCount()
        {
            int count = 0;
            if (DependenciesSource != null)
            {
                // Counts by enumerating the view rather than the source, so the result reflects
                // what the view exposes; Dependencies is non-null here because UpdateDependencies
                // has just assigned it.
                foreach (object o in this.Dependencies)
                {
                    count++;
                }
            }

            this.DependenciesCount = count;
        }

        private void DependencyDataUpdater_Started(object sender, EventArgs e)
        {
            UpdateVisualState(true);
        }

        /// <summary>
        /// e.Error is logged in full through String.Format, which calls its ToString; the message
        /// box shows only the resource text.
        /// </summary>
        private void DependencyDataUpdater_Completed(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Session.Current.Log.WriteEntry(String.Format("[{0}] {1} {2}", Session.Current.DepFileTitle, Properties.Resources.UpdateDependenciesDataErrorMessage, e.Error), EventLogEntryType.Error, "UpdatingDependencies");
                MessageBox.Show(Properties.Resources.UpdateDependenciesDataErrorMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK);
            }

            UpdateVisualState(true);
            CommandManager.InvalidateRequerySuggested();
            // Chains into a check even after a failed update. The check starts only if
            // CanStartDependencyOperation passes, so the updater must report not in progress by
            // the time Completed is raised.
            TryExecuteCheckDependencies();
        }

        private void DependencyChecker_Started(object sender, EventArgs e)
        {
            UpdateVisualState(true);
        }

        /// <summary>
        /// Logs the outcome of every item after a check, even a failed one, then refreshes the
        /// states and command availability.
        /// </summary>
        private void DependencyChecker_Completed(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Session.Current.Log.WriteEntry(String.Format("[{0}] {1} {2}", Session.Current.DepFileTitle, Properties.Resources.CheckDependenciesErrorMessage, e.Error), EventLogEntryType.Error, "CheckingDependencies");
                MessageBox.Show(Properties.Resources.CheckDependenciesErrorMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK);
            }

            if (DependenciesSource != null)
            {
                // Each item is tagged installed when IsInstalled is true, and otherwise optional
                // or required according to IsOptional, so an item with an unknown state is logged
                // as optional or required. For example, A installed and B not optional give
                // "A|installed,B|required".
                string installed = String.Join(",", DependenciesSource.Select(x => {
                    if (x.IsInstalled == true)
                    {
                        return x.InstallerProductId + "|installed";
                    }
                    else if(x.IsOptional)
                    {
                        return x.InstallerProductId + "|optional";
                    }
                    else
                    {
                        return x.InstallerProductId + "|required";
                    }
                }));

                string log = String.Format("[{0}] Checking dependencies complete: {1}.", Session.Current.DepFileTitle, installed);
                Session.Current.Log.WriteEntry(log, EventLogEntryType.Information, "CheckingDependencies");
            }

            UpdateVisualState(true);
            CommandManager.InvalidateRequerySuggested();
        }

        private void DependencyInstaller_Started(object sender, EventArgs e)
        {
            UpdateVisualState(true);
        }

        private void DependencyInstaller_Completed(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Session.Current.Log.WriteEntry(String.Format("[{0}] {1} {2}", Session.Current.DepFileTitle, Properties.Resources.InstallDependenciesErrorMessage, e.Error), EventLogEntryType.Error, "InstallingDependencies");
                // This is an exact type comparison: only a WebPlatformInstallerRunningException
                // itself gets the dedicated message, while subclasses and all other errors get the
                // general install message.
                if (e.Error.GetType() == typeof(WebPlatformInstallerRunningException))
                {
                    MessageBox.Show(Properties.Resources.WebPlatformInstallerRunningErrorMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.InstallDependenciesErrorMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK);
                }
            }

            UpdateVisualState(true);
            CommandManager.InvalidateRequerySuggested();
            // Installs are followed by a check so that IsInstalled and the visual states reflect
            // the result, subject to the same CanExecute test as any check.
            TryExecuteCheckDependencies();
        }

        /// <summary>
        /// Loaded can fire more than once, for example on re-parenting. The workers are created
        /// once; each time a fresh data update, which then chains into a check, starts unless an
        /// operation is still running.
        /// </summary>
        private void InstallDependenciesControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The null test on the updater stands for all three workers, which are created
            // together in this block.
            if (!DesignerProperties.GetIsInDesignMode(this) && this.dependencyDataUpdater == null)
            {
                // DependencyWorker instances are held as ProcessItemsWorker<Dependency>, each
                // built from the matching Session.Current member. Handlers are attached before any
                // ExecuteAsync, so Started and Completed are not missed.
                this.dependencyDataUpdater = new DependencyWorker(Session.Current.DependencyDataUpdater);
                this.dependencyDataUpdater.Started += DependencyDataUpdater_Started;
                this.dependencyDataUpdater.Completed += DependencyDataUpdater_Completed;

                this.dependencyChecker = new DependencyWorker(Session.Current.DependencyChecker);
                this.dependencyChecker.Started += DependencyChecker_Started;
                this.dependencyChecker.Completed += DependencyChecker_Completed;

                this.dependencyInstaller = new DependencyWorker(Session.Current.DependencyInstaller);
                this.dependencyInstaller.Started += DependencyInstaller_Started;
                this.dependencyInstaller.Completed += DependencyInstaller_Completed;
            }

            // In design mode there are no workers, so nothing starts.
            TryExecuteUpdateDependenciesData();
        }
    }
}

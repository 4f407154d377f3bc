/*
 * Keeps a context menu for an inspection plan tree in step with the tree. It watches the tree's
 * selection, checked state and checkbox visibility, and from them recomputes a set of Can/Show
 * flags that the RelayCommands query before they run. The commands read the tree's selected paths
 * and work through the model and the messenger: fetching, expanding, searching, copying a path,
 * checking nodes, and opening raw data or attribute editors. Pasting turns copied plan entities
 * and ACLs from a data object into entities under the single selected path, and lets the user
 * resolve name clashes. It then passes new and overwritten entities to an overridable creation
 * hook and merges copied ACLs into the database. Dispose ends the tree subscription, and menu
 * refreshes stop after that.
 */
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Converters;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
    public class InspectionPlanEditorMenuViewModel : ViewModelBase<AbstractInspectionPlanModel>, IDisposable
    {
        #region Log instance

        /// <summary>
        /// Shared by all instances; it logs warnings only, when copying a path or pasting fails.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger("InspectionPlanEditorMenuViewModel");

        #endregion Log instance


        #region Commands

        /// <summary>
        /// Each command getter in this class builds a new RelayCommand on every read. Refreshing
        /// has no CanExecute predicate, so it is always allowed.
        /// </summary>
        public ICommand RefreshMenuCommand
        {
            get
            {
                return new RelayCommand(ExecuteRefreshMenu);
            }
        }

        public ICommand SearchPartCommand
        {
            get
            {
                return new RelayCommand(ExecuteSearchPart, () => CanSearch);
            }
        }

        public ICommand ExpandAllCommand
        {
            get
            {
                return new RelayCommand(ExpandAll, () => CanExpandAll);
            }
        }

        public ICommand CollapseAllCommand
        {
            get
            {
                return new RelayCommand(CollapseAll, () => CanCollapseAll);
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                return new RelayCommand(SelectAllSameHierarchy, () => CanSelectAllSameHierarchy);
            }
        }

        public ICommand FetchAllCommand
        {
            get
            {
                return new RelayCommand(FetchAll, () => CanFetchAll);
            }
        }

        public ICommand EditRawDataCommand
        {
            get
            {
                return new RelayCommand(ExecuteEditRawData, () => CanEditRawData);
            }
        }

        public ICommand ViewRawDataCommand
        {
            get
            {
                // Viewing raw data is gated by CanEditRawData, so read-only viewing is enabled and
                // disabled exactly when editing is.
                return new RelayCommand(ExecuteViewRawData, () => CanEditRawData);
            }
        }

        public ICommand EditEntryCommand
        {
            get
            {
                return new RelayCommand(ExecuteEditEntry, () => CanEditEntry);
            }
        }

        public ICommand ViewEntryCommand
        {
            get
            {
                return new RelayCommand(ExecuteViewEntry, () => CanViewEntry);
            }
        }

        public ICommand CheckAllCommand
        {
            get
            {
                return new RelayCommand(ExecuteCheckAll, () => CanCheckAll);
            }
        }

        public ICommand UncheckAllCommand
        {
            get
            {
                return new RelayCommand(ExecuteUncheckAll, () => CanUncheckAll);
            }
        }

        public ICommand CopyPathCommand
        {
            get
            {
                return new RelayCommand(ExecuteCopyPath, () => CanCopyPath);
            }
        }

        /// <summary>
        /// The tree's SelectedPaths, CheckedPaths, checkbox visibility and expansion state drive
        /// every menu flag. The constructor also installs this class's raw-data callback on it.
        /// </summary>
        protected readonly InspectionPlanViewModel TreeView;
        /// <summary>
        /// Passed to the quality database factory when pasting opens a connection for ACLs, and
        /// again when security information is fetched afterwards.
        /// </summary>
        protected readonly ILoginRequestHandler LoginRequestHandler;
        /// <summary>
        /// Subscription to the tree events; it is disposed in Dispose.
        /// </summary>
        private readonly IDisposable _Subscription;

        public ITaskRunner TaskManager { get; }
        public INotificationReceiver Notifications { get; }

        public IMessenger Messenger
        {
            get { return MessengerInstance; }
        }

        #endregion Commands


        #region Constructor

        /// <summary>
        /// All six arguments are required, and a null one throws ArgumentNullException. The
        /// messenger reaches the base constructor before its own null check. The three tree events
        /// are merged and throttled by 50 ms, so a selection change followed by a check change
        /// within 50 ms yields one refresh once the burst settles. ObserveOnDispatcher runs that
        /// refresh on the dispatcher of the thread that runs this constructor.
        /// </summary>
        public InspectionPlanEditorMenuViewModel(AbstractInspectionPlanModel model, InspectionPlanViewModel treeView, ILoginRequestHandler loginRequestHandler, ITaskRunner taskManager, INotificationReceiver notifications, IMessenger messenger)
            : base(model, messenger)
        {
            this.TreeView = treeView ?? throw new ArgumentNullException("treeView");
            this.LoginRequestHandler = loginRequestHandler ?? throw new ArgumentNullException("loginRequestHandler");
            this.TaskManager = taskManager ?? throw new ArgumentNullException("taskManager");
            this.Notifications = notifications ?? throw new ArgumentNullException("notifications");

            if (messenger == null)
            {
                throw new ArgumentNullException("messenger");
            }

            // The tree asks for raw-data actions through this callback. The base version returns
            // null, so derived classes supply actions by overriding GetRawDataActionsForPath.
            this.TreeView.RawDataActionCallback = this.GetRawDataActionsForPath;

            // monitor tree view changes
            this._Subscription = Observable.FromEventPattern(TreeView, nameof(TreeView.SelectedPathsChanged))
                .Merge(Observable.FromEventPattern(TreeView, nameof(TreeView.CheckedStateChanged)))
                .Merge(Observable.FromEventPattern(TreeView, nameof(TreeView.ShowCheckBoxesChanged)))
                .Throttle(TimeSpan.FromMilliseconds(50))
                .ObserveOnDispatcher()
                .Subscribe(e => this.ExecuteRefreshMenu());
        }

        #endregion Constructor


        #region FetchAll command

        private bool _CanFetchAll;

        /// <summary>
        /// Written by EnableMenu and RefreshMenu; the protected setter lets subclasses adjust it.
        /// </summary>
        public bool CanFetchAll
        {
            get
            {
                return this._CanFetchAll;
            }

            protected set
            {
                this.Set(ref this._CanFetchAll, value, "CanFetchAll");
            }
        }

        /// <summary>
        /// The selected paths are captured before the task starts, so a selection change during the
        /// fetch does not alter what is fetched.
        /// </summary>
        private async void FetchAll()
        {
            var paths = this.TreeView.SelectedPaths;

            try
            {
            // TaskManager supplies the notification n and the token ct, and the fetch runs on the
            // thread pool. Attaching n to Model.Notifier forwards model progress, and the finally
            // detaches it even on failure. The continuation only reports faults and is also bound
            // to ct. Any OperationCanceledException reaching this await is swallowed below.
            await this.TaskManager.Run((n, ct) => Task.Run(() =>
            {
                var ctw = new CancellationTokenWrapper(ct);
                n.AttachTo(this.Model.Notifier);

                try
                {
                    this.Model.FetchAll(ctw, true, paths);
                }
                finally
                {
                    n.DetachFrom(this.Model.Notifier);
                }
            }, ct).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    // A fault is shown as an error notification that includes the exception's
                    // message.
                    this.Notifications.Error(ResourceHelper.Get(typeof(InspectionPlanEditorMenuViewModel), "OperationFailed") + "\n\n" + task.Exception?.Message, true);
                }
            }, ct));
            }
            catch (OperationCanceledException)
            {
                // A cancelled fetch shows no error.
            }
        }
        #endregion FetchAll command


        #region ExpandAll command

        private bool _CanExpandAll;

        public bool CanExpandAll
        {
            get
            {
                return this._CanExpandAll;
            }
            private set
            {
                this.Set(ref this._CanExpandAll, value, "CanExpandAll");
            }
        }

        /// <summary>
        /// Expanding needs the subtree loaded, so the captured paths are fetched first and expanded
        /// only afterwards. The catch below swallows every exception, cancellation included.
        /// </summary>
        private async void ExpandAll()
        {
            var paths = this.TreeView.SelectedPaths;

            try
            {
                // Fetch notifications are only shown/hidden within the TaskManager's run method.
                // Expanding is only possible if the plan is already completely fetched.
                await this.TaskManager.Run((n, ct) => Task.Run(() =>
                {
                    var ctw = new CancellationTokenWrapper(ct);
                    n.AttachTo(this.Model.Notifier);

                    try
                    {
                        this.Model.FetchAll(ctw, true, paths);
                    }
                    finally
                    {
                        n.DetachFrom(this.Model.Notifier);
                        // Because this runs in finally, a cancelled run always ends in an
                        // exception even if FetchAll returned normally. The ExpandPaths call after
                        // the await is then skipped.
                        ct.ThrowIfCancellationRequested(); // this will throw the OperationCanceledException
                    }
                }, ct));

                // Use Dispatcher.CheckBeginInvokeOnUI once as a workaround, because the ResultBrowser's UI Thread
                // is suddenly unable to access the models assigned to an ItemSource.
                this.TreeView.Dispatcher.CheckBeginInvokeOnUI(() => this.TreeView.ExpandPaths(paths, true, false));
            }
            catch (Exception)
            {
                // Exceptions except cancellation are handled by TaskManager
            }
        }

        #endregion ExpandAll command


        #region CollapseAll command

        private bool _CanCollapseAll;

        public bool CanCollapseAll
        {
            get
            {
                return this._CanCollapseAll;
            }
            private set
            {
                this.Set(ref this._CanCollapseAll, value, "CanCollapseAll");
            }
        }

        /// <summary>
        /// Unlike ExpandAll, which uses paths captured before its fetch, this reads SelectedPaths
        /// inside the dispatched action.
        /// </summary>
        private void CollapseAll()
        {
            this.TreeView.Dispatcher.CheckBeginInvokeOnUI(() => this.TreeView.CollapsePaths(this.TreeView.SelectedPaths));
        }

        #endregion CollapseAll command


        #region SelectAllSameHierarchy command

        private bool _CanSelectAllSameHierarchy;

        public bool CanSelectAllSameHierarchy
        {
            get
            {
                return this._CanSelectAllSameHierarchy;
            }
            private set
            {
                this.Set(ref this._CanSelectAllSameHierarchy, value, "CanSelectAllSameHierarchy");
            }
        }

        /// <summary>
        /// RefreshMenu leaves this enabled only for a single selected characteristic or a single
        /// non-root part.
        /// </summary>
        private void SelectAllSameHierarchy()
        {
            this.TreeView.Dispatcher.CheckBeginInvokeOnUI(this.TreeView.SelectAllSameHierarchyNodes);
        }

        #endregion SelectAllSameHierarchy command


        #region Search command

        private bool _CanSearch;

        public bool CanSearch
        {
            get
            {
                return this._CanSearch;
            }

            private set
            {
                this.Set(ref this._CanSearch, value, "CanSearch");
            }
        }

        /// <summary>
        /// The search is scoped to those selected parts, as derived by the selection helper, that
        /// lie within the connection's root part. If none qualify, the dialog searches from the
        /// connection root, or from the plan root when the connection has no root part.
        /// </summary>
        private void ExecuteSearchPart()
        {
            var searchDialog = new PartSearchDialog(this.Model.QualityDatabaseFactory);
            var rootPath = this.Model.Connection.RootPart ?? PathInformation.Root;
            var selectedParts = InspectionPlanTreeEditorSelectionHelper
                .GetSelectedParts(TreeView.SelectedPaths)
                .Where(p => p.IsBelow(rootPath))
                .ToArray();
            if (selectedParts.Length == 0)
            {
                selectedParts = new[] { rootPath };
            }

            searchDialog.PathRestriction = selectedParts;
            searchDialog.Connection = this.Model.Connection;
            searchDialog.PathsDoubleClicked += SearchDialog_PathsDoubleClicked;

            // The close callback unhooks the double-click handler before disposing the dialog,
            // then clears the highlighting that double-clicks left in the tree.
            this.Messenger.Send(new ShowWindowsFormMessage(this, searchDialog, (f, result) =>
            {
                var partSearchDialog = (PartSearchDialog)f;
                partSearchDialog.PathsDoubleClicked -= SearchDialog_PathsDoubleClicked;
                partSearchDialog.Dispose();
                this.TreeView.HighlightedPaths = null;
            }));
        }

        /// <summary>
        /// Expands to every double-clicked path, highlights them and scrolls to the last one.
        /// e.Paths must not be empty, because Last throws on an empty sequence.
        /// </summary>
        private void SearchDialog_PathsDoubleClicked(object sender, PathEventArgs e)
        {
            this.TreeView.ExpandPaths(e.Paths, false, true);
            this.TreeView.HighlightedPaths = e.Paths;
            this.TreeView.ScrollIntoView(e.Paths.Last());
        }

        #endregion Search command


        #region Refresh command

        /// <summary>
        /// Target of both the refresh command and the throttled tree-event subscription.
        /// </summary>
        private void ExecuteRefreshMenu()
        {
            RefreshMenu();
        }

        /// <summary>
        /// RefreshMenu calls this first and then switches off what the current selection does not
        /// allow. Any flag left untouched afterwards keeps this enabled value.
        /// </summary>
        protected virtual void EnableMenu()
        {
            this.ShowSearch = true;
            this.CanCollapseAll = true;
            this.CanEditEntry = true;
            this.CanViewEntry = true;
            this.ShowEditEntry = true;
            this.ShowViewEntry = true;
            this.CanEditRawData = true;
            this.CanExpandAll = true;
            this.CanFetchAll = true;
            this.CanSearch = true;
            this.CanSelectAllSameHierarchy = true;
            this.CanCheckAll = true;
            this.CanUncheckAll = true;
            this.ShowCheckAll = true;
            this.ShowUncheckAll = true;
            this.CanCopyPath = true;
        }

        /// <summary>
        /// When the model is not connected, this returns before EnableMenu and every flag keeps its
        /// previous value.
        /// </summary>
        protected virtual void RefreshMenu()
        {
            if (!Model.IsConnected)
            {
                return;
            }

            EnableMenu();

            var connRootPart = Model.Connection.RootPart ?? PathInformation.Root;
            var paths = TreeView.SelectedPaths;

            // A null CheckedPaths counts as zero checked paths. Uncheck-all needs checkboxes shown
            // and at least one checked path, while check-all and both Show flags follow checkbox
            // visibility alone.
            this.CanUncheckAll = this.TreeView.ShowCheckBoxes && (this.TreeView.CheckedPaths?.Length ?? 0) > 0;
            this.CanCheckAll = this.TreeView.ShowCheckBoxes;
            this.ShowCheckAll = this.TreeView.ShowCheckBoxes;
            this.ShowUncheckAll = this.TreeView.ShowCheckBoxes;
            // Copying a path is turned back on only in the single-selection branch below.
            this.CanCopyPath = false;

            // With nothing selected, ShowSearch, CanUncheckAll and both Show flags for checking
            // keep the values set above. Uncheck-all can therefore still be offered while paths
            // are checked.
            if (paths.Length == 0)
            {
                // nothing is selected
                this.CanSearch = false;
                this.CanExpandAll = false;
                this.CanCollapseAll = false;
                this.CanSelectAllSameHierarchy = false;
                this.CanFetchAll = false;
                this.CanCheckAll = false;
                this.CanEditEntry = false;
                this.CanEditRawData = false;
                this.ShowEditEntry = false;
                this.CanViewEntry = false;
                this.ShowViewEntry = false;
            }
            else if (paths.Length == 1)
            {
                // single selection
                var selectedPath = paths[0];

                // Expand-all is offered for any single node except the plan root, and collapse-all
                // only while that node is expanded.
                this.CanExpandAll = !selectedPath.IsRoot;
                this.CanCollapseAll = TreeView.IsExpandedPath(selectedPath);
                this.CanCopyPath = true;

                // For a characteristic the search item is hidden rather than disabled and fetching
                // is off. Select-all-same-hierarchy and editing stay enabled.
                if (selectedPath.Type == InspectionPlanEntity.Characteristic)
                {
                    this.ShowSearch = false;
                    this.CanFetchAll = false;
                }
                else if (selectedPath.Type == InspectionPlanEntity.Part && !selectedPath.IsRoot)
                {
                    // For a non-root part, search is allowed only within the connection's root
                    // part; fetch and select-all-same-hierarchy stay enabled.
                    this.CanSearch = selectedPath.IsBelow(connRootPart);
                }
                else
                {
                    // Reached for the plan root and for any other entity type; CanSearch keeps its
                    // enabled value here.
                    this.CanSelectAllSameHierarchy = false;
                    this.CanFetchAll = false;
                }
            }
            else
            {
                // multi selection
                var types = paths.Select(p => p.Type).Distinct().ToArray();
                var hasRootPath = paths.Contains(PathInformation.Root);
                // True when a selected path is a strict ancestor of the connection root: it has
                // fewer elements and the connection root lies below it. With connection root /A/B,
                // selecting /A gives 1 < 2 with /A/B below /A, so fetching is disabled.
                var hasParentConnRootPath = paths.Any(p => p.Count < connRootPart.Count && connRootPart.IsBelow(p));
                // Holds only when every selected path is a part.
                var allPartsSelected = types.Length == 1 && types[0] == InspectionPlanEntity.Part;

                // With several paths selected, search needs all parts. Fetching also excludes the
                // plan root and ancestors of the connection root. Raw-data and entry editing are
                // switched off, while CanViewEntry and ShowViewEntry keep their enabled values.
                this.CanSearch = allPartsSelected;
                this.CanExpandAll = !hasRootPath;
                this.CanCollapseAll = paths.Any(p => TreeView.IsExpandedPath(p));
                this.CanSelectAllSameHierarchy = false;
                this.CanFetchAll = !hasRootPath && !hasParentConnRootPath && allPartsSelected;
                this.CanEditRawData = false;
                this.ShowEditEntry = false;
                this.CanEditEntry = false;
            }
        }

        #endregion Refresh command

        #region CopyPath command

        private bool _CanCopyPath;

        public bool CanCopyPath
        {
            get
            {
                return this._CanCopyPath;
            }

            private set
            {
                this.Set(ref this._CanCopyPath, value, "CanCopyPath");
            }
        }

        /// <summary>
        /// Only a single selection is copied, as the path's string form. An exception from the
        /// clipboard call is logged as a warning and not shown to the user.
        /// </summary>
        private void ExecuteCopyPath()
        {
            if (TreeView.SelectedPaths.Length != 1)
            {
                return;
            }

            try
            {
                ClipboardSecure.SetText(TreeView.SelectedPaths[0].ToString());
            }
            catch (Exception ex)
            {
                Log.Warn("Copy path failed!", ex);
            }
        }
        #endregion

        #region CheckAll command

        private bool _CanCheckAll;

        public bool CanCheckAll
        {
            get
            {
                return this._CanCheckAll;
            }

            set
            {
                this.Set(ref this._CanCheckAll, value, "CanCheckAll");
            }
        }

        private bool _CanUncheckAll;

        public bool CanUncheckAll
        {
            get
            {
                return this._CanUncheckAll;
            }

            set
            {
                this.Set(ref this._CanUncheckAll, value, "CanUncheckAll");
            }
        }

        /// <summary>
        /// Ignores the selection and clears the tree's checked paths.
        /// </summary>
        protected virtual void ExecuteUncheckAll()
        {
            this.TreeView.ClearCheckedPaths();
        }

        private bool _ShowCheckAll;

        public bool ShowCheckAll
        {
            get
            {
                return this._ShowCheckAll;
            }

            set
            {
                this.Set(ref this._ShowCheckAll, value, "ShowCheckAll");
            }
        }

        private bool _ShowUncheckAll;

        public bool ShowUncheckAll
        {
            get
            {
                return this._ShowUncheckAll;
            }

            set
            {
                this.Set(ref this._ShowUncheckAll, value, "ShowUncheckAll");
            }
        }

        /// <summary>
        /// Checks only the selected paths, unlike uncheck-all, which is not limited to the
        /// selection.
        /// </summary>
        private void ExecuteCheckAll()
        {
            this.TreeView.SetCheckedPathRange(this.TreeView.SelectedPaths, true, false);
        }

        #endregion CheckAll command

        #region EditRawData command

        private bool _CanEditRawData;

        public bool CanEditRawData
        {
            get
            {
                return this._CanEditRawData;
            }
            protected set
            {
                this.Set(ref this._CanEditRawData, value, "CanEditRawData");
            }
        }

        /// <summary>
        /// Returning null means no extra actions. Both the tree callback and EditRawDataForItem
        /// call this.
        /// </summary>
        protected virtual List<IRawDataActionItem> GetRawDataActionsForPath(PathInformation path)
        {
            return null;
        }

        /// <summary>
        /// Does nothing without a raw-data model. The node from Model[path] is used without a null
        /// check, so the path must resolve. Parts get a part target and every other type a
        /// characteristic target. A root with a blank name is titled with the connection name.
        /// Read-only mode turns off every editor mode, otherwise schema upload, default action and
        /// ad hoc upload are enabled.
        /// </summary>
        private void EditRawDataForItem(PathInformation path, bool readOnly = false)
        {
            if (this.Model.RawDataModel == null)
            {
                return;
            }

            var node = this.Model[path];
            var rawDataActions = GetRawDataActionsForPath(path);

            var entity = node.Type == InspectionPlanEntity.Part
                ? RawDataTargetEntity.CreateForPart(node.Uuid)
                : RawDataTargetEntity.CreateForCharacteristic(node.Uuid);
            var title = node.Name;
            if (path.IsRoot && string.IsNullOrWhiteSpace(title))
            {
                title = this.Model.Connection.Name;
            }
            var rawDataEditorViewModel = new RawDataEditorViewModel(
                this.Model.RawDataModel,
                entity,
                title,
                this.Notifications,
                readOnly
                    ? RawDataEditorModes.None
                    : RawDataEditorModes.EnableSchemaUpload | RawDataEditorModes.EnableDefaultAction | RawDataEditorModes.EnableAdHocUpload,
                rawDataActions
            );

            this.Messenger.RequestView(rawDataEditorViewModel, false);
        }

        /// <summary>
        /// Both raw-data handlers need exactly one selected path and a live connection; they differ
        /// only in read-only mode.
        /// </summary>
        private void ExecuteViewRawData()
        {
            var paths = this.TreeView.SelectedPaths;
            if (paths.Length != 1 || this.Model.Connection == null || !this.Model.IsConnected)
            {
                return;
            }

            this.EditRawDataForItem(paths[0], readOnly: true);
        }

        private void ExecuteEditRawData()
        {
            var paths = this.TreeView.SelectedPaths;
            if (paths.Length != 1 || this.Model.Connection == null || !this.Model.IsConnected)
            {
                return;
            }

            this.EditRawDataForItem(paths[0]);
        }
        #endregion EditRawData command

        #region Edit/View entry command

        private bool _CanEditEntry;
        private bool _ShowEditEntry;

        public bool CanEditEntry
        {
            get
            {
                return this._CanEditEntry;
            }
            protected set
            {
                this.Set(ref this._CanEditEntry, value, "CanEditEntry");
            }
        }

        public bool ShowEditEntry
        {
            get
            {
                return this._ShowEditEntry;
            }
            protected set
            {
                this.Set(ref this._ShowEditEntry, value, "ShowEditEntry");
            }
        }
        private bool _CanViewEntry;

        public bool CanViewEntry
        {
            get
            {
                return this._CanViewEntry;
            }
            protected set
            {
                this.Set(ref this._CanViewEntry, value, "CanViewEntry");
            }
        }

        private bool _ShowViewEntry;

        public bool ShowViewEntry
        {
            get
            {
                return this._ShowViewEntry;
            }
            protected set
            {
                this.Set(ref this._ShowViewEntry, value, "ShowViewEntry");
            }
        }

        /// <summary>
        /// Opens the first selected path, since RefreshMenu disables editing when several are
        /// selected. Parts get a PartViewModel and every other type a CharacteristicViewModel; the
        /// editor opens writable.
        /// </summary>
        protected virtual void ExecuteEditEntry()
        {
            if (TreeView.SelectedPaths.Length == 0)
            {
                return;
            }

            var node = Model[TreeView.SelectedPaths[0]];
            IAttributeValueProviderViewModel attributeValueProvider;
            if (node.Type == InspectionPlanEntity.Part)
            {
                attributeValueProvider = new PartViewModel(node, Model);
            }
            else
            {
                attributeValueProvider = new CharacteristicViewModel(node, Model, false);
            }
            var vm = new AttributeValueProviderEditorViewModel(Model, attributeValueProvider, Notifications, false);

            Messenger.RequestView(vm);
        }

        /// <summary>
        /// Mirrors ExecuteEditEntry with read-only flags. RefreshMenu leaves viewing enabled for
        /// multiple selections, and then the first selected path is shown.
        /// </summary>
        protected virtual void ExecuteViewEntry()
        {
            if (TreeView.SelectedPaths.Length == 0)
            {
                return;
            }

            var node = Model[TreeView.SelectedPaths[0]];
            IAttributeValueProviderViewModel attributeValueProvider;
            if (node.Type == InspectionPlanEntity.Part)
            {
                attributeValueProvider = new PartViewModel(node, Model, isReadOnly: true);
            }
            else
            {
                attributeValueProvider = new CharacteristicViewModel(node, Model, true);
            }
            var vm = new AttributeValueProviderEditorViewModel(Model, attributeValueProvider, Notifications, true);

            Messenger.RequestView(vm);
        }
        #endregion Edit/View entry command

        #region ShowSearch command
        /// <summary>
        /// Hidden only for a single selected characteristic; the next EnableMenu call shows it
        /// again.
        /// </summary>
        private bool _ShowSearch;

        public bool ShowSearch
        {
            get
            {
                return this._ShowSearch;
            }
            private set
            {
                this.Set(ref this._ShowSearch, value, "ShowSearch");
            }
        }
        #endregion ShowSearch command

        #region Paste from clipboard

        /// <summary>
        /// Does nothing unless the data carries the serialized plan format and exactly one path is
        /// selected, which becomes the paste target. Every check before the creation step aborts
        /// the whole paste with a notification. Nothing reaches the database before
        /// CreatePastedCharacteristics.
        /// </summary>
        protected async Task PasteDataObjectAsync(System.Windows.IDataObject data)
        {
            if (data == null || !data.GetDataPresent("SerializedInspectionPlanBaseArray") || TreeView.SelectedPaths.Length != 1)
            {
                return;
            }

            var selectedPath = TreeView.SelectedPaths[0];

            // deserialize the copied inspection plan objects.
            var copiedItems = new List<InspectionPlanBase>(SerializationHelper
                .GetObject<DataService.Soap.InspectionPlanBase[]>((string)data.GetData("SerializedInspectionPlanBaseArray"))
                .Select(p => p.ToRest()));
            // The ACL format is optional, and without it an empty map is used. Keys are each ACL's
            // part path, and they are moved with every path change below so each ACL follows its
            // entity.
            var serializedCopiedAcls = (string)data.GetData("SerializedCopiedAclsArray");
            var copiedAcls = serializedCopiedAcls != null
                ? SerializationHelper.GetObject<QdbSecurityService.Acl[]>(serializedCopiedAcls).ToDictionary(acl => acl.Part.Path.ToRest())
                : new Dictionary<PathInformation, QdbSecurityService.Acl>();

            // sort by depth
            copiedItems.Sort(PathDepthComparer.Comparison);

            // newItems holds entities to create, and itemsToBeResolved holds entities whose target
            // path already exists. conflictedItems maps a copied entity to the conflicting
            // ancestor it depends on.
            var newItems = new HashSet<InspectionPlanBase>();
            var itemsToBeResolved = new List<InspectionPlanBase>();
            var conflictedItems = new Dictionary<InspectionPlanBase, PathInformation>();

            foreach (var item in copiedItems)
            {
                // check for invalid paste (part below characteristic)
                if (selectedPath.Type == InspectionPlanEntity.Characteristic && item.Path.Any(pathElement => pathElement.Type != InspectionPlanEntity.Characteristic))
                {
                    // A characteristic target only accepts paths made entirely of characteristics.
                    // A single part anywhere in one copied path aborts the paste.
                    Notifications.Error(ResourceHelper.Get(typeof(InspectionPlanEditorMenuViewModel), "PasteNoCharError_Text"), true);
                    return;
                }

                // Each copy gets a fresh UUID and its path is re-rooted under the target. For
                // example, /P1/C1 pasted onto /Plan becomes /Plan/P1/C1.
                item.Uuid = Guid.NewGuid();
                var oldPath = item.Path;
                var newPath = selectedPath + item.Path;
                item.Path = newPath;
                if (copiedAcls.TryGetValue(oldPath, out var acl))
                {
                    copiedAcls.Remove(oldPath);
                    copiedAcls.Add(newPath, acl);
                }

                // The lookup service may correct the entity types along the path. Any difference
                // means the pasted types clash with the existing plan; the error names both types
                // and the paste stops.
                var newPathFixed = LookupServiceAdapter.CreateLookupService(Model).CorrectPath(newPath);
                if (newPath != newPathFixed)
                {
                    Notifications.Error(ResourceHelper.Format<InspectionPlanEditorMenuViewModel>("PasteTypeChangeError_Text", newPathFixed, ResourceHelper.Get<DataProvider>(newPath.Type.ToString()), ResourceHelper.Get<DataProvider>(newPathFixed.Type.ToString())), true);
                    return;
                }

                // If the model already has an entity at the new path, the copy takes over its UUID
                // and becomes a conflict for the user to resolve. Otherwise it is new.
                var existing = Model[item.Path];
                if (existing == null)
                {
                    newItems.Add(item);
                }
                else
                {
                    item.Uuid = existing.Uuid;
                    itemsToBeResolved.Add(item);
                }
            }

            // Remove child paths and double paths.
            var resolvablePaths = new HashSet<PathInformation>(itemsToBeResolved.Select(i => i.Path).RemoveChildPathsAndDoublePaths());

            // Check which items are conflicting with existing items.
            // Each conflicting item has to be replaced by its parent, which is not conflicting.
            foreach (var item in copiedItems)
            {
                // Copied entities below a topmost conflicting path are mapped to that path, so
                // skipping the conflict drops its whole subtree. With /T/P existing and /T/P and
                // /T/P/C copied, resolvablePaths holds /T/P and /T/P/C maps to it.
                if (!resolvablePaths.Contains(item.Path))
                {
                    var resolvingPath = resolvablePaths.FirstOrDefault(p => item.Path.IsBelow(p));
                    if (resolvingPath != null)
                    {
                        conflictedItems.Add(item, resolvingPath);
                    }
                }
            }

            // Resolve conflicts!
            if (itemsToBeResolved.Count > 0)
            {
                // Show conflict resolution window and hand us a list of items to be overwritten
                var conflictViewModel = new PasteConflictViewModel(Model, itemsToBeResolved.OrderBy(i => i.Path.ToString()).ToList(), selectedPath);
                // The user's choices come back in conflictViewModel.Items. Any result other than
                // true aborts before anything is created.
                var doPaste = Messenger.RequestView(conflictViewModel);
                if (doPaste != true)
                {
                    return;
                }

                // Ignore or rename.
                foreach (var item in conflictViewModel.Items.Where(i => i.IsEnabled && i.Solution == PasteConflictSolution.Rename).Select(i => i.Model).ToList())
                {
                    PathInformation newPath;
                    int i = 1;
                    // Loop until new name is found.
                    do
                    {
                        // Appends the DuplicateNameExtension resource, formatted with 1, then 2
                        // and so on, to the name. The loop keeps counting until the model has no
                        // entity at the candidate path.
                        newPath = item.Path.ParentPath + new PathInformation(
                            new PathElement(
                                    item.Path.Type,
                                    item.Path.Name + ResourceHelper.Format<InspectionPlanEditorMenuViewModel>("DuplicateNameExtension", i.ToString())));
                        i++;
                    }
                    while (Model[newPath] != null);

                    // Update ACL paths.
                    var oldPath = item.Path;
                    // The ACL key follows the rename, as it did for the re-rooting above.
                    item.Path = newPath;
                    if (copiedAcls.TryGetValue(oldPath, out var acl))
                    {
                        copiedAcls.Remove(oldPath);
                        copiedAcls.Add(newPath, acl);
                    }

                    // Assign new uuid.
                    item.Uuid = Guid.NewGuid();
                    newItems.Add(item);

                    // Update children to use new path.
                    var children = copiedItems.Where(c => c.Path.IsBelow(oldPath) && c.Path != oldPath).ToArray();
                    // Every copied descendant of the renamed entity, whether new or conflicting,
                    // is re-rooted under the new path. Each gets a fresh UUID and becomes new,
                    // because its parent is now a new entity.
                    foreach (var child in children)
                    {
                        newItems.Remove(child);
                        itemsToBeResolved.Remove(child);
                        var originalPath = child.Path;
                        child.Path = newPath + child.Path.RelativeTo(oldPath);
                        if (copiedAcls.TryGetValue(originalPath, out var childAcl))
                        {
                            copiedAcls.Remove(originalPath);
                            copiedAcls.Add(child.Path, childAcl);
                        }

                        child.Uuid = Guid.NewGuid();
                        newItems.Add(child);
                    }

                    // Fix measurement points 
                    if (item.Path.Type == InspectionPlanEntity.Characteristic)
                    {
                        // Update the child path of a measurement point to use the new name
                        foreach (var child in children)
                        {
                            // Paths are taken relative to the renamed characteristic. A leading
                            // element that fits the measurement-point child pattern and carries
                            // the old base name gets the new name substituted. Substitution
                            // continues over such leading elements and stops for good at the first
                            // element that does not match.
                            var childPath = child.Path.RelativeTo(item.Path);
                            var newChildPath = new List<PathElement>();
                            bool isFirst = true;
                            foreach (var element in childPath)
                            {
                                var oldName = MeasurementPointHelper.GetBaseName(element.Value);
                                if (isFirst && MeasurementPointHelper.MatchesMeasurementPointChildNamePattern(element.Value) && oldName == oldPath.Name)
                                {
                                    newChildPath.Add(new PathElement(element.Type, element.Value.Replace(oldName, item.Path.Name)));
                                }
                                else
                                {
                                    isFirst = false;
                                    newChildPath.Add(element);
                                }
                            }

                            child.Path = item.Path + new PathInformation(newChildPath);
                        }
                    }

                    // The renamed entity no longer overwrites anything. Whatever remains in
                    // itemsToBeResolved after this loop and the skip loop is overwritten.
                    itemsToBeResolved.Remove(item);
                }

                // Remove skipped items.
                foreach (var item in conflictViewModel.Items.Where(i => !i.IsEnabled || i.Solution == PasteConflictSolution.Skip).Select(i => i.Model).ToList())
                {
                    // Skipped or disabled conflicts leave the overwrite list, and every copied
                    // entity mapped to them in conflictedItems leaves the creation list.
                    itemsToBeResolved.Remove(item);

                    // Remove skipped item and all child items.
                    foreach (var resolvableItem in conflictedItems.Where(p => p.Value == item.Path).Select(p => p.Key).ToArray())
                    {
                        newItems.Remove(resolvableItem);
                    }
                }
            }

            // Stops when there is nothing to create or overwrite, for example when every conflict
            // was skipped and nothing was new.
            if (newItems.Count + itemsToBeResolved.Count < 1)
            {
                return;
            }

            try
            {
                // Creation happens in the overridable hook. A failure there is logged and
                // reported, but the ACL step below still runs.
                await CreatePastedCharacteristics(selectedPath, newItems, itemsToBeResolved);
            }
            catch (Exception ex)
            {
                Log.Warn(ResourceHelper.GetInvariant(typeof(InspectionPlanEditorMenuViewModel), "OperationFailed"), ex);
                Notifications.Error(ResourceHelper.Get(typeof(InspectionPlanEditorMenuViewModel), "OperationFailed") + "\n\n" + ex.GetBaseException().Message, true);
            }

            // Copy ACLs in database
            try
            {
                if (copiedAcls != null && copiedAcls.Count > 0)
                {
                    // A database connection is opened only when copied ACLs exist. The finally
                    // disposes it, including on the early return when the database has no security
                    // service.
                    var qdb = this.Model.QualityDatabaseFactory.CreateQualityDatabase(this.Model.Connection, this.LoginRequestHandler, DatabaseConnectionTimeouts.DefaultTimeout);

                    try
                    {
                        if (qdb.SecurityService == null)
                        {
                            return;
                        }

                        // Load all ACLs.
                        var aclsToBeUpdated = new List<QdbSecurityService.MutableAcl>();
                        // ACLs are read after creation, and each new entity is looked up by its
                        // new UUID. Only new entities that have an ACL in the database take part;
                        // overwritten entities are not merged.
                        var securityObjects = SecurityObjects.FetchFrom(qdb.SecurityService);
                        foreach (var item in newItems)
                        {
                            // Only for parts.
                            var acl = securityObjects.GetAclForPart(item.Uuid);
                            if (acl != null)
                            {
                                var oldPath = item.Path;

                                if (copiedAcls.TryGetValue(oldPath, out var sourceAcl))
                                {
                                    // Merge ACLs
                                    if (sourceAcl.Aces != null && acl.Aces != null)
                                    {
                                        // Copied entries come first, followed by the existing
                                        // ones. If either side has no entries, the copied side
                                        // replaces the existing entries outright.
                                        acl.Aces = sourceAcl.Aces.Concat(acl.Aces).ToArray();
                                    }
                                    else
                                    {
                                        acl.Aces = sourceAcl.Aces;
                                    }

                                    // The modified ACL entries are stored in the database when their ACL is saved.
                                    aclsToBeUpdated.Add(acl.ToMutableAcl());
                                }
                            }
                        }

                        // Sent once for all collected ACLs, even when none matched.
                        qdb.SecurityService.UpdateAcls(new QdbSecurityService.UpdateAclChanges { changes = aclsToBeUpdated.ToArray() });
                    }
                    finally
                    {
                        qdb?.Dispose();
                    }

                    // Refresh viewmodels.
                    await this.Model.FetchSecurityInformationAsync(this.TreeView, this.Model.QualityDatabaseFactory, this.LoginRequestHandler);
                    // After the update, security information is fetched again and then the tree is
                    // refreshed through its dispatcher. A failure anywhere in this step is logged
                    // and reported like a creation failure.
                    this.TreeView.Dispatcher.CheckBeginInvokeOnUI(() => this.TreeView.Refresh());
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ResourceHelper.GetInvariant(typeof(InspectionPlanEditorMenuViewModel), "OperationFailed"), ex);
                Notifications.Error(ResourceHelper.Get(typeof(InspectionPlanEditorMenuViewModel), "OperationFailed") + "\n\n" + ex.GetBaseException().Message, true);
            }
        }

        /// <summary>
        /// The base returns a completed task and creates nothing. Overrides receive the target
        /// path, the new entities, and the entities that overwrite existing ones and already carry
        /// their UUIDs.
        /// </summary>
        protected virtual Task CreatePastedCharacteristics(PathInformation parentPath, ICollection<InspectionPlanBase> newItems, ICollection<InspectionPlanBase> existingItems)
        {
            return Task.FromResult(0);
        }
        #endregion Paste from clipboard

        #region Dispose

        /// <summary>
        /// After this, tree events no longer trigger menu refreshes.
        /// </summary>
        public void Dispose()
        {
            this._Subscription?.Dispose();
        }
        #endregion Dispose
    }
}

/*
 * Wraps one audit build phase model for editing: scalar setters write straight into the model and
 * raise change notifications, while the audit function and user-defined bundle wrappers sit in
 * observable collections that are written back to the model as whole lists whenever they change. A
 * shared change tracker watches this object's listed properties and every attached child, and any
 * change it reports refreshes DisplayName, which shows a leading asterisk while edits are pending.
 * Commands edit nominal measurement points through a requested dialog, copy and paste one column
 * of function values matched by function name, and add or remove bundles. Cleanup detaches the
 * children that are still in the collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
    public class AuditBuildPhaseViewModel : ViewModelBase<AuditBuildPhase>
    {
        #region constructor

        /// <summary>
        /// Order matters here. The tracker and its Changed handler exist before anything is
        /// attached. The children are wrapped and attached before the collection handlers are
        /// hooked, so the initial fill does not rewrite the model lists. Reset runs last, so the
        /// tracker starts from the fully loaded state.
        /// </summary>
        public AuditBuildPhaseViewModel(AuditBuildPhase buildPhase) : base(buildPhase)
        {
            ChangeTracker = new ViewModelChangeTracker();
            Notifications = new NotificationCollection();

            ChangeTracker.Changed += ChangeTracker_Changed;

            SetupChangeTracking();

            // Children are wrapped in model order, so the wrappers line up with the model lists
            // they are later written back to.
            foreach (var f in Model.AuditFunctions)
            {
                var vm = new AuditFunctionViewModel(f);
                ChangeTracker.Attach(vm);
                _AuditFunctions.Add(vm);
            }

            foreach (var b in Model.UserDefinedAuditBundles)
            {
                var vm = new AuditBundleViewModel(b);
                ChangeTracker.Attach(vm);

                _AuditBundles.Add(vm);
            }

            _AuditFunctions.CollectionChanged += AuditFunctions_CollectionChanged;
            _AuditBundles.CollectionChanged += AuditBundles_CollectionChanged;

            ChangeTracker.Reset();
        }
        #endregion

        #region commands

        /// <summary>
        /// Each read of these command properties returns a new RelayCommand instance, and the
        /// parameter is the row or column the command is invoked for.
        /// </summary>
        public ICommand SetNominalMeasPointsCommand
        {
            get { return new RelayCommand<AuditFunctionViewModel>(ExecuteSetNominalMeasPointsCommand); }
        }

        public ICommand CopyGroupColumnCommand
        {
            get { return new RelayCommand<string>(ExecuteCopyGroupColumnCommand); }
        }

        public ICommand PasteGroupColumnCommand
        {
            // Paste is enabled only after a copy, and only for the same column key. For example,
            // after copying Weight the Weight paste is enabled while Group stays disabled.
            get { return new RelayCommand<string>(ExecutePasteGroupColumnCommand, z => _CopyPasteList.HasValue && _CopyPasteList.Value.Key == z); }
        }

        public ICommand DeleteAuditBundleCommand
        {
            get { return new RelayCommand<AuditBundleViewModel>(ExecuteDeleteAuditBundle); }
        }

        public ICommand AddAuditBundleCommand
        {
            // Adding is enabled only while the phase uses user-defined bundles; deleting has no
            // such condition.
            get { return new RelayCommand(ExecuteAddAuditBundle, () => AuditBundleMode == AuditBundleMode.UserdefinedBundles); }
        }
        #endregion

        #region Properties

        public IMessenger Messenger
        {
            get { return MessengerInstance; }
        }

        public ObservableCollection<AuditFunctionViewModel> AuditFunctions
        {
            get { return _AuditFunctions; }
        }
        
        public ObservableCollection<AuditBundleViewModel> AuditBundles
        {
            get { return _AuditBundles; }
        }

        /// <summary>
        /// The scalar properties below share one pattern: return early when the value equals the
        /// model's, otherwise write the model and raise PropertyChanged under the same names that
        /// SetupChangeTracking hands to the tracker.
        /// </summary>
        public AuditBundleMode AuditBundleMode
        {
            get { return Model.AuditBundleMode; }
            set
            {
                if (Equals(value, Model.AuditBundleMode))
                {
                    return;
                }

                Model.AuditBundleMode = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Names returned here are merged into the tracked set, and the base returns none. It is
        /// read from the constructor, so an override runs before a subclass constructor body and
        /// must not depend on fields that body sets.
        /// </summary>
        protected virtual string[] PropertiesToTrack
        {
            get { return new string[] {}; }
        }

        #endregion

        public NotificationCollection Notifications { get; private set; }
        public ViewModelChangeTracker ChangeTracker { get; private set; }

        /// <summary>
        /// Recomputed on each read from an asterisk (when the tracker reports changes or the phase
        /// is newly added), the localized BuildPhase text and the quoted description. For example,
        /// a description of Ramp-up with pending edits gives *&lt;BuildPhase text&gt; "Ramp-up".
        /// </summary>
        public string DisplayName
        {
            get
            {
                var buildPhase = ResourceHelper.Get<AuditGradesManagementViewModel>("BuildPhase");
                return (ChangeTracker.IsChanged || IsJustAdded ? "*" : "") + buildPhase + " " + "\"" + Description + "\"";
            }
        }

        bool _IsJustAdded;

        /// <summary>
        /// Setting this refreshes DisplayName, so the asterisk can appear even while the tracker
        /// reports no change.
        /// </summary>
        public bool IsJustAdded
        {
            get { return _IsJustAdded; }
            set
            {
                if (Set(ref _IsJustAdded, value))
                {
                    RaisePropertyChanged(() => DisplayName);
                }
            }
        }

        public string Description
        {
            get { return Model.BuildPhaseName; }
            set
            {
                if (Equals(value, Model.BuildPhaseName))
                {
                    return;
                }

                Model.BuildPhaseName = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => DisplayName);
            }
        }

        /// <summary>
        /// DateRange is derived from both dates, so each date setter also notifies it.
        /// </summary>
        public DateTime StartDate
        {
            get { return Model.StartTime; }
            set
            {
                if (Equals(value, Model.StartTime))
                {
                    return;
                }

                Model.StartTime = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => DateRange);
            }
        }

        public DateTime EndDate
        {
            get { return Model.EndTime; }
            set
            {
                if (Equals(value, Model.EndTime))
                {
                    return;
                }

                Model.EndTime = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => DateRange);
            }
        }

        public string DateRange
        {
            // Uses the current culture's year-month pattern, so days and times are dropped and two
            // dates in the same month give the same text.
            get { return string.Format("{0:Y} - {1:Y}", StartDate, EndDate); }
        }

        public double DesiredStartGrade
        {
            get { return Model.DesiredStartGrade; }
            set
            {
                if (Equals(value, Model.DesiredStartGrade))
                {
                    return;
                }

                Model.DesiredStartGrade = value;
                RaisePropertyChanged();
            }
        }

        public double DesiredEndGrade
        {
            get { return Model.DesiredEndGrade; }
            set
            {
                if (Equals(value, Model.DesiredEndGrade))
                {
                    return;
                }

                Model.DesiredEndGrade = value;
                RaisePropertyChanged();
            }
        }

        public double OutlierFactor
        {
            get { return Model.OutlierFactor; }
            set
            {
                if (Equals(value, Model.OutlierFactor))
                {
                    return;
                }

                Model.OutlierFactor = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// YellowRangePercent and EndYellowStatus each notify the other after writing the model, so
        /// bindings to both re-read their values whenever either one is edited.
        /// </summary>
        public double YellowRangePercent
        {
            get { return Model.YellowRange; }
            set
            {
                if (Equals(value, Model.YellowRange))
                {
                    return;
                }

                Model.YellowRange = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => EndYellowStatus);
            }
        }

        public double EndYellowStatus
        {
            get { return Model.EndYellowStatus; }
            set
            {
                if (Equals(value, Model.EndYellowStatus))
                {
                    return;
                }

                Model.EndYellowStatus = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => YellowRangePercent);
            }
        }

        public int RedRangeOutlierCount
        {
            get { return Model.RedRangeOutlierCount; }
            set
            {
                if (Equals(value, Model.RedRangeOutlierCount))
                {
                    return;
                }

                Model.RedRangeOutlierCount = value;
                RaisePropertyChanged();
            }
        }

        public int NegativeRangeOutlierCount
        {
            get { return Model.NegativeRangeOutlierCount; }
            set
            {
                if (Equals(value, Model.NegativeRangeOutlierCount))
                {
                    return;
                }

                Model.NegativeRangeOutlierCount = value;
                RaisePropertyChanged();
            }
        }

        public int YellowThresholdTrendElement
        {
            get { return Model.YellowThresholdTrendElement; }
            set
            {
                if (Equals(value, Model.YellowThresholdTrendElement))
                {
                    return;
                }

                Model.YellowThresholdTrendElement = value;
                RaisePropertyChanged();
            }
        }

        public MissingMeaspointStrategy MissingMeaspointStrategy
        {
            get { return Model.MissingMeaspointStrategy; }
            set
            {
                if (Equals(value, Model.MissingMeaspointStrategy))
                {
                    return;
                }

                Model.MissingMeaspointStrategy = value;
                RaisePropertyChanged();
            }
        }

        public ICollection<MissingMeaspointStrategy> AvailableMissingMeaspointStrategies
        {
            // Built fresh on every read from the enum's declared values, in declaration order.
            get { return Enum.GetValues(typeof (MissingMeaspointStrategy)).OfType<MissingMeaspointStrategy>().ToList(); }
        }

        #region private methods

        /// <summary>
        /// Applies the dialog result only when the dialog returns true; a null or false result
        /// changes nothing. For a single function, the new list is assigned and then sorted in
        /// place. The getter returns the model's list, so the sort always acts on what the model
        /// holds. With EditAllFunctions, GetAuditNominalMeasPoints is called once per function and
        /// is not sorted here.
        /// </summary>
        void ExecuteSetNominalMeasPointsCommand(AuditFunctionViewModel auditFunction)
        {
            var vm = new AuditNominalMeasurementPointsViewModel(auditFunction.Model, Description);
            var result = Messenger.RequestView(vm);

            if (!result.GetValueOrDefault())
            {
                return;
            }

            if (!vm.EditAllFunctions)
            {
                auditFunction.NominalMeasPoints = vm.GetAuditNominalMeasPoints();
                auditFunction.NominalMeasPoints.Sort(new AuditNominalMeasPointComparer());
            }
            else
            {
                foreach (var function in AuditFunctions)
                {
                    function.NominalMeasPoints = vm.GetAuditNominalMeasPoints();
                }
            }
        }

        /// <summary>
        /// Replaces any earlier snapshot with one column of every function, keyed by function name.
        /// Two functions with the same name make Dictionary.Add throw partway through. An unknown
        /// key still stores an empty snapshot under that key, so a later paste with that key does
        /// nothing.
        /// </summary>
        void ExecuteCopyGroupColumnCommand(string key)
        {
            _CopyPasteList = new KeyValuePair<string, Dictionary<string, object>>(key, new Dictionary<string, object>());

            foreach (var function in AuditFunctions)
            {
                switch (key)
                {
                    case "Group": _CopyPasteList.Value.Value.Add(function.Name, function.Group); break;
                    case "Weight": _CopyPasteList.Value.Value.Add(function.Name, function.Weight); break;
                    case "Comment": _CopyPasteList.Value.Value.Add(function.Name, function.Comment); break;
                    case "NominalMeasPointsEditString": _CopyPasteList.Value.Value.Add(function.Name, function.NominalMeasPointsEditString); break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Writes the snapshot back by function name. A function added or renamed since the copy
        /// has no entry and keeps its value.
        /// </summary>
        void ExecutePasteGroupColumnCommand(string key)
        {
            // This is the same test as the command's CanExecute, so a direct call with another key
            // does nothing.
            if (_CopyPasteList.HasValue && _CopyPasteList.Value.Key == key)
            {
                foreach (var function in AuditFunctions)
                {
                    if (!_CopyPasteList.Value.Value.ContainsKey(function.Name))
                    {
                        continue;
                    }

                    switch (key)
                    {
                        case "Group": function.Group = (string) _CopyPasteList.Value.Value[function.Name]; break;
                        // The stored object is the boxed double taken from Weight during the copy,
                        // so this unboxing cast matches it.
                        case "Weight": function.Weight = (double)_CopyPasteList.Value.Value[function.Name]; break;
                        case "Comment": function.Comment = (string)_CopyPasteList.Value.Value[function.Name]; break;
                        case "NominalMeasPointsEditString": function.NominalMeasPointsEditString = (string)_CopyPasteList.Value.Value[function.Name]; break;
                        default: break;
                    }
                }
            }
        }

        /// <summary>
        /// Any add, remove, move or replace rebuilds the model's whole list from the wrappers in
        /// their current order. It then raises the same refresh as a tracker change, so DisplayName
        /// and ChangeTracker bindings update.
        /// </summary>
        void AuditFunctions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Model.AuditFunctions = _AuditFunctions.Select(a => a.Model).ToList();
            ChangeTracker_Changed(this, EventArgs.Empty);
        }

         /// <summary>
         /// This is the path by which bundle adds and deletes reach Model.UserDefinedAuditBundles.
         /// </summary>
         void AuditBundles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
         {
             Model.UserDefinedAuditBundles = _AuditBundles.Select(a => a.Model).ToList();
             ChangeTracker_Changed(this, EventArgs.Empty);
         }

         /// <summary>
         /// Picks the first free name of the form base text plus number, compared
         /// case-insensitively. With a base text of Bundle and existing names Bundle1 and BUNDLE2,
         /// the loop tries 1 and 2 and settles on Bundle3. The new bundle spans the phase's own
         /// start and end times. It is attached to the tracker before the add, which fires the
         /// collection handler that updates the model.
         /// </summary>
         void ExecuteAddAuditBundle()
         {
             var baseName = ResourceHelper.Get<AuditBuildPhaseViewModel>("Bundle");
             int number = 1;
             var name = baseName + number.ToString();

             var existingNames = _AuditBundles.Select(vm => vm.Model.Name).ToArray();
             while (existingNames.Contains(name, StringComparer.OrdinalIgnoreCase))
             {
                 number++;
                 name = baseName + number.ToString();
             }

             var vm = new AuditBundleViewModel(AuditBundle.CreateCustomBundle(name, Model.StartTime, this.Model.EndTime));
             ChangeTracker.Attach(vm);
             AuditBundles.Add(vm);
         }

         /// <summary>
         /// A null entry is ignored. An entry not in the collection is not removed, so no
         /// collection change is raised.
         /// </summary>
         void ExecuteDeleteAuditBundle(AuditBundleViewModel entry)
         {
             if (entry != null)
             {
                 _AuditBundles.Remove(entry);
             }
         }
         #endregion

        /// <summary>
        /// Detaches only the children that are in the collections at this point, after the base
        /// cleanup has run.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            foreach (var function in _AuditFunctions)
            {
                ChangeTracker.Detach(function);
            }

            foreach (var bundle in _AuditBundles)
            {
                ChangeTracker.Detach(bundle);
            }
        }

        /// <summary>
        /// Shared by the tracker event and both collection handlers. It refreshes the asterisk in
        /// DisplayName and lets bindings re-read the ChangeTracker object itself.
        /// </summary>
        void ChangeTracker_Changed(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => DisplayName);
            RaisePropertyChanged(() => ChangeTracker);
        }

        /// <summary>
        /// A property missing from this list is not passed to the tracker even though its setter
        /// raises PropertyChanged. Union drops duplicates, so a subclass that also returns
        /// Description adds nothing.
        /// </summary>
        void SetupChangeTracking()
        {
            IEnumerable<string> propertiesToTrack = new[]
                                                                  {
                                                                      "IsJustAdded",
                                                                      "Description",
                                                                      "StartDate",
                                                                      "EndDate",
                                                                      "DesiredStartGrade",
                                                                      "DesiredEndGrade",
                                                                      "OutlierFactor",
                                                                      "YellowRangePercent",
                                                                      "EndYellowStatus",
                                                                      "RedRangeOutlierCount",
                                                                      "NegativeRangeOutlierCount",
                                                                      "YellowThresholdTrendElement",
                                                                      "MissingMeaspointStrategy",
                                                                      "AuditBundleMode"
                                                                  };
            if (PropertiesToTrack != null)
            {
                propertiesToTrack = propertiesToTrack.Union(PropertiesToTrack);
            }

            ChangeTracker.Attach(this, propertiesToTrack);
        }

        /// <summary>
        /// Null until the first copy. Key is the copied column name, and Value maps function name
        /// to the copied value.
        /// </summary>
        KeyValuePair<string, Dictionary<string, object>>? _CopyPasteList;
        /// <summary>
        /// Readonly, so the collection handlers subscribed in the constructor stay attached to the
        /// same instances that later adds and removes go through.
        /// </summary>
        readonly ObservableCollection<AuditFunctionViewModel> _AuditFunctions = new ObservableCollection<AuditFunctionViewModel>();
        readonly ObservableCollection<AuditBundleViewModel> _AuditBundles = new ObservableCollection<AuditBundleViewModel>();
    }
}

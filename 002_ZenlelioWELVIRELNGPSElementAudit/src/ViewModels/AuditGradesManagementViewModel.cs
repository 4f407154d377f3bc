using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Properties.AuditGrade;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
	/// <summary>
	/// Defines the view model of the audit grade management view.
	/// </summary>
	public class AuditGradesManagementViewModel : ViewModelBase<Report>
	{
		#region Fields

		private readonly AbstractInspectionPlanModel _InspectionPlanModel;

		private readonly ObservableCollection<AuditBuildPhaseViewModel> _AuditBuildPhases = new ObservableCollection<AuditBuildPhaseViewModel>();

		private bool _IsLoading;

		private bool _HasChanges;

		private bool _SupplierMode;

		private ListCollectionView _AuditBuildPhasesView;

		private NotificationCollection _Notifications = new NotificationCollection();

		private AuditBuildPhaseViewModel _SelectedAuditBuildPhase;

		private AuditGradeType _AuditGradeType;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AuditGradesManagementViewModel"/> class.
		/// </summary>
		/// <param name="report">The report.</param>
		public AuditGradesManagementViewModel(Report report, AbstractInspectionPlanModel inspectionPlanModel) : base(report)
		{
			// Any add, remove or clear of a build phase marks the setup as changed, so Load must
			// reset HasChanges after refilling the list.
			_AuditBuildPhases.CollectionChanged += AuditBuildPhases_CollectionChanged;
			_AuditBuildPhasesView = new ListCollectionView(_AuditBuildPhases);
			_InspectionPlanModel = inspectionPlanModel;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the <see cref="ICommand"/> to create a new build phase.
		/// </summary>
		public ICommand CreateBuildPhaseCommand => new RelayCommand(ExecuteCreateBuildPhaseCommand);

		/// <summary>
		/// Gets the <see cref="ICommand"/> to delete a build phase.
		/// </summary>
		public ICommand DeleteBuildPhaseCommand => new RelayCommand<AuditBuildPhaseViewModel>(ExecuteDeleteBuildPhaseCommand, buildPhase => SelectedBuildPhase != null);

		/// <summary>
		/// Gets the <see cref="ICommand"/> to duplicate a build phase.
		/// </summary>
		public ICommand DuplicateBuildPhaseCommand => new RelayCommand<AuditBuildPhaseViewModel>(ExecuteDuplicateBuildPhaseCommand, buildPhase => SelectedBuildPhase != null);

		/// <summary>
		/// Gets the <see cref="ICommand"/> to load the audit build phases defines by this report.
		/// </summary>
		public ICommand LoadAuditBuildPhasesCommand => new RelayCommand(ExecuteLoadAuditBuildPhasesCommand);

		/// <summary>
		/// Gets the <see cref="ICommand"/> to save the configuration.
		/// </summary>
		public ICommand SaveCommand => new RelayCommand(ExecuteSaveCommand, () => HasChanges);

		/// <summary>
		/// Gets the <see cref="ICommand"/> to save the configuration and close the view.
		/// </summary>
		public ICommand SaveAndCloseCommand => new RelayCommand(ExecuteSaveAndCloseCommand);

		/// <summary>
		/// Gets the <see cref="ICommand"/> to cancel and close the view.
		/// </summary>
		public ICommand CancelCommand => new RelayCommand<CancelEventArgs>(ExecuteCancelCommand);

		/// <summary>
		/// Gets the <see cref="ICommand"/> to import a configuration.
		/// </summary>
		public ICommand ImportCommand => new RelayCommand(ExecuteImportCommand);

		/// <summary>
		/// Gets the <see cref="ICommand"/> to export the current configuration.
		/// </summary>
		public ICommand ExportCommand => new RelayCommand(ExecuteExportCommand);

		/// <summary>
		/// Gets or sets a value indicating whether this instance is loading.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is loading; otherwise, <c>false</c>.
		/// </value>
		public bool IsLoading
		{
			get { return _IsLoading; }
			set { Set(ref _IsLoading, value); }
		}

		/// <summary>
		/// Gets or sets the audit build phases.
		/// </summary>
		/// <value>
		/// The audit build phases.
		/// </value>
		public ListCollectionView AuditBuildPhasesView
		{
			get { return _AuditBuildPhasesView; }
			set { Set(ref _AuditBuildPhasesView, value); }
		}

		/// <summary>
		/// Gets the messenger of this instance.
		/// </summary>
		public IMessenger Messenger => MessengerInstance;

		/// <summary>
		/// Gets or sets the notification collection.
		/// </summary>
		/// <value>
		/// The notification collection.
		/// </value>
		public NotificationCollection Notifications
		{
			get { return _Notifications; }
			set { Set(ref _Notifications, value); }
		}

		/// <summary>
		/// Gets or sets the selected build phase.
		/// </summary>
		/// <value>
		/// The selected build phase.
		/// </value>
		public AuditBuildPhaseViewModel SelectedBuildPhase
		{
			get { return _SelectedAuditBuildPhase; }
			set { Set(ref _SelectedAuditBuildPhase, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="AuditGradesManagementViewModel"/> has changes.
		/// </summary>
		/// <value>
		///   <c>true</c> if has changes; otherwise, <c>false</c>.
		/// </value>
		public bool HasChanges
		{
			get { return _HasChanges; }
			set
			{
				_HasChanges = value;
				RaisePropertyChanged(nameof(SaveCommand));
			}
		}

		/// <summary>
		/// Gets or sets the type of the audit grade.
		/// </summary>
		/// <value>
		/// The type of the audit grade.
		/// </value>
		public AuditGradeType AuditGradeType
		{
			get { return _AuditGradeType; }
			set
			{
				if (Set(ref _AuditGradeType, value))
				{
					HasChanges = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the supplier audit grade should be calculated.
		/// </summary>
		public bool SupplierMode
		{
			get { return _SupplierMode; }
			set
			{
				if (Set(ref _SupplierMode, value))
				{
					HasChanges = true;
				}
			}
		}

		/// <summary>
		/// Gets the available audit grade types.
		/// </summary>
		/// <value>
		/// The available audit grade types.
		/// </value>
		public IEnumerable<AuditGradeType> AvailableAuditGradeTypes => Enum.GetValues(typeof(AuditGradeType)).OfType<AuditGradeType>().ToList();

		#endregion

		#region Methods

		/// <summary>
		/// Wires the phase's change tracker and notifications to this view model; RemoveBuildPhase
		/// must undo both, or removed phases keep raising changes and messages. A null phase is
		/// ignored.
		/// </summary>
		private void AddBuildPhase(AuditBuildPhaseViewModel phase, bool select = false)
		{
			if (phase != null)
			{
				_AuditBuildPhases.Add(phase);
				phase.ChangeTracker.Changed += ChangeTracker_Changed;
				Notifications.Attach(phase.Notifications);
				if (select)
				{
					SelectedBuildPhase = phase;
				}
			}
		}

		private void ChangeTracker_Changed(object sender, EventArgs e)
		{
			HasChanges = true;
		}

		private void AuditBuildPhases_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			HasChanges = true;
		}

		/// <summary>
		/// Aligns the phase's audit functions with the function catalog: functions the catalog does
		/// not list are dropped, kept ones take their priority from the catalog, and catalog names
		/// not yet in the phase are appended. Does nothing when there is no connection or no
		/// catalog.
		/// </summary>
		private void FillAvailableAuditFunctions(AuditBuildPhase phase)
		{
			if (phase != null && _InspectionPlanModel.IsConnected)
			{
				var functionCatalog = CatalogCollectionExtensions.GetCatalogue(_InspectionPlanModel.Catalogs, 2805, _InspectionPlanModel.Configuration);

				if (functionCatalog != null)
				{
					// Names are matched without regard to case; a later entry with the same name
					// replaces an earlier one.
					var localAuditFunctions = new Dictionary<string, CatalogEntry>(StringComparer.OrdinalIgnoreCase);

					foreach (var functionCatalogEntry in functionCatalog.CatalogEntries)
					{
						var auditFunctionName = functionCatalogEntry.GetAttributeValue(4401);
						// Blank or whitespace-only names are skipped so they never become audit
						// functions.
						if (!string.IsNullOrEmpty(auditFunctionName) && auditFunctionName.Trim().Length > 0)
						{
							localAuditFunctions[auditFunctionName] = functionCatalogEntry;
						}
					}

					// Existing functions go in first, so a catalog name that is already present
					// keeps its function object instead of being replaced by a new empty one.
					var phaseAuditFunctions = new HashSet<AuditFunction>(new AuditFunctionComparer(false, AuditFunctionSortType.Custom));

					foreach (var function in phase.AuditFunctions)
					{
						if (localAuditFunctions.ContainsKey(function.Name))
						{
							function.Priority = localAuditFunctions[function.Name].GetAttributeValue(4402);

							phaseAuditFunctions.Add(function);
						}
					}

					foreach (var name in localAuditFunctions.Keys)
					{
						var newAuditFunction = new AuditFunction(name);

						if (!phaseAuditFunctions.Contains(newAuditFunction))
						{
							phaseAuditFunctions.Add(newAuditFunction);
						}
					}

					// The phase list is only replaced after the new set is complete, so the phase
					// is never left half filled.
					phase.AuditFunctions.Clear();

					phase.AuditFunctions.AddRange(phaseAuditFunctions);
				}
			}
		}

		private void ExecuteCreateBuildPhaseCommand()
		{
			// Picks the first free numbered name, such as prefix plus 1, then prefix plus 2,
			// comparing against existing phases with the model's own equality.
			var prefix = ResourceHelper.Get<AuditGradesManagementViewModel>(nameof(Properties.AuditGrade.Resources.BuildPhase));
			var suffix = 1;
			var buildPhase = new AuditBuildPhase
			{
				BuildPhaseName = prefix + suffix
			};

			while (_AuditBuildPhases.Select(vm => vm.Model).Contains(buildPhase))
			{
				suffix++;
				buildPhase.BuildPhaseName = prefix + suffix;
			}

			FillAvailableAuditFunctions(buildPhase);

			var phaseViewModel = new AuditBuildPhaseViewModel(buildPhase);

			AddBuildPhase(phaseViewModel, true);
			// Set after AddBuildPhase, so it happens once the phase is already in the list and
			// selected.
			phaseViewModel.IsJustAdded = true;
		}

		private void ExecuteDeleteBuildPhaseCommand(AuditBuildPhaseViewModel buildPhase)
		{
			if (buildPhase == null)
			{
				return;
			}

			RemoveBuildPhase(buildPhase);
		}

		private void ExecuteDuplicateBuildPhaseCommand(AuditBuildPhaseViewModel buildPhase)
		{
			if (buildPhase == null)
			{
				return;
			}

			// The copy is made through XML, so editing it does not affect the source phase.
			var clone = buildPhase.Model.XmlClone();

			// The copy suffix is appended again until the name is unique, so a second copy ends
			// with the suffix twice.
			while (_AuditBuildPhases.Select(vm => vm.Model).Contains(clone))
			{
				clone.BuildPhaseName = clone.BuildPhaseName + " " + ResourceHelper.Get<AuditGradesManagementViewModel>("Copy");
			}

			// Unlike a newly created phase, the copy is not selected.
			AddBuildPhase(new AuditBuildPhaseViewModel(clone) { IsJustAdded = true });
		}

		private void ExecuteLoadAuditBuildPhasesCommand()
		{
			// The configuration is loaded from a clone, so edits stay off the report until Save
			// writes them back.
			Load(InMemorySnapshot.Clone(AuditConfiguration.GetConfiguration(Model), null));
		}

		private void ExecuteSaveCommand()
		{
			SaveAuditConfiguration();
		}

		private void ExecuteSaveAndCloseCommand()
		{
			SaveAuditConfiguration();
			if (HasChanges)
			{
				return;
			}
			MessengerInstance.Send(new CloseViewMessage(true));
		}

		private void ExecuteCancelCommand(CancelEventArgs e)
		{
			MessengerInstance.Send(new CloseViewMessage(false));
		}

		private void RemoveBuildPhase(AuditBuildPhaseViewModel buildPhase)
		{
			_AuditBuildPhases.Remove(buildPhase);
			buildPhase.ChangeTracker.Changed -= ChangeTracker_Changed;
			Notifications.Detach(buildPhase.Notifications);
		}

		private void SaveAuditConfiguration()
		{
			try
			{
				AuditConfiguration.SetConfiguration(Model, GetResult());

				// Each change tracker is cleared so that old edits do not set HasChanges again.
				_AuditBuildPhases.ForEach(vm => vm.ChangeTracker.Reset());

				HasChanges = false;
			}
			catch (Exception ex)
			{
				Notifications.Error(ex.Message, true);
			}
		}

		/// <summary>
		/// Setting the grade type, supplier mode and list below sets HasChanges as a side effect,
		/// so it is reset to false at the end.
		/// </summary>
		private void Load(AuditConfiguration config)
		{
			IsLoading = true;

			AuditGradeType = config.AuditGradeType;
			SupplierMode = config.SupplierMode;

			// The old phase view models are not run through RemoveBuildPhase, so their handlers
			// stay attached.
			_AuditBuildPhases.Clear();

			foreach (var buildPhase in config)
			{
				FillAvailableAuditFunctions(buildPhase);
				AddBuildPhase(new AuditBuildPhaseViewModel(buildPhase));
			}

			SelectedBuildPhase = _AuditBuildPhases.FirstOrDefault();

			IsLoading = false;
			HasChanges = false;
		}

		private AuditConfiguration GetResult()
		{
			var result = new AuditConfiguration
			{
				SupplierMode = _SupplierMode,
				AuditGradeType = _AuditGradeType
			};
			result.AddRange(_AuditBuildPhases.Select(buildPhase => buildPhase.Model));

			return result;
		}

		private void ExecuteImportCommand()
		{
			var openFileDialogMessage = new OpenFileDialogMessage(this, (res, files) =>
			{
				if (res == true)
				{
					try
					{
						// Only the first chosen file is read.
						Load(AuditConfiguration.Load(files[0]));

						HasChanges = true;
					}
					catch (Exception e)
					{
						Notifications.Error(e.Message, true);
					}
				}
			})
			{
				Title = ResourceHelper.Get<AuditGradesManagementViewModel>("_OpenFileDialog.Title"),
				Filters = new[]
				{
					new FileExtensionFilter(ResourceHelper.Get<AuditGradesManagementViewModel>(nameof(Properties.AuditGrade.Resources.AuditGradeConfiguration)),"*.xml", true )
				}
			};

			Messenger.Send(openFileDialogMessage);
		}

		private void ExecuteExportCommand()
		{
			var saveAsMessage = new SaveFileDialogMessage(this, (res, file) =>
			{
				if (res == true)
				{
					try
					{
						// Exports the current in-editor state, including unsaved edits, not what
						// is stored in the report.
						GetResult().Save(file);
					}
					catch (Exception e)
					{
						Notifications.Error(e.Message, true);
					}
				}
			})
			{
				Title = ResourceHelper.Get<AuditGradesManagementViewModel>("_SaveFileDialog.Title"),
				FileName = ResourceHelper.Get<AuditGradesManagementViewModel>("_SaveFileDialog.FileName"),
				Filters = new[]
				{
					new FileExtensionFilter(ResourceHelper.Get<AuditGradesManagementViewModel>(nameof(Properties.AuditGrade.Resources.AuditGradeConfiguration)), "*.xml", true)
				}
			};

			Messenger.Send(saveAsMessage);
		}

		#endregion
	}
}

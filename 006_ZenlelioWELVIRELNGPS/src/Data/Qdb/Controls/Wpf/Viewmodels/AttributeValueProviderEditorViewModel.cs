/*
 * Edits the attribute values of one inspection-plan item in a dialog. Initialize builds one row
 * per configured definition of the item's entity type that the item has a value for. When the plan
 * is writable, it marks rows with pending changes as modified. Initialize runs again each time the
 * model raises Changed, until Dispose unsubscribes. Accept commits the item's pending changes,
 * asking for a change-log comment first when versioning is on, and then sends a close message.
 * Revert discards the pending changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Resources;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class AttributeValueProviderEditorViewModel : ViewModelBase<AbstractInspectionPlanModel>, IAttributeItemProviderViewModel<IAttributeValueProviderViewModel>, IDisposable
	{
		/// <summary>
		/// Captured on the constructing thread so Initialize can move back onto it when Changed is
		/// raised from elsewhere.
		/// </summary>
		private readonly Dispatcher _Dispatcher = Dispatcher.CurrentDispatcher;

		private readonly INotificationReceiver _Notifications;

		private readonly WritableInspectionPlanModel _WritableInspectionPlan;

		private readonly bool _DesignMode;

		private readonly bool _OfflineMode;

		private IEnumerable<AttributeListViewModelItem> _Attributes;

		private bool _HideEmptyAttributes;

		private AttributeValueProviderEditorSubtitle _Subtitle;

		/// <summary>
		/// Enabled only while the item has a change; a new command instance is created on each
		/// read.
		/// </summary>
		public ICommand AcceptCommand => new RelayCommand(ExecuteAccept, () => Item.SyncState != DataChange.Unchanged, false);

		public ICommand RevertCommand => new RelayCommand(ExecuteRevert, false);

		public ICommand ShowFormulaEditorCommand => new RelayCommand(ExecuteShowFormulaEditor, false);

		public IMessenger Messenger => MessengerInstance;

		public IAttributeValueProviderViewModel Item { get; }

		public IEnumerable<AttributeListViewModelItem> Attributes
		{
			get
			{
				return _Attributes;
			}
			set
			{
				// Set returns true only for a different reference, and RefreshView then attaches
				// the filter to the new collection's default view.
				if (Set(ref _Attributes, value, "Attributes"))
				{
					RefreshView();
				}
			}
		}

		public bool IsReadOnly { get; }

		public Entity Entity => Item.Type;

		/// <summary>
		/// Measurement values and any other item types yield null.
		/// </summary>
		public DateTime? LastModified
		{
			get
			{
				CharacteristicViewModel characteristicViewModel = Item as CharacteristicViewModel;
				if (characteristicViewModel != null)
				{
					return characteristicViewModel.LastModified;
				}
				PartViewModel partViewModel = Item as PartViewModel;
				if (partViewModel != null)
				{
					return partViewModel.LastModified;
				}
				MeasurementViewModel measurementViewModel = Item as MeasurementViewModel;
				if (measurementViewModel != null)
				{
					return measurementViewModel.LastModified;
				}
				return null;
			}
		}

		/// <summary>
		/// The path is tried from the characteristic, then the part, then the measurement's part,
		/// then the measurement value's characteristic. Null is returned when none applies.
		/// </summary>
		public PathInformation Path
		{
			get
			{
				PathInformation path = (Item as CharacteristicViewModel)?.Path;
				if (path == null)
				{
					path = (Item as PartViewModel)?.Path;
					if (path == null)
					{
						path = (Item as MeasurementViewModel)?.Part?.Path;
						if (path == null)
						{
							MeasurementValueViewModel measurementValueViewModel = Item as MeasurementValueViewModel;
							if (measurementValueViewModel == null)
							{
								return null;
							}
							DataCharacteristicViewModel characteristic = measurementValueViewModel.Characteristic;
							if (characteristic == null)
							{
								return null;
							}
							path = characteristic.Path;
						}
					}
				}
				return path;
			}
		}

		public AttributeValueProviderEditorSubtitle Subtitle
		{
			get
			{
				return _Subtitle;
			}
			set
			{
				Set(ref _Subtitle, value, "Subtitle");
			}
		}

		public IReadOnlyCollection<Catalog> Catalogs => base.Model.Catalogs.ToArray();

		public Configuration Configuration => base.Model.Configuration;

		public AttributeValueProviderEditorViewModel(AbstractInspectionPlanModel model, IAttributeValueProviderViewModel item, INotificationReceiver notifications, bool isReadOnly = false, bool designMode = false)
			: base(model)
		{
			Item = item ?? throw new ArgumentNullException("item");
			IsReadOnly = isReadOnly;
			_DesignMode = designMode;
			// Offline mode needs design mode and an editable dialog; design mode while read-only
			// is not offline.
			_OfflineMode = _DesignMode && !IsReadOnly;
			_Notifications = notifications;
			_WritableInspectionPlan = model as WritableInspectionPlanModel;
			// When the model is disconnected and not offline, Attributes stays null until a later
			// Changed event runs Initialize.
			if (base.Model.IsConnected || _OfflineMode)
			{
				Initialize();
			}
			base.Model.Changed += OnInspectionPlanChanged;
		}

		private void ExecuteShowFormulaEditor()
		{
			CharacteristicViewModel characteristicViewModel = Item as CharacteristicViewModel;
			if (characteristicViewModel != null)
			{
				// The formula is read from attribute 2021 and, only on OK, written back to that
				// same attribute. The dialog is disposed in the callback whatever the result.
				CalculatedCharacteristicEditorDialog dialog = new CalculatedCharacteristicEditorDialog(base.Model, characteristicViewModel.Path.ParentPath, characteristicViewModel.Path, _DesignMode)
				{
					Formula = (characteristicViewModel[2021].Value as string),
					StartPosition = System.Windows.Forms.FormStartPosition.CenterParent
				};
				Messenger.Send(new ShowWindowsFormMessage(this, dialog, delegate(System.Windows.Forms.Form d, System.Windows.Forms.DialogResult result)
				{
					if (result == System.Windows.Forms.DialogResult.OK)
					{
						characteristicViewModel[2021].Value = dialog.Formula;
					}
					d.Dispose();
				}));
			}
		}

		private void ExecuteRevert()
		{
			PathInformation itemPath = GetItemPath();
			// Nothing is reverted for read-only dialogs, non-writable models or items without a
			// part or characteristic path.
			if (_WritableInspectionPlan != null && !IsReadOnly && itemPath != null)
			{
				_WritableInspectionPlan.RevertChanges(itemPath);
			}
		}

		private void OnInspectionPlanChanged(object sender, EventArgs e)
		{
			Initialize();
		}

		/// <summary>
		/// Unlike Path, only parts and characteristics resolve here. Accept, Revert and the
		/// modified markers therefore never act on measurements or measurement values.
		/// </summary>
		private PathInformation GetItemPath()
		{
			PathInformation path = (Item as PartViewModel)?.Path;
			if (path == null)
			{
				CharacteristicViewModel characteristicViewModel = Item as CharacteristicViewModel;
				if (characteristicViewModel == null)
				{
					return null;
				}
				path = characteristicViewModel.Path;
			}
			return path;
		}

		/// <summary>
		/// A combined model is searched depth-first through its children, and the first offline
		/// model found wins. Null is returned when there is none.
		/// </summary>
		private static OfflineInspectionPlanModel GetOfflineInspectionPlanModel(IAbstractInspectionPlanModel model)
		{
			if (model is OfflineInspectionPlanModel)
			{
				return model as OfflineInspectionPlanModel;
			}
			CombinedInspectionPlanModel combinedInspectionPlanModel = model as CombinedInspectionPlanModel;
			if (combinedInspectionPlanModel != null)
			{
				return combinedInspectionPlanModel.ChildModels.Select(GetOfflineInspectionPlanModel).FilterNull().FirstOrDefault();
			}
			return null;
		}

		private void Initialize()
		{
			// Invoke runs the whole method synchronously on the dispatcher thread, and the early
			// return keeps the body from also running on the calling thread.
			if (!_Dispatcher.CheckAccess())
			{
				_Dispatcher.Invoke((Action)Initialize);
				return;
			}
			// Clearing first means any early return below leaves the list empty rather than stale.
			Attributes = null;
			if (!base.Model.IsConnected && !_OfflineMode)
			{
				return;
			}
			Configuration configuration = base.Model.Configuration;
			if (_OfflineMode)
			{
				OfflineInspectionPlanModel offlineInspectionPlanModel = GetOfflineInspectionPlanModel(base.Model);
				if (offlineInspectionPlanModel == null)
				{
					return;
				}
				configuration = offlineInspectionPlanModel.Configuration;
			}
			// Definitions for which the item returns no value view model are dropped. Every
			// definition view model starts as Unchanged.
			List<AttributeListViewModelItem> list = (from a in (from definition in configuration.GetDefinitions(Item.Type)
					select new
					{
						definition = definition,
						attributeViewModel = GetAttributeValueViewModel(definition.Key)
					} into a
					select new
					{
						a = a,
						definitionViewModel = new AbstractAttributeDefinitionViewModel(a.definition, Item.Type, DataChange.Unchanged)
					}).Where((a) => a.a.attributeViewModel != null)
					select new AttributeListViewModelItem(a.definitionViewModel, a.a.attributeViewModel)).ToList();
			PathInformation itemPath = GetItemPath();
			if (_WritableInspectionPlan != null && !IsReadOnly && itemPath != null)
			{
				list.ForEach(delegate(AttributeListViewModelItem a)
				{
					// Each row is checked per attribute key. For example, if only one key has a
					// pending change in the writable plan, only that row is Modified.
					a.Value.SyncState = (_WritableInspectionPlan.IsChanged(itemPath, a.Definition.Key) ? DataChange.Modified : DataChange.Unchanged);
				});
			}
			if (_OfflineMode)
			{
				list.ForEach(delegate(AttributeListViewModelItem a)
				{
					a.Translate();
				});
			}
			// Assigning through the setter applies the filter. Catalogs is raised because it is
			// built from the model on each read.
			Attributes = list;
			RaisePropertyChanged("Catalogs");
		}

		private AttributeValueViewModel GetAttributeValueViewModel(ushort attributeKey)
		{
			return Item[attributeKey];
		}

		private async void ExecuteAccept()
		{
			try
			{
				PathInformation itemPath = GetItemPath();
				// Skips committing when nothing changed or when the item has no part or
				// characteristic path.
				if (Item.SyncState == DataChange.Unchanged || itemPath == null)
				{
					return;
				}
				if (_WritableInspectionPlan != null)
				{
					VersionInfo versionInfo = null;
					if (_WritableInspectionPlan.Versioning)
					{
						versionInfo = new VersionInfo(VersionInfoCommentGenerator.AddUsernameToVersionInfoComment(base.Model.Connection, base.Model.ServiceInformation.SecurityEnabled, VersionInfoCommentGenerator.GetVersionInfoComment(_WritableInspectionPlan, null, null)));
						ChangeLogViewModel item = new ChangeLogViewModel(versionInfo, false);
						// Cancelling the change-log view (a result of false or null) aborts
						// without committing or closing.
						if (Messenger.RequestView(item, true, false) != true)
						{
							return;
						}
					}
					// Without a writable plan nothing is committed, but the dialog still closes
					// with true.
					await _WritableInspectionPlan.CommitChangesAsync(itemPath, versionInfo, true);
				}
				Close(true);
			}
			catch (Exception ex)
			{
				// The method is async void, so failures are caught here and shown as an error
				// notification with the innermost message; the dialog stays open.
				_Notifications?.Error(ResourceHelper.Get(typeof(AttributeValueProviderEditorViewModel), "OperationFailed") + "\n\n" + ex.GetBaseException().Message, true);
			}
		}

		private void Close(bool? result)
		{
			Messenger.Send(new CloseViewMessage(result));
		}

		public bool HideEmptyAttributes
		{
			get
			{
				return _HideEmptyAttributes;
			}
			set
			{
				if (Set(ref _HideEmptyAttributes, value, "HideEmptyAttributes"))
				{
					RefreshView();
				}
			}
		}

		/// <summary>
		/// Both collections hold only the single edited item and are created anew on each read.
		/// </summary>
		public BulkObservableCollection<IAttributeValueProviderViewModel> SelectedItems => new BulkObservableCollection<IAttributeValueProviderViewModel>(new IAttributeValueProviderViewModel[1] { Item });

		public IReadOnlyCollection<IAttributeValueProviderViewModel> Items => new List<IAttributeValueProviderViewModel>(new IAttributeValueProviderViewModel[1] { Item });

		public event EventHandler<EventArgs> SelectedItemsChanged;

		public event EventHandler<EventArgs> ItemsChanged;

		public void Dispose()
		{
			base.Model.Changed -= OnInspectionPlanChanged;
		}

		private void RefreshView()
		{
			if (Attributes != null)
			{
				// The filter keeps only rows. While HideEmptyAttributes is set, it also drops rows
				// whose Value.Value is null, so a row with a null value disappears and a row
				// holding 0 stays.
				CollectionViewSource.GetDefaultView(Attributes).Filter = delegate(object item)
				{
					AttributeListViewModelItem attributeListViewModelItem = item as AttributeListViewModelItem;
					return attributeListViewModelItem != null && (!HideEmptyAttributes || attributeListViewModelItem.Value?.Value != null);
				};
			}
		}
	}
}

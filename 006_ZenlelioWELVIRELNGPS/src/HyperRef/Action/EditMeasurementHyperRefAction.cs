/*
 * Runs one of several measurement edits on the quality database for the element that owns a
 * hyper-reference: a dialog for editing measurements, or approving, blocking or deleting a set of
 * measurements. ExecuteAsync picks the path from Type. The dialog path hands a view model to the
 * messenger, while the other path fetches one measurement view and either writes new status values
 * or asks for confirmation before deleting. Each database write opens its own quality database
 * from the inspection plan service's connection and a login handler built from the context's
 * messenger. Every path that changes data ends by re-rendering the current report page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.NGPS.TooltipHighlightingService;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	[I18NDescription("Name", typeof(EditMeasurementHyperRefAction))]
	[I18NCategory("Category", typeof(RawDataHyperRefAction))]
	[HyperRefConfigurationEditor(typeof(EditMeasurementHyperRefActionViewModel), typeof(EditMeasurementHyperRefActionEditor))]
	public sealed class EditMeasurementHyperRefAction : HyperRefAction
	{
		#region Constructor

		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly IMeasurementService _MeasurementService;
		private readonly IMeasurementStore _MeasurementStore;
		private readonly ISettingsService _SettingsService;
		private readonly ITooltipHighlightingService _TooltipHighlightingService;
		private readonly ITooltipProviderFactory _TooltipProviderFactory;

		public EditMeasurementHyperRefAction(IQualityDatabaseFactory qualityDatabaseFactory,
			IInspectionPlanService inspectionPlanService,
			ISettingsService settingsService,
			IMeasurementService measurementService,
			IMeasurementStore measurementStore,
			ITooltipHighlightingService tooltipHighlightingService,
			ITooltipProviderFactory tooltipProviderFactory)
		{
			_QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			_MeasurementStore = measurementStore ?? throw new ArgumentNullException(nameof(measurementStore));
			// Unlike the other dependencies, the two tooltip services may be null, so each use of
			// them checks for null first.
			_TooltipHighlightingService = tooltipHighlightingService;
			_TooltipProviderFactory = tooltipProviderFactory;
			_SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			// New instances default to the dialog variant; deserialization can replace this value.
			this.Type = EditMeasurementHyperRefActionType.EditMeasurements;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The localized text is looked up by the enum member's name, so each Type value needs a
		/// matching resource entry.
		/// </summary>
		public override string Description
		{
			get
			{
				return ResourceHelper.Get<EditMeasurementHyperRefAction>(this.Type.ToString());
			}
		}

		public EditMeasurementHyperRefActionType Type { get; set; }

		/// <summary>
		/// Only the dialog variant counts as short-running; every approve, block or delete variant
		/// reports true.
		/// </summary>
		public override bool IsLongRunning
		{
			get
			{
				return this.Type != EditMeasurementHyperRefActionType.EditMeasurements;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Does nothing when the inspection plan service is not connected. Otherwise it dispatches
		/// on Type: the dialog variant opens the editor, and every other value goes through
		/// ApproveBlockOrDeleteMeasurements.
		/// </summary>
		public override async Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
		{
			try
			{
				if (!_InspectionPlanService.IsConnected)
				{
					return;
				}

				if (this.Type == EditMeasurementHyperRefActionType.EditMeasurements)
				{
					ShowEditMeasurementsDialog(context, _InspectionPlanService, _MeasurementService, _SettingsService);
				}
				else
				{
					await ApproveBlockOrDeleteMeasurements(context, _InspectionPlanService);
				}
			}
			catch (Exception e)
			{
				// The exception is logged and then rethrown wrapped, with a localized message
				// built from the action name and the innermost exception's message, so the caller
				// still sees the failure.
				Log.Error(ResourceHelper.Format<EditMeasurementHyperRefAction>("HyperRefError_Message", ResourceHelper.Get<EditMeasurementHyperRefAction>(this.Type.ToString()), e.GetBaseException().Message), e);
				throw new Exception(ResourceHelper.Format<EditMeasurementHyperRefAction>("HyperRefError_Message", ResourceHelper.Get<EditMeasurementHyperRefAction>(this.Type.ToString()), e.GetBaseException().Message), e);
			}
		}

		/// <summary>
		/// Only sends a confirmation dialog. The delete itself runs in the dialog's callback, so
		/// this method returns before anything is removed.
		/// </summary>
		private void DeleteMeasurements(IHyperRefExecutionContext context, IInspectionPlanService inspectionPlanService, IMeasurementView measurementView)
		{
			var measurements = measurementView.Measurements.ToSimpleMeasurements().ToArray();

			// For one measurement the prompt shows that measurement's time, and for more than one
			// it shows the count. For example, three measurements use the plural text with 3.
			var dialogMessage = new DialogMessage(measurements.Length == 1
				? ResourceHelper.Format(typeof(QdbResources), "AskDelMeasurement", measurements[0].Time)
				: ResourceHelper.Format(typeof(QdbResources), "AskDelMeasurements", measurements.Length),
				async result =>
				{
					// Any answer other than Yes, including closing the dialog, leaves the data
					// untouched and skips the page refresh.
					if (result != MessageBoxResult.Yes)
					{
						return;
					}

					try
					{
						var requestHandler = LoginRequestHandlerFactory.CreateFromMessenger(context.Messenger);
						using (var qdb = await _QualityDatabaseFactory.CreateQualityDatabaseAsync(inspectionPlanService.Connection, requestHandler))
						{
							// All selected measurements are deleted in one request, identified by
							// their Uuid values.
							await qdb.DataServiceRest.DeleteMeasurementsByUuid(measurements.Select(m => m.Uuid).ToArray());
						}
					}
					catch (Exception e)
					{
						var message = ResourceHelper.Format<EditMeasurementHyperRefAction>("HyperRefError_Message", ResourceHelper.Get<EditMeasurementHyperRefAction>(this.Type.ToString()), e.GetBaseException().Message);
						Log.Error(message, e);

						context.Messenger.Send(new NotificationMessage(NotificationMessageType.Error, message));
					}


					// The page is refreshed whether the delete succeeded or failed, because a
					// failure has already been reported through the notification above.
					OnMeasurementDataChanged(context.Report, context.Page);
				})
			{
				Button = MessageBoxButton.YesNo,
				Icon = MessageBoxImage.Question,
				Caption = ResourceHelper.Get(typeof(QdbResources), "AreYouSure")
			};

			context.Messenger.Send(dialogMessage);
		}

		/// <summary>
		/// Sets every measurement in the view to Approved or Blocked and uploads them in one
		/// update. This only happens when the service's configuration and catalogs support a
		/// measurement status; otherwise the user gets an error notification.
		/// </summary>
		private async Task ApplyMeasurementStatus(IHyperRefExecutionContext context, IInspectionPlanService inspectionPlanService, IMeasurementView measurementView)
		{
			if (Common.VerifyConfiguration.IsMeasurementStatusSupported(inspectionPlanService.Configuration, inspectionPlanService.Catalogs))
			{
				// Only ApproveLastMeasurement maps to Approved, and every other type reaching this
				// method is set to Blocked.
				var status = this.Type == EditMeasurementHyperRefActionType.ApproveLastMeasurement ? WellKnownCatalogEntries.Measurement.Status.Approved : WellKnownCatalogEntries.Measurement.Status.Blocked;
				var measurements = measurementView.Measurements.ToSimpleMeasurements().ToArray();
				foreach (var measurement in measurements)
				{
					// The status is written into the local measurement objects first, because the
					// update call below sends those same objects.
					MeasurementStatusHelper.UpdateMeasurementStatus(inspectionPlanService.Configuration, status, measurement);
				}

				try
				{
					var requestHandler = LoginRequestHandlerFactory.CreateFromMessenger(context.Messenger);
					using (var qdb = await _QualityDatabaseFactory.CreateQualityDatabaseAsync(inspectionPlanService.Connection, requestHandler))
					{
						await qdb.DataServiceRest.UpdateMeasurements(measurements);
					}
				}
				catch (Exception e)
				{
					var message = ResourceHelper.Format<EditMeasurementHyperRefAction>("HyperRefError_Message", ResourceHelper.Get<EditMeasurementHyperRefAction>(this.Type.ToString()), e.GetBaseException().Message);
					Log.Error(message, e);

					context.Messenger.Send(new NotificationMessage(NotificationMessageType.Error, message));
				}

				// As with deletion, the page is re-rendered even if the upload failed.
				OnMeasurementDataChanged(context.Report, context.Page);
			}
			else
			{
				var message = ResourceHelper.Get<QdbResources>("NoMeasurementStatusCatalogueDefined");
				context.Messenger.Send(new NotificationMessage(NotificationMessageType.Error, message));
			}
		}

		/// <summary>
		/// Builds the edit dialog's view model from the owner element's measurements, hooks it to
		/// page highlighting and refreshing, and hands it to the messenger to display. A null or
		/// empty measurement collection leaves an empty array.
		/// </summary>
		private void ShowEditMeasurementsDialog(IHyperRefExecutionContext context, IInspectionPlanService inspectionPlanService, IMeasurementService measurementService, ISettingsService settingsService)
		{
			using (var viewmodel = new FlagMeasurementsViewModel())
			{
				var measurementCollection = measurementService.GetMeasurements(context.OwnerElement);
				var measurementsToEdit = Enumerable.Empty<SimpleMeasurement>();
				if (measurementCollection != null && measurementCollection.Count > 0)
				{
					measurementsToEdit = measurementCollection.ToSimpleMeasurements();
				}

				// Measurements listed as new in the store are dropped from the editable set. For
				// example, if the element has A, B and C and the store holds B as new, the dialog
				// receives A and C.
				var newMeasurements = _MeasurementStore.NewMeasurements.Select(m => m.Uuid).ToHashSet();
				if (newMeasurements.Count > 0)
				{
					measurementsToEdit = measurementsToEdit.Where(m => !newMeasurements.Contains(m.Uuid));
				}

				var requestHandler = LoginRequestHandlerFactory.CreateFromMessenger(context.Messenger);
				viewmodel.Initialize(inspectionPlanService.InspectionPlanModel, settingsService, measurementsToEdit.ToArray(), requestHandler);

				// Changing the selection in the dialog highlights the matching shapes on the page,
				// and a data change re-renders the page.
				viewmodel.SelectedMeasurementChanged += (sender, args) => { HighlightMeasurements(context.Page, viewmodel.SelectedMeasurementUuids); };
				viewmodel.MeasurementDataChanged += (sender, args) => OnMeasurementDataChanged(context.Report, context.Page);

				context.Messenger.RequestView(viewmodel);

				// Clears any tooltip highlighting once the view request returns.
				if (_TooltipHighlightingService != null)
				{
					_TooltipHighlightingService.HighlightedTooltipShapes = null;
				}
			}
		}

		/// <summary>
		/// Re-renders the page with a new notifier and no cancellation, so the refresh cannot be
		/// cancelled by the caller of the action.
		/// </summary>
		private static void OnMeasurementDataChanged(Report report, Page page)
		{
			report.UpdatePage(page, new Notifier(), CancellationToken.None);
		}

		/// <summary>
		/// Silently does nothing without a page or either tooltip service. Otherwise it replaces
		/// the highlighted shapes with those the factory finds for the given measurement ids.
		/// </summary>
		private void HighlightMeasurements(Page page, IEnumerable<Guid> measurementUuids)
		{
			if (page == null || _TooltipHighlightingService == null || _TooltipProviderFactory == null)
			{
				return;
			}

			_TooltipHighlightingService.HighlightedTooltipShapes = _TooltipProviderFactory.GetShapesForMeasurementHighlights(page, measurementUuids);
		}

		public override string ToString(Element.Element ownerElement)
		{
			return ResourceHelper.Get<EditMeasurementHyperRefAction>(this.Type.ToString());
		}

		#endregion

		#region IEquatable override

		/// <summary>
		/// Equality and hashing depend only on Type, so two instances with the same Type are equal
		/// and share a hash code.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Type.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EditMeasurementHyperRefAction);
		}

		public bool Equals(EditMeasurementHyperRefAction other)
		{
			return other?.Type == this.Type;
		}

		#endregion

		#region Serializable

		/// <summary>
		/// Writes the base data first, then Type as an enum element, which Deserialize reads back
		/// under the name "Type".
		/// </summary>
		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			node.WriteEnumElement("Type", this.Type);
		}

		/// <summary>
		/// Called per node. It returns true when the base class or the "Type" case consumed the
		/// node, and false for any unknown node name.
		/// </summary>
		public override bool Deserialize(IReadableNode node)
		{
			if (base.Deserialize(node))
			{
				return true;
			}

			switch (node.Name)
			{
				case "Type":
					this.Type = node.ReadEnumElement<EditMeasurementHyperRefActionType>();
					break;
				default:
					return false;
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Fetches the measurement views for the owner element with index -1 and continues only
		/// when exactly one view comes back and it holds at least one measurement. Otherwise the
		/// user gets a warning instead of an exception.
		/// </summary>
		private async Task ApproveBlockOrDeleteMeasurements(IHyperRefExecutionContext context, IInspectionPlanService inspectionPlanService)
		{
			var measurementViewCollection = _MeasurementService.GetMeasurementsByIndex(context.OwnerElement, -1);
			// Both a null collection and a count other than one fail this check, so Single below
			// cannot throw.
			var measurementsAvailable = measurementViewCollection != null && measurementViewCollection.Count == 1
				&& measurementViewCollection.Single().Measurements.Any();
			if (measurementsAvailable)
			{
				var measurementView = measurementViewCollection.Single();
				if (this.Type == EditMeasurementHyperRefActionType.ApproveLastMeasurement || this.Type == EditMeasurementHyperRefActionType.BlockLastMeasurement)
				{
					await ApplyMeasurementStatus(context, inspectionPlanService, measurementView);
				}
				else
				{
					// Any type other than the approve or block variants deletes.
					DeleteMeasurements(context, inspectionPlanService, measurementView);
				}
			}
			else
			{
				var errorMessage = ResourceHelper.Format<EditMeasurementHyperRefAction>("HyperRefError_Message", ResourceHelper.Get<EditMeasurementHyperRefAction>(this.Type.ToString()), ResourceHelper.Get<EditMeasurementHyperRefAction>("NoMeasurements_Message"));
				context.Messenger.Send(new NotificationMessage(NotificationMessageType.Warning, errorMessage));
			}
		}
	}
}

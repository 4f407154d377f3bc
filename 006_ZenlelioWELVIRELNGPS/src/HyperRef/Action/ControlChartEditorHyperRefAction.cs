/*
 * Implements a hyper-reference action that opens a control chart editor for the measurements and
 * inspection plan entities bound to the owner element. CanExecute and ExecuteAsync apply the same
 * gates: a connected inspection plan service, a data-provider base model that is not offline, and
 * measurement data for the owner element. ExecuteAsync then copies the measurements and bound
 * entities, wraps the online plan in a writable model, and requests the editor view through the
 * context's messenger. The configured chart type drives the description, equality, hashing and XML
 * serialization.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action {

  /// <summary>
  /// Provides a <see cref="IHyperRefAction" /> that opens the control chart editor
  /// for the measurements and inspection plan entities bound to the owner element.
  /// </summary>
  [I18NCategory("Category", typeof(RawDataHyperRefAction))]
  [I18NDescription("Name", typeof(ControlChartEditorHyperRefAction))]
  [HyperRefConfigurationEditor(typeof(ControlChartEditorHyperRefActionViewModel), typeof(ControlChartEditorHyperRefActionEditor))]
  public class ControlChartEditorHyperRefAction : HyperRefAction {
    /// <summary>
    /// The <see cref="IInspectionPlanService"/> to access the inspection plan.
    /// </summary>
    private readonly IInspectionPlanService _InspectionPlanService;

    /// <summary>
    /// The <see cref="IDataBindingService"/> for accessing a measurement instructions.
    /// </summary>
    private readonly IDataBindingService _DataBindingService;

    /// <summary>
    /// The <see cref="IMeasurementService"/> to receive the measurement data.
    /// </summary>
    private readonly IMeasurementService _MeasurementService;

    /// <summary>
    /// The <see cref="ISettingsService"/> for accessing the user specific settings.
    /// </summary>
    private readonly ISettingsService _SettingsService;


    /// <summary>Initializes a new instance of the <see cref="ControlChartEditorHyperRefAction" /> class.</summary>
    public ControlChartEditorHyperRefAction(IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService, ISettingsService settingsService) {
      // Each service is required; a null argument throws here, so later members use the fields
      // without null checks.
      _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
      _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
      _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
      _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
    }

    /// <inheritdoc/>
    public override string Description {
      get {
        // The chart type is localized through LocalizableEnumConverter before being inserted into
        // the "Description" resource format.
        return ResourceHelper.Format<ControlChartEditorHyperRefAction>(nameof(Description), new LocalizableEnumConverter(typeof(ControlChartType)).ConvertToString(Type));
      }
    }

    /// <summary>
    /// Gets or sets the <see cref="ControlChartType"/> to display.
    /// </summary>
    /// <value>The <see cref="ControlChartType"/> to display.</value>
    public ControlChartType Type { get; set; }

    /// <inheritdoc/>
    public override MeasurementDataType UpdateRequestMeasurementDataType {
      get {
        return MeasurementDataType.MeasurementValues;
      }
    }

    /// <inheritdoc/>
    public override bool CanExecute(IHyperRefExecutionContext context) {
      if (!_InspectionPlanService.IsConnected) {
        return false;
      }

      // The decorated model's base must be a DataProviderInspectionPlanModel in a non-offline
      // state; any other base model, or an offline one, disables the action.
      if (!(((DecoratedInspectionPlanModel)_InspectionPlanService.InspectionPlanModel).BaseModel is DataProviderInspectionPlanModel inspectionPlan) ||
        inspectionPlan.State == DataProviderInspectionPlanModelState.Offline) {
        return false;
      }

      // The owner element is cast to IDataBindingSource and combined with its page to build the
      // search criteria used for the data check.
      return _MeasurementService.ContainsData(SearchCriteriaSelector.Create(context.OwnerElement.Page, (IDataBindingSource)context.OwnerElement));
    }

    /// <inheritdoc/>
    public override async Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken) {
      // Execution repeats the CanExecute gates and returns silently when one fails, so it is also
      // guarded when called without a prior CanExecute.
      if (!_InspectionPlanService.IsConnected) {
        return;
      }

      if (!_MeasurementService.ContainsData(SearchCriteriaSelector.Create(context.OwnerElement.Page, (IDataBindingSource)context.OwnerElement))) {
        return;
      }

      // We need the List to disconnect it from MeasurementViewCollection.
      IMeasurementViewCollection measurementViewCollection = _MeasurementService.GetMeasurements(context.OwnerElement);
      // If GetMeasurements returns null, measurements stays null and is passed on as null to the
      // view model.
      var measurements = measurementViewCollection?.ToList();
      // The entities are copied into an array, so the editor gets a fixed set rather than a live
      // enumeration.
      var sharedChartElements = _DataBindingService.GetEntities(context.OwnerElement, false).ToArray();

      // Only the steps inside this block have their failures turned into error notifications;
      // exceptions from the measurement and entity retrieval above propagate to the caller.
      try {
        // The offline check is repeated inside the try, and failing it ends execution without any
        // notification.
        if (!(((DecoratedInspectionPlanModel)_InspectionPlanService.InspectionPlanModel).BaseModel is DataProviderInspectionPlanModel inspectionPlan) ||
            inspectionPlan.State == DataProviderInspectionPlanModelState.Offline) {
          return;
        }
        var loginRequestHandler = LoginRequestHandlerFactory.CreateFromMessenger(context.Messenger, null);
        // The editor works on a writable wrapper around the online model, with a login handler
        // built from the context's messenger.
        var writableInspectionPlan = new WritableInspectionPlanModel(inspectionPlan.OnlineModel, loginRequestHandler);

        var viewModel = new ControlChartEditorViewModel(measurements, sharedChartElements, writableInspectionPlan, _SettingsService, Type);
        context.Messenger.RequestView(viewModel, true, false);

        // Awaiting an already completed task finishes immediately, so the whole method runs
        // synchronously.
        await Task.FromResult(true);
      }
      catch (Exception exception) {
        // GetBaseException unwraps nested exceptions, so the user sees the innermost message, for
        // example the cause inside an aggregate exception.
        context.Messenger.Send(new NotificationMessage(NotificationMessageType.Error, exception.GetBaseException().Message, true, false));
      }
    }

    /// <inheritdoc/>
    public override string ToString() {
      // Unlike Description, this passes the raw enum value to the format, without the localizing
      // converter.
      return ResourceHelper.Format<ControlChartEditorHyperRefAction>(nameof(Description), Type);
    }

    /// <inheritdoc/>
    public override int GetHashCode() {
      // The hash uses only Type, matching Equals, so actions with the same chart type hash alike.
      return Type.GetHashCode();
    }

    /// <inheritdoc/>
    public override bool Equals(object obj) {
      // An object of another type becomes null through the as-cast and therefore compares unequal.
      return Equals(obj as ControlChartEditorHyperRefAction);
    }

    /// <summary>
    /// Determines whether the given action displays the same <see cref="ControlChartType"/>.
    /// </summary>
    public bool Equals(ControlChartEditorHyperRefAction other) {
      // For a null other, other?.Type is a null nullable value, so the comparison with Type yields
      // false.
      return other?.Type == Type;
    }

    /// <inheritdoc />
    public override void Serialize(IWritableNode node) {
      base.Serialize(node);

      // The chart type is written as a "Type" element after whatever the base class writes.
      node.WriteEnumElement("Type", Type);
    }

    /// <inheritdoc />
    public override bool Deserialize(IReadableNode node) {
      // A node the base class handles is claimed first; otherwise only a node named "Type" is read
      // here, and false reports any other node as not handled.
      if (base.Deserialize(node)) {
        return true;
      }

      if (node.Name == "Type") {
        Type = node.ReadEnumElement<ControlChartType>();
        return true;
      }

      return false;
    }
  }

}

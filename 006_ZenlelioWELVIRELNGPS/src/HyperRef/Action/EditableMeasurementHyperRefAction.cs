/*
 * Configures one of several measurement-editing commands, picked by the Type property, and runs it
 * through an edit-measurement service. CanExecute first requires that measurement input is allowed
 * for the owner element. It then checks a condition for the chosen mode: a resolvable parent part,
 * pending changes, or where the selected index sits in the owner's measurement list. ExecuteAsync
 * sends the same mode to the matching service call and finishes synchronously. The mode is written
 * as an "ActionType" element after the base settings, and it also supplies the localized
 * description and display text.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
    [I18NDescription("Name", typeof(EditableMeasurementHyperRefAction))]
    [I18NCategory("Category", typeof(RawDataHyperRefAction))]
    [Zenlelio.WELVIREL.NGPS.Attributes.HyperRefConfigurationEditor(typeof(EditableMeasurementHyperRefActionViewModel), typeof(EditableMeasurementHyperRefActionEditor))]
    public class EditableMeasurementHyperRefAction : HyperRefAction
    {
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IMeasurementService _MeasurementService;
        private readonly IEditMeasurementService _EditMeasurementService;

        /// <summary>
        /// All three services are required; passing null for any of them throws
        /// ArgumentNullException naming that parameter.
        /// </summary>
        public EditableMeasurementHyperRefAction( IInspectionPlanService inspectionPlanService, IMeasurementService measurementService, IEditMeasurementService editMeasurementService)
        {
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException( nameof( inspectionPlanService));
            _MeasurementService = measurementService ?? throw new ArgumentNullException( nameof(measurementService));
            _EditMeasurementService = editMeasurementService ?? throw new ArgumentNullException( nameof(editMeasurementService));
        }

        public override string Description => ResourceHelper.Get<EditableMeasurementHyperRefActionType>( this.Type.ToString());
        public EditableMeasurementHyperRefActionType Type { get; set; }
        /// <summary>
        /// Only the Commit mode reports itself as long-running; every other mode returns false.
        /// </summary>
        public override bool IsLongRunning => Type == EditableMeasurementHyperRefActionType.Commit;

        public override bool CanExecute( IHyperRefExecutionContext context)
        {
            if ( !_EditMeasurementService.IsMeasurementInputAllowed( context.OwnerElement))
                return false;

            // The list is fetched before the switch for every mode, though only the navigation
            // modes read it; a null list disables navigation.
            var measurements = _MeasurementService.GetAllMeasurements( context.OwnerElement);
            switch ( Type)
            {
                case EditableMeasurementHyperRefActionType.CreateNewMeasurement:
                case EditableMeasurementHyperRefActionType.CreateNewMeasurementWithInitalAttributes:
                    // Creating a measurement needs a parent part, found through both services;
                    // when no uuid is found, creation is disabled.
                    return context.OwnerElement.GetParentPartUuid( _InspectionPlanService, _MeasurementService).HasValue;
                case EditableMeasurementHyperRefActionType.RevertChanges:
                case EditableMeasurementHyperRefActionType.Commit:
                    return _EditMeasurementService.HasChanges;
                case EditableMeasurementHyperRefActionType.PreviousMeasurement:
                case EditableMeasurementHyperRefActionType.FirstMeasurement:
                    // Moving back is possible only when something lies before the selection, so an
                    // index of 0 disables both Previous and First.
                    return measurements != null && _EditMeasurementService.GetSelectedMeasurementIndex( context.OwnerElement) > 0;
                case EditableMeasurementHyperRefActionType.NextMeasurement:
                case EditableMeasurementHyperRefActionType.LastMeasurement:
                    // Moving forward needs an index below the last position; with 3 measurements
                    // the bound is 2, so index 1 enables Next and Last while index 2 disables
                    // them.
                    return measurements != null && _EditMeasurementService.GetSelectedMeasurementIndex( context.OwnerElement) < measurements.Count - 1;
                default:
                    // A mode not listed above is never executable.
                    return false;
            }
        }

        /// <summary>
        /// Every branch calls the service directly and then returns a task that has already
        /// completed.
        /// </summary>
        public override Task ExecuteAsync( IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
        {
            switch ( Type)
            {
                case EditableMeasurementHyperRefActionType.CreateNewMeasurement:
                    _EditMeasurementService.CreateMeasurement( context.OwnerElement, false);
                    // After a new measurement is created, a message asks the view to move focus to
                    // the first child.
                    context.Messenger.Send( new MoveFocusToFirstChildMessage());
                    break;
                case EditableMeasurementHyperRefActionType.CreateNewMeasurementWithInitalAttributes:
                    // Passing true here selects the variant that starts with initial attributes;
                    // the plain create mode passes false.
                    _EditMeasurementService.CreateMeasurement( context.OwnerElement, true);
                    context.Messenger.Send( new MoveFocusToFirstChildMessage());
                    break;
                case EditableMeasurementHyperRefActionType.RevertChanges:
                    // Revert is scoped to the page, while the other modes work on the owner
                    // element.
                    _EditMeasurementService.RevertChanges(context.Page);
                    break;
                case EditableMeasurementHyperRefActionType.Commit:
                    _EditMeasurementService.CommitChanges();
                    break;
                case EditableMeasurementHyperRefActionType.PreviousMeasurement:
                    _EditMeasurementService.SelectPreviousMeasurement( context.OwnerElement);
                    break;
                case EditableMeasurementHyperRefActionType.NextMeasurement:
                    _EditMeasurementService.SelectNextMeasurement( context.OwnerElement);
                    break;
                case EditableMeasurementHyperRefActionType.FirstMeasurement:
                    _EditMeasurementService.SelectFirstMeasurement( context.OwnerElement);
                    break;
                case EditableMeasurementHyperRefActionType.LastMeasurement:
                    _EditMeasurementService.SelectLastMeasurement( context.OwnerElement);
                    break;
                default:
                    // An unrecognized Type throws here, whereas CanExecute simply returns false
                    // for it.
                    throw new ArgumentOutOfRangeException();
            }

            return Task.FromResult( true);
        }

        public override string ToString( Element.Element ownerElement)
        {
            // For example, the result reads "<base text> - <localized mode name>", using the same
            // resource lookup as Description.
            return base.ToString( ownerElement) + " - " + ResourceHelper.Get<EditableMeasurementHyperRefActionType>( Type.ToString());
        }

        public override void Serialize( IWritableNode node)
        {
            base.Serialize( node);
            // Base settings are written first, then the mode as an enum element named
            // "ActionType".
            node.WriteEnumElement( "ActionType", Type);
        }

        public override bool Deserialize( IReadableNode node)
        {
            // The base class gets the first chance at each node; true means the node was consumed.
            if ( base.Deserialize( node))
                return true;

            // Only an element named "ActionType" is claimed here; any other name returns false so
            // the caller can see it was not handled.
            if ( node.Name == "ActionType")
            {
                Type = node.ReadEnumElement<EditableMeasurementHyperRefActionType>();
                return true;
            }

            return false;
        }
    }
}

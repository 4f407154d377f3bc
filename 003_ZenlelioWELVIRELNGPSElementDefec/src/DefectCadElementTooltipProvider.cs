/*
 * Builds the tooltip shown for a defect on a CAD element. It finds the measurement named by the
 * defect and reads that defect's characteristic value from it. It then passes these, the element
 * and the inherited services to a DefectTooltipCreator, whose collection, title and extension form
 * the tooltip.
 */
using System.Windows;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
    /// <inheritdoc />
    public class DefectCadElementTooltipProvider : DefectTooltipProvider<DefectCadElement>
    {
        #region Constructors

        /// <inheritdoc />
        public DefectCadElementTooltipProvider( IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService )
            : base( inspectionPlanService, dataBindingService, measurementService ) { }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override ElementTooltip GetTooltip( DefectItem? defect )
        {
            // With no defect there is nothing to show, so null is returned despite the
            // non-nullable return type.
            if ( defect is null )
            {
                return null!;
            }

            var measurementUuid = defect.MeasurementUuid;
            var characteristicUuid = defect.CharacteristicUuid;

            var measurements = MeasurementService.GetMeasurements( TooltipElement );
            // The defect's measurement UUID selects one measurement from all measurements of the
            // element.
            var measurement = GetMatchingMeasurement( measurements, measurementUuid );
            var measurementValue = measurement[ characteristicUuid ];

            var tooltipCreator = new DefectTooltipCreator<DefectCadElement>( TooltipElement, defect, measurementValue, measurement, InspectionPlanService, DataBindingService );

            // All three parts come from one creator instance, so they describe the same defect and
            // value.
            var tooltipCollection = tooltipCreator.CreateTooltipCollection();
            var tooltipTitle = tooltipCreator.CreateTitle();
            var tooltipExtension = tooltipCreator.CreateExtension();

            // SizeToContent.Height lets the tooltip's height follow its content.
            return new ElementTooltip( tooltipCollection, tooltipTitle, tooltipExtension, SizeToContent.Height, 320, 480 );
        }
        #endregion
    }
}

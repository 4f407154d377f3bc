/*
 * Constructor of the tooltip creator. It stores the services and data that the other parts of the
 * class read when they build the tooltip. The base is given the entity of dataItem, or null when
 * dataItem itself is null.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    internal partial class InteractiveSelritraImageTooltipCreator
    {
        /// <summary>
        /// The tooltip is about the entity of <paramref name="dataItem"/>; its values are read from
        /// <paramref name="plotData"/>.
        /// </summary>
        public InteractiveSelritraImageTooltipCreator(InteractiveSelritraImageElement element, IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService, IMeasurementService measurementService, PiWeb.Metrology.Configuration.ToleranceLimitsConfiguration toleranceLimitsConfiguration, Data.PlotData.PlotData plotData, TooltipInformation dataItem)
            : base(element, dataItem?.Entity)
        {
            // Only the three services throw on null. The tolerance limits configuration, the plot
            // data and the data item are stored as given and may be null.
            _InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
            _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            _ToleranceLimitsConfiguration = toleranceLimitsConfiguration;
            _PlotData = plotData;
            _DataItem = dataItem;
        }
    }
}

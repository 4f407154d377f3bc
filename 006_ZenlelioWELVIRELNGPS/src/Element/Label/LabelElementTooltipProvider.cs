/*
 * Provides tooltips for label elements, with content built by a LabelTooltipCreator from the
 * element's data-binding entities and the inspection plan, measurement and settings services.
 * GetTooltipShapes builds a creator only to test whether any tooltip exists. If one does, it
 * returns a single shape whose callback, GetTooltip, builds a fresh creator when the tooltip is
 * requested. The tooltip is anchored at the shape center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    /// <summary>
    /// Tooltip provider for labels.
    /// </summary>
    public class LabelElementTooltipProvider : GenericElementTooltipProvider<LabelElement>
    {
        private readonly IDataBindingService _DataBindingService;

        private readonly IInspectionPlanService _InspectionPlanService;
        
        private readonly ISettingsService _SettingsService;

        private readonly IMeasurementService _MeasurementService;

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="dataBindingService">DataBinding service.</param>
        /// <param name="inspectionPlanService">An inspection plan service.</param>
        /// <param name="settingsService">A settings service.</param>
        /// <param name="measurementService">A measurement service.</param>
        public LabelElementTooltipProvider(IDataBindingService dataBindingService, 
            IInspectionPlanService inspectionPlanService,
            ISettingsService settingsService,
            IMeasurementService measurementService)
        {
            // All four services are required; a null one throws at construction rather than when a
            // tooltip is first built.
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException("inspectionPlanService");
            _SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");
            _MeasurementService = measurementService ?? throw new ArgumentNullException("measurementService");

            TooltipPointDetermination = TooltipPointDetermination.ShapeCenter;
        }

        /// <summary>
        /// Runs each time the shape asks for its tooltip; entities are fetched again here instead
        /// of reusing those from GetTooltipShapes.
        /// </summary>
        private ElementTooltip GetTooltip(Zenlelio.WELVIREL.NGPS.Element.Element element)
        {
            var inspectionPlanEntities = _DataBindingService.GetEntities(TooltipElement, true).ToArray();

            var creator = new LabelTooltipCreator(TooltipElement, _InspectionPlanService, _DataBindingService,
                _MeasurementService, _SettingsService.ToleranceLimitsConfiguration, inspectionPlanEntities);

            TooltipCollection tooltipCollection = creator.CreateTooltipCollection();
            var title = creator.CreateTitle();
            ITooltipExtensionViewModel extension = creator.CreateExtension();

            // The tooltip is sized to its content in both directions.
            return new ElementTooltip(tooltipCollection, title, extension, SizeToContent.WidthAndHeight, double.NaN, double.NaN);
        }

        /// <inheritdoc />
        public override IEnumerable<TooltipShape> GetTooltipShapes(ToolTipShapesFilterType toolTipShapesFilterType = ToolTipShapesFilterType.All)
        {
            // Any filter other than All returns null rather than an empty sequence, so callers
            // must handle null.
            if (toolTipShapesFilterType != ToolTipShapesFilterType.All)
            {
                return null;
            }

            var inspectionPlanEntities = _DataBindingService.GetEntities(TooltipElement, true).ToArray();

            var creator = new LabelTooltipCreator(TooltipElement, _InspectionPlanService, _DataBindingService,
                _MeasurementService, _SettingsService.ToleranceLimitsConfiguration, inspectionPlanEntities);
            // This collection is built only to test for emptiness and is then discarded; a label
            // with no tooltip content gets no shape at all.
            bool hasEmptyTooltipCollection = !creator.CreateTooltipCollection().Any();
            if (hasEmptyTooltipCollection)
            {
                return null;
            }

            // One shape covers the whole element; GetTooltip is passed as a callback, so its
            // content is built only when it is needed.
            return new[] { new TooltipElementShape(TooltipElement, GetTooltip) };
        }
    }
}

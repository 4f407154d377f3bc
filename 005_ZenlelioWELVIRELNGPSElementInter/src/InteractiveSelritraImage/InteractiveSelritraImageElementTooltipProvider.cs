/*
 * Builds the hover tooltips for the interactive image element. The provider turns each tuple from
 * the element's GetAllTooltips into a point shape that calls GetTooltip when its content is
 * needed. GetTooltip then builds a fresh creator from the injected services and the element's
 * current data, and packs the creator's entry collection, title and extension into one
 * ElementTooltip. The creator's entry collection holds an optional emphasized value group. After
 * it comes either a characteristic group, when the item has no measurement, or the
 * measurement-value entries. All four services must be non-null when the provider is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    /// <summary>
    /// Tooltip provider for the interactive selritra image element.
    /// </summary>
    public class InteractiveSelritraImageElementTooltipProvider : GenericElementTooltipProvider<InteractiveSelritraImageElement>
    {
        /// <summary>
        /// Kept only to be handed to each new tooltip creator; the provider itself never queries
        /// them.
        /// </summary>
        private readonly IInspectionPlanLookupService _InspectionPlanService;
        private readonly IDataBindingService _DataBindingService;
        private readonly IMeasurementService _MeasurementService;
        private readonly ISettingsService _SettingsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractiveSelritraImageElementTooltipProvider"/> class.
        /// </summary>
        /// <param name="inspectionPlanService"></param>
        /// <param name="dataBindingService"></param>
        /// <param name="measurementService"></param>
        /// <param name="settingsService"></param>
        public InteractiveSelritraImageElementTooltipProvider(IInspectionPlanLookupService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService, ISettingsService settingsService)
        {
            // Each dependency is checked here, so a null argument fails at construction rather
            // than later when a tooltip is first shown.
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException("inspectionPlanService");
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
            _MeasurementService = measurementService ?? throw new ArgumentNullException("measurementService");
            _SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");

            TooltipPointDetermination = TooltipPointDetermination.ShapeCenter;
        }

        /// <summary>
        /// Gets the tooltip
        /// </summary>
        /// <param name="tooltipInformation"></param>
        /// <returns></returns>
        private ElementTooltip GetTooltip(TooltipInformation tooltipInformation)
        {
            // A new creator is built on every call, reading TooltipElement and its Data at that
            // moment, so this provider caches no tooltip content between calls.
            var output = new InteractiveSelritraImageTooltipCreator(TooltipElement, _InspectionPlanService, _DataBindingService, _MeasurementService, _SettingsService.ToleranceLimitsConfiguration, TooltipElement.Data, tooltipInformation);

            // Collection, title and extension all come from the same creator, so they describe the
            // same TooltipInformation item.
            TooltipCollection toolTipCollection = output.CreateTooltipCollection();
            TooltipLine title = output.CreateTitle();
            ITooltipExtensionViewModel extension = output.CreateExtension();

            // The tooltip sizes itself to its content; double.NaN is WPF's value for an automatic
            // width and height.
            return new ElementTooltip(toolTipCollection, title, extension, SizeToContent.WidthAndHeight, double.NaN, double.NaN);
        }

        /// <summary>
        /// Shapes are produced only for the All filter; any other filter value yields an empty
        /// sequence.
        /// </summary>
        public override IEnumerable<TooltipShape> GetTooltipShapes(ToolTipShapesFilterType toolTipShapesFilterType = ToolTipShapesFilterType.All)
        {
            if (toolTipShapesFilterType != ToolTipShapesFilterType.All)
                return Enumerable.Empty<TooltipShape>();

            // Each tuple becomes a point shape whose content callback is GetTooltip, and ToArray
            // makes the result a fixed snapshot instead of re-running GetAllTooltips on each
            // enumeration.
            return TooltipElement.GetAllTooltips()
                .Select(t => new TooltipPointShape<TooltipInformation>(t.Item1, t.Item2, this.GetTooltip))
                .ToArray();
        }
    }

    /// <summary>
    /// Creator class for interactive selritra image element tooltips.
    /// </summary>
    internal partial class InteractiveSelritraImageTooltipCreator : Data.Tooltips.InspectionPlanEntityTooltipCreator<Zenlelio.WELVIREL.NGPS.Element.Element>
    {
        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
        private readonly IDataBindingService _DataBindingService;
        private readonly IMeasurementService _MeasurementService;
        private readonly PiWeb.Metrology.Configuration.ToleranceLimitsConfiguration _ToleranceLimitsConfiguration;
        private readonly Data.PlotData.PlotData _PlotData;
        private readonly TooltipInformation _DataItem;

        /// <summary>
        /// Creates TooltipCollection containing the content to display.
        /// </summary>
        /// <returns></returns>
        public override TooltipCollection CreateTooltipCollection()
        {
            // Entries are appended in display order: the emphasized value group first, then
            // characteristic or measurement entries.
            var tooltipEntries = new List<ITooltipEntry>();

            // Without a data item the tooltip is an empty collection rather than null.
            if (_DataItem == null)
                return new TooltipCollection(tooltipEntries);

            if (_DataItem.Value != null)
            {
                // Emphasize is set on the Value object held by the data item before it is turned
                // into the group's heading line.
                _DataItem.Value.Emphasize = true;
                var group = Data.Tooltips.TooltipFactory.CreateGroup(Data.Tooltips.TooltipFactory.CreateLine<InteractiveSelritraImageElement>(_DataItem.Value, "Info", ""));

                // The fixed spacing line ends the value group, separating it from the entries
                // added below.
                group.Add(Data.Tooltips.TooltipFactory.CreateFixedSpacingLine());

                tooltipEntries.Add(group);
            }

            // With no measurement, the characteristic description is shown instead. If Entity is
            // null, the name is an empty string and the hyperlink gets a null path.
            if (_DataItem.Measurement == null)
            {
                var characteristicName = _DataItem.Entity != null ? _PlotData.Characteristics.GetShortCharacteristicName(_DataItem.Entity) : "";
                var characteristicHyperlinkData = Data.Tooltips.HyperlinkTooltipProvider.CreateTooltipHyperLinkData(this.Element, _DataItem.Entity?.Path);

                // AddIfNotNull drops the group when the factory returns null, so no empty slot
                // enters the list.
                tooltipEntries.AddIfNotNull(Data.Tooltips.CharacteristicTooltipFactory.CreateCharacteristicGroup(_InspectionPlanLookupService, _DataItem.Entity, characteristicHyperlinkData, characteristicName));
            }
            else
            {
                // When a measurement is present, a measurement-value provider builds all remaining
                // entries from the plot data, services, tolerance limits and that measurement.
                var tooltipProvider = new Data.Tooltips.PlotDataMeasurementValueTooltipProvider(_PlotData, this.Element, _InspectionPlanLookupService, _MeasurementService, _ToleranceLimitsConfiguration, _DataItem.Measurement);
                tooltipEntries.AddRange(tooltipProvider.CreateTooltipEntries());
            }

            return new TooltipCollection(tooltipEntries);
        }

        /// <summary>
        /// Creates the extension view model to display.
        /// </summary>
        /// <returns></returns>
        public override ITooltipExtensionViewModel CreateExtension()
        {
            // The extension is built from the data binding service, the element and the inherited
            // Entities.
            return Data.Tooltips.TooltipFactory.CreateExtension(_DataBindingService, this.Element, this.Entities);
        }
    }
}

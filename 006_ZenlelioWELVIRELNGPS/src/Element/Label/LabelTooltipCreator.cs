/*
 * Builds the hover tooltip and its extension for an element bound to inspection plan entities.
 * CreateTooltipCollection combines per-entity characteristic groups with entries from
 * SystemVarTooltipProvider. CreateExtension hands the data binding service, element and entities
 * to TooltipFactory.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    /// <inheritdoc />
    /// <summary>
    /// This class provides tooltips for System variable labels. It uses the SystemVarTooltipProvider.
    /// </summary>
    public class LabelTooltipCreator : InspectionPlanEntityTooltipCreator<global::Zenlelio.WELVIREL.NGPS.Element.Element>
    {
        #region Fields

        /// <summary>
        /// The services are kept for each tooltip build and passed on to the tooltip providers.
        /// </summary>
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IDataBindingService _DataBindingService;
        private readonly IMeasurementService _MeasurementService;
        private readonly ToleranceLimitsConfiguration _ToleranceLimitsConfiguration;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelTooltipCreator"/> class.
        /// </summary>
        public LabelTooltipCreator(global::Zenlelio.WELVIREL.NGPS.Element.Element element, IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService, ToleranceLimitsConfiguration toleranceLimitsConfiguration, System.Collections.Generic.IReadOnlyList<IInspectionPlanEntity> entities)
            : base(element, entities)
        {
            // The three services are required and rejected with ArgumentNullException.
            if (inspectionPlanService == null)
                throw new ArgumentNullException("inspectionPlanService");

            if (dataBindingService == null)
                throw new ArgumentNullException("dataBindingService");

            if (measurementService == null)
                throw new ArgumentNullException("measurementService");

            _InspectionPlanService = inspectionPlanService;
            _DataBindingService = dataBindingService;
            _MeasurementService = measurementService;
            // A null tolerance configuration is replaced by ToleranceLimitsConfiguration.Default
            // instead of being rejected.
            _ToleranceLimitsConfiguration = toleranceLimitsConfiguration ?? ToleranceLimitsConfiguration.Default;
        }

        /// <inheritdoc />
        public override TooltipCollection CreateTooltipCollection()
        {
            // Materialized once into an array because it is tested for emptiness per entity and
            // appended afterwards.
            ITooltipEntry[] characteristicTooltipEntries = SystemVarTooltipProvider.CreateTooltipEntries(Element, _InspectionPlanService, _DataBindingService, _MeasurementService, _ToleranceLimitsConfiguration).ToArray();

            var tooltipEntries = new System.Collections.Generic.List<ITooltipEntry>();

            // Per-entity groups are built only for up to three entities. With four or more, the
            // tooltip holds only the system-variable entries.
            if (Entities.Count <= 3)
            {
                // The common parent of the distinct, non-null parent part paths serves as the base
                // for shorter characteristic names.
                PathInformation commonPath = DataService.Rest.PathInformationExtension.FindCommonParent(Entities.Select(p => p.Path.ParentPartPath).Distinct().FilterNull());

                foreach (var entity in Entities)
                {
                    // The name is relative to the common path unless the entity's own path equals
                    // it, in which case the full path string is used.
                    string characteristicName = commonPath != entity.Path ? DataService.Rest.PathInformationExtension.AsRelativePathStringTo(entity.Path, commonPath) : entity.Path.ToString();
                    var hyperLinkData = HyperlinkTooltipProvider.CreateTooltipHyperLinkData(Element, entity.Path);
                    tooltipEntries.AddIfNotNull(CharacteristicTooltipFactory.CreateCharacteristicGroup(_InspectionPlanService, entity, hyperLinkData, characteristicName));

                    // When there are no system-variable entries, each entity gets a fallback line
                    // with its name right after its group.
                    if (characteristicTooltipEntries.IsNullOrEmpty())
                    {
                        tooltipEntries.Add(CharacteristicTooltipFactory.CreateCharacteristicNameFallbackLine(characteristicName));
                    }
                }
            }

            if (!characteristicTooltipEntries.IsNullOrEmpty())
            {
                // System-variable entries are always placed after the per-entity entries.
                tooltipEntries.AddRange(characteristicTooltipEntries);
            }

            return new TooltipCollection(tooltipEntries);
        }

        /// <inheritdoc />
        public override ITooltipExtensionViewModel CreateExtension()
        {
            return TooltipFactory.CreateExtension(_DataBindingService, Element, Entities);
        }
    }
}

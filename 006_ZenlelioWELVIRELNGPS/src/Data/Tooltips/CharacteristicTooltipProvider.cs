/*
 * Builds tooltip groups for inspection plan entities in the context of one element. The element
 * serves both as the data binding source and as the hyperlink target. The characteristic group
 * gets a short name based on all characteristics bound to the element, plus link data for the
 * entity's path; the factory does the layout. The attribute group keeps only attributes whose keys
 * the configuration marks as characteristic keys.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Element = Zenlelio.WELVIREL.NGPS.Element.Element;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
    public class CharacteristicTooltipProvider : ICharacteristicTooltipProvider
    {
        private readonly Element.Element _Element;
        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
        private readonly IDataBindingService _DataBindingService;

        /// <summary>
        /// Both services are required, but the element is not checked for null.
        /// </summary>
        public CharacteristicTooltipProvider(Element.Element element, IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService)
        {
            _Element = element;
            _InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
        }

        private static string GetShortCharacteristicName(IDataBindingService dataBindingService, IDataBindingSource dataBindingSource, IInspectionPlanEntity entity)
        {
            // Only bound entities of characteristic type take part in shortening the name.
            var characteristic = dataBindingService.GetEntities(dataBindingSource, false).Where(c => c.Type == InspectionPlanEntity.Characteristic);

            return entity?.GetShortCharacteristicName(characteristic);
        }

        public TooltipGroup CreateCharacteristicGroup(IInspectionPlanEntity entity)
        {
            if (entity == null)
            {
                return null;
            }

            // The factory returns no group when this short name is null or empty, for example when
            // the entity has no short name among the bound characteristics.
            var shortName = GetShortCharacteristicName(_DataBindingService, _Element, entity);

            var linkData = HyperlinkTooltipProvider.CreateTooltipHyperLinkData(_Element, entity.Path);

            return CharacteristicTooltipFactory.CreateCharacteristicGroup(_InspectionPlanLookupService, entity, linkData, shortName);
        }

        public TooltipGroup CreateAttributeGroup(IInspectionPlanEntity entity)
        {
            // The factory returns null when there is no configuration or the entity has no
            // attributes.
            return CharacteristicTooltipFactory.CreateAttributeGroup(_InspectionPlanLookupService?.Configuration, entity);
        }
    }
}

/*
 * Builds a characteristic tooltip group for plot data, using the short characteristic name taken
 * from the plot data's characteristic collection. Plot data and the lookup service are required at
 * construction. Group creation also needs the plot data to currently hold characteristics.
 */
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
	/// <summary>Provides tooltips for plot data characteristics.</summary>
	public class PlotDataCharacteristicTooltipProvider : ICharacteristicTooltipProvider
	{
		readonly Element.Element _Element;
		readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		readonly PlotData.PlotData _PlotData;

		/// <summary>Initialise the plot data characteristic tooltip provider.</summary>
		public PlotDataCharacteristicTooltipProvider(Element.Element element, IInspectionPlanLookupService inspectionPlanLookupService, PlotData.PlotData plotData)
		{
			_Element = element;
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
			_PlotData = plotData ?? throw new ArgumentNullException(nameof(plotData));
		}

		static string GetShortCharacteristicName(PlotData.PlotData plotData, IInspectionPlanEntity entity)
		{
			// Yields null for a null entity or when the plot data has no characteristic
			// collection.
			return entity != null ? plotData.Characteristics?.GetShortCharacteristicName(entity) : null;
		}

		/// <inheritdoc />
		public TooltipGroup CreateCharacteristicGroup(IInspectionPlanEntity entity)
		{
			// Returning null lets callers that use AddIfNotNull drop the group entirely.
			if (entity == null || _PlotData.Characteristics == null)
			{
				return null;
			}

			var name = GetShortCharacteristicName(_PlotData, entity);

			// The hyperlink data ties the group to this element and to the entity's inspection
			// plan path.
			var hyperLinkProvider = HyperlinkTooltipProvider.CreateTooltipHyperLinkData(_Element, entity.Path);
			return CharacteristicTooltipFactory.CreateCharacteristicGroup(_InspectionPlanLookupService, entity, hyperLinkProvider, name);
		}

		/// <inheritdoc />
		public TooltipGroup CreateAttributeGroup(IInspectionPlanEntity entity)
		{
			// Does not use the plot data and performs no null check on the entity, leaving that to
			// the factory.
			return CharacteristicTooltipFactory.CreateAttributeGroup(_InspectionPlanLookupService.Configuration, entity);
		}
	}
}

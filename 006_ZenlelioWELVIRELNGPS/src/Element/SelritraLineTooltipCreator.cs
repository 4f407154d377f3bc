/*
 * Builds the tooltip for a line element that links a connection point to another element. The
 * constructor resolves the inspection plan entities behind the line's other element and passes
 * them to the base class, which exposes them as Entities. CreateTooltipCollection then stacks four
 * kinds of entries in order: one characteristic group per entity (only for a
 * SelritraConnectionPoint), a CAD position group, a group of CAD model information, and a fallback
 * name line per entity. CreateExtension builds the extension view model from those same entities.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	internal class SelritraLineTooltipCreator : InspectionPlanEntityTooltipCreator<Element>
	{
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly IDataBindingService _DataBindingService;
		private readonly MIBACAD _SelritraCadInformation;
		private readonly LineInformation _SelritraLineInformation;

		internal SelritraLineTooltipCreator(Element element, IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, MIBACAD selritraCadInformation, LineInformation selritraLineInformation) : base(element, GetInspectionPlanEntities(selritraLineInformation, inspectionPlanService))
		{
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_SelritraCadInformation = selritraCadInformation ?? throw new ArgumentNullException(nameof(selritraCadInformation));
			// May stay null; CreateTooltipCollection then returns an empty collection.
			_SelritraLineInformation = selritraLineInformation;
		}

		/// <summary>
		/// The four fixed lines always appear, with null values shown as empty. The date line is
		/// added only when DatumSpecified is set, and it is formatted with the current UI culture.
		/// </summary>
		private TooltipGroup CreateSelritraInformationGroup(MIBACAD selritraCadInformation)
		{
			List<TooltipLine> selritraInformation = new List<TooltipLine>
			{
				CreateSelritraInformationLine("SelritraInformation.Editor", "Editor_InfoText", selritraCadInformation.Bearbeiter),
				CreateSelritraInformationLine("SelritraInformation.ModelName", "ModelName_InfoText", selritraCadInformation.Modellname),
				CreateSelritraInformationLine("SelritraInformation.ArticleCode", "ArticleCode_InfoText", selritraCadInformation.Sachnummer),
				CreateSelritraInformationLine("SelritraInformation.GeneratingSystem", "GeneratingSystem_InfoText", selritraCadInformation.Erzeugendes_System),
			};

			if(_SelritraCadInformation.DatumSpecified)
			{
				selritraInformation.Add(CreateSelritraInformationLine("SelritraInformation.Date", "Date_InfoText",
					_SelritraCadInformation.Datum.ToString(System.Globalization.CultureInfo.CurrentUICulture)));
			}
			return TooltipFactory.CreateGroup<ImageElement>(selritraInformation, "SelritraInformation", ResourceHelper.Get<SELRITRA>("Selritra_InfoText"), 0);
		}

        /// <summary>
        /// The label text comes from the resource identifier, and the key names the line within the
        /// group.
        /// </summary>
        private TooltipLine CreateSelritraInformationLine(string key, string identifier, string value = null)
        {
            return TooltipFactory.CreateLine<ImageElement>(new LiteralTooltipValue(value ?? ""), key, ResourceHelper.Get<SELRITRA>(identifier));
        }

        /// <summary>
        /// Returns null when the line information or its connection point is null. Otherwise the
        /// entities come from the data names of the other element's parent group, or of the element
        /// itself when it has no parent group.
        /// </summary>
        private static IReadOnlyList<IInspectionPlanEntity> GetInspectionPlanEntities(LineInformation selritraLineInformation, IInspectionPlanLookupService inspectionPlanLookupService)
        {
            if (selritraLineInformation?.ConnectionPoint == null)
                return null;

            // A set, so several data names that resolve to the same entity add it only once.
            var entitySet = new HashSet<IInspectionPlanEntity>();
            var resolveElement = selritraLineInformation.OtherElement;
            var parentGroup = ElementFinder.GetParentGroup(selritraLineInformation.OtherElement, true);
            if (parentGroup != null)
                resolveElement = parentGroup;

            // Paths with no matching entity come back null from the lookup and are dropped by
            // FilterNull.
            entitySet.UnionWith(resolveElement.GetResultingDataNames().DataNames.Select(dn => inspectionPlanLookupService.GetEntity(dn.Path)).FilterNull());
            return entitySet.ToArray();
        }

        public override TooltipCollection CreateTooltipCollection()
		{
			List<ITooltipEntry> tooltipEntries = new List<ITooltipEntry>();
            if (_SelritraLineInformation is null)
                return new TooltipCollection(tooltipEntries);
			// Stays default unless the connection point is a SelritraConnectionPoint, so fallback
			// names are then built without a common parent.
			var commonParentPath = default(PiWeb.Api.DataService.Rest.PathInformation);
            var selritraConnectionPoint = _SelritraLineInformation.ConnectionPoint as SelritraConnectionPoint;
            if(selritraConnectionPoint != null)
            {
                // The shared parent of all entity paths, so each group can show a short name
                // relative to it.
                commonParentPath = PiWeb.Api.DataService.Rest.PathInformationExtension.FindCommonParent(Entities.Select(e => e.Path));
                foreach (var entity in Entities)
                {
                    var entityName = entity.GetShortCharacteristicName(commonParentPath);
                    var hyperLinkData = HyperlinkTooltipProvider.CreateTooltipHyperLinkData(Element, entity.Path);
                    tooltipEntries.AddIfNotNull(CharacteristicTooltipFactory.CreateCharacteristicGroup(_InspectionPlanService, entity, hyperLinkData, entityName));
                }
            }
            // The CAD location is null unless the connection point is a SelritraConnectionPoint.
            // Decimals use the largest value across entities; for example, entities with 2 and 4
            // decimals give 4.
            tooltipEntries.Add(TooltipFactory.CreateGroup(TooltipFactory.CreateCadPositionLine(selritraConnectionPoint?.CadLocation, Entities.Max(entity => entity.GetDecimals()))));

			tooltipEntries.Add(CreateSelritraInformationGroup(_SelritraCadInformation));

			// One fallback name line per entity is added whatever the connection point type. The
			// names are shortened only when a common parent path was found above.
			tooltipEntries.AddRange(Entities.Select(characteristic =>
				CharacteristicTooltipFactory.CreateCharacteristicNameFallbackLine(characteristic.GetShortCharacteristicName(commonParentPath))));
			return new TooltipCollection(tooltipEntries);
		}

		/// <summary>
		/// Uses the same Entities as the tooltip, so the extension and the tooltip cover one set of
		/// characteristics.
		/// </summary>
		public override ITooltipExtensionViewModel CreateExtension()
		{
			return TooltipFactory.CreateExtension(_DataBindingService, Element, Entities);
		}
	}
}

/*
 * Builds the tooltip entries for one measurement value of a characteristic and, when given, the
 * measurement it belongs to. Every builder branches on the characteristic type. Attributive
 * characteristics show a catalog entry looked up from the value, and all other types show a
 * formatted number with nominal and tolerance limit lines. The public entry point stacks groups in
 * a fixed order: the measurement comment, the CAD position, a line tagged "FALLBACKLINE", the
 * value group, the limit usage, and finally a filtered attribute group with hyperlinks attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Api.Common;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using CharacteristicType = Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownCatalogEntries.Characteristic.Type;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
	public static class MeasurementValueTooltipFactory
	{
		public const string ValueGroup = nameof(ValueGroup);

		/// <summary>
		/// Returns an empty list only when both measurement and value are null.
		/// inspectionPlanLookupService must be non-null because its Configuration is read for the
		/// attribute group. With only a measurement, the result holds just the comment group and
		/// possibly the attribute group.
		/// </summary>
		public static IEnumerable<ITooltipEntry> CreateValueEntries(Element.Element element, IInspectionPlanLookupService inspectionPlanLookupService, ToleranceLimitsConfiguration limitsConfiguration, GroupedMeasurement measurement, MeasurementValue value)
		{
			var tooltipEntries = new List<ITooltipEntry>();
			if (measurement == null && value == null)
			{
				return tooltipEntries;
			}

			// This group is added whenever either argument is present, so a null measurement
			// passes a null comment here.
			tooltipEntries.Add(TooltipFactory.CreateGroup(TooltipFactory.CreateCommentLine(measurement?.Comment)));

			// Contributes nothing when value is null, because the overload below returns an empty
			// list.
			tooltipEntries.AddRange(CreateValueEntries(inspectionPlanLookupService, limitsConfiguration, value));

			// Skipped when CreateAttributeGroup returns null, which happens with no attributes on
			// either side or no configuration.
			tooltipEntries.AddIfNotNull(CreateAttributeGroup(element, inspectionPlanLookupService.Configuration, measurement, value));
			return tooltipEntries;
		}

		/// <summary>
		/// value.Characteristic is dereferenced without a check, so any non-null value must carry a
		/// characteristic. The output order is CAD position group, fallback line, value group, then
		/// the limit usage group for non-attributive characteristics only.
		/// </summary>
		public static IEnumerable<ITooltipEntry> CreateValueEntries(IInspectionPlanLookupService inspectionPlanLookupService, ToleranceLimitsConfiguration limitsConfiguration, MeasurementValue value)
		{
			var tooltipEntries = new List<ITooltipEntry>();
			if (value == null)
			{
				return tooltipEntries;
			}

			var entity = value.Characteristic;
			var decimals = entity.GetDecimals();
			var characteristicType = entity.GetCharacteristicType();

			tooltipEntries.Add(TooltipFactory.CreateGroup(TooltipFactory.CreateCadPositionLine(entity.GetCadLocation(), decimals)));

			// The value group and the fallback line are both built from the same raw value. The
			// fallback line is added first, and the value group is added only after any limit
			// lines have been appended to it.
			var valueGroup = CreateValueGroup(inspectionPlanLookupService, entity, value.Value);
			var fallbackLine = CreateFallbackLine(inspectionPlanLookupService, entity, value.Value);
			tooltipEntries.Add(fallbackLine);

			// Attributive characteristics have no tolerance limits. For all others, the limit
			// lines follow the actual and nominal lines inside the same group.
			if (characteristicType != CharacteristicType.Attributive)
			{
				foreach (var tooltipLine in LimitsTooltipFactory.CreateLimitsLines(limitsConfiguration, entity))
				{
					valueGroup.Add(tooltipLine);
				}
			}

			tooltipEntries.Add(valueGroup);

			if (characteristicType != CharacteristicType.Attributive)
			{
				// Limit usage is measured against the base tolerance limits, whatever limits the
				// configuration defines.
				tooltipEntries.Add(TooltipFactory.CreateGroup(LimitsTooltipFactory.CreateLimitUsageValueLine(value.Value, WellKnownToleranceLimits.Base, entity, limitsConfiguration)));
			}

			return tooltipEntries;
		}

		/// <summary>
		/// Every value group carries the ValueGroup identifier, so callers can find it among the
		/// entries.
		/// </summary>
		public static TooltipGroup CreateValueGroup(IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity entity, double? value)
		{
			var tooltipLines = CreateValueLines(inspectionPlanLookupService, entity, value);

			return new TooltipGroup(ValueGroup, tooltipLines);
		}

		public static IEnumerable<TooltipLine> CreateValueLines(IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity entity, double? value)
		{
			var characteristicType = entity.GetCharacteristicType();

			return characteristicType != CharacteristicType.Attributive
				? CreateNumericValueLines(entity, value)
				: CreateCatalogBasedValueLines(inspectionPlanLookupService, entity, value);
		}

		/// <summary>
		/// Two lines share the characteristic's decimals and unit: the actual value first, then the
		/// nominal value.
		/// </summary>
		static IEnumerable<TooltipLine> CreateNumericValueLines(IInspectionPlanEntity entity, double? value)
		{
			var decimals = entity.GetDecimals();
			var unit = entity.GetUnit();

			return new List<TooltipLine>
			{
				TooltipFactory.CreateActualValueLine(value, decimals, unit),
				TooltipFactory.CreateNominalValueLine(entity.GetNominal(), decimals, unit)
			};
		}

		/// <summary>
		/// Catalog values get a single actual-value line and no nominal line.
		/// </summary>
		static IEnumerable<TooltipLine> CreateCatalogBasedValueLines(IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity entity, double? value)
		{
			var catalogBasedValueEntry = CreateCatalogBasedValueEntry(inspectionPlanLookupService, entity, value);
			var items = new List<TooltipLine>();
			items.Add(new TooltipLine("ActualValue", TooltipFactory.ActualValueLabel, catalogBasedValueEntry));
			return items;
		}

		/// <summary>
		/// Uses the same type dispatch as CreateValueLines, but yields one line tagged
		/// "FALLBACKLINE" instead of a group.
		/// </summary>
		public static TooltipLine CreateFallbackLine(IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity entity, double? value)
		{
			var characteristicType = entity.GetCharacteristicType();

			return characteristicType != CharacteristicType.Attributive
				? CreateNumericValueFallbackLine(entity, value)
				: CreateCatalogBasedValueFallbackLine(inspectionPlanLookupService, entity, value);
		}

		static TooltipLine CreateNumericValueFallbackLine(IInspectionPlanEntity entity, double? value)
		{
			var decimals = entity.GetDecimals();
			var unit = entity.GetUnit();

			return TooltipFactory.CreateLine(new NumericTooltipValue(value, decimals, unit, new ExtendedNumericTooltipValueFormatter(null)), "FALLBACKLINE");
		}

		static TooltipLine CreateCatalogBasedValueFallbackLine(IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity entity, double? value)
		{
			return TooltipFactory.CreateLine(CreateCatalogBasedValueEntry(inspectionPlanLookupService, entity, value), "FALLBACKLINE");
		}

		/// <summary>
		/// Uses the same dispatch again, returning the bare tooltip value without wrapping it in a
		/// line.
		/// </summary>
		public static ITooltipValue CreateValueEntry(IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity entity, double? value)
		{
			var characteristicType = entity.GetCharacteristicType();

			return characteristicType != CharacteristicType.Attributive
				? CreateNumericValueEntry(entity, value)
				: CreateCatalogBasedValueEntry(inspectionPlanLookupService, entity, value);
		}

		static ITooltipValue CreateNumericValueEntry(IInspectionPlanEntity entity, double? value)
		{
			var decimals = entity.GetDecimals();
			var unit = entity.GetUnit();

			return new NumericTooltipValue(value, decimals, unit, new ExtendedNumericTooltipValueFormatter(null));
		}

		/// <summary>
		/// When no catalog entry is found, the attribute value still gets built, with a null key
		/// and a null description. The description text is chosen through the configuration's
		/// catalog attributes.
		/// </summary>
		static ITooltipValue CreateCatalogBasedValueEntry(IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity entity, double? value)
		{
			var catalogEntry = GetCatalogEntry(inspectionPlanLookupService, entity, value);
			var configuration = inspectionPlanLookupService.Configuration;

			return new AttributeTooltipValue(configuration, (ushort?) catalogEntry?.Key, catalogEntry?.GetDescription(configuration.CatalogAttributes), catalogEntry);
		}

		/// <summary>
		/// Returns null in four cases: the value is missing, the characteristic has no measurement
		/// value catalog, the value does not convert to a 16-bit key, or the service has no
		/// catalogs. Example: a value of 3 on a characteristic with catalog U looks up Catalogs[U,
		/// 3].
		/// </summary>
		static CatalogEntry GetCatalogEntry(IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity entity, double? value)
		{
			if (!value.HasValue)
			{
				return null;
			}

			var characteristicCatalogUuid = entity.GetMeasurementValueCatalogUuid();
			if (!characteristicCatalogUuid.HasValue)
			{
				return null;
			}

			if (!Zenlelio.WELVIREL.PiWeb.Common.Util.TryConvert.ToInt16(value.Value, out var entryKey))
			{
				return null;
			}

			return inspectionPlanLookupService.Catalogs?[characteristicCatalogUuid.Value, entryKey];
		}

		/// <summary>
		/// Picks the "AggregatedMeasurement" or "Measurement" resource text as the label, resolved
		/// through the PlotData type.
		/// </summary>
		public static TooltipLine CreateMeasurementLine(bool isAggregatedMeasurement, string measurementName)
		{
			return TooltipFactory.CreateMeasurementNameLine(isAggregatedMeasurement ? ResourceHelper.Get<Data.PlotData.PlotData>("AggregatedMeasurement") : ResourceHelper.Get<Data.PlotData.PlotData>("Measurement"), measurementName);
		}

		/// <summary>
		/// A missing attribute list on either side counts as empty. Measurement attributes except
		/// key 100 come first, then value attributes except key 1. Only keys the configuration
		/// classifies as measurement or value keys are kept, and Concat does not remove duplicate
		/// keys.
		/// </summary>
		public static TooltipGroup CreateAttributeGroup(Element.Element element, Configuration configuration, GroupedMeasurement measurement, MeasurementValue value)
		{
			if ((value?.Attributes == null && measurement?.Attributes == null) || configuration == null)
			{
				return null;
			}

			var attributes = (measurement?.Attributes ?? new List<Zenlelio.WELVIREL.PiWeb.InspectionPlan.AttributeValue>()).Where(i => i.Key != 100)
				.Concat((value?.Attributes ?? new List<Zenlelio.WELVIREL.PiWeb.InspectionPlan.AttributeValue>()).Where(i => i.Key != 1))
				.Where(x => configuration.IsMeasurementKey(x.Key) || configuration.IsValueKey(x.Key));

			return AttributeTooltipFactory.CreateAttributeGroup(configuration, attributes)
				.ExtendWithHyperlinkSupport(element, value?.Characteristic.Path, measurement?.UUID);
		}

		/// <summary>Adds runtime-evaluated hyperlinks to the attribute values of a tooltip attribute group.</summary>
		public static TooltipGroup ExtendWithHyperlinkSupport(this TooltipGroup attributeGroup, Element.Element element, PathInformation characteristicPath, params Guid?[] measurementUuids)
		{
			// The null check lets CreateAttributeGroup's result flow through unchanged.
			if (attributeGroup == null)
			{
				return null;
			}

			return HyperlinkTooltipProvider.ApplyHyperlinkToContent(attributeGroup, tooltipValue =>
			{
				// Only attribute values whose key is neither 1 nor 4 get hyperlink data, and every
				// other entry yields null. ToArray gives each attribute its own copy of the UUID
				// array.
				if (tooltipValue is AttributeTooltipValue attribute && attribute.Key != 1 && attribute.Key != 4)
				{
					var contextProvider = HyperlinkTooltipProvider.CreateTooltipHyperLinkData(attribute, element, characteristicPath, measurementUuids.ToArray());

					return HyperlinkTooltipProvider.CreateHyperlinkDataForRuntimeModifier(contextProvider, HyperlinkTooltipProvider.CreateHyperlinkTooltipForRuntimeModifier(attribute.Description, attribute.Content));
				}

				return null;
			});
		}
	}
}

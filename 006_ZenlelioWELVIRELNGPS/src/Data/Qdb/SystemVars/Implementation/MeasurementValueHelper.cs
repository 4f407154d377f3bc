using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;

/// <summary>
/// A helper to get the values of measurement and measurement value attributes.
/// </summary>
public static class MeasurementValueHelper
{
	/// <summary> A delegate to visit and modify the value of a measurement value attribute.</summary>
	public delegate object ValueTransformer(object measurementValueAttributeValue, IInspectionPlanEntity inspectionPlanEntity);

	/// <summary>
	///     Gets the values of a measurement or measurement value attribute.
	/// </summary>
	/// <param name="inspectionPlanService">An <see cref="IInspectionPlanLookupService" /> object is used to determine the plan entity type
	///     or the configuration.</param>
	/// <param name="measurementService">An <see cref="IMeasurementService" /> object is used to get the measured part.</param>
	/// <param name="element">An <see cref="Element.Element" /> which should be used to map between measurements and inspection plan.</param>
	/// <param name="systemVarDataProvider">An <see cref="ISystemVarDataProvider" /> implements the measurements source for system variables.</param>
	/// <param name="restrictToFirstCharacteristic">Specifies whether the values are restricted to the first characteristic.</param>
	/// <param name="measurementIndex">The measurement index if only values of a certain measurement are queried, otherwise <c>null</c>.</param>
	/// <param name="attributeKey">The key of the attribute to retrieve.</param>
	/// <param name="catalogColumn">The catalog column in which context the attribute should be retrieved in case the attribute is a catalog attribute.</param>
	/// <param name="valueTransformer">
	///     A delegate to modify the value of a measurement value attribute.
	///     This is applied to every measurement value attribute, thus it must check for the attributes key if it processes the correct attribute. 
	/// </param>
	/// <returns>
	///     The single value if a <paramref name="measurementIndex"/> is given and exactly one value is found, otherwise an array of the values.<br/>
	///     If no values are found or the <paramref name="systemVarDataProvider"/> is <see langword="null"/>, <see langword="null"/> is returned.
	/// </returns>
	public static object GetMeasurementValueAttribute(IInspectionPlanLookupService inspectionPlanService, IMeasurementService measurementService,
		Zenlelio.WELVIREL.NGPS.Element.Element element, ISystemVarDataProvider systemVarDataProvider, bool restrictToFirstCharacteristic, int? measurementIndex,
		int? attributeKey, int? catalogColumn, ValueTransformer valueTransformer = null)
	{
		// The definition lookup also guards the cast to ushort, because an unknown key ends here
		// with null before any measurement is read.
		if (inspectionPlanService == null || systemVarDataProvider == null || attributeKey == null ||
			inspectionPlanService.Configuration.GetDefinition((ushort)attributeKey.Value) == null)
		{
			return null;
		}

		// Every failure inside is swallowed and reported as null, the same as "no values".
		try
		{
			AbstractAttributeDefinition attributeDefinition = inspectionPlanService.Configuration.GetDefinition((ushort)attributeKey.Value);
			IMeasurementViewCollection measurementViews = systemVarDataProvider.GetMeasurements(measurementIndex);
			if (measurementViews == null)
			{
				return null;
			}

			List<object> values = null;
			// The attribute's entity type decides the source: characteristic attributes come from
			// measured values, and part attributes come from the measurement itself.
			Entity? attributeType = inspectionPlanService.Configuration.GetTypeForKey(attributeDefinition.Key);
			if (attributeType != null)
			{
				switch (attributeType.Value)
				{
					case Entity.Characteristic:
						// This uses different flags from the count variables, which call
						// GetEntities(true, false).
						IEnumerable<IInspectionPlanEntity> inspectionPlanEntities = systemVarDataProvider.GetEntities(false, true);
						AttributeDefinition[] catalogAttributes = inspectionPlanService.Configuration.CatalogAttributes;
						if (inspectionPlanEntities.Any())
						{
							if (restrictToFirstCharacteristic)
							{
								// First() takes the provider's own order, so "first
								// characteristic" means whatever the provider enumerates first.
								inspectionPlanEntities = new[] { inspectionPlanEntities.First() };
							}

							// A plain AttributeDefinition is a simple attribute, and any other
							// definition type is handled as a catalog attribute.
							if (attributeDefinition is AttributeDefinition)
							{
								values = GetMeasurementValueSimpleAttribute(attributeDefinition.Key, inspectionPlanService.Catalogs, catalogAttributes,
									measurementViews, inspectionPlanEntities, valueTransformer);
							}
							else
							{
								values = GetMeasurementValueCatalogAttribute(attributeDefinition.Key, catalogColumn, catalogAttributes, measurementViews,
									inspectionPlanEntities);
							}
						}

						break;
					case Entity.Part:
						// Part attributes need the part above the element, and without one the
						// values stay null and the method returns null.
						Guid? partUuid = element.GetParentPartUuid(inspectionPlanService, measurementService);
						if (partUuid == null)
						{
							break;
						}

						if (attributeDefinition is AttributeDefinition)
						{
							values = GetMeasurementSimpleAttribute(attributeDefinition.Key, partUuid.Value, measurementViews);
						}
						else
						{
							values = GetMeasurementCatalogAttribute(attributeDefinition.Key, partUuid.Value, catalogColumn,
								inspectionPlanService.Configuration.CatalogAttributes, measurementViews);
						}

						break;
				}
			}

			if (values == null)
			{
				return null;
			}

			// Missing values are dropped before counting, so for example [5, null, 7] gives an
			// array of two values.
			values = values.FilterNull().ToList();
			if (values.Count == 0)
			{
				return null;
			}

			// A single value is unwrapped only when a specific measurement was requested, and
			// otherwise even one value comes back as an array.
			if (measurementIndex != null && values.Count == 1)
			{
				return values[0];
			}

			return values.ToArray();
		}
		catch
		{
			// ignored
		}

		return null;
	}

	private static List<object> GetMeasurementSimpleAttribute(ushort attributeKey, Guid partUuid, IMeasurementViewCollection collection)
	{
		return collection.Select(view => view.GetMeasurementAttribute(attributeKey, partUuid)).ToList();
	}

	private static List<object> GetMeasurementCatalogAttribute(ushort attributeKey, Guid partUuid, int? catalogColumn, AttributeDefinition[] catalogAttributes,
		IMeasurementViewCollection collection)
	{
		return collection.Select(view => view.GetMeasurementAttribute(attributeKey, partUuid) as CatalogEntry)
			.Select(catalogEntry => ConvertCatalogEntry(catalogEntry, catalogColumn, catalogAttributes)).ToList();
	}

	private static List<object> GetMeasurementValueSimpleAttribute(ushort attributeKey, CatalogCollection catalogs, AttributeDefinition[] catalogAttributes,
		IMeasurementViewCollection collection, IEnumerable<IInspectionPlanEntity> entities, ValueTransformer valueTransformer = null)
	{
		var values = new List<object>();
		foreach (IInspectionPlanEntity entity in entities)
		{
			// Key 1 on an appearance characteristic holds a catalog entry index rather than a
			// plain value, so it is mapped through that characteristic's catalog.
			if (attributeKey == WellKnownKeys.Value.MeasuredValue && entity.GetCharacteristicType() == WellKnownCatalogEntries.Characteristic.Type.Appearance)
			{
				Guid? catalogUuid = entity.GetMeasurementValueCatalogUuid();
				// An appearance characteristic without a catalog UUID adds no values at all.
				if (catalogUuid != null)
				{
					Catalog catalog = catalogs[catalogUuid.Value];

					// valueTransformer is not applied on this branch.
					values.AddRange(collection.Select(view => view.GetValueAttribute(attributeKey, entity.Uuid)).Select(v =>
						ConvertAttributiveMeasurementValue(v, catalog, catalogAttributes)));
				}
			}
			else
			{
				// The transformer sees each raw value together with its entity, and must itself
				// check which attribute it is handling.
				if (valueTransformer is not null)
					values.AddRange(collection.Select(view => valueTransformer.Invoke(view.GetValueAttribute(attributeKey, entity.Uuid), entity)));
				else
					values.AddRange(collection.Select(view => view.GetValueAttribute(attributeKey, entity.Uuid)));
			}
		}

		return values;
	}

	private static List<object> GetMeasurementValueCatalogAttribute(ushort attributeKey, int? catalogColumn, AttributeDefinition[] catalogAttributes,
		IMeasurementViewCollection measurementViewCollection, IEnumerable<IInspectionPlanEntity> entities)
	{
		// The result is ordered entity by entity, with all of one entity's measurements before the
		// next entity.
		return entities.SelectMany(entity =>
			measurementViewCollection.Select(view => view.GetValueAttribute(attributeKey, entity.Uuid))
				.Select(v => v as CatalogEntry)
				.Select(catalogEntry => ConvertCatalogEntry(catalogEntry, catalogColumn, catalogAttributes))).ToList();
	}

	private static object ConvertAttributiveMeasurementValue(object measValue, Catalog catalog, AttributeDefinition[] catalogAttributes)
	{
		// A value that does not convert to Int16 becomes null and is then removed by the caller's
		// null filter.
		if (!TryConvert.ToInt16(measValue, out var entryIndex))
		{
			return null;
		}

		CatalogEntry catalogEntry = catalog[entryIndex];
		if (catalogEntry != null)
		{
			return new CatalogEntryDescription(catalogEntry, catalogAttributes);
		}

		// An index missing from the catalog keeps the raw measured value instead of dropping it.
		return measValue;
	}

	private static object ConvertCatalogEntry(CatalogEntry catEntry, int? catalogColumn, AttributeDefinition[] catalogAttributes)
	{
		if (catEntry == null)
		{
			return null;
		}

		// With a column given, only that column's value of the entry is returned instead of the
		// full entry description.
		if (catalogColumn != null)
		{
			return catEntry.GetAttributeValue((ushort)catalogColumn.Value);
		}

		return new CatalogEntryDescription(catEntry, catalogAttributes);
	}
}

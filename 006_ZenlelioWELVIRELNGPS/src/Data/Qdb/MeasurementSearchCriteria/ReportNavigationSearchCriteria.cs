/*
 * Builds the search criteria used when navigating from a report element. Create copies the
 * resulting criteria that the manager returns for the element's page and element. It adds
 * attribute conditions from the label's system variable and from the element's measurement and
 * value filters. It then limits the result to any measurement UUIDs from those filters.
 * TryCreateAttributeConditionFromSystemVar evaluates the label text, and TryConvertToCatalogEntry
 * swaps a string result for a matching catalog entry before it is serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
	public static class ReportNavigationSearchCriteria
	{
		[NotNull]
		public static SearchCriteriaDescription Create(
			Element.Element element,
			IInspectionPlanLookupService inspectionPlanLookupService,
			IMeasurementService measurementService,
			ISearchCriteriaManager searchCriteriaManager)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			var pageContainingElement = element.Page;
			if (pageContainingElement == null)
			{
				throw new InvalidOperationException("Cannot create search criteria for element without page reference");
			}

			// Conditions are collected in order: the one derived from the label first, then those
			// from the filters.
			var additionalConditions = new List<AttributeConditionDescription>();

			if (TryCreateAttributeConditionFromSystemVar(element, inspectionPlanLookupService, out var systemVarCondition))
			{
				additionalConditions.Add(systemVarCondition);
			}

			// Only measurement and value filters are read, and entries of any other class among
			// them fall through the switch.
			var allFilters = element
				.GetPlotDataFilters()
				.Where(f => f.FilterType == PlotDataFilterType.Measurement || f.FilterType == PlotDataFilterType.Value);

			var measurementUuids = new List<Guid>();

			foreach (var filterEntry in allFilters)
			{
				switch (filterEntry)
				{
					case MeasurementAttributeFilterEntry filterEntryCast:
						additionalConditions.Add(filterEntryCast.Condition);
						break;

					case MeasuredValueAttributeFilterEntry filterEntryCast:
						additionalConditions.Add(filterEntryCast.Condition);
						break;

					case MeasurementUuidFilterEntry filterEntryCast:
						measurementUuids.AddRange(filterEntryCast.Uuids);
						break;
				}
			}

			var selector = SearchCriteriaSelector.Create(pageContainingElement, element);
			var resultingSearchCriteria = searchCriteriaManager.GetResultingSearchCriteria(selector);
			// The additions below are made to the clone, not to the object returned by the
			// manager.
			var clone = (SearchCriteriaDescription)resultingSearchCriteria.Clone();

			// Remove duplicate conditions based on key.
			additionalConditions = additionalConditions.Distinct(a => a.Definition.Key).ToList();

			if (additionalConditions.Count > 0)
			{
				clone.FilterConditions.AddRange(additionalConditions);
			}

			// UUIDs from all UUID filters are combined into one array. The selection is created if
			// missing and then marked IsLimitingSearchResult.
			if (measurementUuids.Count > 0)
			{
				(clone.SpecificSelection ??= new SpecificSelectionCriteria())
					.SpecificMeasUuidSearch = measurementUuids.ToArray();
				clone.SpecificSelection.IsLimitingSearchResult = true;
			}

			clone.Settings.GroupType = MeasurementCriteriaGroupType.None;

			return clone;
		}

		/// <summary>
		/// Returns true with an eq condition only when several things hold: the element is a label
		/// on a page with a report, its text's top-level system variable is one of three
		/// measurement functions, and that function's first argument is a measurement or value key.
		/// Any exception, such as from an argument Convert.ToUInt16 cannot convert or from
		/// evaluating the variable, is caught and gives false.
		/// </summary>
		private static bool TryCreateAttributeConditionFromSystemVar(Element.Element element,
			IInspectionPlanLookupService inspectionPlanLookupService, out AttributeConditionDescription condition)
		{
			condition = null;

			if (!(element is ILabelElement labelElement))
			{
				return false;
			}

			if (element.Page?.Report == null)
			{
				return false;
			}

			try
			{
				var systemVar = SystemExpressionEngine.ThreadInstance.ExtractTopLevelSystemVariableWithArguments(
					labelElement.Text,
					element.Page.Report.SystemInformation,
					false,
					out string functionName,
					out object[] arguments);

				if (functionName == "Qdb.Measurement"
					|| functionName == "Qdb.MeasurementValueForFirstCharacteristic"
					|| functionName == "Qdb.MeasurementValue")
				{
					if (arguments.Length > 0)
					{
						var key = Convert.ToUInt16(arguments[0]);
						if (key == 1) // PiWebWellKnownKey.PART_NAME_KEY;
						{
							return false;
						}

						if (inspectionPlanLookupService.Configuration.IsMeasurementKey(key) ||
							inspectionPlanLookupService.Configuration.IsValueKey(key))
						{
							// The variable is evaluated for this element. The result is mapped to
							// a catalog entry if one matches and is serialized as the condition
							// value.
							var rawValue = systemVar.GetValue(new CallingContext(new PiWebSystemVarUserData(element)), arguments);

							var tryConvertedValue = TryConvertToCatalogEntry(inspectionPlanLookupService, key, rawValue);
							string serializedValue = AttributeConverter.ConvertValueToString(tryConvertedValue);
							var attributeDefinition = inspectionPlanLookupService.Configuration.GetDefinition(key);
							condition = new AttributeConditionDescription(attributeDefinition, Operation.eq, serializedValue);
						}
					}
				}
			}
			catch (Exception)
			{
				// Ignored. The system variable can not be converted to a search criterion.
			}

			return condition != null;
		}

		/// <summary>
		/// Returns rawValue unchanged when it already is a catalog entry, is not a string, or the
		/// key has no catalogue. Otherwise it returns the first entry whose ToString equals the
		/// string, then the first entry with an attribute of that value, else rawValue.
		/// </summary>
		private static object TryConvertToCatalogEntry(IInspectionPlanLookupService inspectionPlanLookupService, ushort key, object rawValue)
		{
			if (rawValue is CatalogEntryDescription or CatalogEntry)
			{
				return rawValue;
			}

			var stringValue = rawValue as string;

			var catalogue = inspectionPlanLookupService.Catalogs.GetCatalogue(key, inspectionPlanLookupService.Configuration);
			if (catalogue == null || stringValue == null)
			{
				return rawValue;
			}

			// First: catalog entry value (as string) should match the value.
			foreach (var entry in catalogue.CatalogEntries.Where(entry => entry.ToString() == stringValue))
			{
				// Returning inside the loop yields only the first match.
				return entry;
			}

			// Second: One of the attributes of the catalog should match the value. Strictly spoken this will check the attribute value "at index zero". This is currently okay since the catalog has always only one attribute. If that gets extended well have to change the logic here.
			foreach (var entry in catalogue.CatalogEntries.Where(entry => entry.Attributes.Any(attribute => attribute.Value == stringValue)))
			{
				return entry;
			}

			return rawValue;
		}
	}
}

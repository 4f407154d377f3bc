/*
 * Builds AMS search criteria on top of a page's search criteria and merges the two on demand. The
 * page-based constructor copies the page values into this object, turning each page filter into an
 * AmsAttributeConditionDescription, and then sets PageCriteria, which links every own filter to
 * the page filter with the same key. Five config modes, each InheritFromPage by default, decide
 * for range, single measurements, grouping, deviations and aggregation whether
 * GetResultingSearchCriteria reads the page's values or this object's own. PageCriteria is not
 * written by Serialize, so after deserialization it must be assigned before
 * GetResultingSearchCriteria is called, because that method reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
	/// <summary>
	/// Search criteria for the AMS.
	/// </summary>
	public class AmsSearchCriteriaDescription : SearchCriteriaDescription
	{
		/// <summary>
		/// Stays null after the default constructor; the setter and GetResultingSearchCriteria both
		/// read members of it, so it must hold a non-null value first.
		/// </summary>
		private SearchCriteriaDescription _PageCriteria;
		/// <summary>
		/// Maps each attribute key to the first page filter with that key;
		/// UpdateFiltersFromPageCriteria rebuilds it.
		/// </summary>
		private Dictionary<ushort, AttributeConditionDescription> _PageFilters;

		/// <summary>
		/// Creates a default <see cref="AmsSearchCriteriaDescription" />.
		/// </summary>
		public AmsSearchCriteriaDescription()
		{
			// One chained assignment sets all five modes to InheritFromPage, so a fresh instance
			// takes every aspect from the page.
			ShowDeviationsConfigMode = AggregatedMeasurementsConfigMode = SingleMeasurementsConfigMode = GroupingConfigMode = MeasurementRangeConfigMode = AmsConfigMode.InheritFromPage;
		}

		/// <summary>
		/// Creates an <see cref="AmsSearchCriteriaDescription" /> based on a <see cref="SearchCriteriaDescription" />.
		/// </summary>
		public AmsSearchCriteriaDescription(SearchCriteriaDescription pageCriteria)
			: this()
		{
			if (pageCriteria == null)
			{
				throw new ArgumentNullException(nameof(pageCriteria));
			}

			// Cloning must come before setting PageCriteria: the clone adds every page filter,
			// while the setter only adds filters whose key is missing, so the reverse order would
			// add each page filter twice.
			ClonePageCriteriaToAms(pageCriteria);
			PageCriteria = pageCriteria;
		}

		/// <summary>
		/// The <see cref="AmsConfigMode" /> for the grouping.
		/// </summary>
		public AmsConfigMode GroupingConfigMode { get; set; }

		/// <summary>
		/// The <see cref="AmsConfigMode" /> for the range.
		/// </summary>
		public AmsConfigMode MeasurementRangeConfigMode { get; set; }

		/// <summary>
		/// The page <see cref="SearchCriteriaDescription" />.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public SearchCriteriaDescription PageCriteria
		{
			get => _PageCriteria;
			set
			{
				_PageCriteria = value;

				UpdateFiltersFromPageCriteria(_PageCriteria);

				PrimaryMeasurementKeySettings = _PageCriteria.PrimaryMeasurementKeySettings;
				ShowMeasurementsOfAllParts = _PageCriteria.ShowMeasurementsOfAllParts;
			}
		}

		/// <summary>
		/// The <see cref="AmsConfigMode" /> for the show deviation settings.
		/// </summary>
		public AmsConfigMode ShowDeviationsConfigMode { get; set; }

		/// <summary>
		/// The <see cref="AmsConfigMode" /> for the single measurements settings.
		/// </summary>
		public AmsConfigMode SingleMeasurementsConfigMode { get; set; }

		/// <summary>
		/// The <see cref="AmsConfigMode" /> for the aggregated measurements settings.
		/// </summary>
		public AmsConfigMode AggregatedMeasurementsConfigMode { get; set; }

		/// <summary>
		/// Keeps only the first filter for each key. For example, keys 4, 4, 7 give a map with the
		/// first key-4 filter and the key-7 filter.
		/// </summary>
		private static Dictionary<ushort, AttributeConditionDescription> PageFiltersToDictionary(List<AttributeConditionDescription> pageFilters)
		{
			var dict = new Dictionary<ushort, AttributeConditionDescription>();
			foreach (var filter in pageFilters)
			{
				if (dict.ContainsKey(filter.Definition.Key) == false)
				{
					dict[filter.Definition.Key] = filter;
				}
			}

			return dict;
		}

		private void ClonePageCriteriaToAms(SearchCriteriaDescription pageCriteria)
		{
			var clone = InMemorySnapshot.Clone<SearchCriteriaDescription>(pageCriteria, null);

			SearchStrategy = clone.SearchStrategy;
			DateSearchCriteria = clone.DateSearchCriteria;
			LastMeasurements = clone.LastMeasurements;
			SpecificSelection = clone.SpecificSelection;
			Settings = clone.Settings;
			// Filters that are not AMS conditions yet are wrapped, so every filter taken from the
			// page can be resolved through GetResultingCondition.
			foreach (var filter in clone.FilterConditions)
			{
				if (filter is AmsAttributeConditionDescription)
				{
					FilterConditions.Add(filter);
				}
				else
				{
					FilterConditions.Add(new AmsAttributeConditionDescription(filter));
				}
			}

			AssemblyAnalysis = clone.AssemblyAnalysis;
			SpecialValueText = clone.SpecialValueText;
			ShowDeviationsSettings = clone.ShowDeviationsSettings;
			AggregationMeasurementsSettings = clone.AggregationMeasurementsSettings;
		}

		/// <summary>
		/// Serialization method of the <see cref="ISerializable" /> interface.
		/// </summary>
		public override void Serialize(IWritableNode node)
		{
			// The base data is written first, then the five modes under the element names that
			// Deserialize matches.
			base.Serialize(node);

			node.WriteEnumElement("MeasurementRangeConfigMode", MeasurementRangeConfigMode);
			node.WriteEnumElement("GroupingConfigMode", GroupingConfigMode);
			node.WriteEnumElement("SingleMeasurementsConfigMode", SingleMeasurementsConfigMode);
			node.WriteEnumElement("ShowDeviationsConfigMode", ShowDeviationsConfigMode);
			node.WriteEnumElement("AggregatedMeasurementsConfigMode", AggregatedMeasurementsConfigMode);
		}

		/// <summary>
		/// Deserialization method of the <see cref="ISerializable" /> interface.
		/// </summary>
		public override bool Deserialize(IReadableNode node)
		{
			// The base class gets the first chance at each node, and only nodes it rejects reach
			// the switch; returning false means the node was not recognized.
			if (base.Deserialize(node))
			{
				return true;
			}

			switch (node.Name)
			{
				case "MeasurementRangeConfigMode":
					MeasurementRangeConfigMode = ParseAmsConfigMode(node);
					return true;
				case "GroupingConfigMode":
					GroupingConfigMode = ParseAmsConfigMode(node);
					return true;
				case "SingleMeasurementsConfigMode":
					SingleMeasurementsConfigMode = ParseAmsConfigMode(node);
					return true;
				case "ShowDeviationsConfigMode":
					ShowDeviationsConfigMode = ParseAmsConfigMode(node);
					return true;
				case "AggregatedMeasurementsConfigMode":
					AggregatedMeasurementsConfigMode = ParseAmsConfigMode(node);
					return true;
				// An element named after this class is passed together with this instance to
				// DeserializerExtensions.Deserialize.
				case nameof(AmsSearchCriteriaDescription):
					DeserializerExtensions.Deserialize(node, this);
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Nodes at Version74 or newer hold a typed enum element; older nodes are read as a string,
		/// and a string that does not parse gives InheritFromPage instead of an error.
		/// </summary>
		private static AmsConfigMode ParseAmsConfigMode(IReadableNode node)
		{
			if (node.Version >= Version74)
			{
				return node.ReadEnumElement<AmsConfigMode>();
			}

			if (!Zenlelio.WELVIREL.PiWeb.Common.Enum.EnumParser<AmsConfigMode>.TryParse(node.ReadStringElement(), out var mode))
			{
				return AmsConfigMode.InheritFromPage;
			}

			return mode;
		}

		/// <summary>
		/// Create a resulting <see cref="SearchCriteriaDescription" /> based on the page criteria and the current settings.
		/// </summary>
		public SearchCriteriaDescription GetResultingSearchCriteria()
		{
			var resultingCriteria = new SearchCriteriaDescription();

			// Without assembly analysis, each aspect is taken from PageCriteria when its mode is
			// InheritFromPage and from this object for any other mode.
			if (AssemblyAnalysis == null)
			{
				resultingCriteria.AssemblyAnalysis = null;
				resultingCriteria.SpecialValueText = null;

				var measurementRangeConfigurationMode = MeasurementRangeConfigMode == AmsConfigMode.InheritFromPage ? PageCriteria : this;

				resultingCriteria.SearchStrategy = measurementRangeConfigurationMode.SearchStrategy;
				resultingCriteria.LastMeasurements = measurementRangeConfigurationMode.LastMeasurements;
				resultingCriteria.DateSearchCriteria = measurementRangeConfigurationMode.DateSearchCriteria;
				resultingCriteria.SpecificSelection = measurementRangeConfigurationMode.SpecificSelection;

				// The single-measurements mode only decides when the range selection has no UUID
				// search or has a limiting one. If the source it picks has a limiting UUID search,
				// that search is copied in, creating a selection if needed. Otherwise any UUID
				// search is cleared, and a selection left with no attribute condition search is
				// dropped.
				if (resultingCriteria.SpecificSelection?.SpecificMeasUuidSearch == null || resultingCriteria.SpecificSelection.IsLimitingSearchResult)
				{
					var singleMeasurementsConfigMode = SingleMeasurementsConfigMode == AmsConfigMode.InheritFromPage ? PageCriteria : this;

					if (singleMeasurementsConfigMode.SpecificSelection?.SpecificMeasUuidSearch != null && singleMeasurementsConfigMode.SpecificSelection.IsLimitingSearchResult)
					{
						if (resultingCriteria.SpecificSelection == null)
						{
							resultingCriteria.SpecificSelection = new SpecificSelectionCriteria();
						}

						resultingCriteria.SpecificSelection.SpecificMeasUuidSearch = singleMeasurementsConfigMode.SpecificSelection.SpecificMeasUuidSearch;
						resultingCriteria.SpecificSelection.IsLimitingSearchResult = true;
					}
					else if (resultingCriteria.SpecificSelection != null)
					{
						resultingCriteria.SpecificSelection.SpecificMeasUuidSearch = null;
						resultingCriteria.SpecificSelection.IsLimitingSearchResult = false;

						if (resultingCriteria.SpecificSelection.SpecificAttributeConditionSearch == null)
						{
							resultingCriteria.SpecificSelection = null;
						}
					}
				}

				var groupingConfigMode = GroupingConfigMode == AmsConfigMode.InheritFromPage ? PageCriteria : this;

				// Only these three grouping members are copied; every other member of the result's
				// Settings keeps its default.
				resultingCriteria.Settings.GroupBy = groupingConfigMode.Settings.GroupBy;
				resultingCriteria.Settings.GroupByTimeSpan = groupingConfigMode.Settings.GroupByTimeSpan;
				resultingCriteria.Settings.GroupType = groupingConfigMode.Settings.GroupType;

				var showDeviationConfigMode = ShowDeviationsConfigMode == AmsConfigMode.InheritFromPage ? PageCriteria : this;

				resultingCriteria.ShowDeviationsSettings = showDeviationConfigMode.ShowDeviationsSettings;
				var aggregationConfigMode = AggregatedMeasurementsConfigMode == AmsConfigMode.InheritFromPage ? PageCriteria : this;

				resultingCriteria.AggregationMeasurementsSettings = aggregationConfigMode.AggregationMeasurementsSettings;
			}
			else
			{
				// With assembly analysis, only these three values come from this object; the
				// range, grouping, deviation and aggregation modes are ignored and no filters are
				// added.
				resultingCriteria.AssemblyAnalysis = AssemblyAnalysis;
				resultingCriteria.SpecificSelection = SpecificSelection;
				resultingCriteria.SpecialValueText = SpecialValueText;
			}

			if (resultingCriteria.AssemblyAnalysis == null)
			{
				// Filters are reconciled with the current page filters first, so page changes made
				// since the last sync are applied.
				UpdateFiltersFromPageCriteria(_PageCriteria);

				var resultingFilterConditions = new List<AttributeConditionDescription>();
				foreach (var filter in FilterConditions)
				{
					if (filter is AmsAttributeConditionDescription amsFilter)
					{
						_PageFilters.TryGetValue(filter.Definition.Key, out var pageFilter);
						// Each AMS filter works out its own effective condition, and null or
						// invalid results are dropped; filters of other types are passed through
						// unchanged.
						var resultingFilter = amsFilter.GetResultingCondition();

						if (resultingFilter != null && resultingFilter.IsValid())
						{
							resultingFilterConditions.Add(resultingFilter);
						}
					}
					else
					{
						resultingFilterConditions.Add(filter);
					}
				}

				resultingCriteria.FilterConditions.AddRange(resultingFilterConditions);
			}

			// These two values always come from the page, whatever the modes or the assembly
			// analysis.
			resultingCriteria.PrimaryMeasurementKeySettings = PageCriteria.PrimaryMeasurementKeySettings;
			resultingCriteria.ShowMeasurementsOfAllParts = PageCriteria.ShowMeasurementsOfAllParts;

			return resultingCriteria;
		}

		/// <summary>
		/// Reconciles own filters with the page filters by key. For example, with own filters key 5
		/// (AMS, inherit) and key 9 (plain), and page filters 9 and 12: key 5 is removed, key 9 is
		/// replaced by an Overwrite AMS filter linked to page filter 9, and key 12 is added as a
		/// new AMS filter.
		/// </summary>
		private void UpdateFiltersFromPageCriteria(ISearchCriteriaDescription pageCriteria)
		{
			_PageFilters = PageFiltersToDictionary(pageCriteria.FilterConditions);

			// The loop runs over a copy because FilterConditions is changed inside it.
			foreach (var filter in FilterConditions.ToArray())
			{
				var pageFilter = _PageFilters.ContainsKey(filter.Definition.Key) ? _PageFilters[filter.Definition.Key] : null;

				if (filter is AmsAttributeConditionDescription amsAttributeConditionDescription)
				{
					if (pageFilter == null)
					{
						// An AMS filter with no page filter is kept only if it is Overwrite and
						// valid, with its page link cleared; otherwise it is removed.
						if (amsAttributeConditionDescription.ConfigMode == AmsConfigMode.Overwrite && amsAttributeConditionDescription.IsValid())
						{
							amsAttributeConditionDescription.SetPageDescription(null);
						}
						else
						{
							FilterConditions.Remove(amsAttributeConditionDescription);
						}
					}
					else
					{
						amsAttributeConditionDescription.SetPageDescription(pageFilter);
					}
				}
				else if (pageFilter != null)
				{
					var amsFilter = new AmsAttributeConditionDescription(filter) { ConfigMode = AmsConfigMode.Overwrite };
					amsFilter.SetPageDescription(pageFilter);
					FilterConditions.Remove(filter);
					FilterConditions.Add(amsFilter);
				}
			}

			foreach (var pageFilter in pageCriteria.FilterConditions)
			{
				if (FilterConditions.All(f => f.Definition.Key != pageFilter.Definition.Key))
				{
					FilterConditions.Add(new AmsAttributeConditionDescription(pageFilter));
				}
			}
		}
	}
}

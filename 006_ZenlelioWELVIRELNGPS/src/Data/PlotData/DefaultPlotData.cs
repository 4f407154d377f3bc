/*
 * Contracts for plot data. A data item wraps one measured value with its measurement, data bundle,
 * nominal, tolerance, tolerance usage and page status. The plot data service finds
 * characteristics, either from search criteria and a binding source or from a consuming element,
 * and builds plot data for an element. It keeps a cache that can be cleared fully, by page IDs or
 * by element ID.
 */
using Common;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.Plot.Data;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData {
	/// <summary>
	/// One plotted value. Nominal and tolerance usage are nullable, so a value may have neither,
	/// and its category can be reassigned after creation.
	/// </summary>
	public interface IMeasurementDataItem : IValue1D {
		MeasurementValue MeasurementValue { get; }
		GroupedMeasurement Measurement { get; }
		DataBundle Bundle { get; }
		double? Nominal { get; }
		Tolerance Tolerance { get; }
		double? ToleranceUsage { get; }
		bool IsAggregatedValue { get; }
		Category MeasurementValueCategory { get; set; }
		PageStatusFlag PageStatus { get; }

		/// <summary>
		/// Returns the tolerance for the requested kind of well-known limits, which need not match
		/// the Tolerance property.
		/// </summary>
		Tolerance GetLimits(WellKnownToleranceLimits limits);
	}

	public interface IPlotDataService {
		/// <summary>
		/// The filter is optional and defaults to null. This overload takes the search criteria and
		/// binding source directly, while the next one starts from a consuming element.
		/// </summary>
		MultiCharacteristicConfiguration GetCharacteristics(SearchCriteriaSelector searchCriteriaSelector, IDataBindingSource dataBindingSource, Qdb.InspectionPlan.Filter.Filter filter = null);
		MultiCharacteristicConfiguration GetCharacteristics(Element.Element consumer, Qdb.InspectionPlan.Filter.Filter filter = null);
		/// <summary>
		/// The data source type is nullable and defaults to null, so a caller can pass one only
		/// when it wants to choose.
		/// </summary>
		PlotData GetPlotData(Element.Element consumer, DataSourceType? dataSourceType = null);
		/// <summary>
		/// ClearCache empties the whole cache. The RemoveFromCache overloads drop only the entries
		/// for the given pages or the given linked element.
		/// </summary>
		void ClearCache();
		void RemoveFromCache(System.Collections.Generic.IEnumerable<PageID> pageIds);
		void RemoveFromCache(Element.CompoundLinkID elementID);
	}
}

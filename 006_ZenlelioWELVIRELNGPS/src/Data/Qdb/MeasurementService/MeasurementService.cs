namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
	using Zenlelio.WELVIREL.NGPS.Data.PlotData;
	using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
	using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
	using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement;
	using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Value;

	/// <summary>
	/// This class contains the measurement service.
	/// </summary>
	public class MeasurementService : IMeasurementService
	{
		private readonly IMeasurementServiceDependencies _MeasurementServiceDependencies;
		private readonly ISearchCriteriaManager _SearchCriteriaManager;
		private readonly IMeasurementRepository _MeasurementRepository;

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MeasurementService"/>
		/// </summary>
		/// <exception cref="ArgumentNullException"><c>measurementServiceDependencies</c> is <c>null</c></exception>
		/// <exception cref="ArgumentNullException"><c>searchCriteriaManager</c> is <c>null</c></exception>
		/// <exception cref="ArgumentNullException"><c>measurementRepository</c> is <c>null</c></exception>
		public MeasurementService(IMeasurementServiceDependencies measurementServiceDependencies, ISearchCriteriaManager searchCriteriaManager, IMeasurementRepository measurementRepository)
		{
			_MeasurementServiceDependencies = measurementServiceDependencies ?? throw new ArgumentNullException(nameof(measurementServiceDependencies));
			_SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
			_MeasurementRepository = measurementRepository ?? throw new ArgumentNullException(nameof(measurementRepository));

			// The repository's change event is forwarded with this service as sender, so
			// subscribers never see the repository itself. The handler keeps this service
			// reachable for as long as the repository lives.
			_MeasurementRepository.MeasurementValuesChanged += (sender, args) => RaiseMeasurementValuesChanged(args);
		}

		#endregion

		/// <inheritdoc />
		public event EventHandler<MeasurementValuesChangedEventArgs> MeasurementValuesChanged;

		/// <summary>
		/// Raises the <see cref="MeasurementValuesChanged"/> event.
		/// </summary>
		/// <param name="args">The arguments for the event.</param>
		private void RaiseMeasurementValuesChanged(MeasurementValuesChangedEventArgs args) => MeasurementValuesChanged?.Invoke(this, args);

		#region Interface IMeasurementService

		/// <inheritdoc />
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public SearchCriteriaSelector[] SearchCriteriaSelectors => _MeasurementRepository.MeasurementViewKeys;

		/// <inheritdoc />
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public Measurement[] AllMeasurements => _MeasurementRepository.GetMeasurements();

		/// <inheritdoc />
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public Measurement this[Guid measurementUuid] => _MeasurementRepository.GetMeasurement(measurementUuid);

		/// <inheritdoc />
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public bool ContainsData(SearchCriteriaSelector selector)
		{
			if (selector == null)
			{
				throw new ArgumentNullException(nameof(selector));
			}

			return _MeasurementRepository.HasMeasurementView(selector);
		}

		/// <inheritdoc />
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public IMeasurementViewCollection GetAllMeasurements(SearchCriteriaSelector selector) => _MeasurementRepository.GetAllMeasurementViews(selector);

		/// <inheritdoc />
		public IMeasurementViewCollection GetMeasurements(IDataBindingSource dataBindingSource)
		{
			if (dataBindingSource == null)
			{
				throw new ArgumentNullException(nameof(dataBindingSource));
			}

			// Only the LastMeasurement data source narrows the result to the current measurement;
			// every other source gets the whole filtered trend.
			return GetMeasurementsInternal(dataBindingSource, dataBindingSource.DataSource == DataSourceType.LastMeasurement);
		}

		/// <inheritdoc />
		public IMeasurementView GetCurrentMeasurement(IDataBindingSource dataBindingSource)
		{
			if (dataBindingSource == null)
			{
				throw new ArgumentNullException(nameof(dataBindingSource));
			}

			// Forcing the current-measurement filter yields at most the current measurements, and
			// the first of those is returned.
			IMeasurementViewCollection dataBindingSourceData = GetMeasurementsInternal(dataBindingSource, filterForCurrentMeasurement: true);
			if (dataBindingSourceData == null)
			{
				return null;
			}

			// An empty result gives null rather than an exception from First().
			return dataBindingSourceData.Count == 0 ? null : dataBindingSourceData.First();
		}

		/// <inheritdoc />
		public IMeasurementViewCollection GetMeasurementsByIndex(IDataBindingSource dataBindingSource, int? measurementIndex)
		{
			if (dataBindingSource == null)
			{
				throw new ArgumentNullException(nameof(dataBindingSource));
			}

			return GetMeasurementsInternal(dataBindingSource, filterForCurrentMeasurement: false, measurementIndex);
		}

		/// <inheritdoc />
		public IMeasurementViewCollection GetFilteredMeasurements(SearchCriteriaSelector selector, List<IPlotDataFilter> measurementFilters, MeasurementComparer comparer)
		{
			if (selector == null)
			{
				throw new ArgumentNullException(nameof(selector));
			}

			IMeasurementViewCollection result = _MeasurementRepository.GetAllMeasurementViews(selector);
			if (result == null)
			{
				return null;
			}

			// With no filters and no comparer the unfiltered views are returned as they are;
			// either one alone goes through the repository.
			if (measurementFilters == null || measurementFilters.Count == 0)
			{
				if (comparer == null)
				{
					return result;
				}
			}

			return _MeasurementRepository.GetFilteredMeasurementViews(selector, measurementFilters, comparer);
		}

		#endregion

		#region GetMeasurements

		/// <summary>
		/// Gets the measurements.
		/// </summary>
		/// <param name="dataBindingSource">The data binding source.</param>
		/// <param name="filterForCurrentMeasurement">true-the data source should contains only the current measurements.</param>
		/// <param name="measurementIndex">The measurement index (from back) in the measurement trend</param>
		/// <returns>
		/// The measurements data.
		/// </returns>
		private IMeasurementViewCollection GetMeasurementsInternal(IDataBindingSource dataBindingSource, bool filterForCurrentMeasurement, int? measurementIndex = null)
		{
			SearchCriteriaSelector searchCriteriaSelector = dataBindingSource.SearchCriteriaSelector;

			IMeasurementViewCollection pageData =
				_MeasurementRepository.GetAllMeasurementViews(searchCriteriaSelector);

			if (pageData == null)
			{
				return null;
			}

			SearchCriteriaDescription searchCriteriaDescription = _SearchCriteriaManager.GetResultingSearchCriteria(searchCriteriaSelector);
			if (searchCriteriaDescription == null)
			{
				return null;
			}

			// An assembly analysis always shows measurements of every part, whatever
			// ShowMeasurementsOfAllParts says.
			var checkForRequiredParts = !searchCriteriaDescription.ShowMeasurementsOfAllParts;
			if (searchCriteriaDescription.AssemblyAnalysis != null)
			{
				checkForRequiredParts = false;
			}

			// Order matters: the index and current-measurement filters inspect the filters already
			// added, so they must come after the part and data source filters.
			var filters = new List<IPlotDataFilter>();
			filters.AddRange(CreateFilterForRequiredParts(dataBindingSource, checkForRequiredParts, pageData.ParentPartUuids));
			filters.AddRange(CreateFilterForDataBindingSource(dataBindingSource));
			filters.AddRange(CreateMeasurementIndexFilter(filters, measurementIndex));
			filters.AddRange(CreateFilterForCurrentMeasurement(filters, pageData, filterForCurrentMeasurement, measurementIndex));

			var comparer = dataBindingSource.GetMeasurementComparer();
			comparer?.Update(dataBindingSource);

			// Without filters or sorting the repository's page data is returned unchanged, so no
			// filtered copy is made.
			if (filters.Count == 0 && comparer == null)
			{
				return pageData;
			}

			return _MeasurementRepository.GetFilteredMeasurementViews(searchCriteriaSelector, filters, comparer);
		}

		/// <summary>
		/// Creates the filter for current measurement.
		/// </summary>
		/// <param name="existingFiltersFilters">The already created plot data filter.</param>
		/// <param name="pageData">The measurement page data.</param>
		/// <param name="filterForCurrentMeasurement">The flag indicates, whether the filter should be create or not.</param>
		/// <param name="measurementIndex">The measurement index (from back) in the measurement trend</param>
		/// <returns>
		/// The plot data filters.
		/// </returns>
		private IEnumerable<IPlotDataFilter> CreateFilterForCurrentMeasurement(IEnumerable<IPlotDataFilter> existingFiltersFilters, IMeasurementViewCollection pageData, bool filterForCurrentMeasurement, int? measurementIndex)
		{
			// A measurement index takes precedence over the current-measurement request, and an
			// existing uuid filter blocks a second one.
			if (pageData.Count == 0)
			{
				yield break;
			}
			if (!filterForCurrentMeasurement)
			{
				yield break;
			}
			if (measurementIndex.HasValue)
			{
				yield break;
			}

			// As uuid filter has a higher priority, this check prevents from creating another one
			if (existingFiltersFilters.OfType<MeasurementUuidFilterEntry>().Any())
			{
				yield break;
			}

			Guid[] measurementUuids = _MeasurementServiceDependencies.GetCurrentMeasurementUuids().ToArray();

			// The current measurement uuids are used only if at least one of them is in the page
			// data; otherwise the uuids of the last view are taken instead, so the filter never
			// selects nothing just because the current measurements lie outside this page.
			if (measurementUuids.Length > 0 && pageData.Any(v => measurementUuids.Any(v.ContainsMeasurement)))
			{
				yield return new MeasurementUuidFilterEntry(measurementUuids);
			}
			else
			{
				// pageData is known to be non-empty here, so Last() cannot throw.
				Guid[] uuid = pageData.Last()
					.Select(m => m.UUID)
					.ToArray();
				yield return new MeasurementUuidFilterEntry(uuid);
			}
		}

		/// <summary>
		/// Creates the data filter for the specific measurement.
		/// </summary>
		/// <param name="existingFiltersFilters">The already created plot data filter.</param>
		/// <param name="measurementIndex">The measurement index (from back) in the measurement trend</param>
		/// <returns>
		/// The measurement index data filter.
		/// </returns>
		private static IEnumerable<IPlotDataFilter> CreateMeasurementIndexFilter(IEnumerable<IPlotDataFilter> existingFiltersFilters, int? measurementIndex)
		{
			if (!measurementIndex.HasValue)
			{
				yield break;
			}

			// As uuid filter has a higher priority, this check prevents from creating another one
			if (existingFiltersFilters.OfType<MeasurementUuidFilterEntry>().Any())
			{
				yield break;
			}

			// Start and end are the same index, so the range holds one position counted from the
			// back of the trend, e.g. 2 selects only the third measurement from the end.
			yield return new MeasurementRangeFilterEntry(measurementIndex.Value, measurementIndex.Value, MeasurementRangeType.Measurements);
		}

		/// <summary>
		/// Creates the plot data filters.
		/// </summary>
		/// <param name="dataBindingSource">The data binding source.</param>
		/// <param name="filterForRequiredParts">The filter for required parts.</param>
		/// <param name="pageDataParts">The parent parts of the measurement page data.</param>
		/// <returns>
		/// The plot data filters.
		/// </returns>
		private IEnumerable<IPlotDataFilter> CreateFilterForRequiredParts(IDataBindingSource dataBindingSource, bool filterForRequiredParts, IReadOnlyCollection<Guid> pageDataParts)
		{
			if (!filterForRequiredParts)
			{
				yield break;
			}

			Guid[] requiredParts = _MeasurementServiceDependencies.GetDataBindingParts(dataBindingSource).ToArray();

			// The filter is added only when it would remove something: if the page parts are {A,
			// B, C} and the required parts are {A, B}, the intersection has 2 of 3 and the filter
			// is kept; with {A, B, C} required it has 3 of 3 and is skipped. No required parts
			// means no filter.
			if (requiredParts.Length > 0 && requiredParts.Intersect(pageDataParts).Count() < pageDataParts.Count)
			{
				yield return new ParentPartFilterEntry().Setup(requiredParts);
			}
		}

		/// <summary>
		/// Creates the plot data filters.
		/// </summary>
		/// <param name="dataBindingSource">The data binding source.</param>
		/// <returns>
		/// The plot data filters.
		/// </returns>
		private IEnumerable<IPlotDataFilter> CreateFilterForDataBindingSource(IDataBindingSource dataBindingSource)
		{
			bool filterValuesForCharacteristics = false;

			// Only filters of type None and Value are taken here; other filter types are left out
			// of the measurement query.
			var valueFilters = dataBindingSource.GetPlotDataFilters()
			.Where(f => f.FilterType == PlotDataFilterType.Measurement || f.FilterType == PlotDataFilterType.Value);

			var filters = new List<IPlotDataFilter>();

			foreach (var filter in valueFilters)
			{
				// The characteristic filter is inserted once, right before the first value filter,
				// so value filters apply only to values of the bound characteristics.
				if (filter.FilterType == PlotDataFilterType.Value && !filterValuesForCharacteristics)
				{
					filterValuesForCharacteristics = true;
					if (TryCreateFiltersOnCharacteristics(dataBindingSource, out var characteristicsFilter))
					{
						filters.Add(characteristicsFilter);
					}
				}

				filters.Add(filter);
			}

			return filters;
		}

		/// <summary>
		/// Creates the filters based on the selected characteristics.
		/// </summary>
		/// <param name="dataBindingSource">The data binding source.</param>
		/// <param name="filter">The resulting filter on success.</param>
		/// <returns>Returns true on success.</returns>
		private bool TryCreateFiltersOnCharacteristics(IDataBindingSource dataBindingSource, out ValueFilterEntry filter)
		{
			filter = null;

			Guid[] characteristicUuids = _MeasurementServiceDependencies.GetDataBindingCharacteristics(dataBindingSource).ToArray();
			// With no bound characteristics no characteristic filter is added, and value filters
			// then apply to all characteristics.
			if (characteristicUuids.Length == 0)
			{
				return false;
			}

			filter = new IsMeasurementValueOfCharacteristicFilter(characteristicUuids);
			return true;
		}
		#endregion
	}
}

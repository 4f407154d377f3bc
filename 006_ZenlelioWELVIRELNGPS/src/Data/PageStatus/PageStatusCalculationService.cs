/*
 * For each page, walks the search criteria selectors of its layers, gets each layer's binding
 * information and all its measurements, and feeds every bound characteristic into two counters:
 * one rated over all measurements, one over only the last. Ratings come from PageStatusHelper
 * through a colour cache shared by both counters of a page. The two results are written to the
 * page only after all of its selectors are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.PageStatus {
	/// <summary>
	/// Rates the measured values of the characteristics bound on a page and stores the result as
	/// the page's status, once over all fetched measurements and once over the last measurement.
	/// A characteristic counts with its worst value; the page flag is the worst of all.
	/// </summary>
	public class PageStatusCalculationService : IPageStatusCalculationService {
		private readonly ISearchCriteriaManager _SearchCriteriaManager;
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly ISettingsService _SettingsService;
		private readonly IMeasurementService _MeasurementService;

		/// <summary>
		/// All four services are required; a null one throws ArgumentNullException.
		/// </summary>
		public PageStatusCalculationService(ISearchCriteriaManager searchCriteriaManager, IInspectionPlanService inspectionPlanService, ISettingsService settingsService, IMeasurementService measurementService) {
			_SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
		}

		/// <summary>
		/// Null or disposed pages are skipped. When a cache is given, binding information is looked
		/// up by page and AMS ID, and on a miss it is requested from the page.
		/// </summary>
		public void ApplyPageStatusToPages(IEnumerable<Page> pages, Dictionary<PageStatusCacheKey, DataBinding.PageDataBindingInformation> pageStatusCache = null) {
			foreach (var page in pages.Where(p => p != null && !p.IsDisposed)) {
				// Counters and the colour cache are new for each page, so counts and cached limits
				// never mix between pages.
				var all = new Counter();
				var last = new Counter();
				var cache = new StatusColorCache();

				foreach (var selector in _SearchCriteriaManager.GetAllSearchCriteriaSelectors(page)) {
					DataBinding.PageDataBindingInformation information = null;
					if (pageStatusCache == null || !pageStatusCache.TryGetValue(PageStatusCacheKey.Create(selector.PageID, selector.AmsID), out information))
						information = page.GetPageDataBindingInformationForSpecificLayer(RequestDataMode.Update, selector.AmsID, false);

					var measurements = _MeasurementService.GetAllMeasurements(selector);
					// A null list skips the selector, so its characteristics are not counted at
					// all. An empty list still counts them, as unmeasured.
					if (measurements == null)
						continue;

					// Only the final list entry is rated for the last status; e.g. with 5
					// measurements only the one at index 4.
					var lastMeasurement = measurements.Count > 0 ? new[] { measurements[measurements.Count - 1] } : new IMeasurementView[0];
					foreach (var characteristic in information.AllCharacteristics) {
						// Any children state other than NoChildren counts the characteristic as a
						// parent, which Counter tallies apart from ordinary characteristics.
						var isParent = _InspectionPlanService.HasChildren(characteristic.Path) != InspectionPlanEntityChildrenState.NoChildren;
						all.Add(characteristic, isParent, Rate(measurements, characteristic, cache));
						last.Add(characteristic, isParent, Rate(lastMeasurement, characteristic, cache));
					}
				}

				// Both statuses are overwritten even when the page has no selectors, giving zero
				// counts and flag None.
				page.PageStatus = all.ToPageStatus();
				page.LastMeasurementPageStatus = last.ToPageStatus();
			}
		}

		/// <summary>
		/// Null values are dropped, and so are None ratings (NaN or text characteristics); e.g.
		/// ratings [Ok, None, Warning] return [Ok, Warning] and add 2 values.
		/// </summary>
		private PageStatusFlag[] Rate(IEnumerable<IMeasurementView> measurements, IInspectionPlanEntity characteristic, StatusColorCache cache) {
			var limitsConfiguration = _SettingsService.ToleranceLimitsConfiguration;
			return measurements
				.SelectMany(measurement => measurement[characteristic.Uuid])
				.Where(value => value != null)
				.Select(value => PageStatusHelper.GetStatusColor(characteristic, _InspectionPlanService.Catalogs, limitsConfiguration, value.Value, cache))
				.Where(status => status != PageStatusFlag.None)
				.ToArray();
		}

		/// <summary>
		/// Counts characteristics, parent characteristics and values by status.
		/// </summary>
		private sealed class Counter {
			/// <summary>
			/// The first Add for a UUID decides its values; values of the same characteristic from
			/// later layers are ignored, not merged.
			/// </summary>
			private readonly HashSet<Guid> _Counted = new HashSet<Guid>();
			private PageStatusFlag _Flag = PageStatusFlag.None;
			private int _Characteristics, _CharacteristicWarnings, _CharacteristicErrors, _Unmeasured;
			private int _Parents, _ParentWarnings, _ParentErrors;
			private int _Values, _ValueWarnings, _ValueErrors;

			public void Add(IInspectionPlanEntity characteristic, bool isParent, PageStatusFlag[] values) {
				// A characteristic bound in several layers counts once.
				if (!_Counted.Add(characteristic.Uuid))
					return;

				// With no rated values the worst is None, which leaves the page flag as it is.
				var worst = values.Length > 0 ? values.Max() : PageStatusFlag.None;
				if (worst > _Flag)
					_Flag = worst;

				// Ok values count too; e.g. [Ok, Warning, Error] adds 3 values, 1 warning and 1
				// error.
				_Values += values.Length;
				_ValueWarnings += values.Count(v => v == PageStatusFlag.Warning);
				_ValueErrors += values.Count(v => v == PageStatusFlag.Error);

				// Parents add to the value counts and the page flag but never count as unmeasured.
				if (isParent) {
					_Parents++;
					if (worst == PageStatusFlag.Warning) _ParentWarnings++;
					if (worst == PageStatusFlag.Error) _ParentErrors++;
					return;
				}

				_Characteristics++;
				// A non-parent characteristic with no rated values is unmeasured. One rated only
				// Ok adds to the characteristic count alone.
				if (worst == PageStatusFlag.None) _Unmeasured++;
				if (worst == PageStatusFlag.Warning) _CharacteristicWarnings++;
				if (worst == PageStatusFlag.Error) _CharacteristicErrors++;
			}

			public PageStatus ToPageStatus() {
				// The arguments must stay in the order of the PageStatus constructor.
				return new PageStatus(_Flag, _Characteristics, _CharacteristicWarnings, _CharacteristicErrors, _Unmeasured,
					_Parents, _ParentWarnings, _ParentErrors, _Values, _ValueWarnings, _ValueErrors);
			}
		}
	}
}

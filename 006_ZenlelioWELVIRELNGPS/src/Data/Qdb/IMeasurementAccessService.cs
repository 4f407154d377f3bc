/*
 * Contracts for fetching measurements. The access service gets sample values, raises change
 * notifications explicitly, and exposes a measurement handler. It looks up the last measurement
 * time for date criteria, returns per-page search criteria, and cleans up.
 */
using System;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	/// <summary>
	/// Set by consumers whose search criteria need the time of the last measurement.
	/// </summary>
	public interface IRequestLastMeasurementSearchCriteria {
		bool NeedLastMeasurementTime { get; }
	}

	/// <summary>
	/// Returns its search criteria as pairs of page binding information and criteria description,
	/// one set for restrictions and one for the criteria themselves.
	/// </summary>
	public interface IMeasurementAccessService : ISampleValueService, IRaiseChangedExplicitly {
		MeasurementHandler MeasurementAccessHandler { get; }

		/// <summary>
		/// Nullable, so a null result can stand for no measurement time found.
		/// </summary>
		DateTime? GetLastMeasurementTime(ISearchCriteriaDescription dateSearchCriteria);

		Tuple<PageDataBindingInformation, ISearchCriteriaDescription>[] GetIndividualMeasurementRestrictionSearchCriteria();

		Tuple<PageDataBindingInformation, ISearchCriteriaDescription>[] GetIndividualMeasurementSearchCriteria();

		void Cleanup();
	}

	/// <summary>
	/// Has the same shape as the MeasurementHandler delegate: a filter and a per-part flag in,
	/// simple measurements out.
	/// </summary>
	public interface IMeasurementFetcher {
		SimpleMeasurement[] FetchMeasurements(MeasurementFilterAttributes filter, bool searchPerPart);
	}
}

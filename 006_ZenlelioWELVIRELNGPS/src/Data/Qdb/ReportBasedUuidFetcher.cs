using System;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>Implementation of <see cref="IPartUuidFetcher"/> based on <see cref="Report"/>s.</summary>
	public class ReportBasedUuidFetcher : IPartUuidFetcher
	{
		/// <summary>
		/// Creates an instance of the <see cref="ReportBasedUuidFetcher"/> class.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="report" /> == <see langword="null" /></exception>
		/// <exception cref="ArgumentNullException"><paramref name="searchCriteriaManager" /> == <see langword="null" /></exception>
		public ReportBasedUuidFetcher( Report report, ISearchCriteriaManager searchCriteriaManager )
		{
			_Report = report ?? throw new ArgumentNullException( nameof( report ) );
			_SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException( nameof( searchCriteriaManager ) );
		}

		/// <inheritdoc />
		public Guid[] FetchPartUuids( SearchCriteriaSelector searchCriteriaSelector )
		{
			// An unknown page yields the shared zero-length array, never null.
			var page = _Report.Pages[ searchCriteriaSelector.PageID ];
			if ( page == null )
				return EmptyUuidList;

			// Binding information is taken for the selector's AmsID layer in Update mode; parent
			// parts are resolved against the report and the manager's current search criteria
			// mode.
			var dataBindingInfo = page.GetPageDataBindingInformationForSpecificLayer( RequestDataMode.Update, searchCriteriaSelector.AmsID, true );
			return dataBindingInfo
				.CalculateGlobalParentParts( _Report, _SearchCriteriaManager.SearchCriteriaMode, searchCriteriaSelector.AmsID )
				.ParentPartsFromDataBinding.Select( p => p.Uuid )
				.ToArray();
		}

		private readonly Report _Report;
		private readonly ISearchCriteriaManager _SearchCriteriaManager;
		private static readonly Guid[] EmptyUuidList = new Guid[ 0 ];
	}
}

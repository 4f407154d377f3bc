namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
	/// <summary>
	/// How a search uses the master page; the code names no kind, so the default (0) is the only value.
	/// </summary>
	public enum SearchMasterPageType
	{
	}
}

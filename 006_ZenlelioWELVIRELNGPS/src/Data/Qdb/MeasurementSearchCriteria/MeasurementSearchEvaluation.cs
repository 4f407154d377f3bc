namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
	/// <summary>
	/// Which measurements a search evaluates; All is the default and is not written to files.
	/// </summary>
	public enum MeasurementSearchEvaluation
	{
		All
	}
}

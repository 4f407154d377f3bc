namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	/// Represents the different types of Out of Tolerance value calculations in audits.
	/// </summary>
	public enum OutOfToleranceValueType : int
	{
		/// <summary>
		/// Zero makes averaging the default over summing.
		/// </summary>
		Average = 0,

		Sum = 1,
	}
}

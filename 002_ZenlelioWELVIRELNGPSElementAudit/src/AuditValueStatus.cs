namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	/// Represents the different status levels for audit values.
	/// </summary>
	public enum AuditValueStatus : int
	{
		/// <summary>
		/// No status has been determined for the audit value.
		/// </summary>
		None = 0,

		/// <summary>
		/// None is zero, so an unset status never reads as Green.
		/// </summary>
		Green = 1,

		Yellow = 2,

		Red = 3
	}
}

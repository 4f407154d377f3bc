namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	/// Contains well-known property names and filenames used in audit element processing.
	/// </summary>
	public static class WellKnownAuditPropertyNames
	{
		/// <summary>
		/// Standard filename for audit properties storage.
		/// </summary>
		public const string PropertyFilename = "properties.prpx";

		/// <summary>
		/// Property name for audit footnote information.
		/// </summary>
		public const string FootNote = "FootNote";

		/// <summary>
		/// Property name for supplier information.
		/// </summary>
		public const string Supplier = "Supplier";

		/// <summary>
		/// Property name for quality engineer information.
		/// </summary>
		public const string QEngineer = "QEngineer";

		/// <summary>
		/// Property name for department information.
		/// </summary>
		public const string Department = "Department";

		/// <summary>
		/// Property name for incidents.
		/// </summary>
		public const string Incidents = "Incidents";
	}
}

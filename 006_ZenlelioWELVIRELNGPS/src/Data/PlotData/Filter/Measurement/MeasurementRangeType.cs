namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement {
	/// <summary>
	/// Filter Range type. Covers measurement ranges per "Months", "Weeks", ... or "Measurement.
	/// </summary>
	public enum MeasurementRangeType {
		/// <summary>
		/// Measurement range per "Months"
		/// </summary>
		Months,

		/// <summary>
		/// Measurement range per "Weeks"
		/// </summary>
		Weeks,

		/// <summary>
		/// Measurement range per "Days"
		/// </summary>
		Days,

		/// <summary>
		/// Measurement range per "Hours"
		/// </summary>
		Hours,

		/// <summary>
		/// Measurement range per "Minutes"
		/// </summary>
		Minutes,

		/// <summary>
		/// Measurement range per "Measurements"
		/// </summary>
		Measurements
	}
}

namespace Zenlelio.WELVIREL.NGPS.Data {
	/// <summary>
	/// Determines which data shall be provided by an IDataBindingSource
	/// </summary>
	public enum MeasurementDataType {
		/// <summary>
		/// No data will be provided
		/// </summary>
		None,

		/// <summary>
		/// Only measurements will be provided
		/// </summary>
		Measurements,

		/// <summary>
		/// The values will be provided (measurements will be provided as well)
		/// </summary>
		MeasurementValues
	}
}

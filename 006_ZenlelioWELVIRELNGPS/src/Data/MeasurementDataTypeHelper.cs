namespace Zenlelio.WELVIREL.NGPS.Data {
	/// <summary>
	/// Combines requested measurement data types; a later member of MeasurementDataType includes
	/// the data of the earlier ones.
	/// </summary>
	public static class MeasurementDataTypeHelper {
		public static MeasurementDataType GetHighestValue(this MeasurementDataType value, MeasurementDataType other) {
			return value >= other ? value : other;
		}

		/// <summary>
		/// True when nothing more can be requested, so callers may stop combining.
		/// </summary>
		public static bool IsHighestValue(this MeasurementDataType value) {
			return value == MeasurementDataType.MeasurementValues;
		}
	}
}

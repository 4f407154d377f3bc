using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.AggregationMeasurements {
	/// <summary>
	/// All is zero and is the default, and the other members each select one aggregate. Range is
	/// Maximum minus Minimum, so 5.2 and 4.9 give 0.3.
	/// </summary>
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum AggregatedValueSelectionType {
		/// <summary>
		/// All aggregated values.
		/// </summary>
		All,

		///<summary>
		/// The minimum value.
		///</summary>
		Minimum,

		///<summary>
		/// The maximum value.
		///</summary>
		Maximum,

		///<summary>
		/// The range value.
		///</summary>
		Range,

		///<summary>
		/// The mean value.
		///</summary>
		Mean,

		///<summary>
		/// The sigma value.
		///</summary>
		Sigma,

		/// <summary>
		/// The median value.
		/// </summary>
		Median,

		/// <summary>
		/// The lower quartile value.
		/// </summary>
		LowerQuartile,

		/// <summary>
		/// The upper quartile value.
		/// </summary>
		UpperQuartile,

		///<summary>
		/// The cp value.
		///</summary>
		Cp,

		///<summary>
		/// The cpk value.
		///</summary>
		Cpk,

		///<summary>
		/// The measurement count value.
		///</summary>
		MeasurementCount
	}
}

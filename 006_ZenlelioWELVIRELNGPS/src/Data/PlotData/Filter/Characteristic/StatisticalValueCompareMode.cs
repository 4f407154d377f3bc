namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic {
	/// <summary>
	/// The compare mode to compare a value with a threshold
	/// </summary>
	public enum StatisticalValueCompareMode {
		/// <summary>
		/// The first value must be less than the second one to pass the test
		/// </summary>
		LessThan,

		/// <summary>
		/// The first value must be less than or equal the second one to fulfil the test
		/// </summary>
		LessThanOrEqual,

		/// <summary>
		/// The first value must be equal the second one to fulfil the test
		/// </summary>
		Equal,

		/// <summary>
		/// The first value must be greater than or equal to the second one to fulfil the test
		/// </summary>
		GreaterThanOrEqual,

		/// <summary>
		/// The first value must greater than to the second one to fulfil the test
		/// </summary>
		GreaterThan
	}
}

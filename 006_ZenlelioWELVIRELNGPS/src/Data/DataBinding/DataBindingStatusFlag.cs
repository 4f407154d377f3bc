namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding {
	/// <summary>
	/// Status flags, order is important, higher value means higher precedence
	/// </summary>
	public enum DataBindingStatusFlag {
		/// <summary>
		/// Combining by maximum: Warning 3 and Info 2 yield Warning.
		/// </summary>
		None = 0,
		Ok = 1,
		Info = 2,
		Warning = 3,
		Error = 4
	}
}

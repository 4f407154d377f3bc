namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{

    /// <summary>
    /// Defines how the fillet is measured.
	/// </summary>
	public enum FilletPointType
	{
		/// <summary>
		/// Measures inlet fillet.
		/// </summary>
		Inlet,

		/// <summary>
		/// Measures outlet fillet.
		/// </summary>
		Outlet,

		/// <summary>
		/// Measures center of the fillet.
		/// </summary>
		Center,
	}
}

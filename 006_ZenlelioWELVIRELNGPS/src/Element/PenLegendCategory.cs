namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// The group of the legend that a pen, brush or peak of a <see cref="PenMagazine" /> is listed in.
	/// </summary>
	public enum PenLegendCategory
	{
		/// <summary>
		/// Listed in no group.
		/// </summary>
		None,

		/// <summary>
		/// No group was chosen.
		/// </summary>
		NotAssigned,

		/// <summary>
		/// Pens of the measured profile.
		/// </summary>
		Profile,

		/// <summary>
		/// Pens of the nominal values.
		/// </summary>
		Nominal,

		/// <summary>
		/// Pens of the tolerances.
		/// </summary>
		Tolerances,

		/// <summary>
		/// Pens of geometric elements.
		/// </summary>
		GdtElement,

		/// <summary>
		/// Pens along the abscissa.
		/// </summary>
		Abscissa,

		/// <summary>
		/// Pens along the ordinate.
		/// </summary>
		Ordinate,

		/// <summary>
		/// Lines.
		/// </summary>
		Line,

		/// <summary>
		/// Peaks and the pens they are drawn with.
		/// </summary>
		Peak,

		/// <summary>
		/// Pens that fit no other group.
		/// </summary>
		Pens,

		/// <summary>
		/// Brushes.
		/// </summary>
		Brushes,

		/// <summary>
		/// Everything else.
		/// </summary>
		Other,

		/// <summary>
		/// Listed in every group.
		/// </summary>
		All
	}
}

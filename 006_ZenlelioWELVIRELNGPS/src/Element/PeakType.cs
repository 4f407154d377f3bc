using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// The shape of a peak, the marker drawn at a point of a plot.
	/// </summary>
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum PeakType
	{
		/// <summary>
		/// A diagonal cross.
		/// </summary>
		Simple,

		/// <summary>
		/// An upright cross.
		/// </summary>
		Plus,

		/// <summary>
		/// A horizontal dash.
		/// </summary>
		Minus,

		/// <summary>
		/// A circle.
		/// </summary>
		Circle,

		/// <summary>
		/// A circle that is always filled.
		/// </summary>
		Sphere,

		/// <summary>
		/// A square standing on its corner.
		/// </summary>
		Diamond,

		/// <summary>
		/// A triangle standing on its base.
		/// </summary>
		Triangle,

		/// <summary>
		/// A triangle whose tip touches the point from below, marking a value out of its warning limits.
		/// </summary>
		OutOfWarning
	}
}

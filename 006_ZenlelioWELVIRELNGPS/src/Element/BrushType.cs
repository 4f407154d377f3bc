using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Defines a set of fill styles that are used when painting an element.
	/// </summary>
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum BrushType
	{
		/// <summary>
		/// Fills an element with a solid color.
		/// </summary>
		Solid = 0,
		/// <summary>
		/// Fills an element with a linear gradient.
		/// </summary>
		LinearGradient,
		/// <summary>
		/// Fills an element with a radial gradient.
		/// </summary>
		RadialGradient
	}
}

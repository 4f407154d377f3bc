using System;
using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Provides a collection of values that define the border types of which a custom element consists.
	/// </summary>
	[TypeConverter(typeof(LocalizableEnumConverter))]
	[Flags]
	public enum BorderType : byte
	{
		/// <summary>
		/// No border type.
		/// </summary>
		None = 0,
		/// <summary>
		/// A top element border.
		/// </summary>
		Top = 1,
		/// <summary>
		/// A bottom element border.
		/// </summary>
		Bottom = 2,
		/// <summary>
		/// A left element border.
		/// </summary>
		Left = 4,
		/// <summary>
		/// A right element border.
		/// </summary>
		Right = 8,
		/// <summary>
		/// All borders.
		/// </summary>
		All = 15,
	}
}

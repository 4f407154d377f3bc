// Stand-in for the outside expression library: how values are turned into text.
using System;
using System.Globalization;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation
{
	public class FormatInformations
	{
		public FormatInformations(IFormatProvider formatProvider = null, IDisplayTextFormater formatter = null)
		{
			Provider = formatProvider;
			Formatter = formatter;
		}

		/// <summary>
		/// The culture of numbers and dates; null means the current culture.
		/// </summary>
		public IFormatProvider Provider { get; }

		/// <summary>
		/// The formatter of the displaying element, or null.
		/// </summary>
		public IDisplayTextFormater Formatter { get; }

		public IFormatProvider EffectiveProvider => Provider ?? CultureInfo.CurrentCulture;
	}
}

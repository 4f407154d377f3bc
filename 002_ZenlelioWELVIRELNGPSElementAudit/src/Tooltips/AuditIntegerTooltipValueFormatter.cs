/*
 * Formats integer tooltip values, defaulting to the current culture and showing "-" instead of an
 * empty value.
 */
using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips
{
	public class AuditIntegerTooltipValueFormatter : IntegerTooltipValueFormatter
	{
		private const string DefaultValue = "-";

		/// <summary>
		/// A null provider falls back to the current culture.
		/// </summary>
		public AuditIntegerTooltipValueFormatter(IFormatProvider formatProvider = null)
			: base(formatProvider ?? CultureInfo.CurrentCulture)
		{ }

		public override string FormatValue(IntegerTooltipValue value)
		{
			if (value.IsEmpty)
			{
				return DefaultValue;
			}

			return base.FormatValue(value);
		}
	}
}

using System;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// Decides the number of decimals that a value is shown with: the configured decimals, else the default,
	/// raised where a small value would otherwise show no significant digit.
	/// </summary>
	public class DecimalPrecisionProvider
	{
		private readonly int _DefaultPrecision;

		public DecimalPrecisionProvider(int defaultPrecision)
		{
			_DefaultPrecision = defaultPrecision;
		}

		public int GetPrecision(double? value, int? decimals)
		{
			var precision = decimals ?? _DefaultPrecision;
			if (value.HasValue && value.Value != 0 && !double.IsNaN(value.Value) && !double.IsInfinity(value.Value))
			{
				precision = Math.Max(precision, -(int)Math.Floor(Math.Log10(Math.Abs(value.Value))));
			}
			// Math.Round accepts 0 to 15 digits.
			return Math.Max(0, Math.Min(15, precision));
		}
	}
}

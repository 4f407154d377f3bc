using System.Globalization;
using Xunit;
using Zenlelio.WELVIREL.Globals;

namespace Report.Tests.Core
{
	/// <summary>
	/// The texts the engine shows for values: localized strings of a report, and unit texts.
	/// </summary>
	public class ValueTextTests
	{
		[Fact]
		public void ACultureWhoseValueIsNullFallsBackLikeAnEmptyOne()
		{
			var value = new LocalizableValue();
			value.SetValue(CultureInfo.GetCultureInfo("en"), "Diameter");
			value.SetValue(CultureInfo.GetCultureInfo("de"), null);

			Assert.Null(value.GetSpecificValue(CultureInfo.GetCultureInfo("de")));
			Assert.Equal("Diameter", value.GetValue(CultureInfo.GetCultureInfo("de-CH")));
		}

		[Fact]
		public void AnglesAreShownInTheirOwnUnit()
		{
			// as CreateConverterForDegreeValues makes them for rotational line plots (it reads the
			// global settings, which need WPF)
			var degrees = new ValueRepresentationFormatter(MeasuringUnit.Degrees, UnitPrefix.None, MeasuringUnit.Degrees, UnitPrefix.None);
			var radians = new ValueRepresentationFormatter(MeasuringUnit.Degrees, UnitPrefix.None, MeasuringUnit.Radians, UnitPrefix.None);

			Assert.Equal("90.00 °", degrees.FormatValue(90, 2, true, false, CultureInfo.InvariantCulture));
			Assert.Equal("1.57 rad", radians.FormatValue(90, 2, true, false, CultureInfo.InvariantCulture));
		}
	}
}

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
	}
}

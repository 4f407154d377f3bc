/*
 * Checks how each tooltip value formats its content under the invariant culture: units appended or
 * left out, numbers rounded to a precision with trailing zeros dropped, limits sharing the larger
 * precision, and a null or unbounded value giving empty content.
 */
using System.Globalization;
using Common;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Report.Tests.Tooltips
{
	public class TooltipFormatterTests
	{
		private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

		[Fact]
		public void IntegerIsShownWithItsUnitUnlessEmpty()
		{
			var formatter = new IntegerTooltipValueFormatter(Invariant);

			Assert.Equal("42 mm", new IntegerTooltipValue(42, "mm", formatter).Content);
			Assert.Equal("42", new IntegerTooltipValue(42, formatter).Content);
			Assert.Equal("", new IntegerTooltipValue(null, "mm", formatter).Content);
			Assert.Equal("42", new IntegerTooltipValue(42, "mm", new IntegerTooltipValueFormatter(Invariant) { AppendUnit = false }).Content);
		}

		[Fact]
		public void NumericIsRoundedToItsPrecisionWithTrailingZerosDropped()
		{
			// The formatter's precision of 3 applies when the value gives none; a value's own
			// precision comes first.
			var formatter = new NumericTooltipValueFormatter(Invariant, 3);

			Assert.Equal("2.5", new NumericTooltipValue(2.50, 2, formatter).Content);
			Assert.Equal("1.235", new NumericTooltipValue(1.23456, formatter).Content);
			// 2.5 at precision 0 gives 2, so a midpoint is not rounded away from zero.
			Assert.Equal("2", new NumericTooltipValue(2.5, 0, formatter).Content);
			Assert.Equal("", new NumericTooltipValue(null, formatter).Content);
		}

		[Fact]
		public void SmallNumericKeepsItsFirstSignificantDigit()
		{
			// Rounded to precision 2 this would be 0.00; the first significant digit is kept
			// instead.
			Assert.Equal("0.0004", new NumericTooltipValue(0.0004, 2, new NumericTooltipValueFormatter(Invariant)).Content);
		}

		[Fact]
		public void LimitsShareTheLargerPrecisionAndUnboundedIsEmpty()
		{
			var formatter = new LimitsTooltipValueFormatter(Invariant);
			var limits = new LimitsTooltipValue(WellKnownToleranceLimits.Tolerance, new Tolerance(-0.1, 0.0002), 1, formatter);

			// The upper limit 0.0002 needs 4 decimals to show its first significant digit, more
			// than the given 1, so both limits use 4.
			Assert.Equal(new Tolerance(-0.1, 0.0002).ToString(Invariant, 4), limits.Content);
			Assert.True(new LimitsTooltipValue(WellKnownToleranceLimits.Tolerance, Tolerance.Unbounded).IsEmpty);
		}

		[Fact]
		public void DateTimeIsShownInTheCultureUnlessEmpty()
		{
			var time = new System.DateTime(2024, 5, 6, 7, 8, 9);

			Assert.Equal(time.ToString(Invariant), new DateTimeTooltipValue(time, new DateTimeTooltipValueFormatter(Invariant)).Content);
			Assert.Equal("", new DateTimeTooltipValue(null).Content);
		}

		[Fact]
		public void LiteralIsShownAsItIs()
		{
			Assert.Equal("abc", new LiteralTooltipValue("label", "abc").Content);
			Assert.True(new LiteralTooltipValue(null).IsEmpty);
		}
	}
}

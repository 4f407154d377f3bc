/*
 * Provides the stock label conditions: string tests (contains, equals, has value), numeric
 * comparisons (equals, greater, less, between, with or-equal forms), and negated forms made by
 * inverting a base class's Matches. Each Matches receives the label's current value and compares
 * it with its argument. That argument is an expression evaluated against the element, not a
 * literal. String conditions evaluate through the shared Evaluate helper and treat any exception
 * as no match. Numeric conditions compare doubles with a tolerance of 1e-12 and match only when
 * the value really is a double.
 */
using System;
using System.ComponentModel;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;

public static class DefaultLabelDataConditions
{
	private static string Evaluate(Zenlelio.WELVIREL.NGPS.Element.Element element, string expression)
	{
		// Passes the report's system information, or null when the element has no page, together
		// with the element's user data to the expression engine. A non-null result becomes text
		// through Convert.ToString. A null result stays null, so callers can tell "no value" apart
		// from empty text.
		object obj = SystemExpressionEngine.ThreadInstance.ParseAndEval(element.Page?.Report.SystemInformation, element.UserData, expression, out var _);
		if (obj == null)
		{
			return null;
		}
		return Convert.ToString(obj);
	}

	[Browsable(true)]
	public class ContainsLabelDataCondition : StringLabelDataConditionBase
	{
		public ContainsLabelDataCondition()
			: base(LabelDataConditionCategory.Comparisons, LabelDataConditionArgumentCount.OneArgument)
		{
		}

		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "Contains");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element element, object value)
		{
			if (value == null)
			{
				return false;
			}
			try
			{
				string value2 = Evaluate(element, StringArgument1);
				if (value2 == null)
				{
					return false;
				}
				// Both sides are lowercased with the invariant culture, so the test ignores case:
				// a value "Bore 12" with an argument that evaluates to "bore" matches. An argument
				// that evaluates to empty text matches every non-null value, since any string
				// contains "".
				return Convert.ToString(value).ToLowerInvariant().Contains(value2.ToLowerInvariant());
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	[Browsable(true)]
	public class EqualsLabelDataCondition : NumericLabelDataConditionBase
	{
		public EqualsLabelDataCondition()
			: base(LabelDataConditionCategory.NumericComparisons, LabelDataConditionArgumentCount.OneArgument)
		{
		}

		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "Equals");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element elem, object value)
		{
			// When the argument yields no number, the condition matches only a null value.
			// Otherwise the value must be a boxed double; an int or a string never matches.
			double? num = EvaluateDouble(elem, StringArgument1);
			if (!num.HasValue)
			{
				return value == null;
			}
			if (value is double num2)
			{
				return DoubleCompareExtensions.IsEqualTo(num2, num.Value, 1e-12);
			}
			return false;
		}
	}

	[Browsable(true)]
	public class EqualsStringLabelDataCondition : StringLabelDataConditionBase
	{
		public EqualsStringLabelDataCondition()
			: base(LabelDataConditionCategory.Comparisons, LabelDataConditionArgumentCount.OneArgument)
		{
		}

		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "Equals");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element elem, object value)
		{
			try
			{
				// A null value against an argument that also evaluates to null counts as equal.
				// Otherwise the text is compared ordinally ignoring case, so "OK" equals "ok".
				return string.Equals(((value != null) ? Convert.ToString(value) : null), Evaluate(elem, StringArgument1), StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	[Browsable(true)]
	public class GreaterThanLabelDataCondition : NumericLabelDataConditionBase
	{
		public GreaterThanLabelDataCondition()
			: base(LabelDataConditionCategory.NumericComparisons, LabelDataConditionArgumentCount.OneArgument)
		{
		}

		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "GreaterThan");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element elem, object value)
		{
			double? num = EvaluateDouble(elem, StringArgument1);
			// Unlike Equals and the or-equal forms, an argument with no number gives false here,
			// even for a null value.
			if (num.HasValue && value is double num2)
			{
				return DoubleCompareExtensions.IsGreaterThan(num2, num.Value, 1e-12);
			}
			return false;
		}
	}

	[Browsable(true)]
	public class GreaterThanOrEqualLabelDataCondition : NumericLabelDataConditionBase
	{
		public GreaterThanOrEqualLabelDataCondition()
			: base(LabelDataConditionCategory.NumericComparisons, LabelDataConditionArgumentCount.OneArgument)
		{
		}

		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "GreaterThanOrEqual");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element elem, object value)
		{
			double? num = EvaluateDouble(elem, StringArgument1);
			// Same rule as Equals: an argument with no number matches only a null value.
			if (!num.HasValue)
			{
				return value == null;
			}
			if (value is double num2)
			{
				return DoubleCompareExtensions.IsGreaterThanOrEqualTo(num2, num.Value, 1e-12);
			}
			return false;
		}
	}

	[Browsable(true)]
	public class HasValueLabelDataCondition : StringLabelDataConditionBase
	{
		public HasValueLabelDataCondition()
			: base(LabelDataConditionCategory.Comparisons, LabelDataConditionArgumentCount.NoArgument)
		{
		}

		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "HasValue");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element elem, object value)
		{
			// Both null and empty text count as having no value. The argument slots play no part
			// in this test.
			return !string.IsNullOrEmpty((string)value);
		}
	}

	[Browsable(true)]
	public class InBetweenLabelDataCondition : NumericLabelDataConditionBase
	{
		public InBetweenLabelDataCondition()
			: base(LabelDataConditionCategory.NumericComparisons, LabelDataConditionArgumentCount.TwoArguments)
		{
		}

		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "Between");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element elem, object value)
		{
			double? num = EvaluateDouble(elem, StringArgument1);
			double? num2 = EvaluateDouble(elem, StringArgument2);
			// Both bounds must evaluate to numbers, otherwise there is no match, and that includes
			// a null value.
			if (!num.HasValue || !num2.HasValue)
			{
				return false;
			}
			Interval interval = new Interval(num.Value, num2.Value);
			// Both ends use the greater-than and less-than helpers rather than the or-equal forms
			// used elsewhere in this file. With bounds 0 and 10, a value of 5 passes both tests. A
			// null value fails before any cast.
			if (value != null && DoubleCompareExtensions.IsGreaterThan((double)value, interval.LowerBound, 1e-12))
			{
				return DoubleCompareExtensions.IsLessThan((double)value, interval.UpperBound, 1e-12);
			}
			return false;
		}
	}

	[Browsable(true)]
	public class LessThanLabelDataCondition : NumericLabelDataConditionBase
	{
		public LessThanLabelDataCondition()
			: base(LabelDataConditionCategory.NumericComparisons, LabelDataConditionArgumentCount.OneArgument)
		{
		}

		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "LessThan");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element elem, object value)
		{
			double? num = EvaluateDouble(elem, StringArgument1);
			// Same rule as GreaterThan: an argument with no number or a non-double value gives
			// false.
			if (num.HasValue && value is double num2)
			{
				return DoubleCompareExtensions.IsLessThan(num2, num.Value, 1e-12);
			}
			return false;
		}
	}

	[Browsable(true)]
	public class LessThanOrEqualLabelDataCondition : NumericLabelDataConditionBase
	{
		public LessThanOrEqualLabelDataCondition()
			: base(LabelDataConditionCategory.NumericComparisons, LabelDataConditionArgumentCount.OneArgument)
		{
		}

		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "LessThanOrEqual");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element elem, object value)
		{
			double? num = EvaluateDouble(elem, StringArgument1);
			if (!num.HasValue)
			{
				return value == null;
			}
			if (value is double num2)
			{
				return DoubleCompareExtensions.IsLessThanOrEqualTo(num2, num.Value, 1e-12);
			}
			return false;
		}
	}

	[Browsable(true)]
	public class NotEqualsLabelDataCondition : EqualsLabelDataCondition
	{
		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "NotEquals");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element elem, object value)
		{
			// Inverts every outcome of Equals, including its false for non-double values, so a
			// string value always matches NotEquals.
			return !base.Matches(elem, value);
		}
	}

	[Browsable(true)]
	public class NotEqualsStringLabelDataCondition : EqualsStringLabelDataCondition
	{
		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "NotEquals");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element elem, object value)
		{
			// Because the base turns exceptions into false, a failed evaluation here counts as a
			// match.
			return !base.Matches(elem, value);
		}
	}

	[Browsable(true)]
	public class NotInBetweenLabelDataCondition : InBetweenLabelDataCondition
	{
		public override string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			return ResourceHelper.Get(typeof(DefaultLabelDataConditions), "NotBetween");
		}

		public override bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element elem, object value)
		{
			// The negation also turns "a bound did not evaluate" into a match, so NotBetween then
			// matches any value.
			return !base.Matches(elem, value);
		}
	}
}

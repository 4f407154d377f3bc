// Stand-in for the outside expression library: the standard functions every expression can call.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public static class SystemVarCollectionHelper
	{
		/// <summary>
		/// A new collection of the standard functions: Now, Today, Round(value, digits), Abs(value),
		/// Format(value, format), Length(value), Upper(text), Lower(text) and Equals(a, b) (1 or 0).
		/// </summary>
		public static SystemVarCollection CreateStandardCollection()
		{
			var functions = BasicSystemVarCategories.Functions;
			return new SystemVarCollection
			{
				new ParameterSystemVar<DateTime?>("Now", (v, c) => DateTime.Now, functions, "Now"),
				new ParameterSystemVar<DateTime?>("Today", (v, c) => DateTime.Today, functions, "Today"),
				new ParameterSystemVar<double?, double?, int?>("Round", "value", "digits", (v, c, value, digits) => value.HasValue ? Math.Round(value.Value, Math.Max(0, Math.Min(15, digits ?? 0)), MidpointRounding.AwayFromZero) : (double?)null, functions, "Round"),
				new ParameterSystemVar<double?, double?>("Abs", "value", (v, c, value) => value.HasValue ? Math.Abs(value.Value) : (double?)null, functions, "Abs"),
				new ParameterSystemVar<string, object, string>("Format", "value", "format", Format, functions, "Format"),
				new ParameterSystemVar<int?, object>("Length", "value", (v, c, value) => value is string text ? text.Length : value is IEnumerable items ? items.Cast<object>().Count() : (int?)null, functions, "Length"),
				new ParameterSystemVar<string, string>("Upper", "text", (v, c, text) => text?.ToUpper(CultureInfo.CurrentCulture), functions, "Upper"),
				new ParameterSystemVar<string, string>("Lower", "text", (v, c, text) => text?.ToLower(CultureInfo.CurrentCulture), functions, "Lower"),
				new ParameterSystemVar<int?, object, object>("Equals", "a", "b", (v, c, a, b) => AreEqual(a, b) ? 1 : 0, functions, "Equals"),
			};
		}

		/// <summary>
		/// The distinct names of the collection's variables.
		/// </summary>
		public static string[] GetAllNames(this ISystemVarCollection collection)
		{
			return collection.Select(v => v.Name).Distinct().ToArray();
		}

		/// <summary>
		/// The display text of the expression evaluated with the user data, or null where it cannot be evaluated.
		/// </summary>
		public static string GetSampleValue(this ISystemVarCollection collection, string expression, object userData)
		{
			try
			{
				var value = SystemExpressionEngine.ThreadInstance.ParseAndEval(collection, userData, expression, out _);
				return (string)TypeTools.ConvertValue(value, SystemVarDataType.String);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// The display text of a call of the variable with its default arguments, or null.
		/// </summary>
		public static string GetSampleValue(this ISystemVarCollection collection, SystemVar variable, object userData)
		{
			return variable == null ? null : GetSampleValue(collection, SystemExpressionEngine.GenerateCall(variable), userData);
		}

		/// <summary>
		/// Formats numbers and dates with a .NET format string in the culture of the evaluation.
		/// </summary>
		private static string Format(SystemVar variable, CallingContext context, object value, string format)
		{
			var provider = context?.FormatInformations?.EffectiveProvider ?? CultureInfo.CurrentCulture;
			return value is IFormattable formattable ? formattable.ToString(format, provider) : value?.ToString();
		}

		private static bool AreEqual(object a, object b)
		{
			if (TypeTools.IsNumber(a) && TypeTools.IsNumber(b))
				return Convert.ToDouble(a, CultureInfo.InvariantCulture) == Convert.ToDouble(b, CultureInfo.InvariantCulture);
			return Equals(a, b) || a != null && b != null && string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.Ordinal);
		}
	}
}

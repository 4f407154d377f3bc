// Stand-in for the outside expression library: conversions between expression values and declared value types.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation
{
	/// <summary>
	/// Expression values are null, strings, numbers (int, long, double), dates, booleans and lists (object[]).
	/// Texts are read and written with the provider of the format informations, or the current culture.
	/// </summary>
	public static class TypeTools
	{
		public static object ConvertValue(object value, SystemVarDataType type, FormatInformations formatInformations = null)
		{
			if (value == null || type == null)
				return value;

			var provider = formatInformations?.EffectiveProvider ?? CultureInfo.CurrentCulture;
			switch (type.TypeId)
			{
				case SystemVarDataTypeId.String:
					return ToText(value, formatInformations);
				case SystemVarDataTypeId.Int:
					return value is string intText
						? int.Parse(intText.Trim(), NumberStyles.Integer, provider)
						: Convert.ToInt32(Unbox(value), provider);
				case SystemVarDataTypeId.Float:
				case SystemVarDataTypeId.Real:
					return value is string doubleText
						? double.Parse(doubleText.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, provider)
						: Convert.ToDouble(Unbox(value), provider);
				case SystemVarDataTypeId.DateTime:
					return value is string dateText
						? DateTime.Parse(dateText.Trim(), provider)
						: Convert.ToDateTime(Unbox(value), provider);
				case SystemVarDataTypeId.Boolean:
					return EvalAsBool(value);
				case SystemVarDataTypeId.List:
					return value is object[] list ? list : value is IEnumerable items && !(value is string) ? items.Cast<object>().ToArray() : new[] { value };
				default:
					return value;
			}
		}

		public static bool TryConvertValue(this object value, SystemVarDataType type, FormatInformations formatInformations, out object result)
		{
			try
			{
				result = ConvertValue(value, type, formatInformations);
				return true;
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
			{
				result = null;
				return false;
			}
		}

		public static bool TryConvertValue(object value, SystemVarDataType type, out object result)
		{
			return TryConvertValue(value, type, null, out result);
		}

		/// <summary>
		/// The truth of a value: null, false, zero, empty texts and lists, and the text "false" are false.
		/// </summary>
		public static bool EvalAsBool(object value)
		{
			switch (value)
			{
				case null:
					return false;
				case bool b:
					return b;
				case string s:
					if (bool.TryParse(s.Trim(), out var parsed))
						return parsed;
					if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
						return number != 0;
					return s.Length > 0;
				case IEnumerable items:
					return items.Cast<object>().Any();
			}

			return IsNumber(value) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0 : true;
		}

		/// <summary>
		/// The name under which a value type is shown to the user.
		/// </summary>
		public static string GetDisplayType(SystemVarDataType type)
		{
			return type?.TypeId.ToString() ?? SystemVarDataTypeId.Unknown.ToString();
		}

		/// <summary>
		/// The expression text that evaluates to the value: "null", a number, or a double-quoted text.
		/// </summary>
		public static string ValueToExpression(object value, IFormatProvider provider = null)
		{
			switch (value)
			{
				case null:
					return "null";
				case string s:
					return Quote(s);
				case bool b:
					return b ? "1" : "0";
				case Enum e:
					return Quote(e.ToString());
				case DateTime d:
					return Quote(d.ToString(provider ?? CultureInfo.InvariantCulture));
				case double d when double.IsNaN(d) || double.IsInfinity(d):
					return Quote(d.ToString(CultureInfo.InvariantCulture));
				case IEnumerable items:
					return "[" + string.Join(", ", items.Cast<object>().Select(i => ValueToExpression(i, provider))) + "]";
			}

			if (value is double || value is float)
				return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
			return IsNumber(value)
				? Convert.ToString(value, CultureInfo.InvariantCulture)
				: Quote(Convert.ToString(value, provider ?? CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// A double-quoted expression text; backslash, '$' and '"' are escaped.
		/// </summary>
		public static string Quote(string text)
		{
			return "\"" + text.Replace("\\", "\\\\").Replace("$", "\\$").Replace("\"", "\\\"") + "\"";
		}

		/// <summary>
		/// Converts a value to a .NET type, e.g. for a parameter of a callback. Null gives the type's default.
		/// </summary>
		public static object ConvertToType(object value, Type type)
		{
			if (type == null || type == typeof(object))
				return value;

			var underlying = Nullable.GetUnderlyingType(type);
			if (value == null)
				return underlying == null && type.IsValueType ? Activator.CreateInstance(type) : null;

			var target = underlying ?? type;
			if (target.IsInstanceOfType(value))
				return value;
			if (target == typeof(string))
				return ToText(value, null);
			if (target.IsEnum)
				return value is string name ? Enum.Parse(target, name.Trim(), true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			if (target == typeof(bool))
				return EvalAsBool(value);
			if (target.IsArray && value is IEnumerable items && !(value is string))
			{
				var source = items.Cast<object>().ToArray();
				var array = Array.CreateInstance(target.GetElementType(), source.Length);
				for (var i = 0; i < source.Length; i++)
					array.SetValue(ConvertToType(source[i], target.GetElementType()), i);
				return array;
			}

			if (value is string text && IsNumberType(target))
				return Convert.ChangeType(double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture), target, CultureInfo.InvariantCulture);
			if (value is double d && IsIntegerType(target) && Math.Abs(d - Math.Round(d)) > 0)
				throw new InvalidCastException($"{d.ToString(CultureInfo.InvariantCulture)} is not a whole number.");
			return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
		}

		internal static bool IsNumber(object value)
		{
			return value != null && IsNumberType(value.GetType());
		}

		internal static bool IsIntegerValue(object value)
		{
			return value != null && IsIntegerType(value.GetType());
		}

		private static bool IsNumberType(Type type)
		{
			return IsIntegerType(type) || type == typeof(double) || type == typeof(float) || type == typeof(decimal);
		}

		private static bool IsIntegerType(Type type)
		{
			return type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(ushort) || type == typeof(uint) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(ulong);
		}

		private static object Unbox(object value)
		{
			return value is IConvertible ? value : throw new InvalidCastException($"A value of type {value.GetType().Name} cannot be converted.");
		}

		/// <summary>
		/// The display text of a value: the element's formatter decides first, then the provider.
		/// Lists give their items separated by ", ".
		/// </summary>
		private static string ToText(object value, FormatInformations formatInformations)
		{
			if (value is string s)
				return s;

			var provider = formatInformations?.EffectiveProvider ?? CultureInfo.CurrentCulture;
			var formatted = formatInformations?.Formatter?.TryFormat(value, provider, null);
			if (formatted != null)
				return formatted;

			switch (value)
			{
				case IEnumerable items:
					return string.Join(", ", items.Cast<object>().Select(i => i == null ? string.Empty : ToText(i, formatInformations)));
				case IFormattable formattable:
					return formattable.ToString(null, provider);
				default:
					return value.ToString();
			}
		}
	}
}

// Stand-in for the outside expression library: a formatter that turns values into display text and back.
using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation
{
	public interface IDisplayTextFormater
	{
		/// <summary>
		/// The value type the formatter is made for.
		/// </summary>
		SystemVarDataType SupportedType { get; }

		/// <summary>
		/// The text of the value; throws when the value does not fit.
		/// </summary>
		string FormatValue(object value, IFormatProvider provider, DisplayTextFormatEnvironment env = null);

		/// <summary>
		/// The value of the text; throws when the text does not fit.
		/// </summary>
		object ParseValue(string value, IFormatProvider provider, DisplayTextFormatEnvironment env = null);

		/// <summary>
		/// The text of the value, or null when the value does not fit.
		/// </summary>
		string TryFormat(object value, IFormatProvider provider, DisplayTextFormatEnvironment env);

		/// <summary>
		/// The value of the text, or null when the text does not fit.
		/// </summary>
		object TryParse(string value, IFormatProvider provider, DisplayTextFormatEnvironment env);
	}
}

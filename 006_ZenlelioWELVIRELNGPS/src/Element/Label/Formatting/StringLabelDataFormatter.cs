/*
 * Formats string-typed label data by turning a value into text with Convert.ToString. Parsing
 * hands the text back unchanged. Neither the format provider nor the environment is used.
 */
using System;
using System.ComponentModel;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;

[Browsable(true)]
public class StringLabelDataFormatter : LabelDataFormatter
{
	public override SystemVarDataType SupportedType => SystemVarDataType.String;

	public override string Name => ResourceHelper.Get(typeof(LabelDataFormatter), "StringFormatter");

	public override string FormatValue(object value, IFormatProvider provider, DisplayTextFormatEnvironment env)
	{
		// A null value stays null instead of becoming empty text.
		if (value != null)
		{
			return Convert.ToString(value);
		}
		return null;
	}

	public override object ParseValue(string value, IFormatProvider provider, DisplayTextFormatEnvironment env)
	{
		// No conversion happens, so parsing "12" returns the string "12", not a number.
		return value;
	}
}

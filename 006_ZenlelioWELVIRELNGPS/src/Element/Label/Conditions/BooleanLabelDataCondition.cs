/*
 * Decides a label condition by evaluating a user-written expression and reading its result as a
 * boolean. The value handed to Matches is not used at all. The single string argument holds the
 * expression text and starts out as the text "False", so a new condition evaluates to false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;

[Browsable(true)]
public class BooleanLabelDataCondition : LabelDataCondition
{
	public override IEnumerable<SystemVarDataType> ArgumentTypes { get; } = new SystemVarDataType[1] { SystemVarDataType.String };

	public BooleanLabelDataCondition()
		: base(LabelDataConditionCategory.Misc)
	{
		this.SetFirstArgument(bool.FalseString);
	}

	public bool BooleanArgument => GetBoolean(StringArgument);

	public string StringArgument => this.GetFirstArgument<string>();

	public override SystemVarDataType SupportedType => SystemVarDataType.String;

	public override LabelDataConditionArgumentCount ArgumentCount => LabelDataConditionArgumentCount.OneArgument;

	public override string GetDisplayName(Element element)
	{
		return ResourceHelper.Get<LabelDataCondition>("Expression");
	}

	public override bool Matches(Element elem, object value)
	{
		return EvaluateBool(elem, StringArgument);
	}

	private static bool GetBoolean(string value)
	{
		// TryParse leaves result false on failure, so any text other than a case-insensitive
		// "true" gives false.
		bool.TryParse(value, out var result);
		return result;
	}

	protected bool EvaluateBool(Element element, string expression)
	{
		try
		{
			// Any failure while parsing or evaluating ends in the catch below and counts as no
			// match. This includes an element with no page, where the Page.Report chain throws.
			return TypeTools.EvalAsBool(SystemExpressionEngine.ThreadInstance.ParseAndEval(element.Page.Report.SystemInformation, new PiWebSystemVarUserData(element), expression, out var _));
		}
		catch (Exception)
		{
			return false;
		}
	}
}

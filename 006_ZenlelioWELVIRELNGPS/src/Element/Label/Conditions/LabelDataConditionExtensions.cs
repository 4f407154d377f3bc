/*
 * Gives typed access to a condition's two argument slots. The getters cast without checking. The
 * setters quietly do nothing when ArgumentCount leaves no room for that slot, so a one-argument
 * condition ignores SetSecondArgument.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;

public static class LabelDataConditionExtensions
{
	public static T GetFirstArgument<T>(this LabelDataCondition condition)
	{
		return (T)condition.Arguments[0];
	}

	public static T GetSecondArgument<T>(this LabelDataCondition condition)
	{
		return (T)condition.Arguments[1];
	}

	public static void SetFirstArgument(this LabelDataCondition condition, object value)
	{
		if (condition.ArgumentCount != LabelDataConditionArgumentCount.NoArgument)
		{
			condition.Arguments[0] = value;
		}
	}

	public static void SetSecondArgument(this LabelDataCondition condition, object value)
	{
		if (condition.ArgumentCount == LabelDataConditionArgumentCount.TwoArguments)
		{
			condition.Arguments[1] = value;
		}
	}
}

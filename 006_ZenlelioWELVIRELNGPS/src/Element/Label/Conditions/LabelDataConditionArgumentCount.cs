namespace Zenlelio.WELVIREL.NGPS.Element.Label.Conditions
{
  /// <summary>
  /// Defines the number of arguments a <see cref="LabelDataCondition"/> accepts.
  /// </summary>
  public enum LabelDataConditionArgumentCount
  {
    /// <summary>
    /// No arguments.
    /// </summary>
    NoArgument = 0,

    /// <summary>
    /// One argument.
    /// </summary>
    OneArgument = 1,

    /// <summary>
    /// Two arguments.
    /// </summary>
    TwoArguments = 2
  }
}

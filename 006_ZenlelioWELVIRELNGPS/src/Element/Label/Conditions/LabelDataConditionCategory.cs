using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Conditions
{
  /// <summary>
  /// Defines the category of a LabelDataCondition
  /// </summary>
  [TypeConverter(typeof(LocalizableEnumConverter))]
  public enum LabelDataConditionCategory : byte
  {
    /// <summary>
    /// Specifies a comparison-like condition.
    /// </summary>
    Comparisons,
    /// <summary>
    /// Specifies a numeric comparison-like condition.
    /// </summary>
    NumericComparisons,
    /// <summary>
    /// Specifies a condition about tolerance limits.
    /// </summary>
    ToleranceLimits,
    /// <summary>
    /// Specifies a condition about tolerance usage.
    /// </summary>
    ToleranceUsage,
    /// <summary>
    /// Specifies a miscellanious condition.
    /// </summary>
    Misc
  }
}

using System;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Conditions
{
  /// <summary>
  /// Defines a factory for creating LabelDataCondition instances.
  /// </summary>
  public interface ILabelDataConditionResolver
  {
    /// <summary>
    /// Creates an instance of type <paramref name="labelDataConditionType"/>.
    /// </summary>
    /// <param name="labelDataConditionType">
    /// The type implementing <see cref="LabelDataCondition"/> to create.
    /// </param>
    LabelDataCondition Create(Type labelDataConditionType);
  }
}

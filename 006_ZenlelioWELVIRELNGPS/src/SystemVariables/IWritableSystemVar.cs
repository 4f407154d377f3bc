using System;

using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
  /// <summary>
  /// Defines read write SystemVar
  /// </summary>
  public interface IWritableSystemVar
  {
    /// <summary>
    /// Provides type of <see cref="ValueList"/> information close to valueList and valueListItemIDs attributes defined in xsd documents.
    /// </summary>
    ValueListType ValueListType { get; }

    /// <summary>
    /// Provides an array of available operands.
    /// </summary>
    /// <param name="element">System variable context.</param>
    /// <returns>An array of available operands.</returns>
    object[] GetValueList(Zenlelio.WELVIREL.NGPS.Element.Element element);

    /// <summary>
    /// Validates whether variable can be written.
    /// </summary>
    /// <param name="element">Element object to which expression tree is resolved.</param>
    bool CanWrite(Element.Element element);

    /// <summary>
    /// Provides operation for raw value type. E.g. writing in PWVC - <see cref="SetRawValue"/> case: "1220739055"
    /// and in NGPS: <see cref="Evaluate"/> case: set(measurementNumberSystemVar, 1220739055).
    /// </summary>
    /// <param name="element">Represents element on which expression is evaluated.</param>
    /// <param name="value">Represents new value.</param>
    void SetRawValue(Zenlelio.WELVIREL.NGPS.Element.Element element, object value);

    /// <summary>
    /// Invoked whenever a property value is changed.
    /// </summary>
    event EventHandler<EventArgs> Changed;

    /// <summary>
    /// Provides the data type returned by the variable.
    /// </summary>
    /// <param name="context">The calling context.</param>
    /// <param name="arguments">The arguments of the call.</param>
    SystemVarDataType GetReturnType(CallingContext context, object[] arguments);
  }
}

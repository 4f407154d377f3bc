namespace Zenlelio.WELVIREL.NGPS.Element
{
  /// <summary>
  /// Describes an object providing the error text for its tooltip.
  /// </summary>
  public interface IErrorTooltipProvider
  {
    /// <summary>
    /// Provides the error text. Should never be null, if <see cref="HasError"/> returns true.
    /// </summary>
    string ErrorText { get; }

    /// <summary>
    /// Provides an error detail text. May remain null.
    /// </summary>
    string ErrorDetail { get; }

    /// <summary>
    /// Returns wether any error is present.
    /// </summary>
    bool HasError { get; }
  }
}

namespace Zenlelio.WELVIREL.NGPS.Globals
{
  /// <summary>
  /// Describes the available work template types.
  /// </summary>
  public enum WorkTemplateType
  {
    /// <summary>
    /// Page is 0 and the default template type.
    /// </summary>
    Page,
    Element
  }
}

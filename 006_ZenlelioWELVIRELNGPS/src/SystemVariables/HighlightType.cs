namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
  /// <summary>
  /// What is highlighted in an expression: a system variable identifier or an error.
  /// </summary>
  public enum HighlightType
  {
    /// <summary>
    ///   Highlight specific variable.
    /// </summary>
    SystemVarIdent,

    /// <summary>
    ///   Highlight error.
    /// </summary>
    Error
  }
}

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
  /// <summary>
  /// Defines list type of <see cref="ValueList"/>
  /// </summary>
  public enum ValueListType
  {
    /// <summary>
    /// During write case is only checked against isValueListItemIdRequired.
    /// </summary>
    NoValueList,
    /// <summary>
    /// During write case checks all of the <see cref="ValueListItem"/> against available ids from database even
    /// if it is required or not.
    /// </summary>
    ExclusiveValueList,
    /// <summary>
    /// During write case isn't performed any checks at all - new ID will be saved onto the server
    /// and any proper measurement e.g. Offline while writing is a good example.
    /// </summary>
    ExtensibleValueList
  }
}

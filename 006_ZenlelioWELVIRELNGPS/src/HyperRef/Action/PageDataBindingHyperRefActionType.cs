using System;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
  /// <summary>
  /// Bit flags, so several data bindings can be combined, for example 1 and 4 give 5 for both
  /// characteristic sorting and filter.
  /// </summary>
  [Flags]
  public enum PageDataBindingHyperRefActionType
  {
    /// <summary>
    /// No data binding is applied.
    /// </summary>
    None = 0,
    /// <summary>
    /// Applies or removes sorting from takeover data source element. 
    /// </summary>
    ApplyCharacteristicSorting = 1,
    /// <summary>
    /// Applies or removes certain measurement sorting from takeover data source element.
    /// </summary>
    ApplyMeasurementSorting = 2,
    /// <summary>
    /// Applies or removes characteristic filter from takeover data source element.
    /// </summary>
    ApplyCharacteristicFilter = 4,
    /// <summary>
    /// Applies or removes certain measurement filter from takeover data source element.
    /// </summary>
    ApplyMeasurementFilter = 8,
    /// <summary>
    /// Applies all of the above.
    /// </summary>
    ApplyAll = ApplyCharacteristicSorting | ApplyMeasurementSorting | ApplyCharacteristicFilter | ApplyMeasurementFilter
  }
}

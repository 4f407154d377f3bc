using System;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
  /// <summary>
  /// Collects available options for printout on scaling.
  /// </summary>
  [Serializable]
  public enum PrintScaleOptions
  {
    /// <summary>
    /// None is 0, so printing does not scale unless asked to.
    /// </summary>
    None,
    FitToPrintableArea,
    ShrinkToPrintableArea
  }
}

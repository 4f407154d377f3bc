/*
 * Immutable value that pairs a label's text with its paper distance from the axis origin, along
 * which the renderer places ticks and text.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis {
  public struct AxisLabel {
    public AxisLabel( double paperOriginDistance, string labelText ) {
      PaperOriginDistance = paperOriginDistance;
      LabelText = labelText;
    }

    public double PaperOriginDistance { get; }
    public string LabelText { get; }
  }
}

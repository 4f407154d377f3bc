/*
 * Where a tooltip point sits: shape center or nearest outline point.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
  public enum TooltipPointDetermination
  {
    ShapeCenter,
    ClosestDistanceOnShapeOutline
  }
}

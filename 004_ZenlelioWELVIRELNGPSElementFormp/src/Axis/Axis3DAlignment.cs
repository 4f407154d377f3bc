/*
 * Holds a pair of distances to the positive point, one in space and one on paper, and both are 1
 * when the parameterless constructor is used.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis {
  public class Axis3DAlignment {
    public Axis3DAlignment() {
    }

    public Axis3DAlignment( double spaceDistanceToPositivePoint, double paperDistanceToPositivePoint ) {
      SpaceDistanceToPositivePoint = spaceDistanceToPositivePoint;
      PaperDistanceToPositivePoint = paperDistanceToPositivePoint;
    }

    public double SpaceDistanceToPositivePoint { get; } = 1;

    public double PaperDistanceToPositivePoint { get; } = 1;
  }
}
